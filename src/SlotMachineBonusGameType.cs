/*
 * Bonus game kinds; END_ENUM, at 7, comes one past the last kind.
 */
using UnityEngine;

public enum SlotMachineBonusGameType
{
    OldBonus,
    Pachinko,
    WhackAMole,
    PeterPan,
	ProgressivePick,
	GenericMinigame,
	Wheel,
	END_ENUM,
}
