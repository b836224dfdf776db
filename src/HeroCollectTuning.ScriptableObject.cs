/*
 * Holds the tuning data for a hero-collecting card meta-game and applies it to hero level-ups,
 * chest contents, extras chests, supply run rewards and season rewards. Most lookups index
 * per-season lists with CurrentSeason - 1, so CacheCurrentSeason must first find the season whose
 * time window contains server time. CacheDropsPerChestType then sizes the chest rolls for that
 * season. Coin rewards are credited directly through Brain.instance._credits and reported as
 * tracking events. Drop-table shuffle bags are built on first request and kept in _shuffleBags.
 */
using System;
using System.Collections.Generic;
using Fabric;
using UnityEngine;

[CreateAssetMenu]
public class HeroCollectTuning : ScriptableObject {
	// Enhance cards
	public List<Dictionary<HeroRarity, float[]>>						_xpPerLevelForRarity;
	/// <summary>
	/// Uses the same season, rarity and level indexing as the XP table. It is read through
	/// GetCoinRewardForLevel, which scales each value by the VIP multiplier.
	/// </summary>
	public List<Dictionary<HeroRarity, double[]>>						_goldPerLevelForRarity;
	/// <summary>
	/// Uses the same season, rarity and level indexing, but is read without any multiplier.
	/// </summary>
	public List<Dictionary<HeroRarity, int[]>>							_fuelPerLevelForRarity;

	// Chests
	public Dictionary<string, List<uint>>								_dropTables;
	/// <summary>
	/// Bags built lazily from _dropTables, keyed by table name.
	/// </summary>
	public Dictionary<string, WeightedItems<ChestType>>					_shuffleBags;
	/// <summary>
	/// Keyed by the exact bet value, so a bet with no entry never grants spin chests.
	/// </summary>
	public Dictionary<double, SpinChestDropConfig>						_spinChestGrantConfigsPerBet;

	// Season
	public List<HeroCollectSeasonConfig>								_seasonData;
	public LevelChestGrantConfig										_levelChestConfig;

	// Data
	public List<HeroTuning>												_tuningPerHero;
	/// <summary>
	/// Indexed by a drop's rarity. RollContentsFromDrop picks uniformly from the inner list.
	/// </summary>
	public List<List<HeroTuning>>										_heroTuningsByRarity;

	// Supply Runs
	public List<SupplyRunCost>											_supplyRunCosts;
	/// <summary>
	/// Indexed by SupplyRunType cast to int.
	/// </summary>
	public List<WeightedItems<SupplyRunReward>>							_supplyRunRewards;
	public List<List<KeyValuePair<double,double>>>						_supplyRunWheelTunings;
	/// <summary>
	/// Filled by CacheMaxRewardsByRunType with one entry per run type.
	/// </summary>
	[HideInInspector]public List<double>								_maxRewardsByRunType;

	// Duplicates
	[HideInInspector]public List<double>								_maxedHeroesExpToCoinsConversion;

	// Misc
	public TimeSpan														_freeChestCollectTime;

	// Cached Values
	public List<List<List<WeightedItems<ChestDrop>>>>                 	_chestDropWeights;		// zero-based indexed to season number
	/// <summary>
	/// Drop slots per chest type for the current season, set by CacheDropsPerChestType.
	/// </summary>
	public List<int>													_dropsPerChestType;
	/// <summary>
	/// When true, the next CheckForRandomSpinChests call with a configured bet grants chests
	/// regardless of chance, then clears the flag.
	/// </summary>
	[NonSerialized]public bool											_forceRandomSpinChest;
	public Sprite[]														_chestSprites;

	/// <summary>
	/// Set by OnQuestCompleteLevelUp together with _playerNewLevel.
	/// </summary>
	bool																_gotPlayerLevelUp;
	int																	_playerNewLevel;
	/// <summary>
	/// Stays 0 until CacheCurrentSeason finds a match. Every season-indexed lookup relies on it
	/// being at least 1.
	/// </summary>
	int																	_currentSeason;
	public bool															_justCompletedSeason;										// This is because at the end of the season we want to ensure the chests show up at the same time

	// Added for card duplicates
	public Sprite[] 													_heroCardsById;

	/// <summary>
	/// Per season (index id minus one), tunings are ordered by ascending _collectionNum thresholds.
	/// </summary>
	public List<List<ExtrasChestTuning>>								_extrasChestTuningsBySeason;

