/*
 * Replays the model's wheel picks on a spawned wheel, one round per pick, then waits for the wheel
 * to go away. Each round's slices are the wheel's multipliers followed by an upgrade slice, so a
 * pick's index lines up with the model's upgrade index.
 */
using UnityEngine;
using System.Collections;

public class CustomUpgradeWheelView : CustomMechanicsView
{
    /// <summary>
    /// Counts the rounds still to come after the current one. RunView waits while it is zero or
    /// above, so other code must drive it below zero to release each round.
    /// </summary>
    public static int _blockRound;

    public BonusUpgradeWheel _wheelPrefab;

    SlotMachine _sm;
	private CustomUpgradeWheel _mechanic;
	SlotMachineModel _model;
	UiManagerSlotMachine _uiManagerSlotMachine;

	protected override void Init()
	{
		_sm = SlotMachine.instance;
		_model = _sm._model;
		_mechanic = _sm._model.GetCustomMechanics<CustomUpgradeWheel>();
		_uiManagerSlotMachine = _sm._uiManagerSlotMachine;
        base.Init();
    }

    protected override void Unload()
    {
        base.Unload();
    }

    public override bool ShouldRun()
    {
        return _mechanic._wheelPicks != null && _mechanic._wheelPicks.Count > 0;
    }

    public override IEnumerator RunView()
    {
        var wheel = Instantiate(_wheelPrefab);

        for (int roundIndex = 0; roundIndex < _mechanic._wheelPicks.Count; roundIndex++)
        {
            var wheelData = _mechanic._wheelData[roundIndex];
            var prizeMultipliers = wheelData._multipliers;

            var prizes = new System.Collections.Generic.List<BonusWheelPrize>();

            //regular prizes
            foreach (var prize in prizeMultipliers)
            {
                prizes.Add(new BonusWheelPrize(BonusWheelPrizeType.CoinValue, prize));
            }

            //upgrade
            prizes.Add(new BonusWheelPrize(BonusWheelPrizeType.Respin, 0));

            wheel.SetSlicePrizes(prizes.ToArray());
            wheel.SetTargetSlice(_mechanic._wheelPicks[roundIndex]);

            // Example: with two picks, this is set to 1 and then to 0.
            _blockRound = _mechanic._wheelPicks.Count-1 - roundIndex;
            while (_blockRound >= 0)
            {
                yield return null;
            }
        } 

        // Unity's null check turns true once the wheel object is destroyed.
        while (wheel != null)
        {
            yield return null;
        }
    }

    public void ShowBetInfoMessage(bool withMultiplier)
    {
        double amt = _model._currentBetAmount;
        // Example: bet 200 times a wheel multiplier of 5 shows 1,000, with thousands separators
        // and no decimals.
        if (withMultiplier)
            amt *= _mechanic._prizeMultiplier;
        _uiManagerSlotMachine.SetInformationMessagesAlpha(1f);
        InformationMessages.instance.ShowCustomMessage(amt.ToString("N0"));
    }
}
