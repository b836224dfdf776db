/*
 * Runs when the spin result won free spins. It has the model's reel-strip pick mechanics choose
 * the picked symbol, then waits for the pick view's blocking reel-stop coroutine. Init caches the
 * settings, machine, model and view, and logs an error when the view is absent.
 */
using System.Collections;

public class CustomFreeSpinsReelStripPickViewFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	public SlotMachineModel _model { get; set; }
	#endregion

	#region Private Members
	CustomFreeSpinsReelStripPickView _pickView;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_model = _slotMachine._model;
		_pickView = _slotMachine.GetMechanicsView<CustomFreeSpinsReelStripPickView>();

		if (_pickView == null)
		{
			FC.Debug.LogError("CustomSizedSymbolsView: mechanics view not found.");
		}
	}
	public override bool ShouldRun()
	{
		return _model._currentSpinResultSummary.WonFreeSpins();
	}

	public override IEnumerator ReelsHaveStopped()
	{
		CustomFreeSpinsReelStripPick mech = _model.GetCustomMechanics<CustomFreeSpinsReelStripPick>();
		if (mech != null)
		{
			// A missing mechanics object only logs an error; the view's coroutine still runs
			// afterwards.
			mech.DeterminePickedSymbol();
		}
		else
		{
			FC.Debug.LogError("Error: CustomFreeSpinsReelStripPick mechanics not found.");
		}
		

		yield return StartCoroutine(_pickView.OnReelsStopBlocking());
	}
	#endregion
}
