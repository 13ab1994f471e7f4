/*
 * Wraps an Android Java reachability helper in a persistent singleton: Awake initializes the
 * helper with a host name and calls Broadcast, and each property calls a static helper method,
 * treating any positive int result as true.
 */
using UnityEngine;

// 封装 ReachWrapper 接口
public class ReachWrapper : SingletonBehaviour<ReachWrapper> {
    AndroidJavaClass reachHelper;

    protected override void Awake() {
        base.Awake();
        DontDestroyOnLoad(gameObject);
        reachHelper = new AndroidJavaClass("com.DrasaVan.Reachability.ReachHelper");
        reachHelper.CallStatic("Init", "www.baidu.com");
        reachHelper.CallStatic("Broadcast");
    }

    void OnDestroy() {
    }

    public bool IsInternetReachable {
        get {
            return reachHelper.CallStatic<int>("IsInternetReachable") > 0;
        }
    }

    public bool IsWiFi {
        get {
            return reachHelper.CallStatic<int>("IsWiFi") > 0;
        }
    }

    public bool IsMobile {
        get {
            return reachHelper.CallStatic<int>("IsMobile") > 0;
        }
    }
}
