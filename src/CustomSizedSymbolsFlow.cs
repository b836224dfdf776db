/*
 * Runs the sized-symbols view after the reels stop when the view reports work, waiting on its
 * blocking reel-stop coroutine. Init caches the settings, machine and model and logs an error if
 * the view is missing.
 */
using System.Collections;

public class CustomSizedSymbolsFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	public SlotMachineModel _model { get; set; }
	#endregion

	#region Private Members
	CustomSizedSymbolsView _sizedSymbols;

	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_model = _slotMachine._model;

		_sizedSymbols = _slotMachine.GetMechanicsView<CustomSizedSymbolsView>();

		if (_sizedSymbols == null)
		{
			FC.Debug.LogError("CustomSizedSymbolsView: mechanics view not found.");
		}
	}
	public override bool ShouldRun()
	{
		return _sizedSymbols.ShouldRunView();
	}

	public override IEnumerator ReelsHaveStopped()
	{
		yield return StartCoroutine(_sizedSymbols.OnReelsStopBlocking());
	}
	#endregion
}
