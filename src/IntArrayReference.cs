/*
 * Yields an int array from the inline constant or from the shared IntArrayVariable asset; it
 * returns the stored array itself, not a copy.
 */
using System;

[Serializable]
public class IntArrayReference
{
    public bool _useConstant;
    public int[] _constantValue;
    public IntArrayVariable _variable;

    public IntArrayReference() { }
    
    public int[] Value { get { return _useConstant ? _constantValue : _variable._value; } }

    public static implicit operator int[](IntArrayReference reference) { return reference.Value; }
}
