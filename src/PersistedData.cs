using System;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's saved state. DataPersister writes it as JSON to the rotating save files and sends
/// it to the server; every public field is part of the save.
/// </summary>
public class PersistedData : PersistedDataSaveFile
{
	// identity and save bookkeeping
	public string guid = string.Empty;
	public int versionNumber;
	public int numActions;
	public ulong numChanges;
	public int clientGameVersion;
	public DateTime startedDate;
	public DateTime updateDate;
	public string fbUserId;
	public string pushNotifToken;
	public int age;
	public string gender;
	public bool sounds = true;
	public bool music = true;

	// sessions: lpd is the last played date, lpds has one bit per recent day played (bit 0 = lpd)
	public int numSessions;
	public DateTime lpd;
	public int lpds;

	// balances and progress
	public ObscuredDouble numCoins;
	public double numGems;
	public ObscuredInt xpLevel = 1;
	public ObscuredDouble xpAmount;
	public int keys;
	public int _spinsThisLevel;
	public int numSpins;
	public double totalCoinsBet;
	public double maxCoinsToday;
	public double maxCoinsYesterday;
	public double maxCoinsEver;
	public int wins;
	public int bigWins;
	public int scatterMatches;
	public int bonusCounters;
	public int bonusGamesPlayed;
	public HashSet<int> completedObjectives;

	// themes
	public HashSet<string> unlockedMachines = new HashSet<string>();
	public List<string> startThemes;
	public string uaTheme;
	public Dictionary<string, int[]> themeSpins = new Dictionary<string, int[]>();
	public Dictionary<string, double> highestWinForTheme = new Dictionary<string, double>();
	public bool masteryStarsShown;
	public Dictionary<string, string> customThemeSaves = new Dictionary<string, string>();
	public GenericKeyValueCollection genericKeyValueCollection = new GenericKeyValueCollection();
	public Dictionary<string, int> timedActivityCounts;
	public Dictionary<string, DateTime> _dateStore = new Dictionary<string, DateTime>();
	public DateTime oocDate;

	// quests
	public Dictionary<string, ObscuredDouble> questProgress = new Dictionary<string, ObscuredDouble>();
	public double currentQuestPercent;
	public string lastPlayedQuestTheme;
	public int lastPlayedQuestStarIndex;
	public int questSelectLastShownLevel;
	public int _questHardMode;
	public Dictionary<string, int> timedEventQuestLevel = new Dictionary<string, int>();
	public Dictionary<string, ObscuredDouble> timedEventQuestProgress = new Dictionary<string, ObscuredDouble>();

	// daily and weekly challenges
	public DateTime _dailyChallengeDate;
	public HashSet<string> _dailyChallengeCollected = new HashSet<string>();
	public Dictionary<string, double> _dailyChallengeProgress = new Dictionary<string, double>();
	public int _dcl;
	public int _dailyCardQuestIndex;
	public ObscuredInt wcp;
	public ObscuredInt wcpc;

	// daily, hourly and free gifts
	public DateTime lastDayPlayed;
	public int daysPlayedInARow;
	public DateTime bcctd;
	public ObscuredLong chestCollectStartTime;
	public ObscuredLong cardCollectStartTime;
	public int[] chestActiveIds;
	public int chestCollectId;
	public int chestLastUsedId;
	public HashSet<string> claimedGifts = new HashSet<string>();
	public DateTime _lastEmailSignupShownTime;
	public int lastReviewAppVersion;
	public int lastReviewScore;
	public DateTime _ltpt;

	// purchases
	public Dictionary<string, int> purchasedSkus;
	public HashSet<string> owedSkus;
	public List<string> iapReceipts = new List<string>();
	public int iapRIdx;
	public int numPurchases;
	public int numPurchasesVerified;
	public double lifetimeUsdSpendVerified;
	public DateTime lastPurchaseDate;
	public string lastSku;
	public double lastPurchaseCoinAmt;
	public int lastPurchaseSpinCnt;
	public bool shady;
	public bool _goldPass;
	public List<PromoAction> passivePromoActions = new List<PromoAction>();

	// vip and loyalty
	public float vipPoints;
	public bool vipWindowShown;
	public DateTime lastVipDecayAppliedDate;
	public DateTime vipAllThemesUnlockStart;
	public int vipAllThemesUnlockHours;
	public DateTime _vipPromoPurchaseDate;
	public DateTime _vipPromoClaimRewardDate;
	public ObscuredInt loyaltyStars;

