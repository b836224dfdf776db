/*
 * After the reels stop, waits for the wild streak view's OnReelsHaveStopped coroutine; the class
 * defines no ShouldRun of its own. Init caches the settings and machine and logs an error if the
 * view cannot be found.
 */
using System.Collections;

public class CustomWildStreakViewFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	#endregion

	#region Private Members
	CustomWildStreakView _mechanics;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_mechanics = _slotMachine.GetMechanicsView<CustomWildStreakView>();

		if (_mechanics == null)
		{
			FC.Debug.LogError("CustomWildStreakView: mechanics view not found.");
		}
	}

	public override IEnumerator ReelsHaveStopped()
	{
		yield return StartCoroutine(_mechanics.OnReelsHaveStopped());
	}
	#endregion
}
