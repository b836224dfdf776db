// Stand-in for the DOTween tweening library (DG.Tweening): the DOTween entry class (generic To tweens, sequences, kill and complete by id or target).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public class DOTween
    {
        internal static Ease defaultEaseType = Ease.OutQuad;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenValues.FloatTween(getter, setter, endValue, duration);
        }

        public static Tweener To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration)
        {
            return TweenValues.DoubleTween(getter, setter, endValue, duration);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenValues.Vector2Tween(getter, setter, endValue, duration);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return TweenValues.Vector3Tween(getter, setter, endValue, duration);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenValues.ColorTween(getter, setter, endValue, duration);
        }

        /// <summary>Tweens only the alpha of a colour; the other channels are read fresh each step.</summary>
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return TweenValues.FloatTween(() => getter().a, a =>
            {
                Color c = getter();
                c.a = a;
                setter(c);
            }, endValue, duration);
        }

        public static Sequence Sequence()
        {
            return TweenManager.Add(new Sequence());
        }

        /// <summary>Kills the tweens with this id or target (completing them first if asked); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            return TweenManager.Kill(targetOrId, complete);
        }

        /// <summary>Kills every tween (completing first if asked); returns how many.</summary>
        public static int KillAll(bool complete = false)
        {
            return KillAll(complete, null);
        }

        /// <summary>Kills every tween except those with one of the given ids or targets.</summary>
        public static int KillAll(bool complete, params object[] idsOrTargetsToExclude)
        {
            int count = 0;
            if (complete)
            {
                foreach (Tween t in TweenManager.Active())
                {
                    if (Excluded(t, idsOrTargetsToExclude)) continue;
                    if (t.autoKill && t.DoComplete() && !t.active) count++;
                }
            }
            foreach (Tween t in TweenManager.Active())
            {
                if (Excluded(t, idsOrTargetsToExclude)) continue;
                t.DoKill();
                count++;
            }
            return count;
        }

        /// <summary>Completes the tweens with this id or target; returns how many.</summary>
        public static int Complete(object targetOrId)
        {
            return TweenManager.Complete(targetOrId);
        }

        private static bool Excluded(Tween t, object[] excluded)
        {
            if (excluded == null) return false;
            for (int i = 0; i < excluded.Length; i++)
            {
                if (TweenManager.Matches(t, excluded[i])) return true;
            }
            return false;
        }
    }
}
