using UnityEngine;

/// <summary>
/// Draws a divider line of the named colour and thickness above the field in the inspector.
/// </summary>
public class Divider : PropertyAttribute
{
    public readonly string _color;
    public readonly int _thickness;

    public Divider(string color, int thickness)
    {
        _color = color;
        _thickness = thickness;
    }
}
