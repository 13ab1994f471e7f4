/*
 * Base class of every window's manager. UIController finds it on a window, or adds the code
 * assembly's <name without ui_win_>UIManager, and drives it through the window's life: doactive
 * when the window is made, InitShow to prepare its data (the base reports done at once), ShowUI,
 * doEnable when it becomes the current window, AfterEnable and Show3D once it is in place;
 * dodisable when another window takes over, doHide and doUnhide around being hidden behind another
 * window (UIController itself switches the GameObject off and on), deactive before it is recycled. The flags say how
 * UIController shows it, and input events reach only the current window's manager. Everything a
 * window does beyond that belongs to the subclasses, which override these virtual members.
 */
using UnityEngine;

public class UIManager : MonoBehaviour5
{
    public bool resetTopWindow;   // 显示时重置顶部窗口内容
    public bool hideTopWindow;    // 显示时隐藏顶部窗口
    public bool ShowShadow;       // 显示摄像机遮罩
    public bool ShowWindowAni;    // 打开时的缩放动画
    public bool BackWindowAni;    // 返回时的缩放动画

    #region 窗口生命周期

    public virtual void doactive()
    {
    }

    public virtual void deactive()
    {
    }

    /// <summary>
    /// Called when the window becomes the current one.
    /// </summary>
    public virtual void doEnable()
    {
    }

    public virtual void dodisable()
    {
    }

    public virtual void doHide()
    {
    }

    public virtual void doUnhide()
    {
    }

    /// <summary>
    /// Prepares the window with the caller's parameters; UIController goes on only when
    /// onFinished is called.
    /// </summary>
    public virtual void InitShow(object[] pars, System.Action onFinished)
    {
        onFinished();
    }

    public virtual void ShowUI()
    {
    }

    public virtual void AfterEnable()
    {
    }

    public virtual void Show3D()
    {
    }

    #endregion

    #region 事件

    public virtual void OnSubmit(GameObject sender, string eventName)
    {
    }

    public virtual void OnSelect(GameObject sender, string eventName, bool selected)
    {
    }

    public virtual void OnClick(GameObject sender, string eventName)
    {
    }

    public virtual void OnDoubleClick(GameObject sender, string eventName)
    {
    }

    public virtual void OnHover(GameObject sender, string eventName)
    {
    }

    public virtual void OnLeave(GameObject sender, string eventName)
    {
    }

    public virtual void OnPress(GameObject sender, string eventName)
    {
    }

    public virtual void OnRelease(GameObject sender, string eventName)
    {
    }

    public virtual void OnInput(GameObject sender, string eventName, string text)
    {
    }

    public virtual void OnKey(GameObject sender, string eventName, KeyCode keyCode)
    {
    }

    #endregion
}
