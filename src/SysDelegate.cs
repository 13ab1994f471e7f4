/*
 * Static hook fields that the UI and system layers assign and that shared code calls, so callers
 * never hold a reference to the layer doing the work. Every field starts null, so a call made
 * before its owner assigns it throws a NullReferenceException unless the caller checks first. With
 * Action fields, += adds a handler to the ones already there, while plain assignment drops all
 * earlier handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SysDelegate
{
    public static Action hideFloatHint;

    public static Action<String> playUISound;

    /// <summary>
    /// needPs is optional and false when omitted; onStart receives the spawned object together with
    /// a list of ParticleSystem, and the call itself also returns a GameObject.
    /// </summary>
    public delegate GameObject PlayFxLocal(String fxFullName, Transform parent, Action<GameObject,
        List<ParticleSystem>> onStart, Func<bool> userHalt, Action onFinish, bool needPs = false);
    public static PlayFxLocal playLocalFx;

    /// <summary>
    /// Every input hook passes the source GameObject and a string; OnSelect adds a bool state,
    /// OnInput a second string and OnKey the KeyCode.
    /// </summary>
    public static Action<GameObject, string> OnHover;  // 悬浮接口
    public static Action<GameObject, string> OnLeave; // 结束悬浮
    public static Action<GameObject, string> OnPress;   // 当对象面板选中
    public static Action<GameObject, string> OnRelease; // 当对象面板释放
    public static Action<GameObject, string> OnClick;   // 对象被单击
    public static Action<GameObject, string> OnSubmit;
    public static Action<GameObject, string> OnDoubleClick; // 对象被双击
    public static Action<GameObject, string, bool> OnSelect;    // 选中状态切换
    public static Action<GameObject, string, string> OnInput;
    public static Action<GameObject, string, KeyCode> OnKey;

    // 显示系统提示框
    public delegate void ShowAlertView(string title, string content,
            string canceltitle, Action OnCancelClickMethod, string suretitle,
            Action OnSureClickMethod, bool is3DFX = false);
    public static ShowAlertView showAlertView;

    // 显示可以买东西的提示框
    public delegate void ShowBuyCountAlertView(string title, string content, int cost,
            string canceltitle, Action OnCancelClickMethod, string suretitle,
            Action OnSureClickMethod, bool is3DFX = false, string iconSpriteName = "ui_com_yuanbao1");
    /// <summary>
    /// Unlike showAlertView, this takes an int cost and an icon sprite name, which is
    /// ui_com_yuanbao1 when a caller leaves it out.
    /// </summary>
    public static ShowBuyCountAlertView showBuyCountAlertView;

    // 显示加载过程界面
    public static Action showLoading;
    public static Action hideLoading;

    // 隐藏LoadInfo和Collider
    public static Action hideLoadAll;

    // 显示操控碰撞
    public static Action showLoadCollider;

    // 隐藏操控碰撞
    public static Action hideLoadCollider;

    // 判定是否处于加载界面状态
    public static Func<bool> isLoadShow;

    // 显示顶部窗口内容
    public static Action<bool, int> ShowTopWindowContent;
    public static Action HideTopWindow;

    public static Func<bool> hasTopWindow;

    // 调整战斗场景加载界面
    public static Action<float> onBattleLoading;

    // 隐藏战场加载界面
    public static Action hideBattleLoading;

    // 主场景是否可见
    public static Action<bool> showMainScene;

    // 关闭战场摄像机
    public static Action closeBattleCam;

    // 显示摄像机遮罩
    public static Action<bool, int> showShadow;
    public static Action hideShadow;

    public delegate void ShowWarning(string title, string content, string suretitle,
        Action OnSureClickMethod, bool is3DFX = false);
    public static ShowWarning showWarning;

    // 获取本地化字串
    public static Func<String, String> getLocalStr;

    // 绑定所有界面的数据
    public static Action BindValue;

    public static Func<bool> hasNewGuide;

    // 改变窗口层级
    public static Action<UIManager> changeWindow;

    /// <summary>
    /// Gives back a ResTableContainer.ResRoot for a table name; decode is passed through unchanged
    /// to the assigned loader.
    /// </summary>
    public delegate ResTableContainer.ResRoot LoadResRoot(String tblName, bool decode);
    public static LoadResRoot loadResRoot;

    public static Action clearAtlas;
    public static Action clearStarResource;

    // 清除操作状态
    public static Action clearStatus;

    // 清除头顶飘字
    public static Action clearHudText;

    /// <summary>
    /// wwwPost takes a string, a byte array and a string dictionary, while wwwGet takes only a
    /// string; both return an AbstractWWWAdapter.
    /// </summary>
    public static Func<string, byte[], Dictionary<string, string>, AbstractWWWAdapter> wwwPost;
    public static Func<string, AbstractWWWAdapter> wwwGet;

    public static Action ReportInstall;

    /// <summary>
    /// Each call runs the assigned function again, so callers get whatever value the owning layer
    /// holds at that moment, not a cached copy.
    /// </summary>
    public static Func<String> playerId;
    public static Func<String> serverDbName;
    public static Func<String, String, String, String> calcSign;

}
