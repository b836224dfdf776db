/*
 * Reel spin movement styles; None is 11, so the 0 default is Rumble.
 */
using UnityEngine;

public enum ReelSpinMovement
{
	Rumble,
	Normal,
	Reverse,
	BreatheUp,
	Nudge,
	ReverseNudge,
	Sync,
	Cascading,
	BounceStop,
	ReverseSync,
	ReverseCascade,
	None,
	ReverseBounceStop,
}
