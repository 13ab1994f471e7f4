/*
 * Holds one static, publicly assignable callback slot, which stays null until something assigns
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class CoreDelegate
{
	public static Action<GameObject, List<SceneSoldierAniRec>> playSceneSoldierAni;
}
