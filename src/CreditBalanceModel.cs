using System;

/// <summary>
/// One of the player's balances (coins or gems), kept in the saved data. Its view, the matching
/// CreditBalance in the top bar, registers itself as _view when it wakes.
/// </summary>
public class CreditBalanceModel
{
	public enum CreditType
	{
		Coins,
		Gems,
	}

	/// <summary>
	/// Where credits come from; a slot machine win counts up for as long as the win calls for,
	/// other gifts count up in a fixed time.
	/// </summary>
	public enum Giver
	{
		SlotMachineWin,
		Other,
	}

	public CreditBalance _view;

	private readonly CreditType _type;
	private readonly bool _allowNegativeBalance;

	public CreditBalanceModel(CreditType type, bool allowNegativeBalance)
	{
		_type = type;
		_allowNegativeBalance = allowNegativeBalance;
	}

	private double _balance
	{
		get
		{
			PersistedData pd = DataPersister.instance._data;
			return _type == CreditType.Coins ? (double)pd.numCoins : pd.numGems;
		}
	}

	/// <summary>
	/// Changes the saved balance at once. The view follows only with updateView; callers that show
	/// the credits themselves (coin spews, win count-ups) leave it false. A negative amount is a
	/// spend, shown at once; a slot machine spend is a bet and is added to the total bet.
	/// </summary>
	public void AddCredits(double amount, bool updateView = false, Giver giver = Giver.SlotMachineWin, double betOverride = 0, bool forceNonClassic = false)
	{
		PersistedData pd = DataPersister.instance._data;
		double newBalance = _balance + amount;
		if (!_allowNegativeBalance && newBalance < 0)
		{
			amount -= newBalance;
			newBalance = 0;
		}

		if (_type == CreditType.Coins)
		{
			pd.numCoins = newBalance;
			pd.maxCoinsToday = Math.Max(pd.maxCoinsToday, newBalance);
			if (amount < 0 && giver == Giver.SlotMachineWin)
			{
				pd.totalCoinsBet += -amount;
			}
		}
		else
		{
			pd.numGems = newBalance;
		}

		if (updateView && _view != null)
		{
			_view.AddCredits(amount, amount < 0, false, giver, string.Empty, betOverride, 0f, forceNonClassic, false);
		}
	}
}
