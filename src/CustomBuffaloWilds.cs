/*
 * With server spins, after board generation, this reads the spin type from the spin's
 * _reelShiftRemovedReel field. It then sets every row of each listed reel, and each listed extra
 * position, to Hi_Wild, and keeps both lists. NumWildReels and NumExtraWilds report those counts
 * only when the spin type includes that feature. In server mode it also adds debug buttons that
 * force spins of each type. Local spins leave the board and the stored state untouched.
 */
using System.Collections.Generic;
using UnityEngine;
using FC;

public class CustomBuffaloWilds : CustomMechanics
{
    public enum SpinType
    {
        None,
        WildReels,
        ExtraWilds,
        Both,
        ForcedOff
    }
    public SpinType _spinType { get; private set; }

    SpinType[] _spinTypeConfigs;
    WeightedItems<int> _spinTypeBase;
    WeightedItems<int> _spinTypeFree;
    WeightedItems<int> _spinTypeSuperFree;

    bool[][] _wildReelConfigs;
    WeightedItems<int> _wildReelBase;
    WeightedItems<int> _wildReelFree;
    WeightedItems<int> _wildReelBoth;

    int[] _extraWildsConfigs;
    WeightedItems<int> _extraWildsBase;
    WeightedItems<int> _extraWildsFree;
    WeightedItems<int> _extraWildsBoth;

    bool[][] _indexSelectionConfigs;
    WeightedItems<int> _indexBaseNone;
    WeightedItems<int> _indexBaseWildReels;
    WeightedItems<int> _indexBaseExtraWilds;
    WeightedItems<int> _indexBaseBoth;
    WeightedItems<int> _indexFreeNone;
    WeightedItems<int> _indexFreeWildReels;
    WeightedItems<int> _indexFreeExtraWilds;
    WeightedItems<int> _indexFreeBoth;

    public SymbolPosition[] _extraWildPositions { get; private set; }
    public List<int> _wildReelIds { get; private set; }

    int _superFreeIndex;

    SpinType _forcedSpinType = SpinType.ForcedOff;

    bool _debugInfo;
    public static string _debugText;

    protected override void Init()
    {
        _triggered = false;

        _superFreeIndex = -1;
        
        _wildReelIds = new List<int>();

        _model._symbolCollectionManagerModel.OnAfterBoardGeneration += OnAfterBoardGeneration;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
    }

    public override void Unload()
    {
        _model._symbolCollectionManagerModel.OnAfterBoardGeneration -= OnAfterBoardGeneration;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
    }

    void OnAfterBoardGeneration(SlotMachineModel.SpinType machineSpinType, SymbolSpriteData[][] board, BoardGenerationPhase phase)
    {
        // Without server spins, this returns without changes, so _spinType and the lists keep
        // their values from the last server spin.
        if(ServerSpinsManager.UseServerSpins)
        {
            var spin = ServerSpinsManager.GetCurrentSpin();
            _spinType = (SpinType)spin._reelShiftRemovedReel;

            // This is cleared per server spin so the list reflects only the current spin's wild
            // reels.
            _wildReelIds.Clear();
            if (spin._reelShiftNewReelSymbols != null && spin._reelShiftNewReelSymbols.Length > 0)
            {
                int count = spin._reelShiftNewReelSymbols.Length;
                for (int i = 0; i < count; ++i)
                {
                    // For example, reel values [1,3] turn every row of reels 1 and 3 into Hi_Wild
                    // and leave _wildReelIds as [1,3].
                    int reel = (int)spin._reelShiftNewReelSymbols[i];
                    _wildReelIds.Add(reel);

                    int reelSize = board[reel].Length;
                    for (int j = 0; j < reelSize; ++j)
                    {
                        board[reel][j]._symbolValue = SymbolValue.Hi_Wild;
                    }
                }
            }

            // These are stored as the spin gives them and index the board by reel, then by row
            // position.
            _extraWildPositions = spin._changedSymbols;
            if (_extraWildPositions != null && _extraWildPositions.Length > 0)
            {
                int count = _extraWildPositions.Length;
                for (int i = 0; i < count; ++i)
                {
                    var symbol = _extraWildPositions[i];
                    board[symbol._reel][symbol._position]._symbolValue = SymbolValue.Hi_Wild;
                }
            }
            return;
        }
    }

    public int NumWildReels()
    {
        // For example, an ExtraWilds spin reports 0 here even if reel ids were listed.
        if(_spinType == SpinType.WildReels || _spinType == SpinType.Both)
            return _wildReelIds.Count;

        return 0;
    }

    public int NumExtraWilds()
    {
        if (_spinType == SpinType.ExtraWilds || _spinType == SpinType.Both)
            return _extraWildPositions.Length;

        return 0;
    }

    public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        // The buttons are added only in server mode, where _spinType comes from the server spin.
        if (!ServerSpinsManager.UseServerSpins)
            return;

        buttons.Add(debug.AddButton("Free Spins", h.ForceScatters, true));

        buttons.Add(debug.AddButton("Force None", () =>
        {
            // Each button passes ForceCustom a predicate over _spinType, which
            // OnAfterBoardGeneration sets from the server spin.
            h.ForceCustom(() => _spinType == SpinType.None, false);
        }, true));

        buttons.Add(debug.AddButton("Force WildReels", () =>
        {
            h.ForceCustom(() => _spinType == SpinType.WildReels, false);
        }, true));

        buttons.Add(debug.AddButton("Force ExtraWilds", () =>
        {
            h.ForceCustom(() => _spinType == SpinType.ExtraWilds, false);
        }, true));

        buttons.Add(debug.AddButton("Force Both", () =>
        {
            h.ForceCustom(() => _spinType == SpinType.Both, false);
        }, true));
    }
}
