// Stand-in for the DOTween tweening library (DG.Tweening): the chained settings (ease, delay, loops, id, callbacks) and the Sequence builders.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeType = ease == Ease.Unset ? DOTween.defaultEaseType : ease;
            t.easeCurve = null;
            return t;
        }

        /// <summary>overshoot: how far Back eases go past the ends; the amplitude of Elastic eases.</summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t == null || !t.active) return t;
            SetEase(t, ease);
            t.easeOvershoot = overshoot;
            return t;
        }

        /// <summary>The curve gives the eased fraction for the time fraction (0 to 1).</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeCurve = animCurve;
            return t;
        }

        /// <summary>Has no effect once the tween has started.</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.playedOnce) return t;
            t.delay = delay < 0f ? 0f : delay;
            t.delayComplete = false;
            return t;
        }

        /// <summary>-1 loops forever; 0 counts as 1.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t == null || !t.active || t.sequenceParent != null) return t;
            t.loops = loops < -1 ? -1 : (loops == 0 ? 1 : loops);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.sequenceParent != null) return t;
            SetLoops(t, loops);
            t.loopType = loopType;
            return t;
        }

        /// <summary>true: runs on unscaled time, ignoring Time.timeScale.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.id = id;
            return t;
        }

        /// <summary>The object DOTween.Kill(target) and DOKill find the tween by.</summary>
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.target = target;
            return t;
        }

        /// <summary>The end value is added to the value the target has when the tween starts.</summary>
        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (t == null || !t.active || t.startupDone) return t;
            t.isRelative = true;
            return t;
        }

        /// <summary>The target jumps to the end value now and tweens back to the value it has.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            return From(t, false);
        }

        /// <summary>isRelative: the start is the current value plus the end value.</summary>
        public static T From<T>(this T t, bool isRelative) where T : Tweener
        {
            if (t == null || !t.active || t.startupDone) return t;
            t.SetFrom(isRelative || t.isRelative);
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s == null || !s.active) return s;
            s.DoAppend(t);
            return s;
        }

        /// <summary>Starts together with the last tween appended or inserted.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s == null || !s.active) return s;
            s.DoJoin(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s == null || !s.active) return s;
            s.DoInsert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s == null || !s.active) return s;
            s.DoAppendInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s == null || !s.active) return s;
            s.DoInsertCallback(s.duration, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s == null || !s.active) return s;
            s.DoInsertCallback(atPosition, callback);
            return s;
        }
    }
}
