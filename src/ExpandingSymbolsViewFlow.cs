/*
 * Hands the reels-stopped step of the slot flow to the expanding-symbols view and waits for that
 * view's blocking coroutine to finish before the flow goes on. Init must run first to find the
 * view, and a missing view only logs an error.
 */
using System.Collections;
using UnityEngine;
using Debug = ZENLANIX.Debug;

public class ExpandingSymbolsViewFlow : FlowMechanics, IRequireSlotMachine
{
	private ExpandingSymbolsView _mechanics;

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	public SlotMachineModel _model { get; set; }

	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_model = _slotMachine._model;
		_mechanics = _slotMachine.GetMechanicsView<ExpandingSymbolsView>();

		if (_mechanics == null)
			Debug.LogError("ExpandingSymbolsView: mechanics view not found.");
	}

	public override IEnumerator ReelsHaveStopped()
	{
		yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
	}
}
