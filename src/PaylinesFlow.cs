using System.Collections;
using UnityEngine;

/// <summary>
/// Shows win lines without blocking the sequence, between the blocking before and after handlers.
/// </summary>
public class PaylinesFlow : FlowMechanics, IRequireSlotMachine
{
	[System.Serializable]
	public class Settings
	{
		public bool _showOnWonFreeSpins = true;
		public bool _showOnRetriggerFreeSpins = true;
	}

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	public SlotMachineModel _model { get; set; }

	public Settings _settings = new Settings();

	public override bool _blocksFlow
	{
		get { return false; }
	}

	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_model = _slotMachine._model;
	}

	public override IEnumerator ReelsHaveStopped()
	{
		_slotMachine.EmitOnBeforeShowPaylineResults();

		// Here we (optionally) wait for the reel stop/win counters to do whatever they need to do before we continue
		yield return StartCoroutine(_slotMachine.EmitOnBeforeShowPaylineResultsBlocking());

		// Saved on the flow as the time the paylines were shown.
		_flow._paylinesStartTime = Time.unscaledTime;

		bool showPaylines = true;

		if (_slotMachine.WonFreeSpins() && !_settings._showOnWonFreeSpins)
			showPaylines = false;
		if (_slotMachine.WonMoreFreeSpins() && !_settings._showOnRetriggerFreeSpins)
			showPaylines = false;

        if (showPaylines)
		{
			_slotMachine.ShowCoinPile();

			bool firstTimeShow = true;
			bool doAnims = true;

			// The Dorbetor and Cymerio themes keep the first-show effect and check the free spin
			// VFX flag. Other themes treat only spins with no free spins won as a first show.
			if (_gameSettings._isDorbetorOrCymerio)
			{
				doAnims = !(_slotMachine._inFreeSpinModeVfx || _slotMachine._isAutoSpinning);
			}
			else
			{
				firstTimeShow = _model._currentSpinResultSummary._freeSpins == 0;
				doAnims = !(_slotMachine._inFreeSpinModeOrWonFreeSpins || _slotMachine._isAutoSpinning);
			}
			
			PaylineController.instance.ShowPaylineResults(_model._currentPaylineResults, false, doAnims, firstTimeShow);

			_slotMachine.EmitOnShowPaylineResults();
		}

		yield return StartCoroutine(_slotMachine.EmitOnAfterShowPaylineResultsBlocking());
	}
}
