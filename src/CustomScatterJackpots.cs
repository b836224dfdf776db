using System.Collections.Generic;

/// <summary>
/// Scatter jackpots: landing _triggerCount or more Jackpot_Symbol pays a jackpot; every symbol
/// above the trigger count moves one tier up _jackpotMultipliers, but only up to the highest tier
/// the bet unlocks (tier i needs a bet of at least _minBetUnlock[i]).
/// </summary>
public class CustomScatterJackpots : CustomMechanics
{
	public SymbolValue _symbol = SymbolValue.Jackpot_Symbol;
	public int _triggerCount = 6;
	public double[] _jackpotMultipliers = new double[0];
	public int[] _minBetUnlock = new int[0];

	/// <summary>
	/// The highest tier the current bet can win.
	/// </summary>
	public int _maxUnlocked
	{
		get { return MaxTierForBet(_model._currentBetAmount); }
	}

	protected override void Init()
	{
		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
	}

	public override void Unload()
	{
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
	}

	private int MaxTierForBet(double bet)
	{
		int max = 0;
		for (int i = 0; i < _minBetUnlock.Length && i < _jackpotMultipliers.Length; i++)
		{
			if (bet >= _minBetUnlock[i])
			{
				max = i;
			}
		}
		return max;
	}

	private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
	{
		_triggered = false;
		int count = SlotMachineSpinResolverModel.GetSymbolPositions(_symbol, board).Count;
		if (count < _triggerCount || _jackpotMultipliers.Length == 0)
		{
			return;
		}
		double bet = _model._lastBetAmount;
		int tier = System.Math.Min(count - _triggerCount, System.Math.Min(MaxTierForBet(bet), _jackpotMultipliers.Length - 1));
		_triggered = true;
		summary._totalPayout += _jackpotMultipliers[tier] * bet;
	}
}
