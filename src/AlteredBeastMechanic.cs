/*
 * After each board is generated, this swaps one symbol for a randomly chosen replacement and
 * records where it did so. For local spins, it first forces each reel either to contain the swap
 * symbol or not to contain it. The per-reel flags come from a weighted row of a reel table when
 * the current game type is flagged. Otherwise every flag stays false, which clears the swap symbol
 * from the reels. Init parses the tab-separated table and game-type text and builds the swap
 * weights. The view then reads _swapPositions and _replaceSymbol.
 */
using System.Collections.Generic;
using System.Linq;
using FC;

public class AlteredBeastMechanic : CustomMechanics
{
    public List<SymbolPosition> _swapPositions { get; private set; }
    public SymbolValue _replaceSymbol { get; private set; }

    [UnityEngine.TextArea]
    public string _gameTypeCenturionData;
    [UnityEngine.TextArea]
    public string _manTableData;
    /// <summary>
    /// Holds one entry per non-empty table line, with one flag per reel that is true where the
    /// column holds "X". It is indexed by the row number that _manWeightsBase and _manWeightsFree
    /// return.
    /// </summary>
    public bool[][] _manTableReels;
    public WeightedItems<int> _manWeightsBase;
    public WeightedItems<int> _manWeightsFree;

    public SymbolValue _swapSymbol;
    public SwapData[] _swapData;
    public SwapData[] _swapDataFree;
    WeightedItems<SymbolValue> _swapWeights;
    WeightedItems<SymbolValue> _swapWeightsFree;

    CustomGameTypeWeights _gameTypeMechanic;
    bool[] _gameTypeCenturions;

    [System.Serializable]
    public class SwapData
    {
        public SymbolValue _symbol;
        public int _weight;
    }

    protected override void Init()
    {
        base.Init();

        _gameTypeMechanic = _model.GetCustomMechanics<CustomGameTypeWeights>();

        _manWeightsBase = new WeightedItems<int>("Base Game");
        _manWeightsFree = new WeightedItems<int>("Free Game");
        ParseWeightedLists(_manTableData, ref _manTableReels, _manWeightsBase, _manWeightsFree);

        // Empty lines are dropped, so the n-th non-empty line gives the flag for game type n. Only
        // the exact text "1" counts as set.
        _gameTypeCenturions = _gameTypeCenturionData.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries).Map(s => s == "1");

        _swapPositions = new List<SymbolPosition>();
        _swapWeights = new WeightedItems<SymbolValue>();
        foreach (var swap in _swapData)
        {
            _swapWeights.Add(swap._symbol, swap._weight);
        }

        _swapWeightsFree = new WeightedItems<SymbolValue>();
        foreach (var swap in _swapDataFree)
        {
            _swapWeightsFree.Add(swap._symbol, swap._weight);
        }

        _model._symbolCollectionManagerModel.OnAfterBoardGeneration += OnAfterBoardGeneration;
    }

    public override void Unload()
    {
        base.Unload();
        _model._symbolCollectionManagerModel.OnAfterBoardGeneration -= OnAfterBoardGeneration;
    }

    /// <summary>
    /// Each row starts with NumReels tab-separated reel columns, then holds one integer weight per
    /// list, in argument order. For example, with 5 reels and two lists, the row "X, ,X, , ,10,3"
    /// gives the flags [T,F,T,F,F], base weight 10 and free weight 3 for that row index. int.Parse
    /// throws on a weight column that is not a number.
    /// </summary>
    private void ParseWeightedLists(string rawInput, ref bool[][] _reelList, params WeightedItems<int>[] weightedLists)
    {
        var parsedReels = new List<bool[]>();

        var rows = rawInput.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);
        for (int row = 0; row < rows.Length; ++row)
        {
            var rowData = rows[row].Split(HelperMethods.SPLIT_TAB, System.StringSplitOptions.None);
            int column = 0;

            var reelData = new bool[_model._reelsConfig._NumReels];
            for (int i = 0; i < reelData.Length; ++i)
            {
                reelData[i] = rowData[column++] == "X";
            }
            parsedReels.Add(reelData);

            for (int i = 0; i < weightedLists.Length; ++i)
            {
                weightedLists[i].Add(row, int.Parse(rowData[column++]));
            }
        }

        _reelList = parsedReels.ToArray();
    }

    void OnAfterBoardGeneration(SlotMachineModel.SpinType spinType, SymbolSpriteData[][] board, BoardGenerationPhase phase)
    {
        if (!ServerSpinsManager.UseServerSpins && !_model._inReelEditMode && 
            !SlotMachine.instance._editReelMode && !_model._symbolCollectionManagerModel._IsOrWillReplay)
        {
            // This is all false by default, so when the game type is unset or not flagged, every
            // reel is rerolled until it has no swap symbol.
            var reelReplaceFlags = new bool[5];
            int gameType = _gameTypeMechanic.GameType;
            // A value of -1 means no game type is active, so the table row is not drawn.
            if (gameType != -1 && _gameTypeCenturions[gameType])
            {
                var selection = spinType == SlotMachineModel.SpinType.FreeSpin ? _manWeightsFree : _manWeightsBase;
                int index = selection.GetRandomItem();
                reelReplaceFlags = _manTableReels[index];

                if (!SlotMachine.instance._simulatorSkipLogs)
                    Debug.Log(string.Format("{0}: {1} {2} {3}", "AlteredBeastMechanic", "Index Selection(" + selection.GetDebugText() + ")", "Index(" + index + ")", "Reels(" + string.Join(" ", reelReplaceFlags.Select(b => b ? "X" : "0").ToArray()) + ")"));
            }

            for (int r = 0; r < _model._reelsConfig._NumReels; ++r)
            {
                int count;
                // The reel is rerolled until the presence of the swap symbol matches its flag.
                // board[r] is refreshed from _finalBoard so that the next count sees the new reel.
                // The reel's strips must be able to produce the wanted outcome for this to end.
                do
                {
                    count = 0;
                    for (int c = 0; c < board[r].Length; ++c)
                    {
                        if (board[r][c]._symbolValue == _swapSymbol)
                            ++count;
                    }
                    if ((count > 0) != reelReplaceFlags[r])
                    {
                        _model._symbolCollectionManagerModel.RerollReel(r);
                        board[r] = _model._symbolCollectionManagerModel._finalBoard[r];
                    }
                }
                while ((count > 0) != reelReplaceFlags[r]);
            }
        }

        // This is cleared on every call, server spins included, so the view only sees this spin's
        // positions.
        _swapPositions.Clear();

        if (ServerSpinsManager.UseServerSpins)
        {
            var spin = ServerSpinsManager.GetCurrentSpin();
            // A server spin supplies the replacement through its _newlyLockedReel field, cast to a
            // symbol value.
            _replaceSymbol = (SymbolValue)spin._newlyLockedReel;
        }
        else
        {
            var selection = spinType == SlotMachineModel.SpinType.FreeSpin ? _swapWeightsFree : _swapWeights;
            // One draw is made per spin, so every swap symbol on the board becomes the same
            // symbol.
            _replaceSymbol = selection.GetRandomItem();
        }

        // Positions are recorded before they are overwritten, so after this loop no swap symbol
        // remains on the board.
        for (int r = 0; r < board.Length; ++r)
        {
            for (int c = 0; c < board[r].Length; ++c)
            {
                if (board[r][c]._symbolValue == _swapSymbol)
                {
                    _swapPositions.Add(new SymbolPosition(r, c));
                    board[r][c]._symbolValue = _replaceSymbol;
                }
            }
        }
    }
}
