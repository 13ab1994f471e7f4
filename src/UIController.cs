/*
 * Keeps one active UI window, whose manager is held in uiManager, as a child of the controller's
 * own GameObject, plus a back stack of WindowRecord entries with name, depth offset, layer choice
 * and the windows to show again on return. Most navigation entry points set isShowingWindow, load
 * the window's asset group through ObjectCache, create the prefab, park it on the NoShow layer and
 * let its UIManager run InitShow. Once InitShow calls back, the window is parented, given its real
 * layer, shown, enabled and scaled in. Only after that are uiManager, currentWindow,
 * currentDepthOffset, before3D and the stack updated. Input events are forwarded to the active
 * manager only when they come from its own hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LocalUtils;
using LocalUtils.Animations;

public class UIController : SingletonBehaviour<UIController>
{
    #region variables
    
    /// <summary>
    /// Length in seconds of both scale animations, timed with Time.realtimeSinceStartup so time
    /// scale has no effect; 0.1 s elapsed gives progress 0.1 / 0.2 = 0.5.
    /// </summary>
    private const float ScaleTime = 0.2f;
    
    /// <summary>
    /// Resolved by name once, when the class is first used; LayerMask.NameToLayer returns -1 for a
    /// layer name that does not exist.
    /// </summary>
    static public readonly int After3DUILayer = LayerMask.NameToLayer("UILayer");
    static public readonly int Before3DUILayer = LayerMask.NameToLayer ("BeforeUILayer");
    /// <summary>
    /// New windows sit on this layer while their UIManager runs InitShow, and SetUILayer moves them
    /// to one of the two layers above afterward.
    /// </summary>
    static public readonly int NoShow = LayerMask.NameToLayer ("NoShow");

    /// <summary>
    /// Manager of the active window. Event forwarding compares senders against it, and navigation
    /// replaces it only in the last callback of a transition.
    /// </summary>
    [HideInInspector]
    public UIManager uiManager;
    
    /// <summary>
    /// Back stack whose last entry is the window that was active just before the current one;
    /// returning by level n pops n entries.
    /// </summary>
    private List<WindowRecord> Windows;
    
    /// <summary>
    /// Name of the active window; asking for this same name again skips loading and only runs the
    /// completion callback.
    /// </summary>
    private string currentWindow = string.Empty;
    /// <summary>
    /// This field and before3D describe the active window and are copied into the WindowRecord
    /// pushed when another window replaces it.
    /// </summary>
    private int currentDepthOffset = 0;
    
    /// <summary>
    /// Asset group passed to ObjectCache when loading windows, and cleared by Recycle when memory
    /// saving is on.
    /// </summary>
    private string groupName = "UIWindow";
    
    /// <summary>
    /// Home window name, loaded by LoadMain and set by ResetMain; whenever a transition lands on
    /// this name the back stack is emptied.
    /// </summary>
    public string MainWindow = string.Empty;
    
    private bool before3D = false;
    
    /// <summary>
    /// Re-entry flag. Entry points set it and their final callback or failure branch clears it;
    /// while it is true, further navigation calls return at once without running their callbacks.
    /// </summary>
    private bool isShowingWindow = false;
    #endregion
    #region unity
    
    /// <summary>
    /// The controller's own GameObject: every window is parented here and found by name among its
    /// direct children.
    /// </summary>
    public GameObject UIRoot
    {
        get
        {
            return gameObject;
        }
    }
    
    /// <summary>
    /// Passes the manager of each stacked window still under UIRoot to the callback, then the
    /// active manager last; records whose window has been destroyed are skipped.
    /// </summary>
    public void tranverseEachWindow(System.Action<UIManager> tranverse)
    {
        if (tranverse == null)
            return;
        foreach(WindowRecord info in Windows)
        {
            Transform tran = UIRoot.transform.FindChild(info.windowName);
            if (tran != null)
            {
                UIManager man = tran.GetComponent<UIManager>();
                if(man != null)
                    tranverse(man);
            }
        }
        if (uiManager != null)
            tranverse(uiManager);
    }
    
    /// <summary>
    /// Compares in lower case, so "UI_Win_Start" also counts as the start window.
    /// </summary>
    private bool isStartWindow(string windowName)
    {
        return windowName.ToLower().Equals("ui_win_start");
    }
    
    /// <summary>
    /// Walks the stack newest first, disabling, deactivating and destroying each stacked window
    /// except the active one, then empties the stack. uiManager must be set, since its GameObject
    /// is compared.
    /// </summary>
    private void clearWindow()
    {
        for (int i = Windows.Count - 1; i >= 0; i--)
        {
            Transform win = FindChild(Windows[i].windowName);
            if (win != null && win.gameObject != uiManager.gameObject)
            {
                UIManager man = win.GetComponent<UIManager>();
                man.dodisable();
                man.deactive();
                Recycle(win.gameObject);
            }
        }
        Windows.Clear();
    }
    
    /// <summary>
    /// Swaps in a new home window. If the active window already has that name, only onFinished
    /// runs. The start window clears the stack before loading; any other window clears it only
    /// after the new one is shown, so stacked windows survive a slow load. isShowingWindow is set
    /// here without checking it first.
    /// </summary>
    public void ResetMain(string mainWindow, bool before3D = false, System.Action onFinished = null)
    {
        if (uiManager.gameObject.name.Equals(mainWindow))
        {
            if (onFinished != null)
                onFinished();
            return;
        }
        isShowingWindow = true;
        MainWindow = mainWindow;
        // Held here because LoadMain overwrites uiManager; this reference is what gets recycled
        // once the new main window is up.
        UIManager tempUIManager = uiManager;
        SysDelegate.showLoading();
        if (isStartWindow(mainWindow))
        {
            clearWindow();
        }
        
        // Runs after LoadMain has shown the new main window and made it uiManager. If LoadMain
        // fails, this callback never runs, and LoadMain's failure branch clears the loading screen
        // and the flag.
        LoadMain(before3D, delegate(){
            if (!isStartWindow(mainWindow))
            {
                clearWindow();
            }
            if(tempUIManager != null)
                Recycle(tempUIManager.gameObject);
            DoGC();
            if(onFinished != null)
                onFinished();
            SysDelegate.hideLoading();
            isShowingWindow = false;
        });
    }
    
    /// <summary>
    /// before3D chooses the layer drawn before the 3D content; otherwise the after-3D UI layer is
    /// used.
    /// </summary>
    private void SetUILayer(GameObject window, bool before3D)
    {
        if (before3D)
            Utils.SetLayer(window, Before3DUILayer);
        else
            Utils.SetLayer(window, After3DUILayer);
    }
    
    /// <summary>
    /// Removes the first seven characters when the name contains "ui_win_": "ui_win_shop" gives
    /// "shop". A name without the marker comes back unchanged.
    /// </summary>
    private string ObjectName(GameObject window)
    {
        string tempName = window.name;
        int unityKeyIndex = -1;
        if (tempName.Contains("ui_win_"))
            unityKeyIndex = 6;
        string objectName;
        if (unityKeyIndex >= 0)
        {
            objectName = tempName.Substring(unityKeyIndex + 1);
        }
        else
        {
            objectName = tempName;
        }
        return objectName;
    }

	/// <summary>
	/// Uses the window's existing UIManager. Otherwise it builds the type name from ObjectName plus
	/// "UIManager", for example "ui_win_shop" giving "shopUIManager", and adds that component.
	/// Returns null when neither exists, and callers then log an error and free the window.
	/// </summary>
	private UIManager checkUIManager(GameObject window)
	{
		UIManager manager = window.GetComponent<UIManager>();
		if(manager == null)
		{
			string manName = ObjectName(window) + "UIManager";
            System.Type type = CodeHelper.instance.GetType(manName);
			if(type != null)
			{	
				// AddComponent returns a Component, so the resolved type must derive from
				// UIManager or this cast throws.
				manager = (UIManager)window.AddComponent(type);
				return manager;
			}		
		}
		return manager;
	}

    /// <summary>
    /// Loads and shows MainWindow at depth offset 0 without touching the stack. tempMan holds the
    /// manager active at call time; it is disabled and deactivated only after the new window's
    /// InitShow completes. On success isShowingWindow is left to the caller's callback.
    /// </summary>
    private void LoadMain(bool before3D = false, System.Action onFinished = null)
    {
        UIManager tempMan = uiManager;
        ObjectCache.instance.CacheAssets(false, groupName, null, 
            delegate() {
                GameObject window = ObjectCache.instance.CreateObject(MainWindow, false) as GameObject;
                UIManager tempUIManager = checkUIManager(window);
                
                SetUILayer(window, before3D);
                
                // The main window is the base of the depth order, so its panels start at offset 0.
                MarkChangedHelper.ResetPanelDepth(window, 0);
                window.SetActive(true);
                MarkChangedHelper.Reshow(window);
                // Parked on NoShow while InitShow runs; the chosen layer is applied again after
                // parenting in the callback below.
                Utils.SetLayer(window, NoShow);
                if(tempUIManager != null)
                {
                    tempUIManager.doactive();
                    tempUIManager.InitShow(new object[0], delegate()
                    {
                        if (tempMan != null)
                        {
                            // Disabled and deactivated here, but the GameObject is not destroyed;
                            // ResetMain recycles it in its own callback.
                            tempMan.dodisable();
                            tempMan.deactive();
                            DoGC();
                        }
                        MakeRelation(window, UIRoot);
                        
                        SetUILayer(window, before3D);
                        
                        MarkChangedHelper.ResetAnchor(window);
                        tempUIManager.ShowUI();
                        
                        tempUIManager.doEnable();
                        if (tempUIManager.resetTopWindow && SysDelegate.hasTopWindow())
                            SysDelegate.ShowTopWindowContent(before3D, 0);
                        else if (tempUIManager.hideTopWindow && SysDelegate.hasTopWindow())
                            SysDelegate.HideTopWindow();
                        tempUIManager.AfterEnable();
                        tempUIManager.Show3D();
                        
                        uiManager = tempUIManager;
                        currentWindow = MainWindow;
                        currentDepthOffset = 0;
                        this.before3D = before3D;
                        if(onFinished != null)
                            onFinished();
                    }
                    );
                }
                else
                {
                    // Failure path: the instance is freed, loading is hidden and the flag is
                    // cleared, but onFinished never runs.
                    Debug.LogError("no ui manager");
                    Utils.Free(window);
                    SysDelegate.hideLoading();
                    isShowingWindow = false;
                }
        }, new string[]{MainWindow});
    }
    
    /// <summary>
    /// The stack must exist before Start or any navigation call touches it, so it is created right
    /// after the singleton setup in base.Awake.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        Windows = new List<WindowRecord>();
        Windows.Clear();
    }
    
    /// <summary>
    /// Loads MainWindow in the before-3D layer with no callback, so MainWindow must already hold a
    /// window name when Start runs.
    /// </summary>
    void Start()
    {
        MsgCenterT<int>.instance.Subscribe(SysMsgDef.Notify_SessionExpired, onReConnect);
       
        LoadMain(true, null);
    }

    /// <summary>
    /// On session expiry, unless the start window is already active: broadcasts battle recycling,
    /// clears status, points HTTP at the config's "LoginURL" and resets to the start window. The
    /// config must hold that key as a string, or the lookup or the cast throws.
    /// </summary>
    private void onReConnect(System.Object obj)
    {
        if(!uiManager.gameObject.name.Equals("ui_win_start"))
        {
            MsgCenterT<int>.instance.Broadcast(SysMsgDef.Notify_Battle_Recyle, null);
            SysDelegate.clearStatus();
            Dictionary<string,object> reconnectcConfig = ResourceManager.instance.LoadConfig();
            HttpBehaviour.instance.serverURL = (string)reconnectcConfig["LoginURL"];
            ResetMain("ui_win_start", true);
        }
    }
    
    /// <summary>
    /// Setting transform.parent keeps world position, so local position, rotation and scale are
    /// reset afterward to place the window at UIRoot's origin at unit scale.
    /// </summary>
    private void MakeRelation(GameObject son, GameObject parent)
    {
        son.transform.parent = parent.transform;
        Transform tran = son.transform;
        tran.localPosition = Vector3.zero;
		tran.localRotation = Quaternion.Euler(Vector3.zero);
		tran.localScale = Vector3.one;
    }
    
    /// <summary>
    /// Frees memory at three levels, the project's resource manager, Unity's unused assets and
    /// managed memory, and is called after a window has been recycled.
    /// </summary>
    private void DoGC()
    {
        ResourceManager.instance.GarbageCollect(true);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
    
    /// <summary>
    /// Deactivated first because Destroy takes effect only at the end of the frame. Under
    /// NeedSaveMem the whole window asset group is also dropped, so the next window load fetches it
    /// again.
    /// </summary>
    private void Recycle(GameObject obj)
    {
        obj.SetActive(false);
        GameObject.Destroy(obj);
        if (InitBehaviour.instance.NeedSaveMem == true)
        {
            ObjectCache.instance.ClearGroup(groupName, false);
        }
        
        SysDelegate.clearAtlas();
    }
    
    private Transform FindChild(string name)
    {
        return UIRoot.transform.FindChild(name);
    }
    
    /// <summary>
    /// Runs each found window's dodisable then deactive. Callers call this before RecycleWindows so
    /// managers tear down before their objects are destroyed. Every window found is expected to
    /// have a UIManager.
    /// </summary>
    private void DisableWindows(WindowRecord[] winRecs)
    {
        for (int i = 0; i < winRecs.Length; i++)
        {
            Transform window = UIRoot.transform.FindChild(winRecs[i].windowName);;
            if (window != null)
            {
                UIManager man = window.GetComponent<UIManager>();
                man.dodisable();
                man.deactive();
            }
        }
    }
    
    private void RecycleWindows(WindowRecord[] winRecs)
    {
        for (int i = 0; i < winRecs.Length; i++)
        {
            Transform window = UIRoot.transform.FindChild(winRecs[i].windowName);;
            if (window != null)
            {
                Recycle(window.gameObject);
            }
        }
    }
    
    /// <summary>
    /// Shrinks from scale 1 toward 0.1 with EaseInBack over ScaleTime, stopping early if the
    /// transform is destroyed. Scale is not restored because the window is recycled next. With
    /// hasAni false, onFinished runs during the StartCoroutine call itself.
    /// </summary>
    private IEnumerator DoBackAni(GameObject obj, bool hasAni, System.Action onFinished)
    {
        if (hasAni)
        {
            Transform trans = obj.transform;
            float start = Time.realtimeSinceStartup;
            float time = start;
            while (time - start < ScaleTime && trans != null)
            {
                float scale = MyTween.EaseInBack(1f, 0.1f, (time - start)/ScaleTime);
                trans.localScale = new Vector3(scale, scale, scale);
                yield return null;
                time = Time.realtimeSinceStartup;
            }
        }
        onFinished();
    }



    /// <summary>
    /// Goes back level steps. It only runs when the sender belongs to the active manager and 0 &lt;
    /// level &lt;= Windows.Count; otherwise it just calls OnBack. It pops level records, and the
    /// oldest popped one becomes the target. With stack [A,B,C] and level 2, C goes into
    /// winsToDestroy, B is the target and the stack becomes [A].
    /// </summary>
    private void DoReturnBack(GameObject sender, int level, System.Action OnBack = null)
    {
        if (Utils.FindInParents<UIManager>(sender) == uiManager && Windows.Count >= level && level > 0)
        {
            WindowRecord[] winsToDestroy = new WindowRecord[level - 1];
            for(int i = 0; i < level - 1; i ++)
            {
                winsToDestroy[i] = Windows[Windows.Count - 1 - i];
            }
            WindowRecord winRec = Windows[Windows.Count - level];
            for (int i = 0; i < level; i++)
            {
                Windows.RemoveAt(Windows.Count - 1);
            }
            string name = winRec.windowName;
            // A target that was only hidden or deactivated is still a child and is reused. One
            // that was recycled when left must be created again from the cache.
            Transform win = FindChild(name);
            if (win == null)
            {
        		ObjectCache.instance.CacheAssets(false, groupName, null, 
                    delegate() {
        				GameObject window = ObjectCache.instance.CreateObject(name, false) as GameObject;
        				UIManager tempUIManager = checkUIManager(window);
        				
        				// The stored depth offset puts the recreated window back at the depth it
        				// had when it was pushed.
        				MarkChangedHelper.ResetPanelDepth(window, winRec.depthOffset);
        				window.SetActive(true);
                        MarkChangedHelper.Reshow(window);
                        Utils.SetLayer(window, NoShow);
        				if(tempUIManager != null)
        				{
        				    SysDelegate.showLoading();
                            tempUIManager.doactive();
        					tempUIManager.InitShow(new object[0], delegate()
                            {
                                uiManager.dodisable();
                                uiManager.deactive();
        						//Destroy old 
        						DisableWindows(winsToDestroy);
        	                    RecycleWindows(winsToDestroy);
        						
        						MakeRelation(window, UIRoot);
        						SetUILayer(window, winRec.before3D);
        						MarkChangedHelper.ResetAnchor(window);
        						tempUIManager.ShowUI();
        						
        						tempUIManager.doEnable();
        						if(tempUIManager.ShowShadow)
        						{
        						    SysDelegate.showShadow(winRec.before3D, winRec.depthOffset);
        						}
        						SysDelegate.hideLoading();
        						SysDelegate.showLoadCollider();
        						StartCoroutine(DoBackAni(uiManager.gameObject, uiManager.BackWindowAni, delegate(){
        						    // The shadow is hidden only when moving from a shadowed window
        						    // to one without a shadow; otherwise it was already set above.
        						    if(!tempUIManager.ShowShadow && uiManager.ShowShadow)
        						    {
        						        SysDelegate.hideShadow();
        						    }
        						    if(tempUIManager.resetTopWindow && SysDelegate.hasTopWindow())
                                        SysDelegate.ShowTopWindowContent(winRec.before3D, winRec.depthOffset);
                                    else if (tempUIManager.hideTopWindow && SysDelegate.hasTopWindow())
                                        SysDelegate.HideTopWindow();
        						    tempUIManager.AfterEnable();
        						    tempUIManager.Show3D();
                                    // uiManager still refers to the window being left, so it is
                                    // recycled before being replaced.
                                    Recycle(uiManager.gameObject);
                                    DoGC();
                                    uiManager = tempUIManager;
                                    currentWindow = name;
                                    currentDepthOffset = winRec.depthOffset;
                                    before3D = winRec.before3D;
                                    SysDelegate.hideLoadCollider();
        						    if (OnBack != null)
        						        OnBack();
                                }));
                            }
                            );
                        }
                        else
                        {
                            // Failure path: the window is freed and the flag cleared, but OnBack
                            // does not run and the records popped above stay removed.
                            Debug.LogError("no ui manager");
                            Utils.Free(window);
                            isShowingWindow = false;
                        }
                    }, new string[]{name});
            }
            else
            {
                //changeTo
                uiManager.dodisable();
                uiManager.deactive();
                
                //Destroy old 
                DisableWindows(winsToDestroy);
                RecycleWindows(winsToDestroy);
                // These are the windows hidden by ShowWindowWithOthersHide when this record was
                // pushed; each is reactivated and unhidden. Each listed name must still exist
                // under UIRoot.
                if (winRec.backShowWindows.Count > 0)
                {
                    for(int i = 0; i < winRec.backShowWindows.Count; i++)
                    {
                        Transform backShowWindow = FindChild(winRec.backShowWindows[i]);
                        backShowWindow.gameObject.SetActive(true);
                        UIManager back = backShowWindow.GetComponent<UIManager>();
                        back.doUnhide();
                        MarkChangedHelper.Reshow(back.gameObject);
                    }
                }
                
                // doUnhide runs only if the target had been deactivated; a window that was only
                // disabled gets doEnable alone.
                bool doShow = false;
                if (!win.gameObject.activeSelf)
                {
                    win.gameObject.SetActive(true);
                    doShow = true;
                }
                
                UIManager tempUIManager = win.GetComponent<UIManager>();
                tempUIManager.doEnable();
                if (doShow)
                    tempUIManager.doUnhide();
                if(tempUIManager.ShowShadow)
                {
                    SysDelegate.showShadow(winRec.before3D, winRec.depthOffset);
                }
                SysDelegate.showLoadCollider();
                // The leaving window shrinks first; the final state swap, recycling and OnBack
                // happen in the callback, after the animation.
                StartCoroutine(DoBackAni(uiManager.gameObject, uiManager.BackWindowAni, delegate(){
                    if(!tempUIManager.ShowShadow && uiManager.ShowShadow)
                    {
                        SysDelegate.hideShadow();
                    }
                    if(tempUIManager.resetTopWindow && SysDelegate.hasTopWindow())
                        SysDelegate.ShowTopWindowContent(winRec.before3D, winRec.depthOffset);
                    else if (tempUIManager.hideTopWindow && SysDelegate.hasTopWindow())
                        SysDelegate.HideTopWindow();
                    tempUIManager.AfterEnable();
                    Recycle(uiManager.gameObject);
                    DoGC();
                    uiManager = tempUIManager;
                    currentWindow = name;
                    currentDepthOffset = winRec.depthOffset;
                    before3D = winRec.before3D;
                    SysDelegate.hideLoadCollider();
					if (OnBack != null)
						OnBack();
				}));
            }
        }
        else
        {
            Debug.Log("no window to return back or sender has not the same uimanager");
            if (OnBack != null)
                OnBack();
        }
    }
    
    /// <summary>
    /// Returns this transform's local z plus the smallest result among its children, with the
    /// minimum starting at 100. A root at z 0 with leaf children at 5 and -3 returns -3; if every
    /// child result is above 100, the result is z + 100.
    /// </summary>
    private float CalcZOffset(Transform trans)
    {
        float z = trans.localPosition.z;
        if (trans.childCount > 0)
        {
            float min = 100f;
            foreach(Transform son in trans)
            {
                float sonZ = CalcZOffset(son);
                if (min > sonZ)
                {
                    min = sonZ;
                }
            }
            return z + min;
        }
        return z;
    }
    
    /// <summary>
    /// Depth offset derived from the active window's panels; transitions use the same call to place
    /// a new window.
    /// </summary>
    public int CalcDepthOffset()
    {
        return MarkChangedHelper.CalcDepthOffset(uiManager.gameObject);
    }
    
    /// <summary>
    /// Keeps x and y and places z one unit below the lowest point found by CalcZOffset: a window at
    /// z 0 whose lowest child sits at -3 gives z -4.
    /// </summary>
    private Vector3 CalcWindowPosition(GameObject oldWindow)
    {
        Vector3 pos = oldWindow.transform.localPosition;
        return new Vector3(pos.x, pos.y, CalcZOffset(oldWindow.transform) - 1);
    }
    
    /// <summary>
    /// Grows from 0.1 to 1 with EaseOutBack. Scale is then forced to exactly 1 because the last
    /// frame can stop short, and the panel is marked changed. Without animation the scale is set to
    /// 1 directly.
    /// </summary>
    private IEnumerator DoAni(GameObject obj, bool hasAni, System.Action onFinished)
    {
        if (hasAni)
        {
            Transform trans = obj.transform;
            float start = Time.realtimeSinceStartup;
            float time = start;
            while (time - start < ScaleTime)
            {
                float scale = MyTween.EaseOutBack(0.1f, 1f, (time - start)/ScaleTime);
                trans.localScale = new Vector3(scale, scale, scale);
                yield return null;
                time = Time.realtimeSinceStartup;
            }
            trans.localScale = new Vector3(1, 1, 1);
            MarkChangedHelper.MarkPanelChanged(obj);
        }
        else
        {
            Transform trans = obj.transform;
            trans.localScale = new Vector3(1, 1, 1);
        }
        onFinished();
    }
    
    /// <summary>
    /// Opens a window on top while hiding every active stacked window. An empty name falls back to
    /// the sender's name. The current name just completes, and a busy controller returns without
    /// calling back. The old window is deactivated, not destroyed, and its record lists the hidden
    /// windows, so DoReturnBack can reuse and show them all again.
    /// </summary>
    public void ShowWindowWithOthersHide(GameObject sender, string name, object[] pars, bool before3D, System.Action onFinished = null)
    {
        if (string.IsNullOrEmpty(name))
            name = sender.name;
        if (name == currentWindow)
        {
            if (onFinished != null)
                onFinished();
            return;
        }
        
		if (isShowingWindow == true)
			return;
		isShowingWindow = true;
        ObjectCache.instance.CacheAssets(false, groupName, null, 
		    delegate() {
		        GameObject window = ObjectCache.instance.CreateObject(name, false) as GameObject;
		        
				SetUILayer(window, before3D);
                List<UIManager> windowsToHide = new List<UIManager>();
                
                // Only stacked windows still present and active are collected; these are the names
                // stored in backShowWindows below.
                for (int i = 0; i < Windows.Count; i++)
                {
                    Transform windowInfo = FindChild(Windows[i].windowName);
                    if (windowInfo != null && windowInfo.gameObject.activeSelf)
                    {
                        UIManager windowInfoManager = windowInfo.GetComponent<UIManager>();                        
                        windowsToHide.Add(windowInfoManager);
                    }
                }
                // Taken from the window being covered and stored with the new window, so it is
                // also what gets pushed as currentDepthOffset later.
                int depthOffset = MarkChangedHelper.CalcDepthOffset(uiManager.gameObject);
                MarkChangedHelper.ResetPanelDepth(window, depthOffset);

				window.SetActive(true);
				MarkChangedHelper.Reshow(window);
                Utils.SetLayer(window, NoShow);
                UIManager tempUIManager = checkUIManager(window);
                if(tempUIManager != null)
                {
                    // show loading
                    SysDelegate.showLoading();
                    tempUIManager.doactive();
                    // 初始化UI数据
                    tempUIManager.InitShow(pars, delegate()
                    {
                        for (int i = 0; i < windowsToHide.Count; i ++)
                        {
                            // doHide runs right after InitShow, but the GameObjects stay active
                            // until the scale-in animation ends.
                            windowsToHide[i].doHide();
                        }
                        uiManager.dodisable();

						MakeRelation(window, UIRoot);
						SetUILayer(window, before3D);
						MarkChangedHelper.ResetAnchor(window);
						tempUIManager.ShowUI();

						tempUIManager.doEnable();
						SysDelegate.hideLoading();
                        if(tempUIManager.ShowShadow)
                        {
                            SysDelegate.showShadow(before3D, depthOffset);
                        }
                        else
                        {
                            SysDelegate.hideShadow();
                        }
						if(tempUIManager.resetTopWindow && SysDelegate.hasTopWindow())
							SysDelegate.ShowTopWindowContent(before3D, depthOffset);
						else if (tempUIManager.hideTopWindow && SysDelegate.hasTopWindow())
							SysDelegate.HideTopWindow();
                        SysDelegate.showLoadCollider();
						StartCoroutine(DoAni(tempUIManager.gameObject, tempUIManager.ShowWindowAni, delegate()
						{
							tempUIManager.AfterEnable();
							tempUIManager.Show3D();
							for (int i = 0; i < windowsToHide.Count; i ++)
							{
							    windowsToHide[i].gameObject.SetActive(false);
							}
							uiManager.dodisable();
                            uiManager.doHide();
                            uiManager.gameObject.SetActive(false);
							
                            //hide to show, need add to windows
                            WindowRecord rec = new WindowRecord();
                            // The record describes the window being left, because the current
                            // fields are overwritten only after it is pushed.
                            rec.windowName = currentWindow;
                            rec.depthOffset = currentDepthOffset;
                            rec.before3D = this.before3D;
                            
    						for (int i = 0; i < windowsToHide.Count; i ++)
    						{
    						    rec.backShowWindows.Add(windowsToHide[i].gameObject.name);
    						}
    					    Windows.Add(rec);
                            
    						currentWindow = name;
                            currentDepthOffset = depthOffset;
                            this.before3D = before3D;
                            uiManager = tempUIManager;
                            // Landing on the home window means no back history, so the record just
                            // pushed is dropped too.
                            if (currentWindow == MainWindow)
                            {
                                Windows.Clear();
                            }
                            SysDelegate.hideLoadCollider();
							isShowingWindow = false;
                            if(onFinished != null)
                                onFinished();
						}));
                    }
                    );
                }
                else
                {
                    Debug.LogError("no ui manager");
                    Utils.Free(window);
                    isShowingWindow = false;
                }
            }, new string[]{name});   
    }
    
    /// <summary>
    /// Performs a transition with the asset group loaded. With both flags false the old window is
    /// only disabled, stays in the hierarchy and is pushed. destoryOld also deactivates and
    /// recycles it, so going back recreates it. clear trims the stack, destroys stacked windows and
    /// pushes the old window only when it is MainWindow.
    /// </summary>
    private void DoTransTo(string name, GameObject sender, object[] pars, bool before3D, bool destoryOld, System.Action onFinished = null, bool clear = false)
    {
        GameObject window = ObjectCache.instance.CreateObject(name, false) as GameObject;
        
		SetUILayer(window, before3D);
        //save to Windows
        int count = Windows.Count - 1;
        if(count < 0)
            count = 0;
        // Snapshot of every record, newest first, including the bottom one that stays on the
        // stack, so under clear that window's object is recycled too and a later return recreates
        // it.
        WindowRecord[] winsToDestroy = new WindowRecord[Windows.Count];
        for (int i = 0; i < Windows.Count; i++)
        {
            winsToDestroy[i] = Windows[Windows.Count - 1 - i];
        }
        
		if (clear)
			for (int i = 0; i < count; i++)
			{
				Windows.RemoveAt(Windows.Count - 1);
			}
		int depthOffset = MarkChangedHelper.CalcDepthOffset(uiManager.gameObject);
		MarkChangedHelper.ResetPanelDepth(window, depthOffset);

		window.SetActive(true);
        MarkChangedHelper.Reshow(window);
        Utils.SetLayer(window, NoShow);
		UIManager tempUIManager = checkUIManager(window);
		if(tempUIManager != null)
		{
		    //show loading
		    SysDelegate.showLoading();
		    tempUIManager.doactive();
			// 初始化UI数据
			tempUIManager.InitShow(pars, delegate()
            {
                uiManager.dodisable();
                if (destoryOld || clear)
                    uiManager.deactive();
                    
                //Destroy old 
                if (clear)
                {
                    DisableWindows(winsToDestroy);
                    RecycleWindows(winsToDestroy);
                }

				MakeRelation(window, UIRoot);
				SetUILayer(window, before3D);
				MarkChangedHelper.ResetAnchor(window);
				tempUIManager.ShowUI();

				tempUIManager.doEnable();
				SysDelegate.hideLoading();
			    if(tempUIManager.ShowShadow)
			    {
			        SysDelegate.showShadow(before3D, depthOffset);
			    }
			    else
			    {
			        SysDelegate.hideShadow();
			    }
			    if(tempUIManager.resetTopWindow && SysDelegate.hasTopWindow())
					SysDelegate.ShowTopWindowContent(before3D, depthOffset);
				else if (tempUIManager.hideTopWindow && SysDelegate.hasTopWindow())
					SysDelegate.HideTopWindow();
                SysDelegate.showLoadCollider();
				StartCoroutine(DoAni(tempUIManager.gameObject, tempUIManager.ShowWindowAni, delegate()
				{
					tempUIManager.AfterEnable();
					tempUIManager.Show3D();
					// Without clear the old window is always pushed; with clear, only a departing
					// MainWindow is pushed, so the trimmed stack keeps a way back to it.
					if (!clear || MainWindow.Equals(currentWindow))
					{
    					WindowRecord rec = new WindowRecord();
	                    rec.windowName = currentWindow;
	                    rec.depthOffset = currentDepthOffset;
	                    rec.before3D = this.before3D;
	                    
	                    Windows.Add(rec);
					}
					currentWindow = name;
                    currentDepthOffset = depthOffset;
                    this.before3D = before3D;
                    
                    
                    // Without destoryOld or clear, the old window stays alive in the hierarchy,
                    // and DoReturnBack finds and reuses it.
                    if (destoryOld || clear)
                    {
                        Recycle(uiManager.gameObject);
                        DoGC();
                    }
                    uiManager = tempUIManager;
                    if (currentWindow == MainWindow)
                    {
                        Windows.Clear();
                    }
                    SysDelegate.hideLoadCollider();
                    if(onFinished != null)
                        onFinished();
				}));
            }
            );
        }
        else
        {
            // Failure path: the flag is cleared but onFinished does not run, and under clear the
            // trimmed records are not restored.
            Debug.LogError("no ui manager");
            Utils.Free(window);
            isShowingWindow = false;
        }
        
    }
    
    /// <summary>
    /// An empty windowName falls back to the sender's name. Asking for the current window calls
    /// onFinished at once, which in the public wrappers clears isShowingWindow; otherwise the asset
    /// group is loaded and DoTransTo runs.
    /// </summary>
    private void TransTo(string windowName, GameObject sender, object[] pars, bool before3D, bool destoryOld, System.Action onFinished = null, bool clear = false)
    {
        string name = windowName;
        if (string.IsNullOrEmpty(windowName))
            name = sender.name;
            
        if (name != currentWindow)
        {
            ObjectCache.instance.CacheAssets(false, groupName, null, 
                delegate() {
                    DoTransTo(name, sender, pars, before3D, destoryOld, onFinished, clear);
                }, new string[]{name});
        }
        else if (onFinished != null)
            onFinished();
    }
    
    #endregion
    #region public function
    //返回
    public void ReturnBack(GameObject sender, int level, System.Action OnBack = null)
    {
		// The wrapped callback clears isShowingWindow when DoReturnBack finishes or rejects the
		// request; on its recreate-failure path the flag is cleared inside DoReturnBack instead.
		if (isShowingWindow == true)
			return;
		isShowingWindow = true;
		DoReturnBack(sender, level, delegate(){
			isShowingWindow = false;
			if (OnBack != null)
                OnBack();
		});
    }

    //支持直接点击上一页按钮 不经过检查window影响
    public void ReturnBack(GameObject sender, System.Action OnBack = null)
    {
		// Goes back exactly one level, with the same sender check as the other overload.
		if(isShowingWindow == true)
			return;
		isShowingWindow = true;
        DoReturnBack(sender, 1, delegate(){
			isShowingWindow = false;
			if(OnBack != null)
                OnBack();
        });
    }
    
    //返回首页
    public void ReturnHome()
    {
		// Uses the active window as sender so the ownership check passes, and pops the whole stack
		// so the bottom record becomes the target. With an empty stack, level 0 fails the check
		// and only the flag is cleared.
		if (isShowingWindow == true)
			return;
		isShowingWindow = true;
        DoReturnBack(uiManager.gameObject, Windows.Count, delegate(){
			isShowingWindow = false;
		});
    }
    
    public bool IsShowingWindow
    {
		get
		{
			return isShowingWindow;
		}
    }
    
    //返回首页
    public void ReturnHome(GameObject sender, System.Action OnBackHome = null)
    {
		// Like the parameterless version, but the sender must belong to the active window and
		// OnBackHome runs at the end.
		if (isShowingWindow == true)
			return;
		isShowingWindow = true;
		DoReturnBack(sender, Windows.Count, delegate(){
			isShowingWindow = false;
			if (OnBackHome != null)
                OnBackHome();
		});  
    }
    
    /// <summary>
    /// Keeps the old window alive and disabled under UIRoot and pushes it, so returning reuses it
    /// without reloading.
    /// </summary>
    public void ShowWindow(GameObject sender, string windowName, object[] pars, bool before3D = false, System.Action onFinished = null)
    {
		if (isShowingWindow == true)
			return;
		isShowingWindow = true;
        TransTo(windowName, sender, pars, before3D, false, delegate(){
			isShowingWindow = false;
			if (onFinished != null)
                onFinished();
		});
    }
    
    //window之间切换
    public void TransTo(GameObject sender, string windowName, object[] pars, bool before3D = false, System.Action onFinished = null)
    {
		// Recycles the old window after the new one animates in, but still pushes its record, so
		// returning recreates it from the cache.
		if (isShowingWindow == true)
			return;
		isShowingWindow = true;
        TransTo(windowName, sender, pars, before3D, true, delegate(){
			isShowingWindow = false;
			if (onFinished != null)
                onFinished();
		});
    }
    
    //窗口切换
    public void ChangeWindow(GameObject sender, string windowName, object[] pars, bool before3D = false, System.Action onFinished = null)
    {
		// Clear mode: the stack is cut to its bottom record, stacked windows and the old window
		// are destroyed, and the old window is pushed only if it is the home window.
		if (isShowingWindow == true)
			return;
		isShowingWindow = true;
        TransTo(windowName, sender, pars, before3D, true, delegate(){
			isShowingWindow = false;
			if (onFinished != null)
                onFinished();
		}, true);
    }
    
    /// <summary>
    /// Measured over the active window's hierarchy; see the private overload for how the minimum is
    /// chosen.
    /// </summary>
    public float CalcZOffset()
    {
        return CalcZOffset(uiManager.transform);
    }
    
    /// <summary>
    /// Events are forwarded only when Utils.FindInParents gives the active manager for the sender.
    /// Events from stacked, hidden or still-initialising windows are dropped, and the same check
    /// guards every handler below.
    /// </summary>
    public void OnSubmit(GameObject sender, string eventName)
    {
        if (Utils.FindInParents<UIManager>(sender) != uiManager)
            return;
        uiManager.OnSubmit(sender, eventName);
    }
    
    public void OnSelect(GameObject sender, string eventName, bool selected)
    {
        if (Utils.FindInParents<UIManager>(sender) != uiManager)
            return;
        uiManager.OnSelect(sender, eventName, selected);
    }
    
    public void OnClick(GameObject sender, string eventName)
    {
        if (Utils.FindInParents<UIManager>(sender) != uiManager)
            return;
        uiManager.OnClick(sender, eventName);
    }
    
    public void OnDoubleClick(GameObject sender, string eventName)
    {
        if (Utils.FindInParents<UIManager>(sender) != uiManager)
            return;
        uiManager.OnDoubleClick(sender, eventName);
    }
    
    public void OnHover(GameObject sender, string eventName)
    {
        if (Utils.FindInParents<UIManager>(sender) != uiManager)
            return;
        uiManager.OnHover(sender, eventName);
    }
    
    public void OnLeave(GameObject sender, string eventName)
    {
        if (Utils.FindInParents<UIManager>(sender) != uiManager)
            return;
        uiManager.OnLeave(sender, eventName);
    }
    
    public void OnPress(GameObject sender, string eventName)
    {
        if (Utils.FindInParents<UIManager>(sender) != uiManager)
            return;
        uiManager.OnPress(sender, eventName);
    }
    
    public void OnRelease(GameObject sender, string eventName)
    {
        if (Utils.FindInParents<UIManager>(sender) != uiManager)
            return;
        uiManager.OnRelease(sender, eventName);
    }
    
    public void OnInput(GameObject sender, string eventName, string text)
    {
        if (Utils.FindInParents<UIManager>(sender) != uiManager)
            return;
        uiManager.OnInput(sender, eventName, text);
    }
    
    public void OnKey(GameObject sender, string eventName, KeyCode keyCode)
    {
        if (Utils.FindInParents<UIManager>(sender) != uiManager)
            return;
        uiManager.OnKey(sender, eventName, keyCode);
    }
    #endregion
}
