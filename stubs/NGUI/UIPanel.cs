/*
 * Stands in for NGUI's UIPanel and UIDrawCall's clipping kinds: the panel keeps its depth, render
 * queue, clipping and change flags; nothing is drawn.
 */
using UnityEngine;

public class UIPanel : UIRect
{
	public static bool mRebuild;
	public static bool reSortPanel;
	public static bool reInvalidate;
	public static bool resortWidget;

	public int depth;
	public int startingRenderQueue = 3000;
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	public bool Changed;

	public GameObject cachedGameObject { get { return gameObject; } }

	public Transform cachedTransform { get { return transform; } }

	public void LateUpdate () { }

	public void OnReshow () { }
}

public class UIDrawCall
{
	public enum Clipping
	{
		None,
		SoftClip,
	}
}
