using System;
using System.Collections.Generic;
using FC;
using UnityEngine;
using Debug = FC.Debug;

[CreateAssetMenu]
public class HeroCollectPersistedData : ScriptableObject
{
	public const string FREE_CHEST_DROP_TABLE_NAME = "dailyfree";
	public const string TUTORIAL_CHEST_DROP_TABLE_NAME = "silver";
	public HeroCollectTuning _tuning;
	public Dictionary<int, HeroModel> _ownedHeroes;
	public ExtrasChestModel _extrasChestModel;
	public FreeChestModel _freeChestModel;
	public List<SupplyRunModel> _supplyRunModels;
	public PersistedData _pd;
	[HideInInspector] public int _currentFuel;

	public event Action OnChestAdded;
	public event Action OnChestRemoved;
	public event Action OnFreeChestBecameAvailable;
	public event Action OnSupplyRunBecameComplete;
	public event Action OnSupplyRunCollected;
	public event Action OnFuelModified;

	public bool IsLocked()
	{
		// Hero collect stays locked until the player's xp level reaches the tutorial level; the
		// cast truncates xpLevel before comparing, so a value of 4.9 against a tutorial level of 5
		// is still locked.
		return (int)_pd.xpLevel < _tuning._levelChestConfig._tutorialLevel;
	}

	public void EmitOnChestAdded()
	{
		if (OnChestAdded != null)
			OnChestAdded();
	}

	public void EmitOnChestRemoved()
	{
		if (OnChestRemoved != null)
			OnChestRemoved();
	}

	public void EmitOnFreeChestBecameAvailable()
	{
		if (OnFreeChestBecameAvailable != null)
			OnFreeChestBecameAvailable();
	}

	public void EmitOnSupplyRunCollected()
	{
		if (OnSupplyRunCollected != null)
			OnSupplyRunCollected();
	}

	public void EmitOnSupplyRunBecameComplete()
	{
		if (OnSupplyRunBecameComplete != null)
			OnSupplyRunBecameComplete();
	}

	/// <summary>
	/// Always at least one slot; a VIP level index of 2 or higher adds one more, so the result is
	/// only ever 1 or 2.
	/// </summary>
	public int GetNumSupplyRunSlotsUnlocked()
	{
		// Our first slot is free to all players
		int numSlots = 1;

		// Check if we unlock a 2nd slot via VIP
		if (Brain.instance._vipManagerModel.GetCurrentVipLevelInfo()._levelIndex >= 2)
			numSlots += 1;

		return numSlots;
	}

	/// <summary>
	/// Adds some exp to a hero. If hero doesn't exist in persisted data, this creates an 'owned' hero model for them.
	/// </summary>
	/// <param name="id">Id of the hero in question.</param>
	/// <param name="exp">Exp to add to said hero.</param>
	/// <returns>Whether hero gained exp to the point where they leveled up.</returns>
	public bool AddExpForHero(int id, float exp, out bool seasonComplete)
	{
		#region LegacyFix
		// When _pd is unset it is taken from DataPersister and its hero list is replaced with an
		// empty list, so any hero list already stored there is cleared before this hero is added.
		if (_pd == null)
		{
			_pd = DataPersister.instance._data;
			_pd.heroCollectData = new List<HeroModel>();
		}
		#endregion

		bool leveledUp = false;

		// Initialize the owned heroes if needs be
		if (_ownedHeroes == null)
			_ownedHeroes = new Dictionary<int, HeroModel>();

		// If we don't have this hero, add them to the list of heroes
		if (!_ownedHeroes.ContainsKey(id))
		{
			// A new hero starts at level 0 with the given exp. Its level-up check result is not
			// kept, so the method returns false for a new hero even when that exp raises its
			// level.
			Debug.Log("New Hero: " + _tuning._tuningPerHero[id]._heroName + ", exp is: " + exp + ", level is: " + 0);
			// Add hero to our persisted data
			_ownedHeroes.Add(id, new HeroModel(id, exp, 0));
			// Check for level up with this new amount of exp
			_tuning.CheckForHeroLevelUp(_ownedHeroes[id]);
			// Make sure this hero is in the people we have unlocked
			_pd.heroCollectData.Add(_ownedHeroes[id]);
		}
		else
		{
			// Add to our exp
			_ownedHeroes[id]._exp += exp;
			// See if we leveled up
			leveledUp = _tuning.CheckForHeroLevelUp(_ownedHeroes[id]);
			if(leveledUp)
				Debug.Log("Got level up!");

			Debug.Log("Existing Hero: " + _tuning._tuningPerHero[id]._heroName + ", added exp is: " + exp + ", exp is: "
				+ _ownedHeroes[id]._exp + ", level is: " + _ownedHeroes[id]._level);
		}

		// Runs after every exp grant, including for heroes outside the current season, so season
		// completion is noticed on whichever grant finishes it.
		seasonComplete = CheckForSeasonComplete();

		return leveledUp;
	}

