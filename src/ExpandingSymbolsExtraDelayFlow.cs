/*
 * Adds a fixed pause after the reels stop, but only when the spin is a big win and the
 * expanding-symbols view reports that it triggered, so the rest of the flow starts after that
 * pause. Init must run first, because it looks up the machine, the model and the expanding-symbols
 * view that the stop handler reads.
 */
using System.Collections;
using UnityEngine;
using Debug = ZENLANIX.Debug;

public class ExpandingSymbolsExtraDelayFlow : FlowMechanics, IRequireSlotMachine
{
	private ExpandingSymbolsView _mechanics;

	[System.Serializable]
	public class Settings
	{
		public float	_bigWinDelayOnExpand = 2f;
	}

	[SerializeField]
	private Settings _settings = new Settings();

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
		// Both conditions must hold. Otherwise the coroutine ends at once and the flow moves on
		// with no delay.
		if (_slotMachine._model._gotBigWin && _mechanics._triggered)
		{
			yield return new WaitForSeconds(_settings._bigWinDelayOnExpand);
		}
	}
}
