/*
 * Shows the bonus choice dialog when free spins are won and waits until the dialog is destroyed.
 * Under the gameplay simulator it shows nothing; ShouldRun instead switches the server-spins
 * override off around a simulated respin, and _disabledServerSpins lets a later check switch it
 * back on.
 */
using System.Collections;
using UnityEngine;

public class BonusChoiceDialogFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members
	
	public SlotMachine _slotMachine { get; set; }
	#endregion

	#region Private Members

	public BonusChoiceDialog _bonusChosePrefab;
	/// <summary>
	/// Static, so the value is shared by all instances; it is read only in simulator runs.
	/// </summary>
	public static bool _simulatorRespin = false;
	bool _disabledServerSpins = false;
	#endregion
	
	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_slotMachine = _flow._slotMachine;
	}

	public override bool ShouldRun()
	{
		if(SlotMachine.instance._gameplaySimulator)
		{
			// Before Simulator Respin
			if(!ServerSpinsManager._useServerSpinsOverride && _disabledServerSpins)
			{
				ServerSpinsManager._useServerSpinsOverride = true;
				_disabledServerSpins = false;
			}

			// After Simulator Respin
			if (_slotMachine._model._currentSpinResultSummary._freeSpins > 0 && _simulatorRespin)
			{
				ServerSpinsManager.AddToIndex(1);
				ServerSpinsManager._useServerSpinsOverride = false;
				_disabledServerSpins = true;
				_slotMachine._model.GetCustomMechanics<SingleSymbolReelRespinsBase>()._useBonusRespinReels = true;

				_slotMachine._model._currentSpinResultSummary._freeSpins = 1;
				_slotMachine._model._numFreeSpins = 1;
			}
			return false;
		}
		return _slotMachine.WonFreeSpins();
	}

	public override IEnumerator ReelsHaveStopped()
	{
		BonusChoiceDialog window = GameObject.Instantiate(_bonusChosePrefab);
		// Unity's null check turns true once the dialog object is destroyed; yielding 1 waits one
		// frame.
		while(window != null && window.gameObject != null)
		{
			yield return 1;
		}
	}
	#endregion
}
