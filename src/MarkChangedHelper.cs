/*
 * Static NGUI helpers that push refresh, anchoring and depth changes over a GameObject's
 * hierarchy. Most walk only active children, while ResetAnchor, CalcDepthOffset and
 * ResetPanelDepth include inactive ones. Reshow combines the widget and panel change marks with
 * OnReshow calls and sets UIPanel static flags. Passing one window's CalcDepthOffset to
 * ResetPanelDepth on another window lifts the second window's panels by the first window's deepest
 * depth plus 3.
 */
using UnityEngine;

public class MarkChangedHelper
{
    public static void MarkChanged(GameObject obj)
    {
        // Passing false skips inactive children, so hidden widgets are not marked.
        foreach (var widget in obj.GetComponentsInChildren<UIWidget>(false))
        {
            widget.MarkAsChanged();
            widget.transform.hasChanged = true;
        }
    }
     
	public static void CreatePanel(GameObject obj)
    {
        foreach (var widget in obj.GetComponentsInChildren<UIWidget>(false))
        {
			widget.CreatePanel();
        }
    }

	public static void MarkPanelChanged(GameObject obj)
    {
		foreach (var panel in obj.GetComponentsInChildren<UIPanel>(false))
        {
			panel.Changed = true;
        }
    }
    
    public static void Invalidate(GameObject obj)
    {
        foreach (var widget in obj.GetComponentsInChildren<UIWidget>(false))
        {
            widget.Invalidate(false);
        }
    }
    
    public static void Update(GameObject obj)
    {
        foreach (var widget in obj.GetComponentsInChildren<UIWidget>(false))
        {
            widget.Update();
        }
    }
    
    public static void LateUpdate(GameObject obj)
    {
        foreach (var widget in obj.GetComponentsInChildren<UIPanel>(false))
        {
            widget.LateUpdate();
        }
    }
    
    public static void ResetAnchor(GameObject obj)
    {
        // Inactive objects are included, so anchors under hidden parts are reset as well.
        foreach(var anchor in obj.GetComponentsInChildren<UIAnchor>(true))
        {
          anchor.ResetAnchor();
        }
        
        UIRect[] rects = obj.GetComponentsInChildren<UIRect>(true);
        
		// Every rect's anchors are reset before any ReAnchor runs. ReAnchor then runs forward
		// twice and backward once, so a rect whose target appears later in the array sees that
		// target updated in a later pass.
		for (int i = 0; i < rects.Length; ++i)
		{
            rects[i].ResetAnchors();
		}
        
        for (int i = 0; i < rects.Length; ++i)
        {
			rects[i].ReAnchor();
		}
        
		for (int i = 0; i < rects.Length; ++i)
		{
			rects[i].ReAnchor();
		}
        
		for(int i = rects.Length - 1; i >= 0; --i)
		{
			rects[i].ReAnchor();
		}
    }

    public static void Reshow(GameObject obj)
    {
        MarkChanged(obj);
        MarkPanelChanged(obj);
        
        foreach(UIPanel panel in obj.GetComponentsInChildren<UIPanel>(false))
        {
            panel.OnReshow();
        }
        
        foreach (UIWidget widget in obj.GetComponentsInChildren<UIWidget>(false))
        {
            widget.OnReshow();
        }
        
        // These static UIPanel flags apply to all panels, not only those under obj.
        UIPanel.mRebuild = true;
        UIPanel.reSortPanel = true;
        UIPanel.reInvalidate = true;
        UIPanel.resortWidget = true;
    }

	public static void RebuildMesh()
	{
        UIPanel.mRebuild = true;
	}
    

    public static int CalcDepthOffset(GameObject oldWindow)
    {
        UIPanel[] panels = oldWindow.GetComponentsInChildren<UIPanel>(true);

        int deepest = 0;
        
        for (int i = 0; i < panels.Length; ++i)
        {
            if (panels[i].depth > deepest)
            {
                deepest = panels[i].depth;
            }
        }
        
        // E.g. panel depths 0, 5 and 2 give 8; with no depth above 0, including all-negative
        // depths, the result is 3.
        return deepest + 3;
    }
    
    public static void ResetPanelDepth(GameObject window, int offset)
    {
        UIPanel[] panels = window.GetComponentsInChildren<UIPanel>(true);
        for (int i = 0; i < panels.Length; ++i)
        {
            // Adds the same offset to every panel, inactive ones included, so relative order is
            // kept.
            panels[i].depth = panels[i].depth + offset;
        }
    }
}
