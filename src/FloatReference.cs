/*
 * Yields a float from the inline constant when _useConstant is set, otherwise from the shared
 * FloatVariable asset, which must then be assigned.
 */
using System;

[Serializable]
public class FloatReference
{
    public bool _useConstant;
    public float _constantValue;
    public FloatVariable _variable;

    public FloatReference() { }
    
    public float Value { get { return _useConstant ? _constantValue : _variable._value; } }

    public static implicit operator float(FloatReference reference) { return reference.Value; }
}
