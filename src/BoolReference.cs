/*
 * Yields a bool from the inline constant when _useConstant is set, otherwise from the shared
 * BoolVariable asset, which must then be assigned.
 */
using System;

[Serializable]
public class BoolReference
{
    public bool _useConstant;
    public bool _constantValue;
    public BoolVariable _variable;

    public BoolReference() { }
    
    public bool Value { get { return _useConstant ? _constantValue : _variable._value; } }

    public static implicit operator bool(BoolReference reference) { return reference.Value; }
}
