/*
 * Keeps loaded AssetBundles keyed by name, each stamped with the real time it was last added or
 * touched, and unloads them on request. BundleCacheRec holds one bundle and its timestamp, and
 * BundleCache owns the name-to-record map. Callers add bundles with AddCache, refresh them with
 * UpdateBundle, and call GarbageCollect to drop either every entry or only those idle longer than
 * DatedTime seconds.
 */
using UnityEngine;
using System.Collections.Generic;

internal class BundleCacheRec
{
    private float lastTime;
    private AssetBundle bundle;
    public const float DatedTime = 300;
    public BundleCacheRec()
    {

    }

    public float LastTime
    {
        get { return lastTime; }
        set { lastTime = value; }
    }

    public AssetBundle Bundle
    {
        get { return bundle; }
        set { bundle = value; }
    }

    public bool IsDated
    {
        // Uses unscaled real time since the last touch, so Time.timeScale has no effect; for
        // example, lastTime 100 and now 401 gives 301 > 300, so the record is dated.
        get { return Time.realtimeSinceStartup - lastTime > DatedTime; }
    }
}
internal class BundleCache
{
    private Dictionary<string, BundleCacheRec> bundleCache;
    public BundleCache()
    {
        bundleCache = new Dictionary<string, BundleCacheRec>();
    }

    private BundleCacheRec GetBundleCacheRec(string name)
    {
        if (bundleCache.ContainsKey(name))
        {
            return bundleCache[name];
        }
        return null;
    }

    public AssetBundle FindBundle(string name)
    {
        BundleCacheRec rec = GetBundleCacheRec(name);
        if (rec != null)
        {
            return rec.Bundle;
        }
        return null;
    }

    /// <summary>
    /// If the name is already cached, the bundle argument is not stored: the existing record keeps
    /// its bundle and only its timestamp is refreshed.
    /// </summary>
    public void AddCache(string name, AssetBundle bundle)
    {
        BundleCacheRec rec = GetBundleCacheRec(name);
        if (rec == null)
        {
            rec = new BundleCacheRec();
            rec.Bundle = bundle;
            bundleCache.Add(name, rec);
        }
        rec.LastTime = Time.realtimeSinceStartup;
    }

    public void UpdateBundle(string name)
    {
        BundleCacheRec rec = GetBundleCacheRec(name);
        if (rec != null)
        {
            rec.LastTime = Time.realtimeSinceStartup;
        }
    }

    private bool canRecycle(BundleCacheRec bundle)
    {
        return true;
    }

    /// <summary>
    /// With force every entry qualifies, otherwise only dated ones; canRecycle returns true for
    /// every record, so age and force alone decide.
    /// </summary>
    public void GarbageCollect(bool force)//强制
    {
        List<string> removeList = new List<string>();
        if (force)
        {
            foreach (string key in bundleCache.Keys)
            {
                if (canRecycle(bundleCache[key]))
                {
                    removeList.Add(key);
                }
            }
        }
        else
        {
            foreach (string key in bundleCache.Keys)
            {
                BundleCacheRec rec = bundleCache[key];
                if (rec.IsDated && canRecycle(bundleCache[key]))
                {
                    removeList.Add(key);
                }
            }
        }
        // Keys are removed after enumeration because changing a Dictionary while iterating its
        // Keys throws; Unload(false) releases the bundle but leaves assets already loaded from it
        // alive.
        foreach(string key in removeList)
        {
            bundleCache[key].Bundle.Unload(false);
            bundleCache.Remove(key);
        }
    }
}
