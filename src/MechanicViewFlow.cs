/*
 * Runs a custom mechanics view, found by name at Init, as a flow step. ShouldRun defers to that
 * view, and _blocking decides whether the flow waits for the view's coroutine or lets it run
 * alongside later steps.
 */
using System.Collections;
using UnityEngine;

public class MechanicViewFlow : FlowMechanics
{
	public bool		_blocking = false;
	public string	_mechanicViewName = null;

	private CustomMechanicsView _mechanicView;

	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_mechanicView = SlotMachine.instance.GetMechanicsView(_mechanicViewName);
	}

	public override bool _blocksFlow
	{
		get { return _blocking; }
	}

	public override bool ShouldRun()
	{
		return _mechanicView.ShouldRun();
	}

	public override IEnumerator ReelsHaveStopped()
	{
		if (_blocking)
		{
			yield return StartCoroutine(_mechanicView.RunView());
		}
		else
		{
			StartCoroutine(_mechanicView.RunView());
		}
	}
}
