/*
 * Plays a named effect under this object once its assets are cached and the object is active in
 * the hierarchy. Play only sets flags, and Update starts the DoPlay coroutine on the next active
 * frame. DoPlay spawns the effect, then sets its layer, particle size and render queue. The flags
 * isStop, isPlaying and isPlayed are shared by the lifecycle callbacks, the stop check and the
 * finish callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LocalUtils;

public class UI3DFX : MonoBehaviour {
    const string groupNamePre = "UI3DFX_";
    string groupName = string.Empty;

    public string fxName;
    public int depth;

    bool isStop;
    bool isPlaying;
    /// <summary>
    /// Shared by all instances and incremented in Awake before init, so each instance gets its own
    /// cache group, e.g. "UI3DFX_3" when index is 3.
    /// </summary>
    static int index;

    bool isInitialized;
    bool isWaiting;
    public UI3DFX() {
    }

    void OnEnable() {
        if (isPlayed && !isPlaying && !isStop) {
            Play(onFinished);
        }

        isStop = false;
    }

    void Awake() {
        index ++;
        groupName = groupNamePre + index.ToString();
        init();
    }

    void init() {
        if (string.IsNullOrEmpty(fxName)) {
            return;
        }

        // Reset so that DoPlay waits for the caching callback of the newly requested asset.
        isInitialized = false;
        ObjectCache.instance.CacheAssets(false, groupName, null, () => {
            isInitialized = true;
        }, fxName);
    }

    void OnDestroy() {
        isInitialized = false;
        ObjectCache.instance.ClearGroup(groupName, false);
    }

    void OnDisable() {
        isStop = true;
        // Going inactive ends a DoPlay still waiting; unless stopped, Update starts it again once active.
        if (isWaiting && !gameObject.activeInHierarchy) {
            isWaiting = isPlaying = false;
            toPlay = isPlayed;
        }
    }

    public bool IsPlaying {
        get {
            return isPlaying;
        }
    }

    bool toPlay;
    Action onFinished;
    bool isPlayed;

    void Update() {
        if (toPlay) {
            toPlay = false;
            // toPlay is cleared first, so one Play request starts only one coroutine.
            StartCoroutine(DoPlay(onFinished));
        }
    }

    IEnumerator DoPlay(Action onFinished) {
        isStop = false;
        isPlaying = true;
        isWaiting = true;
        // Polls once per frame until the caching callback has fired and the object is active.
        while (!isInitialized || !gameObject.activeInHierarchy) {
            yield return null;
        }
        isWaiting = false;

        SysDelegate.playLocalFx(fxName, transform, (fx, ps) => {
            Utils.SetLayer(fx, gameObject.layer);
            var panel = Utils.FindInParents<UIPanel>(gameObject);
            var particles = new List<ParticleSystem>();
            Utils.Traverse(fx.transform, trans => {
                var particle = trans.GetParticleSystem();
                if (particle != null) {
                    particles.Add(particle);
                } else {
                    var render = trans.GetRenderer();
                    if (render != null) {
                        // With no UIPanel above, falls back to 3000; e.g. a panel starting at 3000
                        // with depth 5 gives 3005.
                        render.material.renderQueue = (panel != null ? panel.startingRenderQueue : 3000) + depth;
                    }
                }

            });

            for (int i = 0; i < particles.Count; i++) {
                var particle = particles[i];
                particle.startSize *= ScaleManager.instance.Scale;

                if (panel != null) {
                    particle.GetRenderer().material.renderQueue = panel.startingRenderQueue + depth;
                } else {
                    particle.GetRenderer().material.renderQueue = 3000 + depth;
                }
            }
        }, () => isStop || !enabled, () => {
            isPlayed = false;
            isPlaying = false;
            isStop = true;
            if (onFinished != null) {
                onFinished();
            }
        }, false);
    }

    public void Play(string fxName, Action onFinished = null) {
        if (string.IsNullOrEmpty(fxName)) {
            return;
        }

        this.fxName = fxName;
        init();
        Play(onFinished);
    }

    public void Play(Action onFinished = null) {
        // Repeat calls are ignored until the finish callback or Stop clears isPlayed.
        if (string.IsNullOrEmpty(fxName) || isPlayed) {
            return;
        }

        isPlayed = true;
        toPlay = true;
        this.onFinished = onFinished;
    }

    public void Stop() {
        isPlayed = false;
        isStop = true;
    }
}
