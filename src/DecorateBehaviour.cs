/*
 * Base for components attached at runtime through Decorate, which activates the target hierarchy
 * first so the new component starts on an active object.
 */
using UnityEngine;
using LocalUtils;

public abstract class DecorateBehaviour : MonoBehaviour5
{
    protected virtual void Awake()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    public static T Decorate<T>(GameObject gb)
        where T : DecorateBehaviour
    {
        if (!gb.activeInHierarchy)
            Utils.SetActiveHierarchy(gb, true);

        return gb.AddComponent<T>();
    }
}
