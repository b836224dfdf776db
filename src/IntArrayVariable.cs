/*
 * An asset that holds one shared int array, which IntArrayReference reads when it is not using its
 * constant.
 */
using UnityEngine;

[CreateAssetMenu]
public class IntArrayVariable : ScriptableObject
{
    public int[] _value;

}
