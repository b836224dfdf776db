using System;
using System.Collections.Generic;
using System.Linq;
using FC;
using UnityEngine;

/// <summary>
/// Pair of integers for tuning drop ranges.
/// </summary>
[Serializable]
public struct IntRange
{
	public int _min;
	public int _max;

	public IntRange(int min, int max)
	{
		_min = min;
		_max = max;
	}

	/// <summary>
	/// Random.Range's int form leaves out the max unless includeMax is set.
	/// </summary>
	public int GetRandomValue(bool includeMax = false)
	{
		return UnityEngine.Random.Range(_min, includeMax ? _max + 1 : _max);
	}
}

/// <summary>
/// Pair of floats for tuning drop ranges.
/// </summary>
[Serializable]
public struct FloatRange
{
	public float _min;
	public float _max;

	public FloatRange(float min, float max)
	{
		_min = min;
		_max = max;
	}

	public float GetRandomValue()
	{
		return UnityEngine.Random.Range(_min, _max);
	}

	public float GetLength()
	{
		return _max - _min;
	}
}

public enum HeroRarity
{
	Basic,
	Rare,
	Epic
}

/// <summary>
/// Tuning data for a single hero.
/// </summary>
[Serializable]
public class HeroTuning
{
    public int _season;
	public int _id;
	public string _spriteName;
	public HeroRarity _rarity;
	public string _heroName;

	/// <summary>
	/// Gets the full size filename from our readable instance name and the given level.
	/// </summary>
	public string GetFullFileName( int level )
	{
		// The level is appended directly to the sprite name, e.g. sprite "knight" at level 2
		// becomes "<folder>/knight2.png".
		return string.Format("{0}/{1}{2}.png", HeroCollectTuning.S3_PARENT_FOLDER, _spriteName, level);
	}
}

/// <summary>
/// Tuning for details on a single chest drop.
/// </summary>
[Serializable]
public class ChestDrop
{
	/// <summary>
	/// This is an int, not a HeroRarity; it holds the enum's number (0 Basic, 1 Rare, 2 Epic).
	/// </summary>
	public int _heroRarity;
	public FloatRange _expRange;
	public IntRange _fuelRange;
	
	public ChestDrop() { }

	public ChestDrop(int heroRarity, FloatRange expRange, IntRange fuelRange)
	{
		_heroRarity = heroRarity;
		_expRange = expRange;
		_fuelRange = fuelRange;
	}
}

/// <summary>
/// Contents of a single chest: a hero with its exp, and fuel.
/// </summary>
[Serializable]
public class ChestContents
{
	public KeyValuePair<int, float> _heroAndExp;
	public int _baseFuel;

	public ChestContents() { }

	public ChestContents(KeyValuePair<int, float> heroAndExp, int fuel)
	{
		_heroAndExp = heroAndExp;
		_baseFuel = fuel;
	}
}

/// <summary>
/// Tuning data for how to randomly grant chests when player pulls creatures from The Spin.
/// </summary>
[Serializable]
public class SpinChestDropConfig
{
	public float _spinChestChance;
	public List<KeyValuePair<int, string>> _spinChestDropData;
}

/// <summary>
/// Tuning data for how to automatically grant chests at the tutorial by level up.
/// </summary>
[Serializable]
public class LevelChestGrantConfig
{
	/// <summary>
	/// IsLocked compares the player's level with this value.
	/// </summary>
	public int _tutorialLevel; // Hero collect will be available at this level, unrelated to the level trigger event for extras chest grants.
	public List<KeyValuePair<int, string>> _tutorialDropData;
}

/// <summary>
/// Tuning for the extra chest systems.
/// </summary>
[Serializable]
public class ExtrasChestTuning
{
	public int _seasonId;
	public int _collectionNum;
	public float _xpNeeded;
	public int[] _rarityMults;
	public WeightedItems<ChestType> _shuffleBag;
}

/// <summary>
/// A single hero season's config settings.
/// </summary>
[Serializable]
public class HeroCollectSeasonConfig
{
	public int _seasonId;
	public DateTime _seasonStartTime;
	public DateTime _seasonEndTime;

	// For UI (logo, bg)
	public string _logoFileName;
	public string _bgFileName;

	// Coin reward
	public double _coinReward;

	/// <summary>
	/// Gets full name to BG or logo. We should always pass in the two names from the config, so don't need to know BG or Logo specific.
	/// </summary>
	public string GetFullFileName(string spriteName)
	{
		return string.Format("{0}/{1}.png", HeroCollectTuning.S3_PARENT_FOLDER, spriteName);
	}
}

/// <summary>
/// Data that dictates what Supply Runs cost
/// </summary>
[Serializable]
public class SupplyRunCost
{
	public SupplyRunType _runType;
	public int _fuelCost;
	public double _duration;
	public double _genericAdditive;
	/// <summary>
	/// The getter returns the stored base multiplied by the current VIP supply run multiplier, so
	/// the value read back changes with VIP level; the setter stores the base unchanged.
	/// </summary>
	public double _jackpotAmount { get { return __jackpotAmount * Brain.instance._vipManagerModel.GetCurrentVipLevelInfo()._supplyRunMultiplier; } set { __jackpotAmount = value; } }
	private double __jackpotAmount;
}

/// <summary>
/// Data that dictates what the possible supply run rewards are, rates of chest drops, etc.
/// </summary>
[Serializable]
public class SupplyRunReward
{
	public SupplyRunType _type;
	public WeightedItems<ChestType> _chestShuffleBag;
	public double _totalChestDropChance;
	/// <summary>
	/// Same pattern as _jackpotAmount: the base amount is scaled by the VIP multiplier on every
	/// read.
	/// </summary>
	public double _coinReward { get { return __coinReward * Brain.instance._vipManagerModel.GetCurrentVipLevelInfo()._supplyRunMultiplier; } set { __coinReward = value; } }
	private double __coinReward;

	public bool RewardsChest()
	{
		// Random.value lies in [0,1], so a chance of 0 can still pay on an exact 0 roll, and any
		// chance of 1 or more always pays.
		return UnityEngine.Random.value <= _totalChestDropChance;
	}
}
