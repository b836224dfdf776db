/*
 * Hands the locked-reel symbol swap to its view: ShouldRun asks the view whether it has work, and
 * ReelsHaveStopped waits for the view's blocking reel-stop coroutine. Init logs an error if the
 * view is missing.
 */
using System.Collections;

public class CustomLockedReelSymbolSwapViewFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members

	public SlotMachine _slotMachine { get; set; }	
	#endregion

	#region Private Members
	CustomLockedReelSymbolSwapView _mechanics;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_slotMachine = _flow._slotMachine;
		_mechanics = _slotMachine.GetMechanicsView<CustomLockedReelSymbolSwapView>();

		if (_mechanics == null)
		{
			FC.Debug.LogError("CustomLockedReelSymbolSwapView: mechanics view not found.");
		}
	}

	public override bool ShouldRun()
	{
		return _mechanics.ShouldRunView();
	}
	public override IEnumerator ReelsHaveStopped()
	{
		yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
	}
	#endregion
}
