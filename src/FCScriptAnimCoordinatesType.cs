/*
 * Whether a scripted animation works in global or local coordinates.
 */
using UnityEngine;

[System.Serializable]
public enum FCScriptAnimCoordinatesType
{
	Global,
	Local,
}
