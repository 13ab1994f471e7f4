/*
 * Component whose occlusion list is null unless a subclass overrides it.
 */
using System.Collections.Generic;
using UnityEngine;
public class IOcclusion : MonoBehaviour
{
    public virtual List<GameObject> GetOcclusions()
    {
        return null;
    }
}
