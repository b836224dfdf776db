/*
 * Yields a float array from the inline constant or from the shared FloatArrayVariable asset; it
 * returns the stored array itself, so edits by callers change the source.
 */
using System;

[Serializable]
public class FloatArrayReference
{
    public bool _useConstant;
    public float[] _constantValue;
    public FloatArrayVariable _variable;

    public FloatArrayReference() { }
    
    public float[] Value { get { return _useConstant ? _constantValue : _variable._value; } }

    public static implicit operator float[](FloatArrayReference reference) { return reference.Value; }
}
