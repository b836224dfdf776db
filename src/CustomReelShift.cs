/*
 * After each board generation, may remove the first or last reel, slide the other reels over to
 * close the gap, and fill the freed edge reel with new symbols. With server spins, the server
 * supplies the removed reel and the new symbols, and they are applied directly. Otherwise a shift
 * is attempted when the pre-condition passes and a random roll succeeds, or when a debug button
 * forces it. The new reel is all wilds, random picks from _randomReelReplacementSymbols, or one
 * repeated symbol. The shifted board is kept only if the post-condition block accepts its payline
 * results.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Randomly replaces a whole reel on the board with something based on a percentage and constraints.
/// </summary>
public class CustomReelShift : CustomMechanics
{

    /// <summary>
    /// Condition block that must be true for this reel shift to even get attempted. This is placed before generated the new reel.
    /// </summary>
    public ReelSpinConditionBlock _preMechanicCheck;

    /// <summary>
    /// Condition block that must be true after the mechanic is triggered. This is placed after generated the new reel.
    /// </summary>
    public ReelSpinConditionBlock _postConditionBlock;

    /// <summary>
    /// Chance for the reel to get replaced.
    /// </summary>
    public float _percentChance;

    /// <summary>
    /// Weight of each reel to be the one that gets shifted out.
    /// </summary>
    public int[] _eachReelWeight;

    /// <summary>
    /// How to generate the new reel.
    /// </summary>
    public CustomReelShiftReplacementType _reelReplacementType;

    /// <summary>
    /// Symbols to be used to regenate a reel if the setting is set as random.
    /// </summary>
    public SymbolValue[] _randomReelReplacementSymbols;

    /// <summary>
    /// Picks which reel is removed; Init fills it with reel indices weighted by _eachReelWeight.
    /// </summary>
    private URandom.ShuffleBagCollection<int> _reelToShiftShuffleBag;
    private int _triggeredReel;
    private SymbolSpriteData[] _triggeredReplacementSymbols;
    /// <summary>
    /// Set by the debug button and cleared after a forced shift is applied. It skips the
    /// pre-condition, the chance roll and the post-condition. It also lets a shift run locally
    /// under server spins that carry no shift data.
    /// </summary>
    private bool _forceTrigger;
    protected override void Init()
    {
        base.Init();
        _model._symbolCollectionManagerModel.OnAfterBoardGeneration += OnAfterBoardGeneration;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
        var shuffleBagRng = _model._brain._rnd._rand;
        _reelToShiftShuffleBag = new URandom.ShuffleBagCollection<int>(shuffleBagRng);
        // Reels with zero or negative weight are never added, so they can never be chosen.
        for(int i = 0; i < _eachReelWeight.Length; ++i)
        {
            var weight = _eachReelWeight[i];
            if (weight > 0)
            {
                _reelToShiftShuffleBag.Add(i, weight);
            }
        }
    }

    public override void Unload()
    {
        _model._symbolCollectionManagerModel.OnAfterBoardGeneration -= OnAfterBoardGeneration;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
    }

    public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        buttons.Add(debug.AddButton("Reel Shift", () =>
        {
            _forceTrigger = true;
        }));
    }

    private void OnAfterBoardGeneration(SlotMachineModel.SpinType spinType, SymbolSpriteData[][] board, BoardGenerationPhase phase)
    {
        // Reset on every board generation so a shift from an earlier board doesn't carry over.
        _triggered = false;

        int shiftedReel = -1;

        if (ServerSpinsManager.UseServerSpins)
        {
            var spin = ServerSpinsManager.GetCurrentSpin();

            // A null or empty symbol list from the server means no shift data. Unless forced, the
            // method then returns with the board as generated; a forced trigger falls through to
            // the local shift.
            if (spin._reelShiftNewReelSymbols != null && spin._reelShiftNewReelSymbols.Length > 0) // don't have second method for differentiating from when server spins doesn't update with this new feature.
            {
                shiftedReel = spin._reelShiftRemovedReel;

                int newIndex = -1;
                SymbolSpriteData[][] newBoard = GetShiftedBoard(board, shiftedReel, out newIndex);
                if (newIndex == -1)
                {
                    return;
                }

                // Copies the shifted reels back into the caller's board array in place,
                // substituting the server's symbols at the freed index. This lets the caller see
                // the change without a return value. An unsupported removed index has already
                // returned above.
                for (int j = 0, length2 = board.Length; j < length2; j++)
                {
                    if (j == newIndex)
                    {
                        newBoard[j] = new SymbolSpriteData[spin._reelShiftNewReelSymbols.Length];
                        for (int x = 0; x < newBoard[j].Length; ++x)
                        {
                            newBoard[j][x] = new SymbolSpriteData(_model._symbolCollectionManagerModel.GetSymbol(spin._reelShiftNewReelSymbols[x]));
                        }
                    }
                    board[j] = newBoard[j];
                }

                _triggered = true;
                return;
            }
            else if(!_forceTrigger)
            {
                return;
            }
        }

        // Payline results for the unchanged board feed the pre-condition block.
        List<PaylineResult> spinResultsOld = _model.GetSpinResults(board);
        SpinResultSummary summaryOld = _model.GenerateSpinResultsSummary(spinType, spinResultsOld, board);
        FullSpinData spinDataOld = new FullSpinData(summaryOld, spinResultsOld, board);
        // Operator precedence makes this (pre-condition and roll) or forced, so a forced trigger
        // skips both. The roll compares a value from 0 to 1, so a _percentChance of 0.25 gives
        // about a one-in-four chance.
        if (ReelSpinManager.instance.CheckSingleConditionBlock(_preMechanicCheck, spinDataOld) && UnityEngine.Random.value < _percentChance || _forceTrigger)
        {
            shiftedReel = _reelToShiftShuffleBag.Next();
            int newIndex = -1;
            SymbolSpriteData[][] newBoard = GetShiftedBoard(board, shiftedReel, out newIndex);
            if(newIndex != -1)
            {
                // The new reel's length comes from the visible symbol count configured for the
                // freed reel index, not from the removed reel.
                SymbolSpriteData[] newReel = new SymbolSpriteData[_model._reelsConfig._Reels[newIndex]._NumSymbolsVisible];
                List<SymbolValue> attemptedNewRandomSymbols = new List<SymbolValue>(); // only used for single symbol setting
                SymbolValue randomSym;
                switch (_reelReplacementType)
                {
                    case CustomReelShiftReplacementType.Wilds:
                        for(int i = 0; i < newReel.Length; ++i)
                        {
                            newReel[i] = new SymbolSpriteData(_model._symbolCollectionManagerModel.GetSymbol(SymbolValue.Hi_Wild));
                        }
                        break;

                    case CustomReelShiftReplacementType.Random:
                        for (int i = 0; i < newReel.Length; ++i)
                        {
                            SymbolValue r = _randomReelReplacementSymbols[UnityEngine.Random.Range(0, _randomReelReplacementSymbols.Length)];
                            newReel[i] = new SymbolSpriteData(_model._symbolCollectionManagerModel.GetSymbol(r));
                        }
                        break;

                    case CustomReelShiftReplacementType.SingleSymbol:
                        randomSym = GetNewRandomSymbol(attemptedNewRandomSymbols);
                        if (randomSym != SymbolValue.END_ENUM)
                        {
                            for (int i = 0; i < newReel.Length; ++i)
                            {
                                newReel[i] = new SymbolSpriteData(_model._symbolCollectionManagerModel.GetSymbol(randomSym));
                            }
                            // Records the first symbol so the retry loop below draws only from
                            // symbols not yet tried.
                            attemptedNewRandomSymbols.Add(randomSym);
                        }
                        else
                        {
                            ZENLANIX.Debug.LogError("CustomReelShift.OnAfterBoardGeneration: Ran out of random symbols immediately! Something is wrong!");
                            return;
                        }
                        break;

                    default:
                        ZENLANIX.Debug.LogError("CustomReelShift.OnAfterBoardGeneration: You shouldn't be here! Something is fucked up with _reelReplacementType!");
                        return;
                }

                // Slots the generated reel into the null gap left by GetShiftedBoard before
                // payline results are computed.
                newBoard[newIndex] = newReel;
                List<PaylineResult> spinResults = _model.GetSpinResults(newBoard);
                SpinResultSummary summary = _model.GenerateSpinResultsSummary(spinType, spinResults, newBoard);
                FullSpinData spinData = new FullSpinData(summary, spinResults, newBoard);
                // The candidate board is copied into board only when the post-condition passes.
                // Otherwise board stays as generated, except for the single symbol retries below.
                if (ReelSpinManager.instance.CheckSingleConditionBlock(_postConditionBlock, spinData) || _forceTrigger)
                {
                    for (int j = 0, length2 = board.Length; j < length2; j++)
                    {
                        board[j] = newBoard[j];
                    }

                    _triggered = true;
                    _triggeredReel = shiftedReel;
                    _triggeredReplacementSymbols = newReel;
                    _forceTrigger = false;
                }
                else if(_reelReplacementType == CustomReelShiftReplacementType.SingleSymbol)
                {
                    // Tries each remaining replacement symbol in random order until one passes the
                    // post-condition. If the list runs out first, the board is left unchanged.
                    while((randomSym = GetNewRandomSymbol(attemptedNewRandomSymbols)) != SymbolValue.END_ENUM)
                    {
                        for (int i = 0; i < newReel.Length; ++i)
                        {
                            newReel[i] = new SymbolSpriteData(_model._symbolCollectionManagerModel.GetSymbol(randomSym));
                        }

                        newBoard[newIndex] = newReel;

                        spinResults = _model.GetSpinResults(newBoard);
                        summary = _model.GenerateSpinResultsSummary(spinType, spinResults, newBoard);
                        spinData = new FullSpinData(summary, spinResults, newBoard);
                        if (ReelSpinManager.instance.CheckSingleConditionBlock(_postConditionBlock, spinData))
                        {
                            for (int j = 0, length2 = board.Length; j < length2; j++)
                            {
                                board[j] = newBoard[j];
                            }

                            _triggered = true;

                            break;
                        }

                        attemptedNewRandomSymbols.Add(randomSym);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns a random symbol from _randomReelReplacementSymbols that is not in usedSymbols, or
    /// END_ENUM when none remain. List.Remove drops one occurrence per used entry, so with options
    /// [A, A, B] and used [A] the choice is between A and B.
    /// </summary>
    private SymbolValue GetNewRandomSymbol(List<SymbolValue> usedSymbols)
    {
        List<SymbolValue> avaliableRandomSymbols = new List<SymbolValue>(_randomReelReplacementSymbols);
        for(int i = 0, length = usedSymbols.Count; i < length; ++i)
        {
            avaliableRandomSymbols.Remove(usedSymbols[i]);
        }
        
        if (avaliableRandomSymbols.Count > 0)
        {
            return avaliableRandomSymbols[UnityEngine.Random.Range(0, avaliableRandomSymbols.Count)];
        }

        return SymbolValue.END_ENUM;
    }

    /// <summary>
    /// Handles only removed index 0 or 4 and leaves the freed slot null for the caller to fill.
    /// Removing 0 fills each slot from the reel to its right and reports index 4. Removing 4 fills
    /// each slot from the reel to its left and reports index 0. Any other index logs an error and
    /// reports -1. For five reels, removing reel 0 gives [1, 2, 3, 4, empty].
    /// </summary>
    private SymbolSpriteData[][] GetShiftedBoard(SymbolSpriteData[][] oldBoard, int removedReelIndex, out int newReelIndex)
    {
        SymbolSpriteData[][] shiftedBoard = new SymbolSpriteData[oldBoard.Length][];
        
        switch(removedReelIndex)
        {
            case 0:
                for(int i = 0; i < oldBoard.Length - 1; i++)
                {
                    shiftedBoard[i] = oldBoard[i + 1];
                }
                newReelIndex = 4;
                break;

            case 4:
                for (int i = oldBoard.Length - 1; i > 0; i--)
                {
                    shiftedBoard[i] = oldBoard[i - 1];
                }
                newReelIndex = 0;
                break;

            default:
                ZENLANIX.Debug.LogError("CustomReelShift.OnAfterBoardGeneration Replacing reel " + removedReelIndex + " is currently not supported!");
                newReelIndex = -1;
                break;
        }

        return shiftedBoard;
    }
}
