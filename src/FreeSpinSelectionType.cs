/*
 * Kinds of free spin selection, with None as the 0 default.
 */
using UnityEngine;

public enum FreeSpinSelectionType
{
	None,
	BonusPrize,
	Multiplier,
	StaticScreen,
	Generic,
	MiniGame,
}
