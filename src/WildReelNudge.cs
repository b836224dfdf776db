/*
 * Decides, before each spin's results are calculated, whether reels get nudged so that wild
 * symbols fill them, and records each nudge as a ReelNudge for WildReelNudgeView to animate.
 * Without server spins it counts the reels showing wilds on the last board and rolls a nudge
 * chance for that count. It then moves partly wild reels onto their full wild run and wild-free
 * reels onto wilds, rewriting the model's board positions as it goes. With server spins, the
 * nudges come from the first cluster of the current server spin. Once results are known, nudges on
 * wild-free reels get delays based on the win ratio.
 */
using System.Collections.Generic;
using UnityEngine;

public class WildReelNudge : CustomMechanics
{
    bool _debugNudge = false;

    public string _baseGameNudgeTuning;
    public string _freeSpinNudgeTuning;
    [Multiline]
    public string _numNudgeReelsTuning; // number of reels to nudge;

    /// <summary>
    /// Indexed by wild reel count minus one; each entry picks true or false to decide whether to
    /// nudge.
    /// </summary>
    List<WeightedItems<bool>> _nudgeChanceBase;
    List<WeightedItems<bool>> _nudgeChanceFree;
    /// <summary>
    /// Indexed like _nudgeChanceBase; each entry picks how many reels to nudge.
    /// </summary>
    List<WeightedItems<int>> _numNudgeReels;

    List<WildStatus> _reelStatus = new List<WildStatus>();
    /// <summary>
    /// Reels with no visible wild, rebuilt by SetReelStatus and used up as open reels are nudged.
    /// </summary>
    List<int> _emptyReels;

    int _visibleSymbolsOnReel;
    int _numWildReels;

    /// <summary>
    /// Limits the roll to once per spin and is cleared in ModelOnEndOfSpin.
    /// </summary>
    bool _nudgeBoardGenerated;

    public bool _doNudge = false;

    public List<ReelNudge> _reelNudges = new List<ReelNudge>();

    public double _winRatio = 0;

    public int InitialWildReels { get { return _numWildReels; } }

    public struct ReelNudge
    {
        public int _reel;
        /// <summary>
        /// The number of rows the reel moves. NudgeWildReel computes it as old position minus new
        /// position, so moving up the strip gives a positive value. A server value is negated when
        /// its direction bit is set.
        /// </summary>
        public int _nudgeDistance;
        public int _nudgePosition;
        /// <summary>
        /// The pause before this nudge plays, set above zero only for wild-free reels on bigger
        /// wins.
        /// </summary>
        public float _nudgeDelay;
        public WildStatus _reelStatus;
    }

    /// <summary>
    /// The values line up with the integers the server sends per reel, which are cast directly to
    /// this type.
    /// </summary>
    public enum WildStatus
    {
        NONE = 0,
        INDIVIDUAL = 1,
        STACK = 2,
    }

    protected override void Init() {
        base.Init();

        _model.OnBeforeSpinResultsCalculation += OnBeforeSpinResultsCalculation;
        SlotMachine.instance.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
        _model.OnEndOfSpin += ModelOnEndOfSpin;

        // Tuning is parsed once here, and a token that is not a number makes int.Parse throw.
        ParseTuning(_baseGameNudgeTuning, ref _nudgeChanceBase);
        ParseTuning(_freeSpinNudgeTuning, ref _nudgeChanceFree);
        ParseNumberReelNudgeTuning(_numNudgeReelsTuning, ref _numNudgeReels);

        // Visible rows per reel, used as the window size in every board scan.
        _visibleSymbolsOnReel = SlotMachine.instance._themeConfig._reelsConfig._MaxSymbolsPerReel;
    }

