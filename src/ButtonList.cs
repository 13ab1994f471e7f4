/*
 * Lays out a strip of candidate menu buttons, shows only those whose status flag is set, and
 * animates them sliding in and out or fading in when newly unlocked. The parallel candiButtons and
 * candiStatus arrays decide what is shown. The buttons list holds the shown ones in candidate
 * order, and each slot position is computed from its index, the Style and the size fields. Status
 * is copied into a static dictionary keyed by the object's hierarchy path plus the current user
 * name, so a later instance with the same path and user restores it in Awake. The first
 * ForeachEnable creates that record instantly, and later calls animate only buttons that have
 * become valid. Animations switch colliders off at their start and turn them back on only for
 * buttons that end up usable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LocalUtils;
using LocalUtils.Animations;

public class ButtonList : MonoBehaviour
{
    public enum Style
    {
        FromLeftToRight,
        FromRightToLeft,
        FromTopToBottom,
        FromBottomToTop,
    }

    /// <summary>
    /// Curve passed to MyTween.Tween for the insert and unlock animations; the slides use fixed
    /// EaseInQuad and EaseOutQuad curves instead.
    /// </summary>
    public MyTween.TweenType tweenType;

    /// <summary>
    /// Duration in seconds of SlideIn and SlideOut, handed to Utils.TimeLerp01.
    /// </summary>
    public float slideTime = 0.5f;
    /// <summary>
    /// Every button the strip can ever show, in layout order; must have the same length as
    /// candiStatus, which Awake and DirectEnable assert.
    /// </summary>
    public Transform[] candiButtons;
    /// <summary>
    /// candiStatus[i] is true when candiButtons[i] is shown; overwritten from the per-user snapshot
    /// in Awake and set to true as buttons unlock.
    /// </summary>
    public bool[] candiStatus;
    /// <summary>
    /// When true, the first shown button never moves or fades during slides and keeps its collider
    /// after SlideOut, so the others slide out from under it and back.
    /// </summary>
    public bool stayFirst = true;
    /// <summary>
    /// Optional backdrop whose scale along the strip axis is set to the fraction of candidates
    /// shown, e.g. 3 of 5 gives 0.6.
    /// </summary>
    public Transform shadow;

    public Style style = Style.FromRightToLeft;
    /// <summary>
    /// Duration in real seconds of each insert phase and of the unanimated fade in DoAniEnable.
    /// </summary>
    public float fadeInSec = 0.25f;

    /// <summary>
    /// Sizes are in local units; one slot spans a button plus one btnInterval along the strip axis.
    /// </summary>
    public int btnHeight = 100;
    public int btnWidth = 86;
    public int btnInterval = 14;

    /// <summary>
    /// When true, newly unlocked buttons are appended and faded in together instead of pushing the
    /// others aside one at a time.
    /// </summary>
    public bool disableMoveAni;

    /// <summary>
    /// The index in this list is the slot index used for positioning, so list order must match
    /// on-screen order; slot 0 is nearest the strip origin.
    /// </summary>
    List<Transform> buttons;  //enabled buttons

    Dictionary<string, int> candiMap;

    /// <summary>
    /// Status snapshots keyed by GetSelfName; static, so they outlive this component and are shared
    /// by every ButtonList.
    /// </summary>
    static Dictionary<string, bool[]> allLists = new Dictionary<string, bool[]>();
    /// <summary>
    /// Drops all snapshots, so the next ForeachEnable on each strip takes the instant ForeachInit
    /// path again.
    /// </summary>
    static public void Clear()
    {
        allLists.Clear();
    }

    // Use this for initialization
    void Awake()
    {
        // Awake builds buttons and selfName, which every later call depends on; a restored
        // snapshot is copied element by element, so candiStatus stays a separate array from the
        // stored one.
        buttons = new List<Transform>();
        candiMap = new Dictionary<string, int>();
        for (int i = 0; i < candiButtons.Length; ++i)
        {
            candiMap[candiButtons[i].name] = i;
        }
        selfName = GetSelfName();
        //restore status if need
        if (allLists.ContainsKey(selfName))
        {
            var status = allLists[selfName];
            Utils.Assert(status.Length == candiStatus.Length);
            for (int i = 0; i < candiStatus.Length; ++i)
            {
                candiStatus[i] = status[i];
            }
        }
        // Lays out the restored or inspector status instantly, with no animation.
        DirectEnable();
    }

    /// <summary>
    /// Centre of slot index, measured from the strip origin in the direction named by style.
    /// Example: FromRightToLeft with width 86, interval 14 and index 2 gives x = -(100 * 2) - 43 =
    /// -243, y = 50. An unknown style gives the origin.
    /// </summary>
    Vector3 GetTargetLocalPos(int index)
    {

        switch (style)
        {
            case Style.FromLeftToRight:
                return new Vector3((btnWidth + btnInterval) * index + btnWidth * 0.5f, btnHeight * 0.5f, 0);
            case Style.FromRightToLeft:
                return new Vector3(-(btnWidth + btnInterval) * index - btnWidth * 0.5f, btnHeight * 0.5f, 0);
            case Style.FromTopToBottom:
                return new Vector3(btnWidth * 0.5f, -(btnHeight + btnInterval) * index - btnHeight * 0.5f, 0);
            case Style.FromBottomToTop:
                return new Vector3(btnWidth * 0.5f, (btnHeight + btnInterval) * index + btnHeight * 0.5f, 0);
            default:
                break;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Instant version of SlideIn: every shown button ends fully opaque at its slot with its
    /// collider on and the shadow visible, and onFinish runs before returning.
    /// </summary>
    public void DirectSlideIn(System.Action onFinish = null)
    {
        for (int i = 0; i < buttons.Count; ++i)
        {
            Disable(buttons[i]);
            if (i == 0 && stayFirst)
            {
                FadeIn(buttons[i], 1);
            }
            else
            {
                FadeIn(buttons[i], 0);
            }
        }
        Vector3[] startPos = new Vector3[buttons.Count];
        Vector3[] targetPos = new Vector3[buttons.Count];
        for (int i = 0; i < buttons.Count; ++i)
        {
            startPos[i] = buttons[0].localPosition;
            targetPos[i] = GetTargetLocalPos(i);
        }
        for (int i = 0; i < buttons.Count; ++i)
        {
            if (i == 0 && stayFirst)
            {
                continue;
            }
            else
            {
                FadeIn(buttons[i], 1);
                buttons[i].localPosition = targetPos[i];
            }
        }
        for (int i = 0; i < buttons.Count; ++i)
        {
            Enable(buttons[i]);
        }
        if (shadow != null)
        {
            shadow.gameObject.SetActive(true);
        }
        if (onFinish != null)
            onFinish();
    }
    /// <summary>
    /// Instant version of SlideOut: every button except a kept first one gets alpha 0 and stays
    /// where it is with its collider off, so it can't be clicked until a slide in.
    /// </summary>
    public void DirectSlideOut(System.Action onFinish = null)
    {
        for (int i = 0; i < buttons.Count; ++i)
        {
            Disable(buttons[i]);
        }
        Vector3[] originPos = new Vector3[buttons.Count];
        for (int i = 0; i < buttons.Count; ++i)
        {
            originPos[i] = buttons[i].localPosition;
        }
        for (int i = 0; i < buttons.Count; ++i)
        {
            if (i == 0 && stayFirst)
            {
                continue;
            }
            else
            {
                FadeIn(buttons[i], 0);
                buttons[i].localPosition = originPos[i];
            }
        }
        if (stayFirst)
        {
            Enable(buttons[0]);
        }
        if (shadow != null)
        {
            shadow.gameObject.SetActive(false);
        }
        if (onFinish != null)
            onFinish();
    }

    /// <summary>
    /// Moves every button except a kept first one toward buttons[0]'s position while alpha falls
    /// from 1 to 0 with EaseInQuad. It reads buttons[0], so at least one button must be shown.
    /// </summary>
    IEnumerator DoSlideOut(System.Action onFinish)
    {
        for (int i = 0; i < buttons.Count; ++i)
        {
            Disable(buttons[i]);
        }
        Vector3[] startPos = new Vector3[buttons.Count];
        Vector3 targetPos = buttons[0].localPosition;
        for (int i = 0; i < buttons.Count; ++i)
        {
            startPos[i] = buttons[i].localPosition;
        }
        yield return StartCoroutine(Utils.TimeLerp01(slideTime, true, t =>
        {
            for (int i = 0; i < buttons.Count; ++i)
            {
                if (i == 0 && stayFirst)
                {
                    continue;
                }

                // tout runs from 1 to 0, so the Lerp starts at each button's own position and ends
                // on top of the first button.
                float tout = MyTween.Tween(MyTween.TweenType.EaseInQuad, 1.0f, 0.0f, t);
                FadeIn(buttons[i], tout);
                buttons[i].localPosition = Vector3.Lerp(targetPos, startPos[i], tout);
            }
        }));
        if (stayFirst)
        {
            Enable(buttons[0]);
        }
        if (shadow != null)
        {
            shadow.gameObject.SetActive(false);
        }

        if (onFinish != null)
            onFinish();
    }

    /// <summary>
    /// Reverse of DoSlideOut: non-first buttons start transparent and stacked at buttons[0]'s
    /// current position, then move to their slots while turning opaque with EaseOutQuad. All
    /// colliders come back only after the full slideTime.
    /// </summary>
    IEnumerator DoSlideIn(System.Action onFinish)
    {
        for (int i = 0; i < buttons.Count; ++i)
        {
            Disable(buttons[i]);
            if (i == 0 && stayFirst)
            {
                FadeIn(buttons[i], 1);
            }
            else
            {
                FadeIn(buttons[i], 0);
            }
        }
        Vector3[] startPos = new Vector3[buttons.Count];
        Vector3[] targetPos = new Vector3[buttons.Count];
        for (int i = 0; i < buttons.Count; ++i)
        {
            // Every start is the first button's position, so the others emerge from it; with
            // stayFirst false the first button itself moves from where it is to slot 0.
            startPos[i] = buttons[0].localPosition;
            targetPos[i] = GetTargetLocalPos(i);
        }
        yield return StartCoroutine(Utils.TimeLerp01(slideTime, true, t =>
        {
            for (int i = 0; i < buttons.Count; ++i)
            {
                if (i == 0 && stayFirst)
                {
                    continue;
                }

                float tin = MyTween.Tween(MyTween.TweenType.EaseOutQuad, 0.0f, 1.0f, t);
                FadeIn(buttons[i], tin);
                buttons[i].localPosition = Vector3.Lerp(startPos[i], targetPos[i], tin);
            }
        }));
        for (int i = 0; i < buttons.Count; ++i)
        {
            Enable(buttons[i]);
        }
        if (shadow != null)
        {
            shadow.gameObject.SetActive(true);
        }

        if (onFinish != null)
            onFinish();
    }

    /// <summary>
    /// Returns at once; onFinish runs when the coroutine ends, about slideTime later.
    /// </summary>
    public void SlideOut(System.Action onFinish = null)
    {
        StartCoroutine(DoSlideOut(onFinish));
    }

    /// <summary>
    /// As with SlideOut, buttons are not clickable until onFinish runs.
    /// </summary>
    public void SlideIn(System.Action onFinish = null)
    {
        StartCoroutine(DoSlideIn(onFinish));
    }

    /// <summary>
    /// Rebuilds buttons from candiStatus in candidate order, packs shown ones into consecutive
    /// slots, deactivates the rest and resizes the shadow. Example: status T,F,T puts candidates 0
    /// and 2 in slots 0 and 1 and the shadow at 2/3.
    /// </summary>
    void DirectEnable()
    {
        Utils.Assert(candiButtons.Length == candiStatus.Length);
        int cnt = 0;
        buttons.Clear();
        for (int i = 0; i < candiButtons.Length; ++i)
        {
            if (candiStatus[i])
            {
                Add(candiButtons[i]);
                ++cnt;
            }
            else
            {
                candiButtons[i].gameObject.SetActive(false);
            }
        }
        SetShadow((float)cnt / candiButtons.Length);
    }

    /// <summary>
    /// Snapshot key, fixed in Awake; a change of current user after Awake does not change it for
    /// this instance.
    /// </summary>
    string selfName;
    /// <summary>
    /// Joins the object's name with each ancestor's name going upward, then the current user name,
    /// e.g. Strip under Menu under Root for player1 gives Strip.Menu.Root.player1. Two strips with
    /// the same path share one snapshot.
    /// </summary>
    string GetSelfName()
    {
        string name = transform.name;
        for (var current = transform.parent; current != null; current = current.parent)
        {
            name += "." + current.name;
        }
        return name + "." + LocalPlayerData.CurrentUserName;
    }

    /// <summary>
    /// Scales only the axis the strip grows along; an unknown style leaves the shadow unchanged.
    /// </summary>
    void SetShadow(float rate)
    {
        if (shadow == null)
        {
            return;
        }
        switch (style)
        {
            case Style.FromLeftToRight:
            case Style.FromRightToLeft:
                shadow.localScale = new Vector3(rate, 1, 1);
                break;
            case Style.FromTopToBottom:
            case Style.FromBottomToTop:
                shadow.localScale = new Vector3(1, rate, 1);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Reads back the value SetShadow wrote, or 0 without a shadow; DoInsert uses it as the start
    /// of the animated shadow change.
    /// </summary>
    float GetShadowRate()
    {
        if (shadow == null)
        {
            return 0;
        }
        switch (style)
        {
            case Style.FromLeftToRight:
            case Style.FromRightToLeft:
                return shadow.localScale.x;
            case Style.FromTopToBottom:
            case Style.FromBottomToTop:
                return shadow.localScale.y;
            default:
                break;
        }
        return 0;
    }

    /// <summary>
    /// Sets alpha on every NGUI sprite, label and texture under button while keeping their RGB; it
    /// serves for any alpha, 0 included.
    /// </summary>
    void FadeIn(Transform button, float alpha)
    {
        Utils.Traverse(button, child =>
        {
            UISprite sprite = child.GetComponent<UISprite>();
            if (sprite != null)
            {
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
            }
            UILabel label = child.GetComponent<UILabel>();
            if (label != null)
            {
                label.color = new Color(label.color.r, label.color.g, label.color.b, alpha);
            }
            UITexture texture = child.GetComponent<UITexture>();
            if (texture != null)
            {
                texture.color = new Color(texture.color.r, texture.color.g, texture.color.b, alpha);
            }
        });
    }

    /// <summary>
    /// Switches off the colliders Unity45Updater.GetCollider returns for the button's children so
    /// it can't be clicked while it animates.
    /// </summary>
    void Disable(Transform button)
    {
        Utils.Traverse(button, child =>
        {
            var col = Unity45Updater.GetCollider(child);
            if (col != null)
            {
                col.enabled = false;
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// Counterpart of Disable, called once an animation has left the button in place.
    /// </summary>
    void Enable(Transform button)
    {
        Utils.Traverse(button, child =>
        {
            var col = Unity45Updater.GetCollider(child);
            if (col != null)
            {
                col.enabled = true;
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// Makes room at slot index and fades newBtn into it, in two phases of fadeInSec each: first
    /// the buttons from index onward move one slot further along the strip while the shadow grows,
    /// then newBtn fades from 0 to 1. newBtn joins buttons only at the end, so the loops over
    /// buttons never touch it. The caller must already have set the candidate's status, so the
    /// shadow target counts it.
    /// </summary>
    IEnumerator DoInsert(int index, Transform newBtn, System.Action onFinish)
    {
        //new
        FadeIn(newBtn, 0);
        newBtn.gameObject.SetActive(true);
        yield return null;
        Disable(newBtn);
        //last to index
        for (int i = buttons.Count - 1; i >= 0; --i)
        {
            Disable(buttons[i]);
        }
        List<Vector3> startPos = new List<Vector3>();
        List<Vector3> toPos = new List<Vector3>();
        // Example: FromLeftToRight, width 86, interval 14, buttons at x 43, 143, 243 and index 1:
        // newBtn is placed at 143 and the two later buttons are sent to 243 and 343.
        for (int i = index; i < buttons.Count; ++i)
        {
            startPos.Add(buttons[i].transform.localPosition);
        }
        switch (style)
        {
            case Style.FromLeftToRight:
                newBtn.transform.localPosition = new Vector3((btnWidth + btnInterval) * index + btnWidth * 0.5f, btnHeight * 0.5f, 0);
                for (int i = index; i < buttons.Count; ++i)
                {
                    toPos.Add(buttons[i].transform.localPosition + new Vector3(btnWidth + btnInterval, 0, 0));
                }
                break;
            case Style.FromRightToLeft:
                newBtn.transform.localPosition = new Vector3(-(btnWidth + btnInterval) * index - btnWidth * 0.5f, btnHeight * 0.5f, 0);
                for (int i = index; i < buttons.Count; ++i)
                {
                    toPos.Add(buttons[i].transform.localPosition + new Vector3(-(btnWidth + btnInterval), 0, 0));
                }
                break;
            case Style.FromTopToBottom:
                newBtn.transform.localPosition = new Vector3(btnWidth * 0.5f, -(btnHeight + btnInterval) * index - btnHeight * 0.5f, 0);
                for (int i = index; i < buttons.Count; ++i)
                {
                    toPos.Add(buttons[i].transform.localPosition + new Vector3(0, -(btnHeight + btnInterval), 0));
                }
                break;
            case Style.FromBottomToTop:
                newBtn.transform.localPosition = new Vector3(btnWidth * 0.5f, (btnHeight + btnInterval) * index + btnHeight * 0.5f, 0);
                for (int i = index; i < buttons.Count; ++i)
                {
                    toPos.Add(buttons[i].transform.localPosition + new Vector3(0, (btnHeight + btnInterval), 0));
                }
                break;
            default:
                break;
        }
        //shadow
        float startRate = GetShadowRate();
        float endRate = startRate;
        if (shadow != null)
        {
            int cnt = 0;
            // Counts all shown candidates, the new one included, e.g. 4 of 5 gives a shadow target
            // of 0.8.
            for (int i = 0; i < candiStatus.Length; ++i)
            {
                if (candiStatus[i])
                    ++cnt;
            }
            endRate = (float)cnt / candiStatus.Length;
        }
        // Real time rather than scaled time drives both phases, so they run even when
        // Time.timeScale is 0.
        float start = Time.realtimeSinceStartup;
        float dt = 0;
        while (dt < fadeInSec)
        {
            float t = Mathf.Clamp01(dt / fadeInSec);
            for (int i = index; i < buttons.Count; ++i)
            {
                int j = i - index;
                float x = MyTween.Tween(tweenType, startPos[j].x, toPos[j].x, t);
                float y = MyTween.Tween(tweenType, startPos[j].y, toPos[j].y, t);
                buttons[i].transform.localPosition = new Vector3(x, y, 0);
            }
            if (shadow != null)
            {
                SetShadow(MyTween.Tween(tweenType, startRate, endRate, t));
            }
            yield return null;
            dt = Time.realtimeSinceStartup - start;
        }
        // Snaps to the exact targets, since the loop stops once fadeInSec has elapsed and may
        // never apply t = 1.
        for (int i = index; i < buttons.Count; ++i)
        {
            buttons[i].transform.localPosition = toPos[i - index];
        }
        if (shadow != null)
        {
            SetShadow(endRate);
        }
        //new btn
        start = Time.realtimeSinceStartup;
        dt = 0;
        while (dt < fadeInSec)
        {
            float t = Mathf.Clamp01(dt / fadeInSec);
            FadeIn(newBtn, MyTween.Tween(tweenType, 0, 1, t));
            yield return null;
            dt = Time.realtimeSinceStartup - start;
        }
        FadeIn(newBtn, 1);
        // Inserting at index keeps list order equal to slot order for later inserts and slides.
        buttons.Insert(index, newBtn);
        for (int i = buttons.Count - 1; i >= 0; --i)
        {
            Enable(buttons[i]);
        }
        if (onFinish != null)
            onFinish();
    }

    void AniInsert(int index, Transform newBtn, System.Action onFinish)
    {
        StartCoroutine(DoInsert(index, newBtn, onFinish));
    }

    /// <summary>
    /// Places newBtn in the slot after the current last button and activates it; it leaves
    /// colliders, alpha and candiStatus alone.
    /// </summary>
    void Add(Transform newBtn)
    {
        int index = buttons.Count;
        switch (style)
        {
            case Style.FromLeftToRight:
                newBtn.transform.localPosition = new Vector3((btnWidth + btnInterval) * index + btnWidth * 0.5f, btnHeight * 0.5f, 0);
                break;
            case Style.FromRightToLeft:
                newBtn.transform.localPosition = new Vector3(-(btnWidth + btnInterval) * index - btnWidth * 0.5f, btnHeight * 0.5f, 0);
                break;
            case Style.FromTopToBottom:
                newBtn.transform.localPosition = new Vector3(btnWidth * 0.5f, -(btnHeight + btnInterval) * index - btnHeight * 0.5f, 0);
                break;
            case Style.FromBottomToTop:
                newBtn.transform.localPosition = new Vector3(btnWidth * 0.5f, (btnHeight + btnInterval) * index + btnHeight * 0.5f, 0);
                break;
            default:
                break;
        }
        buttons.Add(newBtn);
        newBtn.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlocks the queued candidates. With movement, each one is inserted at its layout slot, and
    /// the next waits until that insert's onFinish clears isWaiting, so inserts never overlap.
    /// Without movement, all are appended after the existing buttons and fade in together, so they
    /// can sit out of candidate order until the next DirectEnable.
    /// </summary>
    IEnumerator DoAniEnable(System.Collections.Generic.Queue<int> toEnable, System.Action onFinish)
    {
        if (toEnable.Count > 0)
        {
            if (!disableMoveAni)
            {
                while(toEnable.Count > 0)
                {
                    int ith = toEnable.Dequeue();
                    bool isWaiting = false;
                    // Skips an index that is already shown, such as a duplicate in the queue.
                    if (candiStatus[ith] == false)
                    {
                        // The slot is the number of shown candidates before ith, because buttons
                        // holds shown candidates in candidate order. Example: status T,F,T,F and
                        // ith 3 gives slot 2.
                        int pos = 0;
                        for (int i = 0; i < ith; ++i)
                        {
                            if (candiStatus[i])
                                ++pos;
                        }

                        // Status is set in both places before the insert starts; DoInsert counts
                        // it for the shadow, and allLists already holds selfName because
                        // ForeachEnable only comes here when it does.
                        candiStatus[ith] = true;
                        allLists[selfName][ith] = true;
                        isWaiting = true;
                        AniInsert(pos, candiButtons[ith], () => isWaiting = false);
                        while (isWaiting)
                            yield return null;
                    }
                }
            }
            else
            {
                var toEnab = toEnable.ToArray();
                for (int i = 0; i < toEnab.Length; ++i)
                {
                    int ith = toEnab[i];
                    Add(candiButtons[ith]);
                    Disable(candiButtons[ith]);
                    candiStatus[ith] = true;
                    allLists[selfName][ith] = true;
                }
                SetShadow((float)buttons.Count / candiButtons.Length);
                float start = Time.realtimeSinceStartup;
                float dt = 0;
                while (dt < fadeInSec)
                {
                    float t = Mathf.Clamp01(dt / fadeInSec);
                    for (int i = 0; i < toEnab.Length; ++i)
                    {
                        FadeIn(candiButtons[toEnab[i]], MyTween.Tween(tweenType, 0, 1, t));
                    }
                    yield return null;
                    dt = Time.realtimeSinceStartup - start;
                }
                for (int i = 0; i < toEnab.Length; ++i)
                {
                    int ith = toEnab[i];
                    FadeIn(candiButtons[ith], 1);
                    Enable(candiButtons[ith]);
                }
            }
        }
        if (onFinish != null)
            onFinish();
    }

    /// <summary>
    /// First-time setup: asks validCheck about every candidate, stores a copy of the result as this
    /// strip's snapshot, lays out instantly and calls onFinish synchronously. Buttons can be hidden
    /// here as well as shown.
    /// </summary>
    void ForeachInit(System.Func<string, bool> validCheck, System.Action onFinish)
    {
        for (int i = 0; i < candiStatus.Length; ++i)
        {
            candiStatus[i] = validCheck(candiButtons[i].name);
        }
        var status = new bool[candiStatus.Length];
        for (int i = 0; i < candiStatus.Length; ++i)
        {
            status[i] = candiStatus[i];
        }
        allLists[selfName] = status;
        DirectEnable();
        if (onFinish != null)
            onFinish();
    }

    /// <summary>
    /// Reports whether any hidden candidate now passes validCheck, without changing state;
    /// validCheck runs once per hidden candidate.
    /// </summary>
    public bool hasNewUnlock(System.Func<string, bool> validCheck)
    {
        Queue<int> toEnable = new Queue<int>();
        for (int i = 0; i < candiStatus.Length; ++i)
        {
            if (candiStatus[i] == false && validCheck(candiButtons[i].name))
            {
                toEnable.Enqueue(i);
            }
        }
        return (toEnable.Count > 0);
    }

    /// <summary>
    /// Queues hidden candidates that now pass, in candidate order; on this path shown buttons are
    /// never hidden, even if validCheck now fails for them.
    /// </summary>
    void ForeachAniEnable(System.Func<string, bool> validCheck, System.Action onFinish)
    {
        Queue<int> toEnable = new Queue<int>();
        for (int i = 0; i < candiStatus.Length; ++i)
        {
            if (candiStatus[i] == false && validCheck(candiButtons[i].name))
            {
                toEnable.Enqueue(i);
            }
        }
        StartCoroutine(DoAniEnable(toEnable, onFinish));
    }

    /// <summary>
    /// Entry point for applying unlock rules. The first call for this path and user, any call after
    /// Clear and any call with withoutAni set apply the rules instantly through ForeachInit; other
    /// calls only animate newly valid buttons in.
    /// </summary>
    public void ForeachEnable(System.Func<string, bool> validCheck, System.Action onFinish = null, bool withoutAni = false)
    {
        if (!withoutAni && allLists.ContainsKey(selfName))
        {
            ForeachAniEnable(validCheck, onFinish);
        }
        else
        {
            ForeachInit(validCheck, onFinish);
        }
    }
}
