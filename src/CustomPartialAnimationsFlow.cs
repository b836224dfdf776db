/*
 * Runs the partial symbol animation manager after the reels stop: the manager answers ShouldRun,
 * and its blocking coroutine holds the flow until it is done. Init caches the settings and machine
 * and logs an error when the manager is not found.
 */
using System.Collections;

public class CustomPartialAnimationsFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	#endregion

	#region Private Members
	CustomPartialSymbolAnimationManager _mechanics;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_mechanics = _slotMachine.GetMechanicsView<CustomPartialSymbolAnimationManager>();

		if (_mechanics == null)
		{
			FC.Debug.LogError("CustomPartialAnimationsFlow: mechanics view not found.");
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