	/// <summary>
	/// Whether any owned hero is at max level.
	/// </summary>
	public bool HasHeroAtMaxLevel()
	{
		if (_ownedHeroes == null)
			return false;

		foreach (var vp in _ownedHeroes)
		{
			if (_tuning.IsHeroAtMaxLevel(vp.Value))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Adds exp for the extra chest system.
	/// </summary>
	/// <param name="xp">Amount of exp/progress to add.</param>
	/// <returns>Whether this extra chest is ready for collection.</returns>
	public bool AddExpForExtrasChest(float xp)
	{
		#region LegacyFix
		// Same pattern as in AddExpForHero: _pd is filled from DataPersister and its stored extras
		// chest data is replaced with a new model.
		if (_pd == null)
		{
			_pd = DataPersister.instance._data;
			_pd._extrasChestData = new ExtrasChestModel();
		}
		#endregion

		if (_extrasChestModel == null)
			_extrasChestModel = new ExtrasChestModel();
		_extrasChestModel._xpEarned += xp;

		bool earnedNewChest = _tuning.CheckForEarnedExtrasChest(_extrasChestModel);
		if (earnedNewChest)
		{
			// At most one chest becomes ready per call, however much xp was added, because the
			// tuning check returns a single bool.
			_extrasChestModel._readyToRedeem += 1;

			// Trigger any notifications we have for extra chest unlock
			EmitOnChestAdded();
			Debug.Log("Extras Chest ready to redeem. Extras Chests ready to collect = " + _extrasChestModel._readyToRedeem);
		}
		Debug.Log("Extra Chest Progress: Collected = " + _extrasChestModel._numCollected + " Cur Xp = " + _extrasChestModel._xpEarned);
		return earnedNewChest;
	}

	/// <summary>
	/// Redeems an extra chest from a win, adding randomly picked chest to inventory.
	/// </summary>
	/// <returns>ChestType that was yielded from extra chest redeem, null if no extra chests to redeem.</returns>
	public List<ChestType> RedeemExtrasChest()
	{
		// When nothing is ready the method returns null, not an empty list, so callers must check
		// for null.
		if (_extrasChestModel._readyToRedeem > 0)
		{
			_extrasChestModel._readyToRedeem -= 1;
			// Grant the chest
			List<ChestType> chestTypes = new List<ChestType>();
			// The shuffle bag comes from the extras tuning that matches the model's current
			// progress, so the chest odds change as more extras chests are collected.
			ChestType chestType = _tuning.GetCurrentExtrasChestTuning(_extrasChestModel)._shuffleBag.GetRandomItem();
			AddChest(chestType);
			chestTypes.Add(chestType);
			Debug.Log("Earned an Extra Chest! Extra chest became a " + chestType);

            var trackingEvent = new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.bonus_chest)
            {
                action = "extras_chest_redeemed",
                sub2 = TrackingEventSub2.collect_bonus,
                sub3 = "received " + chestType
            };
            TrackingEngine.UploadEvent(trackingEvent, true);

			return chestTypes;
		}
		return null;
	}

	/// <summary>
	/// Whether this player previously completed the current season.
	/// </summary>
	public bool PreviouslyCompletedCurrentSeason()
	{
		// Check current season completed
		if ( _pd.completedHeroCollectSeasons != null &&
			_pd.completedHeroCollectSeasons.Contains( _tuning.CurrentSeason ) )
		{
			return true;
		}
		return false;
	}

	// Meant to be used with "AddExpForHero" results, seeing as season hero grants are not known outside of this call, just that related to this season.
	private bool CheckForSeasonComplete()
	{
		// Check current season completed
		if (_pd.completedHeroCollectSeasons != null &&
			_pd.completedHeroCollectSeasons.Contains( _tuning.CurrentSeason))
		{
			// A season already recorded as complete returns false, so the season reward is paid at
			// most once per season.
			return false;
		}

		// Loop through all season heroes, fail if any are not owned or not max level
		for (int i = 0, num = _tuning._tuningPerHero.Count; i < num; ++i)
		{
			// The loop index is used as the hero id in the owned-hero lookup, so hero ids must
			// match their position in _tuningPerHero.
			HeroTuning tuning = _tuning._tuningPerHero[i];
			HeroModel model;
			_ownedHeroes.TryGetValue(i, out model);

			if (tuning._season == _tuning.CurrentSeason)
			{
				// Have not found this season hero
				if (model == null || !_tuning.IsHeroAtMaxLevel(model))
					return false;
			}
		}

		// Add current season to completed list
		if (_pd.completedHeroCollectSeasons == null)
			_pd.completedHeroCollectSeasons = new HashSet<int>();
		// The season is recorded as complete before the reward is given, so a later call that
		// comes back into this check sees it as done.
		_pd.completedHeroCollectSeasons.Add(_tuning.CurrentSeason);

		// Give season completion reward
		_tuning.GiveSeasonReward();

		return true;
	}

	/// <returns>Amount owned for the given ChestType</returns>
	public int GetChestCount(ChestType chestType)
	{
		int chestIndex = (int)chestType;
		// Types whose index lies beyond the stored list count as zero owned; the list only grows
		// when a chest of that type is added.
		if (_pd == null || _pd.ownedChestCounts == null || _pd.ownedChestCounts.Count < chestIndex + 1)
			return 0;
		return _pd.ownedChestCounts[chestIndex];
	}

	/// <summary>
	/// Whether we can open a chest on the hero collect screen.
	/// </summary>
	public bool HasChestsAvailable(out int totalChestsAvailable, bool includeFree = true, bool includeExtras = true, bool includesSupplyRuns = false)
	{
		totalChestsAvailable = 0;

		if (_pd.ownedChestCounts != null)
		{
			for (int i = 0; i < _pd.ownedChestCounts.Count; i++)
			{
				totalChestsAvailable += _pd.ownedChestCounts[i];
			}
		}

		// A free chest adds at most 1, while extras chests add every one ready to redeem.
		if (includeFree && _freeChestModel.IsFreeChestAvailable())
			totalChestsAvailable += 1;
		if (includeExtras && _extrasChestModel._readyToRedeem > 0)
			totalChestsAvailable += _extrasChestModel._readyToRedeem;

		// Supply runs are left out unless asked for; each finished run counts as one chest even
		// though it is only paid out after the wheel spin.
		if (includesSupplyRuns)
		{
			for (int i = 0; i < _supplyRunModels.Count; ++i)
			{
				// Each completed Supply Run slot will provide a chest after the wheel is spun in the CB
				if (_supplyRunModels[i].SupplyRunComplete())
					totalChestsAvailable += 1;
			}
		}

		return totalChestsAvailable > 0;
	}

	/// <summary>
	/// Redeems a single free chest from the free bucket.
	/// </summary>
	/// <returns>ChestType redeemed, null if no free chests were available for redeem.</returns>
	public List<ChestType> RedeemFreeChest(bool isTutorial = false)
	{
		if (_freeChestModel.IsFreeChestAvailable())
		{
			// The collect time goes into both the model and the persisted data so the cooldown is
			// kept across sessions; the next availability is one _timeBetweenCollects later.
			_freeChestModel._timeLastCollected = _pd._freeChestLastCollect = ServerTimeManager.instance.GetServerTimeUtcNow(false);
			_freeChestModel._timeNextAvailable = _freeChestModel._timeLastCollected + _freeChestModel._timeBetweenCollects;
			// Called again after the times have moved forward; its return value is ignored.
			_freeChestModel.IsFreeChestAvailable();

			// Apart from the drop table name, the tutorial and normal branches do the same thing.
			if(isTutorial)
			{
				// Drop a chest from the tutorial table
				List<ChestType> chests = _tuning.GetRandomChests(1, TUTORIAL_CHEST_DROP_TABLE_NAME);
				AddChest(chests[0]);
				Debug.Log("Free Chest Redeemed! Free chest became a " + chests[0]);

                var trackingEvent = new TrackingEvent(TrackingEventCategory.free, TrackingEventType.bonus_chest)
                {
                    action = "free_chest_redeemed",
                    sub2 = TrackingEventSub2.collect_daily,
                    sub3 = "received " + chests[0]
                };
                TrackingEngine.UploadEvent(trackingEvent, true);

                return chests;
			}
			else
			{
				// Normal free chest redeem
				List<ChestType> chests = _tuning.GetRandomChests(1, FREE_CHEST_DROP_TABLE_NAME);
				AddChest(chests[0]);
				Debug.Log("Free Chest Redeemed! Free chest became a " + chests[0]);

                var trackingEvent = new TrackingEvent(TrackingEventCategory.free, TrackingEventType.bonus_chest)
                {
                    action = "free_chest_redeemed",
                    sub2 = TrackingEventSub2.collect_daily,
                    sub3 = "received " + chests[0]
                };
                TrackingEngine.UploadEvent(trackingEvent, true);

                return chests;
			}
		}
		return null;
	}

	/// <summary>
	/// Adds a chest to the player's hero collect inventory.
	/// </summary>
	public void AddChest(ChestType chestType)
	{
		AddChest(chestType, 1);
	}

	/// <summary>
	/// Adds multiple chests to the player's hero collect inventory.
	/// </summary>
	public void AddChest(List<ChestType> chests)
	{
		for (int i = 0, num = chests.Count; i < num; ++i)
		{
			AddChest(chests[i], 1);
		}
	}

	/// <summary>
	/// Adds multiple chests to the player's hero collect inventory.
	/// </summary>
	public void AddChest(ChestType chestType, int amount)
	{
		#region LegacyFix
		// Same pattern as the other methods: _pd comes from DataPersister and its chest counts are
		// reset to an empty list.
		if (_pd == null)
		{
			// Populate data from the HeroCollectData in datapersister.
			_pd = DataPersister.instance._data;
			_pd.ownedChestCounts =  new List<int>();
		}
		if(_pd.ownedChestCounts == null)
			_pd.ownedChestCounts = new List<int>();
		#endregion

		int chestIndex = (int)chestType;

		//Fill list spaces until the incoming chest count has a spot.
		while (_pd.ownedChestCounts.Count < chestIndex + 1)
			_pd.ownedChestCounts.Add(0);

		// The amount is not checked, so a negative amount lowers the count.
		_pd.ownedChestCounts[chestIndex] += amount;

		Debug.Log("HeroCollectPersistedData.AddChest: Current chest count for type " + chestType + " is " + _pd.ownedChestCounts[chestIndex]);

		EmitOnChestAdded();
	}

	/// <summary>
	/// Removes owned chests of the given type, if we have any.
	/// </summary>
	public void RemoveChest(ChestType chestType, int amount = 1)
	{
		int chestIndex = (int)chestType;
		// Only a zero or missing count is rejected; the amount is not compared with the count, so
		// removing 3 from 1 leaves -2.
		if (_pd.ownedChestCounts == null || _pd.ownedChestCounts.Count <= chestIndex ||  _pd.ownedChestCounts[chestIndex] == 0)
		{
			Debug.LogError("HeroCollectPersistedData.RemoveChest: No owned chest of type: " + chestType);
			return;
		}

		_pd.ownedChestCounts[chestIndex] -= amount;
		EmitOnChestRemoved();
		Debug.Log("HeroCollectPersistedData.RemoveChest: Current chest count for type " + chestType + " is " + _pd.ownedChestCounts[chestIndex]);
	}

	#region SupplyRuns

	/// <summary>
	/// Adds a slot for a supply run.
	/// </summary>
	public void AddSupplyRunSlot()
	{
		// A new slot starts idle with hero id 0, while a collected run resets the hero id to -1.
		SupplyRunData data = new SupplyRunData();
		data._activeSupplyRun = false;
		data._activeRunType = 0;
		data._heroId = 0;

		// The data is added to the persisted list and the model wraps that same object, so changes
		// made through the model reach the saved data.
		_pd._supplyRunDataList.Add(data);

		SupplyRunModel model = new SupplyRunModel(data);
		model.Init();
		_supplyRunModels.Add(model);
	}

	/// <summary>
	/// Checks each supply run slot and returns bool if an available slot exists. Sets the availableModelIndex in the supplyRunModels list.
	/// </summary>
	public bool HasAvailableSupplyRunSlot(out int availableModelIndex)
	{
		// The first idle slot is chosen; the index stays -1 when every slot is busy.
		availableModelIndex = -1;
		for (int i = 0; i < _supplyRunModels.Count; i++)
		{
			if (!_supplyRunModels[i]._data._activeSupplyRun)
			{
				availableModelIndex = i;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks if the given supply run slot is available
	/// </summary>
	public bool IsSupplyRunSlotAvailable(int modelIndex)
	{
		// Only the upper bound is checked; a negative index is not guarded.
		if (modelIndex < _supplyRunModels.Count)
		{
			return !_supplyRunModels[modelIndex]._data._activeSupplyRun;
		}
		else return false;
	}

	/// <summary>
	/// Starts a supply run: assigns a hero and supply run type to the given slot and starts a supply run using
	/// the data specified in the SupplyRunCost tuning.
	/// </summary>
	public void StartSupplyRun(SupplyRunType type, int heroId, int modelIndex)
	{
		// _supplyRunCosts is indexed by the SupplyRunType value, so its order must follow the
		// enum.
		SupplyRunCost cost = _tuning._supplyRunCosts[(int)type];

		_supplyRunModels[modelIndex]._data._activeSupplyRun = true;
		_supplyRunModels[modelIndex]._data._activeRunType = (int)type;
		_supplyRunModels[modelIndex]._data._heroId = heroId;

		_supplyRunModels[modelIndex]._timeRunStarted = ServerTimeManager.instance.GetServerTimeUtcNow(false);
		// The end time is the server start time plus _duration hours; e.g. a duration of 1.5 ends
		// the run 90 minutes later.
		_supplyRunModels[modelIndex]._data._timeRunEnd = _supplyRunModels[modelIndex]._timeRunStarted + TimeSpan.FromHours(cost._duration);

		// Remove the fuel cost for the run
		ModFuel(-cost._fuelCost);

		Debug.Log("Started " + type + " Supply Run.");

        var trackingEvent = new TrackingEvent(TrackingEventCategory.play, TrackingEventType.supply_run)
        {
            action = "supply_run_started",
            sub3 = "run_type: " + type,
            fuel_sink = (ulong)cost._fuelCost
        };
        TrackingEngine.UploadEvent(trackingEvent, true);
    }

	/// <summary>
	/// Called when a supply run is finished and the user spins the wheel for a prize. Gives the player the coins of the winning card.
	/// </summary>
	public double GiveSupplyRunWheelRewards(SupplyRunType runType, SupplyRunWheelCard winningCard, int modelIndex)
	{
		double amount = winningCard._rewardAmount;

		// Give coins
		Brain.instance._credits.AddCredits(amount, false, CreditBalanceModel.Giver.SlotMachineWin, 0d, false);
		Debug.Log("Supply Run Rewarded " + amount + "Coins");

		// Clear supply run data and notify UI
		_supplyRunModels[modelIndex]._data._activeSupplyRun = false;
		_supplyRunModels[modelIndex]._data._heroId = -1;

		EmitOnSupplyRunCollected();

        var trackingEvent = new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.supply_run)
        {
            action = "supply_run_completed_wheel_spin",
            sub2 = TrackingEventSub2.got_coins,
            sub3 = runType.ToString(),
            coin_source = (ulong)amount
        };
        TrackingEngine.UploadEvent(trackingEvent, true);

        return amount;
	}

	/// <summary>
	/// Gets whether are not the given supply run type is unlocked or not.
	/// </summary>
	public bool IsSupplyRunUnlocked(SupplyRunType type)
	{
		bool unlocked = false;
		switch (type)
		{
			case SupplyRunType.Small:
				unlocked = true;
				break;
			// Medium needs at least one owned Rare or Epic hero at level 2 or higher.
			case SupplyRunType.Medium:

				// Check if previous unlock conditions are met
				foreach (KeyValuePair<int, HeroModel> kvp in _ownedHeroes)
				{
					HeroRarity rarity = _tuning._tuningPerHero[kvp.Key]._rarity;
					int level = kvp.Value._level;

					if (rarity == HeroRarity.Rare || rarity == HeroRarity.Epic)
					{
						if (level >= 2)
						{
							unlocked = true;
							break;
						}
					}
				}
				break;
			// Big needs an owned Epic hero at level 2 or higher; a Rare hero is not enough.
			case SupplyRunType.Big:
				// Check if previous unlock conditions are met
				foreach (KeyValuePair<int, HeroModel> kvp in _ownedHeroes)
				{
					HeroRarity rarity = _tuning._tuningPerHero[kvp.Key]._rarity;
					int level = kvp.Value._level;

					if (rarity == HeroRarity.Epic && level >= 2)
					{
						unlocked = true;
						break;
					}
				}
				break;
		}
		return unlocked;
	}

	public void ModFuel(int amount)
	{
		_currentFuel += amount;
		// Fuel never goes below 0; e.g. 5 fuel with a change of -8 leaves 0. There is no upper
		// limit.
		_currentFuel = _currentFuel < 0 ? 0 : _currentFuel;
		Debug.Log("Modified Fuel amount by " + amount + ". Current fuel is " + _currentFuel);

		// The value is mirrored into persisted data on every change so it is saved.
		_pd._currentFuel = _currentFuel;

		if (OnFuelModified != null)
			OnFuelModified();
	}
	#endregion
}
