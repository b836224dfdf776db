// Stand-in for the HOTween tweening library (Holoville.HOTween.Plugins): the path and quaternion plugins a property can be tweened with.
using System;
using UnityEngine;

namespace Holoville.HOTween.Plugins.Core
{
    /// <summary>A special way to tween one property, given in place of its end value.</summary>
    public abstract class ABSTweenPlugin
    {
        /// <summary>The plugin's own ease, used instead of the tweener's when set.</summary>
        internal EaseType? easeType;

        internal abstract bool Accepts(Type type);

        internal abstract void Startup(object start, Type type);

        internal abstract object Evaluate(float eased);
    }
}

namespace Holoville.HOTween.Plugins
{
    using Holoville.HOTween.Plugins.Core;

    /// <summary>Moves a Vector3 along the path points (from the current value when it is not the first point), at even speed.</summary>
    public class PlugVector3Path : ABSTweenPlugin
    {
        private readonly Vector3[] _path;
        private Vector3[] _points;
        private float[] _lengths;
        private float _total;

        public PlugVector3Path(Vector3[] path, PathType pathType)
        {
            _path = path ?? new Vector3[0];
        }

        internal override bool Accepts(Type type)
        {
            return type == typeof(Vector3);
        }

        internal override void Startup(object start, Type type)
        {
            Vector3 from = (Vector3)start;
            bool startsHere = _path.Length > 0 && (_path[0] - from).sqrMagnitude < 0.0001f;
            int offset = startsHere || _path.Length == 0 ? 0 : 1;
            _points = new Vector3[_path.Length + offset];
            if (offset == 1) _points[0] = from;
            Array.Copy(_path, 0, _points, offset, _path.Length);
            if (_points.Length == 0) _points = new[] { from };
            _lengths = new float[_points.Length - 1];
            _total = 0f;
            for (int i = 0; i < _lengths.Length; i++)
            {
                _lengths[i] = (_points[i + 1] - _points[i]).magnitude;
                _total += _lengths[i];
            }
        }

        internal override object Evaluate(float eased)
        {
            if (_lengths.Length == 0) return _points[0];
            if (_total <= 0f) return _points[_points.Length - 1];
            float d = eased * _total;
            for (int i = 0; i < _lengths.Length; i++)
            {
                if (d <= _lengths[i] || i == _lengths.Length - 1)
                {
                    float u = _lengths[i] > 0f ? d / _lengths[i] : 1f;
                    return _points[i] + (_points[i + 1] - _points[i]) * u;
                }
                d -= _lengths[i];
            }
            return _points[_points.Length - 1];
        }
    }

    /// <summary>Rotates a Quaternion by euler angles (to them, or by them when relative), so turns past 360° are kept.</summary>
    public class PlugQuaternion : ABSTweenPlugin
    {
        private readonly Vector3 _endEuler;
        private readonly bool _isRelative;
        private Vector3 _startEuler;
        private Vector3 _change;

        public PlugQuaternion(Vector3 endValue, EaseType easeType, bool isRelative)
        {
            _endEuler = endValue;
            this.easeType = easeType;
            _isRelative = isRelative;
        }

        internal override bool Accepts(Type type)
        {
            return type == typeof(Quaternion);
        }

        internal override void Startup(object start, Type type)
        {
            _startEuler = ((Quaternion)start).eulerAngles;
            _change = _isRelative ? _endEuler : _endEuler - _startEuler;
        }

        internal override object Evaluate(float eased)
        {
            return Quaternion.Euler(_startEuler + _change * eased);
        }
    }
}
