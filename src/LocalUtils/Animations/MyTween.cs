/*
 * Easing curves (Robert Penner's equations) from a start value to an end value, t in 0..1.
 */
namespace LocalUtils.Animations
{
    public static class MyTween
    {
        public enum TweenType
        {
            Linear,
            EaseInQuad,
            EaseOutQuad,
            EaseInOutQuad,
            EaseInBack,
            EaseOutBack,
        }

        // Overshoot of the back curves (about 10%).
        private const float BackS = 1.70158f;

        /// <summary>
        /// Each case scales the change c = to - from by a curve of t and adds from, so t = 0 gives
        /// from and t = 1 gives to. Linear and any unlisted value fall through to the default
        /// straight line. With 0 to 10 and t = 0.5, EaseInQuad gives 10 * 0.25 = 2.5.
        /// </summary>
        public static float Tween(TweenType type, float from, float to, float t)
        {
            float c = to - from;
            switch (type)
            {
                case TweenType.EaseInQuad:
                    return c * t * t + from;
                case TweenType.EaseOutQuad:
                    // With 0 to 10 and t = 0.5, this gives -10 * 0.5 * -1.5 = 7.5.
                    return -c * t * (t - 2) + from;
                case TweenType.EaseInOutQuad:
                    // Doubling t gives each half its own curve over half of c. With 0 to 10 and t
                    // = 0.75, t becomes 1.5 and then 0.5, giving -5 * (0.5 * -1.5 - 1) = 8.75.
                    t *= 2;
                    if (t < 1)
                    {
                        return c / 2 * t * t + from;
                    }
                    t -= 1;
                    return -c / 2 * (t * (t - 2) - 1) + from;
                case TweenType.EaseInBack:
                    return EaseInBack(from, to, t);
                case TweenType.EaseOutBack:
                    return EaseOutBack(from, to, t);
                default:
                    return c * t + from;
            }
        }

        public static float EaseInBack(float from, float to, float t)
        {
            // This dips below from before rising. With 0 to 10 and t = 0.5, it gives 2.5 *
            // (1.35079 - 1.70158), about -0.88.
            return (to - from) * t * t * ((BackS + 1) * t - BackS) + from;
        }

        public static float EaseOutBack(float from, float to, float t)
        {
            // Shifting t to -1..0 mirrors EaseInBack, so the value passes to and then settles
            // back; at t = 0 the product is -1, which gives from.
            t -= 1;
            return (to - from) * (t * t * ((BackS + 1) * t + BackS) + 1) + from;
        }
    }
}
