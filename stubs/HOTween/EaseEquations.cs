// Stand-in for the HOTween tweening library (Holoville.HOTween): the easing equations.
using System;

namespace Holoville.HOTween.Core
{
    internal static class EaseEquations
    {
        private const float HalfPi = (float)(Math.PI / 2);
        private const float Pi = (float)Math.PI;
        private const float TwoPi = (float)(Math.PI * 2);
        private const float BackOvershoot = 1.70158f;

        /// <summary>Eased fraction (0 at the start, 1 at the end; Back and Elastic overshoot) at time of duration.</summary>
        internal static float Evaluate(EaseType ease, float time, float duration)
        {
            if (duration <= 0f) return 1f;
            float t = time / duration;
            if (t < 0f) t = 0f;
            if (t > 1f) t = 1f;
            switch (ease)
            {
                case EaseType.Linear: return t;
                case EaseType.EaseInSine: return 1f - (float)Math.Cos(t * HalfPi);
                case EaseType.EaseOutSine: return (float)Math.Sin(t * HalfPi);
                case EaseType.EaseInOutSine: return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
                case EaseType.EaseInQuad: return t * t;
                case EaseType.EaseOutQuad: return 1f - (1f - t) * (1f - t);
                case EaseType.EaseInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Pow(-2f * t + 2f, 2) / 2f;
                case EaseType.EaseInCubic: return t * t * t;
                case EaseType.EaseOutCubic: return 1f - Pow(1f - t, 3);
                case EaseType.EaseInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3) / 2f;
                case EaseType.EaseInQuart: return Pow(t, 4);
                case EaseType.EaseOutQuart: return 1f - Pow(1f - t, 4);
                case EaseType.EaseInOutQuart: return t < 0.5f ? 8f * Pow(t, 4) : 1f - Pow(-2f * t + 2f, 4) / 2f;
                case EaseType.EaseInQuint: return Pow(t, 5);
                case EaseType.EaseOutQuint: return 1f - Pow(1f - t, 5);
                case EaseType.EaseInOutQuint: return t < 0.5f ? 16f * Pow(t, 5) : 1f - Pow(-2f * t + 2f, 5) / 2f;
                case EaseType.EaseInExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10);
                case EaseType.EaseOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case EaseType.EaseInOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
                case EaseType.EaseInCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case EaseType.EaseOutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case EaseType.EaseInOutCirc:
                    return t < 0.5f
                        ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f
                        : ((float)Math.Sqrt(1f - Pow(-2f * t + 2f, 2)) + 1f) / 2f;
                case EaseType.EaseInElastic: return Elastic(t, 0.3f, 0);
                case EaseType.EaseOutElastic: return Elastic(t, 0.3f, 1);
                case EaseType.EaseInOutElastic: return Elastic(t, 0.45f, 2);
                case EaseType.EaseInBack: return (BackOvershoot + 1f) * t * t * t - BackOvershoot * t * t;
                case EaseType.EaseOutBack:
                {
                    float u = t - 1f;
                    return 1f + (BackOvershoot + 1f) * u * u * u + BackOvershoot * u * u;
                }
                case EaseType.EaseInOutBack:
                {
                    float s = BackOvershoot * 1.525f;
                    return t < 0.5f
                        ? (Pow(2f * t, 2) * ((s + 1f) * 2f * t - s)) / 2f
                        : (Pow(2f * t - 2f, 2) * ((s + 1f) * (t * 2f - 2f) + s) + 2f) / 2f;
                }
                case EaseType.EaseInBounce: return 1f - OutBounce(1f - t);
                case EaseType.EaseOutBounce: return OutBounce(t);
                case EaseType.EaseInOutBounce:
                    return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return t;
            }
        }

        private static float Pow(float v, int n)
        {
            float r = 1f;
            for (int i = 0; i < n; i++) r *= v;
            return r;
        }

        // Penner's elastic with amplitude 1 (mode 0 in, 1 out, 2 in-out); the period is a fraction of the duration.
        private static float Elastic(float t, float period, int mode)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float s = period / 4f;
            if (mode == 1)
                return (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * TwoPi / period) + 1f;
            if (mode == 0)
            {
                float u = t - 1f;
                return -((float)Math.Pow(2, 10 * u) * (float)Math.Sin((u - s) * TwoPi / period));
            }
            float v = t * 2f - 1f;
            if (v < 0f)
                return -0.5f * ((float)Math.Pow(2, 10 * v) * (float)Math.Sin((v - s) * TwoPi / period));
            return (float)Math.Pow(2, -10 * v) * (float)Math.Sin((v - s) * TwoPi / period) * 0.5f + 1f;
        }

        private static float OutBounce(float t)
        {
            const float n1 = 7.5625f;
            const float d1 = 2.75f;
            if (t < 1f / d1) return n1 * t * t;
            if (t < 2f / d1) { t -= 1.5f / d1; return n1 * t * t + 0.75f; }
            if (t < 2.5f / d1) { t -= 2.25f / d1; return n1 * t * t + 0.9375f; }
            t -= 2.625f / d1;
            return n1 * t * t + 0.984375f;
        }
    }
}
