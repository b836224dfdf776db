/*
 * Free spin condition for a reel spin, with DontCare as the 0 default.
 */
using UnityEngine;

public enum ReelSpinFreeSpinEnum
{
	DontCare,
	FreeSpinning,
	NotFreeSpinning,
	WonFreeSpins,
	WonMoreFreeSpins,
}
