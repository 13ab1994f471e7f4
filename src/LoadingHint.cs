/*
 * Turns the outcome of a request into the error code text the scripts show: null on success, "900"
 * when the request timed out, else the HTTP status code the server answered with (the game's error
 * code), or the error text when it holds no code. An expired session (921) is also broadcast as
 * SysMsgDef.Notify_SessionExpired.
 */
using System;

public static class LoadingHint
{
    public static string GetMessage(Exception e)
    {
        return e == null ? null : e.Message;
    }

    public static string GetMessage(AbstractWWWAdapter www)
    {
        string code;
        if (www.isTimeout)
            code = "900";
        else if (string.IsNullOrEmpty(www.error))
            return null;
        else
        {
            int n = 0;
            while (n < www.error.Length && char.IsDigit(www.error[n]))
                n++;
            code = n > 0 ? www.error.Substring(0, n) : www.error;
        }
        if (code == "921")
            MsgCenterT<int>.instance.Broadcast(SysMsgDef.Notify_SessionExpired, null);
        return code;
    }
}