	public HeroCollectSeasonConfig _currentSeasonData { get; private set; }
	public static String S3_PARENT_FOLDER = "hero-collect";
	public int UnlockLevel() {
		return _levelChestConfig._tutorialLevel;
	}

	#region Extras chests
	/// <summary>
	/// Picks the first tuning whose _collectionNum exceeds the collected count. Example with
	/// thresholds 3, 6, 10 and 4 collected: 4 is not below 3, but it is below 6, so index 1 is
	/// returned. With 12 collected, the count is clamped to 10; no threshold exceeds it, so the
	/// loop ends on the last index.
	/// </summary>
	public ExtrasChestTuning GetCurrentExtrasChestTuning(ExtrasChestModel model)
	{
		// Stays 0 when the model belongs to another season, so a stale model gets the first tuning
		// of the current season.
		int tuningIndex = 0;

		if (model._seasonId == CurrentSeason) {
			int numCollected = model._numCollected;
			int maxCollectionNum = _extrasChestTuningsBySeason[CurrentSeason-1][_extrasChestTuningsBySeason[CurrentSeason-1].Count-1]._collectionNum;
			if (numCollected > maxCollectionNum) {
				numCollected = maxCollectionNum;
			}

			for (int i = 0; i < _extrasChestTuningsBySeason[CurrentSeason - 1].Count; i++) {
				tuningIndex = i;
				if ( numCollected < _extrasChestTuningsBySeason[CurrentSeason - 1][tuningIndex]._collectionNum ) {
					break;
				}
			}
		}
		return _extrasChestTuningsBySeason[CurrentSeason - 1][tuningIndex];
	}
	#endregion
	public int CurrentSeason {
		get { return _currentSeason; }
	}

	public void Init()
	{		
		QuestManager.instance.OnQuestCompleteLevelUp += OnQuestCompleteLevelUp;
	}

	/// <summary>
	/// Strict comparisons mean an instant exactly on a boundary matches no season. If nothing
	/// matches, the previous season values are kept.
	/// </summary>
	public void CacheCurrentSeason() {
		DateTime now = ServerTimeManager.instance.GetServerTimeUtcNow(false);
		for (int i = 0, iMax = _seasonData.Count; i < iMax; i++) {
			if (_seasonData[i]._seasonStartTime < now && _seasonData[i]._seasonEndTime > now) {
				_currentSeasonData = _seasonData[i];
				_currentSeason = _seasonData[i]._seasonId;
				FC.Debug.Log("HeroCollectTuning.CacheCurrentSeason: Current season is " + _currentSeason);
				return;
			}
		}
	}

	/// <summary>
	/// Depends on _currentSeason already being cached.
	/// </summary>
	public void CacheDropsPerChestType() {
		_dropsPerChestType = new List<int>();
		for (int i = 0; i < _chestDropWeights[CurrentSeason - 1].Count; i++) {
			_dropsPerChestType.Add(_chestDropWeights[CurrentSeason - 1][i].Count);
		}
	}

	/// <summary>
	/// Records the largest coin reward in each run type's weighted set. An empty set, or one with
	/// no positive reward, yields 0.
	/// </summary>
	public void CacheMaxRewardsByRunType()
	{
		_maxRewardsByRunType = new List<double>();
		for (int i = 0; i < _supplyRunRewards.Count; i++) {
			double max = 0;
			foreach (KeyValuePair<SupplyRunReward, double> kvp in _supplyRunRewards[i]._items)
			{
				double val = kvp.Key._coinReward;
				if (val > max)
					max = val;
			}
			_maxRewardsByRunType.Add(max);
		}
	}

	/// <summary>
	/// Turns negative once the season end has passed.
	/// </summary>
	public TimeSpan GetTimeRemainingInSeason() {
		return _currentSeasonData._seasonEndTime - ServerTimeManager.instance.GetServerTimeUtcNow(false);
	}

