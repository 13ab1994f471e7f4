/*
 * Wraps a clickable control so outside modules can attach a GameObject callback; OnClickContainer
 * only holds a list of such wrappers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 点击控件的Wrapper；
/// </summary>
public class OnClickContainer : MonoBehaviour
{
    public List<OnClickWrapper> onClickWrappers;
}

/// <summary>
/// 对一个控件的Wrapper
/// </summary>
public class OnClickWrapper : MonoBehaviour
{
    public Action<GameObject> onClick;

    /// <summary>
    /// 点击音效的名字，如果为空则不播放音效
    /// </summary>
    public string soundName;

    /// <summary>
    /// 对onClick进行封装，以便外面的模块加载
    /// </summary>
    public void OnClick()
    {
        // With no callback attached nothing happens, not even the hint hide or the sound; the
        // sound plays only after the callback returns.
        if (onClick != null)
        {
            if(SysDelegate.hideFloatHint != null)
            {
                SysDelegate.hideFloatHint();
            }
            
            onClick(this.gameObject);

            if (!string.IsNullOrEmpty(soundName))
            {
                SysDelegate.playUISound(soundName);
            }
        }
    }
}
