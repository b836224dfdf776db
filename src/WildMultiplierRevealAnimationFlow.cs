/*
 * Connects the WildMultiplierRevealAnimation view to the end-of-spin flow. The view's
 * ShouldRunView decides whether it runs, and the flow waits for its blocking coroutine.
 */
using System.Collections;
using UnityEngine;

public class WildMultiplierRevealAnimationFlow : FlowMechanics, IRequireSlotMachine {
    public SlotMachine _slotMachine { get; set; }

    private WildMultiplierRevealAnimation _mechanics;

    public override void Init(SlotMachineFlow flow) {
        base.Init(flow);

        _slotMachine = _flow._slotMachine;
        // Looked up once at Init. A missing view is only logged, so ShouldRun relies on it being
        // present.
        _mechanics = _slotMachine.GetMechanicsView<WildMultiplierRevealAnimation>();
        if (_mechanics == null) {
            FC.Debug.LogError("WildMultiplierRevealAnimationFlow: mechanics view not found.");
        }
    }

    public override bool ShouldRun() {
        return _mechanics.ShouldRunView();
    }

    public override IEnumerator ReelsHaveStopped() {
        yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
    }
}
