/*
 * Holds two free-form tag strings on a GameObject for other code to read.
 */
using UnityEngine;

public class CustomTag : MonoBehaviour {
    public string _tag;
    public string _secondaryTag;
}
