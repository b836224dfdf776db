using System.Collections.Generic;

//custom module for:
// - having a separate set of reels spinning in some places, like having a dot matrix display in the middle of the reels
public sealed class CustomSpinningReels : CustomMechanics
{
    public SlotMachineSpinResolverModel.NamedReelsType _spinningReels;

    private SymbolCollectionManagerModel _scmm;

    protected override void Init()
    {
        _scmm = _model._symbolCollectionManagerModel;

        var reels = ReelSpinManager.instance;
        foreach (var controller in reels._reels)
        {
            controller._onCycleSymbol += OnCycleSymbol;
        }
    }

    public override void Unload()
    {
        var reels = ReelSpinManager.instance;
        foreach (var controller in reels._reels)
        {
            controller._onCycleSymbol -= OnCycleSymbol;
        }
    }
    private void OnCycleSymbol(int reelId, ReelSymbol sym, SymbolSpriteData sd)
    {
        bool isLateReel = true;
        OrderedReels reels = _scmm.GetReelsConfig();
        List<ReelSpinInfo> spinInfo = ReelSpinManager.instance._reelSpinInfos[reelId];
        if (reelId == 0 && spinInfo.Count > 0)
        {
            FC.Debug.LogErrorFormat("{0} {1} {2} {3} {4}", reels._spinningPositions[reelId], _scmm._lastFinalBoardPositions[reelId],
                spinInfo[0]._reelPos, spinInfo[0]._elapsedTime, spinInfo[0]._totalTime);
        }

        // Within about four symbols' time of the stop, the cell is left to the normal result feed;
        // at 20 symbols per second that is 0.2 s.
        if (spinInfo.Count > 0 && spinInfo[0]._started && (spinInfo[0]._totalTime - spinInfo[0]._elapsedTime) < ((1f / spinInfo[0]._symbolsPerSecond) * 4f))
        {
            isLateReel = false;
        }
        //update reels after last symbol for smoother transition between both reels instead of skipping receiving that symbol (black sym)
        if (isLateReel)
        {
            //advance to next symbol in virtual reel
            OrderedReels spinningReels = _scmm.GetNamedReels(_spinningReels);
            // Steps the named virtual reel, so each cycled cell shows the following symbol of that
            // strip.
            OrderedReels.SymbolData nextSymbol = spinningReels.Advance(reelId, _model, false);
            int nextSymbolVal = nextSymbol._value;

            SymbolSpriteData spriteData = _scmm.GetSpriteIdForSymbolId(nextSymbolVal);

            if (spriteData != null)
            {
                spriteData.SetTallSymbolData(nextSymbol);
                spriteData.SetStripPosition(nextSymbol._reelStripPosition);
            }
            else
            {
                FC.Debug.LogError("Something bad for " + nextSymbolVal);
            }

            //set symbol data
            sym.ClearData();
            sym.SetSpriteData(spriteData);
        }
    }
}
