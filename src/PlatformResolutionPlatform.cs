/*
 * Resolution choices: AutoDetect is 0, and OneX, TwoX and FourX take the values 1, 2 and 4.
 */
using UnityEngine;

public enum PlatformResolutionPlatform
{
	AutoDetect,
	OneX,
	TwoX,
	FourX = 4,
}
