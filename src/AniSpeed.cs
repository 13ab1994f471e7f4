/*
 * Sets every animation state on this object to half speed at start.
 */
using UnityEngine;

public class AniSpeed : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        foreach (AnimationState item in animation)
        {
            item.speed = 0.5f;
        }
    }
}
