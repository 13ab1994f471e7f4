/*
 * Checks elapsed time against frame windows [startFrame[i], endFrame[i]) at a frame rate and
 * reports each change once: a window entered, the entered window left, and all windows done.
 */
public class FrameTest
{
    public enum Type
    {
        None,
        FirstEnable,
        FirstDisable,
        Ended,
    }

    private int[] startFrame;
    private int[] endFrame;
    private int frameRate;
    // Window being tested, and whether its FirstEnable has been answered.
    private int current;
    private bool enabled;

    public FrameTest(int[] startFrame, int[] endFrame, int frameRate)
    {
        this.startFrame = startFrame;
        this.endFrame = endFrame;
        this.frameRate = frameRate;
    }

    public void Clear()
    {
        current = 0;
        enabled = false;
    }

    public Type Test(float seconds)
    {
        if (enabled)
        {
            if (seconds >= (float)endFrame[current] / frameRate)
            {
                enabled = false;
                ++current;
                return Type.FirstDisable;
            }
            return Type.None;
        }
        // A window passed without being entered is skipped.
        while (current < startFrame.Length && seconds >= (float)endFrame[current] / frameRate)
        {
            ++current;
        }
        if (current >= startFrame.Length)
        {
            return Type.Ended;
        }
        if (seconds >= (float)startFrame[current] / frameRate)
        {
            enabled = true;
            return Type.FirstEnable;
        }
        return Type.None;
    }
}
