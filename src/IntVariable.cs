/*
 * An asset that holds one shared int, which IntReference reads when it is not using its constant.
 */
using UnityEngine;

[CreateAssetMenu]
public class IntVariable : ScriptableObject
{
    public int _value;

}
