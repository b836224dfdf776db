/*
 * Counts how many copies of one configured symbol land on the final board at the end of each spin.
 * It adds that count to a persisted point total, and it adds a matching share of the last bet to a
 * persisted bonus amount. Both totals live in the shared persisted key-value collection under keys
 * set in the inspector, and they are read back through the properties rather than cached. When the
 * points reach the trigger threshold and the spin has no special spins, the spin summary gets one
 * minigame play and the points restart at zero. Init and Unload pair the spin-end and debug-menu
 * subscriptions.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public sealed class CustomBonusFromSymbols : CustomMechanics
{
	public SymbolValue _collectibleSymbol;
	/// <summary>
	/// Replaced at every spin end with the positions found in that spin; the view reads it
	/// afterwards to pick which reel symbols to animate.
	/// </summary>
	public List<SymbolPosition> _symbolsPositions = new List<SymbolPosition>();
	/// <summary>
	/// Number of collected symbols that triggers the bonus; it also divides the bet, so each symbol
	/// is worth lastBet / _pointsForTrigger and a full set adds one bet.
	/// </summary>
	public int _pointsForTrigger;
	public string _pointsKey;
	public string _bonusAmountKey;
	
	/// <summary>
	/// Count from the most recent spin only, not the running total.
	/// </summary>
	private int _lastPoints; //Debug

	#region Public Interface

	/// <summary>
	/// Every get and set goes straight to the persisted collection, defaulting to 0 when the key is
	/// absent.
	/// </summary>
	public int _currentPoints
	{
		get { return DataPersister.instance._data.genericKeyValueCollection.GetIntOrDefault(_pointsKey, 0); }
		private set { DataPersister.instance._data.genericKeyValueCollection.SafeSet(_pointsKey, value); }
	}
	
	/// <summary>
	/// Stored as a plain double under _bonusAmountKey and converted back to ObscuredDouble on read.
	/// </summary>
	public ObscuredDouble _bonusAmount
	{
		get { return DataPersister.instance._data.genericKeyValueCollection.GetDoubleOrDefault(_bonusAmountKey, 0); }
		private set { DataPersister.instance._data.genericKeyValueCollection.SafeSet(_bonusAmountKey, (double)value); }
	}
	#endregion
	
	protected override void Init()
	{
		_model.OnEndOfSpin += OnEndOfSpin;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
		OptionsScreenDebugButtons._debugButtonsSecondPageOverride += AddDebugButtonsSecondPage;
	}

	public override void Unload()
	{
		_model.OnEndOfSpin -= OnEndOfSpin;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
		OptionsScreenDebugButtons._debugButtonsSecondPageOverride -= AddDebugButtonsSecondPage;
	}

	private void OnEndOfSpin()
	{
		_symbolsPositions = SlotMachineSpinResolverModel.GetSymbolPositions(_collectibleSymbol, _model._symbolCollectionManagerModel._finalBoard);
		_lastPoints = _symbolsPositions.Count;
		
		// += reads through the getter and writes through the setter, so the new sum is stored at
		// once.
		_currentPoints += _lastPoints;
		
		SpinResultSummary summary = _model._currentSpinResultSummary;
		
		// The cast keeps the division in floating point; e.g. 3 symbols, bet 50, trigger 10 gives
		// 3 * 50 / 10 = 15.
		double toAdd = _symbolsPositions.Count * (double)_model._lastBetAmount / _pointsForTrigger;
		
		_bonusAmount += toAdd;

		// With special spins pending, the points stay at or above the threshold, and the same test
		// runs again at the next spin end.
		if (_currentPoints >= _pointsForTrigger && summary._specialSpins == 0)
		{
			summary._minigamePlays = 1;
			_currentPoints = 0;
		}
	}
	
	// When showing after result window, ensure bonus amount was given before calling this method
	public void ResetBonusAmount()
	{
		_bonusAmount = 0;
	}
	
	public float _progressPercent
	{
		// The float cast avoids integer truncation; e.g. 7 of 20 gives 0.35, and the value can
		// pass 1 while a trigger is held back.
		get { return (float)_currentPoints/_pointsForTrigger; }
	}
	
	//Debug
	private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
	{		
		buttons.Add(
			debug.AddButton(
				"Force Bonus" ,	
				delegate
				{
					h.ForceCustom(
						delegate
						{
							// Puts the total exactly at the threshold, which the >= test in
							// OnEndOfSpin accepts.
							_currentPoints = _pointsForTrigger;
							return true;
						} , false
					);
				} , true
			)
		);
	}
	
	//Debug
	private void AddDebugButtonsSecondPage(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
	{
		buttons.Add(
			debug.AddButton(
				"Force Bonus: Grand" ,	
				delegate
				{
					h.ForceCustom(
						delegate
						{
							_currentPoints = _pointsForTrigger;
							// Same as the first-page button, but also sets ClueBonusGameModel's
							// static forced prize; the buttons below differ only in the prize
							// value.
							ClueBonusGameModel._forcedPrize = ClueBonusGameModel.Prize.FirstPrize;
							return true;
						} , false
					);
				} , true
			)
		);
		
		buttons.Add(
			debug.AddButton(
				"Force Bonus: Mega" ,	
				delegate
				{
					h.ForceCustom(
						delegate
						{
							_currentPoints = _pointsForTrigger;
							ClueBonusGameModel._forcedPrize = ClueBonusGameModel.Prize.SecondPrize;
							return true;
						} , false
					);
				} , true
			)
		);
		
		buttons.Add(
			debug.AddButton(
				"Force Bonus: Major"	,	
				delegate
				{
					h.ForceCustom(
						delegate
						{
							_currentPoints = _pointsForTrigger;
							ClueBonusGameModel._forcedPrize = ClueBonusGameModel.Prize.ThirdPrize;
							return true;
						} , false
					);
				} , true
			)
		);
		
		buttons.Add(
			debug.AddButton(
				"Force Bonus: Minor"	,	
				delegate
				{
					h.ForceCustom(
						delegate
						{
							_currentPoints = _pointsForTrigger;
							ClueBonusGameModel._forcedPrize = ClueBonusGameModel.Prize.FourthPrize;
							return true;
						} , false
					);
				} , true
			)
		);
		
		buttons.Add(
			debug.AddButton(
				"Force Bonus: Mini"	,	
				delegate
				{
					h.ForceCustom(
						delegate
						{
							_currentPoints = _pointsForTrigger;
							ClueBonusGameModel._forcedPrize = ClueBonusGameModel.Prize.FifthPrize;
							return true;
						} , false
					);
				} , true
			)
		);
	}
}
