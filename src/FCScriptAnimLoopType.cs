/*
 * Playback modes for a scripted animation: loop, back and forth, or play once.
 */
using UnityEngine;

[System.Serializable]
public enum FCScriptAnimLoopType
{
	Loop,
	BackAndForth,
	OneTime,
}
