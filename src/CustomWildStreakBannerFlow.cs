/*
 * Connects the wild streak view to the flow-driven slot machine. Init finds the
 * CustomWildStreakView, and when the reels stop the flow waits on that view's blocking coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomWildStreakBannerFlow : FlowMechanics, IRequireSlotMachine
{
    public GameSettings _gameSettings { get; set; }
    public SlotMachine _slotMachine { get; set; }

    CustomWildStreakView _mechanics;

    public override void Init(SlotMachineFlow flow)
    {
        base.Init(flow);
        _gameSettings = Core.Get<GameSettings>();
        _slotMachine = _flow._slotMachine;
        _mechanics = _slotMachine.GetMechanicsView<CustomWildStreakView>();

        if (_mechanics == null)
        {
            FC.Debug.LogError("CustomWildStreakView: mechanics view not found.");
        }
    }

    public override IEnumerator ReelsHaveStopped()
    {
        // The flow resumes only after the view clears its blocking flag.
        yield return StartCoroutine(_mechanics.OnBeforeSpinReelsBlocking());
    }
}
