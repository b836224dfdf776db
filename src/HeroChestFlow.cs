/*
 * Decides on each spin whether hero chests drop, and grants them once the reels stop. ShouldRun
 * fills _recievedChests from the tutorial and level-up check or, failing that, a random roll using
 * the normalized bet. ReelsHaveStopped then adds those chests to persisted data, opens the grant
 * window and waits until no window is showing. Awake also registers a debug button, which
 * OnDestroy removes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FC;

public class HeroChestFlow : FlowMechanics
{
    private SlotMachineModel _model;
    private HeroCollectPersistedData _pd;
    private HeroCollectTuning _tuning;
    private List<ChestType> _recievedChests;

    private void Awake()
    {
        // References come from singletons, so SlotMachine and HeroCollectDataCollector must exist
        // before this Awake runs.
        _model = SlotMachine.instance._model;
        _pd = HeroCollectDataCollector.instance._pdObject;
        _tuning = HeroCollectDataCollector.instance._tuningObject;
        _recievedChests = new List<ChestType>();
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
    }
    private void OnDestroy()
    {
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
    }

	public override bool ShouldRun() {
        if(_pd.IsLocked()) {
            return false;
        }
		// Only paid spins outside free-spin and special-spin modes can drop chests.
		if (_model._spinType != SlotMachineModel.SpinType.Paid || SlotMachine.instance._inFreeSpinModeOrWonFreeSpins || SlotMachine.instance.IsSpecialSpinningOrWonSpecialSpins())
		{
			FC.Debug.Log("Not paid spin or won free spins, disabling chest drops");
			return false;
		}
        var betAmount = (double) SlotMachine.instance._model._lastBetAmount;
		var adjustedBetAmount = BetAmountManager.GetNormalizedBetAmount(betAmount); 
        // The || short-circuits, so the random roll only happens when the tutorial or level-up
        // check returns false; the out parameter replaces the list in either case.
        return _tuning.CheckForTutorialOrLevelUpChests(out _recievedChests) 
                || _tuning.CheckForRandomSpinChests(adjustedBetAmount, out _recievedChests);

	}

    public override IEnumerator ReelsHaveStopped()
    {
        if(_recievedChests.Count > 0)
        {
            for(int i = 0, c = _recievedChests.Count; i < c; i++)
            {
                _pd.AddChest(_recievedChests[i]);
            }

            UiManager.instance.ShowHeroChestGrantWindow(_recievedChests);
            // Polls once per frame so the flow only continues after every window has closed.
            while (WindowManager.instance.IsShowingWindow())
            {
                yield return null;
            }
        }
    }

	private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
	{
		buttons.Add(debug.AddButton("Force Random Spin Chest", () => { _tuning._forceRandomSpinChest = true; }));
	}
}
