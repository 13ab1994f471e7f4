/*
 * Frees its GameObject through Utils.Free as soon as the object is disabled, after invoking an
 * optional callback. Decorate reuses an existing component and replaces its callback.
 */
using System;
using LocalUtils;
using UnityEngine;

public class DestroyOnDisable : MonoBehaviour
{
    Action onFinish;

    void OnDisable()
    {
        if (onFinish != null)
            onFinish();

        Utils.Free(gameObject);
    }

    public static DestroyOnDisable Decorate(GameObject gb, Action onFinish)
    {
        var component = Utils.GetOrAddComponent<DestroyOnDisable>(gb);
        component.onFinish = onFinish;
        return component;
    }
}
