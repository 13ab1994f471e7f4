/*
 * Bridges to a Java push helper on Android. Start creates the helper and passes it this object's
 * name plus the OnNotification and OnRecvMsg method names. registerAccount and registerTag then
 * forward strings to it.
 */
using UnityEngine;

public class XqPushWrapper : SingletonBehaviour<XqPushWrapper>
{
    private AndroidJavaClass pushHelper;
    protected override void Awake()
    {
        base.Awake();
    }
    // Use this for initialization
    void Start()
    {
        pushHelper = new AndroidJavaClass("com.DrasaVan.xqPush.XqPushHelper");
        // The helper gets the callback names here; both handlers are empty.
        pushHelper.CallStatic("initXqPush",gameObject.name, "OnNotification", "OnRecvMsg");
    }

    public void registerAccount(string user)
    {
        pushHelper.CallStatic("registerAccount",user);
    }

    public void registerTag(string tag)
    {
        pushHelper.CallStatic("registerTag",tag);
    }


    void OnNotification(string msg)
    {

    }

    void OnRecvMsg(string msg)
    {

    }
}
