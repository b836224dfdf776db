using UnityEngine;

/// <summary>
/// Shared string asset that several references can point to.
/// </summary>
[CreateAssetMenu]
public class StringVariable : ScriptableObject
{
    public string _value;
}
