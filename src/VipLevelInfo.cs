/*
 * Holds one VIP level's tuning values, built from parsed tuning text, and formats them as
 * percentage strings for display. Bonus-style multipliers are stored as 1 plus the bonus and shown
 * with 1 subtracted, while coin package and store gift values are shown as the full value times
 * 100. GetSettings links a level to its visual settings through _levelIndex.
 */
using UnityEngine;


public struct VipLevelInfo
{
    public string _name;
    public int _pointsToNextLevel;
    public float _coinPackageMultiplier;    
    public float _vipPointMultiplier;    
    public float _heroMetaMultiplier;    
    public float _freeGiftMultiplier;    
    public float _pushNotifMultiplier;    
    public float _supplyRunMultiplier;    
    public float _storeGiftMultiplier;    
    public float _vipPointLevelUpMultiplier;    
    public int _levelIndex;

    public string _subscriptionSku;
    public double _vipLevelUpCoinReward;


    public VipLevelInfo(string name, int pointsToNextLevel, 
				float coinPackageMultiplier,
				float vipPointMultiplier,
				float heroMetaMultiplier,
				float freeGiftMultiplier,
				float pushNotifMultiplier,
				float supplyRunMultiplier,
				float storeGiftMultiplier,
				float vipPointLevelUpMultiplier,
				double vipLevelUpCoinReward,
				int levelIndex) {
		_name = name;
		_pointsToNextLevel = pointsToNextLevel;
		_coinPackageMultiplier = coinPackageMultiplier;
		_vipPointMultiplier = vipPointMultiplier; 
		_heroMetaMultiplier = heroMetaMultiplier;
		_freeGiftMultiplier = freeGiftMultiplier;
		_pushNotifMultiplier = pushNotifMultiplier;
		_supplyRunMultiplier = supplyRunMultiplier;
		_storeGiftMultiplier = storeGiftMultiplier;
		_vipPointLevelUpMultiplier = vipPointLevelUpMultiplier;
		_vipLevelUpCoinReward = vipLevelUpCoinReward;
		_levelIndex = levelIndex;

		// The constructor leaves the subscription SKU null, and nothing in this struct sets it.
		_subscriptionSku = null;
    }

    public string GetDailyBonusMultiplierText()
    {
        return GetMultiplierText(_freeGiftMultiplier);
    }

    public string GetPushNotifMultiplierText()
    {
        return GetMultiplierText(_pushNotifMultiplier);
    }

    public string GetSupplyRunMultiplierText()
    {
        return GetMultiplierText(_supplyRunMultiplier);
    }

    public string GetStoreGiftMultiplierText()
    {
        // This value is shown without subtracting 1, so 0.5 gives "50%".
        return string.Format("{0:N0}%", _storeGiftMultiplier * 100);
    }    

    public string GetVIPPointMultiplierText()
    {
        return GetMultiplierText(_vipPointLevelUpMultiplier);
    }

    public string GetHeroCollectMultiplierText()
    {
        return GetMultiplierText(_heroMetaMultiplier);
    }

    private string GetMultiplierText(float award)
    {
        // N0 rounds to a whole number with group separators: 1.25 gives (0.25) * 100 = "25%", and
        // 1 gives "0%".
        return string.Format("{0:N0}%", (award - 1) * 100);
    }

    public PrefabFootprintConfig.VipLevelSettings GetSettings()
    {
        // _levelIndex is the level's position in the tuning text, so it must also be a valid index
        // into the footprint's VIP settings array.
        return GameSettings.instance._footprint._vipLevelSettings[_levelIndex];
    }

    public string GetCoinMultiplierText()
    {
        // This is the full value, not a bonus, so 1.5 gives "150%".
        return string.Format("{0:N0}%", _coinPackageMultiplier * 100);
    }

    public string GetVipMultiplierText()
    {
        return string.Format("{0:N0}%", (_vipPointMultiplier - 1) * 100);
    }

    public string ReplaceWithData(string text, string coin, string vip, string dailyBonus)
    {
        // Each placeholder token is replaced at every occurrence, in this order, with the coin,
        // VIP point and daily bonus percentages.
        text = text.Replace(coin, GetCoinMultiplierText());
        text = text.Replace(vip, GetVipMultiplierText());
        text = text.Replace(dailyBonus, GetDailyBonusMultiplierText());
        return text;
    }
}
