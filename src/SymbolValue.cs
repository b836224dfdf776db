/*
 * Slot symbol identifiers grouped in order as low, mid, then high and special symbols.
 */
using UnityEngine;

public enum SymbolValue {

	None,

	Low1,
	Low2,
	Low3,
	Low4,
	Low5,
	Low6,
	Low7,

	Mid1,
	Mid2,
	Mid3,
	Mid4,
	Mid5,
	Mid6,
	Mid7,

	Hi_Wild,
	Hi_Bonus,
	Hi_Scatter,
	Xp_Star,
	Hi_Expanding_Scatter,
	Hi_Expanding_Wild,
	Hi_Special1,
	Tournament_Symbol,
	Jackpot_Symbol,

	Hi_Special2,
	Hi_Special3,
	Hi_Special4,
	Hi_Special5,
	Hi_Special6,
	Hi_Special7,
	Hi_Special8,
	Hi_Special9,
	Hi_Special10,
	Hi_Special11,
	Hi_Special12,
	Hi_Special13,
	Hi_Special14,

	/// <summary>
	/// END_ENUM is 37, one past Hi_Special14; Undefined is -1, outside that range.
	/// </summary>
	END_ENUM,

	Undefined = -1,
}
