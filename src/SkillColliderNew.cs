/*
 * Turns a skill hit box on and off by elapsed time checked against frame windows. StartTest runs
 * DoTest as a coroutine on the skill owner; each frame it feeds seconds since start to a FrameTest
 * built from startFrame and endFrame, showing the object on the first enable result and hiding it
 * on the first disable. Halt bumps runningId, which stops any running loop, and hides the object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LocalUtils;

/// <summary>
/// 技能碰撞体
/// 采用新的生命周期检测方式，使用帧数进行判断。
/// </summary>
public class SkillColliderNew : ISkillCollider
{
    #region 参数

    //字段
    public bool isIndependent;

    private ISkill _skill;
    private int runningId = 0;

    public static readonly int Weapon = LayerMask.NameToLayer("Weapon");
    public static readonly int Weapon1 = LayerMask.NameToLayer("Weapon1");

    //激活碰撞体的开始帧
    public int[] startFrame;

    //激活碰撞体的结束帧
    public int[] endFrame;

    FrameTest frameTest;
    #endregion 参数

    #region 重载

    void Awake()
    {
        //设置碰撞器为触发器
        collider.isTrigger = true;
        // A kinematic, gravity-free Rigidbody lets the trigger report contacts while code, not
        // physics, moves the object.
        Rigidbody rg = gameObject.GetOrAddComponent<Rigidbody>();
        rg.isKinematic = true;
        rg.useGravity = false;
        frameTest = new FrameTest(this.startFrame, this.endFrame, 30);
    }

    private IEnumerator DoTest()
    {
        collider.enabled = true;
        frameTest.Clear();
        float startTime = Time.time;
        // Each run takes a new id; a later StartTest or Halt changes runningId, so an older loop
        // exits at its next check and leaves the new one alone.
        int id = ++runningId;
        while (this != null && _skill != null && _skill.IsOwnerAlive() && runningId == id)
        {
            var dTime = Time.time - startTime;
            var ans = frameTest.Test(dTime);
            switch (ans)
            {
                case FrameTest.Type.FirstEnable:
                    this.skill.IncRound(false);
                    this.skill.IncMultiSkillRound();
                    gameObject.layer = _skill.IsRed() ? Weapon : Weapon1;
                    Utils.SetActive(this.gameObject, true);
                    this.skill.PlaySkillBoxEnableSound();
                    break;
                case FrameTest.Type.FirstDisable:
                    Utils.SetActive(this.gameObject, false);
                    break;
                case FrameTest.Type.Ended:
                    Halt();
                    yield break;
            }
            yield return null;
        }
        if (runningId == id)
            Halt();
    }

    public override void StartTest()
    {
        if(_skill!= null && _skill.IsOwnerAlive())
        {
            skill.GetOwner().StartCoroutine(DoTest());
        }
    }

    public override void Halt()
    {
        if (this != null)
        {
            ++runningId;
            Utils.SetActive(this.gameObject, false);
        }
    }
    //字段
    public override bool IsIndependent { get { return isIndependent; } }

    public override ISkill skill { get { return _skill; } set { _skill = value; } }

    #endregion 重载
}
