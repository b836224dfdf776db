/*
 * Yields an FCSoundClip from the inline constant when _useConstant is set, otherwise from the
 * shared FCSoundClipVariable asset, which must then be assigned.
 */
using System;

[Serializable]
public class FCSoundClipReference
{
    public bool _useConstant;
    public FCSoundClip _constantValue;
    public FCSoundClipVariable _variable;

    public FCSoundClipReference() { }
    
    public FCSoundClip Value { get { return _useConstant ? _constantValue : _variable._value; } }

    public static implicit operator FCSoundClip(FCSoundClipReference reference) { return reference.Value; }
}
