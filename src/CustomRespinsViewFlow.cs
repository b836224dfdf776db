/*
 * Drives the respins view after the reels stop, calling its synchronous OnReelsStopped and then
 * waiting for its OnReelsHaveStopped coroutine, in that order. The class defines no ShouldRun of
 * its own. EndedRespins and StartedRespins expose the flags held by the view's model.
 */
using System.Collections;

public class CustomRespinsViewFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	#endregion

	#region Private Members
	CustomRespinsView _mechanics;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_mechanics = _slotMachine.GetMechanicsView<CustomRespinsView>();

		if (_mechanics == null)
		{
			FC.Debug.LogError("CustomRespinsView: mechanics view not found.");
		}
	}

	public override IEnumerator ReelsHaveStopped()
	{
		_mechanics.OnReelsStopped();
		yield return StartCoroutine(_mechanics.OnReelsHaveStopped());
	}

	public bool EndedRespins()
	{
		return _mechanics._model._endedRespins;
	}

	public bool StartedRespins()
	{
		return _mechanics._model._startedRespins;
	}
	#endregion
}
