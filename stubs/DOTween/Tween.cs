// Stand-in for the DOTween tweening library (DG.Tweening): the tween base with its timeline, loops and callbacks.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween or a sequence. Its timeline runs from 0 to duration × loops (forever with -1 loops),
    /// after the delay; the manager steps it once a frame while it plays.
    /// </summary>
    public abstract class Tween
    {
        internal object id;
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal float easeOvershoot = 1.70158f;
        internal AnimationCurve easeCurve;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal bool isRelative;
        internal bool isBackwards;

        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onStepComplete;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;

        internal bool active = true;
        internal bool isPlaying = true;
        internal bool startupDone;
        internal bool playedOnce;
        internal bool delayComplete;
        internal bool isComplete;
        internal float elapsedDelay;
        internal float position;
        internal int completedLoops;
        internal Sequence sequenceParent;

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        /// <summary>Reads the start values; false when the target is gone.</summary>
        internal abstract bool Startup();

        /// <summary>Sets the target to the state at loopTime (already mirrored for a yoyo's way back) of loop loopIndex.</summary>
        internal abstract void Apply(float loopTime, int loopIndex, bool silent);

        /// <summary>One frame for a tween the manager runs.</summary>
        internal void Step(float deltaTime)
        {
            if (!active || !isPlaying) return;
            if (!delayComplete)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay) return;
                deltaTime = elapsedDelay - delay;
                elapsedDelay = delay;
                delayComplete = true;
            }
            Goto(isBackwards ? position - deltaTime : position + deltaTime, true, false);
            if (!active) return;
            if (isComplete && !isBackwards)
            {
                if (autoKill) DoKill();
                else isPlaying = false;
            }
            else if (isBackwards && position <= 0f)
            {
                isPlaying = false;
            }
        }

        /// <summary>
        /// Moves to the given point of the whole timeline. isUpdate: a played step (fires OnStart the
        /// first time); silent: no callbacks at all (rewinds).
        /// </summary>
        internal void Goto(float to, bool isUpdate, bool silent)
        {
            if (!active) return;
            if (!startupDone)
            {
                startupDone = true;
                if (!SafeStartup()) return;
            }
            if (isUpdate && !silent && !playedOnce)
            {
                playedOnce = true;
                Fire(onStart);
                if (!active) return;
            }
            bool wasComplete = isComplete;
            int prevLoops = completedLoops;
            float full = FullDuration;
            if (to > full) to = full;
            if (to < 0f) to = 0f;
            position = to;

            int loopIndex;
            float loopTime;
            if (loops >= 0 && to >= full)
            {
                isComplete = true;
                completedLoops = loops;
                loopIndex = loops - 1;
                loopTime = duration;
            }
            else
            {
                isComplete = false;
                completedLoops = duration > 0f ? (int)(to / duration) : 0;
                loopIndex = completedLoops;
                loopTime = duration > 0f ? to - completedLoops * duration : 0f;
                if (loopTime > duration) loopTime = duration;
            }
            bool back = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
            if (!SafeApply(back ? duration - loopTime : loopTime, loopIndex, silent)) return;
            if (!active || silent) return;

            Fire(onUpdate);
            for (int i = prevLoops; i < completedLoops && active; i++)
            {
                Fire(onStepComplete);
            }
            if (isComplete && !wasComplete && active)
            {
                Fire(onComplete);
            }
        }

        /// <summary>Jumps to the end with the callbacks; an autoKill tween is then killed. Infinite loops never complete.</summary>
        internal bool DoComplete()
        {
            if (!active || loops < 0) return false;
            if (!isComplete)
            {
                delayComplete = true;
                isBackwards = false;
                Goto(FullDuration, false, false);
            }
            if (!active) return true;
            if (autoKill) DoKill();
            else isPlaying = false;
            return true;
        }

        internal void DoKill()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            OnKilled();
            Fire(onKill);
        }

        internal virtual void OnKilled()
        {
        }

        /// <summary>Back to the start (values too), without callbacks.</summary>
        internal void DoRewind(bool includeDelay)
        {
            if (!active) return;
            isBackwards = false;
            if (startupDone) Goto(0f, false, true);
            isComplete = false;
            completedLoops = 0;
            position = 0f;
            if (includeDelay)
            {
                elapsedDelay = 0f;
                delayComplete = false;
            }
        }

        internal void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of (" + e.GetType().Name + ": " + e.Message + ")\n" + e.StackTrace);
            }
        }

        private bool SafeStartup()
        {
            try
            {
                if (Startup()) return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target could not be read, the tween is killed (" + e.Message + ")");
            }
            DoKill();
            return false;
        }

        private bool SafeApply(float loopTime, int loopIndex, bool silent)
        {
            try
            {
                if (!TargetMissing())
                {
                    Apply(loopTime, loopIndex, silent);
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target could not be set, the tween is killed (" + e.Message + ")");
            }
            DoKill();
            return false;
        }

        /// <summary>A destroyed engine object as target (Unity's null) ends the tween.</summary>
        internal bool TargetMissing()
        {
            UnityEngine.Object o = target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && o == null;
        }
    }

    /// <summary>A tween that drives one value.</summary>
    public abstract class Tweener : Tween
    {
        /// <summary>Turns the tween into a FROM tween: the target jumps to the given value now and tweens back to its current one.</summary>
        internal abstract void SetFrom(bool relative);
    }
}

namespace DG.Tweening.Core
{
    /// <summary>Tweens a T read by a getter and written by a setter, from its value at start to the end value.</summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, T> _add;
        private readonly Func<T, T, T> _subtract;
        private readonly Func<T, float, T> _scale;
        internal T endValue;
        internal T startValue;
        internal T changeValue;
        internal bool snapping;
        internal Func<T, T> snap;
        /// <summary>A shaped tween (punch, shake, jump, path): value from the start value and the eased fraction.</summary>
        internal Func<T, float, T> evaluate;
        /// <summary>Runs once the start value is read (builds random shakes, shortest rotations...).</summary>
        internal Action<TweenerCore<T>> onStartup;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, T> add, Func<T, T, T> subtract, Func<T, float, T> scale)
        {
            _getter = getter;
            _setter = setter;
            _add = add;
            _subtract = subtract;
            _scale = scale;
            this.endValue = endValue;
            this.duration = duration < 0f ? 0f : duration;
        }

        internal override bool Startup()
        {
            startValue = _getter();
            if (isRelative) endValue = _add(startValue, endValue);
            changeValue = _subtract(endValue, startValue);
            if (onStartup != null) onStartup(this);
            return true;
        }

        internal override void SetFrom(bool relative)
        {
            if (TargetMissing()) return;
            T current = _getter();
            T from = relative ? _add(current, endValue) : endValue;
            startValue = from;
            endValue = current;
            changeValue = _subtract(endValue, startValue);
            isRelative = false;
            startupDone = true;
            if (onStartup != null) onStartup(this);
            _setter(Snap(from));
        }

        internal override void Apply(float loopTime, int loopIndex, bool silent)
        {
            float eased = EaseManager.Evaluate(easeType, easeCurve, loopTime, duration, easeOvershoot);
            T value;
            if (evaluate != null)
            {
                value = evaluate(startValue, eased);
            }
            else
            {
                value = _add(startValue, _scale(changeValue, eased));
                if (loopType == LoopType.Incremental && loopIndex > 0)
                {
                    value = _add(value, _scale(changeValue, loopIndex));
                }
            }
            _setter(Snap(value));
        }

        private T Snap(T value)
        {
            return snapping && snap != null ? snap(value) : value;
        }
    }
}
