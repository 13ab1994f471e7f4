/*
 * Gives each MonoBehaviour5 subclass one static instance, set in Awake and kept across scene
 * loads, and logs an error in player builds when several objects of the type exist.
 */
using System;
using UnityEngine;

//check singleton
class MultiObjectsOfSingletonBehaviourCreated<T> : Exception where T : SingletonBehaviour<T>
{
    public MultiObjectsOfSingletonBehaviourCreated()
        : base("Multi objects of Singleton Behaviour " + typeof(T).ToString() + " has been Created.")
    {
    }

    public static void Check()
    {
        // In the editor the check returns at once, so duplicates are reported only in player
        // builds.
        if (Application.isEditor)
        {
            return;
        }
        var objs = UnityEngine.Object.FindObjectsOfType(typeof(T));
        if (objs.Length > 1)
        {
            Debug.LogError("Multi objects of singleton behaviour type " + typeof(T).ToString() + " has been created." + "Count:" + objs.Length);
        }
    }
}

public abstract class SingletonBehaviour<T> : MonoBehaviour5 where T : SingletonBehaviour<T>
{
    private static T _instance;

    public static T instance
    {
        get { return _instance; }
    }

    protected virtual void Awake()
    {
        MultiObjectsOfSingletonBehaviourCreated<T>.Check();
        // Each Awake overwrites the field, so if duplicates exist, the last one to wake becomes
        // the instance.
        _instance = (T)this;
        DontDestroyOnLoad(gameObject);
    }
}
