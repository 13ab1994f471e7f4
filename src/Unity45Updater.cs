/*
 * Bridges Unity 4's component shortcuts (collider, particleSystem, renderer) and Unity 5, which
 * dropped them: each helper returns GetComponent of that type.
 */
using UnityEngine;

public static class Unity45Updater
{
    public static Collider GetCollider(this Transform trans)
    {
        return trans.GetComponent<Collider>();
    }

    public static ParticleSystem GetParticleSystem(this Transform trans)
    {
        return trans.GetComponent<ParticleSystem>();
    }

    public static Renderer GetRenderer(this Component comp)
    {
        return comp.GetComponent<Renderer>();
    }
}
