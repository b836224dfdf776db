// Stand-in for the HOTween tweening library (Holoville.HOTween): Tweener, which tweens named fields and properties of a target by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    public class Tweener : ABSTweenComponent
    {
        internal readonly object target;
        internal readonly List<PropertyTween> properties = new List<PropertyTween>();
        internal EaseType easeType;

        internal Tweener(object target, float duration, TweenParms parms, bool isFrom)
        {
            this.target = target;
            this.duration = duration < 0f ? 0f : duration;
            easeType = HOTween.defEaseType;
            if (parms != null) parms.ApplyTo(this);
            if (!isFrom) return;
            startupDone = true;
            foreach (PropertyTween p in properties) p.SetFrom();
        }

        internal override bool Startup()
        {
            foreach (PropertyTween p in properties) p.Startup();
            if (parent == null) HOTween.Overwrite(this);
            return properties.Count > 0;
        }

        internal override void Apply(float loopTime, int loopIndex, bool silent)
        {
            for (int i = 0; i < properties.Count; i++)
            {
                properties[i].Apply(easeType, loopTime, duration);
            }
        }

        internal override bool TargetGone()
        {
            UnityEngine.Object o = target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && o == null;
        }
    }
}

namespace Holoville.HOTween.Core
{
    /// <summary>One named field or property of a target, tweened from its value at start to the end value.</summary>
    internal sealed class PropertyTween
    {
        internal readonly string name;
        private readonly object _endRaw;
        private readonly bool _relative;
        private readonly ABSTweenPlugin _plugin;
        private Func<object> _get;
        private Action<object> _set;
        private Type _type;
        private object _start;
        private object _end;

        internal PropertyTween(string name, object endValue, bool relative)
        {
            this.name = name;
            _plugin = endValue as ABSTweenPlugin;
            _endRaw = _plugin != null ? null : endValue;
            _relative = relative;
        }

        /// <summary>Finds the public or private field or property on the target's type or its bases.</summary>
        internal bool Bind(object target)
        {
            if (target == null) return false;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                PropertyInfo prop = t.GetProperty(name, flags);
                if (prop != null && prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                {
                    _type = prop.PropertyType;
                    _get = () => prop.GetValue(target, null);
                    _set = v => prop.SetValue(target, v, null);
                    return true;
                }
                FieldInfo field = t.GetField(name, flags);
                if (field != null)
                {
                    _type = field.FieldType;
                    _get = () => field.GetValue(target);
                    _set = v => field.SetValue(target, v);
                    return true;
                }
            }
            return false;
        }

        internal void Startup()
        {
            _start = _get();
            if (_plugin != null)
            {
                _plugin.Startup(_start, _type);
                return;
            }
            object end = PropValues.Convert(_endRaw, _type);
            _end = _relative ? PropValues.Add(_start, end) : end;
        }

        /// <summary>The target jumps to the given value now and tweens back to its current one.</summary>
        internal void SetFrom()
        {
            object current = _get();
            object end = PropValues.Convert(_endRaw, _type);
            _start = _relative ? PropValues.Add(current, end) : end;
            _end = current;
            _set(_start);
        }

        internal void Apply(EaseType ease, float time, float duration)
        {
            if (_plugin != null)
            {
                _set(_plugin.Evaluate(EaseEquations.Evaluate(_plugin.easeType ?? ease, time, duration)));
                return;
            }
            _set(PropValues.Lerp(_start, _end, EaseEquations.Evaluate(ease, time, duration)));
        }

        /// <summary>
        /// Only these types are tweened in this stub; HOTween also tweens other types, such as
        /// Quaternion, Vector4 and Rect, with no plugin named.
        /// </summary>
        internal static bool IsSupported(Type type)
        {
            return type == typeof(float) || type == typeof(double) || type == typeof(int) || type == typeof(long)
                || type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color);
        }

        internal bool Supported
        {
            get { return _plugin != null ? _plugin.Accepts(_type) : IsSupported(_type); }
        }
    }

    /// <summary>Conversions and arithmetic on the boxed values a property tween handles.</summary>
    internal static class PropValues
    {
        internal static object Convert(object value, Type type)
        {
            if (value == null) return null;
            if (type.IsInstanceOfType(value)) return value;
            if (value is IConvertible && (type == typeof(float) || type == typeof(double) || type == typeof(int) || type == typeof(long)))
            {
                return System.Convert.ChangeType(value, type);
            }
            if (type == typeof(Vector3) && value is Vector2) return (Vector3)(Vector2)value;
            if (type == typeof(Vector2) && value is Vector3) return (Vector2)(Vector3)value;
            return value;
        }

        internal static object Add(object a, object b)
        {
            if (a is float) return (float)a + (float)b;
            if (a is double) return (double)a + (double)b;
            if (a is int) return (int)a + (int)b;
            if (a is long) return (long)a + (long)b;
            if (a is Vector2) return (Vector2)a + (Vector2)b;
            if (a is Vector3) return (Vector3)a + (Vector3)b;
            if (a is Color) return (Color)a + (Color)b;
            return b;
        }

        /// <summary>a + (b - a) × f, unclamped so Back and Elastic eases overshoot.</summary>
        internal static object Lerp(object a, object b, float f)
        {
            if (a is float) return (float)a + ((float)b - (float)a) * f;
            if (a is double) return (double)a + ((double)b - (double)a) * f;
            if (a is int) return (int)Math.Round((int)a + ((int)b - (int)a) * (double)f);
            if (a is long) return (long)Math.Round((long)a + ((long)b - (long)a) * (double)f);
            if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * f;
            if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * f;
            if (a is Color) return (Color)a + ((Color)b - (Color)a) * f;
            return f >= 1f ? b : a;
        }
    }
}
