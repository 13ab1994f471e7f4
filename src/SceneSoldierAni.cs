/*
 * Holds per-model idle and win animation names with an idle time range, and on Start hands the
 * object and list to CoreDelegate.playSceneSoldierAni.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SceneSoldierAniRec
{
    public string modName;
    public string idleAniName;
    public string winAniName;
    public float minIdleSec;
    public float maxIdleSec;
}
public class SceneSoldierAni : MonoBehaviour
{
    public List<SceneSoldierAniRec> ssList;

    private void Start()
    {
        CoreDelegate.playSceneSoldierAni(gameObject, ssList);
    }
}
