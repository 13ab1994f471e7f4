/*
 * NGUI's grid as the centred lists use it: lays the active children out in a row, cellWidth
 * apart, in child order taken as a ring that starts again after the last child, so that the
 * centre item sits in the middle with the others shared out on both sides (one more on the left
 * when their number is even). With keepPosition the centre item stays where it is and the others
 * move around it, so a list that is being scrolled keeps what is shown in place; without it the
 * centre item goes to the grid's origin.
 */
using System.Collections.Generic;
using UnityEngine;

public class MyUIGrid : MonoBehaviour
{
	public float cellWidth = 200f;

	public void Reposition (GameObject centerItem, bool keepPosition = true)
	{
		List<Transform> items = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf)
				items.Add(child);
		}

		int center = items.IndexOf(centerItem.transform);
		if (center < 0)
			return;

		Vector3 origin = keepPosition ? centerItem.transform.localPosition : Vector3.zero;
		int count = items.Count;
		int middle = count / 2;
		for (int i = 0; i < count; i++)
		{
			// Slot i holds the item (i - middle) places after the centre item, counted round the ring.
			Transform item = items[(center + i - middle + count) % count];
			item.localPosition = origin + new Vector3((i - middle) * cellWidth, 0f, 0f);
		}
	}
}
