using UnityEngine;

// these are only here so that SlotMachineThemeType plays nice with Unity's serialization and Prefab upgrades.
// never use it
public enum SlotMachineThemeTypeLegacy
{
	/// <summary>
	/// Shares numbers -9 to -1 with SlotMachineThemeType; -2 is named differently there.
	/// </summary>
	Promos2			= -10,
	Promos 			= -9,
	Tournaments 	= -8,
	Blackjack		= -7,
    BonusWheel      = -6,
    TestSmall 		= -5,
	TestBig 		= -4,
	Global	 		= -3, // allow content in bundle to globally override other stuff (primarily for flow graph)
    TreasureChest   = -2, // removed as of late 2014
    None 			= -1, 
    /// <summary>
    /// Themes take 0 to 11; END_ENUM at 12 is their count.
    /// </summary>
    Alladin 		= 0,
    LittleMermaid	= 1,
    SherlockHolmes	= 2,
    PeterPan		= 3,
	AliceInWonderland	= 4,
	KingArthur 		= 5,
	GoldenDragons 	= 6,
	Buffalo 		= 7,
	Zeus 			= 8,
	Dracula 		= 9,
	Oz 				= 10,
	LifeOfPi 		= 11,
    END_ENUM = 12,
}
