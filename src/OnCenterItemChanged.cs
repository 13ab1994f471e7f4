/*
 * Watches the centred child of an NGUI centre-on list and turns its changes into outward
 * callbacks. Awake hooks drag-start, drag-finished and click handlers into the centring script,
 * while Update polls its centeredObject each frame against the remembered mCenterItem, firing
 * leave for the old item and enter for the new one. Both paths then reposition the grid around the
 * centred item and re-centre on it. OnEnable forgets the remembered item so the next Update treats
 * the current one as new.
 */
using System;
using UnityEngine;
///<summary>
///关于CenterOn系列的控件的回调(和MyUICenterOnChild结合使用)
///用来监听 OnCenterTableView 上物体的动静:
///选中变化、开始拖拽、结束拖拽、点击选中
/// 事件，选中一个物体时，有以下回调顺序
/// LeaveCenter - DragStart - DragFinished - EnterCenter - (click)
/// </summary>
public class OnCenterItemChanged : MonoBehaviour
{
    #region 参数

    private GameObject mCenterItem;
    public MyUIGrid grid;
    public MyUICenterOnChild centerChildScript;
    public UIPanel ScrollPanel;

    //回调委托变量
    public System.Action<GameObject> onLeaveCenter;
    public System.Action<GameObject> onEnterCenter;
    public System.Action<GameObject> onStartDrag;
    public System.Action onEndDrag;
    public System.Action<GameObject> onClickCenter;

    #endregion 参数

    #region 重载方法

    /// <summary>
    /// Runs before any Update, so centerChildScript must already be assigned in the inspector;
    /// these handlers replace whatever delegates it held.
    /// </summary>
    void Awake()
    {
        //设置中心控件的相关回调
        centerChildScript.onDragFinished = OnDragFinished;
        centerChildScript.onDragStart = OnDragStart;
        centerChildScript.onClickCenter = OnClickCenter;
    }

    #endregion 重载方法

    #region 功能方法

    private void OnClickCenter(GameObject obj)
    {
        if (onClickCenter != null)
            onClickCenter(obj);
    }

    /// <summary>
    /// 保持对离开中心事件的调用
    /// </summary>
    /// <param name="mCenterItem"></param>
    protected void DoLeaveCenter(GameObject mCenterItem)
    {
        if (onLeaveCenter != null)
            onLeaveCenter(mCenterItem);
    }

    /// <summary>
    /// 保持对进入中心事件的调用
    /// </summary>
    /// <param name="mCenterItem"></param>
    protected void DoEnterCenter(GameObject mCenterItem)
    {
        if (onEnterCenter != null)
            onEnterCenter(mCenterItem);
    }

    /// <summary>
    /// 保持开始拖拽事件的调用
    /// </summary>
    protected void DoStartDrag()
    {
        if (onStartDrag != null)
            onStartDrag(centerChildScript.centeredObject);
    }

    /// <summary>
    /// 保持结束拖拽事件的调用
    /// </summary>
    protected void DoEndDrag()
    {
        if (onEndDrag != null)
            onEndDrag();
    }

    /// <summary>
    /// 对 centerChildScript.onDragFinished 的回调
    /// </summary>
    void OnDragFinished()
    {
        DoEndDrag();
        // Enter fires again here only when the drag ended on the same item Update already
        // recorded; if the centre moved to another item, the next Update sends leave and enter
        // instead.
        if (centerChildScript.centeredObject == mCenterItem)
        {
            if (mCenterItem != null)
            {
                DoEnterCenter(mCenterItem);
                grid.Reposition(mCenterItem);
                centerChildScript.CenterOn(mCenterItem.transform);
            }
        }
    }

    #endregion 功能方法

    #region 私有方法

    void OnEnable()
    {
        // Clearing the remembered item makes the first Update after enabling fire enter for the
        // centred item without any leave before it.
        mCenterItem = null;
    }

    /// <summary>
    /// 因为UIPanel的回调方法不支持lambda表达式，所以把判断中心物体变化的方法放在Update方法里
    /// </summary>
    void Update()
    {
        if (centerChildScript.centeredObject != mCenterItem)
        {
            if (mCenterItem != null)
                DoLeaveCenter(mCenterItem);
            
            //更新centerItem
            mCenterItem = centerChildScript.centeredObject;

            if (mCenterItem != null)
            {
                DoEnterCenter(mCenterItem);
                grid.Reposition(mCenterItem);
                centerChildScript.CenterOn(mCenterItem.transform);
            }
        }
    }

    /// <summary>
    /// 对centerChildScrip.onDragStart的回调
    /// </summary>
    void OnDragStart()
    {
        DoStartDrag();
    }

    #endregion 私有方法

}
