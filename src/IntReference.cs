/*
 * Yields an int from the inline constant when _useConstant is set, otherwise from the shared
 * IntVariable asset, which must then be assigned.
 */
using System;

[Serializable]
public class IntReference
{
    public bool _useConstant;
    public int _constantValue;
    public IntVariable _variable;

    public IntReference() { }
    
    public int Value { get { return _useConstant ? _constantValue : _variable._value; } }

    public static implicit operator int(IntReference reference) { return reference.Value; }
}
