/*
 * Holds a serialized list of UI3DFX components for other code.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI3DFxContainer : MonoBehaviour {
    public List<UI3DFX> ui3dFx;
}
