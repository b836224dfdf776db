/// <summary>
/// Counts the paid spins toward the winner bonus. The count is kept in the player's save, so it
/// survives restarts.
/// </summary>
public static class WinnerBonusModel
{
	private const string SPINS_KEY = "winner_bonus_spins";

	public static void IncreaseWinnerBonusSpins()
	{
		PersistedData pd = Brain.instance._pd;
		if (pd == null)
		{
			return;
		}
		if (pd.genericKeyValueCollection == null)
		{
			pd.genericKeyValueCollection = new GenericKeyValueCollection();
		}
		int spins = pd.genericKeyValueCollection.GetIntOrDefault(SPINS_KEY, 0);
		pd.genericKeyValueCollection.Set(SPINS_KEY, spins + 1);
	}
}
