/*
 * Hooks the SuperMonkeyBallFruitFall view into the end-of-spin flow. The view decides through
 * ShoudlRunView whether to run, and the flow waits for its blocking reels-stopped coroutine.
 */
using System.Collections;
using UnityEngine;

public class SuperMonkeyBallFruitFallFlow : FlowMechanics, IRequireSlotMachine {
   public GameSettings _gameSettings { get; set; }

    public SlotMachine _slotMachine { get; set; }

    private SuperMonkeyBallFruitFall _mechanics;
    
    public override void Init(SlotMachineFlow flow) {
        base.Init(flow);

        _gameSettings = Core.Get<GameSettings>();
        _slotMachine = _flow._slotMachine;
      
        // Looked up once here. A missing view is only logged, and ShouldRun then relies on it
        // being present.
        _mechanics = _slotMachine.GetMechanicsView<SuperMonkeyBallFruitFall>();
        if (_mechanics == null) {
            FC.Debug.LogError("SuperMonkeyBallFruitFall: mechanics view not found.");
        }
    }

    public override bool ShouldRun() {
        return _mechanics.ShoudlRunView();
    }

    public override IEnumerator ReelsHaveStopped() {
        yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
    }
}
