/*
 * During free spins, this counts a chosen reward symbol on the board before paylines are
 * evaluated, records how many landed on each reel, and later adds a flat coin amount per symbol to
 * the spin's payout. The model calls OnBeforeDetermineBestResultOnPayline first, which sets
 * _symbolsThisSpin and the per-reel counts. OnPostProcessSpinResults then reads _symbolsThisSpin.
 * Outside free spins the count is set to zero, so no reward is added.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class CustomFreeSpinSymbolReward : CustomMechanics
{
    public SymbolValue _rewardSymbol;


    [HideInInspector]
    public double _coinRewardForSymbol;

    [HideInInspector]
    public int[] _rewardsSymbolCountPerReel;

    [HideInInspector]
    public int _symbolsThisSpin;

    public const string WHEEL_SPINS = "CFSSR_SPINS";

    private List<SymbolPosition> _rewardSymbolPositionsThisSpin;
    /// <summary>
    /// Raised only through InvokeBonusSpinsDone, which skips the call when nothing is subscribed.
    /// </summary>
    public event System.Action _onBonusSpinsDone;

    protected override void Init()
    {
        base.Init();

        // Sized once to the reel count; its indexes are the reel numbers taken from symbol
        // positions.
        _rewardsSymbolCountPerReel = new int[_model._reelsConfig._NumReels];

        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }

    public override void Unload()
    {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

    public void InvokeBonusSpinsDone()
    {
        if (_onBonusSpinsDone != null)
        {
            _onBonusSpinsDone();
        }
    }

    void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        if (_symbolsThisSpin > 0)
        {
            // Example: 3 symbols with a reward of 50 each add 150.
            double payout = (_symbolsThisSpin * _coinRewardForSymbol);

            summary._totalPayout += payout;
            // The same amount goes into _bigWinIgnoredPayout as well as _totalPayout.
            summary._bigWinIgnoredPayout += payout;
        }
    }

    public void OnBeforeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
        // Outside free spins only the total is zeroed; the per-reel counts keep their last values.
        if (!_model._isFreeSpinningOrWonFreeSpins)
        {
            _symbolsThisSpin = 0;
            return;
        }

        _rewardSymbolPositionsThisSpin = SlotMachineSpinResolverModel.GetSymbolPositions(_rewardSymbol, board);
        _symbolsThisSpin = _rewardSymbolPositionsThisSpin.Count;

        int spLen = _rewardsSymbolCountPerReel.Length;

        // Counts from the previous free spin are cleared before tallying, so they never add up
        // across spins.
        for (int s = 0; s < spLen; s++)
        {
            _rewardsSymbolCountPerReel[s] = 0;
        }

        for (int i = 0; i < _symbolsThisSpin; i++)
        {
            SymbolPosition pos = _rewardSymbolPositionsThisSpin[i];
            _rewardsSymbolCountPerReel[pos._reel]++;
        }
    }
}
