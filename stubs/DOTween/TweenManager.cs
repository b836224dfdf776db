// Stand-in for the DOTween tweening library (DG.Tweening): the list of running tweens and the hidden object that steps them each frame.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static DOTweenComponent _driver;
        private static bool _hadDriver;

        /// <summary>
        /// The "[DOTween]" object whose Update steps the tweens. When it was destroyed (the engine was
        /// reset) a new one is made and the tweens of the old world are dropped without callbacks.
        /// </summary>
        internal static DOTweenComponent Driver
        {
            get
            {
                if (_driver == null)
                {
                    if (_hadDriver)
                    {
                        for (int i = 0; i < _tweens.Count; i++)
                        {
                            _tweens[i].active = false;
                            _tweens[i].isPlaying = false;
                        }
                        _tweens.Clear();
                    }
                    GameObject go = new GameObject("[DOTween]");
                    Object.DontDestroyOnLoad(go);
                    _driver = go.AddComponent<DOTweenComponent>();
                    _hadDriver = true;
                }
                return _driver;
            }
        }

        internal static T Add<T>(T t) where T : Tween
        {
            _ = Driver;
            _tweens.Add(t);
            return t;
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            if (_tweens.Count == 0) return;
            Tween[] running = _tweens.ToArray();
            for (int i = 0; i < running.Length; i++)
            {
                Tween t = running[i];
                if (!t.active || t.sequenceParent != null) continue;
                t.Step(t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
            }
            _tweens.RemoveAll(t => !t.active || t.sequenceParent != null);
        }

        /// <summary>The tweens that run on their own (not inside a sequence) and are alive.</summary>
        internal static List<Tween> Active()
        {
            List<Tween> list = new List<Tween>(_tweens.Count);
            for (int i = 0; i < _tweens.Count; i++)
            {
                Tween t = _tweens[i];
                if (t.active && t.sequenceParent == null) list.Add(t);
            }
            return list;
        }

        /// <summary>An id that equals, or a target that is the same object.</summary>
        internal static bool Matches(Tween t, object targetOrId)
        {
            if (targetOrId == null) return false;
            return (t.id != null && t.id.Equals(targetOrId)) || ReferenceEquals(t.target, targetOrId);
        }

        internal static int Kill(object targetOrId, bool complete)
        {
            int count = 0;
            foreach (Tween t in Active())
            {
                if (!Matches(t, targetOrId) || !t.active) continue;
                if (complete) t.DoComplete();
                t.DoKill();
                count++;
            }
            return count;
        }

        internal static int Complete(object targetOrId)
        {
            int count = 0;
            foreach (Tween t in Active())
            {
                if (Matches(t, targetOrId) && !t.isComplete && t.DoComplete()) count++;
            }
            return count;
        }

        internal static IEnumerator WaitForCompletion(Tween t)
        {
            while (t.active && !t.isComplete) yield return null;
        }
    }

    /// <summary>Steps every running tween once a frame, with scaled or unscaled time as each asks.</summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }
    }
}
