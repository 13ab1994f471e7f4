/*
 * Compares the screen with a design resolution, taking the longer screen side as width and the
 * shorter as height, so orientation doesn't change the rates.
 */
using System.Linq;
using UnityEngine;

public class ScaleManager : SingletonBehaviour<ScaleManager>
{
    public float DesignWidth;
    public float DesignHeight;
    private int width
    {
        get
        {
            return Screen.width <= Screen.height ? Screen.height : Screen.width;
        }
    }
    private int height
    {
        get
        {
            return Screen.width <= Screen.height ? Screen.width : Screen.height;
        }
    }
    private float scale = 1;
    public float XRate
    {
        get
        {
            return width / DesignWidth;
        }
    }
    public float YRate
    {
        get
        {
            return height / DesignHeight;
        }
    }
    public void Init()
    {
        float xRate = width / DesignWidth;
        float yRate = height / DesignHeight;

        // The smaller ratio fits the design inside the screen: 1280x720 on 1920x1200 gives 1.5 and
        // about 1.67, so scale is 1.5; Scale stays 1 until Init runs.
        scale = Mathf.Min(xRate, yRate);
    }
    public float Scale
    {
        get
        {
            return scale;
        }
    }
   
}
