/*
 * Subscribes to the model's final board event and acts only during free spins or when free spins
 * were won. It then sets every reel whose symbol list contains _replaceValue to _newReelPosition
 * and regenerates that reel's final board symbols, so all such reels use the same position index.
 */
using System;

/// <summary>
/// During free spins, moves every reel that contains the given symbol to another reel position.
/// </summary>
public sealed class CustomReelReposition : CustomMechanics
{
    public SymbolValue _replaceValue;
    public int _newReelPosition;

    protected override void Init()
    {
        _model.OnAfterFinalBoardGeneration += OnAfterFinalBoardGeneration;
    }

    public override void Unload()
    {
        _model.OnAfterFinalBoardGeneration -= OnAfterFinalBoardGeneration;
    }

    private void OnAfterFinalBoardGeneration()
    {
        if (_model._isFreeSpinningOrWonFreeSpins)
        {
            for (int i = 0, numReels = _model._reelsConfig._NumReels; i < numReels; i++)
            {
                if (_model._symbolCollectionManagerModel._reelSymbols[i].Contains(_replaceValue))
                {
                    _model._symbolCollectionManagerModel.SetReelPositionAndGenerateFinalBoardSymbols(i, _newReelPosition);
                }
            }
        }
    }
}
