// Stand-in for the HOTween tweening library (Holoville.HOTween): the HOTween entry class (To/From tweens, kill and complete by id, overwrite manager) and the hidden object that steps the tweens each frame.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    public class HOTween : MonoBehaviour
    {
        public static EaseType defEaseType = EaseType.EaseOutQuad;
        public static UpdateType defUpdateType = UpdateType.Update;

        private static readonly List<ABSTweenComponent> _tweens = new List<ABSTweenComponent>();
        private static HOTween _instance;
        private static bool _hadInstance;
        private static bool _overwriteAllowed;
        private static bool _overwriteEnabled;
        private static bool _overwriteLogWarnings;

        /// <summary>allowOverwriteManager: lets EnableOverwriteManager turn the overwrite manager on.</summary>
        public static void Init(bool permanentInstance, bool renameInstanceToCountTweens, bool allowOverwriteManager)
        {
            _overwriteAllowed = allowOverwriteManager;
            Instance();
        }

        /// <summary>
        /// From now a starting tweener takes its properties away from the other running tweeners of the
        /// same target (a tweener left with none is killed).
        /// </summary>
        public static void EnableOverwriteManager(bool logWarnings = true)
        {
            if (!_overwriteAllowed) return;
            _overwriteEnabled = true;
            _overwriteLogWarnings = logWarnings;
        }

        /// <summary>Tweens the named fields and properties of target to the values in parms.</summary>
        public static Tweener To(object target, float duration, TweenParms parms)
        {
            Tweener t = new Tweener(target, duration, parms, false);
            AddTween(t);
            return t;
        }

        /// <summary>Sets the named fields and properties to the values in parms now and tweens them back to their current values.</summary>
        public static Tweener From(object target, float duration, TweenParms parms)
        {
            Tweener t = new Tweener(target, duration, parms, true);
            AddTween(t);
            return t;
        }

        /// <summary>Kills the tweens with this id; returns how many.</summary>
        public static int Kill(string id)
        {
            int count = 0;
            foreach (ABSTweenComponent t in Running())
            {
                if (t.id != id) continue;
                t.Kill();
                count++;
            }
            return count;
        }

        /// <summary>Completes the tweens with this id; returns how many.</summary>
        public static int Complete(string id)
        {
            int count = 0;
            foreach (ABSTweenComponent t in Running())
            {
                if (t.id != id || t.complete || t.loops < 0) continue;
                t.Complete();
                count++;
            }
            return count;
        }

        internal static void AddTween(ABSTweenComponent t)
        {
            Instance();
            _tweens.Add(t);
        }

        internal static void Overwrite(Tweener tweener)
        {
            if (!_overwriteEnabled || tweener.target == null) return;
            foreach (ABSTweenComponent c in Running())
            {
                Tweener other = c as Tweener;
                if (other == null || other == tweener || !other.startupDone || !ReferenceEquals(other.target, tweener.target)) continue;
                int removed = other.properties.RemoveAll(p => tweener.properties.Exists(q => q.name == p.name));
                if (removed == 0) continue;
                if (_overwriteLogWarnings)
                {
                    Debug.LogWarning("HOTween: a new tween overwrote " + removed + " tweened propert" + (removed == 1 ? "y" : "ies") + " of " + tweener.target);
                }
                if (other.properties.Count == 0) other.Kill();
            }
        }

        private static List<ABSTweenComponent> Running()
        {
            List<ABSTweenComponent> list = new List<ABSTweenComponent>(_tweens.Count);
            foreach (ABSTweenComponent t in _tweens)
            {
                if (!t.destroyed && t.parent == null) list.Add(t);
            }
            return list;
        }

        /// <summary>
        /// The "HOTween" object whose Update steps the tweens. When it was destroyed (the engine was
        /// reset) a new one is made and the tweens of the old world are dropped without callbacks.
        /// </summary>
        private static void Instance()
        {
            if (_instance != null) return;
            if (_hadInstance)
            {
                foreach (ABSTweenComponent t in _tweens)
                {
                    t.destroyed = true;
                    t.isPaused = true;
                }
                _tweens.Clear();
            }
            GameObject go = new GameObject("HOTween");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<HOTween>();
            _hadInstance = true;
        }

        private void Update()
        {
            if (_tweens.Count == 0) return;
            float deltaTime = Time.deltaTime;
            foreach (ABSTweenComponent t in Running())
            {
                t.Step(deltaTime);
            }
            _tweens.RemoveAll(t => t.destroyed || t.parent != null);
        }
    }
}
