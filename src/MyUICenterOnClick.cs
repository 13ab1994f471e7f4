/*
 * On click, repositions the parent MyUIGrid and recenters the parent MyUICenterOnChild on this
 * object; without a centerer, springs a clipped parent UIPanel toward it.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Center Scroll View on Click")]
public class MyUICenterOnClick : MonoBehaviour
{
	UIPanel mPanel;
	MyUICenterOnChild mCenter;
	MyUIGrid grid;

	void Start ()
	{
		mCenter = NGUITools.FindInParents<MyUICenterOnChild>(gameObject);
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
		grid = NGUITools.FindInParents<MyUIGrid>(gameObject);
	}
	
	void OnClick ()
	{
		if (mCenter != null)
		{
			if(mCenter.enabled)
			{
				// The centered object is read before recentering, so OnClickCenter fires only if
				// the clicked item was already centered. A disabled centerer does nothing, and
				// there is no panel fallback.
				GameObject obj = mCenter.centeredObject;
				grid.Reposition(gameObject, false);
				mCenter.CenterOn(transform);
				if(gameObject == obj)
					mCenter.OnClickCenter(obj);
			}
		}
		else if (mPanel != null && mPanel.clipping != UIDrawCall.Clipping.None)
		{
			// The target is this object's position in the panel's local space; 6 is the spring
			// strength.
			SpringPanel.Begin(mPanel.cachedGameObject, mPanel.cachedTransform.InverseTransformPoint(transform.position), 6f);
		}
	}
}
