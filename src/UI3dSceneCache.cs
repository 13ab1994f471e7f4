/*
 * Persistent single-instance dictionary of GameObjects keyed by name string.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI3dSceneCache : SingletonBehaviour<UI3dSceneCache>
{
    public Dictionary<string, GameObject> scenes = new Dictionary<string, GameObject>();
}
