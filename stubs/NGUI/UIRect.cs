/*
 * Stands in for NGUI's UIRect (the base of widgets and panels): anchoring calls only; nothing is
 * laid out.
 */
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public void ResetAnchors () { }

	public void ReAnchor () { }
}
