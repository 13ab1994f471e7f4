/*
 * Stands in for NGUI's UIWidget and its sprite, label and texture kinds: they keep their colour;
 * the refresh calls do nothing, as nothing is drawn.
 */
using UnityEngine;

public class UIWidget : UIRect
{
	public Color color = Color.white;

	public void MarkAsChanged () { }

	public void CreatePanel () { }

	public void Invalidate (bool includeChildren) { }

	public void Update () { }

	public void OnReshow () { }
}

public class UISprite : UIWidget { }

public class UILabel : UIWidget { }

public class UITexture : UIWidget { }
