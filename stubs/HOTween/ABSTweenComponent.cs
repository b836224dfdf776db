// Stand-in for the HOTween tweening library (Holoville.HOTween.Core): the base of tweeners and sequences (timeline, loops, callbacks, controls) and the callback delegate.
using System;
using System.Collections;
using UnityEngine;

namespace Holoville.HOTween.Core
{
    public class TweenDelegate
    {
        public delegate void TweenCallback();
    }

    /// <summary>
    /// A tweener or a sequence. Its timeline runs from 0 to duration × loops (forever with -1 loops),
    /// after the delay; HOTween steps it once a frame while it plays.
    /// </summary>
    public abstract class ABSTweenComponent
    {
        internal string id;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal bool autoKill = true;
        internal TweenDelegate.TweenCallback onStart;
        internal TweenDelegate.TweenCallback onUpdate;
        internal TweenDelegate.TweenCallback onStepComplete;
        internal TweenDelegate.TweenCallback onComplete;

        internal bool destroyed;
        internal bool isPaused;
        internal bool startupDone;
        internal bool started;
        internal bool delayDone;
        internal bool complete;
        internal float elapsedDelay;
        internal float position;
        internal int completedLoops;
        internal Sequence parent;

        public bool isComplete
        {
            get { return complete; }
        }

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        /// <summary>Reads the start values; false when there is nothing left to tween.</summary>
        internal abstract bool Startup();

        /// <summary>Sets the targets to the state at loopTime (already mirrored for a yoyo's way back) of loop loopIndex.</summary>
        internal abstract void Apply(float loopTime, int loopIndex, bool silent);

        /// <summary>true when the target is a destroyed engine object.</summary>
        internal virtual bool TargetGone()
        {
            return false;
        }

        public void Play()
        {
            if (destroyed || complete) return;
            isPaused = false;
        }

        public void Pause()
        {
            if (destroyed) return;
            isPaused = true;
        }

        /// <summary>Back to the start (values and delay) and plays.</summary>
        public void Restart()
        {
            if (destroyed) return;
            if (startupDone) Goto(0f, false, true);
            complete = false;
            completedLoops = 0;
            position = 0f;
            elapsedDelay = 0f;
            delayDone = false;
            isPaused = false;
        }

        public void Kill()
        {
            if (destroyed) return;
            destroyed = true;
            isPaused = true;
            OnKilled();
        }

        /// <summary>Jumps to the end with the callbacks; then killed when it auto-kills. Infinite loops never complete.</summary>
        public void Complete()
        {
            if (destroyed || loops < 0) return;
            if (!complete)
            {
                delayDone = true;
                Goto(FullDuration, false, false);
            }
            if (destroyed) return;
            if (autoKill) Kill();
            else isPaused = true;
        }

        /// <summary>For a coroutine: runs until the tween is complete or killed.</summary>
        public IEnumerator WaitForCompletion()
        {
            while (!complete && !destroyed) yield return null;
        }

        internal virtual void OnKilled()
        {
        }

        /// <summary>One frame for a tween HOTween runs.</summary>
        internal void Step(float deltaTime)
        {
            if (destroyed || isPaused) return;
            if (TargetGone())
            {
                Kill();
                return;
            }
            if (!delayDone)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay) return;
                deltaTime = elapsedDelay - delay;
                elapsedDelay = delay;
                delayDone = true;
            }
            Goto(position + deltaTime, true, false);
            if (destroyed || !complete) return;
            if (autoKill) Kill();
            else isPaused = true;
        }

        /// <summary>
        /// Moves to the given point of the whole timeline. isUpdate: a played step (fires OnStart the
        /// first time); silent: no callbacks (rewinds).
        /// </summary>
        internal void Goto(float to, bool isUpdate, bool silent)
        {
            if (destroyed) return;
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (isUpdate && !silent && !started)
            {
                started = true;
                Fire(onStart);
                if (destroyed) return;
            }
            bool wasComplete = complete;
            int prevLoops = completedLoops;
            float full = FullDuration;
            if (to > full) to = full;
            if (to < 0f) to = 0f;
            position = to;

            int loopIndex;
            float loopTime;
            if (loops >= 0 && to >= full)
            {
                complete = true;
                completedLoops = loops;
                loopIndex = loops - 1;
                loopTime = duration;
            }
            else
            {
                complete = false;
                completedLoops = duration > 0f ? (int)(to / duration) : 0;
                loopIndex = completedLoops;
                loopTime = duration > 0f ? to - completedLoops * duration : 0f;
                if (loopTime > duration) loopTime = duration;
            }
            bool back = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
            Apply(back ? duration - loopTime : loopTime, loopIndex, silent);
            if (destroyed || silent) return;

            Fire(onUpdate);
            for (int i = prevLoops; i < completedLoops && !destroyed; i++)
            {
                Fire(onStepComplete);
            }
            if (complete && !wasComplete && !destroyed)
            {
                Fire(onComplete);
            }
        }

        internal static void Fire(TweenDelegate.TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogError("HOTween: " + e.GetType().Name + " in a tween callback: " + e.Message + "\n" + e.StackTrace);
            }
        }
    }
}
