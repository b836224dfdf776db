/*
 * Runs the SuperMonkeyBonusTriggerView singleton after each spin using the inherited ShouldRun.
 * The view is told the reels stopped, then the flow waits on its blocking coroutine.
 */
using System.Collections;
using FC;

public class SuperMonkeyBonusTriggerViewFlow : FlowMechanics, IRequireSlotMachine {
    public GameSettings _gameSettings { get; set; }

    public SlotMachine _slotMachine { get; set; }

    private SuperMonkeyBonusTriggerView _mechanics;

    public override void Init(SlotMachineFlow flow) {
        base.Init(flow);

        _gameSettings = Core.Get<GameSettings>();
        _slotMachine = _flow._slotMachine;
      
        _mechanics = SuperMonkeyBonusTriggerView.instance;
        if (_mechanics == null) {
            FC.Debug.LogError("SuperMonkeyBonusTriggerView: mechanics view not found.");
        }
    }

    public override IEnumerator ReelsHaveStopped() {
        // The plain notification is always called before the blocking coroutine starts.
        _mechanics.OnReelsStopped();
        yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
    }
}
