using UnityEngine;

/// <summary>
/// Behaviour of a skill hitter
/// </summary>
abstract public class ISkillCollider : MonoBehaviour5
{
    /// <summary>
    /// Start test
    /// </summary>
    abstract public void StartTest();
    /// <summary>
    /// Halt test
    /// </summary>
    abstract public void Halt();
    /// <summary>
    /// Skill
    /// </summary>
    abstract public ISkill skill
    {
        get; set;
    }
    /// <summary>
    /// Indep or Follow
    /// </summary>
    abstract public bool IsIndependent
    {
        get;
    }
}