    public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons) {
        buttons.Add(debug.AddButton("Wild Nudge", delegate {
            h.ForceCustom(() => !_reelNudges.IsNullOrEmpty(), false);
        }));
    }

    private void ModelOnEndOfSpin() {
        _debugNudge = false; 
        _nudgeBoardGenerated = false; 
    }

    public override void Unload() {
        _model.OnBeforeSpinResultsCalculation -= OnBeforeSpinResultsCalculation;
        SlotMachine.instance.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
         _model.OnEndOfSpin -= ModelOnEndOfSpin;
    }

    void OnBeforeSpinResultsCalculation() {
        if (!ServerSpinsManager.UseServerSpins)
        {
            // Old nudges are dropped before the new roll. _doNudge keeps its last value when no
            // wild is visible or the board was already generated this spin.
            _reelNudges.Clear();

            int[] boardPos = _model._symbolCollectionManagerModel._lastFinalBoardPositions;

            FindNumReelsWithWilds(boardPos);

            var nudgeChance = _model._spinType == SlotMachineModel.SpinType.FreeSpin
                ? _nudgeChanceFree
                : _nudgeChanceBase;

            if (_numWildReels > 0 && !_nudgeBoardGenerated)
            {
                _nudgeBoardGenerated = true;
                
                // For example, wilds visible on 2 reels read entry 1 of both tuning lists.
                int idx = _numWildReels - 1;
                _doNudge = nudgeChance[idx].GetRandomItem() || _debugNudge;

                if (_doNudge)
                {
                    int numReels = _numNudgeReels[idx].GetRandomItem();

                    SetReelStatus(boardPos);

                    // Partly wild reels are nudged first, left to right, and each uses up one of
                    // the rolled count; fully wild stacks are left alone.
                    for (int i = 0; i < _reelStatus.Count; i++)
                    {
                        if (_reelStatus[i] == WildStatus.INDIVIDUAL)
                        {
                            NudgeWildReel(i);

                            numReels -= 1;
                            if (numReels <= 0)
                            {
                                // Returns once the count is spent, so no open reel gets a nudge.
                                return;
                            }
                        }
                    }

                    // Any count left goes to random reels with no wild, each picked at most once,
                    // until the count or the reels run out.
                    while (numReels > 0 && _emptyReels.Count > 0)
                    {
                        int randEmptyReelIndex = Random.Range(0, _emptyReels.Count);
                        NudgeOpenReel(_emptyReels[randEmptyReelIndex]);

                        _emptyReels.RemoveAt(randEmptyReelIndex);
                        numReels -= 1;
                    }

                }
            }
        }
        else {
            var serverSpin = ServerSpinsManager.GetCurrentSpin();
            _reelNudges.Clear();
            _doNudge = false;

            if (serverSpin._clusters != null) {
                _doNudge = true;
                // Only the first cluster is read. Each entry gives a reel and its nudge distance,
                // and bit i of _clusterSymbol sets the direction of entry i. For example, 5
                // (binary 101) negates the distances of entries 0 and 2.
                var firstCluster = serverSpin._clusters[0];
                var reelStatus = serverSpin._expandReels.Map(rs => (WildStatus)rs);
                var direction = (int)serverSpin._clusterSymbol;
                
                for (int i = 0; i < firstCluster.Length; i++) {
                    var nudge = new ReelNudge();
                    nudge._reel = firstCluster[i]._reel;
                    nudge._nudgeDistance = firstCluster[i]._position;
                    var dir = (direction >> i) & 1;

                    if (dir == 1)
                        nudge._nudgeDistance *= -1;
                    
                    // Status is taken by the entry's index in the cluster.
                    nudge._reelStatus = reelStatus[i];

                    _reelNudges.Add(nudge);
                }
            }
        }
    }

    /// <summary>
    /// Counts the reels with at least one wild in the visible window, which starts one past the
    /// stored board position. For example, a 20-symbol strip at position 19 starts at 20 and wraps
    /// to 0.
    /// </summary>
    void FindNumReelsWithWilds(int[] boardPos) {
        _numWildReels = 0;

        for (int i = 0; i < boardPos.Length; i++)
        {
            int reelPos = boardPos[i] + 1;
            SymbolValue[] reel = _model._symbolCollectionManagerModel.GetReelStrips(SlotMachineSpinResolverModel.NamedReelsType.reel)[i];

            for (int j = 0; j < _visibleSymbolsOnReel; j++)
            {
                int reelIndexLocation = reelPos + j;

                // adjust to account for wrap around
                if (reelIndexLocation >= reel.Length)
                    reelIndexLocation -= reel.Length;
                else if (reelIndexLocation < 0)
                    reelIndexLocation = reel.Length + reelIndexLocation;

                SymbolValue symbol = reel[reelIndexLocation];
                if (symbol == SymbolValue.Hi_Wild)
                {
                    _numWildReels += 1;
                    // One wild is enough to count the reel, so the scan stops there.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A reel is STACK when every visible row is wild, INDIVIDUAL when only some are, and NONE when
    /// none are. The method also rebuilds _emptyReels from the NONE reels.
    /// </summary>
    void SetReelStatus(int[] boardPos) {
        _reelStatus.Clear();

        for (int i = 0; i < boardPos.Length; i++)
        {
            _reelStatus.Add(WildStatus.NONE);

            SymbolValue[] reel = _model._symbolCollectionManagerModel.GetReelStrips(SlotMachineSpinResolverModel.NamedReelsType.reel)[i];

            int numWildsForReel = 0;
            int reelPos = boardPos[i] + 1;
            for (int j = 0; j < _visibleSymbolsOnReel; j++)
            {
                int reelIndexLocation = reelPos + j;

                // adjust to account for wrap around
                if (reelIndexLocation >= reel.Length)
                    reelIndexLocation -= reel.Length;
                else if (reelIndexLocation < 0)
                    reelIndexLocation = reel.Length + reelIndexLocation;

                SymbolValue symbol = reel[reelIndexLocation];
                if (symbol == SymbolValue.Hi_Wild)
                    numWildsForReel += 1;
            }

            if (numWildsForReel > 0)
            {
                if (numWildsForReel == _visibleSymbolsOnReel)
                {
                    _reelStatus[i] = WildStatus.STACK;
                }
                else
                {
                    _reelStatus[i] = WildStatus.INDIVIDUAL;
                }
            }
        }

        _emptyReels = new List<int>();

        for (int i = 0; i < _reelStatus.Count; i++)
        {
            if (_reelStatus[i] == WildStatus.NONE)
            {
                _emptyReels.Add(i);
            }
        }
    }

    /// <summary>
    /// Moves a partly wild reel so the top of its wild run lands in the first visible row, and
    /// writes that position back to the model. For example, with wilds at 8 to 10 and board
    /// position 9, the rows shown start at 10. The walk stops at 7, so the new position is 7 and
    /// the distance is 10 - 1 - 7 = 2.
    /// </summary>
    void NudgeWildReel(int reel) {
        ReelNudge nudge = new ReelNudge();

        nudge._reel = reel;

        int reelPos = _model._symbolCollectionManagerModel._lastFinalBoardPositions[reel] + 1;

        SymbolValue[] reelStrip = _model._symbolCollectionManagerModel.GetReelStrips(SlotMachineSpinResolverModel.NamedReelsType.reel)[reel];

        for (int i = 0; i < _visibleSymbolsOnReel; i++)
        {
            int reelIndexLocation = reelPos + i;
            SymbolValue symbol = reelStrip[reelIndexLocation % reelStrip.Length];

            if (symbol == SymbolValue.Hi_Wild)
            {
                // Walks upward to the top of the wild run, so the reel can be repositioned to show
                // the whole stack. The index wraps round the strip.
                while(reelStrip[(reelIndexLocation + reelStrip.Length) % reelStrip.Length] == SymbolValue.Hi_Wild)
                {
                    // Ends one above the topmost wild, since the window starts at position plus
                    // one.
                    nudge._nudgePosition = reelIndexLocation - 1;
                    reelIndexLocation--;
                }

                break;
            }
        }

        // adjust to account for wrap around
        int reelStripLength = reelStrip.Length;
        // The walk can leave the position one lap below zero or past the strip end, so it is
        // folded back into range.
        if (nudge._nudgePosition >= reelStripLength)
            nudge._nudgePosition -= reelStripLength;
        else if (nudge._nudgePosition < 0)
            nudge._nudgePosition = reelStripLength + nudge._nudgePosition;

        nudge._nudgeDelay = 0f;

        // The model's final board is regenerated from the new position before the distance is
        // recorded.
        _model._symbolCollectionManagerModel.SetReelPositionAndGenerateFinalBoardSymbols(reel, nudge._nudgePosition);

        nudge._nudgeDistance = reelPos - 1 - nudge._nudgePosition;

        nudge._reelStatus =_reelStatus[reel];

        _reelNudges.Add(nudge);
    }

    /// <summary>
    /// Moves a reel with no visible wild onto wilds. The forward scan from the current position
    /// takes the first wild and sets the position one above it, with distance minus the visible row
    /// count. The backward scan counts wilds down to index 0. When the count reaches the visible
    /// row count, it uses the position above that wild, with distance plus the visible row count.
    /// </summary>
    void NudgeOpenReel(int reel) {
        ReelNudge nudge = new ReelNudge();

        nudge._reel = reel;

        SymbolValue[] reelStrip = _model._symbolCollectionManagerModel.GetReelStrips(SlotMachineSpinResolverModel.NamedReelsType.reel)[reel];

        int loc = -1;
        int pos = _model._symbolCollectionManagerModel._lastFinalBoardPositions[reel];

        for (int i = pos; i < reelStrip.Length; i++)
        {
            if (reelStrip[i] == SymbolValue.Hi_Wild && loc == -1)
            {
                nudge._nudgePosition = i - 1;
                nudge._nudgeDistance = -_visibleSymbolsOnReel;
                break;
            }
        }

        if (loc == -1)
        {
            int locator = 0;

            for (int i = pos; i >= 0; i--)
            {
                if (reelStrip[i] == SymbolValue.Hi_Wild)
                {
                    locator++;

                    if (locator == _visibleSymbolsOnReel)
                    {

                        nudge._nudgePosition = i - 1;
                        nudge._nudgeDistance = _visibleSymbolsOnReel;
                        break;
                    }
                }
            }
        }

        nudge._nudgeDelay = 0f;
        nudge._reelStatus = _reelStatus[reel];
        _model._symbolCollectionManagerModel.SetReelPositionAndGenerateFinalBoardSymbols(reel, nudge._nudgePosition);

        _reelNudges.Add(nudge);
    }

    /// <summary>
    /// Wins with a ratio over 5 delay wild-free reel nudges by 1 second. Below 20 only the first
    /// such nudge waits; from 20 up each one does. For example, a ratio of 12 delays just the
    /// first.
    /// </summary>
    void OnAfterSpinResultCalculation(List<PaylineResult> paylines, SpinResultSummary summary) {
        _winRatio = SlotMachine.instance.GetWinRatio();
        
        if (_winRatio > 5) {
            for (int i = 0; i < _reelNudges.Count; i++)
            {
                var nudge = _reelNudges[i];
                if (nudge._reelStatus == WildStatus.NONE)
                {
                    nudge._nudgeDelay = 1f;
                    // ReelNudge is a struct, so the changed copy must be written back into the
                    // list.
                    _reelNudges[i] = nudge;
                    if(_winRatio < 20) {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each comma- or space-separated number is a percent chance to nudge; for example, 30 gives
    /// true weight 30 and false weight 70. Entry i applies when i + 1 reels show wilds.
    /// </summary>
    void ParseTuning(string rawInput, ref List<WeightedItems<bool>> weightedList) {
        var splits = rawInput.Split(HelperMethods.SPLIT_COMMA_OR_SPACE);
        weightedList = new List<WeightedItems<bool>>();

        for (int i = 0; i < splits.Length; i++)
        {
            int weight = int.Parse(splits[i]);
            weightedList.Add(new WeightedItems<bool>());
            weightedList[i].Add(true, weight);
            weightedList[i].Add(false, 100 - weight);
        }
    }

    /// <summary>
    /// There is one row per line, and row i applies for i + 1 wild reels. Value j in a row weights
    /// a count of i + j + 1 reels. For example, row 0 "70 30" weights 1 reel at 70 and 2 reels at
    /// 30.
    /// </summary>
    void ParseNumberReelNudgeTuning(string rawInput, ref List<WeightedItems<int>> weightedList) {

        weightedList = new List<WeightedItems<int>>();

        var rows = rawInput.Split(HelperMethods.SPLIT_NEWLINES);

        for (int i = 0; i < rows.Length; i++)
        {
            weightedList.Add(new WeightedItems<int>());

            var splits = rows[i].Split(HelperMethods.SPLIT_COMMA_OR_SPACE);

            for (int j = 0; j < splits.Length; j++)
            {
                weightedList[i].Add(i + j + 1, int.Parse(splits[j]));
            }
        }
    }
    
    /// <summary>
    /// Prefixes messages with the mechanic's name before logging.
    /// </summary>
    void LogData(string log) {
        string formattedLog = "WildNudge: " + log;
        ZENLANIX.Debug.Log(formattedLog);
    }
}
