/*
 * An asset that holds one shared bool, which BoolReference reads when it is not using its
 * constant.
 */
using UnityEngine;

[CreateAssetMenu]
public class BoolVariable : ScriptableObject
{
    public bool _value;

}
