/*
 * Runs the wheel bonus round as a mini-game. It reads a three-line weights asset into an ordered
 * prize list and a weighted shuffle bag, draws one prize index per minigame play, and totals
 * winnings as prize value times the last bet. Start creates the wheel from its prefab and passes
 * it the prizes and drawn indices; in jackpot mode it may swap the final result for the jackpot
 * slot at index 0. When the wheel reports that all spins are done, EndBonusGame waits for the
 * controller's blocking flag to clear, then ends the game, showing the jackpot window instead of
 * the congrats dialog when a jackpot was claimed.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FC;

public class BonusWheelGame : MiniGameBase
{
	public GameObject _bonusWheelPrefab;
	public TextAsset _configWeights;

	private URandom.ShuffleBagCollection<int> _prizeWeights;
	private List<BonusWheelPrize> _prizes;

	private double _jackpotAmount;
	private bool _jackpotMode;
	private iWheel _wheel;

	protected override void Start ()
	{
		base.Start();

		var tournamentData = TournamentDataManager.instance;

		// Must be set before ParseWeightsFile, which reads it to reserve the jackpot slot.
		_jackpotMode = SlotMachine.instance && SlotMachine.instance._themeConfig && SlotMachine.instance._themeConfig._canOverrideJackpot
			&& tournamentData != null && tournamentData.CanWinProgressive();
		
		ParseWeightsFile(_configWeights.text);
		
		var betSize = SlotMachine.instance._model._lastBetAmount;
		int minigamePlays = SlotMachine.instance._lastSpinResultSummary._minigamePlays;

		var prizesWon = new List<int>();
		_totalWinnings = 0;
		
		for (int i = 0; i < minigamePlays; i++)
		{
			// The drawn value is an index into _prizes, which is also the wheel slice index.
			int value = _prizeWeights.Next();
			prizesWon.Add(value);

			_totalWinnings += _prizes[value]._value * betSize;
		}

		_wheel = GameObject.Instantiate(_bonusWheelPrefab).GetComponent<iWheel>();
		_wheel.Init(_prizes.ToArray(), betSize, false);

		if (_jackpotMode)
		{
			_jackpotAmount = TournamentDataManager.instance.TryClaimProgressiveGift();
			bool jackpotClaimed = _jackpotAmount > 0;

			if (jackpotClaimed)
			{
				// Remove wheel credits from label and add more for the jackpot
				JackpotCounterManager.instance._blockUpdateKeys.Add(TournamentDataManager._data.key, _jackpotAmount);
				
				int lastSpinIndex = prizesWon.Count - 1;
				// The last draw's coins come off the total and its slot becomes 0, the jackpot
				// slice, so the wheel's final spin lands on the jackpot.
				_totalWinnings -= _prizes[prizesWon[lastSpinIndex]]._value * betSize;
				prizesWon[lastSpinIndex] = 0;
			}
		}

		_wheel.SetWinningSlice(prizesWon.ToArray());
		_wheel.OnAllSpinsComplete += WheelOnOnSpinComplete;

		_genericCoinPrize.SetQuantity(_totalWinnings, true);
		HandlePrizes(SyncType.Model);

		_trackingName = "WheelBonusGame";
		_trackingVal1 = _totalWinnings;
		_trackingVal2 = minigamePlays;
		_minigameBetSize = betSize;
	}

	/// <summary> Calculates winnings amount without animating to the popup. </summary>
	public double GetWinnings(int minigamePlays)
	{
		// Rebuilds the bag and draws afresh, overwriting _totalWinnings.
		ParseWeightsFile(_configWeights.text);

		var betSize = SlotMachine.instance._model._lastBetAmount;
		var prizesWon = new List<int>();
		_totalWinnings = 0;

		for (int i = 0; i < minigamePlays; i++)
		{
			int value = _prizeWeights.Next();
			prizesWon.Add(value);

			_totalWinnings += _prizes[value]._value * betSize;
		}

		return _totalWinnings;
	}

	private void WheelOnOnSpinComplete(double winAmount)
	{
		// The win amount is ignored because the totals were fixed in Start.
		StartCoroutine(EndBonusGame());
	}

	private IEnumerator EndBonusGame()
	{
		// wait until BonusWheelController sets it to false to end game
		while (BonusWheelGameController._blockingEndOfBonusGame)
		{
			yield return 1;
		}
		
		if (_jackpotMode && _jackpotAmount > 0)
		{
		    // because we've added wheel winnings and jackpot winnings
		    // We have to remove each from the label so it doesnt separate
			JackpotCounterManager.instance._blockUpdateKeys.Remove(TournamentDataManager._data.key);
			UiManager.instance.ShowJackpotWinnerWindow(_jackpotAmount);
			_showCongratsDialog = false;
			_genericCoinPrize.SetQuantity(_totalWinnings, true);
			// Start synced the model; this pass syncs the view after the jackpot window.
			HandlePrizes(SyncType.View);
		}
		else
		{
			_showCongratsDialog = true;
		}

		StartCoroutine(EndGame(0.5f, _showCongratsDialog, null));
	}

	private void ParseWeightsFile(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return;
		}

		_prizes = new List<BonusWheelPrize>();

		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);

		string[] sizes = lines[0].Split(',');
		string[] weights = lines[1].Split(',');
		string[] order = lines[2].Split(',');

		int[] realOrder = new int[order.Length];
		
		for (int i = 0; i < order.Length; i++)
		{
			realOrder[i] = int.Parse(order[i]);
		}

		if (_jackpotMode)
		{
			// first prize is index 0 
			// we are going to use that index to put the Jackpot
			// so we will prevent to win the biggest prize possible
			realOrder[0] = -1;
		}
		
		_prizeWeights = new URandom.ShuffleBagCollection<int>(0, Brain.instance._rnd._rand);
		_prizes.Clear();
		
		foreach (var index in realOrder)
		{
			if (index == -1)
			{
				// The placeholder never enters the bag, so it is never drawn; it is only reached
				// through the jackpot swap in Start.
				_prizes.Add(new BonusWheelPrize(-1));
			}
			else
			{
				var get = new BonusWheelPrize(double.Parse(sizes[index]));
				_prizes.Add(get);
				// The weight is keyed by position in _prizes, not by the file index.
				_prizeWeights.Add(_prizes.Count - 1, int.Parse(weights[index]));
			}
		}
	}
}
