/*
 * Connects the slot machine flow to SurvivorsHordeView: Init finds the view, ShouldRun defers to
 * it, and ReelsHaveStopped runs the view's blocking sequence to the end before the flow continues.
 */
using System.Collections;

/// <summary>
/// SurvivorsHordeFlow . 
/// FSA.Flow component of 'Horde' function.
/// </summary>
public class SurvivorsHordeFlow : FlowMechanics, IRequireSlotMachine
{
    private SurvivorsHordeView _mechanic;

    public GameSettings _gameSettings { get; set; }
    public SlotMachine _slotMachine { get; set; }

    public override void Init(SlotMachineFlow flow)
    {
        base.Init(flow);

        _gameSettings = Core.Get<GameSettings>();
        _slotMachine = _flow._slotMachine;
        
        _mechanic = _slotMachine.GetMechanicsView<SurvivorsHordeView>();
        // A missing view is only logged; Init carries on with _mechanic null.
        if (_mechanic == null)
        {
            ZENLANIX.Debug.LogError("[SurvivorsHordeFlow] mechanics view not found.");
        }
    }
    
    public override bool ShouldRun()
    {
        return  _mechanic.ShouldRun();
    }

    public override IEnumerator ReelsHaveStopped()
    {
        // Yielding the nested coroutine holds the flow until the whole horde sequence finishes.
        yield return StartCoroutine(_mechanic.OnReelsStopBlocking());
    }
}
