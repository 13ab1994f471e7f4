/*
 * Stands in for NGUI's SpringPanel: springs the panel's local position toward the target each
 * frame, then switches itself off on arrival.
 */
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	void Update ()
	{
		Vector3 before = transform.localPosition;
		Vector3 pos = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
		// Arrived when within 0.01, or when a very short frame's step is lost to float precision.
		if ((target - pos).sqrMagnitude < 0.0001f || ((pos - before).sqrMagnitude == 0f && Time.deltaTime > 0f))
		{
			pos = target;
			enabled = false;
		}
		transform.localPosition = pos;
	}

	public static SpringPanel Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}
