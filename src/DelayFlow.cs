/*
 * Pauses the flow for a configured time after the reels stop.
 */
using System.Collections;
using UnityEngine;

public class DelayFlow : FlowMechanics
{	
	#region Public Members
	[System.Serializable]
	public class Settings
	{
		public float _delay = 0.25f;
	}

	public Settings _settings = new Settings();
	#endregion

	#region FlowMechanics overrides
	public override bool ShouldRun()
	{
		// A delay of zero or less skips the step; WaitForSeconds uses scaled time.
		return _settings._delay > 0f;
	}

	public override IEnumerator ReelsHaveStopped()
	{
		yield return new WaitForSeconds(_settings._delay);
	}
	#endregion
}
