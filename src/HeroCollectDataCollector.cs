/*
 * Turns downloaded tuning text into the tables on _tuningObject, and turns loaded save data into
 * the runtime models on _pdObject. Awake registers OnTuningDataLoaded and OnPersistedDataLoaded as
 * callbacks. Once both tuning and save data are in, Update checks the free chest and the first
 * supply run slot against server time and fires each completion event once per transition. Most
 * tuning sections are tab-separated rows split into lines, with 1-based season numbers stored at
 * list index season - 1. The persisted-data steps put their timer setup in further tuning
 * callbacks because it reads tuning values such as the free chest interval.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
public class HeroCollectDataCollector : MonoBehaviour
{
	/// <summary>
	/// Receives every parsed tuning table; each parse step replaces its collection rather than
	/// appending to an old one.
	/// </summary>
	public HeroCollectTuning _tuningObject;
	/// <summary>
	/// Holds the runtime models built from the save data, and is the object whose events Update
	/// fires.
	/// </summary>
	public HeroCollectPersistedData _pdObject;
	public HeroCollectTutorial _heroTutorial;

	public static HeroCollectDataCollector instance;

	private void Awake()
	{
		// A second copy destroys itself and registers none of the callbacks below.
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		else
		{
			instance = this;
		}

		// Only the first instance reaches these registrations, so each callback is attached once.
		TuningDataManager.instance.AddOnGotTuningDataCallback(OnTuningDataLoaded);
		DataPersister.instance.AddOnDataLoadedCallback(OnPersistedDataLoaded);
		Brain.instance._vipManagerModel._onVipLevelUp += OnVipLevelUp;
	}

	public void OnShowRewardComplete()
	{
		// With a slot machine present, the tutorial window waits until the machine is idle and
		// outside free spins; otherwise it opens at once. Both paths use ForceShow.
		if(HeroCollectTutorial.WillShowTutorial())
		{
			// Chicken dinner
			if(SlotMachine.instance != null)
			{
				HelperMethods.CallAfterCondition(() =>
				{
					// Show recruit modal
					WindowManager.instance.TryShowWindow(new WindowRequest(_heroTutorial.gameObject, "hero-collect-tutorial"), BusyBehaviour.ForceShow);
				},
				() =>
				{
					// Slot machine ready
					return SlotMachine.instance._state == SlotMachine.State.Idle && !SlotMachine.instance._inFreeSpinModeOrWonFreeSpins;
				});
			}
			// One pump chump
			else
			{
				// Show recruit modal
				WindowManager.instance.TryShowWindow(new WindowRequest(_heroTutorial.gameObject, "hero-collect-tutorial"), BusyBehaviour.ForceShow);
			}
		}
	}

	private void OnVipLevelUp(int levelDiff)
	{
		// Adds at most one slot per level-up call, whatever levelDiff is, so a jump of several VIP
		// levels may leave fewer slots than are unlocked.
		if (_pdObject._supplyRunModels.Count < _pdObject.GetNumSupplyRunSlotsUnlocked())
		{
			_pdObject.AddSupplyRunSlot();
			FC.Debug.Log("HeroCollectDataCollector:OnVipLevelUp - new supply run slot added. Supply Run Slots = " + _pdObject._supplyRunModels.Count + ", VipLevelIndex = " + Brain.instance._vipManagerModel.GetCurrentVipLevelInfo()._levelIndex);
		}
	}

	/// <summary>
	/// Both flags start true, so no event fires until Update has first seen the chest unavailable
	/// or the run in progress. After that, each event fires once when the state flips.
	/// </summary>
	bool _freeChestEventEmitted = true;
	bool _supplyRunEventEmitted = true;
	private void Update()
	{
		// Nothing runs until both tuning and save data have loaded, because the models read below
		// are built in those callbacks.
		if (TuningDataManager.instance._tuningDataDownloaded && DataPersister.instance._loadedData)
		{
			//if time available to free chest, process this event from Update()
			if (!_pdObject._freeChestModel.IsFreeChestAvailable())
			{
				_freeChestEventEmitted = false;
				// The countdown is refreshed every frame only while the chest is locked, so it
				// stops at its last value once the chest opens.
				_pdObject._freeChestModel._timeUntilAvailable = _pdObject._freeChestModel._timeNextAvailable - ServerTimeManager.instance.GetServerTimeUtcNow();
			}
			else if (!_freeChestEventEmitted)
			{
				_pdObject.EmitOnFreeChestBecameAvailable();
				_freeChestEventEmitted = true;
			}

			//if time for supply run complete, process this event from Update()
			if (_pdObject._supplyRunModels[0]._data._activeSupplyRun && !_pdObject._supplyRunModels[0].SupplyRunComplete())
			{
				_supplyRunEventEmitted = false;
			}
			else if (!_supplyRunEventEmitted)
			{
				_pdObject.EmitOnSupplyRunBecameComplete();
				_supplyRunEventEmitted = true;
			}
		}
	}

	private void OnTuningDataLoaded(TuningData data)
	{
		_tuningObject._tuningPerHero = new List<HeroTuning>();

		// Each hero row needs season, id and a rarity as digits, then a sprite word and a name
		// that runs to the end of the line. Rows that fail the pattern are skipped silently, and
		// the trailing carriage return is cut from the name.
		MatchCollection heroTuningMatches = Regex.Matches(data._hmht, @"(\d+)\t(\d+)\t(\d+)\t(\w+)\t(.+)", RegexOptions.None);
		foreach (Match m in heroTuningMatches)
		{
			HeroTuning tuning = new HeroTuning();
			int captureCount = 1;
			tuning._season = int.Parse(m.Groups[captureCount++].Value);
			tuning._id = int.Parse(m.Groups[captureCount++].Value);
			tuning._rarity = (HeroRarity)Enum.Parse(typeof(HeroRarity), m.Groups[captureCount++].Value);
			tuning._spriteName = m.Groups[captureCount++].Value;
			tuning._heroName = m.Groups[captureCount++].Value.Replace("\r", string.Empty);
			_tuningObject._tuningPerHero.Add(tuning);
		}


		//order the heroes by season and then ID
		_tuningObject._tuningPerHero = _tuningObject._tuningPerHero.OrderBy(hero => hero._season).ThenBy(hero => hero._id).ToList();

		//after ordering by season and id, order by rarity
		var orderedTuning = _tuningObject._tuningPerHero;
		// OrderBy is a stable sort, so within one rarity the season-then-id order from the line
		// above is kept.
		orderedTuning = orderedTuning.OrderBy(hero => hero._rarity).ToList();

		//construct list by rarity list
		_tuningObject._heroTuningsByRarity = new List<List<HeroTuning>>();
		for (var x = 0; x < orderedTuning.Count; x++)
		{
			int tuningRarity = (int)orderedTuning[x]._rarity;
			// A rarity bucket is created only when the rarity equals the current bucket count.
			// Rarities must therefore run from 0 with no gaps, or the index on the next line goes
			// past the end of the list.
			if (tuningRarity == _tuningObject._heroTuningsByRarity.Count)
			{
				_tuningObject._heroTuningsByRarity.Add(new List<HeroTuning>());
			}
			_tuningObject._heroTuningsByRarity[tuningRarity].Add(orderedTuning[x]);
		}

		//xp per level for rarity
		//Season -> Rarity -> [xp required per level]
		_tuningObject._xpPerLevelForRarity = new List<Dictionary<HeroRarity, float[]>>();
		// Each row is season, rarity, then one XP value per level. For example, "1\t2\t100\t250"
		// stores [100, 250] under rarity 2 in the dictionary at index 0.
		string[] lines = data._hmet.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
		for (int x = 0, count = lines.Length; x < count; x++)
		{
			string[] values = lines[x].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
			float[] xpPerLevels = new float[values.Length - 2];
			int season = int.Parse(values[0]);
			int rarity = int.Parse(values[1]);
			for (int i = 2, xpCount = values.Length; i < xpCount; i++)
			{
				xpPerLevels[i - 2] = float.Parse(values[i]);
			}

			// At most one season dictionary is added per row, so rows must list seasons 1, 2, 3…
			// in order. A skipped season leaves season - 1 out of range.
			if (_tuningObject._xpPerLevelForRarity.Count < season)
			{
				_tuningObject._xpPerLevelForRarity.Add(new Dictionary<HeroRarity, float[]>());
			}
			_tuningObject._xpPerLevelForRarity[season - 1].Add((HeroRarity)rarity, xpPerLevels);
		}

		//gold per level for rarity
		//Season -> Rarity -> [Gold per level]
		_tuningObject._goldPerLevelForRarity = new List<Dictionary<HeroRarity, double[]>>();
		// Same layout and season rules as the XP table, but the level values are gold amounts
		// parsed as double.
		lines = data._hmrt.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
		for(int x = 0, count = lines.Length; x < count; x++)
		{
			string[] values = lines[x].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
			double[] goldPerLevels = new double[values.Length - 2];
			int season = int.Parse(values[0]);
			int rarity = int.Parse(values[1]);
			for (int i = 2, goldsCount = values.Length; i < goldsCount; i++)
			{
				goldPerLevels[i - 2] = double.Parse(values[i]);
			}

			if(_tuningObject._goldPerLevelForRarity.Count < season)
			{
				_tuningObject._goldPerLevelForRarity.Add(new Dictionary<HeroRarity, double[]>());
			}
			_tuningObject._goldPerLevelForRarity[season - 1].Add((HeroRarity)rarity, goldPerLevels);
		}

		ParseDropTable(data._hmcd);
		ParseSpinChestGrantConfig(data._hmsc);
		ParseLevelChestGrantConfig(data._hmlc);
		ParseSeasonData(data._hmst);
		ParseExtrasChestTuningData(data._hmec);
		ParseSupplyRunCosts(data._hmsrc);
		ParseSupplyRunRewards(data._hmsrr);
		ParseMaxedHeroesCoinRewards(data._hmce);

		// The free chest interval is given in hours; for example, "4" becomes a four-hour
		// TimeSpan.
		_tuningObject._freeChestCollectTime = TimeSpan.FromHours(double.Parse(data._hmfc));

		// These caches come after season, supply-run and drop-table parsing and before chest
		// tuning, and chest-drop caching waits until chest tuning is parsed.
		_tuningObject.CacheCurrentSeason();
		_tuningObject.CacheMaxRewardsByRunType();

		ParseChestTuning(data._hmct);

		_tuningObject.CacheDropsPerChestType();

		ParseFuelPerLevelByRarity(data._hmrft);

		ParseAllSupplyRunWheelTunings(data);

	}

	/// <summary>
	/// Builds a nested table of season index, tier, drop count and weighted chest drops. Tier is
	/// 0-based and drop count is 1-based, stored at numDrops - 1. Each level grows by at most one
	/// entry per row, so rows must bring new seasons, tiers and drop counts in ascending order.
	/// </summary>
	void ParseChestTuning(string data)
	{
		_tuningObject._chestDropWeights = new List<List<List<WeightedItems<ChestDrop>>>>();
		// Empty lines are not removed here, so a trailing newline in the data reaches int.Parse as
		// an empty field.
		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.None);
		for (int x = 0; x < lines.Length; x++)
		{
			string[] values = lines[x].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.None);
			int index = 0;
			int tier = int.Parse(values[index++]);
			int numDrops = int.Parse(values[index++]);
			int season = int.Parse(values[index++]);
			int chestType = int.Parse(values[index++]);
			// Each row has nine columns: tier, drop count, season, chest type, a speed min/max
			// pair, a result min/max pair and a weight.
			FloatRange speed = new FloatRange(float.Parse(values[index++]), float.Parse(values[index++]));
			IntRange result = new IntRange(int.Parse(values[index++]), int.Parse(values[index++]));
			double weight = double.Parse(values[index++]);

			ChestDrop drop = new ChestDrop(chestType, speed, result);

			if (_tuningObject._chestDropWeights.Count < season)
			{
				_tuningObject._chestDropWeights.Add(new List<List<WeightedItems<ChestDrop>>>());
			}
			if (_tuningObject._chestDropWeights[season - 1].Count <= tier)
			{
				_tuningObject._chestDropWeights[season - 1].Add(new List<WeightedItems<ChestDrop>>());
			}
			if (_tuningObject._chestDropWeights[season - 1][tier].Count < numDrops)
			{
				_tuningObject._chestDropWeights[season - 1][tier].Add(new WeightedItems<ChestDrop>());
			}
			_tuningObject._chestDropWeights[season - 1][tier][numDrops - 1].Add(drop, weight);
		}
	}
	/// <summary>
	/// A row whose first cell is "DropRarity" names the columns. Each later row appends one uint
	/// per column to that column's list, matched by position, and ignores its own first cell.
	/// </summary>
	void ParseDropTable(string dropTable)
	{
		_tuningObject._dropTables = new Dictionary<string, List<uint>>();
		_tuningObject._shuffleBags = new Dictionary<string, WeightedItems<ChestType>>();
		List<string> rarityOrder = new List<string>();
		// Splits on '\n' only, unlike the other parsers, so a carriage return stays on the last
		// cell of each row.
		string[] lines = dropTable.Split('\n');
		for (int x = 0, l = lines.Length; x < l; x++)
		{
			string[] columns = lines[x].Split('\t');

			if (columns[0] == "DropRarity")
			{
				for (int i = 1, c = columns.Length; i < c; i++)
				{
					string rarity = columns[i];
					_tuningObject._dropTables.Add(rarity, new List<uint>());
					rarityOrder.Add(rarity);
				}
			}
			else
			{
				for (int i = 1, c = columns.Length; i < c; i++)
				{
					_tuningObject._dropTables[rarityOrder[i - 1]].Add(uint.Parse(columns[i]));
				}
			}
		}
	}
	void ParseSpinChestGrantConfig(string data)
	{
		_tuningObject._spinChestGrantConfigsPerBet = new Dictionary<double, SpinChestDropConfig>();

		// Each match is an integer minimum bet, a signed decimal chance parsed with the invariant
		// culture, and a drop spec without whitespace. The result is keyed by minimum bet, so a
		// repeated bet makes Dictionary.Add throw.
		MatchCollection spinChestMatches = Regex.Matches(data, @"(\d+)\t([-+]?[0-9]*\.?[0-9]+)\t(\S+)", RegexOptions.None);
		foreach (Match m in spinChestMatches)
		{
			SpinChestDropConfig config = new SpinChestDropConfig();
			int captureCount = 1;

			double minBet = double.Parse(m.Groups[captureCount++].Value);
			config._spinChestChance = float.Parse(m.Groups[captureCount++].Value, System.Globalization.CultureInfo.InvariantCulture);
			config._spinChestDropData = ParseDropTablesAndCounts(m.Groups[captureCount++].Value);

			_tuningObject._spinChestGrantConfigsPerBet.Add(minBet, config);
		}
	}
	void ParseLevelChestGrantConfig(string data)
	{
		_tuningObject._levelChestConfig = new LevelChestGrantConfig();

		int index = 0;
		// Expects a single row: the tutorial level, then a drop spec in the format read by
		// ParseDropTablesAndCounts.
		string[] values = data.Split('\t');
		_tuningObject._levelChestConfig._tutorialLevel = int.Parse(values[index++]);
		_tuningObject._levelChestConfig._tutorialDropData = ParseDropTablesAndCounts(values[index++]);
		// Init is called here, so it runs after season data and before the remaining sections are
		// parsed.
		_tuningObject.Init();
	}
	/// <summary>
	/// Reads a drop spec into (count, table) pairs. "2-A|1-B" gives (2,"A"), (1,"B"); "3-A" gives
	/// (3,"A"); "A" gives (1,"A"). Anything after a second '-' in a piece is dropped.
	/// </summary>
	List<KeyValuePair<int, string>> ParseDropTablesAndCounts(string rawData)
	{
		List<KeyValuePair<int, string>> dropData = new List<KeyValuePair<int, string>>();
		string[] dropDataTokens = rawData.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
		if (dropDataTokens.Length > 1) //multiple drop counts and types defined
		{
			for (int i = 0, c = dropDataTokens.Length; i < c; i++)
			{
				string[] tokens = dropDataTokens[i].Split('-');
				dropData.Add(new KeyValuePair<int, string>(int.Parse(tokens[0]), tokens[1]));
			}
		}
		else //either one drop count and multiple types defined, or one drop count and one type defined
		{
			dropDataTokens = rawData.Split('-');
			if (dropDataTokens.Length > 1)
			{
				//one drop count and one type defined
				dropData.Add(new KeyValuePair<int, string>(int.Parse(dropDataTokens[0]), dropDataTokens[1]));
			}
			else
			{
				//one drop count and multiple types defined
				dropData.Add(new KeyValuePair<int, string>(1, rawData));
			}
		}

		return dropData;
	}

	void ParseSeasonData(string data)
	{
		_tuningObject._seasonData = new List<HeroCollectSeasonConfig>();
		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
		for (int x = 0, count = lines.Length; x < count; x++)
		{
			string[] values = lines[x].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
			HeroCollectSeasonConfig seasonData = new HeroCollectSeasonConfig();

			int index = 0;
			seasonData._seasonId = int.Parse(values[index++]);
			// The start and end times are read by DateTime.Parse, so their meaning depends on the
			// current culture and on whether the text carries a time zone.
			seasonData._seasonStartTime = DateTime.Parse(values[index++]);
			seasonData._seasonEndTime = DateTime.Parse(values[index++]);
			seasonData._logoFileName = values[index++];
			seasonData._bgFileName = values[index++];
			seasonData._coinReward = double.Parse(values[index++]);

			_tuningObject._seasonData.Add(seasonData);
		}
	}

	/// <summary>
	/// Same season-then-rarity layout as the XP table, with integer fuel amounts per level.
	/// </summary>
	void ParseFuelPerLevelByRarity(string data)
	{
		_tuningObject._fuelPerLevelForRarity = new List<Dictionary<HeroRarity, int[]>>();

		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
		for (int x = 0, count = lines.Length; x < count; x++)
		{
			string[] values = lines[x].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
			int[] fuelPerLevels = new int[values.Length - 2];

			int season = int.Parse(values[0]);
			int rarity = int.Parse(values[1]);

			for (int i = 2, fuelCount = values.Length; i < fuelCount; i++)
			{
				fuelPerLevels[i - 2] = int.Parse(values[i]);
			}

			if (_tuningObject._fuelPerLevelForRarity.Count < season)
			{
				_tuningObject._fuelPerLevelForRarity.Add(new Dictionary<HeroRarity, int[]>());
			}

			_tuningObject._fuelPerLevelForRarity[season - 1].Add((HeroRarity)rarity, fuelPerLevels);
		}
	}

	void ParseExtrasChestTuningData(string data)
	{
		_tuningObject._extrasChestTuningsBySeason = new List<List<ExtrasChestTuning>>();

		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.None);
		for (int i = 0; i < lines.Length; i++)
		{
			string[] fields = lines[i].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.None);
			ExtrasChestTuning ecTuning = new ExtrasChestTuning();

			int fieldCount = 0;
			int season = ecTuning._seasonId = int.Parse(fields[fieldCount++]);
			ecTuning._collectionNum = int.Parse(fields[fieldCount++]);
			ecTuning._xpNeeded = float.Parse(fields[fieldCount++]);
			// Columns are season, collection number, XP needed, three rarity multipliers and four
			// chest weights. That is ten fields; any extra fields are ignored.
			ecTuning._rarityMults = new int[] { int.Parse(fields[fieldCount++]), int.Parse(fields[fieldCount++]), int.Parse(fields[fieldCount++]) };
			double[] chestWeights = new double[4] { double.Parse(fields[fieldCount++]), double.Parse(fields[fieldCount++]), double.Parse(fields[fieldCount++]), double.Parse(fields[fieldCount++]) };
			ecTuning._shuffleBag = new WeightedItems<ChestType>();
			for (int x = 0; x < chestWeights.Length; ++x)
			{
				// The four weights map by position to ChestType values 0 to 3.
				ecTuning._shuffleBag.Add((ChestType)x, chestWeights[x]);
			}

			if (_tuningObject._extrasChestTuningsBySeason.Count < season)
			{
				_tuningObject._extrasChestTuningsBySeason.Add(new List<ExtrasChestTuning>());
			}

			_tuningObject._extrasChestTuningsBySeason[season - 1].Add(ecTuning);
		}
	}

	void ParseSupplyRunCosts(string data)
	{
		//RunTypeId (Quick, Regular, Epic), FuelCost, Duration, JackpotAmount, GenericAddAmount
		_tuningObject._supplyRunCosts = new List<SupplyRunCost>();
		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.None);
		for (int x = 0; x < lines.Length; x++)
		{
			string[] values = lines[x].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.None);
			SupplyRunCost supplyRunCostRow = new SupplyRunCost();

			int index = 0;
			// Run type ids in the data start at 1, while the enum starts at 0, hence the - 1.
			supplyRunCostRow._runType = (SupplyRunType)(int.Parse(values[index++]) - 1);
			supplyRunCostRow._fuelCost = int.Parse(values[index++]);
			supplyRunCostRow._duration = double.Parse(values[index++]);
			supplyRunCostRow._jackpotAmount = double.Parse(values[index++]);
			supplyRunCostRow._genericAdditive = double.Parse(values[index++]);
			_tuningObject._supplyRunCosts.Add(supplyRunCostRow);
		}
	}
	void ParseSupplyRunRewards(string data)
	{
		//RunTypeId (Quick, Regular, Epic), Weight, CoinUnits, ChestType3, ChestType2, ChestType1
		_tuningObject._supplyRunRewards = new List<WeightedItems<SupplyRunReward>>();
		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.None);
		for (int x = 0; x < lines.Length; x++)
		{
			string[] values = lines[x].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.None);
			SupplyRunReward supplyRunRewardRow = new SupplyRunReward();

			int index = 0;
			int runType = int.Parse(values[index++]) - 1;
			supplyRunRewardRow._type = (SupplyRunType)runType;
			float itemWeight = float.Parse(values[index++]);
			supplyRunRewardRow._coinReward = double.Parse(values[index++]);

			supplyRunRewardRow._chestShuffleBag = new WeightedItems<ChestType>();
			supplyRunRewardRow._totalChestDropChance = 0d;
			// Every column after the coin reward is a chest weight, keyed by its offset: the first
			// becomes ChestType 0. For example, weights 5, 3, 2 give a total drop chance of 10.
			for (int i = index; i < values.Length; i++)
			{
				ChestType chestType = (ChestType)(i - index);
				double chestWeight = double.Parse(values[i]);
				supplyRunRewardRow._chestShuffleBag.Add(chestType, chestWeight);
				supplyRunRewardRow._totalChestDropChance += chestWeight;
			}

			// A new weighted list is added only when the run type equals the list count. Rows must
			// be grouped by run type in ascending order from id 1, or the index below fails.
			if (_tuningObject._supplyRunRewards.Count == runType) //if it is the next run type, create new list to go into
			{
				_tuningObject._supplyRunRewards.Add(new WeightedItems<SupplyRunReward>());
			}

			_tuningObject._supplyRunRewards[runType].Add(supplyRunRewardRow, itemWeight);
		}
	}

	/// <summary>
	/// Each line is a weight followed by a value, kept in file order.
	/// </summary>
	List<KeyValuePair<double, double>> ParseIndividualSupplyRunWheelTuning(string data)
	{
		List<KeyValuePair<double, double>> tuneRow = new List<KeyValuePair<double, double>>();

		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.None);
		for (int x = 0; x < lines.Length; x++)
		{
			string[] values = lines[x].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.None);
			int index = 0;
			double weight = double.Parse(values[index++]);
			double value = double.Parse(values[index++]);
			tuneRow.Add(new KeyValuePair<double, double>(weight, value));
		}
		return tuneRow;
	}

	void ParseAllSupplyRunWheelTunings(TuningData data)
	{
		_tuningObject._supplyRunWheelTunings = new List<List<KeyValuePair<double, double>>>();
		// The position of each list is the run type: _hmwc at 0, _hmwr at 1, _hmwe at 2.
		_tuningObject._supplyRunWheelTunings.Add(ParseIndividualSupplyRunWheelTuning(data._hmwc));
		_tuningObject._supplyRunWheelTunings.Add(ParseIndividualSupplyRunWheelTuning(data._hmwr));
		_tuningObject._supplyRunWheelTunings.Add(ParseIndividualSupplyRunWheelTuning(data._hmwe));
	}

	void ParseMaxedHeroesCoinRewards(string data)
	{
		_tuningObject._maxedHeroesExpToCoinsConversion = new List<double>();
		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.None);
		for (int lineCount = 0; lineCount < lines.Length; lineCount++)
		{
			string[] columns = lines[lineCount].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.None);

			int tokenIndex = 0;
			int heroSeason = int.Parse(columns[tokenIndex++]);
			double coins = double.Parse(columns[tokenIndex++]);
			// Coin amounts are stored by row order, so the row for season n must be row n for list
			// index n - 1 to line up.
			_tuningObject._maxedHeroesExpToCoinsConversion.Add(coins);
		}
	}

	private void OnPersistedDataLoaded(PersistedData data)
	{
		InitializeHeroCollectData(data);
		InitializeExtrasChestData(data);
		InitializeFreeChestData(data);
		InitializeSupplyRunData(data);
		// _pd is set only after every model has been built from this same save object.
		_pdObject._pd = data;
	}

	void InitializeExtrasChestData(PersistedData data)
	{
		// Saves without this data start a fresh record tied to the season cached from tuning.
		if (data._extrasChestData == null)
		{
			data._extrasChestData = new ExtrasChestModel();
			data._extrasChestData._seasonId = _tuningObject.CurrentSeason;
		}

		_pdObject._extrasChestModel = data._extrasChestData;
	}
	void InitializeFreeChestData(PersistedData data)
	{
		// The model copies only the last collect time; the next-available time is worked out later
		// in Init.
		FreeChestModel freeChestModel = new FreeChestModel();
		freeChestModel._timeLastCollected = data._freeChestLastCollect;
		_pdObject._freeChestModel = freeChestModel;

		// Init needs the collect interval from tuning, so both are set inside this callback. Init
		// runs its body only once, so later invocations do not move the timer.
		TuningDataManager.instance.AddOnGotTuningDataCallback((TuningData tuningData) =>
		{
			_pdObject._freeChestModel._timeBetweenCollects = _tuningObject._freeChestCollectTime;
			_pdObject._freeChestModel.Init();
		});
	}
	void InitializeSupplyRunData(PersistedData data)
	{
		//check for old save data and convert to data list at index 0
		if (data._supplyRunDataList == null)
		{
			data._supplyRunDataList = new List<SupplyRunData>();
			SupplyRunData tmp0 = new SupplyRunData();
			if (data._supplyRunData != null)
			{
				// Fuel moves from the legacy record to the top-level field, and clearing the
				// legacy record stops this copy from happening again.
				data._currentFuel = data._supplyRunData._curFuel;
				tmp0._timeRunEnd = data._supplyRunData._timeRunEnd;
				tmp0._activeSupplyRun = data._supplyRunData._activeSupplyRun;
				tmp0._activeRunType = data._supplyRunData._activeRunType;
				tmp0._heroId = data._supplyRunData._heroId;
				data._supplyRunData = null;
			}
			else
			{
				tmp0._activeSupplyRun = false;
				tmp0._activeRunType = 0;
				tmp0._heroId = 0;
			}
			data._supplyRunDataList.Add(tmp0);
		}

		_pdObject._currentFuel = data._currentFuel;
		_pdObject._supplyRunModels = new List<SupplyRunModel>();
		for (int x = 0; x < data._supplyRunDataList.Count; x++)
		{
			// Each model wraps the list entry itself rather than a copy, so model changes are
			// written back into the save data.
			_pdObject._supplyRunModels.Add(new SupplyRunModel(data._supplyRunDataList[x]));
		}
		TuningDataManager.instance.AddOnGotTuningDataCallback((TuningData tuningData) =>
		{
			// Fills in any slots unlocked while the save had fewer, then initialises every slot;
			// Init skips slots already initialised.
			while (_pdObject._supplyRunModels.Count < _pdObject.GetNumSupplyRunSlotsUnlocked())
			{
				_pdObject.AddSupplyRunSlot();
			}
			for (int i = 0; i < _pdObject._supplyRunModels.Count; i++)
			{
				_pdObject._supplyRunModels[i].Init();
			}
		});
	}
	void InitializeHeroCollectData(PersistedData data)
	{
		if (data.heroCollectData == null)
		{
			data.heroCollectData = new List<HeroModel>();
		}

		_pdObject._ownedHeroes = new Dictionary<int, HeroModel>();

		for (int x = 0, count = data.heroCollectData.Count; x < count; x++)
		{
			// Heroes are keyed by id, so two saved entries with the same id make Dictionary.Add
			// throw.
			_pdObject._ownedHeroes.Add(data.heroCollectData[x]._id, data.heroCollectData[x]);
		}
	}
}
