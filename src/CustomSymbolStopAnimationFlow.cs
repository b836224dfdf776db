/*
 * Plays blocking symbol-stop animations through the view whenever the view asks for them.
 */
using System.Collections;

public class CustomSymbolStopAnimationFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members

	public SlotMachine _slotMachine { get; set; }	
	#endregion

	#region Private Members
	CustomSymbolStopAnimation _mechanics;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_slotMachine = _flow._slotMachine;
		_mechanics = _slotMachine.GetMechanicsView<CustomSymbolStopAnimation>();
		if (_mechanics == null)
		{
			FC.Debug.LogError("CustomSymbolStopAnimation: mechanics view not found.");
		}
	}

	public override bool ShouldRun()
	{
		// ShouldRun has a side effect: it calls OnReelsStopped, which sets the
		// _playBlockingAnimation flag read just after. This check must therefore come before
		// ReelsHaveStopped, and each call repeats the side effect.
		_mechanics.OnReelsStopped();
		return _mechanics._playBlockingAnimation;
	}

	public override IEnumerator ReelsHaveStopped()
	{
		yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
	}
	#endregion
}
