using System;

/// <summary>
/// Inspector value that is either an inline constant or a shared StringVariable asset.
/// </summary>
[Serializable]
public class StringReference
{
    public bool _useConstant;
    public string _constantValue;
    public StringVariable _variable;

    public StringReference() { }

    /// <summary>
    /// With _useConstant off, a variable must be assigned.
    /// </summary>
    public string Value { get { return _useConstant ? _constantValue : _variable._value; } }

    public static implicit operator string(StringReference reference) { return reference.Value; }
}
