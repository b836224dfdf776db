/*
 * Drives a win streak that moves a current reel from _startReelId down toward _endReelId. Before
 * the board is generated, it turns special reel strips on whenever the current reel is below the
 * start id. After the results are calculated, it restores the earlier setting. In between it can
 * force the current reel to the wild stack position and reroll lower reels that also show it. A
 * qualifying spin gets one special spin; at end of spin this locks the current reel and either
 * uses the one-time freebie or steps down a reel. A spin without a special spin completes the
 * streak if it paid on the end reel, then always resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CustomWinStreak : CustomMechanics
{
    public bool _useSpecialReelStrips = true;
    public bool _useWildStacks = true;
    public int _startReelId = 4;
    public int _endReelId = 1;
    public int _wildStackReelPos;

    public bool _debugLogging;

    /// <summary>
    /// The special reel state saved before board generation, so OnBeforeSpinResultsCalculation can
    /// put it back.
    /// </summary>
    bool _wasSpecialReels;

    public event Action OnReset;
    public event Action OnMechanicComplete;

    public bool _forceWild { get; private set; }
    public int _currentReel { get; private set; }
    public bool _freebie { get; private set; }

    SymbolCollectionManagerModel _scmm { get { return _model._symbolCollectionManagerModel; } }

    protected override void Init()
    {
        base.Init();

        _model.OnBeforeFinalBoardGeneration += OnBeforeFinalBoardGeneration;
        _model.OnBeforeSpinResultsCalculation += OnBeforeSpinResultsCalculation;
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        _model.OnEndOfSpin += OnEndOfSpin;

        Reset();
    }

    public override void Unload()
    {
        base.Unload();

        _model.OnBeforeFinalBoardGeneration -= OnBeforeFinalBoardGeneration;
        _model.OnBeforeSpinResultsCalculation -= OnBeforeSpinResultsCalculation;
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        _model.OnEndOfSpin -= OnEndOfSpin;

        // Leaves special reels off when the mechanic is unloaded.
        _scmm.UseSpecialReels(false, SlotMachineSpinResolverModel.NamedReelsType.special_reel);

        Reset();
    }

    void OnBeforeFinalBoardGeneration()
    {
        if (_useSpecialReelStrips)
        {
            _wasSpecialReels = _scmm._useSpecialReels;

            // With the defaults 4 and 1, the starting reel 4 uses normal strips and reels 3 down
            // to 1 use special strips.
            if (_currentReel < _startReelId)
            {
                _scmm.UseSpecialReels(true, SlotMachineSpinResolverModel.NamedReelsType.special_reel);
            }
            else
            {
                _scmm.UseSpecialReels(false, SlotMachineSpinResolverModel.NamedReelsType.special_reel);
            }
        }
    }

    void OnBeforeSpinResultsCalculation()
    {
        if (_useWildStacks && _currentReel < _startReelId)
        {
            // The current reel is forced onto the wild stack position only after the streak has
            // stepped below its start reel.
            _scmm.SetReelPositionAndGenerateFinalBoardSymbols(_currentReel, _wildStackReelPos);

            if (_debugLogging)
            {
                Debug.LogError("CustomWinStreak: force wilds reel #" + _currentReel);
            }
        }

        // In case we don't generate a new symbols, we should check for non-currentreel wild stack reels and reroll them if they have a winning wild stack.
        if (_useWildStacks && _scmm._lastFinalBoardPositions[_currentReel] == _wildStackReelPos)
        {
            // Only reels to the left of the current one are checked. A wild stack there is
            // rerolled so just the current reel carries it.
            for (int i = 0; i < _currentReel; i++)
            {
                if (_scmm._lastFinalBoardPositions[i] == _wildStackReelPos)
                {
                    _scmm.RerollReel(i, true);

                    if (_debugLogging)
                    {
                        Debug.LogErrorFormat("CustomWinStreak: rerolling Wild Stack _currentReel: {3} on reel: {2} from pos: {0} to {1}",
                            _wildStackReelPos, _scmm._lastFinalBoardPositions[i], i, _currentReel);
                    }
                }
            }
        }

        // Puts back whatever was in use before OnBeforeFinalBoardGeneration changed it.
        if (_useSpecialReelStrips)
        {
            if (_wasSpecialReels)
            {
                _scmm.UseSpecialReels(true, SlotMachineSpinResolverModel.NamedReelsType.special_reel);
            }
            else
            {
                _scmm.UseSpecialReels(false, SlotMachineSpinResolverModel.NamedReelsType.special_reel);
            }
        }
    }

    void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        // With wild stacks on, no special spin is granted unless the current reel shows the wild
        // stack.
        if (_useWildStacks && _scmm._lastFinalBoardPositions[_currentReel] != _wildStackReelPos)
        {
            return;
        }

        // This reads as (payout and current reel past the end) or (wild stacks and freebie
        // unused). So the first wild stack hit qualifies even without a win.
        if (summary._totalPayout > 0 && _currentReel > _endReelId || _useWildStacks && !_freebie)
        {
            if (_useSpecialReelStrips && SlotMachine.instance._editReelMode)
            {
                // set wild reel now since presentation layer will check if using special reels
                _scmm.UseSpecialReels(true, SlotMachineSpinResolverModel.NamedReelsType.special_reel);
                _scmm.SetReelPos(_currentReel, _wildStackReelPos, true);
            }
            // OnEndOfSpin reads this count to decide whether to lock and advance.
            summary._specialSpins = 1;

            if (_debugLogging)
            {
                Debug.LogError("CustomWinStreak: special spins");
            }
        }
    }

    void OnEndOfSpin()
    {
        var summary = _model._currentSpinResultSummary;
        if (summary._specialSpins > 0)
        {
            if (_debugLogging)
            {
                Debug.LogError("CustomWinStreak: lock reel #" + _currentReel);
            }

            _scmm._lockedReels[_currentReel] = true;

            // With defaults, the first special spin locks reel 4 but keeps it current. A later
            // paying spin locks it again and moves to reel 3, and so on down to reel 1.
            if (_useWildStacks && !_freebie)
            {
                _freebie = true;
            }
            else
            {
                _currentReel--;
            }
        }
        else
        {
            // On reel 1 a paying spin no longer qualifies because 1 is not past 1, so it lands
            // here and fires completion.
            if (_currentReel == _endReelId && summary._totalPayout > 0)
            {
                if (OnMechanicComplete != null)
                {
                    OnMechanicComplete();
                }

                Debug.LogError("CustomWinStreak: complete");
            }

            Reset();
        }
    }

    void Reset()
    {
        if (_debugLogging)
        {
            Debug.LogError("CustomWinStreak: reset");
        }

        _currentReel = _startReelId;
        _forceWild = false;
        _freebie = false;

        // Reset runs from Init, so the symbol model or its lock array may not exist yet.
        if (_scmm != null && _scmm._lockedReels != null)
        {
            for (int i = 0, max = _scmm._lockedReels.Length; i < max; i++)
            {
                _scmm._lockedReels[i] = false;
            }
        }

        if (OnReset != null)
        {
            OnReset();
        }
    }
}
