/// <summary>
/// Lets a chosen multiplier option set both the free-spin count and the value handed to
/// WildsMultiplier. SetStartingOption records the option, grants its spin count and resets
/// persisted multiplier data, while SetContinuousOption only records it. Before paylines resolve,
/// the option's spin count rather than the spins remaining goes to WildsMultiplier. Free spins won
/// during free spinning are replaced by that same count.
/// </summary>
public sealed class FreeSpinsWithMultipliers : CustomMechanics
{
	private WildsMultiplier _wildsMulitiplier;

	public Multipliers _startingOption { get; private set; }

	protected override void Init()
	{
		_wildsMulitiplier = _model.GetCustomMechanics<WildsMultiplier>();
		if (_wildsMulitiplier == null)
		{
			FC.Debug.LogError("No WildsMultiplier found.");
		}

		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
		_model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
	}

	public override void Unload()
	{
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
		_model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
	}

	public void SetStartingOption(Multipliers m)
	{
		_startingOption = m;
		int numFreeSpins = FreeSpinsFromMulitplier(m);
		_model.SetFreeSpins(numFreeSpins);
		SlotMachine.instance._uiManagerSlotMachine.SetSpinButtonText(numFreeSpins);
		PersistedDataChangeInfoCustomFreeSpinsMultiplier.ResetMultipliers(_brain);
	}

	public void SetContinuousOption(Multipliers m)
	{
		_startingOption = m;
	}

	private int FreeSpinsFromMulitplier(Multipliers m)
	{
		// END and any unlisted value give 0 spins, and x5x8x10, for example, gives 15.
		int fs = 0;
		switch (m)
		{
			case Multipliers.x2x3x5:
				fs = 25;
				break;
			case Multipliers.x3x5x8:
				fs = 20;
				break;
			case Multipliers.x5x8x10:
				fs = 15;
				break;
			case Multipliers.x8x10x15:
				fs = 13;
				break;
			case Multipliers.x10x15x30:
				fs = 10;
				break;
		}

		return fs;
	}

	private void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board,
		SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
	{
		if (_wildsMulitiplier == null)
		{
			return;
		}

		if (_model._isFreeSpinningOrWonFreeSpins)
		{
			_wildsMulitiplier.ApplyMultiplier(rawSpinResults, FreeSpinsFromMulitplier(_startingOption));
		}
	}

	private void OnPostProcessSpinResults(System.Collections.Generic.List<PaylineResult> results,
		SpinResultSummary summary, SymbolSpriteData[][] board)
	{
		// Only awards won while already in free spins are rewritten, so a retrigger under x3x5x8
		// becomes 20 spins whatever the board gave.
		if (summary._freeSpins == 0 || !_model._isFreeSpinningOrWonFreeSpins)
		{
			return;
		}

		summary._freeSpins = FreeSpinsFromMulitplier(_startingOption);

		if (!_model.SimulatorRunning())
		{
			FC.Debug.LogFormat("FreeSpnsWithMultipliers: retrigger : {0:N0} with {1}", summary._freeSpins,
				_startingOption);
		}
	}

	public enum Multipliers
	{
		x2x3x5,
		x3x5x8,
		x5x8x10,
		x8x10x15,
		x10x15x30,
		END
	}
}
