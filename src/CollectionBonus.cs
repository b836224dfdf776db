/*
 * Tracks a persisted collection progress count and running bet totals, and flags one minigame play
 * at the end of a paid spin once progress is full. Points and totals live in the persisted
 * key-value store under the configured keys, so they survive restarts. _bonusCredits is held only
 * in memory and is recomputed on each paid spin. The end of any minigame clears both points and
 * totals through ResetProgress.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollectionBonus : CustomMechanics
{
	public int SymbolsNeeded;
	public bool _symbolsCollectedThisSpin;
	[Header("Bonus Credits")]
	public string TOTAL_BETS_KEY = "HOSPITAL_TOTAL_BETS";
	public string TOTAL_BET_KEY = "HOSPITAL_TOTAL_BET";
	public string BONUS_CREDITS_KEY = "HOSPITAL_BONUS_CREDITS";
	public string _progressBarPointsKey;

	public double _totalBets
	{
		get => DataPersister.instance._data.genericKeyValueCollection.GetDoubleOrDefault(TOTAL_BETS_KEY);
		private set => DataPersister.instance._data.genericKeyValueCollection.SafeSet(TOTAL_BETS_KEY, value);
	}
	
	public double _totalBet
	{
		get => DataPersister.instance._data.genericKeyValueCollection.GetDoubleOrDefault(TOTAL_BET_KEY);
		private set => DataPersister.instance._data.genericKeyValueCollection.SafeSet(TOTAL_BET_KEY, value);
	}

	public double _bonusCredits { get; private set; }

	private void CalculateBonusCredits()
	{
		// Gives the average bet truncated to a whole number, e.g. 250 staked over 3 spins gives
		// 83. With either total at zero, the last bet is used instead.
		if (_totalBet != 0 && _totalBets != 0)
		{
			_bonusCredits = (int) (_totalBet / _totalBets);
		}
		else
		{
			_bonusCredits = (double)_model._lastBetAmount;
		}
	}

	public int _currentPoints
	{
		// With no stored value, the count starts at 85% of SymbolsNeeded, truncated, so 20 needed
		// gives 17.
		get => DataPersister.instance._data.genericKeyValueCollection.GetIntOrDefault(_progressBarPointsKey, (int)(SymbolsNeeded * 0.85));
		private set => DataPersister.instance._data.genericKeyValueCollection.SafeSet(_progressBarPointsKey, value);
	}

	public bool _fillComplete
	{
		get { return _completePercent >= 1f; }
	}

	public float _completePercent
	{
		get { return (float) _currentPoints / (float) SymbolsNeeded; }
	}

	protected override void Init()
	{
		base.Init();
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
		_model.OnEndOfSpin += OnEndSpin;
		SlotMachine.instance.OnEndMinigame += OnEndMiniGame;
	}
	
	public override void Unload()
	{
		base.Unload();
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
		_model.OnEndOfSpin -= OnEndSpin;
		SlotMachine.instance.OnEndMinigame -= OnEndMiniGame;
	}

	private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
	{
		buttons.Add(debug.AddButton("Trigger Pick Game", () => { _currentPoints = SymbolsNeeded; }));
	}

	public virtual void OnEndSpin()
	{
		if (_model._spinType != SlotMachineModel.SpinType.FreeSpin)
		{
			_totalBets += 1;
			_totalBet += _model._lastBetAmount;
			CalculateBonusCredits();

			// Awards a play only when progress is full and no free spins are pending or running.
			if (!_model.IsGeneratingSpinDoctorSpins() && _completePercent >= 1 && _model._numFreeSpins == 0 && !_model._isFreeSpinningOrWonFreeSpins)
			{
				_model._currentSpinResultSummary._minigamePlays = 1;
			}
		}
	}

	private void OnEndMiniGame(MiniGameBase game, TreasurePrize prize, bool showCongrats)
	{
		ResetProgress();
	}

	public void AddPoints(int amt)
	{
		// Not clamped, so points may exceed SymbolsNeeded, and _fillComplete still reads true.
		_currentPoints += amt;
	}

	public void ResetProgress()
	{
		ResetAverageBet();
		_currentPoints = 0;
	}

	private void ResetAverageBet()
	{
		_totalBets = 0;
		_totalBet = 0;
	}
}
