/*
 * Variants of a coin spew: normal, during free spins, or reversed.
 */
using UnityEngine;

public enum CoinSpewType
{
	Normal,
	FreeSpinning,
	NormalReversed,
}
