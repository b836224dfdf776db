using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trophy cards: the card and trophy lists, the drop tables cards are drawn from, and the
/// player's collection (DataPersister _collectedCards: card number -> copies owned). Cards come
/// from spins, level-ups, quests, gifts and star chests; owning every card of a trophy completes
/// it, and completing every trophy of the season completes the season.
///
/// Tuning (TuningData, tab-separated rows): _tcc cards (CollectableCard.Parse), _tct trophies
/// (Trophy.Parse), _tcd drop tables (name, then the weight of each star count from 1 up), _tcs
/// settings (key, value).
/// </summary>
public static class CardManagerModel
{
	private const string KEY_STAR_CHESTS_OPENED = "tc_starChestsOpened";
	private const string KEY_TUTORIAL_GIVEN = "tc_tutorialGiven";
	private const string KEY_LAST_LEVEL = "tc_lastLevel";
	private const string KEY_LAST_SPIN_ROLL = "tc_lastSpinRoll";

	public static Dictionary<int, CollectableCard> AllCards { get; private set; }
	public static List<Trophy> AllTrophies { get; private set; }

	/// <summary>
	/// The cards of the grant not yet shown, in the order they were drawn.
	/// </summary>
	public static List<CollectableCard> LastCardGrant { get; private set; }

	/// <summary>
	/// Numbers of cards in LastCardGrant the player did not own before.
	/// </summary>
	public static HashSet<int> NewCards { get; private set; }

	public static List<Trophy> LastTrophiesCompleted { get; private set; }

	/// <summary>
	/// Set when the last trophy of the season is completed; the grant window clears it once the
	/// season screen has been shown.
	/// </summary>
	public static bool _justCompletedSeason;

	public static int LastStarChestStarsNeeded { get; private set; }

	private static Dictionary<string, int[]> _dropTables = new Dictionary<string, int[]>();
	private static Dictionary<string, string> _settings = new Dictionary<string, string>();
	private static bool _initialized;
	private static bool _gotRandomSpinCards;
	private static bool _gotTutorialCards;
	private static double _tutorialSpin;

	static CardManagerModel()
	{
		AllCards = new Dictionary<int, CollectableCard>();
		AllTrophies = new List<Trophy>();
		LastCardGrant = new List<CollectableCard>();
		NewCards = new HashSet<int>();
		LastTrophiesCompleted = new List<Trophy>();
	}

	public static void Init()
	{
		if (_initialized)
		{
			return;
		}
		_initialized = true;
		TuningDataManager.instance.AddOnGotTuningDataCallback(OnGotTuningData);
	}

	private static void OnGotTuningData(TuningData tuningData)
	{
		var cards = new Dictionary<int, CollectableCard>();
		foreach (var line in SplitLines(tuningData._tcc))
		{
			var card = CollectableCard.Parse(line);
			if (card != null)
			{
				cards[card.Number] = card;
			}
		}

		var trophies = new List<Trophy>();
		foreach (var line in SplitLines(tuningData._tct))
		{
			var trophy = Trophy.Parse(line);
			if (trophy != null)
			{
				trophies.Add(trophy);
			}
		}

		var dropTables = new Dictionary<string, int[]>();
		foreach (var line in SplitLines(tuningData._tcd))
		{
			var tokens = line.Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
			int[] weights = new int[tokens.Length - 1];
			bool ok = tokens.Length > 1;
			for (int i = 1; i < tokens.Length && ok; i++)
			{
				ok = int.TryParse(tokens[i], out weights[i - 1]);
			}
			if (ok)
			{
				dropTables[tokens[0]] = weights;
			}
			else
			{
				FC.Debug.LogError("CardManagerModel: invalid drop table: " + line);
			}
		}

		var settings = new Dictionary<string, string>();
		foreach (var line in SplitLines(tuningData._tcs))
		{
			var tokens = line.Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length >= 2)
			{
				settings[tokens[0]] = tokens[1];
			}
		}

