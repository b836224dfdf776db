/*
 * An asset that holds one shared float array, which FloatArrayReference reads when it is not using
 * its constant.
 */
using UnityEngine;

[CreateAssetMenu]
public class FloatArrayVariable : ScriptableObject
{
    public float[] _value;

}
