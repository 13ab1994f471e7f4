/*
 * Abstract view of a download: completion flag, progress, received bytes, error text and disposal.
 */
using UnityEngine;

public abstract class AbstractWWWAdapter
{
    public abstract void Dispose();

    public abstract bool isDone
    { get; }

    public abstract float progress
    { get; }

    public abstract byte[] bytes
    { get; }

    public abstract string error
    { get;}
}
