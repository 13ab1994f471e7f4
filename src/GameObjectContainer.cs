/*
 * Holds an inspector-assigned list of GameObjects for other scripts to read.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// object container for common script
///
/// </summary>
public class GameObjectContainer : MonoBehaviour {

	public List<GameObject> pars;
}
