/*
 * NGUI's centre-on-child as the centred lists use it: keeps one child of its object as the
 * centred one and springs the clipped UIPanel above it so that this child comes to the panel's
 * centre. The centre is the point the panel's origin showed when the panel was first found, which
 * is where its clip region stays while the panel is dragged. Start centres on the active child
 * nearest that point. The scroll view's drag messages (OnDragStart, OnDragFinished, sent with
 * SendMessage) are passed on to onDragStart and onDragFinished; when a drag finishes it first
 * centres on the nearest active child and only then calls onDragFinished, so the listener already
 * sees the new centeredObject. While disabled, drag messages do nothing. OnClickCenter hands a
 * click on the centred item to onClickCenter.
 */
using UnityEngine;

public class MyUICenterOnChild : MonoBehaviour
{
	public GameObject centeredObject;

	public System.Action onDragStart;
	public System.Action onDragFinished;
	public System.Action<GameObject> onClickCenter;

	const float springStrength = 8f;

	UIPanel mPanel;
	Vector3 mPanelHome;

	void Start ()
	{
		Recenter();
	}

	void OnDragStart ()
	{
		if (!enabled)
			return;
		if (onDragStart != null)
			onDragStart();
	}

	void OnDragFinished ()
	{
		if (!enabled)
			return;
		Recenter();
		if (onDragFinished != null)
			onDragFinished();
	}

	public void OnClickCenter (GameObject obj)
	{
		if (onClickCenter != null)
			onClickCenter(obj);
	}

	public void CenterOn (Transform target)
	{
		centeredObject = target.gameObject;
		Vector3 center = PanelCenter();
		if (mPanel == null || mPanel.clipping == UIDrawCall.Clipping.None)
			return;

		// Move the panel by the target's distance from the centre, in the panel's local space.
		Transform panelTrans = mPanel.cachedTransform;
		Vector3 offset = panelTrans.InverseTransformPoint(target.position) - panelTrans.InverseTransformPoint(center);
		offset.z = 0f;
		SpringPanel.Begin(mPanel.cachedGameObject, panelTrans.localPosition - offset, springStrength);
	}

	void Recenter ()
	{
		Vector3 center = PanelCenter();
		Transform closest = null;
		float min = float.MaxValue;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf)
				continue;
			float distance = (child.position - center).sqrMagnitude;
			if (distance < min)
			{
				min = distance;
				closest = child;
			}
		}
		if (closest != null)
			CenterOn(closest);
	}

	/// <summary>
	/// The panel's centre in world space; without a panel, this object's position.
	/// </summary>
	Vector3 PanelCenter ()
	{
		if (mPanel == null)
		{
			mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
			if (mPanel == null)
				return transform.position;
			mPanelHome = mPanel.cachedTransform.localPosition;
		}
		Transform parent = mPanel.cachedTransform.parent;
		return parent != null ? parent.TransformPoint(mPanelHome) : mPanelHome;
	}
}
