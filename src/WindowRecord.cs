/*
 * Holds a window's layering data; backShowWindows is never null after construction.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindowRecord
{
    public string windowName;
    public int depthOffset;
    public bool before3D;   // 决定是否在3D场景之前显示
    public List<string> backShowWindows;

    public WindowRecord() {
        backShowWindows = new List<string>();
    }
}