	/// <summary>
	/// Consumes the XP for one level and grants the coins and fuel for the level being left, then
	/// increments the level. It recurses while the hero is not maxed. Example: XP table [100, 250]
	/// with level 0 and 400 exp. Level 0 is paid, leaving exp 300 at level 1. The recursive call
	/// pays level 1, leaving 50 exp at level 2, which equals the length, so it stops. Returns true
	/// if at least one level was gained.
	/// </summary>
	public bool CheckForHeroLevelUp(HeroModel hero) {
		HeroTuning heroTuning = _tuningPerHero[hero._id];
		float[] expPerLevel = _xpPerLevelForRarity[CurrentSeason - 1][heroTuning._rarity];
		if (hero._level < expPerLevel.Length && hero._exp >= expPerLevel[hero._level]) {
			hero._exp -= expPerLevel[hero._level];
			double creditsGained = GetCoinRewardForLevel(CurrentSeason - 1, heroTuning._rarity, hero._level);
			Brain.instance._credits.AddCredits(creditsGained, false, CreditBalanceModel.Giver.SlotMachineWin, 0d, false);
			int fuelGained = GetFuelRewardForLevel(CurrentSeason - 1, heroTuning._rarity, hero._level);
			HeroCollectDataCollector.instance._pdObject.ModFuel(fuelGained);
			hero._level++;

            // Each extra level adds one recursion frame, so a large XP surplus deepens the stack.
            if (!IsHeroAtMaxLevel(hero))
			{
				// Preemptively download the image for the next hero level
				BackgroundDownloadSprite(heroTuning.GetFullFileName(hero._level + 1));
				// Spin back around to see if we got enough exp for another leveling. Careful with this, this *will* break if you give over 1000 levels of leftover exp at once
				CheckForHeroLevelUp(hero);
			}

            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.hero_collect)
            {
                action = "hero_level_up",
                sub2 = TrackingEventSub2.got_coins,
                sub3 = "hero_id: " + hero._id,
                sub4 = "level: " + hero._level,
                fuel_source = (ulong)fuelGained,
                coin_source = (ulong)creditsGained,
            }, true);

			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the amount of coins that level up for a given hero level will yield.
	/// </summary>
	public double GetCoinRewardForLevel(int season, HeroRarity rarity, int level) {
		// get the coin reward
		double creditReward = _goldPerLevelForRarity[season][rarity][level];

		// apply the multiplier bonus based upon the player's current vip level
		creditReward *= Brain.instance._vipManagerModel.GetCurrentVipLevelInfo()._heroMetaMultiplier;

		// give back the reward after applying the current vip level's bonus
		return creditReward;
	}

	/// <summary>
	/// Unlike the coin reward, no VIP multiplier is applied.
	/// </summary>
	public int GetFuelRewardForLevel(int season, HeroRarity rarity, int level) {
		int fuelReward = _fuelPerLevelForRarity[season][rarity][level];
		return fuelReward;
	}

	/// <summary>
	/// How much exp a certain level is worth to each season
	/// </summary>
	/// <returns>The exp for level for hero.</returns>
	public float GetExpForLevelForHero(HeroTuning hero, int level) {
		return _xpPerLevelForRarity[CurrentSeason - 1][hero._rarity][level];
	}

	/// <summary>
	/// Determines whether the hero's level and exp values put him at max
	/// </summary>
	public bool IsHeroAtMaxLevel(HeroModel hero) {
		// Get each upgrade level for all heros
		HeroTuning heroTuning = _tuningPerHero[hero._id];
		float[] expPerLevel = _xpPerLevelForRarity[CurrentSeason - 1][heroTuning._rarity];
		return hero._level >= expPerLevel.Length;
	}

	/// <summary>
	/// Returns true if the chest had previously enough exp to be able to give one more chest.
	/// </summary>
	/// <param name="chest">Chest.</param>
	public bool CheckForEarnedExtrasChest(ExtrasChestModel chest) {
		// Grants at most one chest per call and carries the leftover XP toward the next one.
		ExtrasChestTuning currentTuning = GetCurrentExtrasChestTuning(chest);
		if (chest._xpEarned >= currentTuning._xpNeeded) {
			chest._numCollected++;
			chest._xpEarned -= currentTuning._xpNeeded;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Finds the hero's rarity by a linear search on _id. An unknown hero falls back to rarity 0.
	/// The multiplier is an int, so XP scales only by whole factors.
	/// </summary>
	public float GetExtrasChestExpGain(float xpBase, HeroModel heroModel, ExtrasChestModel chestModel) {
		int rarity = 0;
		for (int i = 0; i < _tuningPerHero.Count; i++) {
			if (_tuningPerHero[i]._id == heroModel._id) {
				rarity = (int)_tuningPerHero[i]._rarity;
				break;
			}
		}

		ExtrasChestTuning tuning = GetCurrentExtrasChestTuning(chestModel);
		int mult = tuning._rarityMults[rarity];
		return xpBase * mult;
	}

	/// <summary>
	/// Returns the number of coins that awarded iff the hero is already maxed.
	/// </summary>
	public double GetMaxedHeroesCoinReward(HeroRarity rarity, float xpAmount) {
		// An unlisted rarity yields 0 coins, which are still credited and tracked.
		double reward = 0.0d;
		// Make sure that we are protected from a rarity that is not listed, which could in the future happen if a designer added a new rarity and did not update this
		if ((int)rarity < _maxedHeroesExpToCoinsConversion.Count) {
			reward = _maxedHeroesExpToCoinsConversion[(int)rarity];
			reward = reward * xpAmount;
		}
		Brain.instance._credits.AddCredits(reward, false, CreditBalanceModel.Giver.SlotMachineWin, 0d, false);

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.hero_collect)
		{
			action = "maxed_heroes_coins",
			sub2 = TrackingEventSub2.got_coins,
			coin_source = (ulong)reward,
		}, true);

		return reward;
	}

