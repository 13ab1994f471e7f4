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

    public bool isTimeout;

    public System.Collections.IEnumerator Run(float timeoutSec, System.Action onTimeout, System.Action<float> progress)
    {
        float end = Time.realtimeSinceStartup + timeoutSec;
        while (!isDone)
        {
            if (Time.realtimeSinceStartup > end)
            {
                isTimeout = true;
                if (onTimeout != null)
                    onTimeout();
                yield break;
            }
            if (progress != null)
                progress(this.progress);
            yield return null;
        }
    }
}
