/// <summary>
/// Fixed integer codes for system notifications, from Notify_Base at 0 up to 4; any new code needs
/// a distinct value, or two names could not be told apart by it.
/// </summary>
public class SysMsgDef
{
    #region Notify_Base (0)

    public const int Notify_Base = 0;

    #endregion

    #region Notify_FontTextureChanged (1)

    public const int Notify_FontTextureChanged = 1;

    #endregion

    #region Notify_SessionExpired (2)

    public const int Notify_SessionExpired = 2;

    #endregion

    #region Notify_Battle_Recyle (3)

    public const int Notify_Battle_Recyle = 3;

    #endregion

    #region Notify_ResetStart (4)

    public const int Notify_ResetStart = 4;

    #endregion
}
