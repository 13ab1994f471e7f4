/*
 * MonoBehaviour with Unity 4's collider shortcut, so scripts written for Unity 4 keep calling it.
 */
using UnityEngine;

public class MonoBehaviour5 : MonoBehaviour
{
    public Collider collider
    {
        get { return GetComponent<Collider>(); }
    }
}
