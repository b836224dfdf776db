/*
 * Picks at most one odds adjustment per paid spin and hands it to the symbol collection model
 * through ForceOdds. Candidates are tried in priority order: first the registered spin callbacks,
 * which can claim the spin; then the server DynamicTuning array; then a built-in early-game
 * forced-win tuning; and last payer protection, driven by the _pp number list. The server array is
 * static, so data set before construction is picked up by the constructor. Each DynamicTuning
 * entry carries a segment name, a trigger chance, a direction, a respin count and an optional bet
 * range.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Debug = FC.Debug;

[Serializable]
public class DynamicTuning
{
    public string _segmentName;
    public float _percentChanceToTrigger;
    public bool _positiveInfluence;
    public int _numRespins;
    public float _minBet;
    public float _maxBet;
    public DynamicTuning()
    {
    }

    /// <summary>
    /// Every check must pass: a positive respin count, a bet inside any bound set above zero, and
    /// then a random roll in thousandths no higher than _percentChanceToTrigger, which acts as a 0
    /// to 1 fraction. Because the roll happens on every call, two calls can give different answers.
    /// </summary>
    public bool IsValid(double betAmount)
    {
        if (_numRespins <= 0) return false;
        if (_minBet > 0 && betAmount < _minBet) return false;
        if (_maxBet > 0 && betAmount > _maxBet) return false;
        float randomPercent = Brain.instance._secureRnd.Range(1, 1000) / 1000f;
        if (randomPercent > _percentChanceToTrigger) return false;
        return true;
    }

    public void Activate()
    {
        SymbolCollectionManagerModel scmm = Brain.instance._slotMachineModel._symbolCollectionManagerModel;
        scmm.ForceOdds(_positiveInfluence, _numRespins, _segmentName);
    }
    public override string ToString()
    {
        return string.Format("Segment name: {0}, Percent chance: {1}, Positive? {2}, Num respins: {3}, Valid Bet Range: {4}-{5}", _segmentName, _percentChanceToTrigger, _positiveInfluence, _numRespins, _minBet, _maxBet);
    }
}

public class DynamicTuningManager
{
    public static DynamicTuning[] _tuning;

    /// <summary>
    /// Recomputed on every read as USD price times purchase count per SKU: two buys of a 4.99 SKU
    /// give 9.98. Returns 0 when no purchases are recorded.
    /// </summary>
    public float _usdSpentTotal {
        get {
            PersistedData pd = _brain._pd;
            if (pd.purchasedSkus != null && pd.purchasedSkus.Count > 0)
            {
                float sumUsd = 0;
                foreach (KeyValuePair<string, int> pair in pd.purchasedSkus)
                {
                    sumUsd += IapManager.instance.GetUsdPriceForSku(pair.Key) * pair.Value;
                }
                return sumUsd;
            }
            return 0;
        }
    }
    public float _usdSpentToday;

    public float _timeSinceSessionStart { get { return UnityEngine.Time.time; } }

    public int _spinsSincePurchase;

    /// <summary>
    /// Two callback slots are tried in index order on each paid spin, and the first one to return
    /// true ends that spin's handling.
    /// </summary>
    public System.Func<SlotMachineModel.SpinType, int, bool>[] _onSlotMachineSpin = new System.Func<SlotMachineModel.SpinType, int, bool>[2];

    Brain _brain;
    bool _firstSpin = true;
    /// <summary>
    /// Set only in GotTuningData, so eligibility is fixed when tuning data arrives rather than
    /// checked on each spin.
    /// </summary>
    bool _useHardcodedFtueForcedWins;
    bool _hardcodedFtueForcedWinsActive;

    DynamicTuning _hardcodedFtueForcedWinTuning;
    /// <summary>
    /// Non-null while payer protection is active, and kept from one spin to the next.
    /// </summary>
    DynamicTuning _payerProtectionDt;

    public static DynamicTuningManager instance;

    public DynamicTuningManager(Brain brain)
    {
        instance = this;
        _brain = brain;
        // Returned without IsValid, so its chance and bet range are never checked.
        _hardcodedFtueForcedWinTuning = new DynamicTuning() { _positiveInfluence = true, _segmentName = "hardcoded_ftue", _numRespins = 10 };
        _brain._slotMachineModel._onSlotMachineSpin += GotSpin;
        if (_tuning != null) GotTuningData(_tuning);
        else _tuning = new DynamicTuning[0];
        TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningDataCb);
    }

    private void GotTuningDataCb(TuningData data)
    {
        // An empty list becomes null, so every later _pp check treats it as payer protection off.
        if (data._pp != null && data._pp.Count == 0) data._pp = null;
    }

    public void GotTuningData(DynamicTuning[] dynamicTuning)
    {
        int cnt = dynamicTuning == null ? 0 : dynamicTuning.Length;
        if (cnt > 0)
            Debug.Log(String.Format("DynamicTuning: GotDynamicTuning! ({0})", cnt));
        _tuning = dynamicTuning;
        // Eligible only while the player has 100 spins or fewer and the FTUE_FWs flag is set.
        _useHardcodedFtueForcedWins = DataPersister.instance._data.numSpins <= 100 && TuningDataManager._data.HasFlag("FTUE_FWs");
    }

    /// <summary>
    /// For each value from the configured minimum up to, but not including, the maximum, this runs
    /// ForceOddsSim. It writes one tab-separated line per value (value, win percent, cache
    /// probability, run count) to a local text file. The totals accumulate across all values, while
    /// cache probability restarts for each value.
    /// </summary>
    private void RunDynamicTuningSimulation()
    {
        SymbolCollectionManagerModel scmm = Brain.instance._slotMachineModel._symbolCollectionManagerModel;
        StringBuilder sb = new StringBuilder();
        int runs = ReelSpinManager.instance._dynamicTuningManagerSimRuns;
        double totalSimulations = 0;
        double totalSimulationsInCache = 0;
        double percentWins = 0;
        double totalCacheProbability = 0;
        for (int i = ReelSpinManager.instance._dynamicTuningManagerSimMin; i < ReelSpinManager.instance._dynamicTuningManagerSimMax; i++)
        {
            totalCacheProbability = 0;
            percentWins = scmm.ForceOddsSim(i, runs, true, ref totalSimulations, ref totalSimulationsInCache, ref totalCacheProbability);
            sb.AppendLine(i + "\t" + percentWins.ToString("N2") + "\t" + totalCacheProbability.ToString("N2") + "\t" + runs);
        }
        Debug.LogError("Sims: " + totalSimulations + " Caches: " + totalSimulationsInCache + " Percent: " + (totalSimulationsInCache / totalSimulations * 100.0f).ToString("N4"));
        File.WriteAllText("C:/Melronor/ClassicSlots-assets/UnityProject/FairyTaleSlots/crap.txt", sb.ToString());
    }

    public static bool ShouldApplyDynamicTuning()
    {
        return !SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins && !SlotMachine.instance.IsSpecialSpinning() && !ServerSpinsManager.InFtueSpins;
    }

    private DynamicTuning GetNewDynamicTuning()
    {
        if (ShouldApplyDynamicTuning())
        {
            if (_tuning != null)
            {
                double betAmount = _brain._slotMachineModel.GetBetAmount(false);
                // loop tunings we have from server and try to evaluate if we should apply them on this spin
                for (int i = 0, cnt = _tuning.Length; i < cnt; i++)
                {
                    // The first entry that passes wins, so a later entry only gets its roll when
                    // every earlier one fails.
                    if (_tuning[i].IsValid(betAmount)) return _tuning[i];
                }
            }

            // see if we should apply hardcoded bank fullness based tuning
            if (_useHardcodedFtueForcedWins)
            {
                PersistedData data = DataPersister.instance._data;
                // Hysteresis: forced wins switch on below 200,000 coins at a level under 5 and
                // stay on until the bank passes 400,000. A bank of 300,000 keeps whatever state it
                // already had.
                if (data.numCoins < 200000 && data.xpLevel < 5) _hardcodedFtueForcedWinsActive = true;
                if (_hardcodedFtueForcedWinsActive && data.numCoins > 400000) _hardcodedFtueForcedWinsActive = false;
                if (_hardcodedFtueForcedWinsActive)
                {
                    Debug.Log("DynamicTuningManager.GetNewDynamicTuning: applying _hardcodedFtueForcedWinTuning. bank=" + data.numCoins.ToString("N0") + " spins=" + data.numSpins + " level=" + data.xpLevel);
                    return _hardcodedFtueForcedWinTuning;
                }
            }

            // see if we should apply payer protection on this spin
            TuningData td = TuningDataManager._data;
            // _pp is read by index: 0 is the spin window after a purchase, 1 the low-bank
            // fraction, 2 the trigger chance, 3 the respin count and 4 the high-bank fraction.
            // With lastPurchaseCoinAmt 1,000,000 and _pp[1] = 0.2, the low limit is 200,000. The
            // spin that enables protection returns it without an IsValid roll.
            if (td._pp != null && _payerProtectionDt == null)
            {
                PersistedData data = DataPersister.instance._data;
                int spinsSincePurchase = data.numSpins - data.lastPurchaseSpinCnt;
                if (data.lastPurchaseSpinCnt > 0 && spinsSincePurchase < (float)td._pp[0])
                {

                    // currently disabled payer protected spins
                    double lowBankLimit = data.lastPurchaseCoinAmt * (float)td._pp[1];

                    // if we have a low coin amount, and recently made a purchase, turn on payer protected spins
                    if (data.numCoins <= lowBankLimit)
                    {
                        Debug.Log("DynamicTuningManager.GetNewDynamicTuning: enabling _payerProtectionDt. bank=" + data.numCoins.ToString("N0") + " lowBankLimit=" + lowBankLimit.ToString("N0") + " spinsSincePurchase=" + spinsSincePurchase + " spinsLimit=" + td._pp[0].ToString("N0"));
                        _payerProtectionDt = new DynamicTuning() { _numRespins = (int)(float)td._pp[3], _percentChanceToTrigger = (float)td._pp[2], _positiveInfluence = true, _segmentName = "payer_protection" };
                        return _payerProtectionDt;
                    }
                }
            }

            // currently payer protected spins, see if it's time to disable
            if (td._pp == null) _payerProtectionDt = null;
            // Clearing the field above when _pp is null keeps the _pp[4] read from running without
            // data. Protection ends once the bank reaches lastPurchaseCoinAmt times _pp[4] or the
            // spin window has passed; until then, each spin must pass IsValid with chance _pp[2]
            // and no bet bounds.
            if (_payerProtectionDt != null)
            {
                PersistedData data = DataPersister.instance._data;
                double highBankLimit = data.lastPurchaseCoinAmt * (float)td._pp[4];
                int spinsSincePurchase = data.numSpins - data.lastPurchaseSpinCnt;
                if (data.numCoins >= highBankLimit || spinsSincePurchase >= (float)td._pp[0])
                {
                    // disable payer protected spins
                    Debug.Log("DynamicTuningManager.GetNewDynamicTuning: disabling _payerProtectionDt. bank=" + data.numCoins.ToString("N0") + " highBankLimit=" + highBankLimit.ToString("N0") + " spinsSincePurchase=" + spinsSincePurchase + " spinsLimit=" + td._pp[0].ToString("N0"));
                    _payerProtectionDt = null;
                }
                else
                {
                    double betAmount = _brain._slotMachineModel.GetBetAmount(false);
                    if (_payerProtectionDt.IsValid(betAmount))
                    {
                        Debug.Log("DynamicTuningManager.GetNewDynamicTuning: applying _payerProtectionDt. bank=" + data.numCoins.ToString("N0") + " highBankLimit=" + highBankLimit.ToString("N0") + " spinsSincePurchase=" + spinsSincePurchase + " spinsLimit=" + td._pp[0].ToString("N0"));
                        return _payerProtectionDt;
                    }
                    else
                        Debug.Log("DynamicTuningManager.GetNewDynamicTuning: enabled but failed random percent check _payerProtectionDt. bank=" + data.numCoins.ToString("N0") + " highBankLimit=" + highBankLimit.ToString("N0") + " spinsSincePurchase=" + spinsSincePurchase + " spinsLimit=" + td._pp[0].ToString("N0"));
                }
            }
        }
        return null;
    }

    void GotSpin(SlotMachineModel.SpinType spinType, int spins)
    {
        if (spinType != SlotMachineModel.SpinType.Paid) return;
        for (int i = 0, cnt = _onSlotMachineSpin.Length; i < cnt; i++)
        {
            System.Func<SlotMachineModel.SpinType, int, bool> cb = _onSlotMachineSpin[i];
            if (cb != null)
            {
                bool returnVal = cb(spinType, spins);
                // A claimed spin gets no DynamicTuning, so the feature schedules and these tunings
                // never both act on the same spin.
                if (returnVal) return;
            }
        }
        DynamicTuning newDt = GetNewDynamicTuning();
        if (newDt != null)
        {
            string logStr = "Dynamic Tuning: Applying tuning: " + newDt;
            if (!SlotMachine.instance._simulatorSkipLogs)
                Debug.Log(logStr);
            newDt.Activate();
        }

    }
}
