/*
 * Stands in for NGUI's UISlider: it keeps its value; nothing is drawn.
 */
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public float value;
}
