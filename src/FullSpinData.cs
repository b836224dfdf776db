/*
 * Bundles one spin's outcome (spin type, payout summary, winning paylines, symbol board and symbol
 * counts) and answers queries about the winning lines. Every query first checks the summary's
 * _containsAnyWin flag, so payline entries without a recorded win report nothing. Neither
 * constructor sets _reelSpinType, and the shorter one also leaves the spin type and symbol counts
 * at their defaults.
 */
using System.Collections.Generic;

public class FullSpinData {
    public SlotMachineModel.SpinType _spinType;
    public SpinResultSummary _summary;
    public List<PaylineResult> _paylines;
    public SymbolSpriteData[][] _board;
    public Dictionary<SymbolValue, int> _boardSymbols;
    public ReelSpinSequence.ReelSpinSequenceType _reelSpinType;

    public FullSpinData(SlotMachineModel.SpinType spinType, SpinResultSummary summary, List<PaylineResult> paylines, SymbolSpriteData[][] board, Dictionary<SymbolValue, int> boardSymbols) {
        _spinType = spinType;
        _summary = summary;
        _paylines = paylines;
        _board = board;
        _boardSymbols = boardSymbols;
    }

    public FullSpinData(SpinResultSummary summary, List<PaylineResult> paylines, SymbolSpriteData[][] board) {
        _summary = summary;
        _paylines = paylines;
        _board = board;
    }

    /// <summary>
    /// True if any winning payline is for the given symbol, whatever its length.
    /// </summary>
    public bool WonWithSymbol(SymbolValue value) {
        if (_summary._containsAnyWin && _paylines != null && _paylines.Count > 0) {
            for (int i = 0; i < _paylines.Count; ++i) {
                PaylineResult line = _paylines[i];
                if (line._symbol == value) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only the longest line is compared, and it must equal num exactly: lines of 3 and 5 give true
    /// for 5 but false for 3. With ignoreSpecialSymbols, bonus and scatter lines are skipped. If
    /// every line is skipped, maxCount stays -1 and no non-negative num matches.
    /// </summary>
    public bool WonXInARow(int num, bool ignoreSpecialSymbols = false) {
        if (!_summary._containsAnyWin) {
            return false;
        }

        if (_paylines != null && _paylines.Count > 0) {
            int maxCount = -1;
            for (int i = 0; i < _paylines.Count; ++i) {
                PaylineResult line = _paylines[i];

                if (ignoreSpecialSymbols && (line._symbol == SymbolValue.Hi_Bonus || line._symbol == SymbolValue.Hi_Scatter)) {
                    continue;
                }

                if (line._count > maxCount) {
                    maxCount = line._count;
                }
            }

            if (maxCount == num) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first line for the symbol with at least num matches, so a 5-of-a-kind line
    /// satisfies num 3. Returns null when no line qualifies.
    /// </summary>
    public PaylineResult WonXInARowOnPaylineWithSymbol(int num, SymbolValue symbol) {
        if (_summary._containsAnyWin && _paylines != null && _paylines.Count > 0) {
            for (int i = 0; i < _paylines.Count; ++i) {
                PaylineResult line = _paylines[i];

                if (line._count >= num && line._symbol == symbol) {
                    return line;
                }
            }
        }

        return null;
    }
}
