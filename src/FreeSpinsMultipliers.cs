/// <summary>
/// During free spins, just before the best payline results are chosen, passes the raw results and
/// the current free-spin count to WildsMultiplier. If none is found at Init, an error is logged and
/// nothing is applied.
/// </summary>
public sealed class FreeSpinsMultipliers : CustomMechanics
{
	private WildsMultiplier _wildsMulitiplier;

	protected override void Init()
	{
		_wildsMulitiplier = _model.GetCustomMechanics<WildsMultiplier>();
		if (_wildsMulitiplier == null)
		{
			FC.Debug.LogError("No WildsMultiplier found.");
		}
		_model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
	}

	public override void Unload()
	{
		_model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
	}

	private void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board,
		SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
	{
		if (_model._isFreeSpinningOrWonFreeSpins && _wildsMulitiplier != null)
		{
			_wildsMulitiplier.ApplyMultiplier(rawSpinResults, _model._numFreeSpins);
		}
	}
}
