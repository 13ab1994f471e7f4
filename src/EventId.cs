/// <summary>
/// Message ids broadcast through MsgCenterT<int> around HTTP requests; distinct from SysMsgDef's codes.
/// </summary>
public static class EventId
{
    public const int MSG_BEGIN_LOADING = 100;
    public const int MSG_HAVE_LOADED = 101;
    public const int MSG_TIME_OUT = 102;
}
