/*
 * Plays pooled effect objects obtained from ObjectCache, one coroutine per effect. Each Play
 * overload creates the object, starts DoPlay or DoPlayNoPreempt and returns the object at once.
 * The coroutine places and parents the object, collects every particle system under it, calls
 * onStart and activates it. It then polls once per frame until the object is deactivated or
 * destroyed, userHalt returns true, or a non-looping effect has no live particle system left. On
 * exit it drops the object from the shared cache list, calls onFinish if the object still exists
 * and frees it, while HaltAll ends every running coroutine and frees whatever the cache still
 * holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FXManager : SingletonBehaviour<FXManager>
{

    /// <summary>
    /// True if any collected system still has particles or is emitting. IsAlive(false) checks only
    /// that one system, since GetAllParticleSystem already lists each descendant separately.
    /// Destroyed entries are skipped, and an empty list gives false.
    /// </summary>
    private bool IsPlaying(List<ParticleSystem> ps)
    {
        for (int i = ps.Count - 1; i >= 0; --i)
        {
            if (ps[i] != null && ps[i].IsAlive(false))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True if at least one non-null system in the list loops, so a single looping child keeps the
    /// whole effect running until it is halted.
    /// </summary>
    private bool IsLoop(List<ParticleSystem> ps)
    {
        for (int i = ps.Count - 1; i >= 0; --i)
        {
            if (ps[i] != null && ps[i].loop)
            {
                return true;
            }
        }
        return false;
    }

    private void Stop(List<ParticleSystem> ps)
    {
        for (int i = ps.Count - 1; i >= 0; --i)
        {
            if (ps[i] != null)
            {
                ps[i].Stop();
            }
        }
    }

    /// <summary>
    /// Depth-first walk that appends the system on trans and then those of all its descendants, so
    /// parents come before their children in the list. A null trans adds nothing.
    /// </summary>
    private void GetAllParticleSystem(Transform trans, List<ParticleSystem> ps)
    {
        if (trans != null)
        {
            ParticleSystem p = Unity45Updater.GetParticleSystem(trans);
            if (p != null)
            {
                ps.Add(p);
            }

            foreach (Transform child in trans)
            {
                GetAllParticleSystem(child, ps);
            }
        }
    }

    /// <summary>
    /// Unlike the list version, a transform with its own particle system answers with that system
    /// alone. Its children are searched, depth first, only when it has none. A null transform logs
    /// an error and gives false.
    /// </summary>
    private bool IsPlaying(Transform fx)
    {
        if (fx == null)
        {
            Debug.LogError("Transform fx is null.");
            return false;
        }
        var p = Unity45Updater.GetParticleSystem(fx);
        if (p == null)
        {
            foreach (Transform child in fx)
            {
                if (IsPlaying(child))
                {
                    return true;
                }
            }
            return false;
        }
        return Unity45Updater.GetParticleSystem(fx).IsAlive();
    }

    /// <summary>
    /// Same search rule as IsPlaying(Transform): the transform's own loop flag, or true when any
    /// child subtree loops.
    /// </summary>
    private bool IsLoop(Transform fx)
    {
        if (fx == null)
        {
            Debug.LogError("Transform fx is null.");
            return false;
        }
        var p = Unity45Updater.GetParticleSystem(fx);
        if (p == null)
        {
            foreach (Transform child in fx)
            {
                if (IsLoop(child))
                {
                    return true;
                }
            }
            return false;
        }
        return Unity45Updater.GetParticleSystem(fx).loop;
    }

    /// <summary>
    /// Effects whose coroutine is still running, so that HaltAll can free them after stopping the
    /// coroutines.
    /// </summary>
    private List<GameObject> cache = new List<GameObject>(512);

    /// <summary>
    /// Variant of DoPlay that refuses to stack. When parent already has a direct child with the
    /// effect's name, the new object is freed before it is cached or activated, and neither onStart
    /// nor onFinish runs.
    /// </summary>
    private IEnumerator DoPlayNoPreempt(GameObject fx, Vector3 pos, Quaternion rotation, Transform parent, System.Action<GameObject, List<ParticleSystem>> onStart, System.Func<bool> userHalt, System.Action onFinish, bool needPs = false)
    {
        if (fx == null)
        {
            yield break;
        }
        fx.transform.position = pos;
        fx.transform.rotation = rotation;
        if (parent != null)
        {
            Transform sameFx = parent.Find(fx.name);
            if (sameFx != null)
            {
                LocalUtils.Utils.Free(fx);
                yield break;
            }
            LocalUtils.Utils.MakeRelation(fx.transform, parent, true);
        }
        cache.Add(fx);
        List<ParticleSystem> ps = new List<ParticleSystem>(8);
        GetAllParticleSystem(fx.transform, ps);
        if (onStart != null)
        {
            onStart(fx, ps);
        }
        LocalUtils.Utils.SetActive(fx, true);
        // With no particle systems at all the effect counts as looping, so only userHalt,
        // deactivation or destruction can end it. The flag is computed once, before the loop.
        bool isLoop = ps == null || ps.Count == 0 || this.IsLoop(ps);
        // activeSelf here: deactivating a parent does not end this effect, whereas DoPlay stops on
        // activeInHierarchy.
        while (fx != null && fx.activeSelf)
        {
            if (userHalt != null && userHalt())
            {
                break;
            }
            if (!isLoop && !IsPlaying(ps))
            {
                break;
            }
            yield return null;
        }
        cache.Remove(fx);
        // Unity's null check also catches a destroyed object; in that case onFinish is skipped and
        // nothing is freed.
        if (fx != null)
        {
            if (onFinish != null)
            {
                onFinish();
            }
            LocalUtils.Utils.Free(fx);
        }
    }

    /// <summary>
    /// The object is cached before anything else, so HaltAll can still reach it if a later step
    /// throws and ends the coroutine. The loop ends when the object or any ancestor is deactivated.
    /// </summary>
    private IEnumerator DoPlay(GameObject fx, Vector3 pos, Quaternion rotation, Transform parent, System.Action<GameObject, List<ParticleSystem>> onStart, System.Func<bool> userHalt, System.Action onFinish, bool needPs = false)
    {
        if (fx == null)
        {
            yield break;
        }
        cache.Add(fx);
        fx.transform.position = pos;
        fx.transform.rotation = rotation;
        if (parent != null)
        {
            LocalUtils.Utils.MakeRelation(fx.transform, parent, true);
        }
        List<ParticleSystem> ps = new List<ParticleSystem>(8);
        GetAllParticleSystem(fx.transform, ps);
        if (onStart != null)
        {
            onStart(fx, ps);
        }
        LocalUtils.Utils.SetActive(fx, true);
        bool isLoop = ps == null || ps.Count == 0 || this.IsLoop(ps);
        while (fx != null && fx.activeInHierarchy)
        {
            if (userHalt != null && userHalt())
            {
                break;
            }
            if (!isLoop && !IsPlaying(ps))
            {
                break;
            }
            yield return null;
        }
        cache.Remove(fx);
        if (fx != null)
        {
            if (onFinish != null)
            {
                onFinish();
            }
            LocalUtils.Utils.Free(fx);
        }
    }

    /// <summary>
    /// StopAllCoroutines comes first so no coroutine resumes and frees an object again. Stopped
    /// coroutines skip their cleanup, so onFinish is not called and the loop frees every tracked
    /// object instead.
    /// </summary>
    public void HaltAll()
    {
        this.StopAllCoroutines();
        for (var i = cache.Count - 1; i >= 0; --i)
        {
            var fx = cache[i];
            LocalUtils.Utils.Free(fx);
        }
        cache.Clear();
    }

    /// <summary>
    /// Plays at a world position with identity rotation and no parent. If ObjectCache cannot create
    /// the name it logs and returns null; otherwise it returns the object while it is still
    /// playing.
    /// </summary>
    public GameObject PlayWorld(string fxFullName, Vector3 worldPos, System.Func<bool> userHalt, System.Action onFinish)
    {
        GameObject fx = ObjectCache.instance.CreateObject(fxFullName, false) as GameObject;
        if (fx == null)
        {
            Debug.LogError("no fx with name " + fxFullName);
            return null;
        }
        this.StartCoroutine(this.DoPlay(fx, worldPos, Quaternion.identity, null, null, userHalt, onFinish));
        return fx;
    }

    public GameObject PlayWorld(string fxFullName, Vector3 worldPos, System.Action<GameObject, List<ParticleSystem>> onStart, System.Func<bool> userHalt, System.Action onFinish, bool needPs = false)
    {
        GameObject fx = ObjectCache.instance.CreateObject(fxFullName, false) as GameObject;
        if (fx == null)
        {
            Debug.LogError("no fx with name " + fxFullName);
            return null;
        }
        this.StartCoroutine(this.DoPlay(fx, worldPos, Quaternion.identity, null, onStart, userHalt, onFinish, needPs));
        return fx;
    }

    /// <summary>
    /// Attaches under parent with zero position and identity rotation.
    /// </summary>
    public GameObject PlayLocal(string fxFullName, Transform parent, System.Func<bool> userHalt, System.Action onFinish)
    {
        GameObject fx = ObjectCache.instance.CreateObject(fxFullName, false) as GameObject;
        if (fx == null)
        {
            Debug.LogError("no fx with name " + fxFullName);
            return null;
        }
        this.StartCoroutine(this.DoPlay(fx, Vector3.zero, Quaternion.identity, parent, null, userHalt, onFinish));
        return fx;
    }

    /// <summary>
    /// StartCoroutine runs the coroutine synchronously up to its first yield, so the duplicate test
    /// and activation have already happened by the check below.
    /// </summary>
    public GameObject PlayLocalNoPreempt(string fxFullName, Transform parent, System.Func<bool> userHalt, System.Action onFinish)
    {
        GameObject fx = ObjectCache.instance.CreateObject(fxFullName, false) as GameObject;
        if (fx == null)
        {
            Debug.LogError("no fx with name " + fxFullName);
            return null;
        }
        this.StartCoroutine(this.DoPlayNoPreempt(fx, Vector3.zero, Quaternion.identity, parent, null, userHalt, onFinish));
        // Not started when parent already had one of that name: the caller gets that one.
        return fx.activeSelf ? fx : parent.Find(fx.name).gameObject;
    }

    /// <summary>
    /// Uses the given localPos and localRotation instead of zero and identity.
    /// </summary>
    public GameObject PlayLocal(string fxFullName, Transform parent, Vector3 localPos, Quaternion localRotation, System.Action<GameObject, List<ParticleSystem>> onStart, System.Func<bool> userHalt, System.Action onFinish, bool needPs = false)
    {
        GameObject fx = ObjectCache.instance.CreateObject(fxFullName, false) as GameObject;
        if (fx == null)
        {
            Debug.LogError("no fx with name " + fxFullName);
            return null;
        }
        this.StartCoroutine(this.DoPlay(fx, localPos, localRotation, parent, onStart, userHalt, onFinish, needPs));
        return fx;
    }

    /// <summary>
    /// onStart receives the object and its collected particle systems while the object is still
    /// inactive.
    /// </summary>
    public GameObject PlayLocal(string fxFullName, Transform parent, System.Action<GameObject, List<ParticleSystem>> onStart, System.Func<bool> userHalt, System.Action onFinish, bool needPs = false)
    {
        GameObject fx = ObjectCache.instance.CreateObject(fxFullName, false) as GameObject;
        if (fx == null)
        {
            Debug.LogError("no fx with name " + fxFullName);
            return null;
        }
        this.StartCoroutine(this.DoPlay(fx, Vector3.zero, Quaternion.identity, parent, onStart, userHalt, onFinish, needPs));
        return fx;
    }
}
