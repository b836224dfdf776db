/*
 * Decides after each spin whether the board awards free spins or one of two mini-games, and writes
 * that award into the spin results. Init subscribes to the model's post-process event and the
 * debug-button page, and Unload removes both. OnPostProcessSpinResults resets the per-spin state
 * and requires at least two wild-bonus symbols. It then asks CheckForReward about each award
 * symbol on that symbol's own reel, and CheckForReward records the matching symbol and all its
 * positions. A triggered award becomes a scatter payline placed first in the results, and it
 * either sets free spins or swaps in the mini-game prefab and bonus type.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mechanics based on 2+ wild icons. The mechanic is thus:
/// -landing Scatter on its reel triggers a Free Spins round
/// -landing Pachinko bonus on its reel triggers Pachinko bonus
/// -landing Pick bonus on its reel triggers Pick bonus
/// </summary>
public sealed class AlternatingBonusGame : CustomMechanics
{
	/// <summary>
	/// Prefabs and types are paired: the bonus1 symbol selects _bonus1Prefab and _bonus1Type, and
	/// any other non-scatter award selects the bonus2 pair.
	/// </summary>
	public GameObject _bonus1Prefab,_bonus2Prefab;
	public SlotMachineBonusGameType _bonus1Type, _bonus2Type;
	public int _scatterReel;
	public int _bonus1Reel;
	public int _bonus2Reel;
	/// <summary>
	/// Reels 0 through this value, inclusive, are marked as important landing reels once two
	/// wild-bonus symbols are present.
	/// </summary>
	public int _lastWildBonusReel;
	public SymbolValue _wildBonusSymbol = SymbolValue.Hi_Bonus, _scatterSymbol = SymbolValue.Hi_Special1,
		_bonus1Symbol = SymbolValue.Hi_Special2, _bonus2Symbol = SymbolValue.Hi_Special3;
	public List<SymbolPosition> _wildBonusPositions = new List<SymbolPosition>();
	public List<SymbolPosition> _triggeredSymbolPositions = new List<SymbolPosition>();
	/// <summary>
	/// Each successful CheckForReward overwrites this, so when several award symbols land on their
	/// reels the last check wins: scatter over bonus2, and bonus2 over bonus1.
	/// </summary>
	public SymbolValue _triggeredSymbol { get; private set; }
	public SlotMachineBonusGameType _bonusType { get; private set; }

	protected override void Init()
	{
		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
	}

	public override void Unload()
	{
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
	}

	private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
	{
		// Reset before any check so a spin without a trigger carries no award from the previous
		// spin; END_ENUM stands for no bonus type.
		_triggered = false;
		_triggeredSymbol = SymbolValue.None;
		_bonusType = SlotMachineBonusGameType.END_ENUM;
		_wildBonusPositions.Clear();
		_triggeredSymbolPositions.Clear();

		//Check for wilds reward first (needs 2 on most games), then
		//check for the other symbols.
		_wildBonusPositions = SlotMachineSpinResolverModel.GetSymbolPositions(_wildBonusSymbol, board);
		// Award symbols only count with two or more wilds. For example, bonus1 and scatter both on
		// their reels store BonusTriggers 2, while the award itself becomes the scatter.
		if (_wildBonusPositions.Count >= 2)
		{
			int count = 0;
			for (int i = 0; i <= _lastWildBonusReel; i++)
			{
				_model.AddImportantLandingSymbol(i, SymbolValue.Hi_Bonus);
			}

			if (CheckForReward(_bonus1Symbol, _bonus1Reel, board))
			{
				count++;
				_model.AddImportantLandingSymbol(_bonus1Reel, SymbolValue.Hi_Bonus);
			}
			if (CheckForReward(_bonus2Symbol, _bonus2Reel, board))
			{
				count++;
				_model.AddImportantLandingSymbol(_bonus2Reel, SymbolValue.Hi_Bonus);
			}
			if (CheckForReward(_scatterSymbol, _scatterReel, board))
			{
				count++;
				_model.AddImportantLandingSymbol(_scatterReel, SymbolValue.Hi_Bonus);
			}

			summary.SetMechanicData<int>("BonusTriggers", count);
		}
		else if (_wildBonusPositions.Count == 1)
		{
			// A lone wild on reel 0 still marks that reel as an important landing reel.
			if (_wildBonusPositions[0]._reel == 0)
				_model.AddImportantLandingSymbol(0, SymbolValue.Hi_Bonus);
		}

		// Simulator-only statistic: MultipleSymbols is set once two or more award symbols are
		// counted across all reels and rows.
		if (SlotMachine.instance._simulatorAnyRunning)
		{
			int bonusSymbolCount = 0;
			for (int reel = 0; reel < board.Length; reel++)
			{
				SymbolSpriteData[] column = board[reel];
				for (int i = 0; i < column.Length; i++)
				{
					SymbolValue sv = column[i]._symbolValue;
					if (sv == _scatterSymbol || sv == _bonus1Symbol || sv == _bonus2Symbol)
					{
						bonusSymbolCount++;
					}
					if (bonusSymbolCount > 1)
					{
						summary.SetMechanicData<bool>("MultipleSymbols", true);
					}
				}
			}
		}

		if (_triggered)
		{
			PaylineResult pay = CreatePaylineResult(_wildBonusPositions, _triggeredSymbolPositions, _triggeredSymbol);
			// Index 0 puts the award payline ahead of the regular payline wins.
			results.Insert(0, pay);
			if (_triggeredSymbol == _scatterSymbol)
			{
				//Scatter is always 7 free spins
				summary._freeSpins = 7;
				summary._freeSpinsPaylines.Add(pay);
			}
			else
			{
				summary._minigamePaylines.Add(pay);
				summary._minigamePlays = 1;

				//We set the correct prefab on the fly. The chosen prefab will spawn later.
				//We set the bonusType based on the reward given.
				GameObject prefab = _triggeredSymbol == _bonus1Symbol ? _bonus1Prefab : _bonus2Prefab;
				// The prefab is written into the model's theme config, so the later mini-game
				// spawn uses this choice.
				_model._themeConfig._genericMiniGamePrefab = prefab;
				_bonusType = _triggeredSymbol == _bonus1Symbol ? _bonus1Type : _bonus2Type;

				//We do this for gameplay tracking.
				if (SlotMachine.instance._gameplaySimulator && DebugGameplayTracker.instance != null && DebugGameplayTracker.instance._bankrollStats != null)
				{
					if (_bonusType == _bonus1Type)
					{
						DebugGameplayTracker.instance._bankrollStats.SetCurrentBonusGame(0);
					}
					else
					{
						DebugGameplayTracker.instance._bankrollStats.SetCurrentBonusGame(1);
					}
				}
			}
		}
	}

	private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
	{
		// ForceCustom receives a predicate that is true when the processed spin set
		// _triggeredSymbol to the chosen award.
		buttons.Add(debug.AddButton("Force Free Spins", () => h.ForceCustom(() => CheckForcedSymbol(_scatterSymbol))));
		buttons.Add(debug.AddButton("Force Bonus: Pachinko", () => h.ForceCustom(() => CheckForcedSymbol(_bonus1Symbol))));
		buttons.Add(debug.AddButton("Force Bonus: Pick", () => h.ForceCustom(() => CheckForcedSymbol(_bonus2Symbol))));
		buttons.Add(debug.AddButton("Force Bonus: Pick full", () =>
		{
			h.ForceCustom(() => CheckForcedSymbol(_bonus2Symbol));
			// The full-game flag is a static on the pick model, set right after the force request.
			ProgressivePickGameModel._fullGameTrigger = true;
		}));
	}

	private bool CheckForcedSymbol(SymbolValue symbol)
	{
		return _triggeredSymbol == symbol;
	}

	private bool CheckForReward(SymbolValue sv, int reelId, SymbolSpriteData[][] board)
	{
		List<SymbolPosition> specificPositions = SlotMachineSpinResolverModel.GetSymbolPositionsOnReel(sv, board, reelId);
		if (specificPositions.Count > 0)
		{
			_triggered = true;
			_triggeredSymbol = sv;
			// Positions come from the whole board, not just the trigger reel, so the payline
			// covers every copy of the symbol.
			_triggeredSymbolPositions = SlotMachineSpinResolverModel.GetSymbolPositions(sv, board);
			return true;
		}
		return false;
	}

	private PaylineResult CreatePaylineResult(List<SymbolPosition> wild, List<SymbolPosition> specific, SymbolValue sv)
	{
		List<int> reelPositions = new List<int>();
		List<int> symbolPositions = new List<int>();

		foreach (SymbolPosition p in wild)
		{
			reelPositions.Add(p._reel);
			symbolPositions.Add(p._position);
		}

		foreach (SymbolPosition p in specific)
		{
			reelPositions.Add(p._reel);
			symbolPositions.Add(p._position);
		}

		// Wild positions come first, then award positions, and the match count is their total: two
		// wilds plus one scatter give 3.
		var paylineResult = new PaylineResult(_model, PaylineResultMatchType.Scatter, sv, reelPositions.Count, false);

		if (reelPositions.Count > 0 && symbolPositions.Count > 0)
		{
			paylineResult._reelPositions = reelPositions.ToArray();
			paylineResult._symbolPositions = symbolPositions.ToArray();
		}

		return paylineResult;
	}
}
