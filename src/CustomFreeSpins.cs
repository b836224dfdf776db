/*
 * Overrides the free-spin count awarded on a spin and flags reels holding scatters that could
 * still lead to a trigger. After spin results are processed, the scatter check runs first on every
 * spin. Then the count of the first free-spin payline picks a configured amount, which retrigger
 * settings can replace while free spins are active. A positive result, or zero with
 * _overwriteZero, is written to the summary and sets _triggered; otherwise the summary keeps its
 * value.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public sealed class CustomFreeSpins : CustomMechanics {
    public bool _doubleAmountDuringFreeSpins;
    public int _on2Amount;
    public int _on3Amount = 10;
    public int _on4Amount = 25;
    public int _on5Amount = 100;
    public int _on6Amount = 100;
    public int _on7Amount = 100;
    public int _on8Amount = 100;
    public int _on9Amount = 100;
    public int _on10Amount = 100;
    public bool _useRetriggerMod;
    public int _retriggerMod;
    public int _retriggerAmount;
    public bool _overwriteZero;
    public int _maxScatterPerReel = 1;
    public int _minScattersForTrigger = 3;
    public int _lastReelWithScatters = 4;
    public bool _addForceFreeSpinButton;

    /// <summary>
    /// Last count computed, read by the debug button's predicate to tell whether a forced spin
    /// awarded custom free spins.
    /// </summary>
    private int _lastFreeSpins;

    protected override void Init() {
        _triggered = false;
        _model.OnPostProcessSpinResults += new System.Action<List<PaylineResult>, SpinResultSummary, SymbolSpriteData[][]>(OnPostProcessSpinResults);
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += new System.Action<OptionsScreenDebugButtons, DebugButtonsHandler, List<DebugButton>>(AddDebugButtons);
    }

    public override void Unload() {
        _model.OnPostProcessSpinResults -= new System.Action<List<PaylineResult>, SpinResultSummary, SymbolSpriteData[][]>(OnPostProcessSpinResults);
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= new System.Action<OptionsScreenDebugButtons, DebugButtonsHandler, List<DebugButton>>(AddDebugButtons);
    }

    public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons) {
        if (_addForceFreeSpinButton) {
            buttons.Add(debug.AddButton("Custom FS", () => h.ForceCustom(() => _lastFreeSpins > 0, false)));
        }
    }

    public void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board) {
        SetImportantLandingScatters(board);

        _triggered = false;
        if (summary._freeSpins == 0) {
            return;
        }
        int numSpins = 0;

        if (summary._freeSpinsPaylines.Count == 0) {
            return;
        }

        // Counts from 2 to 10 pick their configured amount; any other count leaves numSpins at 0.
        switch(summary._freeSpinsPaylines[0]._count) {
            case 2: { numSpins = _on2Amount; break; }
            case 3: { numSpins = _on3Amount; break; }
            case 4: { numSpins = _on4Amount; break; }
            case 5: { numSpins = _on5Amount; break; }
            case 6: { numSpins = _on6Amount; break; }
            case 7: { numSpins = _on7Amount; break; }
            case 8: { numSpins = _on8Amount; break; }
            case 9: { numSpins = _on9Amount; break; }
            case 10: { numSpins = _on10Amount; break; }
        }

        // The steps below run in order, so a positive _retriggerAmount overrides both the current
        // free-spins value and _retriggerMod.
        if (_model._isFreeSpinningOrWonFreeSpins && _model._numFreeSpins != 0 && _doubleAmountDuringFreeSpins) {
            numSpins = _model._numFreeSpins;
        }

        if (_model._isFreeSpinningOrWonFreeSpins) {
            if (_useRetriggerMod) {
                numSpins += _retriggerMod;
            }

            if (_retriggerAmount > 0) {
                numSpins = _retriggerAmount;
            }
        }

        _lastFreeSpins = numSpins;

        if (numSpins > 0) {
            summary._freeSpins = numSpins;
            _triggered = true;
        } else if(_overwriteZero) {
            summary._freeSpins = 0;
            _triggered = true;
        }
    }

    private void SetImportantLandingScatters(SymbolSpriteData[][] board) {
        int scattersSeen = 0;
        // Assumes the board has at least _lastReelWithScatters + 1 columns.
        for (int col = 0; col <= _lastReelWithScatters; col++) {
            bool gotScatter = false;
            for (int row = 0; row < board[col].Length; row++) {
                SymbolValue symbol = board[col][row]._symbolValue;

                if (symbol == SymbolValue.Hi_Scatter) {
                    scattersSeen++;
                    gotScatter = true;
                }
            }

            int numColsLeft = _lastReelWithScatters - col;
            
            bool shouldExitHere = false;
            // Stops once even full reels from here on cannot reach the minimum. With a minimum of
            // 3, one scatter per reel and last reel 4, empty reels 0, 1 and 2 give 0 + 2 × 1 = 2
            // at reel 2, so the loop ends there. The check comes before marking, so a scatter on
            // that reel would not be flagged either.
            if (_minScattersForTrigger > scattersSeen + numColsLeft * _maxScatterPerReel) {
                shouldExitHere = true;
            }

            if (shouldExitHere) {
                break;
            }

            if (gotScatter) {
                _model.AddImportantLandingSymbol(col, SymbolValue.Hi_Scatter);
            }
        }
    }
}