		AllCards = cards;
		AllTrophies = trophies;
		_dropTables = dropTables;
		_settings = settings;
	}

	private static string[] SplitLines(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return new string[0];
		}
		var lines = new List<string>();
		foreach (var line in data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries))
		{
			if (!line.StartsWith("#"))
			{
				lines.Add(line);
			}
		}
		return lines.ToArray();
	}

	#region Settings

	private static int GetInt(string key, int defaultValue)
	{
		string value;
		int result;
		return _settings.TryGetValue(key, out value) && int.TryParse(value, out result) ? result : defaultValue;
	}

	private static double GetDouble(string key, double defaultValue)
	{
		string value;
		double result;
		return _settings.TryGetValue(key, out value) && double.TryParse(value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : defaultValue;
	}

	private static string GetString(string key, string defaultValue)
	{
		string value;
		return _settings.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static int CurrentSeason
	{
		get { return GetInt("season", 1); }
	}

	public static int UnlockLevel
	{
		get { return GetInt("unlockLevel", 1); }
	}

	/// <summary>
	/// Locked until the tuning has arrived and the player has reached the unlock level.
	/// </summary>
	public static bool IsLocked
	{
		get
		{
			return AllCards.Count == 0 || DataPersister.instance == null || DataPersister.instance._data == null
			       || (int)DataPersister.instance._data.xpLevel < UnlockLevel;
		}
	}

	/// <summary>
	/// Stars needed for the next star chest. starChestStars lists the cost of each chest in turn;
	/// the last entry repeats. "25,40,60" asks 25 stars, then 40, then 60 for every later one.
	/// </summary>
	public static int StarChestStarsNeeded
	{
		get
		{
			var costs = GetString("starChestStars", "25").Split(',');
			int index = Mathf.Min(GetStarChestsOpened(), costs.Length - 1);
			int cost;
			return int.TryParse(costs[index].Trim(), out cost) && cost > 0 ? cost : 25;
		}
	}

	public static int StarChestCardsRecieved
	{
		get { return GetInt("starChestCards", 3); }
	}

	public static string StarChestDropTable
	{
		get { return GetString("starChestDropTable", "starChest"); }
	}

	public static int StarChestSecondCardsRecieved
	{
		get { return GetInt("starChestSecondCards", 1); }
	}

	public static string StarChestSecondDropTable
	{
		get { return GetString("starChestSecondDropTable", "starChestBonus"); }
	}

	/// <summary>
	/// Coins a star chest pays once the season is complete and there are no cards left to win.
	/// </summary>
	public static double StarChestCoins
	{
		get { return GetDouble("starChestCoins", 0); }
	}

	public static double GetSeasonPrizeAmount()
	{
		return GetDouble("seasonPrize", 0);
	}

	#endregion

	#region Save

	private static PersistedData Data
	{
		get { return DataPersister.instance._data; }
	}

	private static int GetOwnedCount(int cardNumber)
	{
		int count;
		return Data._collectedCards.TryGetValue(cardNumber.ToString(), out count) ? count : 0;
	}

	private static int GetStarChestsOpened()
	{
		return Data.genericKeyValueCollection.GetIntOrDefault(KEY_STAR_CHESTS_OPENED, 0);
	}

	public static void UpdateStarChestsOpened(int numOpened)
	{
		LastStarChestStarsNeeded = StarChestStarsNeeded;
		Data.genericKeyValueCollection.SafeSet(KEY_STAR_CHESTS_OPENED, GetStarChestsOpened() + numOpened);
	}

	#endregion

	#region Trophies

	public static int GetTrophyProgress(Trophy trophy)
	{
		int owned = 0;
		for (int i = 0; i < trophy._requiredCards.Count; i++)
		{
			if (GetOwnedCount(trophy._requiredCards[i]) > 0)
			{
				owned++;
			}
		}
		return owned;
	}

	private static bool IsTrophyCompleted(Trophy trophy)
	{
		return trophy._requiredCards.Count > 0 && GetTrophyProgress(trophy) == trophy._requiredCards.Count;
	}

	public static bool IsTrophyCompleted(int trophyNumber)
	{
		var trophy = FindTrophy(trophyNumber);
		return trophy != null && IsTrophyCompleted(trophy);
	}

	private static Trophy FindTrophy(int trophyNumber)
	{
		for (int i = 0; i < AllTrophies.Count; i++)
		{
			if (AllTrophies[i]._number == trophyNumber)
			{
				return AllTrophies[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Indices into AllTrophies of the current season's trophies.
	/// </summary>
	public static List<int> GetTrophiesForSeason()
	{
		var indices = new List<int>();
		int season = CurrentSeason;
		for (int i = 0; i < AllTrophies.Count; i++)
		{
			if (AllTrophies[i]._season == season)
			{
				indices.Add(i);
			}
		}
		return indices;
	}

	public static bool IsSeasonComplete
	{
		get
		{
			var trophies = GetTrophiesForSeason();
			if (trophies.Count == 0)
			{
				return false;
			}
			for (int i = 0; i < trophies.Count; i++)
			{
				if (!IsTrophyCompleted(AllTrophies[trophies[i]]))
				{
					return false;
				}
			}
			return true;
		}
	}

	public static void ClearLastTrophyGrant()
	{
		LastTrophiesCompleted.Clear();
	}

	#endregion

	#region Granting cards

	/// <summary>
	/// "2-common|1-rare" gives two cards from the common table and one from the rare one.
	/// </summary>
	public static KeyValuePair<int, string>[] ParseDropData(string data)
	{
		var drops = new List<KeyValuePair<int, string>>();
		if (string.IsNullOrEmpty(data))
		{
			return drops.ToArray();
		}
		foreach (var group in data.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int dash = group.IndexOf('-');
			int count;
			if (dash <= 0 || !int.TryParse(group.Substring(0, dash), out count))
			{
				FC.Debug.LogError("CardManagerModel.ParseDropData: invalid drop: " + group);
				continue;
			}
			drops.Add(new KeyValuePair<int, string>(count, group.Substring(dash + 1).Trim()));
		}
		return drops.ToArray();
	}

	/// <summary>
	/// Draws count cards: the drop table picks each card's star count by weight, then a card of
	/// that star count is picked. With priority, cards the player does not own yet are picked
	/// first. The cards go into the collection and LastCardGrant.
	/// </summary>
	public static List<CollectableCard> GetRandomCards(int count, string dropTable, bool priority, Action<List<CollectableCard>> onGranted = null)
	{
		var granted = new List<CollectableCard>();
		int[] weights;
		if (string.IsNullOrEmpty(dropTable) || !_dropTables.TryGetValue(dropTable, out weights))
		{
			FC.Debug.LogError("CardManagerModel.GetRandomCards: Something is wrong with drop table: " + dropTable + ", cannot get cards.");
			return granted;
		}

		for (int i = 0; i < count; i++)
		{
			int stars = PickStars(weights);
			var card = PickCard(stars, priority);
			if (card != null)
			{
				GrantCard(card);
				granted.Add(card);
			}
		}

		if (onGranted != null)
		{
			onGranted(granted);
		}
		return granted;
	}

	private static int PickStars(int[] weights)
	{
		int total = 0;
		for (int i = 0; i < weights.Length; i++)
		{
			total += Mathf.Max(0, weights[i]);
		}
		if (total <= 0)
		{
			return 1;
		}
		int roll = UnityEngine.Random.Range(0, total);
		for (int i = 0; i < weights.Length; i++)
		{
			int w = Mathf.Max(0, weights[i]);
			if (roll < w)
			{
				return i + 1;
			}
			roll -= w;
		}
		return weights.Length;
	}

	/// <summary>
	/// A card of the current season with the given star count; when none has it, the nearest
	/// lower star count is used.
	/// </summary>
	private static CollectableCard PickCard(int stars, bool preferNew)
	{
		var seasonCards = GetSeasonCardNumbers();
		for (int s = stars; s >= 1; s--)
		{
			var candidates = new List<CollectableCard>();
			var newCandidates = new List<CollectableCard>();
			foreach (var kv in AllCards)
			{
				if (kv.Value._stars != s || !seasonCards.Contains(kv.Key))
				{
					continue;
				}
				candidates.Add(kv.Value);
				if (GetOwnedCount(kv.Key) == 0)
				{
					newCandidates.Add(kv.Value);
				}
			}
			var pool = preferNew && newCandidates.Count > 0 ? newCandidates : candidates;
			if (pool.Count > 0)
			{
				return pool[UnityEngine.Random.Range(0, pool.Count)];
			}
		}
		return null;
	}

	private static HashSet<int> GetSeasonCardNumbers()
	{
		var numbers = new HashSet<int>();
		var trophies = GetTrophiesForSeason();
		for (int i = 0; i < trophies.Count; i++)
		{
			numbers.UnionWith(AllTrophies[trophies[i]]._requiredCards);
		}
		return numbers;
	}

	/// <summary>
	/// Adds one copy of a card; trophies it completes pay their prize into the balance and are
	/// listed for the grant window (which shows the prize), and the season pays its prize and is
	/// marked complete when its last trophy is.
	/// </summary>
	private static void GrantCard(CollectableCard card)
	{
		int number = card.Number;
		bool seasonWasComplete = IsSeasonComplete;
		int owned = GetOwnedCount(number);
		if (owned == 0)
		{
			NewCards.Add(number);
		}
		Data._collectedCards[card._number] = owned + 1;
		LastCardGrant.Add(card);

		if (owned == 0)
		{
			for (int i = 0; i < AllTrophies.Count; i++)
			{
				var trophy = AllTrophies[i];
				if (trophy._requiredCards.Contains(number) && IsTrophyCompleted(trophy) && !LastTrophiesCompleted.Contains(trophy))
				{
					LastTrophiesCompleted.Add(trophy);
					Brain.instance._credits.AddCredits(trophy._completionReward);
				}
			}
			if (!seasonWasComplete && IsSeasonComplete)
			{
				_justCompletedSeason = true;
				Brain.instance._credits.AddCredits(GetSeasonPrizeAmount());
			}
		}
	}

	/// <summary>
	/// Forgets the shown grant, including the flags that asked for it to be shown.
	/// </summary>
	public static void ClearLastCardGrant()
	{
		LastCardGrant.Clear();
		NewCards.Clear();
		_gotRandomSpinCards = false;
		_gotTutorialCards = false;
	}

	/// <summary>
	/// Rolled once per spin: with chance spinCardChance the spin gives spinCards cards from the
	/// spin drop table.
	/// </summary>
	public static bool GotRandomSpinCards
	{
		get
		{
			if (!_gotRandomSpinCards && !IsLocked && !IsSeasonComplete)
			{
				var kv = Data.genericKeyValueCollection;
				double spins = Data.numSpins;
				if (kv.GetDoubleOrDefault(KEY_LAST_SPIN_ROLL, -1) != spins)
				{
					kv.SafeSet(KEY_LAST_SPIN_ROLL, spins);
					if (UnityEngine.Random.value < GetDouble("spinCardChance", 0))
					{
						_gotRandomSpinCards = GetRandomCards(GetInt("spinCards", 1), GetString("spinDropTable", "spin"), false).Count > 0;
					}
				}
			}
			return _gotRandomSpinCards;
		}
	}

	/// <summary>
	/// The first time the collection is unlocked, the tutorial cards are given; true for the rest
	/// of that spin (the tutorial shows once, the cards come with the next grant shown).
	/// </summary>
	public static bool GotTutorialCards
	{
		get
		{
			if (!_gotTutorialCards && !IsLocked && !Data.genericKeyValueCollection.GetBoolOrDefault(KEY_TUTORIAL_GIVEN, false))
			{
				Data.genericKeyValueCollection.Set(KEY_TUTORIAL_GIVEN, true);
				_tutorialSpin = Data.numSpins;
				_gotTutorialCards = GetRandomCards(GetInt("tutorialCards", 3), GetString("tutorialDropTable", "tutorial"), true).Count > 0;
			}
			return _gotTutorialCards && Data.numSpins == _tutorialSpin;
		}
	}

	/// <summary>
	/// Each level gained past the unlock level gives levelUpCards cards; true when the last
	/// level-up did.
	/// </summary>
	public static bool GotCardsFromLevelUp
	{
		get
		{
			if (IsLocked)
			{
				return false;
			}
			var kv = Data.genericKeyValueCollection;
			int level = (int)Data.xpLevel;
			int lastLevel = kv.GetIntOrDefault(KEY_LAST_LEVEL, level);
			kv.SafeSet(KEY_LAST_LEVEL, level);
			int cards = GetInt("levelUpCards", 0);
			if (level <= lastLevel || cards <= 0 || IsSeasonComplete)
			{
				return false;
			}
			return GetRandomCards(cards * (level - lastLevel), GetString("levelUpDropTable", "levelUp"), false).Count > 0;
		}
	}

	#endregion

	#region Debug

	public static void DebugGiveAllCardsForTrophy(List<int> trophyNumbers)
	{
		DebugGiveCardsForTrophies(trophyNumbers, false);
	}

	/// <summary>
	/// Gives every card of the trophies but the most common one, so one card completes each.
	/// </summary>
	public static void DebugGiveAllButOneForTrophy(List<int> trophyNumbers)
	{
		DebugGiveCardsForTrophies(trophyNumbers, true);
	}

	private static void DebugGiveCardsForTrophies(List<int> trophyNumbers, bool leaveOneOut)
	{
		foreach (var trophyNumber in trophyNumbers)
		{
			var trophy = FindTrophy(trophyNumber);
			if (trophy == null)
			{
				FC.Debug.LogError("CardManagerModel: no trophy " + trophyNumber);
				continue;
			}
			int skip = -1;
			if (leaveOneOut)
			{
				int fewestStars = int.MaxValue;
				foreach (var number in trophy._requiredCards)
				{
					CollectableCard card;
					if (AllCards.TryGetValue(number, out card) && card._stars < fewestStars)
					{
						fewestStars = card._stars;
						skip = number;
					}
				}
			}
			foreach (var number in trophy._requiredCards)
			{
				CollectableCard card;
				if (number != skip && AllCards.TryGetValue(number, out card))
				{
					GrantCard(card);
				}
			}
		}
	}

	public static void DebugGiveSpecificCard(List<int> cardNumbers)
	{
		foreach (var number in cardNumbers)
		{
			CollectableCard card;
			if (AllCards.TryGetValue(number, out card))
			{
				GrantCard(card);
			}
			else
			{
				FC.Debug.LogError("CardManagerModel: no card " + number);
			}
		}
	}

	#endregion
}
