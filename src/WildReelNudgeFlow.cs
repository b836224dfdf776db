/*
 * A flow step that defers to the mechanics view named in the inspector. Init looks the view up
 * once, and ShouldRun and the reels-stopped step both forward to it, with blocking set by
 * _blocking.
 */
using System.Collections;
using UnityEngine;

public class WildReelNudgeFlow : FlowMechanics {

    public bool _blocking = false;
    public string _mechanicViewName = null;
    private CustomMechanicsView _mechanicView;

    public override void Init(SlotMachineFlow flow) {
        base.Init(flow);
            
        _mechanicView = SlotMachine.instance.GetMechanicsView(_mechanicViewName);
    }

    public override bool _blocksFlow { get { return _blocking; } }

    public override bool ShouldRun() {
        return _mechanicView.ShouldRun();
    }

    public override IEnumerator ReelsHaveStopped() {
        yield return _mechanicView.RunView();
    }
}
