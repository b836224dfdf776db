/*
 * Links the slot machine flow to the survivors bonus view. Init caches game settings, the slot
 * machine and the view's static instance, logging an error when the view is absent. After the
 * reels stop, the flow reopens the selection gate and then waits for the bonus-symbol animations.
 */
#define BIG_WIN_MANAGER_INCLUDED
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SurvivorsBonusTriggerViewFlow : FlowMechanics, IRequireSlotMachine
{
    public GameSettings _gameSettings { get; set; }
    public SlotMachine _slotMachine { get; set; }

    SurvivorsBonusTriggerView _mechanics;

    public override void Init(SlotMachineFlow flow)
    {
        base.Init(flow);
        _gameSettings = Core.Get<GameSettings>();
        _slotMachine = _flow._slotMachine;

        _mechanics = SurvivorsBonusTriggerView._instance;

        if (_mechanics == null)
        {
            ZENLANIX.Debug.LogError("SurvivorsBonusTriggerView: mechanics view not found.");
        }
    }

    public override IEnumerator ReelsHaveStopped()
    {
        // Called before the blocking coroutine, so a selection screen may be opened while the
        // symbol animations are still playing.
        _mechanics.OnReelsStopped();
        yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
    }
}
