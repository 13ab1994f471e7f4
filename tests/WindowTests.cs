/*
 * Checks how UIController stacks, replaces, hides and returns windows, and how MarkChangedHelper
 * sets panel depths. Win builds each test window once as a cached prefab that carries
 * WinTestManager and depth-set panels. WinTestManager logs each lifecycle call into a shared list.
 * Do clears that log, runs one controller call and waits until no transition is running. The
 * window stack is read by reflection from the controller's private Windows list. The current
 * windows are read from the UI root's children. Each window test ends in Home, so the next one
 * starts again from the main window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>A window's manager as the code assembly would hand it in; logs what UIController calls.</summary>
public class WinTestManager : UIManager
{
    /// <summary>
    /// Shared by every window's manager and cleared by Do, so each entry is prefixed with the
    /// window that logged it.
    /// </summary>
    public static List<string> Log = new List<string>();
    /// <summary>
    /// Substring(7) drops the ui_win_ prefix, so ui_win_ta logs as ta.
    /// </summary>
    void Add(string e) { Log.Add(name.Substring(7) + ":" + e); }
    public override void doactive() { Add("active"); }
    public override void deactive() { Add("deactive"); }
    public override void doEnable() { Add("enable"); }
    public override void dodisable() { Add("disable"); }
    public override void doHide() { Add("hide"); }
    public override void doUnhide() { Add("unhide"); }
    /// <summary>
    /// Calls onFinished at once, so showing finishes without waiting on the window.
    /// </summary>
    public override void InitShow(object[] pars, Action onFinished) { Add("init" + pars.Length); onFinished(); }
    public override void OnClick(GameObject sender, string eventName) { Add("click " + eventName); }
}

[Collection("game")]
public class WindowTests
{
    static UIController UI { get { return UIController.instance; } }

    // Window ui_win_<name>: a placeholder prefab, cached as UIController caches it, given the manager and panels (the second inactive).
    static void Win(string name, params int[] depths)
    {
        name = "ui_win_" + name;
        // An empty file is enough for the cache to load the name. The asset then gets its manager
        // and panels below.
        File.WriteAllText(Path.Combine(Application.dataPath, "LocalResource.bundle/Bundles/" + name + ".prefab"), "");
        bool done = false;
        ObjectCache.instance.CacheAssets(false, "UIWindow", null, () => done = true, name);
        Game.Run(() => done);
        GameObject asset = (GameObject)ObjectCache.instance.SharedObject(name);
        // The cached asset outlives a test, so a later Win for the same name keeps the manager and
        // panels added the first time.
        if (asset.GetComponent<WinTestManager>() != null)
            return;
        asset.AddComponent<WinTestManager>();
        for (int i = 0; i < depths.Length; i++)
        {
            GameObject panel = new GameObject("panel" + i);
            panel.AddComponent<UIPanel>().depth = depths[i];
            panel.transform.parent = asset.transform;
            // Only the first panel is active, which lets the tests see that reshowing marks active
            // panels only.
            panel.SetActive(i == 0);
        }
    }

    static GameObject Cur { get { return UI.uiManager.gameObject; } }

    static void Do(Action op)
    {
        WinTestManager.Log.Clear();
        op();
        // One more frame after the transition ends, so the assertions also see destruction at end
        // of frame.
        Game.Run(() => !UI.IsShowingWindow);
        Game.Frames(1);
    }

    static string Stack()
    {
        // Each record reads as name, then depth offset, then +name for each window it brings back;
        // the current window has no record.
        var list = (List<WindowRecord>)typeof(UIController).GetField("Windows", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UI);
        return string.Join(",", list.Select(r => r.windowName.Substring(7) + r.depthOffset + string.Concat(r.backShowWindows.Select(w => "+" + w.Substring(7)))));
    }

    // The windows under UI Root, "-" marking a hidden one.
    static string Kids()
    {
        return string.Join(",", UI.transform.Cast<Transform>().Select(t => t.name.Substring(7) + (t.gameObject.activeSelf ? "" : "-")));
    }

    static string Depths(GameObject win)
    {
        return string.Join(",", win.GetComponentsInChildren<UIPanel>(true).Select(p => p.depth));
    }

    static void Home()
    {
        // Returns to the main window only when a test left another one current, then runs a frame.
        if (UI.uiManager.name != Host.MainWindow)
        {
            bool done = false;
            UI.ResetMain(Host.MainWindow, true, () => done = true);
            Game.Run(() => done);
        }
        Game.Frames(1);
    }

    [Fact]
    public void WindowsStackWithDepthOffsetsAndEventsReachOnlyTheCurrentOne()
    {
        Win("ta", 2, 4);
        Win("tb", 1);
        GameObject main = Cur;
        try
        {
            // Opening logs active, then init with the parameter count, then enable.
            Do(() => UI.ShowWindow(main, "ui_win_ta", new object[] { 1, 2 }));
            GameObject ta = Cur;
            Assert.Equal("ui_win_ta", ta.name);
            Assert.Equal(new[] { "ta:active", "ta:init2", "ta:enable" }, WinTestManager.Log);
            Assert.Equal("main0", Stack());
            Assert.Equal("main,ta", Kids());
            // Every panel, the inactive one too, is shifted by the window's offset of 3: 2 and 4
            // become 5 and 7.
            Assert.Equal("5,7", Depths(ta));
            UIPanel[] panels = ta.GetComponentsInChildren<UIPanel>(true);
            // Only the active panel is marked changed when the window is shown.
            Assert.True(panels[0].Changed);
            Assert.False(panels[1].Changed);

            GameObject button = new GameObject("button");
            button.transform.parent = ta.transform;
            WinTestManager.Log.Clear();
            // Clicks go to the current window's manager only when the sender lies inside it, so
            // the click from main is dropped.
            UI.OnClick(button, "ok");
            UI.OnClick(main, "no");
            Assert.Equal(new[] { "ta:click ok" }, WinTestManager.Log);

            // Unlike ShowWindow, TransTo removes ta from under UI Root but keeps its record with
            // offset 3, and tb gets offset 10, so its depth 1 becomes 11.
            Do(() => UI.TransTo(button, "ui_win_tb", new object[0]));
            Assert.Equal("ui_win_tb", Cur.name);
            Assert.Equal("main0,ta3", Stack());
            Assert.Equal("main,tb", Kids());
            Assert.Equal("11", Depths(Cur));
            // The new window is activated and initialised before the old one is disabled and
            // deactivated, and it is enabled last.
            Assert.Equal(new[] { "tb:active", "tb:init0", "ta:disable", "ta:deactive", "tb:enable" }, WinTestManager.Log);

            Do(() => UI.ReturnBack(Cur, 1));
            Assert.Equal("ui_win_ta", Cur.name);
            // Returning rebuilds ta with the same offset of 3 kept in its record, so its depths
            // are 5,7 again.
            Assert.Equal("5,7", Depths(Cur));
            Assert.Equal("main0", Stack());
            Assert.Equal("main,ta", Kids());

            Do(() => UI.ReturnBack(Cur));
            Assert.Same(main, Cur);
            Assert.Equal("", Stack());
            Assert.Equal("main", Kids());
        }
        finally
        {
            Home();
        }
    }

    [Fact]
    public void ReturnBackLevelsDropTheWindowsBetween()
    {
        Win("ta", 2, 4);
        Win("tb", 1);
        Win("tc");
        GameObject main = Cur;
        try
        {
            Do(() => UI.ShowWindow(main, "ui_win_ta", new object[0]));
            GameObject ta = Cur;
            Do(() => UI.ShowWindow(ta, "ui_win_tb", new object[0]));
            GameObject tb = Cur;
            Do(() => UI.ShowWindow(tb, "ui_win_tc", new object[0]));
            Assert.Equal("main0,ta3,tb10", Stack());
            Assert.Equal("main,ta,tb,tc", Kids());

            // Two levels close tc and tb in turn, from the top down, and then enable ta again.
            Do(() => UI.ReturnBack(Cur, 2));
            Assert.Same(ta, Cur);
            Assert.Equal("main0", Stack());
            Assert.Equal("main,ta", Kids());
            Assert.Equal(new[] { "tc:disable", "tc:deactive", "tb:disable", "tb:deactive", "ta:enable" }, WinTestManager.Log);

            Do(() => UI.ShowWindow(ta, "ui_win_tb", new object[0]));
            // ReturnHome closes every window above main and empties the stack.
            Do(() => UI.ReturnHome());
            Assert.Same(main, Cur);
            Assert.Equal("", Stack());
            Assert.Equal("main", Kids());

            // Refused, yet called back: more levels than the stack holds, a sender outside the current window, the current window again.
            Do(() => UI.ShowWindow(main, "ui_win_ta", new object[0]));
            int calls = 0;
            // The stack holds only main, so two levels are refused; the callback still runs at
            // once and no transition starts.
            UI.ReturnBack(Cur, 2, () => calls++);
            Assert.Equal("ui_win_ta", Cur.name);
            Assert.Equal("main0", Stack());
            Assert.False(UI.IsShowingWindow);
            UI.ReturnBack(main, 1, () => calls++);
            Assert.Equal("ui_win_ta", Cur.name);
            Assert.False(UI.IsShowingWindow);
            UI.TransTo(Cur, null, new object[0], false, () => calls++);
            UI.ShowWindow(Cur, null, null, false, () => calls++);
            UI.ShowWindowWithOthersHide(Cur, null, null, false, () => calls++);
            Assert.False(UI.IsShowingWindow);
            Assert.Equal(5, calls);

            // ResetMain closes ta and leaves main as the only window, with an empty stack.
            Do(() => UI.ResetMain(Host.MainWindow, true));
            Assert.Equal("", Stack());
            Assert.Equal("main", Kids());
            Assert.Equal(new[] { "ta:disable", "ta:deactive" }, WinTestManager.Log);
            // Already on main, ResetMain still calls back before returning.
            UI.ResetMain(Host.MainWindow, true, () => calls++);
            Assert.Equal(6, calls);
        }
        finally
        {
            Home();
        }
    }

    [Fact]
    public void HiddenWindowsComeBackAndChangeWindowClearsTheStack()
    {
        Win("ta", 2, 4);
        Win("tb", 1);
        Win("tc");
        GameObject main = Cur;
        try
        {
            Do(() => UI.ShowWindow(main, "ui_win_ta", new object[0]));
            GameObject ta = Cur;
            // Hiding the others keeps them under UI Root but inactive, and ta's record lists main
            // as the window to bring back.
            Do(() => UI.ShowWindowWithOthersHide(ta, "ui_win_tb", new object[0], false));
            Assert.Equal("main0,ta3+main", Stack());
            Assert.Equal("main-,ta-,tb", Kids());
            Assert.Equal("11", Depths(Cur));
            Assert.Contains("ta:hide", WinTestManager.Log);

            Do(() => UI.ReturnBack(Cur));
            Assert.Same(ta, Cur);
            Assert.Equal("main0", Stack());
            Assert.Equal("main,ta", Kids());
            // Going back enables ta and then unhides it, and main is shown again as listed in the
            // record.
            Assert.Equal(new[] { "tb:disable", "tb:deactive", "ta:enable", "ta:unhide" }, WinTestManager.Log);

            Do(() => UI.ShowWindow(ta, "ui_win_tb", new object[0]));
            // ChangeWindow drops every window under UI Root, keeps only main's record and leaves
            // tc alone on screen.
            Do(() => UI.ChangeWindow(Cur, "ui_win_tc", new object[0]));
            Assert.Equal("ui_win_tc", Cur.name);
            Assert.Equal("main0", Stack());
            Assert.Equal("tc", Kids());

            // Returning from there builds a main window again, with its own mainUIManager.
            Do(() => UI.ReturnBack(Cur));
            Assert.Equal("mainUIManager", UI.uiManager.GetType().Name);
            Assert.Equal("", Stack());
            Assert.Equal("main", Kids());
        }
        finally
        {
            Home();
        }
    }

    [Fact]
    public void PanelHelpersOffsetEveryPanelAndReshowActiveOnes()
    {
        GameObject win = new GameObject("win");
        int[] depths = { 0, 5, -2 };
        UIPanel[] panels = new UIPanel[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject child = new GameObject("p" + i);
            child.transform.parent = win.transform;
            panels[i] = child.AddComponent<UIPanel>();
            panels[i].depth = depths[i];
        }
        UIWidget shown = panels[0].gameObject.AddComponent<UISprite>();
        UIWidget hidden = panels[1].gameObject.AddComponent<UILabel>();
        panels[1].gameObject.SetActive(false);
        shown.transform.hasChanged = hidden.transform.hasChanged = false;
        // The static rebuild flags are cleared first so the last assertion shows that Reshow set
        // them.
        UIPanel.mRebuild = UIPanel.reSortPanel = UIPanel.reInvalidate = UIPanel.resortWidget = false;
        try
        {
            Assert.Equal(8, MarkChangedHelper.CalcDepthOffset(win));
            // The offset is added to every panel, inactive ones included: 0,5,-2 become 8,13,6,
            // and subtracting 14 gives -6,-1,-8, for which the offset comes out as 3.
            MarkChangedHelper.ResetPanelDepth(win, 8);
            Assert.Equal(new[] { 8, 13, 6 }, panels.Select(p => p.depth));
            MarkChangedHelper.ResetPanelDepth(win, -14);
            Assert.Equal(3, MarkChangedHelper.CalcDepthOffset(win));

            MarkChangedHelper.Reshow(win);
            // Reshow marks only active panels as changed and flags only their widgets' transforms,
            // while the inactive p1 and its label stay unchanged.
            Assert.Equal(new[] { true, false, true }, panels.Select(p => p.Changed));
            Assert.True(shown.transform.hasChanged);
            Assert.False(hidden.transform.hasChanged);
            Assert.True(UIPanel.mRebuild && UIPanel.reSortPanel && UIPanel.reInvalidate && UIPanel.resortWidget);
        }
        finally
        {
            UnityEngine.Object.Destroy(win);
            Game.Frames(1);
        }
    }
}
