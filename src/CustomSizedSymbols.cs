/*
 * After each spin's results are post-processed, the code scans the board for rectangular blocks of
 * one symbol that match the configured patterns and that touch at least one winning payline cell,
 * then records each match's corner cell and pattern. Patterns are tried in list order and share
 * one grid of claimed cells, so earlier patterns win and matches do not overlap. A match at least
 * 3 wide and 3 tall sets a flag that is reported as a bonus game when the reels spin, and that
 * also serves as the condition for forced Bonus wins. Awake subscribes to model events and
 * OnDestroy removes them, while the debug buttons pass predicates over this state to the debug
 * handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomSizedSymbols : MonoBehaviour
{
    /// <summary>
    /// A symbol that must fill a block _width cells along the reels (x) by _height rows (y); _name
    /// pairs it with a view of the same name.
    /// </summary>
    [Serializable]
    public class Pattern
    {
        public string _name;
        public SymbolValue _symbol;
        public int _width;
        public int _height;
    }

    [SerializeField]
	private List<Pattern> _patterns = new List<Pattern>();

    /// <summary>
    /// Cached in Awake from the SlotMachine singleton, so that singleton and its model must already
    /// exist when this component wakes.
    /// </summary>
    private SlotMachineModel _model;
    /// <summary>
    /// True when the most recent post-processed spin produced at least one detection.
    /// </summary>
    public bool _triggered { get; private set; }

    /// <summary>
    /// Replaced on each spin; entries follow pattern list order, then scan order, and the list is
    /// null until the first spin is processed.
    /// </summary>
    public List<DetectionResult> _detected { get; private set; }


    /// <summary>
    /// Flipped by the lock button; while it is set, OnEndOfSpin issues ForceExpansion again after
    /// every spin.
    /// </summary>
    private bool _forceExpansion;

    [SerializeField]
    private bool _addDebugButtons = true;

    private DebugButtonsHandler _debugButtonsHandler;

    private void Awake()
    {
        _model = SlotMachine.instance._model;

        // Created here because Detect adds to this list and OnPostProcessSpinResults clears it.
        _triggeredSymbolValues = new List<SymbolValue>();

        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        _model.OnEndOfSpin += OnEndOfSpin;
        _model.OnSpinReels += OnSpinReels;

        if (_addDebugButtons)
        {
            OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
        }

        // The forced Bonus mechanic is judged by whether the latest detection found a
        // 3x3-or-larger block; OnDestroy removes it by the same key.
        Brain.instance._slotMachineModel._symbolCollectionManagerModel._forcedWinMechanic.Add(ForcedWinType.Bonus, () => _bigExpansionTriggered);
    }

    private void OnDestroy()
    {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        _model.OnEndOfSpin -= OnEndOfSpin;
        _model.OnSpinReels -= OnSpinReels;

        if (_addDebugButtons)
        {
            OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
        }

        Brain.instance._slotMachineModel._symbolCollectionManagerModel._forcedWinMechanic.Remove(ForcedWinType.Bonus);        
    }

    public List<Pattern> GetPatterns() { return _patterns; }

    /// <summary>
    /// The options screen calls this while it builds its first debug page; the handler is kept for
    /// the Force methods, which need it later.
    /// </summary>
    private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        _debugButtonsHandler = h;

        buttons.Add(debug.AddButton("Force Expansion (1)", ForceExpansion));
        buttons.Add(debug.AddButton("Force Expansion (Lock)", () =>
        {
            // Pressing the lock button a second time turns the lock off but still issues one
            // ForceExpansion.
            _forceExpansion = !_forceExpansion;

            ForceExpansion();
        }));

        SymbolCollectionManagerModel symbolsModel = _model._symbolCollectionManagerModel;

        buttons.Add(debug.AddButton("Force Big " + symbolsModel.GetNameForSymbolId(SymbolValue.Mid7) + " Expansion", () => { ForceBigExpansion(SymbolValue.Mid7); }));
        buttons.Add(debug.AddButton("Force Big " + symbolsModel.GetNameForSymbolId(SymbolValue.Mid6) + " Expansion", () => { ForceBigExpansion(SymbolValue.Mid6); }));
        buttons.Add(debug.AddButton("Force Big " + symbolsModel.GetNameForSymbolId(SymbolValue.Mid5) + " Expansion", () => { ForceBigExpansion(SymbolValue.Mid5); }));
        buttons.Add(debug.AddButton("Force Big " + symbolsModel.GetNameForSymbolId(SymbolValue.Mid4) + " Expansion", () => { ForceBigExpansion(SymbolValue.Mid4); }));

        buttons.Add(debug.AddButton("Force Big " + symbolsModel.GetNameForSymbolId(SymbolValue.Low7) + " Expansion", () => { ForceBigExpansion(SymbolValue.Low7); }));
        buttons.Add(debug.AddButton("Force Big " + symbolsModel.GetNameForSymbolId(SymbolValue.Low6) + " Expansion", () => { ForceBigExpansion(SymbolValue.Low6); }));
        buttons.Add(debug.AddButton("Force Big " + symbolsModel.GetNameForSymbolId(SymbolValue.Low5) + " Expansion", () => { ForceBigExpansion(SymbolValue.Low5); }));
        buttons.Add(debug.AddButton("Force Big " + symbolsModel.GetNameForSymbolId(SymbolValue.Low4) + " Expansion", () => { ForceBigExpansion(SymbolValue.Low4); }));
        buttons.Add(debug.AddButton("Force Big " + symbolsModel.GetNameForSymbolId(SymbolValue.Low3) + " Expansion", () => { ForceBigExpansion(SymbolValue.Low3); }));

        buttons.Add(debug.AddButton("Free Spins", h.ForceScatters));
        buttons.Add(debug.AddButton("Force Bonus", h.ForceBonusGame));
    }

    private void ForceExpansion()
    {
        // The predicate reads _triggered when the handler evaluates it, not at the moment the
        // button is pressed.
        _debugButtonsHandler.ForceCustom(() => _triggered);
    }

    /// <summary>
    /// Undefined accepts any big expansion; any other value also requires that symbol to be among
    /// the symbols that matched in the latest detection.
    /// </summary>
    private void ForceBigExpansion(SymbolValue value)
    {
        if (value == SymbolValue.Undefined)
        {
            _debugButtonsHandler.ForceCustom(() => _bigExpansionTriggered);
        }
        else
        {
            _debugButtonsHandler.ForceCustom(() => _bigExpansionTriggered && _triggeredSymbolValues.Contains(value));
        }
    }

    private void OnSpinReels()
    {
        // This flag holds whatever the most recent detection set when the reels start spinning.
        if (_bigExpansionTriggered)
        {
            _model.OnBonusGamePlayed(true);
        }
    }

    private void OnEndOfSpin()
    {
        if (_forceExpansion)
        {
            ForceExpansion();
        }
    }

    /// <summary>
    /// Holds the smallest x and y cell of a matched block, together with the pattern it matched.
    /// </summary>
    public class DetectionResult
    {
        public int _x;
        public int _y;
        public Pattern _pattern;
    }

    /// <summary>
    /// Detect sets this when a recorded match is at least 3 wide and 3 tall.
    /// </summary>
    private bool _bigExpansionTriggered;
    /// <summary>
    /// Distinct symbols of every pattern that produced a match in the latest detection.
    /// </summary>
    private List<SymbolValue> _triggeredSymbolValues;

    private void OnPostProcessSpinResults(List<PaylineResult> paylines, SpinResultSummary spinResultSummary, SymbolSpriteData[][] board)
    {
        // Detect only ever sets this flag to true and only ever adds to the list, so both must be
        // reset before it runs.
        _bigExpansionTriggered = false;

        _triggeredSymbolValues.Clear();

        _detected = Detect(_patterns, paylines, board);
        _triggered = _detected.Count > 0;
    }

    private List<DetectionResult> Detect(List<Pattern> patterns, List<PaylineResult> paylines, SymbolSpriteData[][] board)
    {
        // The claimed-cell grid has the same jagged shape as the board and is shared by every
        // pattern in this pass.
        bool[][] busyPositions = new bool[board.GetLength(0)][];
        for(int i = 0, imax = board.GetLength(0); i<imax; ++i)
        {
            busyPositions[i] = new bool[board[i].GetLength(0)];
        }

        List<DetectionResult> r = new List<DetectionResult>();

        // Order matters: if a 3x3 pattern comes before a 1x2 pattern for the same symbol, the 3x3
        // block claims its cells first and the 1x2 cannot match inside it.
        for (int i = 0, cnt = patterns.Count; i < cnt; ++i)
        {
            Pattern p = patterns[i];
            List<DetectionResult> res = Detect(p, paylines, board, ref busyPositions);

            if(res.Count > 0 && !_triggeredSymbolValues.Contains(p._symbol))
            {
                _triggeredSymbolValues.Add(p._symbol);
            }

            r.AddRange(res);
        }

        return r;
    }

    /// <summary>
    /// Each cell is tried as a block's corner, x outer and y inner. A block is accepted only if all
    /// of its cells lie on the board, hold the pattern's symbol and are unclaimed, and at least one
    /// of them lies on a payline result.
    /// </summary>
    private List<DetectionResult> Detect(Pattern pattern, List<PaylineResult> paylines, SymbolSpriteData[][] board, ref bool[][] busyPositions)
    {
        List<DetectionResult> r = new List<DetectionResult>();

        int width = board.Length;
        // Height is taken from the first reel, so every reel is treated as having that many rows.
        int height = board[0].Length;

        for (int x = 0; x < width; ++x)
        {
            for (int y = 0; y < height; ++y)
            {
                if (busyPositions[x][y])
                {
                    continue;
                }

                bool match = true;

                // Test pattern match
                for (int iX = 0; iX < pattern._width; ++iX)
                {
                    for (int iY = 0; iY < pattern._height; ++iY)
                    {
                        int symbolX = x + iX;
                        int symbolY = y + iY;

                        // A block that runs past the edge fails; on a board 5 reels wide, a 3-wide
                        // pattern can only start at x = 0, 1 or 2, because x = 3 would reach x =
                        // 5.
                        if (symbolX < width && symbolY < height)
                        {
                            if (board[symbolX][symbolY]._symbolValue != pattern._symbol || busyPositions[symbolX][symbolY])
                            {
                                match = false;
                                break;
                            }
                        }
                        else
                        {
                            match = false;
                            break;
                        }
                    }

                    // The inner break only leaves the y loop, so this check is needed to stop the
                    // x loop as well.
                    if (!match)
                    {
                        break;
                    }
                }

                if (match)
                {
                    // A block whose cells all miss every payline is not recorded and leaves its
                    // cells unclaimed for later corners and patterns.
                    bool complete = false;

                    // Check validity
                    for (int iX = 0; iX < pattern._width; ++iX)
                    {
                        for (int iY = 0; iY < pattern._height; ++iY)
                        {
                            int symbolX = x + iX;
                            int symbolY = y + iY;

                            for (int iLine = 0, linesCount = paylines.Count; iLine < linesCount; ++iLine)
                            {
                                PaylineResult line = paylines[iLine];

                                if (line.ContainsPosition(new SymbolPosition(symbolX, symbolY), true))
                                {
                                    complete = true;
                                    break;
                                }
                            }

                            if (complete)
                                break;
                        }

                        if (complete)
                            break;
                    }

                    if (complete)
                    {
                        DetectionResult dr = new DetectionResult();
                        dr._pattern = pattern;
                        dr._x = x;
                        dr._y = y;

                        r.Add(dr);

                        // Claiming every cell stops later corners in this scan, and all later
                        // patterns, from overlapping this block.
                        for (int iX = 0; iX < pattern._width; ++iX)
                        {
                            for (int iY = 0; iY < pattern._height; ++iY)
                            {
                                int symbolX = x + iX;
                                int symbolY = y + iY;
                                busyPositions[symbolX][symbolY] = true;
                            }
                        }

                        if(dr._pattern._height >= 3 && dr._pattern._width >= 3)
                        {
                            _bigExpansionTriggered = true;
                        }
                    }
                }
            }
        }

        return r;
    }
}
