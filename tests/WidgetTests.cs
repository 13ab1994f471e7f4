/*
 * Drives four UI widgets the way NGUI input would and asserts what each one shows or reports. The
 * button strip's layout, unlock animation, slide in and out, and per-user unlock snapshot are read
 * back through Shown as positions, alpha and collider state. The centred grid list is settled by
 * waiting out its SpringPanel, and its callbacks are checked as one ordered log. Swipes are
 * replayed as OnPress and OnDrag messages. The click wrapper is checked for the order of hint
 * hiding, callback and sound. Each test removes the objects it created, and the strip tests
 * restore the current user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class WidgetTests
{
    // A strip Root/Strip with candidates A..D (sprite and collider each) and a shadow, laid out by Awake.
    static ButtonList Strip(string root, ButtonList.Style style, params bool[] status)
    {
        GameObject strip = new GameObject("Strip");
        strip.transform.parent = new GameObject(root).transform;
        // Deactivated so that adding ButtonList does not run its Awake until style, timings,
        // status, buttons and shadow are all set and parented; activating it at the end runs Awake
        // with everything in place.
        strip.SetActive(false);
        ButtonList list = strip.AddComponent<ButtonList>();
        list.style = style;
        list.fadeInSec = 0.05f;
        list.slideTime = 0.1f;
        list.candiStatus = status;
        list.candiButtons = "ABCD".Select(c => new GameObject(c.ToString()).transform).ToArray();
        foreach (Transform b in list.candiButtons)
        {
            b.gameObject.AddComponent<UISprite>();
            b.gameObject.AddComponent<BoxCollider>();
            b.parent = strip.transform;
        }
        list.shadow = new GameObject("shadow").transform;
        list.shadow.parent = strip.transform;
        strip.SetActive(true);
        return list;
    }

    static Transform B(ButtonList list, int i) { return list.candiButtons[i]; }

    // Shown buttons as name@x,y, then alpha and collider of each.
    static string Shown(ButtonList list)
    {
        // The format gives, for example, A@43,50:1 for a visible button at x 43, y 50 with full
        // alpha, and a trailing off when its collider is disabled; buttons whose objects are
        // inactive are left out.
        return string.Join(" ", list.candiButtons.Where(b => b.gameObject.activeSelf).Select(b => b.name + "@" + b.localPosition.x + "," + b.localPosition.y
            + ":" + b.GetComponent<UISprite>().color.a + (b.GetComponent<Collider>().enabled ? "" : "off")));
    }

    static void Free(ButtonList list)
    {
        // DestroyImmediate removes the whole hierarchy at once rather than at the end of the
        // frame, so a strip built next under the same root name does not sit beside the old one.
        UnityEngine.Object.DestroyImmediate(list.transform.root.gameObject);
    }

    [Fact]
    public void ButtonStripUnlocksAndSlides()
    {
        // Unlock snapshots are kept per user, so the test runs as its own user and the finally
        // block puts the previous user back.
        string user = LocalPlayerData.CurrentUserName;
        LocalPlayerData.SetCurrentUser("wt1");
        ButtonList list = Strip("MenuA", ButtonList.Style.FromLeftToRight, new bool[4]);
        try
        {
            // With all four statuses false, no button is shown and the shadow has zero width.
            Assert.Equal("", Shown(list));
            Assert.Equal(0f, list.shadow.localScale.x);
            int done = 0;
            // From an empty strip, the first enable finishes and calls back before returning. A
            // and C take the first two slots, 100 apart, and the shadow width becomes 2 of 4
            // buttons.
            list.ForeachEnable(n => n == "A" || n == "C", () => done++);
            Assert.Equal(1, done);
            Assert.Equal("A@43,50:1 C@143,50:1", Shown(list));
            Assert.Equal(new Vector3(0.5f, 1, 1), list.shadow.localScale);

            // Reports true only for buttons the predicate accepts that are not yet enabled, so the
            // already-shown A gives false and the hidden B gives true.
            Assert.False(list.hasNewUnlock(n => n == "A"));
            Assert.True(list.hasNewUnlock(n => n == "B"));
            list.ForeachEnable(n => n == "B", () => done++);
            // B now animates in over fadeInSec and slideTime, so the frames have to run until the
            // callback fires. Slots follow button order, so C moves to 243 and the shadow grows to
            // 3 of 4.
            Game.Run(() => done == 2);
            Assert.Equal("A@43,50:1 B@143,50:1 C@243,50:1", Shown(list));
            Assert.Equal(0.75f, list.shadow.localScale.x, 3);

            list.SlideOut(() => done++);
            Game.Run(() => done == 3);
            // Sliding out stacks every shown button on the first slot; all but the first end fully
            // transparent with their colliders off, and the shadow is hidden.
            Assert.Equal("A@43,50:1 B@43,50:0off C@43,50:0off", Shown(list));
            Assert.False(list.shadow.gameObject.activeSelf);

            list.SlideIn(() => done++);
            // While the slide-in is running, A's collider is off too, so no button can be clicked
            // until the animation ends.
            Assert.Equal("A@43,50:1off B@43,50:0off C@43,50:0off", Shown(list));
            Game.Run(() => done == 4);
            Assert.Equal("A@43,50:1 B@143,50:1 C@243,50:1", Shown(list));
            Assert.True(list.shadow.gameObject.activeSelf);
        }
        finally
        {
            Free(list);
            LocalPlayerData.SetCurrentUser(user);
        }
    }

    [Fact]
    public void ButtonStripSlotsShadowAndPerUserSnapshot()
    {
        string user = LocalPlayerData.CurrentUserName;
        LocalPlayerData.SetCurrentUser("wt1");
        // Vertical layout puts slots 114 apart going down from y -50, and the shadow scales in y
        // instead, to 3 of 4.
        ButtonList list = Strip("MenuB", ButtonList.Style.FromTopToBottom, true, false, true, true);
        try
        {
            Assert.Equal("A@43,-50:1 C@43,-164:1 D@43,-278:1", Shown(list));
            Assert.Equal(new Vector3(1, 0.75f, 1), list.shadow.localScale);
            // The predicate replaces the whole status: C is switched off and B takes its slot at
            // once, because no callback was passed.
            list.ForeachEnable(n => n != "C");
            Assert.Equal("A@43,-50:1 B@43,-164:1 D@43,-278:1", Shown(list));

            // The Direct variants apply the final slide state within the call, without frames.
            list.DirectSlideOut();
            Assert.Equal("A@43,-50:1 B@43,-164:0off D@43,-278:0off", Shown(list));
            Assert.False(list.shadow.gameObject.activeSelf);
            list.DirectSlideIn();
            Assert.Equal("A@43,-50:1 B@43,-164:1 D@43,-278:1", Shown(list));
            Assert.True(list.shadow.gameObject.activeSelf);

            // Same path and user: the snapshot comes back; appended unlocks keep their slot.
            Free(list);
            // Although the inspector status is all false, the same root path and user bring back
            // A, B and D from the earlier strip, now laid out upwards from y 50.
            list = Strip("MenuB", ButtonList.Style.FromBottomToTop, new bool[4]);
            Assert.Equal("A@43,50:1 B@43,164:1 D@43,278:1", Shown(list));
            list.disableMoveAni = true;
            bool done = false;
            list.ForeachEnable(n => true, () => done = true);
            Game.Run(() => done);
            // C was not in the snapshot, so it is appended after the last used slot: 278 + 114 =
            // 392, instead of pushing D down. disableMoveAni skips the slide, but the wait is
            // still needed for the callback.
            Assert.Equal("A@43,50:1 B@43,164:1 C@43,392:1 D@43,278:1", Shown(list));
            Assert.Equal(Vector3.one, list.shadow.localScale);

            // Another user starts from the inspector's status.
            Free(list);
            LocalPlayerData.SetCurrentUser("wt2");
            // Right-to-left mirrors the horizontal layout to negative x: -43, -143, -243.
            list = Strip("MenuB", ButtonList.Style.FromRightToLeft, true, true, true, false);
            Assert.Equal("A@-43,50:1 B@-143,50:1 C@-243,50:1", Shown(list));
            Assert.Equal(new Vector3(0.75f, 1, 1), list.shadow.localScale);
        }
        finally
        {
            Free(list);
            LocalPlayerData.SetCurrentUser(user);
        }
    }

    [Fact]
    public void CentredListCallsBackInOrderAndClickCentresTheItem()
    {
        GameObject view = new GameObject("View");
        view.SetActive(false);
        // The soft-clipped panel is the view the centring code moves; it is inactive until the
        // watcher has its grid, centring script and callbacks.
        view.AddComponent<UIPanel>().clipping = UIDrawCall.Clipping.SoftClip;
        GameObject gridGo = new GameObject("Grid");
        gridGo.transform.parent = view.transform;
        MyUIGrid grid = gridGo.AddComponent<MyUIGrid>();
        grid.cellWidth = 100;
        MyUICenterOnChild center = gridGo.AddComponent<MyUICenterOnChild>();
        GameObject[] items = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            items[i] = new GameObject("I" + i);
            items[i].transform.parent = gridGo.transform;
            items[i].transform.localPosition = new Vector3(100 * i, 0, 0);
            items[i].AddComponent<MyUICenterOnClick>();
        }
        OnCenterItemChanged watch = view.AddComponent<OnCenterItemChanged>();
        watch.grid = grid;
        watch.centerChildScript = center;
        List<string> log = new List<string>();
        watch.onEnterCenter = go => log.Add("enter " + go.name);
        watch.onLeaveCenter = go => log.Add("leave " + go.name);
        watch.onStartDrag = go => log.Add("start " + go.name);
        watch.onEndDrag = () => log.Add("end");
        watch.onClickCenter = go => log.Add("click " + go.name);
        // Local x of each item in order; the grid wraps items so they lie at most two cells either
        // side of the centred one.
        Func<string> xs = () => string.Join(",", items.Select(g => g.transform.localPosition.x));
        // Waits for the SpringPanel that the centring adds to the view to finish and disable
        // itself, so positions are final.
        Action settle = () => { Game.Frames(1); Game.Run(() => !view.GetComponent<SpringPanel>().enabled); };
        view.SetActive(true);
        try
        {
            settle();
            Assert.Equal(new[] { "enter I0" }, log);
            // I0 starts centred at 0, and I3 and I4 are wrapped to -200 and -100.
            Assert.Equal("0,100,200,-200,-100", xs());

            // A drag leaves the panel 140 to the left: I1 is nearest the centre.
            gridGo.SendMessage("OnDragStart");
            // Moving the panel by hand stands in for the drag: I1 is then at 100 - 140 = -40 and
            // I2 at 60, so I1 is nearest and is sprung to world x 0.
            view.transform.localPosition = new Vector3(-140, 0, 0);
            gridGo.SendMessage("OnDragFinished");
            settle();
            Assert.Same(items[1], center.centeredObject);
            Assert.Equal("0,100,200,300,-100", xs());
            Assert.Equal(0f, items[1].transform.position.x, 2);

            // Clicking a non-centred item recentres the list on it, and the wrap changes again
            // around I3.
            items[3].SendMessage("OnClick");
            settle();
            Assert.Same(items[3], center.centeredObject);
            Assert.Equal("200,-200,-100,0,100", xs());
            Assert.Equal(0f, items[3].transform.position.x, 2);
            // Clicking the item that is already centred reports a click rather than a move, and a
            // drag that ends without moving enters the same item again.
            items[3].SendMessage("OnClick");
            gridGo.SendMessage("OnDragStart");
            gridGo.SendMessage("OnDragFinished");
            Assert.Equal(new[] { "enter I0", "start I0", "end", "leave I0", "enter I1", "leave I1", "enter I3", "click I3", "start I3", "end", "enter I3" }, log);

            // The list emptied and its centring cleared: leave, then a drag ending on nothing.
            foreach (GameObject g in items)
                g.SetActive(false);
            center.centeredObject = null;
            // Cleared first so that the assertions below see only exceptions raised by this frame
            // and by the drag end.
            PlayerLoop.lastException = null;
            Game.Frames(1);
            Assert.Null(PlayerLoop.lastException);
            gridGo.SendMessage("OnDragFinished");
            Assert.Null(PlayerLoop.lastException);
            // With nothing centred, the update reports leave for the last item, and the drag end
            // reports end without any enter.
            Assert.Equal(new[] { "leave I3", "end" }, log.Skip(11));
        }
        finally
        {
            UnityEngine.Object.Destroy(view);
            Game.Frames(1);
        }
    }

    [Fact]
    public void SwipePastTenUnitsCallsLeftOrRight()
    {
        GameObject go = new GameObject("swipe");
        FingerMove finger = go.AddComponent<FingerMove>();
        List<string> log = new List<string>();
        finger.onSlideLeft = () => log.Add("left");
        finger.onSlideRight = () => log.Add("right");
        // Each swipe is one press, some horizontal drags with a fixed vertical 30, and a release;
        // the callbacks fire on release.
        Action<float[]> swipe = deltas =>
        {
            go.SendMessage("OnPress", true);
            foreach (float d in deltas)
                go.SendMessage("OnDrag", new Vector2(d, 30));
            go.SendMessage("OnPress", false);
        };
        try
        {
            // -6 + -7 = -13 passes ten to the left; the next swipes total 8 (too short), 11
            // (right) and -10, which is not past ten.
            swipe(new float[] { -6, -7 });
            swipe(new float[] { 8 });
            swipe(new float[] { 6, 5 });
            swipe(new float[] { -10 });
            // A drag and release without a press in between report nothing.
            go.SendMessage("OnDrag", new Vector2(20, 0));
            go.SendMessage("OnPress", false);
            Assert.Equal(new[] { "left", "right" }, log);
        }
        finally
        {
            UnityEngine.Object.Destroy(go);
        }
    }

    [Fact]
    public void ClickWrapperHidesHintRunsCallbackThenPlaysSound()
    {
        AudioSource ui = AudioManager.instance.GetComponents<AudioSource>()[2];  // after the music channel's two
        int played = ui.oneShots.Count;
        Action hint = SysDelegate.hideFloatHint;
        List<string> log = new List<string>();
        SysDelegate.hideFloatHint = () => log.Add("hint");
        OnClickWrapper wrapper = new GameObject("ok").AddComponent<OnClickWrapper>();
        wrapper.soundName = "sound_click";
        try
        {
            // With no onClick set, the wrapper neither hides the hint nor plays a sound, since the
            // count checked later rises by only one.
            wrapper.OnClick();
            Assert.Empty(log);
            wrapper.onClick = go => log.Add(go.name + (ui.oneShots.Count - played));
            wrapper.OnClick();
            // The hint is hidden before the callback runs, and the callback still sees no new
            // one-shot, so the sound is played after it.
            Assert.Equal(new[] { "hint", "ok0" }, log);
            Assert.Equal(played + 1, ui.oneShots.Count);
            Assert.Equal("sound_click", ui.oneShots.Last().clip.name);
        }
        finally
        {
            SysDelegate.hideFloatHint = hint;
            UnityEngine.Object.Destroy(wrapper.gameObject);
        }
    }
}
