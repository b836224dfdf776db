/*
 * Waits for the SymbolLandAnimation found under the slot machine to finish its reels-stopped step.
 * It then clears _triedToSpin when the last spin had any win.
 */
using System.Collections;
using FC;
using UnityEngine;

public class SymbolLandAnimationFlow : FlowMechanics, IRequireSlotMachine {
    public SlotMachine _slotMachine { get; set; }

    private SymbolLandAnimation _mechanics;

    public Settings _settings = new Settings();

    public override void Init(SlotMachineFlow flow) {
        base.Init(flow);

        _slotMachine = _flow._slotMachine;
        // Found by searching the slot machine's children; the first match is used.
        _mechanics = _slotMachine.GetComponentInChildren<SymbolLandAnimation>();
        if (_mechanics == null) {
            FC.Debug.LogError("SymbolLandAnimation: mechanics view not found.");
        }
    }

    public override IEnumerator ReelsHaveStopped() {
        yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
        // _lastSpinResultSummary has already been refreshed by SlotMachineFlow before any mechanic
        // runs.
        if (_slotMachine._lastSpinResultSummary._containsAnyWin) {
            _slotMachine._triedToSpin = false;
        }
    }

    [System.Serializable]
    public class Settings {
    }
}
