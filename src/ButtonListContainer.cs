/*
 * Holds an inspector-assigned list of ButtonList strips and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using LocalUtils;
using LocalUtils.Animations;

public class ButtonListContainer : MonoBehaviour
{
    public List<ButtonList> buttonLists;
}
