/*
 * Keeps loaded assets by name, either in the shared set or in named groups that can be dropped
 * together, and makes instances of them. WarmupGameObject fills a pool of inactive instances that
 * CreateObject hands out first and Release takes back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectCache : SingletonBehaviour<ObjectCache>
{
    /// <summary>
    /// Assets loaded with isShared set, keyed by asset name.
    /// </summary>
    Dictionary<string, UnityEngine.Object> shared = new Dictionary<string, UnityEngine.Object>();
    /// <summary>
    /// Group name to that group's assets; ClearGroup drops a whole entry.
    /// </summary>
    Dictionary<string, Dictionary<string, UnityEngine.Object>> groups = new Dictionary<string, Dictionary<string, UnityEngine.Object>>();
    /// <summary>
    /// Asset name to spare inactive instances, parented under this object until handed out.
    /// </summary>
    Dictionary<string, Stack<GameObject>> pools = new Dictionary<string, Stack<GameObject>>();

    // Loads the assets at once; onFinished is called on the next frame.
    public void CacheAssets(bool isShared, string group, Action<float> progress, Action onFinished, params string[] names)
    {
        Dictionary<string, UnityEngine.Object> set = shared;
        // On a miss, TryGetValue sets set to null, so a new set is created for the group.
        if (!isShared && !groups.TryGetValue(group, out set))
        {
            set = new Dictionary<string, UnityEngine.Object>();
            groups.Add(group, set);
        }

        for (int i = 0; i < names.Length; i++)
        {
            // Names already held are not loaded again, including a repeat within the same call. A
            // failed load adds nothing, so a later call tries that name again.
            if (!set.ContainsKey(names[i]))
            {
                UnityEngine.Object asset = ResourceManager.instance.LoadAsset(names[i]);
                if (asset != null)
                    set.Add(names[i], asset);
            }
            if (progress != null)
                progress((i + 1f) / names.Length);
        }
        StartCoroutine(DoFinish(onFinished));
    }

    IEnumerator DoFinish(Action onFinished)
    {
        yield return null;
        if (onFinished != null)
            onFinished();
    }

    public UnityEngine.Object SharedObject(string name)
    {
        UnityEngine.Object asset;
        if (name == null)
            return null;
        // The shared set is searched first, then each group in turn; the first match wins.
        if (shared.TryGetValue(name, out asset))
            return asset;
        foreach (var set in groups.Values)
        {
            if (set.TryGetValue(name, out asset))
                return asset;
        }
        return null;
    }

    public UnityEngine.Object CreateObject(string name, bool active)
    {
        Stack<GameObject> pool;
        if (pools.TryGetValue(name, out pool) && pool.Count > 0)
        {
            GameObject pooled = pool.Pop();
            pooled.transform.parent = null;
            pooled.SetActive(active);
            return pooled;
        }
        return NewInstance(name, active);
    }

    UnityEngine.Object NewInstance(string name, bool active)
    {
        UnityEngine.Object asset = SharedObject(name);
        if (asset == null)
            return null;
        UnityEngine.Object obj = UnityEngine.Object.Instantiate(asset);
        // The instance takes the asset's name, because Release finds a pool by go.name.
        obj.name = name;
        GameObject go = obj as GameObject;
        if (go != null)
            go.SetActive(active);
        return obj;
    }

    public void WarmupGameObject(string name, int count)
    {
        Stack<GameObject> pool;
        if (!pools.TryGetValue(name, out pool))
        {
            pool = new Stack<GameObject>();
            pools.Add(name, pool);
        }
        // This tops the pool up to count and never shrinks it. It stops early when the asset is
        // not found.
        while (pool.Count < count)
        {
            GameObject go = NewInstance(name, false) as GameObject;
            if (go == null)
                return;
            go.transform.parent = transform;
            pool.Push(go);
        }
    }

    public void ClearGroup(string group, bool flag)
    {
        // Later lookups no longer find this group's assets. Instances already made and pooled
        // entries stay.
        groups.Remove(group);
    }

    // Takes back an instance of a pooled name; false for any other object.
    public bool Release(GameObject go)
    {
        Stack<GameObject> pool;
        if (!pools.TryGetValue(go.name, out pool))
            return false;
        // Contains keeps a repeated release from pushing the same instance twice; a repeated
        // release still returns true.
        if (!pool.Contains(go))
        {
            go.SetActive(false);
            go.transform.parent = transform;
            pool.Push(go);
        }
        return true;
    }
}
