/*
 * Replaces every symbol of one type on a freshly generated board with a single chosen symbol. Init
 * builds the pool of candidate replacements from the theme's symbols and hooks board generation.
 * Each generation that is not mid-outcome clears the previous result. It then picks a replacement,
 * either locally by chance and conditions or from the server spin, and rewrites the board in
 * place. The chosen symbol and the rewritten positions stay in public fields until the next
 * generation, for other code to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class CustomAllSymbolTypeReplace : CustomMechanics 
{
	public SymbolType _typeToReplace;
	public SymbolValue[] _typesToReplaceWith = new SymbolValue[0];
	public float _triggerChance;
	public bool _specifySpecificReplacementTypes = false;
	public ReelSpinConditionBlock _preCheckReelSpinConditionBlock;

	[HideInInspector]
	public List<SymbolPosition> _triggeredPositions;
	[HideInInspector]
	public Symbol _currentReplacement;

	[SerializeField]
	private string _debugButtonText = "Fruit Fall";

	List<Symbol> _symbolsToReplace;

	CustomRespins _respins;

	bool _forceTrigger = false;

	protected override void Init()
	{
		base.Init();
		// With the flag set, the pool is the symbols whose values appear in _typesToReplaceWith;
		// otherwise it is every symbol whose type matches _typeToReplace.
		_symbolsToReplace = new List<Symbol>();
		var symbols = SlotMachine.instance._themeConfig.GetSymbols();
		for (int i = 0, l = symbols.Length; i < l; i++)
		{
			var type = Symbol.GetSymbolType(symbols[i]._value);
			if (_specifySpecificReplacementTypes)
			{
				if (_typesToReplaceWith.Contains(symbols[i]._value))
				{
					_symbolsToReplace.Add(symbols[i]);
				}
			}
			else
			{
				if (_typeToReplace == type)
				{
					_symbolsToReplace.Add(symbols[i]);
				}
			}
		}

		_triggeredPositions = new List<SymbolPosition>();
		_model._symbolCollectionManagerModel.OnAfterBoardGeneration += OnAfterBoardGeneration;
		// Unload removes both of these subscriptions, so the two must stay paired.
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
		_respins = _model.GetCustomMechanics<CustomRespins>();
	}

	public override void Unload()
	{
		_model._symbolCollectionManagerModel.OnAfterBoardGeneration -= OnAfterBoardGeneration;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
	}

	public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
	{
		buttons.Add(debug.AddButton(_debugButtonText, () =>
		{
			// Locally the flag is consumed by the next qualifying board; with server spins the
			// handler instead keeps forcing until a spin yields a replacement.
			if (!ServerSpinsManager.UseServerSpins)
			{
				_forceTrigger = true;
				return;
			}

			h.ForceCustom(()=> _currentReplacement != null, false);
		}, true, OptionsScreenDebugButtons.Visiblity.Both));
	}

	private void OnAfterBoardGeneration(SlotMachineModel.SpinType spinType, SymbolSpriteData[][] board, BoardGenerationPhase phase)
	{
		if (phase == BoardGenerationPhase.MidOutcome)
		{
			return;
		}
		
		// Reset first so a spin that does not trigger leaves no stale replacement or positions.
		_triggeredPositions.Clear();
		_currentReplacement = null;

		if (!ServerSpinsManager.UseServerSpins)
		{
			var paylineResults = _model.GetSpinResults(board);
			var spinResults = _model.GenerateSpinResultsSummary(spinType, paylineResults, board);
			// Local triggering needs no respin this spin or last, the force flag or a roll under
			// _triggerChance, a board with no win, and a passing pre-check block; _forceTrigger is
			// only cleared once all of these pass.
			if (!_respins._active && !_respins._activeLastSpin)
			{
                if (_forceTrigger || UnityEngine.Random.value < _triggerChance)
                {
                    if (!spinResults._containsAnyWin)
                    {
                        var fullPaylines = _model.GetSpinResults(board);
                        FullSpinData fullSpinData = new FullSpinData(spinResults, fullPaylines, board);

                        if (ReelSpinManager.instance.CheckSingleConditionBlock(_preCheckReelSpinConditionBlock, fullSpinData, null, -1))
                        {
                            // Random.Range with int bounds excludes the maximum, so any pool entry
                            // can be picked; the pool must be non-empty here.
                            _currentReplacement = _symbolsToReplace[UnityEngine.Random.Range(0, _symbolsToReplace.Count)];
                            _forceTrigger = false;
                        }
                    }
                }
			}
		}
		else
		{
			ServerSpin spin = ServerSpinsManager.GetCurrentSpin();
			SymbolValue adjusterSymbol = spin._allSymbolTypeReplace;
			if (default(SymbolValue) != adjusterSymbol) // this is 0 ("None") as set by serving when spin doesn't contain adjuster
			{
				_currentReplacement = _model._symbolCollectionManagerModel.GetSymbol(adjusterSymbol);
			}
		}

		if (_currentReplacement != null)
		{
			for (int r = 0, rl = board.Length; r < rl; r++)
			{
				for (int s = 0, sl = board[r].Length; s < sl; s++)
				{
					var symbolType = Symbol.GetSymbolType(board[r][s]._symbolValue);
					// Cells already holding the chosen value are skipped. Example: three cells of
					// the replaced type, one already the chosen symbol, give two rewritten cells
					// and two recorded positions.
					if (_typeToReplace == symbolType && board[r][s]._symbolValue != _currentReplacement._value)
					{
						board[r][s] = new SymbolSpriteData(_currentReplacement);
						_triggeredPositions.Add(new SymbolPosition(r, s));
					}
				}
			}
		}
	}
}
