using UnityEngine;

// These get saved, don't reorder the values or modify names or insert a new value in the middle, etc.
public enum SlotMachineThemeType
{
	Promos 			= -9,
	Tournamjents 	= -8,
	Blackack		= -7,
    BonusWheel      = -6,
    TestSmall 		= -5,
	TestBig 		= -4,
	Global	 		= -3, // allow content in bundle to globally override other stuff (primarily for flow graph)
    SpewManager     = -2, 
    None 			= -1, 
    /// <summary>
    /// END_ENUM is 0; every named member is negative, with None at -1.
    /// </summary>
    END_ENUM = 0,
}
