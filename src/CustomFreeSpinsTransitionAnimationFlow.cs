/*
 * Plays the free-spin transition animation after the last free or special spin and waits for the
 * view's blocking coroutine to finish.
 */
using System.Collections;

public class CustomFreeSpinsTransitionAnimationFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members
	public SlotMachine _slotMachine { get; set; }	
	#endregion

	#region Private Members
	CustomFreeSpinsTransitionAnimation _mechanics;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_slotMachine = _flow._slotMachine;
		_mechanics = _slotMachine.GetMechanicsView<CustomFreeSpinsTransitionAnimation>();

		if (_mechanics == null)
		{
			FC.Debug.LogError("CustomRespinsView: mechanics view not found.");
		}
	}

	public override bool ShouldRun()
	{
		// Runs only in free-spin state with no free or special spins left: 0 and 0 sum to 0 and
		// the step runs, while 1 free spin left skips it.
		if(_slotMachine._model._isFreeSpinningOrWonFreeSpins && (_slotMachine._model._numFreeSpins + _slotMachine._model._numSpecialSpins) <= 0)
		{
			return true;
		}
		return false;
	}
	public override IEnumerator ReelsHaveStopped()
	{
		yield return StartCoroutine(_mechanics.OnReelsStoppedBlocking());
	}
	#endregion
}
