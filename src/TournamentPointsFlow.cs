/*
 * Adds the spin's tournament points to the tournament view while the player is betting in a
 * tournament. _runDuringBankroll is true, so it also runs under the gameplay simulator, started
 * without being waited on.
 */
using System.Collections;
using FC;

public class TournamentPointsFlow : FlowMechanics, IRequireSlotMachine {
    public override bool _runDuringBankroll => true;

    public SlotMachine _slotMachine { get; set; }

    public SlotMachineModel _model { get; set; }

    public override void Init(SlotMachineFlow flow) {
        base.Init(flow);

        _slotMachine = _flow._slotMachine;
        _model = _slotMachine._model;
    }

    public override bool ShouldRun() {
        return TournamentDataManager.instance.IsBettingInTournament();
    }

    public override IEnumerator ReelsHaveStopped() {
        SpinResultSummary summary = _model._currentSpinResultSummary;
        double points = summary._tournamentPoints;
        // Zero or negative points leave the view unchanged.
        if (points > 0) {
            TournamentDataManager.instance.AddPointsToView(points);
        }
        yield return 1;
    }
}
