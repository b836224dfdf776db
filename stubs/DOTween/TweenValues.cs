// Stand-in for the DOTween tweening library (DG.Tweening): makes the value tweens (float, double, Vector2, Vector3, Color) and adds them to the running list.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenValues
    {
        internal static TweenerCore<float> FloatTween(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, object target = null)
        {
            var t = new TweenerCore<float>(getter, setter, endValue, duration, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f);
            t.snap = v => (float)Math.Round(v);
            return Start(t, target);
        }

        internal static TweenerCore<double> DoubleTween(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration, object target = null)
        {
            var t = new TweenerCore<double>(getter, setter, endValue, duration, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f);
            t.snap = v => Math.Round(v);
            return Start(t, target);
        }

        internal static TweenerCore<Vector2> Vector2Tween(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration, object target = null)
        {
            var t = new TweenerCore<Vector2>(getter, setter, endValue, duration, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f);
            t.snap = v => new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y));
            return Start(t, target);
        }

        internal static TweenerCore<Vector3> Vector3Tween(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, object target = null)
        {
            var t = new TweenerCore<Vector3>(getter, setter, endValue, duration, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f);
            t.snap = v => new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
            return Start(t, target);
        }

        internal static TweenerCore<Color> ColorTween(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration, object target = null)
        {
            var t = new TweenerCore<Color>(getter, setter, endValue, duration, (a, b) => a + b, (a, b) => a - b, (a, f) => a * f);
            return Start(t, target);
        }

        private static TweenerCore<T> Start<T>(TweenerCore<T> t, object target)
        {
            t.target = target;
            t.easeType = DOTween.defaultEaseType;
            return TweenManager.Add(t);
        }
    }
}
