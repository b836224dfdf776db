/*
 * An asset that holds one shared FCSoundClip, which FCSoundClipReference reads when it is not
 * using its constant.
 */
using UnityEngine;

[CreateAssetMenu]
public class FCSoundClipVariable : ScriptableObject
{
    public FCSoundClip _value;

}
