/*
 * Measures the frame rate over the frames in which Update is called: it adds up frames and the
 * real time between consecutive calls. The first call after creation or Clear only starts the clock.
 */
using UnityEngine;

public class PausableFPSDetector
{
    private bool started;
    private float lastTime;
    private int frames;
    private float accSec;

    public void Update()
    {
        float now = Time.realtimeSinceStartup;
        if (started)
        {
            ++frames;
            accSec += now - lastTime;
        }
        started = true;
        lastTime = now;
    }

    public float AccSec
    {
        get { return accSec; }
    }

    public float FPS
    {
        get { return accSec > 0 ? frames / accSec : 0; }
    }

    public void Clear()
    {
        started = false;
        frames = 0;
        accSec = 0;
    }
}
