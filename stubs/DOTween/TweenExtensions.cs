// Stand-in for the DOTween tweening library (DG.Tweening): controls on a tween (kill, complete, pause, play, restart, state, waiting in a coroutine).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        /// <summary>complete: jumps to the end first, with the OnComplete callback.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.DoComplete();
            t.DoKill();
        }

        public static void Complete(this Tween t)
        {
            if (t == null) return;
            t.DoComplete();
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.isPlaying = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null || !t.active) return t;
            if (t.isComplete && !t.isBackwards) return t;
            if (t.isBackwards && t.startupDone && t.position <= 0f) return t;
            t.isPlaying = true;
            return t;
        }

        /// <summary>Back to the start (and its delay) and plays again.</summary>
        public static void Restart(this Tween t)
        {
            if (t == null || !t.active) return;
            t.DoRewind(true);
            t.isPlaying = true;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.isPlaying;
        }

        /// <summary>The length of one loop, or of all loops (infinity for endless loops); the delay is not counted.</summary>
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            return includeLoops ? t.FullDuration : t.duration;
        }

        /// <summary>A yield instruction that waits until the tween is complete or killed.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t)
        {
            if (t == null || !t.active) return null;
            return TweenManager.Driver.StartCoroutine(TweenManager.WaitForCompletion(t));
        }
    }
}
