using UnityEngine;

/// <summary>
/// The jackpot hold-and-spin of CustomSingleSymbolReelJackpotRespins where a jackpot symbol may
/// also carry a multiplier (one of _multiplierValues, drawn with _multiplierChance) that
/// multiplies its prize.
/// </summary>
public class DragonsPearlMechanic : CustomSingleSymbolReelJackpotRespins
{
	public int[] _multiplierValues = { 2, 3, 5 };

	[Range(0f, 1f)]
	public float _multiplierChance = 0.05f;

	protected override JackpotSymbolData CreateJpSymbolData()
	{
		JackpotSymbolData data = base.CreateJpSymbolData();
		if (_multiplierValues.Length > 0 && Random.value < _multiplierChance)
		{
			data._multiplierIndex = Random.Range(0, _multiplierValues.Length);
			data._multiplier = _multiplierValues[data._multiplierIndex];
		}
		return data;
	}
}
