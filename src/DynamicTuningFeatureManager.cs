/*
 * Parses the feature-tuning text into DynamicTuningFeature schedules. It starts eligible schedules
 * at session start or after a purchase and saves active ones in the persisted dtfs dictionary
 * under their type name. On each paid spin it counts every active schedule down and raises the
 * forced-feature flag when one reaches zero; scatter wins and bonus games advance schedules to
 * their next range. Its spin handler sits in slot 0 of DynamicTuningManager's callbacks, so
 * DynamicTuningManager.instance must exist before this constructor runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Debug = FC.Debug;

public class DynamicTuningFeatureManager
{
    public List<DynamicTuningFeature> _tuning;
    public Brain _brain;

    public static DynamicTuningFeatureManager instance;

    public DynamicTuningFeatureManager(Brain brain)
    {
        instance = this;
        _brain = brain;
        // Replaces whatever handler is already in slot 0 rather than adding to it.
        DynamicTuningManager.instance._onSlotMachineSpin[0] = GotSpin;
        _brain._slotMachineModel._onSlotMachineWinScatter += GotFeature;
        _brain._slotMachineModel._onBonusGamePlayed += GotFeature;
        TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningDataCb);
    }

    private void GotTuningDataCb(TuningData data)
    {
        if (data._dtf.IsEmpty()) return;
        _tuning = new List<DynamicTuningFeature>();
        int counter = -1;
        // A line such as "Churn03: 2, 7, 500000, 10-20, 30-40" gives the type name, _day1, _day2,
        // the coin cap and then the spin ranges. Groups 6 and 7 keep every repetition as captures,
        // here 10,30 and 20,40.
        foreach (Match match in Regex.Matches(data._dtf, @"(.+?): (\d+)\s*,\s*(\d+)\s*,\s*(\d+)(\s*,\s*(\d+)\s*-\s*(\d+))+"))
        {
            counter++;
            if (match.Groups.Count <= 6)
            {
                Debug.LogWarning("DynamicTuningFeatureManager: error parsing tuning data.");
                continue;
            }
            string name = match.Groups[1].Value;
            string day1 = match.Groups[2].Value;
            string day2 = match.Groups[3].Value;
            string coinBankMax = match.Groups[4].Value;
            int spinGroupsCnt = match.Groups[6].Captures.Count;
            CaptureCollection startSpins = match.Groups[6].Captures;
            CaptureCollection endSpins = match.Groups[7].Captures;
            try
            {
                DynamicTuningFeature dt = new DynamicTuningFeature(name, day1, day2, coinBankMax, spinGroupsCnt, startSpins, endSpins);
                _tuning.Add(dt);
            }
            catch (Exception e)
            {
                // A bad line is logged with its zero-based match index and skipped, while the
                // remaining lines still load.
                Debug.LogError("DynamicTuningFeatureManager: failed parsing tuning data, line=" + counter + ": " + e.ToString());
            }
        }
        int cnt = _tuning.Count;
        Debug.Log("DynamicTuningFeatureManager.ParsedTuning: got " + cnt + " tunings.");
        // A null list makes the spin, purchase and feature handlers return early.
        if (cnt == 0) _tuning = null;
        data._dtf = null;
        OnSessionStart();
    }

    /// <summary>
    /// Schedules that start now are saved, replacing any stored entry of the same type, and they
    /// stamp dtfLtb. For a type that did not start, an active stored entry passes its range index
    /// and countdown to the fresh instance, which then replaces the stored one. The final pass
    /// drops every stored entry that is off.
    /// </summary>
    private void OnSessionStart()
    {
        if (_tuning == null) return;
        PersistedData pd = DataPersister.instance._data;
        if (pd.dtfs == null) pd.dtfs = new Dictionary<string, DynamicTuningFeature>();

        Dictionary<DynamicTuningFeature.UserType, DynamicTuningFeature> newUserTypesDict =
            new Dictionary<DynamicTuningFeature.UserType, DynamicTuningFeature>(_tuning.Count);

        bool someTurnedOn = false;
        for (int i = 0, cnt = _tuning.Count; i < cnt; i++)
        {
            DynamicTuningFeature dt = _tuning[i];
            if (dt.TryTurnOn())
            {
                Debug.Log("DynamicTuningFeatureManager.OnSessionStart: enabled tuning. " + dt);
                pd.dtfs[dt._userType.ToString()] = dt;
                someTurnedOn = true;
            }
            else
            {
                // If two lines share a type, the later one wins here.
                newUserTypesDict[dt._userType] = dt;
            }
        }
        if (someTurnedOn) pd.dtfLtb = pd.lpd;

        foreach (KeyValuePair<string, DynamicTuningFeature> pair in pd.dtfs)
        {
            DynamicTuningFeature curDt = pair.Value;
            DynamicTuningFeature runtimeDt;
            if (curDt._on)
            {
                if (newUserTypesDict.TryGetValue(curDt._userType, out runtimeDt))
                {
                    runtimeDt._on = true;
                    runtimeDt._nextSpinRangeIdx = curDt._nextSpinRangeIdx;
                    runtimeDt._spinsUntilFeature = curDt._spinsUntilFeature;
                }
            }
        }

        foreach (KeyValuePair<DynamicTuningFeature.UserType, DynamicTuningFeature> pair in newUserTypesDict)
        {
            DynamicTuningFeature.UserType key = pair.Key;
            DynamicTuningFeature dt = pair.Value;
            if (dt._on)
            {
                pd.dtfs[key.ToString()] = dt;
                Debug.Log("DynamicTuningFeatureManager.OnSessionStart: restored tuning. " + dt);
            }
        }

        // ToList takes a snapshot of the keys so that removing entries does not break the
        // enumeration.
        foreach (string key in pd.dtfs.Keys.ToList())
        {
            if (!pd.dtfs[key]._on) pd.dtfs.Remove(key);
        }
    }

    /// <summary>
    /// Each purchase restarts every AfterPurchase schedule from range 0, subject to its coin cap.
    /// </summary>
    public void GotPurchase()
    {
        if (_tuning == null) return;
        PersistedData pd = DataPersister.instance._data;
        if (pd.dtfs == null) pd.dtfs = new Dictionary<string, DynamicTuningFeature>();

        for (int i = 0, cnt = _tuning.Count; i < cnt; i++)
        {
            DynamicTuningFeature dt = _tuning[i];
            if (dt.TryTurnOnPurchaseTuning())
            {
                Debug.Log("DynamicTuningFeatureManager.GotPurchase: enabled tuning. " + dt);
                pd.dtfs[dt._userType.ToString()] = dt;
            }
        }
    }

    public static bool ShouldApplyDynamicTuning()
    {
        return !SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins && !SlotMachine.instance.IsSpecialSpinning() && !ServerSpinsManager.InFtueSpins;
    }

    /// <summary>
    /// Every active schedule is counted down, even after one has fired. If several reach zero on
    /// the same spin, the last one in list order is returned.
    /// </summary>
    private DynamicTuningFeature GetNewDynamicTuning()
    {
        DynamicTuningFeature newTuning = null;

        if (_tuning != null && ShouldApplyDynamicTuning())
        {
            for (int i = 0, cnt = _tuning.Count; i < cnt; i++)
            {
                DynamicTuningFeature dt = _tuning[i];
                if (dt.GotSpin()) newTuning = dt;
            }
        }
        return newTuning;
    }

    /// <summary>
    /// Returning true makes DynamicTuningManager.GotSpin stop before it applies its own tuning on
    /// this spin.
    /// </summary>
    bool GotSpin(SlotMachineModel.SpinType spinType, int spins)
    {
        if (spinType != SlotMachineModel.SpinType.Paid) return false;

        DynamicTuningFeature newDt = GetNewDynamicTuning();
        if (newDt != null)
        {
            string logStr = "DynamicTuningFeature: Triggering! " + newDt;
            if (!SlotMachine.instance._simulatorSkipLogs)
                Debug.Log(logStr);
            newDt.Activate();
        }
        return newDt != null;

    }

    /// <summary>
    /// A schedule whose ranges are used up turns off and is removed from the persisted dictionary.
    /// </summary>
    void GotFeature(int cnt)
    {
        if (_tuning == null) return;
        PersistedData pd = DataPersister.instance._data;
        if (pd.dtfs == null) pd.dtfs = new Dictionary<string, DynamicTuningFeature>();

        Debug.Log("DynamicTuningFeature.GotFeature");
        for (int i = 0, cnt2 = _tuning.Count; i < cnt2; i++)
        {
            DynamicTuningFeature dt = _tuning[i];
            if (dt != null && !dt.GotFeature() && pd.dtfs.ContainsKey(dt._userType.ToString()))
                pd.dtfs.Remove(dt._userType.ToString());
        }
    }

    /// <summary>
    /// Pushing the index past every range makes GotFeature turn each schedule off.
    /// </summary>
    public void ConsumeAllTriggers()
    {
        foreach (DynamicTuningFeature dt in _tuning)
        {
            dt._nextSpinRangeIdx = int.MaxValue;
            dt.GotFeature();
        }
    }

    /// <summary>
    /// Moves the last played date back numDays and sets dtfLtb to the new value, so the next
    /// days-since-start count reads zero.
    /// </summary>
    public void AdvanceLastPlayedDate(int numDays)
    {
        DataPersister.instance._data.lpd = DataPersister.instance._data.lpd.AddDays(-1 * numDays);
        DataPersister.instance._data.dtfLtb = DataPersister.instance._data.lpd;
    }

    /// <summary>
    /// An active schedule then fires on the next qualifying paid spin; inactive ones are unaffected
    /// because GotSpin ignores them.
    /// </summary>
    public void SetImmediateTrigger()
    {
        foreach (DynamicTuningFeature dt in _tuning)
        {
            dt._spinsUntilFeature = 1;
        }
    }
}
