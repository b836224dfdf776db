/*
 * Tracks bonus credits and bonus points won from configured symbols, and drives a simulated social
 * party. After spin results are built, payline wins of credit symbols earn a per-reel multiplier
 * times the bet. Point symbols anywhere on the board are counted up to a cap supplied by a
 * subscriber, and both results, with their positions, go into the spin summary. At spin end the
 * summary's credits are added to a persisted total. Each frame with no window shown, it also polls
 * the party model, paying party rewards as weighted-random point amounts.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

using URandom;
using UnityEngine.UI;

public sealed class CustomBonusPoints : CustomMechanics
{
	public const string POINTS_KEY = "SMB_BONUS_POINTS";
	public const string CREDITS_KEY = "SMB_BONUS_CREDITS";
	public const string POINTS_SYMBOLS = "SMB_BONUS_POINTS_S";

    /// <summary>
    /// Loaded into the shuffle bag at Init; each entry pairs a point amount with its weight.
    /// </summary>
    public IntWeightPair[] _weightPerSocialBananaAmount;

    /// <summary>
    /// Built on _brain._rnd._rand, so its draws share that generator.
    /// </summary>
    private ShuffleBagCollection<int> _socialBananaWeights;

	#region Public Interface
	[HideInInspector]
	public List<SymbolValue> _bonusCreditSymbols = new List<SymbolValue>();
	public List<SymbolValue> _bonusPointsSymbols = new List<SymbolValue>();
	/// <summary>
	/// Indexed by reel, not by symbol: a credit symbol on reel r adds _pointsPerSymbol[r] before
	/// the bet multiply.
	/// </summary>
	public List<float> _pointsPerSymbol = new List<float>(); //Used when giving credits (multiplier)
	public bool _countSubstitutions = true; //If false, substitutions wont count as points

	public double _credits
	{
		get { return DataPersister.instance._data.genericKeyValueCollection.GetDoubleOrDefault(CREDITS_KEY, 0); }
		private set { DataPersister.instance._data.genericKeyValueCollection.SafeSet(CREDITS_KEY, value); }
	}
	
	private float _idleTime;
	public int _lastPoints { get; private set; }
	#endregion

	private double _creditsThisSpin;
	public event Action<int, int> _onGiveIdleSocialPoints;
	/// <summary>
	/// This and _MaxPointsToGive are invoked without null checks, so a subscriber must be attached
	/// before Update or spin processing runs.
	/// </summary>
	public event Func<bool> _checkIfBonusIsReady;
	public event Func<int> _MaxPointsToGive;
	
	protected override void Init()
	{
		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
		_model.OnEndOfSpin += OnModelEndOfSpin;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
		SlotMachine.instance.OnEndOfSpinSequenceDone += OnEndOfSpinSequenceDone;
		// The party model may not exist yet, so subscribing waits in a coroutine until it does.
		StartCoroutine(RegisterFakeSocialSlotsPartyModel());
		_idleTime = Time.time + 3f;
		
		_socialBananaWeights = new ShuffleBagCollection<int>(_brain._rnd._rand);
		for(int i = 0, n = _weightPerSocialBananaAmount.Length;i<n;++i)
		{
		    _socialBananaWeights.Add(_weightPerSocialBananaAmount[i]._integerValue,_weightPerSocialBananaAmount[i]._weight);
		}
	}
	
	public override void Unload()
	{
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
		_model.OnEndOfSpin -= OnModelEndOfSpin;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
		SlotMachine.instance.OnEndOfSpinSequenceDone -= OnEndOfSpinSequenceDone;

		// The party handlers are removed only when the model exists, which is the only case in
		// which the coroutine could have added them.
		if (FakeSocialSlotsParty._instance != null && FakeSocialSlotsParty._instance._model != null)
		{
		    FakeSocialSlotsParty._instance._model.OnPlayerGiveReward -= OnSocialReward;
		    MiniGameBase._OnMinigameDestroyed -= FakeSocialSlotsParty._instance._model.ResetRewardTimes;
		}
	}
	
	private IEnumerator RegisterFakeSocialSlotsPartyModel()
	{
		// Checks once per frame until both the instance and its model exist.
		while(FakeSocialSlotsParty._instance == null || FakeSocialSlotsParty._instance._model == null)
		{
			yield return null;
		}
	
	    FakeSocialSlotsParty._instance._model.OnPlayerGiveReward += OnSocialReward;
		MiniGameBase._OnMinigameDestroyed += FakeSocialSlotsParty._instance._model.ResetRewardTimes;
	}
	
	
	private void OnSocialReward(int playerIdx)
	{
	    // Shuffle-bag draw; e.g. weight 3 for 1 and weight 1 for 5 yields 1 three times per 5
	    // within each bag cycle.
	    int n = _socialBananaWeights.Next();
	    _onGiveIdleSocialPoints( playerIdx, n );
	}

	private void OnEndOfSpinSequenceDone()
	{
		_idleTime = Time.time + 3f;
	}
	
	// don't forget to call this method after the credits have been given
	// otherwise the evaluation of the win might be messed up 
	public void ResetBonusCredits()
	{
		_credits = 0;
	}

	//Debug
	private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
	{		
		buttons.Add(
			debug.AddButton(
				"Social Bonus Points" ,	
				delegate
				{
					FakeSocialSlotsParty._instance._model.ForceReward();
					DebugButtonsHandler.Hide();
				} , true
			)
		);
	}
	
	public void GiveDebugCredits(float amt)
	{
		_credits += amt;
	}
	
	private void OnModelEndOfSpin()
	{
		_idleTime = float.MaxValue; //Do not continue with idle payouts as platform will handle that
		
		double bonusCreditsThisSpin;
		// The value comes from OnPostProcessSpinResults; it is absent when no credit symbol
		// scored, and then nothing is added.
		if (_model._currentSpinResultSummary.TryGetMechanicData(CustomBonusPoints.CREDITS_KEY, out bonusCreditsThisSpin))
		{
			_credits += bonusCreditsThisSpin;
		}
	}
	
	private void OnPostProcessSpinResults(List<PaylineResult> paylines, SpinResultSummary summary, SymbolSpriteData[][] board)
	{
		_creditsThisSpin = 0;
		double credits = 0;
		// Keyed by unique board position, so a cell on several paylines is recorded and paid once;
		// it stays null when nothing qualified.
		Dictionary<int, CustomBonusProgressSymbol> symbolPositions = null;
		
		for (int p = 0; p < paylines.Count; p++)
		{
			PaylineResult payline = paylines[p];
			if (_bonusCreditSymbols.Contains(payline._symbol))
			{
				for (int i = 0; i < payline._count; i++)
				{
					int reel = payline._reelPositions[i];
					int position = payline._symbolPositions[i];
					int pos = SymbolPosition.GetUniqueIntBoardPosition(reel, position);
					
					// When substitutions count, every payline cell pays. Otherwise only cells
					// without a substitution pay, and a payline without process data pays nothing.
					if (_countSubstitutions)
					{
						if (symbolPositions == null)
						{
							symbolPositions = new Dictionary<int, CustomBonusProgressSymbol>();
						}
						if (symbolPositions.ContainsKey(pos) == false)
						{
							symbolPositions.Add(pos, new CustomBonusProgressSymbol()
							{
								_position = new SymbolPosition(reel, payline._symbolPositions[i]),
								_type = CustomBonusProgressSymbolType.BonusCredits,
							});

							// Only incremented for credits, since the end result is multiplied by the bet and another multiplier.
							// We leave the bonus points untouched, as they are used as a concrete amount to decide when to trigger the bonus game.
							credits += _pointsPerSymbol[reel];
						}
					}
					else if (payline._processPaylineData != null)
					{
						if (payline._processPaylineData.HasSymbolSubstitution(payline._symbol, new SymbolPosition(reel, payline._symbolPositions[i])) == false)
						{
							if (symbolPositions == null)
							{
								symbolPositions = new Dictionary<int, CustomBonusProgressSymbol>();
							}
							if (symbolPositions.ContainsKey(pos) == false)
							{
								symbolPositions.Add(pos, new CustomBonusProgressSymbol()
								{
									_position = new SymbolPosition(reel, payline._symbolPositions[i]),
									_type = CustomBonusProgressSymbolType.BonusCredits,
								});

								// Only incremented for credits, since the end result is multiplied by the bet and another multiplier.
								// We leave the bonus points untouched, as they are used as a concrete amount to decide when to trigger the bonus game.
								credits += _pointsPerSymbol[reel];
							}
						}
					}
				}
			}
		}

		_lastPoints = 0;
		bool maxPointsReached = false;
		// The outer condition and the inner break together end both loops once the cap is reached.
		for (int r = 0, r_cache = board.Length; r < r_cache && !maxPointsReached; r++)
		{
			for (int s = 0, s_cache = board[r].Length; s < s_cache; s++)
			{
				// A point cell already recorded as a credit cell keeps its BonusCredits entry but
				// is still counted.
				if (_bonusPointsSymbols.Contains(board[r][s]._symbolValue))
				{
					if (symbolPositions == null)
					{
						symbolPositions = new Dictionary<int, CustomBonusProgressSymbol>();
					}
					int pos = SymbolPosition.GetUniqueIntBoardPosition(r, s);
					if (symbolPositions.ContainsKey(pos)==false)
					{
						symbolPositions.Add(pos, new CustomBonusProgressSymbol()
						{
							_position = new SymbolPosition(r, s), 
							_type = CustomBonusProgressSymbolType.BonusPoints,
						});
					}
					
					_lastPoints++;
	              
					if(!SlotMachine.instance._simulatorSkipLogs)
					{
						// The cap delegate is called once for the log and again for the test.
						FC.Debug.Log("CBP: _MaxPointsToGive=" + _MaxPointsToGive() + ", _lastPoints=" + _lastPoints);
					}
					
					// E.g. cap 3 with five point symbols on the board: counting stops at 3.
					if (_lastPoints >= _MaxPointsToGive())
					{
						//Once the max points are gathered, no more symbols should be counted.
						maxPointsReached = true;
						break;
					}
				}
			}
		}

		// Nothing is written in reel edit mode or when no symbol qualified.
		if (!_model._inReelEditMode && symbolPositions != null)
		{
			if(credits > 0)
			{
				// E.g. credit cells on reels worth 0.5 and 1.5 sum to 2.0; a bet of 100 gives 200.
				credits *= _model._lastBetAmount;
				
				summary.SetMechanicData(CREDITS_KEY, credits);
				_creditsThisSpin = credits;
			}
				
			if (_lastPoints > 0)
			{
				summary.SetMechanicData(POINTS_KEY, _lastPoints);
			}
			
			// The position map is stored whenever it exists, covering both kinds of symbol.
			summary.SetMechanicData(POINTS_SYMBOLS, symbolPositions);
		}
	}

	void Update()
	{
		if (FakeSocialSlotsParty._instance != null && FakeSocialSlotsParty._instance._model != null)
		{
			if(!WindowManager.instance.IsShowingWindow() && !WindowManager.instance.IsBlocked())
			{
				FakeSocialSlotsParty._instance._model.CheckForRewards();

				// Readiness is checked every 30 frames, and each positive check schedules a bonus
				// start 4 seconds later.
				if (Time.frameCount % 30 == 0)
				{
					if (_checkIfBonusIsReady())
					{
						HelperMethods.CallAfterDelay( () =>
						{
							FakeSocialSlotsParty._instance.StartBonusGameWhileIdleImmediately();
						}, 4f, true );
					}
				}

				FakeSocialSlotsParty._instance._model.CheckForPartyLeaveJoin();

				FakeSocialSlotsParty._instance.ProcessBannerQueue();
			}
			else if(SlotMachine.instance._state != SlotMachine.State.Spinning)
			{
				// While a window is shown or blocking and the reels are not spinning, the party
				// timers still advance.
				FakeSocialSlotsParty._instance._model.AddTimeToPlayerTimers(Time.deltaTime);
			}
		}
	}
}

/// <summary>
/// Pairs a value with its relative weight for the shuffle bag.
/// </summary>
[Serializable]
public class IntWeightPair
{
    public int _integerValue;
    public int _weight;
}
