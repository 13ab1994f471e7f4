/*
 * Stands in for NGUI's UIAnchor: the reset call only; nothing is laid out.
 */
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public void ResetAnchor () { }
}
