/*
 * Runs one of two phases of the locking-reels view, chosen by the serialized _part setting: the
 * blocking reel-stop step or the banner. Init logs an error when the view is missing.
 */
using System.Collections;

public class CustomSymbolsLockingReelsViewFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members
	public enum Part
	{
		MaracasFly,
		Banner
	};

	#endregion

	#region Private Members
	[System.Serializable]
	public class Settings
	{
		/// <summary>
		/// Selects the phase for this instance; each branch below waits on the matching view
		/// coroutine, and any other value does nothing.
		/// </summary>
		public Part _part;
	}

	public SlotMachine _slotMachine { get; set; }

	CustomSymbolsLockingReelsView _mechanics;
	[UnityEngine.SerializeField]
	private Settings _settings = new Settings();
	#endregion
	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_slotMachine = _flow._slotMachine;
		_mechanics = _slotMachine.GetMechanicsView<CustomSymbolsLockingReelsView>();

		if (_mechanics == null)
		{
			FC.Debug.LogError("CustomSymbolsLockingReelsView: mechanics view not found.");
		}
	}

	public override IEnumerator ReelsHaveStopped()
	{
		if (_settings._part == Part.MaracasFly)
		{
			yield return StartCoroutine(_mechanics.OnReelsStopBlocking());
		}
		else if(_settings._part == Part.Banner)
		{
			yield return StartCoroutine(_mechanics.ShowBannerBlocking());
		}

		
	}
	#endregion
}
