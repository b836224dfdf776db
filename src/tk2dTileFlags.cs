/*
 * Tile flags occupy bits 24 to 26, so they combine by OR without touching the lower bits.
 */
using System;
using UnityEngine;

[Serializable]
[Flags]
public enum tk2dTileFlags
{
	None = 0,
	FlipX = 0x1000000,
	FlipY = 0x2000000,
	Rot90 = 0x4000000
}
