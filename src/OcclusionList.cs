/*
 * Supplies a hide list set from outside: GetOcclusions returns the public occlusions list itself,
 * not a copy, and null if it was never assigned.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// <para>自定义的遮挡类,继承资源</para>
/// <para>自己可以设置遮挡列表</para>
/// </summary>
public class OcclusionList : IOcclusion
{
    public List<GameObject> occlusions;

    //构造
    public OcclusionList()
    { }

    //获取需要遮挡的物体列表
    public override List<GameObject> GetOcclusions()
    {
        return occlusions;
    }
}
