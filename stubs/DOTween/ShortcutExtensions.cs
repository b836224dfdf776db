// Stand-in for the DOTween tweening library (DG.Tweening): the DO... shortcuts on Transform and Material, and DOKill / DOComplete by target.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = TweenValues.Vector3Tween(() => target.position, x => target.position = x, endValue, duration, target);
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = TweenValues.FloatTween(() => target.position.x, x =>
            {
                Vector3 p = target.position;
                p.x = x;
                target.position = p;
            }, endValue, duration, target);
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = TweenValues.FloatTween(() => target.position.y, y =>
            {
                Vector3 p = target.position;
                p.y = y;
                target.position = p;
            }, endValue, duration, target);
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = TweenValues.Vector3Tween(() => target.localPosition, x => target.localPosition = x, endValue, duration, target);
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = TweenValues.FloatTween(() => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = x;
                target.localPosition = p;
            }, endValue, duration, target);
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = TweenValues.FloatTween(() => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue, duration, target);
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenValues.Vector3Tween(() => target.localScale, x => target.localScale = x, endValue, duration, target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return TweenValues.FloatTween(() => target.localScale.x, x =>
            {
                Vector3 s = target.localScale;
                s.x = x;
                target.localScale = s;
            }, endValue, duration, target);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return TweenValues.FloatTween(() => target.localScale.y, y =>
            {
                Vector3 s = target.localScale;
                s.y = y;
                target.localScale = s;
            }, endValue, duration, target);
        }

        /// <summary>Rotates to the given euler angles the short way round on each axis.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            var t = TweenValues.Vector3Tween(() => target.eulerAngles, x => target.rotation = Quaternion.Euler(x), endValue, duration, target);
            t.onStartup = tw =>
            {
                Vector3 c = tw.changeValue;
                tw.changeValue = new Vector3(ShortAngle(c.x), ShortAngle(c.y), ShortAngle(c.z));
            };
            return t;
        }

        /// <summary>Punches the local position toward punch and springs back, vibrato times a second; elasticity 0..1 is how far it swings past the start.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Shaped(() => target.localPosition, x => target.localPosition = x, duration, target, PunchPoints(punch, duration, vibrato, elasticity));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Shaped(() => target.localScale, x => target.localScale = x, duration, target, PunchPoints(punch, duration, vibrato, elasticity));
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Shaped(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), duration, target, PunchPoints(punch, duration, vibrato, elasticity));
        }

        /// <summary>Shakes the local position in x and y by up to strength, vibrato times a second, fading out if asked.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var t = Shaped(() => target.localPosition, x => target.localPosition = x, duration, target,
                () => ShakePoints(new Vector3(strength, strength, 0f), duration, vibrato, randomness, fadeOut, true));
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var t = Shaped(() => target.localPosition, x => target.localPosition = x, duration, target,
                () => ShakePoints(strength, duration, vibrato, randomness, fadeOut, false));
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Shaped(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), duration, target,
                () => ShakePoints(strength, duration, vibrato, randomness, fadeOut, false));
        }

        /// <summary>Jumps the position to endValue in numJumps arcs jumpPower high.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            if (numJumps < 1) numJumps = 1;
            var t = TweenValues.Vector3Tween(() => target.position, x => target.position = x, endValue, duration, target);
            t.easeType = Ease.Linear;
            t.snapping = snapping;
            Vector3 end = endValue;
            t.evaluate = (start, f) =>
            {
                Vector3 p = start + (end - start) * f;
                float jump = f * numJumps;
                float phase = jump - (float)Math.Floor(jump);
                if (jump >= numJumps) phase = 0f;
                p.y += jumpPower * 4f * phase * (1f - phase);
                return p;
            };
            Sequence s = DOTween.Sequence().SetEase(DOTween.defaultEaseType);
            s.target = target;
            s.DoAppend(t);
            return s;
        }

        /// <summary>Moves the position from where it is through the waypoints.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear)
        {
            var t = TweenValues.Vector3Tween(() => target.position, x => target.position = x, path != null && path.Length > 0 ? path[path.Length - 1] : Vector3.zero, duration, target);
            Vector3[] waypoints = path ?? new Vector3[0];
            Path curve = null;
            t.onStartup = tw => curve = new Path(tw.startValue, waypoints, pathType == PathType.CatmullRom);
            t.evaluate = (start, f) => curve.Evaluate(f);
            return t;
        }

        /// <summary>
        /// DOTween's own DOFloat on a Material checks that the material has the property, and logs
        /// and returns null when it lacks it. This stub has no such check and always builds the
        /// tween.
        /// </summary>
        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return TweenValues.FloatTween(() => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration, target);
        }

        /// <summary>
        /// Like DOFloat here, this has no check that the material has the property, while DOTween
        /// logs and returns null for a missing color property.
        /// </summary>
        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            return TweenValues.ColorTween(() => target.GetColor(property), x => target.SetColor(property, x), endValue, duration, target);
        }

        /// <summary>Kills the tweens that have this component as target; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.Kill(target, complete);
        }

        /// <summary>Completes the tweens that have this component as target; returns how many.</summary>
        public static int DOComplete(this Component target)
        {
            return TweenManager.Complete(target);
        }

        private static float ShortAngle(float a)
        {
            a %= 360f;
            if (a > 180f) a -= 360f;
            if (a < -180f) a += 360f;
            return a;
        }

        /// <summary>A tween that walks offsets from its start value: 0, the points in turn, and back to 0, in equal time steps.</summary>
        private static TweenerCore<Vector3> Shaped(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, object target, Func<Vector3[]> makePoints)
        {
            var t = TweenValues.Vector3Tween(getter, setter, Vector3.zero, duration, target);
            Vector3[] points = null;
            t.onStartup = tw =>
            {
                points = makePoints();
                tw.endValue = tw.startValue;
                tw.changeValue = Vector3.zero;
            };
            t.evaluate = (start, f) =>
            {
                int n = points.Length;
                float x = f * n;
                int i = (int)Math.Floor(x);
                if (i >= n) return start;
                if (i < 0) i = 0;
                Vector3 a = i == 0 ? Vector3.zero : points[i - 1];
                return start + a + (points[i] - a) * (x - i);
            };
            return t;
        }

        private static TweenerCore<Vector3> Shaped(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, object target, Vector3[] points)
        {
            return Shaped(getter, setter, duration, target, () => points);
        }

        // Alternating punches that shrink to nothing; the way back is scaled by elasticity.
        private static Vector3[] PunchPoints(Vector3 punch, float duration, int vibrato, float elasticity)
        {
            if (elasticity < 0f) elasticity = 0f;
            if (elasticity > 1f) elasticity = 1f;
            int n = (int)(vibrato * duration);
            if (n < 2) n = 2;
            Vector3[] points = new Vector3[n];
            for (int i = 0; i < n - 1; i++)
            {
                float decay = 1f - (float)i / n;
                points[i] = i % 2 == 0 ? punch * decay : -punch * (decay * elasticity);
            }
            points[n - 1] = Vector3.zero;
            return points;
        }

        // Random offsets, each turning roughly half way round (± randomness degrees) from the last.
        private static Vector3[] ShakePoints(Vector3 strength, float duration, int vibrato, float randomness, bool fadeOut, bool flat)
        {
            int n = (int)(vibrato * duration);
            if (n < 2) n = 2;
            Vector3[] points = new Vector3[n];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < n - 1; i++)
            {
                if (i > 0) angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
                float rad = angle * Mathf.Deg2Rad;
                Vector3 dir = new Vector3((float)Math.Cos(rad), (float)Math.Sin(rad), flat ? 0f : UnityEngine.Random.Range(-1f, 1f));
                float size = fadeOut ? 1f - (float)i / n : 1f;
                points[i] = Vector3.Scale(dir, strength) * size;
            }
            points[n - 1] = Vector3.zero;
            return points;
        }

        /// <summary>A path through points, straight or a Catmull-Rom curve, walked at even speed.</summary>
        private sealed class Path
        {
            private readonly Vector3[] _points;
            private readonly bool _curved;
            private readonly float[] _lengths;
            private readonly float _total;

            internal Path(Vector3 start, Vector3[] waypoints, bool curved)
            {
                _points = new Vector3[waypoints.Length + 1];
                _points[0] = start;
                Array.Copy(waypoints, 0, _points, 1, waypoints.Length);
                _curved = curved;
                _lengths = new float[_points.Length - 1];
                for (int i = 0; i < _lengths.Length; i++)
                {
                    float len = 0f;
                    Vector3 prev = Point(i, 0f);
                    for (int k = 1; k <= 10; k++)
                    {
                        Vector3 p = Point(i, k / 10f);
                        len += (p - prev).magnitude;
                        prev = p;
                    }
                    _lengths[i] = len;
                    _total += len;
                }
            }

            internal Vector3 Evaluate(float f)
            {
                if (_lengths.Length == 0) return _points[0];
                if (_total <= 0f) return _points[_points.Length - 1];
                float d = f * _total;
                for (int i = 0; i < _lengths.Length; i++)
                {
                    if (d <= _lengths[i] || i == _lengths.Length - 1)
                    {
                        return Point(i, _lengths[i] > 0f ? d / _lengths[i] : 1f);
                    }
                    d -= _lengths[i];
                }
                return _points[_points.Length - 1];
            }

            private Vector3 Point(int segment, float u)
            {
                Vector3 p1 = _points[segment];
                Vector3 p2 = _points[segment + 1];
                if (!_curved) return p1 + (p2 - p1) * u;
                Vector3 p0 = segment > 0 ? _points[segment - 1] : p1;
                Vector3 p3 = segment + 2 < _points.Length ? _points[segment + 2] : p2;
                float u2 = u * u;
                float u3 = u2 * u;
                return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
            }
        }
    }
}