	public void GiveSeasonReward() {
		// Looks up the reward by season id minus one, not by the entry found through the time
		// window.
		Brain.instance._credits.AddCredits(_seasonData[_currentSeason - 1]._coinReward, false, CreditBalanceModel.Giver.SlotMachineWin, 0d, false);
		FC.Debug.Log("HeroCollectTuning.GiveSeasonReward: Season " + _currentSeason + " complete!");

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.hero_collect)
        {
            action = "season_completed",
            sub2 = TrackingEventSub2.got_coins,
            coin_source = (ulong)_seasonData[_currentSeason - 1]._coinReward,
        }, true);    
    }


	#region Supply Runs

	public SupplyRunReward GetSupplyRunReward(SupplyRunType type) {
		// Weighted random pick from the set for that run type.
		return _supplyRunRewards[(int) type].GetRandomItem();
	}

	#endregion

	#region Chests

	/// <summary>
	/// Converts a given drop to a random spread of contents
	/// </summary>
	public ChestContents RollContentsFromDrop(ChestDrop drop) {
		// The int overload of Random.Range excludes its upper bound, so every hero of the rarity
		// is a valid, equally likely index.
		int heroIndex = UnityEngine.Random.Range(0, _heroTuningsByRarity[drop._heroRarity].Count);
		int heroId = _heroTuningsByRarity[drop._heroRarity][heroIndex]._id;
		// XP is floored to a whole number, so ranges below 1 can roll 0 and the drop is later
		// discarded.
		float exp = Mathf.Floor(drop._expRange.GetRandomValue());
		KeyValuePair<int, float> heroAndExp = new KeyValuePair<int, float>(heroId, exp);
		int baseFuel = drop._fuelRange.GetRandomValue(true);

		return new ChestContents(heroAndExp, baseFuel);
	}

	/// <summary>
	/// Returns contents based upon the given available drops.
	/// </summary>
	public List<ChestContents> GetChestContents(ChestType type) {
		List<ChestContents> contents = new List<ChestContents>();

		// Get normal roll contents
		int dropCount = _dropsPerChestType[(int)type];
		for (int i = 0; i < dropCount; i++) {
			ChestDrop drop = _chestDropWeights[CurrentSeason - 1][(int)type][i].GetRandomItem();
			contents.Add(RollContentsFromDrop(drop));
		}

		int totalBaseFuel = 0;
		// Iterates backwards so RemoveAt does not shift unvisited items. Drops with no XP are
		// removed and their fuel is not counted.
		for (int i = contents.Count-1; i >= 0; i--) {
			if (contents[i]._heroAndExp.Value <= 0.0f) {
				contents.RemoveAt(i);
				FC.Debug.Log("Empty drop removed from chest");
			}
            else
            {
                totalBaseFuel += contents[i]._baseFuel;
            }
		}

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.hero_collect)
        {
            action = "base-fuel-from-chest",
            sub3 = type.ToString(),
            fuel_source = (ulong)totalBaseFuel,
        },
        true);

		return contents;
	}

	public double GetTotalRewardForRarity(HeroRarity rarity) {
		double[] rewardPerLevel = _goldPerLevelForRarity[CurrentSeason - 1][rarity];
		double reward = 0.0d;

		for (int i = 0, iMax = rewardPerLevel.Length; i < iMax; i++) {
			reward += GetCoinRewardForLevel(CurrentSeason - 1, rarity, i);
		}
		return reward;
	}

	/// <summary>
	/// Registers the bag before filling it. A missing table returns null and caches nothing, so the
	/// lookup is retried on the next call.
	/// </summary>
	WeightedItems<ChestType> CreateDropTableShuffleBag(string dropTableName) {
		WeightedItems<ChestType> dropTableShuffleBag = new WeightedItems<ChestType>();

		List<uint> dropTable;
		if (!_dropTables.TryGetValue(dropTableName, out dropTable)) {
			FC.Debug.LogError("HeroCollectDataCollector.CreateDropTableShuffleBag: No drop table for name: " + dropTableName);
			return null;
		}
		_shuffleBags.Add(dropTableName, dropTableShuffleBag);

		for (int i = 0, iMax = dropTable.Count; i < iMax; i++) {
			dropTableShuffleBag.Add((ChestType)i, dropTable[i]);
		}
		return dropTableShuffleBag;
	}

	/// <summary>
	/// A null or empty name falls back to "default". Returns null when the table cannot be built,
	/// and an empty list when count is 0.
	/// </summary>
	public List<ChestType> GetRandomChests(int count, string dropTable = "default") {
		if (String.IsNullOrEmpty(dropTable)) {
			dropTable = "default";
		}

		WeightedItems<ChestType> weightedDropTableShuffleBagForItem;
		if (!_shuffleBags.TryGetValue(dropTable, out weightedDropTableShuffleBagForItem)) {
			weightedDropTableShuffleBagForItem = CreateDropTableShuffleBag(dropTable);
			if (weightedDropTableShuffleBagForItem == null) {
				FC.Debug.LogError("CardManagerModel.GetRandomCards: Something is wrong with drop table: " + dropTable + ", cannot get cards.");
				return null;
			}
		}

		List<ChestType> chosenCards = new List<ChestType>();
		for (int i = 0; i < count; i++) {
			chosenCards.Add(weightedDropTableShuffleBagForItem.GetRandomItem());
		}
		return chosenCards;
	}

	public bool HasDropTable(string dropTable) {
		return _dropTables != null && _dropTables.ContainsKey(dropTable);
	}
	#endregion


	#region Chest Grants

	/// <summary>
	/// Each _spinChestDropData pair holds a chest count (Key) and a drop table name (Value). It
	/// returns false, with an empty list, when the bet has no config or the chance roll fails.
	/// </summary>
	public bool CheckForRandomSpinChests(double betAmount, out List<ChestType> chests) {
		chests = new List<ChestType>();
		SpinChestDropConfig config;
		if (_spinChestGrantConfigsPerBet.TryGetValue(betAmount, out config)) {
			if (_forceRandomSpinChest || UnityEngine.Random.value < config._spinChestChance) {
				_forceRandomSpinChest = false;
				for (int i = 0, iMax = config._spinChestDropData.Count; i < iMax; i++) {
					chests.AddRange(GetRandomChests(config._spinChestDropData[i].Key, config._spinChestDropData[i].Value));
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Always returns false with an empty list.
	/// </summary>
	public bool CheckForTutorialOrLevelUpChests(out List<ChestType> chests) {
		chests = new List<ChestType>();

		return false;
	}
	#endregion

	#region Event handlers

	/// <summary>
	/// Only records the level; nothing else runs here.
	/// </summary>
	void OnQuestCompleteLevelUp(int level) {
		_playerNewLevel = level;
		_gotPlayerLevelUp = true;
	}

	#endregion

	public Sprite GetChestSprite(ChestType type) {
		int typeInt = (int) type;
		// Chest types beyond the sprite array log an error and yield null.
		if (typeInt >= _chestSprites.Length) {
			FC.Debug.LogError("HeroCollectTuning.GetChestSprite: No sprite for chest type: " + type);
			return null;
		}
		return _chestSprites[typeInt];
	}

	#region S3 Download Utility
	/// <summary>
	/// Skips files already downloaded. Otherwise it queues a background texture download whose
	/// success callback only logs.
	/// </summary>
	static void BackgroundDownloadSprite(string fileName) {
		if (!DownloadManager.instance.IsFileDownloaded(fileName)) {
			DownloadRequestCallbackGroup dlRequestCallbackGroup = new DownloadRequestCallbackGroup();
			dlRequestCallbackGroup._successCb = BackgroundDownloadSuccess;
			DownloadManager.instance.DownloadFile(fileName, DownloadRequestSource.CollectibleCards, dlRequestCallbackGroup, DownloadFlags.Texture | DownloadFlags.Background, null, false, 0, null);
		}
	}

	/// <summary>
	/// Logs the finished file name and returns true.
	/// </summary>
	static bool BackgroundDownloadSuccess(DownloadRequest request) {
		FC.Debug.Log("HeroCollectTuning.BackgroundDownloadSuccess: Finished downloading " + request._filename);

		return true;
	}
	#endregion
}
