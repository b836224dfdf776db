/*
 * Tracks the piggy bank coin total in persisted data, adding a percentage of each bet. The
 * percentage comes from tiered caps in the current level info. Bets made before that info arrives
 * are buffered and replayed by GotTuningData. A purchase resets the total and clears the info
 * until new data comes. CalculateCoinValue prices the bank total in US dollars from the coin store
 * promo's packages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// PiggyBankModel reads these fields: s builds the purchase SKU, v scales VIP points, b is a floor
/// for the bank total, c selects VIP-amount pricing, and r holds the bet-percent tiers.
/// </summary>
public class PiggyBankInfo
{
    public string s;
    public int v;
    public double b;
    public bool o;
    public bool c;
    public float m;
    public bool p;
    public List<CapBetPercentPair> r;
}

/// <summary>
/// One tier: c is the cap the total must stay under, and bP is the bet fraction added while below
/// it.
/// </summary>
public class CapBetPercentPair
{
    public double c;
    public float bP;
}

public class PiggyBankModel
{
    private const string SKU_PREFIX = "bank";

    public static PiggyBankInfo _currentLevelInfo;

    private PersistedData _pd;

    private float _currentBetPercent;
    private int _currentCapLevel;
    private double _nextLevelCap;
    private bool _needsTuningData = true;
    private List<double> _missedBets;
    
    public PiggyBankModel()
    {
        DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
        TuningDataManager.instance.AddOnGotTuningDataCallback(OnTuningDataLoaded);
        _missedBets = new List<double>();

        // The static level info may already exist, and if so it is applied right away.
        if (_needsTuningData && _currentLevelInfo != null)
            GotTuningData(_currentLevelInfo);
    }

    public double PiggyBankCoinTotal
    {
        get { return _pd.piggyBankTotal; }
    }

    public string CurrentPurchaseSku
    {
        get
        {
            // Outside that branch the SKU is built from the dollar string, so "4.99" gives
            // "bank4_99".
            if (GameSettings.instance._isDorbetorOrCymerio)
                return IapManager.instance.GetSkuForPrice("coin", float.Parse(_currentLevelInfo.s, System.Globalization.CultureInfo.InvariantCulture));
            else
                return SKU_PREFIX + _currentLevelInfo.s.Replace(".", "_");
        }
    }
    
    public string CurrentDollarValue
    {
        get { return _currentLevelInfo.s; }
    }
    
    public float CurrentVipPointsForPurchase
    {
        get { return _currentLevelInfo.v * Brain.instance._vipManagerModel.GetCurrentVipPointMultiplier(); }
    }

    public bool UseOocLogic
    {
        get { return _currentLevelInfo.o; }
    }
    
    public bool UseOOCLogicForPayers
    {
        get { return _currentLevelInfo.p; }
    }
    
    public float CurrentOocMultiplier
    {
        get { return _currentLevelInfo.m; }
    }
    
    public bool IsPiggyBankDataReady
    {
        get
        {
            return _currentLevelInfo != null &&
                   TuningDataManager.instance != null &&
                   TuningDataManager.instance._tuningDataDownloaded;
        }
    }

    private void OnDataLoaded(PersistedData pd)
    {
        _pd = pd;
        _needsTuningData = true;
        _currentLevelInfo = null;
    }

    void OnTuningDataLoaded(TuningData data)
    {
        if (data != null && data._piggyBankSkus != null)
        {
            for (int i = 0; i < data._piggyBankSkus.Count; i++)
            {
                if (!data._piggyBankSkus[i].Contains(string.Empty))
                {
                    data._piggyBankSkus[i] = string.Empty + data._piggyBankSkus[i];
                }
            }
        }
    }
    
    public void PiggyBankPurchased()
    {
        // After a purchase the total is zeroed and new level info is needed before bets count
        // again.
        _pd.piggyBankBreaks++;
        _pd.piggyBankTotal = 0;
        _needsTuningData = true;
        _currentLevelInfo = null;
    }

    public void GotTuningData(PiggyBankInfo info)
    {
        _currentLevelInfo = info;
        // The total is raised to the level's floor before the tier is chosen, and missed bets are
        // then replayed at the new rate.
        if (_pd.piggyBankTotal < _currentLevelInfo.b)
            _pd.piggyBankTotal = (ObscuredDouble) _currentLevelInfo.b;
        CalculateBetPercent();
        _needsTuningData = false;

        if (_missedBets != null && _missedBets.Count > 0)
        {
            for (int i = 0, len = _missedBets.Count; i < len; i++)
            {
                GivePiggyBankCoinsForBet(_missedBets[i]);
            }
            _missedBets.Clear();
        }
        
        if (PiggyBankWindow.instance != null)
            PiggyBankWindow.instance.SetUpUi();
    }

    public bool ShouldGetTuningData()
    {
        return _needsTuningData;
    }

    public void GivePiggyBankCoinsForBet(double betAmount)
    {
        // Bets arriving before tuning data are stored and replayed later by GotTuningData.
        if (_needsTuningData)
        {
            _missedBets.Add(betAmount);
            return;
        }
        
        // A bet of 200 at a 0.1 rate adds 20. The tier is recomputed only after the total passes
        // the current cap and is not already on the last tier.
        _pd.piggyBankTotal += (ObscuredDouble) (betAmount * _currentBetPercent);
        if (_pd.piggyBankTotal > _nextLevelCap && _currentCapLevel != _currentLevelInfo.r.Count - 1)
        {
            CalculateBetPercent();
        }
    }

    void CalculateBetPercent()
    {
        // The first tier whose cap exceeds the total wins: with tiers (1000, 0.1) and (5000,
        // 0.05), a total of 1200 picks tier 1 at 5% with cap 5000.
        for (int i = 0, len = _currentLevelInfo.r.Count; i < len; i++)
        {
            if (_currentLevelInfo.r[i].c > _pd.piggyBankTotal)
            {
                _currentCapLevel = i;
                _currentBetPercent = _currentLevelInfo.r[i].bP;
                _nextLevelCap = _currentLevelInfo.r[i].c;
                return;
            }
        }
        
        // our pig is fulfilled! Give rest of coins for max value
        _currentCapLevel = _currentLevelInfo.r.Count - 1;
        _currentBetPercent = _currentLevelInfo.r[_currentLevelInfo.r.Count - 1].bP;
        _nextLevelCap = _currentLevelInfo.r[_currentLevelInfo.r.Count - 1].c;
    }

    public int CalculateCoinValue()
    {
        var prices = new List<IapPackageData>();
        var promo = PromoManager.GetCoinStorePromo();
        if (promo == null)
        {
            if (SlotMachine.instance == null || !SlotMachine.instance._gameplaySimulator)
            {
                ZENLANIX.Debug.Log("PiggyBankModel.CalculateCoinValue : No promo data yet, returning value as 0");
            }

            // Without promo data the value is 0.
            return 0;
        }
        // Packages are sorted by base credit, largest first, so the last entry is the smallest
        // package.
        prices = promo._comboInfo.Select(ci => ci.GetIAPPackageData()).OrderByDescending(p => p.baseCreditAmount).ToList();

        double usdPerCoin;

        var checkValue = prices[prices.Count - 1];

        if (_currentLevelInfo.c)
        {
            var vip = Brain.instance._vipManagerModel;
            var usdForValueChecked = IapManager.instance.GetUsdPriceForSku(checkValue.sku);
            var vipValueChecked = checkValue.FinalCoinAmount();
            
            var valueCheckedIndex = prices.Count - 1;
            // user has more coins than our minimum, we check the upper prices.
            if (vipValueChecked < _pd.piggyBankTotal)
            {
                for (int i = 0, len = prices.Count; i < len; i++)
                {
                    var vipValue = prices[i].FinalCoinAmount();
                    if (vipValue <= _pd.piggyBankTotal)
                    {
                        usdForValueChecked = IapManager.instance.GetUsdPriceForSku(prices[i].sku);
                        vipValueChecked = vipValue;
                        valueCheckedIndex = i;
                        break;
                    }
                }
            }
            
            // Below the smallest package, or when the reference costs the same as the largest
            // package, the reference's price per coin is applied. With 10000 coins at $10 as the
            // largest package, a total of 20000 gives $20.
            if (vipValueChecked > _pd.piggyBankTotal || usdForValueChecked == IapManager.instance.GetUsdPriceForSku(prices[0].sku))
            {
                // this is lower than our lowest price tier, just give cost divided by lowest item
                usdPerCoin = usdForValueChecked / vipValueChecked;
            }
            else
            {
                // we're now in a weird section, do the math here
                var minVal = prices[valueCheckedIndex - 1].FinalCoinAmount();
                // Interpolates between the reference and the next larger package: 2000 coins at $2
                // and 10000 at $10 with a total of 6000 give a multiplier of 0.5 and floor(0.5 × 8
                // + 2) = 6.
                var delta = (minVal - vipValueChecked);
                var ourValueMultiplier = ((double) _pd.piggyBankTotal - vipValueChecked) / delta;
                var usdDelta = IapManager.instance.GetUsdPriceForSku(prices[valueCheckedIndex - 1].sku) - usdForValueChecked;

                return Mathf.FloorToInt((float) (ourValueMultiplier * usdDelta + usdForValueChecked));
            }
        }
        else
        {
            // we use the not vip coin amount here!
            usdPerCoin = IapManager.instance.GetUsdPriceForSku(checkValue.sku) / checkValue.baseCreditAmount;
        }

        // The dollar value is floored to an int, so totals worth less than one dollar return 0.
        return Mathf.FloorToInt((float) (usdPerCoin * _pd.piggyBankTotal));
    }
}
