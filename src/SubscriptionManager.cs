/*
 * Tracks the player's subscription SKUs and turns them into VIP-level checks, daily coin rewards
 * and monthly VIP-point rewards. Init registers GotTuningData. GotTuningData stores the subscribed
 * SKUs in _subs, reports each one to IapManager, defers SetupVipData and queues any rewards that
 * are due. GotPromoData fills _subData with combo info keyed by SKU and rebuilds the VIP mapping.
 * Collecting a reward writes a per-SKU timestamp into the persisted date store, and TryShowRewards
 * reads that store to decide what is due.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class SubscriptionManager
{
    /// <summary>
    /// SKUs from tuning data; null until GotTuningData runs, which is why the reward methods check
    /// it first.
    /// </summary>
    private static string[] _subs;

    public static bool _isSetup { get; private set; }

    public static void Init()
    {
        TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
    }

    public static void GotTuningData(TuningData tuningData)
    {
        // A missing list becomes an empty array, so the loop and later Contains calls see no
        // subscriptions instead of null.
        _subs = tuningData._subs ?? new string[0];

        foreach (string sub in _subs)
        {
            IapManager.instance.GotSubscriptionSku(sub);
        }

        // SetupVipData indexes the VIP levels, so it waits until the VIP model reports all data
        // loaded; GotPromoData may already have run it.
        HelperMethods.CallAfterCondition(SetupVipData, () => Brain.instance._vipManagerModel._allDataLoaded);

        ShowAvailableSubscriptionRewards();
        _isSetup = true;
    }

    public static void GotPromoData(PromoInfo[] subscriptionData)
    {
        if (_subData == null || subscriptionData == null)
        {
            return;
        }

        // The map is rebuilt from scratch on each call; every combo SKU must be unique across all
        // promos, since Dictionary.Add throws on a repeated key.
        _subData.Clear();

        foreach (PromoInfo p in subscriptionData)
        {
            foreach (PromoInfo.ComboInfo c in p._comboInfo)
            {
                _subData.Add(c._sku, c);
            }
        }

        SetupVipData();
    }

    private static void SetupVipData()
    {
        if (_vipLevelSkus == null || Brain.instance._vipManagerModel == null || Brain.instance._vipManagerModel._vipLevels == null)
        {
            return;
        }
        
        _vipLevelSkus.Clear();

        // Each subscription SKU of the promo belongs to the level GetVipLevelForSku gives it.
        foreach (string sku in _subData.Keys)
        {
            Brain.instance._vipManagerModel._vipLevels[GetVipLevelForSku(sku)._levelIndex]._subscriptionSku = sku;
        }

        // Builds a map from lowercase level name to lowercase SKU, so HasSubscriptionForVipLevel
        // can look up levels without regard to case.
        foreach (VipLevelInfo vipInfo in Brain.instance._vipManagerModel._vipLevels)
        {
            if (vipInfo._subscriptionSku.IsNotEmpty())
            {
                _vipLevelSkus.Add(vipInfo._name.ToLower(), vipInfo._subscriptionSku.ToLower());
            }
        }
    }

    public static PromoInfo.ComboInfo GetDataForSku(string sku)
    {
        return _subData.ContainsKey(sku) ? _subData[sku] : null;
    }

    public static bool HasSubscriptionForSku(string sku)
    {
        return _subs.Contains(sku);
    }

    public static bool HasSubscriptionForTag(ThemeSelectorTags.TagType tagType)
    {
        // The tag's enum name with every "VIP" removed is used as the level name, which
        // HasSubscriptionForVipLevel then lowercases; non-VIP tags never reach the lookup.
        return ThemeSelectorTags.IsVipTag(tagType) && HasSubscriptionForVipLevel(tagType.ToString().Replace("VIP", string.Empty));
    }

    /// <summary>
    /// Given a vip level name (as listed in tuning data model for vip levels, shows up in getVipLevelName()), 
    /// return whether that is a valid subscribed level for us player.
    /// </summary>
    public static bool HasSubscriptionForVipLevel(string vipLevel)
    {
        if (vipLevel.IsEmpty())
        {
            return false;
        }

        vipLevel = vipLevel.ToLower();

        return _vipLevelSkus.ContainsKey(vipLevel) && HasSubscriptionForSku(_vipLevelSkus[vipLevel]);
    }

    public static void ShowAvailableSubscriptionRewards()
    {
        if (_subs == null)
        {
            return;
        }

        foreach (string sub in _subs)
        {
            TryShowRewards(sub);
        }
    }

    /// <summary>
    /// This function currently only has two vip levels without fetching their info
    /// from tuning data.
    /// </summary>
    public static VipLevelInfo GetVipLevelForSku(string sku)
    {
        // A SKU ending in "sub1" maps to level index 0, and one ending in "sub2" maps to index 1.
        int index = -1;

        if (sku.EndsWith("sub1"))
        {
            index = 0;
        }
        else if (sku.EndsWith("sub2"))
        {
            index = 1;
        }

        return Brain.instance._vipManagerModel._vipLevels[index];
    }

    public static double GetTotalDailyCoins()
    {
        if (_subs == null)
        {
            return 0;
        }

        double total = 0;

        foreach (string sub in _subs)
        {
            // Counts only SKUs that are both subscribed and have combo data, and adds the full
            // coin amount for each whether or not today's coins were already collected.
            if (HasSubscriptionForSku(sub) && _subData.ContainsKey(sub))
            {
                // Subscribed SKUs without combo data are skipped. GetDataForSku returns null for
                // them.
                total += GetDataForSku(sub).GetIAPPackageData().FinalCoinAmount();
            }
        }

        return total;
    }

    public static double GetTotalMonthlyVip()
    {
        if (_subs == null)
        {
            return 0;
        }

        double total = 0;

        foreach (string sub in _subs)
        {
            if (HasSubscriptionForSku(sub) && _subData.ContainsKey(sub))
            {
                total += GetDataForSku(sub).GetIAPPackageData().GetFinalVIPPointsAmount();
            }
        }

        return total;
    }

    public static void TryShowRewards(string sub)
    {
        if (!HasSubscriptionForSku(sub))
        {
            return;
        }

        if (_subData.ContainsKey(sub))
        {
            var dates = DataPersister.instance._data._dateStore;
            string coinKey = sub + "-coinCollect";
            string vipKey = sub + "-vipCollect";

            // VIP collect - since it's monthly, check if it's been a month since the last collect
            if (!dates.ContainsKey(vipKey) || dates[vipKey].AddMonths(1).Date <= ServerTimeManager.instance.GetServerTimeLocal().Date)
            {
                // Monthly collection is due when the last collect plus one calendar month falls on
                // or before today's server-local date; AddMonths clamps, so a collect on the 31st
                // becomes due on the last day of a shorter following month.
                UiManager.instance.ShowVipSubscriptionReward(sub, false);
            }

            // Daily coin collect - if we have the date saved, check that it's been at least one day
            if (!dates.ContainsKey(coinKey) || dates[coinKey].Date < ServerTimeManager.instance.GetServerTimeLocal().Date)
            {
                // Daily collection is due once the saved date is strictly earlier than today's
                // server-local date, so it resets at local midnight rather than 24 hours after the
                // last collect.
                UiManager.instance.ShowVipSubscriptionReward(sub, true);
            }
        }
    }

    public static double CollectSubCoins(string sub)
    {
        // Returns 0 when the SKU has no combo data or coins were already collected today; this
        // method does not check whether the subscription is owned.
        double coinAmount = 0.0;

        if (_subData.ContainsKey(sub))
        {
            var dates = DataPersister.instance._data._dateStore;
            string coinKey = sub + "-coinCollect";

            // Daily coin collect - if we have the date saved, check that it's been at least one day
            if (!dates.ContainsKey(coinKey) || dates[coinKey].Date < ServerTimeManager.instance.GetServerTimeLocal().Date)
            {
                // The collect time is saved before crediting, so a second call on the same day
                // finds the date and grants nothing.
                dates[coinKey] = ServerTimeManager.instance.GetServerTimeLocal();
                var iapData = GetDataForSku(sub).GetIAPPackageData();

                coinAmount = iapData.FinalCoinAmount();                
                Brain.instance._credits.AddCredits(coinAmount, false);

                // The ulong cast drops any fractional part of the coin amount in the tracking
                // event.
                TrackingEngine.UploadEvent(GetTrackingEvent(coinKey, iapData.sku, (ulong)coinAmount, 0));
            }
        }

        return coinAmount;
    }

    public static double CollectSubVipPoints(string sub)
    {
        // Returns 0 unless the SKU has combo data and a month has passed since the last VIP
        // collect, using the same due rule as TryShowRewards.
        double vipAmount = 0.0;

        if (_subData.ContainsKey(sub))
        {
            var dates = DataPersister.instance._data._dateStore;
            string vipKey = sub + "-vipCollect";
            
            // VIP collect - since it's monthly, check if it's been a month since the last collect
            if (!dates.ContainsKey(vipKey) || dates[vipKey].AddMonths(1).Date <= ServerTimeManager.instance.GetServerTimeLocal().Date)
            {
                dates[vipKey] = ServerTimeManager.instance.GetServerTimeLocal();
                var iapData = GetDataForSku(sub).GetIAPPackageData();

                vipAmount = iapData.GetFinalVIPPointsAmount();
                // Points are added through AddPointsNoMult, tagged as a purchase and stamped with
                // server UTC time, while the due check uses server local time.
                Brain.instance._vipManagerModel.AddPointsNoMult((float)vipAmount, TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow());

                TrackingEngine.UploadEvent(GetTrackingEvent(vipKey, iapData.sku, 0, (ulong)vipAmount));
            }
        }

        return vipAmount;
    }

    public static TrackingEvent GetTrackingEvent(string key, string sku, ulong coins, ulong vip)
    {
        // key is the date-store key, so the promo field tells coin collects from VIP collects;
        // each caller here passes a nonzero value for only one of coins or vip.
        TrackingEvent e = new TrackingEvent(TrackingEventCategory.collect,
                                            TrackingEventType.subscription)
        {
            promo = key,
            store = "SubscriptionReward",
            segment = "SubscriptionReward",
            refer = "SubscriptionReward",
            sku = sku,
            interaction = "collect",
            coin_source = coins,
            vip_exp_source = vip
        };

        return e;
    }

    private static Dictionary<string, PromoInfo.ComboInfo> _subData = new Dictionary<string, PromoInfo.ComboInfo>();

    private static Dictionary<string, string> _vipLevelSkus = new Dictionary<string, string>();
}
