/*
 * Runs several flow mechanics in parallel and finishes only when all of them have completed. Each
 * one runs in a wrapper coroutine that adds it to a running list when it starts and removes it
 * when it finishes, and the stop handler polls that list every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MuxFlow : FlowMechanics
{
	[System.Serializable]
	public class Settings
	{
		public List<FlowMechanics>	_mechanics = new List<FlowMechanics>();
	}

	public Settings _settings = new Settings();

	private List<FlowMechanics> _runningMechanics = new List<FlowMechanics>();

	public override IEnumerator ReelsHaveStopped()
	{
		_runningMechanics.Clear();
		foreach (FlowMechanics mechanics in _settings._mechanics)
		{
			StartCoroutine(CorWrapper(mechanics));
		}
		
		while (_runningMechanics.Count > 0)
		{
			yield return null;
		}
	}

	private IEnumerator CorWrapper(FlowMechanics mechanics)
	{
		_runningMechanics.Add(mechanics);
		IEnumerator cor = mechanics.ReelsHaveStopped();
		yield return StartCoroutine(cor);
		_runningMechanics.Remove(mechanics);
	}
}
