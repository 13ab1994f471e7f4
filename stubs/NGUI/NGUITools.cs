/*
 * Stands in for NGUI's NGUITools: the parent lookup only.
 */
using UnityEngine;

public static class NGUITools
{
	public static T FindInParents<T> (GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		Transform t = go.transform.parent;
		while (comp == null && t != null)
		{
			comp = t.gameObject.GetComponent<T>();
			t = t.parent;
		}
		return comp;
	}
}
