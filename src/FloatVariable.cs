/*
 * An asset that holds one shared float, which FloatReference reads when it is not using its
 * constant.
 */
using UnityEngine;

[CreateAssetMenu]
public class FloatVariable : ScriptableObject
{
    public float _value;

}
