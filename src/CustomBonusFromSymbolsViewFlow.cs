/*
 * Hooks the view into the slot machine flow. Init looks up CustomBonusFromSymbolsView and logs an
 * error if it is missing. ReelsHaveStopped holds the flow until that view's symbol sequence
 * finishes.
 */
using System.Collections;
using UnityEngine;

public class CustomBonusFromSymbolsViewFlow : FlowMechanics, IRequireSlotMachine
{
	private CustomBonusFromSymbolsView _mechanics;
	
	public SlotMachine _slotMachine { get; set; }
	
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		
		_slotMachine = _flow._slotMachine;
		
		_mechanics = _slotMachine.GetMechanicsView<CustomBonusFromSymbolsView>();
		
		if(_mechanics == null)
		{
			FC.Debug.LogError("CustomBonusFromSymbolsView: mechanics view not found.");
		}
	}
	
	public override IEnumerator ReelsHaveStopped()
	{
		yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
	}
}
