/*
 * This connects the custom-sized symbol view to the slot machine flow. Init takes the slot machine
 * from the flow and finds the view, and ShouldRun delegates to the view, which also clears its
 * active list. ReelsHaveStopped runs the view's OnReelsStopBlocking as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CymerioCustomSizedSymbolsViewFlow : FlowMechanics, IRequireSlotMachine
{
    public SlotMachine _slotMachine { get; set; }

    CymerioCustomSizedSymbolsView _mechanic;

    public override void Init(SlotMachineFlow flow)
    {
        base.Init(flow);
        _slotMachine = _flow._slotMachine;

        _mechanic = _slotMachine.GetMechanicsView<CymerioCustomSizedSymbolsView>();
    }

    public override bool ShouldRun()
    {
        return _mechanic.ShouldRun();
    }

    public override IEnumerator ReelsHaveStopped()
    {
        // The flow waits for the whole view build to finish before continuing.
        yield return StartCoroutine(_mechanic.OnReelsStopBlocking());
    }
}
