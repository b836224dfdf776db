/*
 * Checks quest completion after the reels stop, but only on regular spins with no special spins
 * and outside free-spin mode. In the simulator, unless the quest flow is set to show, the check
 * runs without waiting. Otherwise the flow waits for the blocking quest-check listeners.
 */
using System.Collections;
using UnityEngine;

public class QuestsFlow : FlowMechanics, IRequireSlotMachine
{
	[System.Serializable]
	public class Settings
	{
	}

	public const string BIG_WINS_AFTER_RAISE_BET_KEY = "bwarb";
	private bool _forceBigWin;
	private const int BIG_WIN_ON_INCREASE_BET_LEVEL_REQUIRED = 2;

	public override bool _runDuringBankroll { get { return true; } }
	
	public SlotMachine _slotMachine { get; set; }

	public Settings _settings = new Settings();

	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_slotMachine = _flow._slotMachine;
	}
	
	public override IEnumerator ReelsHaveStopped()
	{
		if (_slotMachine._model._numSpecialSpins == 0 && !_slotMachine._inFreeSpinModeOrWonFreeSpins)
		{
			if (_slotMachine._gameplaySimulator && !DebugGameplayTracker.ShowQuestFlow())
			{
				_slotMachine.EmitCheckQuestCompleteBankroll();
			}
			else
			{
				yield return StartCoroutine(_slotMachine.EmitCheckQuestCompleteBlocking());
			}
		}
	}
}