	// piggy bank and pinatas
	public ObscuredDouble piggyBankTotal;
	public int piggyBankBreaks;
	public List<PinataData> unlockedPinatas;
	public ObscuredInt currentUpgradeLevel;
	public int pointsInUpgradeLevel;
	public int upgradePoints;

	// dynamic tuning
	public Dictionary<string, DynamicTuningFeature> dtfs;
	public DateTime dtfLtb;

	// cards and trophies
	public List<int[]> cardData = new List<int[]>();
	public Dictionary<string, int> _collectedCards = new Dictionary<string, int>();
	public int _recycleStarCount;

	// hero collect
	public List<HeroModel> heroCollectData;
	public HashSet<int> completedHeroCollectSeasons;
	public List<int> ownedChestCounts;
	public ExtrasChestModel _extrasChestData;
	public DateTime _freeChestLastCollect;
	public int _currentFuel;
	public SupplyRunData _supplyRunData;
	public List<SupplyRunData> _supplyRunDataList;

	// dice game
	public DiceGameManager.DiceGameSave _dgs;

	/// <summary>
	/// A new player: level 1, the starting keys and themes, no coins until the first tuning grants
	/// the starting amount, and no guid until the server assigns one.
	/// </summary>
	public static PersistedData SetupNewData()
	{
		var data = new PersistedData();
		data.startedDate = DateTime.UtcNow;
		if (GameConsts.instance != null)
		{
			data.keys = GameConsts.instance.START_KEYS;
			data.unlockedMachines.UnionWith(GameConsts.instance.INITIAL_THEMES);
		}
		return data;
	}

	public override string GetGuid()
	{
		return guid;
	}

	public override string GetSaveInfo()
	{
		return string.Format("guid({0}) level({1}) xp({2:N0}) coins({3:N0}) numActions({4}) version({5})",
			guid, (int)xpLevel, (double)xpAmount, (double)numCoins, numActions, versionNumber);
	}

	private static StringBuilder sb = new StringBuilder();

	/// <summary>
	/// The signed fields, comma-joined in a fixed order.
	/// </summary>
	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(guid);
		sb.Append(",");
		sb.Append(versionNumber);
		sb.Append(",");
		sb.Append(numActions);
		sb.Append(",");
		sb.Append(numChanges);
		sb.Append(",");
		sb.Append((double)numCoins);
		sb.Append(",");
		sb.Append(numGems);
		sb.Append(",");
		sb.Append((int)xpLevel);
		sb.Append(",");
		sb.Append((double)xpAmount);
		sb.Append(",");
		sb.Append(numSpins);
		sb.Append(",");
		sb.Append(vipPoints);
		sb.Append(",");
		sb.Append((int)loyaltyStars);
		sb.Append(",");
		sb.Append((double)piggyBankTotal);
		sb.Append(",");
		sb.Append(numPurchasesVerified);
		return sb.ToString();
	}

	public bool HasGoldPass()
	{
		return _goldPass;
	}

	/// <summary>
	/// An age that was never entered (0) does not count as under age; the age gate's limit is 13.
	/// </summary>
	public bool IsUnderAge()
	{
		return age > 0 && age < 13;
	}

	/// <summary>
	/// Uses the same rule as the slot machine's first-entry check: no spins recorded for the theme,
	/// or a first count of 1 or less.
	/// </summary>
	public bool ThemePlayedFirstTime(string themeId)
	{
		int[] spins;
		if (themeSpins == null || themeId == null || !themeSpins.TryGetValue(themeId, out spins))
		{
			return true;
		}
		return spins == null || spins.Length == 0 || spins[0] <= 1;
	}

	/// <summary>
	/// The purchased sku with the highest USD price, or null when nothing was bought.
	/// </summary>
	public string GetHighestSkuPurchased()
	{
		if (purchasedSkus == null || purchasedSkus.Count == 0 || IapManager.instance == null)
		{
			return null;
		}

		string best = null;
		float bestPrice = float.MinValue;
		foreach (KeyValuePair<string, int> pair in purchasedSkus)
		{
			float price = IapManager.instance.GetUsdPriceForSku(pair.Key);
			if (price > bestPrice)
			{
				bestPrice = price;
				best = pair.Key;
			}
		}
		return best;
	}
}
