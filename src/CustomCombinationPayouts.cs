/*
 * Adds designer-defined symbol combinations to the payout table and pays them when a payline
 * matches. Init merges both combination lists into _allCombinations, appends one OnLeft payout
 * entry per combination keyed by its name and win symbol, and subscribes OnProcessPayout. For each
 * processed entry the handler finds the combination with that name and runs its Match. On a
 * trigger it adds an InARow PaylineResult whose payout comes from the entry at the combination's
 * win count. Combination matches symbol groups position by position with substitution, while
 * AndCombination counts symbols anywhere on the line.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public sealed class CustomCombinationPayouts : CustomMechanics {
    public List<Combination> _combinations = new List<Combination>();
    public List<AndCombination> _andCombinations = new List<AndCombination>();
    /// <summary>
    /// Shared lookup for OnProcessPayout, filled once in Init, so combinations added to the lists
    /// afterwards get neither a payout entry nor a match.
    /// </summary>
    private List<CombinationBase> _allCombinations = new List<CombinationBase>();
    protected override void Init() {

        _combinations.ForEach(a => _allCombinations.Add(a));
        _andCombinations.ForEach(a => _allCombinations.Add(a));

        PayoutTable payoutTable = _model._spinResolver._payoutTable;
        foreach (CombinationBase c in _allCombinations) {
            PayoutTable.Entry entry = new PayoutTable.Entry();
            // The entry is added to the table before its fields are set; it is the same object, so
            // the assignments below still reach the table.
            payoutTable._payOuts.Add(entry);
            entry._payouts = c._payouts;
            entry._source = PayoutTable.Source.CreateCombination(c._name, c.GetWinSymbol());
            entry._detectionMode = PayoutTable.DetectionMode.OnLeft;
        }

        _model.OnProcessPayout += new SlotMachineModel.ProcessPayoutDelegate(OnProcessPayout);
    }

    public override void Unload() {
        // A new delegate over the same method compares equal to the one added in Init, so this
        // removes that subscription.
        _model.OnProcessPayout -= new SlotMachineModel.ProcessPayoutDelegate(OnProcessPayout);
    }

    /// <summary>
    /// Outcome of a match: whether it pays, whether any position needed a substitute, and the
    /// payline symbols with substitutes written in.
    /// </summary>
    public class MatchResult {
        public bool _triggered;
        public bool _didSubstitution;
        public SymbolValue[] _replacedSymbols;
    }

    [System.Serializable]
    public class CombinationBase {
        public string _name;
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble[] _payouts;
        public bool _isSpecial;

        public virtual MatchResult Match(SlotMachineSpinResolverModel.ProcessPaylineData data, SlotMachineModel model, PayoutTable.Entry entry) {
            return new MatchResult();
        }

        public virtual SymbolValue GetWinSymbol() {
            return SymbolValue.None;
        }

        public virtual int GetWinCount() {
            return 0;
        }
    }

    [System.Serializable]
    public class Combination : CombinationBase {
        public List<SymbolGroup> _symbols;
        public bool _allowFullWilds;
        public override MatchResult Match(SlotMachineSpinResolverModel.ProcessPaylineData data, SlotMachineModel model, PayoutTable.Entry entry) {
            // Works on a clone so substitutions are recorded without altering data._symbols.
            MatchResult retValue = new MatchResult() {
                _replacedSymbols = (SymbolValue[]) data._symbols.Clone(),
            };

            int numWilds = 0;
            for (int i = 0; i < data._symbols.Length; i++) {
                SymbolValue symbolValue = data._symbols[i];
                // A payline longer than the group list fails; a shorter one only checks the groups
                // it reaches, yet GetWinCount still reports the full group count.
                if (i >= _symbols.Count) {
                    retValue._triggered = false;
                    return retValue;
                }
                bool didMatch = false;
                if (_symbols[i]._s.Contains(symbolValue)) {
                    didMatch = true;
                }
                if (!didMatch) {
                    // Symbols in the group are tried until one can be substituted. numWilds counts
                    // once per position, and the first symbol that substitutes is the one recorded.
                    foreach (SymbolValue retriggerSymbol in _symbols[i]._s) {
                        if (model._spinResolver.CanSubstitute(data._symbols[i], retriggerSymbol, i)) {
                            didMatch = true;
                            retValue._didSubstitution = true;
                            retValue._replacedSymbols[i] = retriggerSymbol;
                            numWilds++;
                            break;
                        }
                    }
                }
                if (!didMatch) {
                    retValue._triggered = false;
                    return retValue;
                }
            }

            // Without _allowFullWilds a line made only of substitutes does not pay: on a
            // three-symbol line where every position matched by substitution, numWilds is 3, equal
            // to the length, so _triggered is false.
            if (_allowFullWilds) {
                retValue._triggered = true;
                return retValue;
            }

            if (numWilds == data._symbols.Length) {
                retValue._triggered = false;
                return retValue;
            }

            retValue._triggered = true;
            return retValue;
        }

        public override SymbolValue GetWinSymbol() {
            if (_symbols.Count > 0 && _symbols[0]._s.Count > 0) {
                return _symbols[0]._s[0];
            }
            return SymbolValue.None;
        }

        public override int GetWinCount() {
            return _symbols.Count;
        }

        [System.Serializable]
        public class SymbolGroup {
            public List<SymbolValue> _s;
        }
    }

    [System.Serializable]
    public class AndCombination : CombinationBase {
        public ConditionPart _leftPart;
        public ConditionPart _rightPart;

        /// <summary>
        /// Counts matches anywhere on the line and needs both counts exact. With left {A} count 2
        /// and right {B} count 1, A B A C C gives 2 and 1 and triggers, while A A A B C gives 3 for
        /// the left part and fails. A symbol listed in both parts counts toward both, and no
        /// substitution is tried.
        /// </summary>
        public override MatchResult Match(SlotMachineSpinResolverModel.ProcessPaylineData data, SlotMachineModel model, PayoutTable.Entry entry) {
            int numLeftCount = 0;
            int numRightCount = 0;
            MatchResult retValue = new MatchResult() {
                _replacedSymbols = (SymbolValue[]) data._symbols.Clone(),
            };
            for (int i = 0; i < data._symbols.Length; i++) {
                SymbolValue symbolValue = data._symbols[i];
                if (_leftPart._symbols.Contains(symbolValue)) {
                    numLeftCount++;
                }
                if (_rightPart._symbols.Contains(symbolValue)) {
                    numRightCount++;
                }
            }
            if (numLeftCount == _leftPart._count && numRightCount == _rightPart._count) {
                retValue._triggered = true;
                return retValue;
            }
            retValue._triggered = false;
            return retValue;
        }

        public override SymbolValue GetWinSymbol() {
            return _leftPart._symbols[0];
        }

        public override int GetWinCount() {
            return _leftPart._count + _rightPart._count;
        }


        [System.Serializable]
        public class ConditionPart {
            public int _count;
            public List<SymbolValue> _symbols;
        }
    }

    private void OnProcessPayout(PayoutTable.Entry entry, SlotMachineSpinResolverModel.ProcessPaylineData data) {
        if (_model._themeConfig._use1024Paylines) {
            FC.Debug.LogError("OnProcessPayout not called yet for WTP machines");
        }
        // Combinations are looked up by name, so with duplicate names only the first is matched,
        // and entries from other sources find nothing and are left alone.
        CombinationBase c = _allCombinations.Find(a => a._name == entry._source._name);
        if (c == null) {
            return;
        }
        MatchResult result = c.Match(data, _model, entry);
        if (result._triggered) {
            if (!_brain._slotMachine._simulatorRunning) {
                FC.Debug.Log("Combo match " + c._name);
            }
            SlotMachineSpinResolverModel.ProcessPaylineData processPaylineData = new SlotMachineSpinResolverModel.ProcessPaylineData(data, result);
            PaylineResult winResult = new PaylineResult(_model, PaylineResultMatchType.InARow, c.GetWinSymbol(), c.GetWinCount(), true, c._name, 0, 1) {
                _symbolPositions = processPaylineData._positions,
                _processPaylineData = processPaylineData,
                _tag = "combo:" + c._name,
                _isSpecialCombination = c._isSpecial,
            };
            winResult._match = PaylineResultMatchType.InARow;
            // Payout is read from the entry at the combination's win count, then normalized by the
            // result.
            winResult._payOut = winResult.NormalizePayout(entry.GetPayout(c.GetWinCount()));
            winResult._showPayline = true;
            data._results.Add(winResult);
        }
    }
}
