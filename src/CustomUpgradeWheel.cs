/*
 * Turns a wheel scatter into a multi-round prize. Init registers a scatter rule for the wheel
 * symbol. Before paylines are resolved, a wheel scatter gets its picks from the server spin or a
 * local roll, and the resulting multiplier is written as that scatter's payout. Each wheel has its
 * multipliers plus one upgrade slice after them. Landing on it moves to the next wheel, and
 * upgrading on the last wheel pays the jackpot multiplier. The picks and multiplier stay public
 * for the view to replay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class CustomUpgradeWheel : CustomMechanics
{
	public SymbolValue _wheelSymbolValue;
	public int _triggerCount;
	public WheelInfo[] _wheelData;
	public double _jackpotMultiplier;
	public bool _addWheelDebugButton = true;

	bool _hasWheel = false;
	bool _forcedJP = false;

	public double _prizeMultiplier { get; private set; }
	public List<int> _wheelPicks { get; private set; }

	protected override void Init()
	{
		_wheelPicks = new List<int>();

		SlotMachineSpinResolverModel.ScatterMatchInfo scatterMatch = new SlotMachineSpinResolverModel.ScatterMatchInfo();
		scatterMatch._symbol = _wheelSymbolValue;
		scatterMatch.SetNumRequired(_triggerCount, _triggerCount);
		_model._spinResolver._scatterMatchData.Add(scatterMatch);

		_model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
	}

	public override void Unload()
	{
		_model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
	}

	public void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
	{
		// When IsJackpot has just set this flag, the next call leaves the previous picks and prize
		// untouched and clears the flag.
		if (_forcedJP)
		{
			_forcedJP = false;
			return;
		}

		_prizeMultiplier = 0.0d;
		_wheelPicks.Clear();
		_hasWheel = false;

		for (int i = 0; i < rawSpinResults._scatter.Length; i++)
		{
			PaylineResult scatterResult = rawSpinResults._scatter[i];

			// Only the first wheel scatter result is handled; the method returns after paying it.
			if (scatterResult._symbol == _wheelSymbolValue)
			{
				_hasWheel = true;

				if (ServerSpinsManager.UseServerSpins)
				{
					ServerSpin serverSpin = ServerSpinsManager.GetCurrentSpin();
					_wheelPicks = serverSpin._bonusWheelSelections.Map(b => (int)b).ToList();
				}
				else
				{
					GenerateWheelPicks();
				}

				if (!SlotMachine.instance._simulatorSkipLogs)
				{
					FC.Debug.Log($"CustomUpgradeWheel wheel picks: ({string.Join(", ", _wheelPicks.MapArr(pick => pick.ToString()))})");
				}

				_prizeMultiplier = GetPayoutForWheelPicks();
				scatterResult._payOutUnsafe = _prizeMultiplier;
				return;
			}
		}
	}

	private void GenerateWheelPicks()
	{
		_wheelPicks.Clear();
		for (int i = 0; i < _wheelData.Length; i++)
		{
			var wData = _wheelData[i];
			var multi = wData._multipliers;
			int numLeft = multi.Length;

			// For ints the upper bound is excluded, so results run from 0 to numLeft, and numLeft
			// is the upgrade slice. Example: a wheel with 4 multipliers rolls 4 and upgrades; the
			// next wheel has 3 multipliers and rolls 1, which stops, giving picks [4, 1].
			int result = UnityEngine.Random.Range(0, numLeft + 1); //numLeft is "upgrade" slice
			_wheelPicks.Add(result);

			if (result == numLeft) //is an upgrade, continue to next round/wheel
			{
				continue;
			}

			break;
		}
	}

	private double GetPayoutForWheelPicks()
	{
		// Only the last pick decides the payout. Picks [4, 1] pay wheel 1's multiplier at index 1,
		// while an upgrade pick on the last wheel pays _jackpotMultiplier.
		int roundIndex = _wheelPicks.Count - 1;
        WheelInfo info = _wheelData[roundIndex];
        int prizeIndex = _wheelPicks[roundIndex];

        //check for regular prize
        if (prizeIndex < info._multipliers.Length)
        {
            return info._multipliers[prizeIndex];
        }

        //check for jp
        if (roundIndex == _wheelData.Length - 1)
		{
			return _jackpotMultiplier;
		}

        // Reached only when an upgrade pick on a wheel that is not last ends the picks, which
        // local rolls never produce.
        FC.Debug.LogError($"CustomUpgradeWheel.GetPayoutForWheelPicks: invalid prize index roundIndex({roundIndex}), prizeIndex({prizeIndex})");
        return 0.0d;
    }

    [Serializable]
	public class WheelInfo
	{
		public double[] _multipliers;
	}

	#region Editor

	// Debuggging
	public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
	{
		if (_addWheelDebugButton)
		{
			buttons.Add(debug.AddButton("Force Wheel", () =>
			{
				h.ForceCustom(()=> _hasWheel, false);
			}, true, OptionsScreenDebugButtons.Visiblity.Both));

			buttons.Add(debug.AddButton("Force Wheel Jackpot", () =>
			{
				h.ForceCustom(()=> (_hasWheel && IsJackpot()), false);
			}, true, OptionsScreenDebugButtons.Visiblity.Both));
		}
	}

	private bool IsJackpot()
	{
		for (int i = 0; i < _wheelPicks.Count; i++)
		{
			// True only when every pick equals the number of wheels; a true result also sets
			// _forcedJP.
			if (_wheelPicks[i] != _wheelData.Length)
			{
				FC.Debug.Log("No upgrade in pick: " + i);
				return false;
			}
		}

		_forcedJP = true;
		return true;
	}

	#endregion
}
