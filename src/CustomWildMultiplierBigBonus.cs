/*
 * Adds a wild-multiplier bonus to spin resolution. StartBigBonus stores the bonus type, switches
 * to the _namedReel reels and marks the bonus active. While it is active, each payline pass totals
 * the unmultiplied pay and picks a win range from that total. It then draws a multiplier from the
 * weighted table for that range and bonus type, and scales every paying result that uses a Hi_Wild
 * substitution. Before each final board, the reel at _lockedReel is kept locked while free spins
 * remain, and the special reels, the lock and the flag are reset once free spins run out. The
 * chosen multiplier goes into the spin summary at end of spin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomWildMultiplierBigBonus : CustomMechanics
{
    public const string SPIN_TAG = "special-bigbonus";
    public const string WILD_MULT = "WILD_MULTIPLIER";

    /// <summary>
    /// Upper bounds tested in order against the unmultiplied total pay. The first bound above the
    /// pay selects the weight table.
    /// </summary>
    public float[] _winRanges;
    [TextAreaAttribute]
    public string[] _weightsPerWinRangeRaw; //Saved raw to be able to use the text area, parsed later in Init
    [TextAreaAttribute]
    public string _multiplierValuesRaw;

    public SlotMachineSpinResolverModel.NamedReelsType _namedReel;
    public int _lockedReel; //Needed for the locked wild reel from the paytable animation
    public int _freeSpinsAmount;

    /// <summary>
    /// Indexed by win range and then by bonus type. Each list draws an index into
    /// _multiplierValues.
    /// </summary>
    private List<WeightedItems<int>>[] _weightsPerWinRange;
    private int[] _multiplierValues;

    public bool _active { get; private set; }
    public int _currentMultiplier { get; private set; }
    /// <summary>
    /// Selects the column of the weight tables for draws, and StartBigBonus sets it.
    /// </summary>
    private int _bigBonusType;

    protected override void Init()
    {
        base.Init();
        ParseConfigs();
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
        _model.OnBeforeFinalBoardGeneration += OnBeforeFinalBoardGeneration;
        _model.OnEndOfSpin += OnEndOfSpin;
    }

    public override void Unload()
    {
        base.Unload();
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
        _model.OnBeforeFinalBoardGeneration -= OnBeforeFinalBoardGeneration;
        _model.OnEndOfSpin -= OnEndOfSpin;
    }

    private void ParseConfigs()
    {
        _weightsPerWinRange = new List<WeightedItems<int>>[_winRanges.Length];
        // Each raw entry is a table with rows split on newlines and columns on tabs. Column k
        // becomes the weights for bonus type k, and row j weights multiplier index j.
        // "10\t5\n20\t0" gives type 0 weights {0:10, 1:20} and type 1 weights {0:5, 1:0}.
        for (int i = 0, iend = _weightsPerWinRangeRaw.Length; i < iend; i++)
        {
            var weightedRanges = new List<WeightedItems<int>>();
            var rows = _weightsPerWinRangeRaw[i].Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
            for (int j = 0; j < rows.Length; j++)
            {
                var endsplit = rows[j].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
                for (int k = 0; k < endsplit.Length; k++)
                {
                    if (weightedRanges.Count < k + 1)
                    {
                        weightedRanges.Add(new WeightedItems<int>());
                    }
                    weightedRanges[k].Add(j, double.Parse(endsplit[k]));
                }
            }
            _weightsPerWinRange[i] = weightedRanges;
        }

        // Comma-separated integers, so "2,3,5" gives [2, 3, 5]. Weighted row j maps to entry j.
        var valuesraw = _multiplierValuesRaw.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);
        _multiplierValues = new int[valuesraw.Length];
        for (int i = 0, iend = _multiplierValues.Length; i < iend; i++)
        {
            _multiplierValues[i] = int.Parse(valuesraw[i]);
        }
    }

    //Overrides the multiplier in place
    private void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
        if (!_active)
        {
            return;
        }

        //Calculate the pay based on the pre result. Because the new multiplier value changes the result and the range doesn't match
        double preTotalPay = 0;
        for (int iWay = 0; iWay < rawSpinResults._paylines.Count; iWay++)
        {
            var wayResults = rawSpinResults._paylines[iWay];
            for (int iLine = 0; iLine < wayResults.Count; iLine++)
            {
                preTotalPay += wayResults[iLine]._payOut;
            }
        }

        // The loop picks the first range whose bound exceeds the pay; for example, with ranges {10,
        // 50, 100} and a pay of 5, the index is 0. Pays at or above every bound use the last
        // range.
        int winIndex = _winRanges.Length - 1;
        for (int iWinRange = 0; iWinRange < _winRanges.Length; iWinRange++)
        {
            if (preTotalPay < _winRanges[iWinRange])
            {
                winIndex = iWinRange;
                break;
            }
        }

        // For example, range 0, bonus type 1 and a drawn index of 2 give _multiplierValues[2].
        int multIndex = _weightsPerWinRange[winIndex][_bigBonusType].GetRandomItem();
        _currentMultiplier = _multiplierValues[multIndex];

        for (int iWay = 0; iWay < rawSpinResults._paylines.Count; iWay++)
        {
            var wayResults = rawSpinResults._paylines[iWay];
            for (int iLine = 0; iLine < wayResults.Count; iLine++)
            {
                var result = wayResults[iLine];
                // Only paying results with at least one active Hi_Wild substitution are changed. A
                // pay of 4 with multiplier 3 becomes 12, and the result records 3.
                if (result._payOut > 0 && result.NumActiveSubstitutions(SymbolValue.Hi_Wild) > 0)
                {
                    result._multiplier = _currentMultiplier;
                    result._payOutUnsafe *= _currentMultiplier;
                }
            }
        }
    }

    private void OnEndOfSpin()
    {
        if (_active)
        {
            // Recorded only while active, stored as a float.
            _model._currentSpinResultSummary.SetMechanicData(WILD_MULT, (float)_currentMultiplier);
        }
    }

    /// <summary>
    /// Activates the bonus. It stores the type that picks weight columns, switches to the
    /// _namedReel reels and sets _active, then reports a feature-win tracking event carrying the
    /// type.
    /// </summary>
    public void StartBigBonus(int bigBonusType)
    {
        _bigBonusType = bigBonusType;
        _model._symbolCollectionManagerModel.UseSpecialReels(true, _namedReel);
        _active = true;
        ZENLANIX.Debug.Log("CustomWildMultiplierBigBonus.OnEndOfStartBigBonusSpin: Start Big Bonus");
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.feature, TrackingEventType.feature_win) { sub3 = _bigBonusType.ToString(), refer = "MivoBexBigBonus" }, true);
    }

    /// <summary>
    /// Runs before every final board, but does nothing unless the bonus is active.
    /// </summary>
    private void OnBeforeFinalBoardGeneration()
    {
        if (_active)
        {
            // Ends the bonus once no free spins remain and none were won. It switches back from
            // the special reels and clears the flag.
            if (_model._numFreeSpins == 0 && !_model._isFreeSpinningOrWonFreeSpins)//free spin has ended, deactive multiplier
            {
                _model._symbolCollectionManagerModel.UseSpecialReels(false, SlotMachineSpinResolverModel.NamedReelsType.special_reel);
                _active = false;
                // Unlocks the reel only if it is locked, refreshing the reel view.
                if (_model._symbolCollectionManagerModel.IsReelLocked(_lockedReel))
                {
                    _model._symbolCollectionManagerModel._lockedReels[_lockedReel] = false;
                    ReelManagerView.instance.UpdateReelLocks();
                }
            }
            else
            {
                if (!_model._symbolCollectionManagerModel.IsReelLocked(_lockedReel)) //When we have free spins we should always lock this reel to replicate the locked wild reel
                {
                    _model._symbolCollectionManagerModel._lockedReels[_lockedReel] = true;
                    ReelManagerView.instance.UpdateReelLocks();
                    // When the lock is applied, the reel's current spinning position is copied
                    // into its last final-board position.
                    _model._symbolCollectionManagerModel._lastFinalBoardPositions[_lockedReel] = _model._symbolCollectionManagerModel.GetReelsConfig()._spinningPositions[_lockedReel];
                }
            }
        }
    }
}
