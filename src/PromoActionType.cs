using UnityEngine;

public enum PromoActionType
{
	None,		// Nothing happens
	/// <summary>
	/// Explicit 4 keeps the stored value fixed; 1 to 3 match no member.
	/// </summary>
	ThemeUnlock = 4 	// Unlocks themes based on the supplied theme id
}
