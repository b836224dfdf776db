/// <summary>
/// The free-spins multipliers a theme keeps in the player's generic key/value store, one entry per
/// theme under "&lt;themeId&gt;-fsMultipliers".
/// </summary>
public class PersistedDataChangeInfoCustomFreeSpinsMultiplier : PersistedDataChangeInfoBase
{
	public const string KEY_SUFFIX = "-fsMultipliers";

	public string _themeId;

	/// <summary>
	/// Drops the stored multipliers of the machine being played, so a new free-spins round starts
	/// from its chosen option.
	/// </summary>
	public static void ResetMultipliers(Brain brain)
	{
		var change = new PersistedDataChangeInfoCustomFreeSpinsMultiplier();
		change._themeId = brain._slotMachineModel._themeConfig._id;
		change.Apply(brain._pd);
	}

	private void Apply(PersistedData pd)
	{
		pd.genericKeyValueCollection.Remove(_themeId + KEY_SUFFIX);
	}
}
