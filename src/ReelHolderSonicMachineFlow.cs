/*
 * Connects the reel-holder mechanics singleton to the slot flow: ShouldRun defers to it, and the
 * stop handler waits for its blocking coroutine. Init must run first, and a missing singleton only
 * logs an error.
 */
using System.Collections;
using UnityEngine;
using Debug = ZENLANIX.Debug;

public class ReelHolderSonicMachineFlow : FlowMechanics, IRequireSlotMachine
{
	public SlotMachine _slotMachine { get; set; }

	private ReelHolderSonicMachine _mechanics;

	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);

		_slotMachine = _flow._slotMachine;
		_mechanics = ReelHolderSonicMachine.instance;

		if (_mechanics == null)
			Debug.LogError("ReelHolderSonicMachine: mechanics view not found.");
	}

	public override bool ShouldRun()
	{
		return _mechanics.ShouldRunView();
	}

	public override IEnumerator ReelsHaveStopped()
	{
		yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
	}
}
