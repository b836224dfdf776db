// Stand-in for the DOTween tweening library (DG.Tweening): the easing equations.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class EaseManager
    {
        private const float HalfPi = (float)(Math.PI / 2);
        private const float Pi = (float)Math.PI;
        private const float TwoPi = (float)(Math.PI * 2);

        /// <summary>Eased fraction (0 at the start, 1 at the end; Back and Elastic overshoot) at time of duration.</summary>
        internal static float Evaluate(Ease ease, AnimationCurve curve, float time, float duration, float overshoot)
        {
            if (duration <= 0f) return 1f;
            float t = time / duration;
            if (t < 0f) t = 0f;
            if (t > 1f) t = 1f;
            // The curve is read at the 0..1 fraction, while DOTween scales the fraction to the
            // time of the curve's last key, so a curve that does not end at time 1 behaves
            // differently here.
            if (curve != null) return curve.Evaluate(t);
            return Evaluate(ease, t, overshoot);
        }

        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Pow(-2f * t + 2f, 2) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3) / 2f;
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1f - Pow(1f - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8f * Pow(t, 4) : 1f - Pow(-2f * t + 2f, 4) / 2f;
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return 1f - Pow(1f - t, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16f * Pow(t, 5) : 1f - Pow(-2f * t + 2f, 5) / 2f;
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f
                        : ((float)Math.Sqrt(1f - Pow(-2f * t + 2f, 2)) + 1f) / 2f;
                case Ease.InBack: return (overshoot + 1f) * t * t * t - overshoot * t * t;
                case Ease.OutBack:
                {
                    float u = t - 1f;
                    return 1f + (overshoot + 1f) * u * u * u + overshoot * u * u;
                }
                case Ease.InOutBack:
                {
                    float s = overshoot * 1.525f;
                    return t < 0.5f
                        ? (Pow(2f * t, 2) * ((s + 1f) * 2f * t - s)) / 2f
                        : (Pow(2f * t - 2f, 2) * ((s + 1f) * (t * 2f - 2f) + s) + 2f) / 2f;
                }
                // The period is fixed at 0.3 of the duration (0.45 for InOutElastic); DOTween uses
                // these values only when no period of its own is set through SetEase.
                case Ease.InElastic: return Elastic(t, overshoot, 0.3f, 0);
                case Ease.OutElastic: return Elastic(t, overshoot, 0.3f, 1);
                case Ease.InOutElastic: return Elastic(t, overshoot, 0.45f, 2);
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce:
                    return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                // DOTween gives its Flash eases their own formulas; here any Ease without a case
                // gives OutQuad.
                default: return 1f - (1f - t) * (1f - t);
            }
        }

        private static float Pow(float v, int n)
        {
            float r = 1f;
            for (int i = 0; i < n; i++) r *= v;
            return r;
        }

        // Penner's elastic (mode 0 in, 1 out, 2 in-out): an amplitude below 1 is raised to 1,
        // the period is a fraction of the duration.
        private static float Elastic(float t, float amplitude, float period, int mode)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = period / 4f;
            }
            else
            {
                s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            }
            if (mode == 1)
                return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * TwoPi / period) + 1f;
            if (mode == 0)
            {
                float u = t - 1f;
                return -(amplitude * (float)Math.Pow(2, 10 * u) * (float)Math.Sin((u - s) * TwoPi / period));
            }
            float v = t * 2f - 1f;
            if (v < 0f)
                return -0.5f * (amplitude * (float)Math.Pow(2, 10 * v) * (float)Math.Sin((v - s) * TwoPi / period));
            return amplitude * (float)Math.Pow(2, -10 * v) * (float)Math.Sin((v - s) * TwoPi / period) * 0.5f + 1f;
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
