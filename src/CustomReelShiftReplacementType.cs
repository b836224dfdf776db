/*
 * Ways to pick replacements after a reel shift: random, wilds, or one symbol.
 */
using UnityEngine;

public enum CustomReelShiftReplacementType
{
	Random,
	Wilds,
	SingleSymbol,
}
