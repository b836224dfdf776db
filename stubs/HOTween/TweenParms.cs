// Stand-in for the HOTween tweening library (Holoville.HOTween): TweenParms and SequenceParms, the chained settings of a tweener or sequence.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    public class TweenParms
    {
        private struct PropEntry
        {
            internal string name;
            internal object endValue;
            internal bool isRelative;
        }

        private readonly List<PropEntry> _props = new List<PropEntry>();
        private EaseType? _easeType;
        private float _delay;
        private int _loops = 1;
        private LoopType _loopType = LoopType.Restart;
        private string _id;
        private TweenDelegate.TweenCallback _onStart;
        private TweenDelegate.TweenCallback _onUpdate;
        private TweenDelegate.TweenCallback _onComplete;

        /// <summary>A field or property of the target to tween to endValue (or a plugin: PlugVector3Path, PlugQuaternion).</summary>
        public TweenParms Prop(string propName, object endValue)
        {
            return Prop(propName, endValue, false);
        }

        /// <summary>isRelative: endValue is added to the value at start.</summary>
        public TweenParms Prop(string propName, object endValue, bool isRelative)
        {
            _props.Add(new PropEntry { name = propName, endValue = endValue, isRelative = isRelative });
            return this;
        }

        public TweenParms Ease(EaseType easeType)
        {
            _easeType = easeType;
            return this;
        }

        public TweenParms Delay(float delay)
        {
            _delay = delay;
            return this;
        }

        /// <summary>-1 loops forever.</summary>
        public TweenParms Loops(int loops, LoopType loopType)
        {
            _loops = loops;
            _loopType = loopType;
            return this;
        }

        public TweenParms Id(string id)
        {
            _id = id;
            return this;
        }

        public TweenParms OnStart(TweenDelegate.TweenCallback function)
        {
            _onStart = function;
            return this;
        }

        public TweenParms OnUpdate(TweenDelegate.TweenCallback function)
        {
            _onUpdate = function;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallback function)
        {
            _onComplete = function;
            return this;
        }

        internal void ApplyTo(Tweener tweener)
        {
            if (_easeType.HasValue) tweener.easeType = _easeType.Value;
            tweener.delay = _delay < 0f ? 0f : _delay;
            tweener.loops = _loops < -1 ? -1 : (_loops == 0 ? 1 : _loops);
            tweener.loopType = _loopType;
            tweener.id = _id;
            tweener.onStart = _onStart;
            tweener.onUpdate = _onUpdate;
            tweener.onComplete = _onComplete;
            foreach (PropEntry p in _props)
            {
                PropertyTween prop = new PropertyTween(p.name, p.endValue, p.isRelative);
                if (!prop.Bind(tweener.target))
                {
                    Debug.LogWarning("HOTween: \"" + p.name + "\" is not a field or property of " + (tweener.target == null ? "null" : tweener.target.GetType().Name) + "; it is not tweened.");
                    continue;
                }
                if (!prop.Supported)
                {
                    Debug.LogWarning("HOTween: \"" + p.name + "\" has a type that cannot be tweened; it is not tweened.");
                    continue;
                }
                tweener.properties.Add(prop);
            }
        }
    }

    public class SequenceParms
    {
        private int _loops = 1;
        private TweenDelegate.TweenCallback _onStepComplete;

        /// <summary>-1 loops forever.</summary>
        public SequenceParms Loops(int loops)
        {
            _loops = loops;
            return this;
        }

        /// <summary>Called at the end of each loop.</summary>
        public SequenceParms OnStepComplete(TweenDelegate.TweenCallback function)
        {
            _onStepComplete = function;
            return this;
        }

        internal void ApplyTo(Sequence sequence)
        {
            sequence.loops = _loops < -1 ? -1 : (_loops == 0 ? 1 : _loops);
            sequence.onStepComplete = _onStepComplete;
        }
    }
}
