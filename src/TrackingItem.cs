using System;
using System.Collections.Generic;

/// <summary>
/// A group of one-time milestones fed by one counter (spins, levels, unlocked machines...). Track
/// gets the counter's new value; each milestone whose threshold it reaches is recorded in
/// Tracking's completed set and runs its callback once. When none are left the ready callback
/// runs, which unhooks the group from its counter.
/// </summary>
public class TrackingItem
{
	private class Milestone
	{
		public TrackingObjective _objective;
		public double _threshold;
		public Action _onComplete;
	}

	private readonly List<Milestone> _milestones = new List<Milestone>();
	private Action _onReady;

	public int ObjectivesLeft
	{
		get { return _milestones.Count; }
	}

	public void AddIntItem(TrackingObjective objective, int threshold, Action onComplete)
	{
		_milestones.Add(new Milestone { _objective = objective, _threshold = threshold, _onComplete = onComplete });
	}

	public void AddFloatItem(TrackingObjective objective, float threshold, Action onComplete)
	{
		_milestones.Add(new Milestone { _objective = objective, _threshold = threshold, _onComplete = onComplete });
	}

	public void SetReady(Action onReady)
	{
		_onReady = onReady;
	}

	public void Track(int value)
	{
		TrackValue(value);
	}

	public void Track(SlotMachineModel.SpinType spinType, int count)
	{
		TrackValue(count);
	}

	/// <summary>
	/// Unhooks the group and forgets its milestones.
	/// </summary>
	public void Destroy()
	{
		_milestones.Clear();
		Ready();
	}

	private void TrackValue(double value)
	{
		for (int i = 0; i < _milestones.Count; )
		{
			Milestone milestone = _milestones[i];
			if (value < milestone._threshold)
			{
				i++;
				continue;
			}

			_milestones.RemoveAt(i);
			Tracking.instance._completedObjectives.Add((int)milestone._objective);
			if (milestone._onComplete != null)
			{
				milestone._onComplete();
			}
		}

		if (_milestones.Count == 0)
		{
			Ready();
		}
	}

	private void Ready()
	{
		if (_onReady != null)
		{
			Action onReady = _onReady;
			_onReady = null;
			onReady();
		}
	}
}
