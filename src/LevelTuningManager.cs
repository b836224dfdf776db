/*
 * Keeps four level-keyed tables from tuning data: coin store multiplier, store gift amount,
 * notification gift multiplier and lobby hourly gift. The getters read the value for the player's
 * current XP level with VIP multipliers applied. GetPrizesForLevel lists the rewards set at
 * exactly one level. The static constructor registers the data callback the first time the class
 * is used, so TuningDataManager.instance must exist by then.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class LevelTuningPrize
{
	public int _level;
	public string _prizeName;
	public string _prizeValue;
}

public static class LevelTuningManager
{
	private static Dictionary<int, float> _levelToCoinMultipliers;
	private static Dictionary<int, double> _levelToStoreGiftAmount;
	private static Dictionary<int, float> _levelToIncentNotifMultipliers;
	private static Dictionary<int, float> _levelToHourlyAmount;

	static LevelTuningManager()
	{
		_levelToCoinMultipliers = new Dictionary<int, float>();
		_levelToStoreGiftAmount = new Dictionary<int, double>();
		_levelToIncentNotifMultipliers = new Dictionary<int, float>();
		_levelToHourlyAmount = new Dictionary<int, float>();

		TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
	}

	/// <summary>
	/// Each table is text of tab-separated level and value pairs, such as "10\t1.5", parsed with
	/// the invariant culture. All four tables are rebuilt only when _lcm has text, and a repeated
	/// level in one table makes Dictionary.Add throw.
	/// </summary>
	private static void GotTuningData(TuningData tuningData)
	{
		if (tuningData._lcm.IsNotEmpty())
		{
			_levelToCoinMultipliers.Clear();
			foreach (Match match in Regex.Matches(tuningData._lcm, @"(\d+)\t(\d+\.?\d*)"))
			{
				int level = int.Parse(match.Groups[1].Value);
				float value = float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
				_levelToCoinMultipliers.Add(level, value);
			}

			_levelToStoreGiftAmount.Clear();
			foreach (Match match in Regex.Matches(tuningData._lsga, @"(\d+)\t(\d+\.?\d*)"))
			{
				int level = int.Parse(match.Groups[1].Value);
				float value = float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
				_levelToStoreGiftAmount.Add(level, value);
			}

			_levelToIncentNotifMultipliers.Clear();
			foreach (Match match in Regex.Matches(tuningData._linm, @"(\d+)\t(\d+\.?\d*)"))
			{
				int level = int.Parse(match.Groups[1].Value);
				float value = float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
				_levelToIncentNotifMultipliers.Add(level, value);
			}
			
			_levelToHourlyAmount.Clear();
			foreach (Match match in Regex.Matches(tuningData._lfga, @"(\d+)\t(\d+\.?\d*)"))
			{
				int level = int.Parse(match.Groups[1].Value);
				float value = float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
				_levelToHourlyAmount.Add(level, value);
			}
		}
	}

	public static float GetCoinMultiplierForLevel()
	{
		return GetValueForLevelKey(_levelToCoinMultipliers, 1f);
	}

	/// <summary>
	/// Scales by one plus the VIP store gift multiplier, so 50,000 with a multiplier of 0.5 gives
	/// 75,000. With no entry at or below the level, the amount is 0.
	/// </summary>
	public static double GetStoreGiftAmountForLevel()
	{
		var amount = GetValueForLevelKey(_levelToStoreGiftAmount);
		var vipInfo = Brain.instance._vipManagerModel.GetCurrentVipLevelInfo();
		return amount * (vipInfo._storeGiftMultiplier + 1);
	}

	/// <summary>
	/// Falls back to 1 when no entry applies, and the VIP push multiplier is applied as it stands,
	/// not plus one.
	/// </summary>
	public static float GetIncentNotifMultiplierForLevel()
	{
		float notifMultiplier = GetValueForLevelKey(_levelToIncentNotifMultipliers, 1f);
		var vipInfo = Brain.instance._vipManagerModel.GetCurrentVipLevelInfo();
		return notifMultiplier * vipInfo._pushNotifMultiplier;
	}

	/// <summary>
	/// Returns the first entry in enumeration order with a positive amount, or -1 when there is
	/// none.
	/// </summary>
	public static int GetStoreGiftUnlockLevel()
	{
		foreach (var pair in _levelToStoreGiftAmount)
		{
			if (pair.Value > 0)
			{
				return pair.Key;
			}
		}
		return -1;
	}

	/// <summary>
	/// Unlike the getters, this looks up the exact level, so only levels with their own entry
	/// produce prizes. Multipliers show as percentages: 1.2 with a VIP coin package multiplier of
	/// 0.1 gives 1.32, shown as "132%".
	/// </summary>
	public static LevelTuningPrize[] GetPrizesForLevel(int level)
	{
		List<LevelTuningPrize> prizes = new List<LevelTuningPrize>();

		// Coins
		if (_levelToCoinMultipliers.ContainsKey(level) && _levelToCoinMultipliers[level] > 0)
		{
			float coinMultiplier = _levelToCoinMultipliers[level];
			var vipInfo = Brain.instance._vipManagerModel;
			float vipCoinMultiplier = vipInfo.GetCurrentCoinPackageMultiplier() + 1;
			coinMultiplier *= vipCoinMultiplier;
			prizes.Add(new LevelTuningPrize { _level = level, _prizeName = "Coin Store Improved!", _prizeValue = string.Format("{0:N0}%", coinMultiplier * 100f) });
		}

		// Store Gift
		if (_levelToStoreGiftAmount.ContainsKey(level) && _levelToStoreGiftAmount[level] > 0)
		{
			double giftAmount = _levelToStoreGiftAmount[level];
			var vipInfo = Brain.instance._vipManagerModel.GetCurrentVipLevelInfo();
			var vipMultiplier = vipInfo._storeGiftMultiplier + 1;
			giftAmount *= vipMultiplier;
			prizes.Add(new LevelTuningPrize { _level = level, _prizeName = "Coin Store Gift", _prizeValue = string.Format("{0:N0}", giftAmount) });
		}

		// Push Notification
		if (_levelToIncentNotifMultipliers.ContainsKey(level) && _levelToIncentNotifMultipliers[level] > 0)
		{
			float notifMultiplier = _levelToIncentNotifMultipliers[level];
			var vipInfo = Brain.instance._vipManagerModel.GetCurrentVipLevelInfo();
			notifMultiplier *= vipInfo._pushNotifMultiplier;
			prizes.Add(new LevelTuningPrize { _level = level, _prizeName = "Notification Gift", _prizeValue = string.Format("{0:N0}%", notifMultiplier * 100f) });
		}

		// Lobby Hourly Gift
		if (_levelToHourlyAmount.ContainsKey(level) && _levelToHourlyAmount[level] > 0)
		{
			float giftAmount = _levelToHourlyAmount[level];
			var vipInfo = Brain.instance._vipManagerModel.GetCurrentVipLevelInfo();
			// Uses the VIP free gift multiplier directly, unlike the plus-one applied to coins and
			// store gifts.
			giftAmount *= vipInfo._freeGiftMultiplier;
			prizes.Add(new LevelTuningPrize { _level = level, _prizeName = "Lobby Free Gift", _prizeValue = string.Format("{0:N0}", giftAmount) });
		}

		return prizes.ToArray();
	}

	/// <summary>
	/// Keeps the last value whose level is at or below the player's, stopping at the first higher
	/// key, which relies on entries being in ascending level order. With entries 1→1.0, 10→1.5,
	/// 20→2.0 and level 15 the result is 1.5; a level below the first entry gets defaultT.
	/// </summary>
	private static T GetValueForLevelKey<T>(Dictionary<int, T> dict, T defaultT = default(T))
	{
		ObscuredInt level = DataPersister.instance._data.xpLevel;
		T outT = defaultT;
		foreach (var pair in dict)
		{
			if (pair.Key > level) break;
			outT = pair.Value;
		}
		return outT;
	}
}
