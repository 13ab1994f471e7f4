/*
 * Builds one ScriptableObject per subclass on first read of instance or on Init, and runs
 * AfterCreate once right after building it.
 */
using UnityEngine;

public abstract class SingletonScriptable<T> : ScriptableObject where T : SingletonScriptable<T>
{
    private static T _instance;

    public static T instance
    {
        get
        {
            // Unity's null comparison is true for a destroyed object, so reading instance after
            // destruction builds a new one.
            if (_instance == null)
            {
                _instance = ScriptableObject.CreateInstance<T>();
                _instance.AfterCreate();
            }

            return _instance;
        }
    }

    public static void Init()
    {
        if (_instance == null)
        {
            _instance = ScriptableObject.CreateInstance<T>();
            _instance.AfterCreate();
        }
    }

    protected abstract void OnDestroy();

    protected virtual void AfterCreate()
    {

    }
}
