using UnityEngine;
/// <summary>
/// 技能
/// </summary>
abstract public class ISkill
{
    /// <summary>
    /// 技能拥有者
    /// </summary>
    abstract public MonoBehaviour GetOwner();
    /// <summary>
    /// 技能拥有者是否红方
    /// </summary>
    abstract public bool IsRed();
    /// <summary>
    /// 技能拥有者是否存活
    /// </summary>
    abstract public bool IsOwnerAlive();
    /// <summary>
    /// 某技能拥有者一回合结束计算
    /// </summary>
    abstract public void IncRound(bool accQi);
    /// <summary>
    /// 每方每轮结束时执行一次，一般用于 技能command counter 计算
    /// </summary>
    abstract public void IncMultiSkillRound();
    /// <summary>
    /// 播放技能开始音效
    /// </summary>
    abstract public void PlaySkillBoxEnableSound();
}
