/*
 * Tracks a player's VIP points and level, the VIP level tuning, a 30-day promotional offer, the
 * timed unlock of all slot themes, and monthly point decay. The constructor registers for
 * persisted-data and tuning-data callbacks, and only once both have fired does it evaluate the
 * saved theme-unlock window. Tuning text is parsed into _vipLevels, whose cumulative
 * _pointsToNextLevel values map a point total to a level. Points live in the Brain's persisted
 * data. Adding or removing points recomputes the level, uploads a tracking event and raises
 * _onVipPointsAmountChanged; a level gained also raises _onVipLevelUp and can extend the theme
 * unlock window.
 */
using System; 
using UnityEngine;
using FC;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

public class VipManagerModel
{
    public class PromoReward
    {
        public TreasurePrizeType _type;
        public double _amount;
    }

    /// <summary>
    /// The two load callbacks set these flags, and _allDataLoaded needs both of them.
    /// </summary>
    private bool _dataLoaded;
    private bool _tuningDataLoaded;
    /// <summary>
    /// This is the server-local time at which tuning data arrived; the startup theme-unlock check
    /// uses it as its "now".
    /// </summary>
    private DateTime _tuningDataLoadedTime;

    private const int VIP_PROMO_DURATION_DAYS = 30;
    /// <summary>
    /// It is seeded from the persisted log in the constructor and turned on by level-ups or by a
    /// still-running unlock window.
    /// </summary>
    public bool _allThemesUnlocked;

    /// <summary>
    /// The array is replaced as a whole each time tuning text is parsed. Level lookups other than
    /// GetCurrentLevel index it directly, so tuning data must be parsed before they are called.
    /// </summary>
    public VipLevelInfo[] _vipLevels { get; private set; }

    // data below gets set when there is new data from the tuning data manager    
    public bool _allDataLoaded
    {
        get
        {
            return _dataLoaded && _tuningDataLoaded;
        }
    }

    #region Promotional Offer
    public TimeSpan _promoDuration
    {
        get { return TimeSpan.FromDays(VIP_PROMO_DURATION_DAYS); }
    }

    public DateTime _promoPurchaseDate
    {
        get { return _brain._pd._vipPromoPurchaseDate; }        
    }

    public bool _promoActive
    {
        get
        {
            // The stored purchase date is subtracted from today's date, with the time of day
            // dropped, so the promo is active from the purchase day through day 29 after it.
            TimeSpan elapsed = ServerTimeManager.instance.GetServerTimeLocal().Date.Subtract(_promoPurchaseDate);
            bool active = elapsed.TotalSeconds < _promoDuration.TotalSeconds;
            return active;
        }
    }

    public double _promoDaysLeft
    {
        get
        {
            if (_promoActive)
            {
                TimeSpan elapsed = ServerTimeManager.instance.GetServerTimeLocal().Date.Subtract(_promoPurchaseDate);
                // On the purchase day this gives 30 - 0 - 1 = 29; on day 29 after purchase it
                // gives 30 - 29 - 1 = 0.
                double daysLeft = _promoDuration.TotalDays - elapsed.TotalDays;
                // this creates 0 for the last day
                return daysLeft - 1;
            }

            // An inactive promo reports zero days left.
            return 0;
        }
    }

    public DateTime _promoClaimRewardDate
    {
        get { return _brain._pd._vipPromoClaimRewardDate; }
    }


    public System.Collections.Generic.List<PromoReward> GetPromoRewards()
    {
        // With no VIP promo configured, an empty list is returned rather than null.
        var pi = PromoManager.GetVipDataPromo();
        if (pi == null)
        {
            return new System.Collections.Generic.List<PromoReward>();
        }

        // Only the first combo entry is read. The combo's own fields decide whether each reward
        // type is included, while the amounts come from its IAP package's final values.
        var combo = pi._comboInfo[0];
        var pkg = combo.GetIAPPackageData();

        var rewards = new System.Collections.Generic.List<PromoReward>();

        if (combo._coinAmount > 0)
        {
            rewards.Add(new PromoReward
                {
                    _type = TreasurePrizeType.CoinVariableAmount,
                    _amount = pkg.FinalCoinAmount()
                });
        }

        if (combo._vipPoints > 0)
        {
            rewards.Add(new PromoReward
                {
                    _type = TreasurePrizeType.VIPPoints,
                    _amount = pkg.GetFinalVIPPointsAmount()
                });
        }

        return rewards;
    }

    public bool PromoCanClaimReward()
    {
        DateTime today = ServerTimeManager.instance.GetServerTimeLocal().Date;
        // The date must be strictly later than the stored claim date, which allows one claim per
        // server calendar day. PromoPurchase resets the claim date to MinValue, so the first claim
        // is available at once.
        return today > _promoClaimRewardDate;
    }

    public bool PromoClaimReward()
    {
        if (PromoCanClaimReward())
        {
            // Only the date is stored, so the next claim opens at the next server-local midnight.
            Brain.instance._pd._vipPromoClaimRewardDate = ServerTimeManager.instance.GetServerTimeLocal().Date;
            return true;
        }

        return false;
    }

    public bool PromoPurchase()
    {
        // A new purchase is refused while the current 30-day window is still running.
        if (_promoActive)
        {
            FC.Debug.LogError("Cannot purchase promo it's still active.");
            return false;
        }

        FC.Debug.Log("Purchasing VIP promo");

        // The purchase date is stored with no time of day, which matches the date arithmetic in
        // _promoActive and _promoDaysLeft.
        _brain._pd._vipPromoPurchaseDate = ServerTimeManager.instance.GetServerTimeLocal().Date;
        _brain._pd._vipPromoClaimRewardDate = DateTime.MinValue;

        return true;
    }
    #endregion

    public event Action _onVipPointsAmountChanged;
    public event Action<int> _onVipLevelUp;

    private int _totalVipPoints
    {
        get
        {
            // The persisted value is rounded to the nearest int on read, and the setter writes the
            // int back.
            return Mathf.RoundToInt(_brain._pd.vipPoints);
        }

        set
        {
            _brain._pd.vipPoints = value;
        }
    }

    public DateTime _now
    {
        get
        {
            return ServerTimeManager.instance.GetServerTimeLocal();
        }
    }

    public bool _canBeShownFirstTime
    {
        get
        {
            // Returns false until the Brain and its persisted data exist, so a caller asking too
            // early gets no first-time window.
            if (_brain == null || _brain._pd == null)
            {
                return false;
            }

            return !_brain._pd.vipWindowShown;
        }
    }

    public bool AllThemesUnlocked
    {
        get { return _allThemesUnlocked; }
        set { _allThemesUnlocked = value; }
    }

    private Brain _brain;

    public VipManagerModel(Brain brain)
    {
        _brain = brain;
        // The model registers itself on the Brain, where other code such as VipLevelUpView reads
        // it as _vipManagerModel.
        _brain._vipManagerModel = this;

        _dataLoaded = false;
        _tuningDataLoaded = false;
        // Either callback may fire first. Each sets its flag and calls OnDataPieceLoaded, which
        // does nothing until both have arrived.
        DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
        TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);

        // Restores the theme-unlock flag from the persisted log before any save or tuning data
        // arrive.
        if (DataPersister.instance._log != null)
            _allThemesUnlocked = DataPersister.instance._log.allThemesUnlocked;
    }

    public bool IsVipSupported()
    {
        return true;
    }

    private void OnDataLoaded(PersistedData data)
    {
        _dataLoaded = true;

        // Can't wait for awake of view to assign the listeners so once
        // we load the data, if the views are there, just tell them to update!
        if (VipManagerView.instance != null)
        {
            VipManagerView.instance.UpdateVipStatusBadge();
        }

        OnDataPieceLoaded();
    }

    private void GotTuningData(TuningData data)
    {
        if (!IsVipSupported())
        {
            return;
        }
        // Levels are parsed before _tuningDataLoaded is set. When the raw VIP text is empty, the
        // previous _vipLevels stays in place and the flag is still set.
        ReplaceVipLevelData(data);

        _tuningDataLoaded = true;
        _tuningDataLoadedTime = _now;
        OnDataPieceLoaded();
    }

    private void ReplaceVipLevelData(TuningData data)
    {
        if (data._vipRawData.IsNotEmpty())
        {
            ParseCymerioTuningData(data._vipRawData);
            return;
        }
    }

    private void ParseCymerioTuningData(string data)
    {
        // Each match is one level of eleven comma-separated fields: a word-character name, then
        // ten fields that each begin with a digit. Since neither . nor \d matches a line break, a
        // match stays within one line.
        const string pattern = "(\\w*)\\,(\\d.*)\\,(\\d.*)\\,(\\d.*)\\,(\\d.*)\\,(\\d.*)\\,(\\d.*)\\,(\\d.*)\\,(\\d.*)\\,(\\d.*)\\,(\\d.*)";

        var list = new System.Collections.Generic.List<VipLevelInfo>();

        int i = 0;
        // The level index is the match's position, so level order follows line order in the tuning
        // text.
        foreach (Match m in Regex.Matches(data, pattern)) {
			string name = m.Groups[1].Value;
			// Invariant culture fixes '.' as the decimal separator whatever the device locale. A
			// field that fails to parse throws before the final assignment, so _vipLevels keeps
			// its old value.
			int ptsForLevelUp = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
			float coinPackageMultiplier = float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
			float vipPointMultiplier = float.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
			// These four fields are stored as bonuses and get 1 added, so 0.25 becomes a 1.25
			// multiplier; VipLevelInfo subtracts the 1 again when formatting them.
			float heroMetaMultiplier = float.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture) + 1;
			float freeGiftMultiplier = float.Parse(m.Groups[6].Value, CultureInfo.InvariantCulture) + 1;
			float pushNotifMultiplier = float.Parse(m.Groups[7].Value, CultureInfo.InvariantCulture) + 1;
			float supplyRunMultiplier = float.Parse(m.Groups[8].Value, CultureInfo.InvariantCulture) + 1;
			float storeGiftMultiplier = float.Parse(m.Groups[9].Value, CultureInfo.InvariantCulture);
			float vipPointLevelUpMultiplier = float.Parse(m.Groups[10].Value, CultureInfo.InvariantCulture);
			double vipLevelUpCoinReward = double.Parse(m.Groups[11].Value, CultureInfo.InvariantCulture);
			list.Add(new VipLevelInfo(name, 
				ptsForLevelUp, 
				coinPackageMultiplier, 
				vipPointMultiplier,
				heroMetaMultiplier,
				freeGiftMultiplier,
				pushNotifMultiplier,
				supplyRunMultiplier,
				storeGiftMultiplier,
				vipPointLevelUpMultiplier,
				vipLevelUpCoinReward,
                i));

			i++;
		}
			
        // With no matches the array becomes empty, and GetCurrentLevel then logs a warning and
        // returns 0.
        _vipLevels = list.ToArray();
    }

    private void OnDataPieceLoaded()
    {
        if (_allDataLoaded)
        {
            // The reference time for the startup check is when tuning data arrived, not the moment
            // this runs.
            CheckUnlockAllThemesStatusStartUp(_tuningDataLoadedTime);
        }
    }

    private void CheckUnlockAllThemesStatusStartUp(DateTime now)
    {
        // This runs only when an unlock window was started and still has hours assigned; otherwise
        // the saved state is left as is.
        if (HelperMethods.IsSet(_brain._pd.vipAllThemesUnlockStart) &&
            _brain._pd.vipAllThemesUnlockHours > 0)
        {
            // Example: with a 10:00 start and 24 hours, at 09:59 the next day 23.98 hours have
            // passed, so themes stay unlocked and the polling coroutine takes over. At 10:00 the
            // window is shut down.
            if ((now - _brain._pd.vipAllThemesUnlockStart.ToLocalTime()).TotalHours >= _brain._pd.vipAllThemesUnlockHours)
            {
                ShutDownAllThemesUnlocked();
                DataPersister.instance._log.allThemesUnlocked = false;
            }
            else
            {
                _allThemesUnlocked = true;
                DataPersister.instance._log.allThemesUnlocked = true;
                if (UILobby.instance != null)
                {
                    // If a lobby exists, it is told to reset its tags after the flag changes.
                    UILobby.instance.ResetTags();
                }
                // The model is not a MonoBehaviour, so the Brain runs the coroutine.
                _brain.StartCoroutine(CheckAllUnlockThemesCor());
            }
        }
    }

    private IEnumerator CheckAllUnlockThemesCor()
    {
        var timePassed = _now - _brain._pd.vipAllThemesUnlockStart.ToLocalTime();

        while (timePassed.TotalHours < _brain._pd.vipAllThemesUnlockHours)
        {
            // Yields once per frame and recomputes the elapsed hours each time, so the window ends
            // on the first frame at or past its length. If a level-up adds hours in the meantime,
            // the loop keeps running.
            yield return 1;
            timePassed = _now - _brain._pd.vipAllThemesUnlockStart.ToLocalTime();
        }
        ShutDownAllThemesUnlocked();
        DataPersister.instance._log.allThemesUnlocked = false;

        if (UILobby.instance != null)
        {
            UILobby.instance.ResetTags();
        }
    }

    public void ShutDownAllThemesUnlocked()
    {
        // Clearing both the start and the hours makes the startup check skip this window on later
        // launches.
        _brain._pd.vipAllThemesUnlockStart = DateTime.MinValue;
        _brain._pd.vipAllThemesUnlockHours = 0;
        _allThemesUnlocked = false;
    }

    private int _pointsLastTimeLevelChecked;
    private int _cachedVipLevel;

    public int GetCurrentLevel()
    {
        // Did we recently calculate this? If so, return that.  If not, calculate it.
        if (_pointsLastTimeLevelChecked == _totalVipPoints)
        {
            // Both cache fields start at 0, so a player with 0 points gets level 0 without the
            // table being read. The cache is keyed on the point total alone.
            return _cachedVipLevel;
        }

        if (_vipLevels == null || _vipLevels.Length == 0)
        {
            FC.Debug.LogWarning("VipManagerModel: _vipLevels is null or empty!");
            return 0;
        }


        // Walks cumulative thresholds. With _pointsToNextLevel values 100, 200, 300 and a total of
        // 250, the sums are 100 then 300, and 250 < 300 gives level 1. A total of 600 or more
        // passes every sum and gives the max level, 2.
        var points = 0;
        for (int level = 0, len = _vipLevels.Length; level < len; level++) 
        {
			points += _vipLevels [level]._pointsToNextLevel;

			if (_totalVipPoints < points) 
            {
                _cachedVipLevel = level;
				_pointsLastTimeLevelChecked = _totalVipPoints;
				return _cachedVipLevel;
			}
		}

        // if here, we've hit the max level
        _cachedVipLevel = GetMaxLevel();
		_pointsLastTimeLevelChecked = _totalVipPoints;
		return _cachedVipLevel;
    }

    /// <summary>
    /// Performs the same cumulative walk as GetCurrentLevel for any total, without caching, and
    /// needs _vipLevels to be loaded.
    /// </summary>
    public int GetLevelForPoints(int points)
    {
        var total = 0;
        var level = 0;

        for (int i = 0; i < _vipLevels.Length; ++i)
        {
            total += _vipLevels[i]._pointsToNextLevel;

            if (points < total)
            {
                level = i;
                return level;
            }
        }

        // Totals at or beyond the final cumulative sum map to the last level.
        level = GetMaxLevel();
        return level;
    }

    public int GetTotalPoints()
    {
        return _totalVipPoints;
    }

    public int GetCurrentPointsForLevel()
    {
        int currentLevel = GetCurrentLevel();
        int points = _totalVipPoints;
        // Gives the points earned within the current level: with thresholds 100 and 200 and a
        // total of 250 at level 1, the result is 250 - 100 = 150.
        for (int i = 0; i < currentLevel; i++)
        {
            points -= _vipLevels[i]._pointsToNextLevel;
        } 

        return points;
    }

    public AddPointsResult AddPointsAndApplyMult(float points, TrackingEventSub2 source, DateTime actionTime, bool setPurchaseDate)
    {
        // Uses the multiplier of the level held before the points are added, so 100 points at a
        // 1.5 multiplier add 150.
        points *= GetCurrentVipPointMultiplier();
        return AddPointsNoMult(points, source, actionTime, setPurchaseDate);
    }

    public AddPointsResult AddPointsNoMult(float points, TrackingEventSub2 source, DateTime actionTime, bool setPurchaseDate = false)
    {
        AddPointsResult result = new AddPointsResult();

        // Levels are read before and after the change so CheckForLevelUp can tell how many levels
        // were gained.
        result._previousLevel = GetCurrentLevel();

        // The cast truncates toward zero, so 12.7 adds 12. result._points keeps the unrounded
        // 12.7, while the tracking event gets 12.
        _totalVipPoints += (int)points;         
        
        result._currentLevel = GetCurrentLevel(); 
        result._points = points;
        VipPointTracking((int)points, source);

        // Listeners hear about the new amount before any level-up event fires.
        OnPointsAmountChanged();
        CheckForLevelUp(result._previousLevel, result._currentLevel, actionTime);

        return result;
    }     

    private void RemovePoints(float points, DateTime actionTime)
    {
        int prevLevel = GetCurrentLevel();

        // Uses the same truncation as AddPointsNoMult, and the total is clamped to 0 afterwards.
        _totalVipPoints -= (int)points; 

        int currentLevel = GetCurrentLevel();  

        if (_totalVipPoints < 0)
        {
            _totalVipPoints = 0;        
        }

        VipPointTracking((int)points, TrackingEventSub2.decay);
        // The order here is the reverse of adding: the level check runs before listeners hear
        // about the new amount.
        CheckForLevelUp(prevLevel, currentLevel, actionTime);
        OnPointsAmountChanged();
    }

    private void OnPointsAmountChanged()
    {
         if(_onVipPointsAmountChanged != null) 
        {
            _onVipPointsAmountChanged();
        }
    }

    private void CheckForLevelUp(int previousLevel, int currentLevel, DateTime actionTime)
    {
        // Only a rise in level counts; an equal or lower level does nothing.
        if (currentLevel > previousLevel)
        {
            var levelDiff = currentLevel - previousLevel;
            // Unless the settings flag _isDorbetorOrCymerio is set, each level gained adds 24
            // hours of all-themes unlock, so going from level 1 to 3 adds 48 hours. If a start
            // time is already set, it is kept.
            if (!GameSettings.instance._isDorbetorOrCymerio)
            {
                _allThemesUnlocked = true;
                if (!HelperMethods.IsSet(_brain._pd.vipAllThemesUnlockStart))
                {
                    _brain._pd.vipAllThemesUnlockStart = actionTime;
                }

                _brain._pd.vipAllThemesUnlockHours += 24 * levelDiff;
            }

            PromoManager.ResetSaveTimer(); 

            if(_onVipLevelUp != null)
            {
                // Subscribers receive the number of levels gained, not the new level.
                _onVipLevelUp(levelDiff);
            }
        }
    }

    public int GetTotalKeysForLevelUp(int levelDiff)
    {
        return -1;
    }

    #region LevelData

    public int GetMaxLevel()
    {
        // Returns -1 when the table is empty.
        return _vipLevels.Length - 1;
    }

    public string GetNameForVipLevel(int level)
    {
        // An out-of-range level is logged and falls back to level 0's entry, as in the coin and
        // VIP point lookups below.
        if(level < 0 || level >= _vipLevels.Length)
        {
            FC.Debug.LogError(level + " is not a valid VIP level!");
            return _vipLevels[0]._name;
        }
        return _vipLevels[level]._name;
    }

    public string GetCurrentVipLevelName()
    {
        return GetNameForVipLevel(GetCurrentLevel());
    }

    public VipLevelInfo GetCurrentVipLevelInfo()
    {
        return _vipLevels[GetCurrentLevel()];
    }

    public int GetPointsForNextLevel()
    {
        int level = GetCurrentLevel();
        return _vipLevels[level]._pointsToNextLevel;
    }

    public int GetPointsForNextLevel(int level)
    {
        // The level is clamped into the table instead of being logged: -2 reads level 0, and a
        // value past the end reads the last level.
        if (level < 0)
        {
            level = 0;
        }

        if (level >= _vipLevels.Length)
        {
            level = _vipLevels.Length -1 ;
        }
        return _vipLevels[level]._pointsToNextLevel;
    }

    /// <summary>
    /// Sums the thresholds of all levels below the given one, which is the point total at which
    /// that level starts; with 100 and 200, level 2 starts at 300.
    /// </summary>
    public int GetTotalPointsFromAllPreviousLevels(int currentLevel)
    {
        int previousPoints = 0;

        for (int i = 0; i < currentLevel; i++)
        {
            previousPoints += _vipLevels[i]._pointsToNextLevel;
        }
 
        return previousPoints;
    }

    public float GetCoinPackageMultiplierForVipLevel(int level)
    {
        if(level < 0 || level >= _vipLevels.Length)
        {
            FC.Debug.LogError(level + " is not a valid VIP level!");
            return _vipLevels[0]._coinPackageMultiplier;
        }
        return _vipLevels[level]._coinPackageMultiplier;
    }

    public float GetCurrentCoinPackageMultiplier()
    {
        return GetCoinPackageMultiplierForVipLevel(GetCurrentLevel());
    }

    public float GetVipPointMultiplierForVipLevel(int level)
    {
        if(level < 0 || level >= _vipLevels.Length)
        {
            FC.Debug.LogError(level + " is not a valid VIP level!");
            return _vipLevels[0]._vipPointMultiplier;
        }
        return _vipLevels[level]._vipPointMultiplier;
    }

    public float GetCurrentVipPointMultiplier()
    {
        return GetVipPointMultiplierForVipLevel(GetCurrentLevel());
    }

    /// <summary>
    /// There is no range check here, so the caller must pass a valid level.
    /// </summary>
    public float GetXpMultiplierForVipLevel(int level)
    {
        return _vipLevels[level]._vipPointLevelUpMultiplier;
    }

    public float GetCurrentXpMultiplier()
    {
        return GetXpMultiplierForVipLevel(GetCurrentLevel());
    }

    public bool GetVipServiceForVipLevel(int level)
    {
        return false;
    }

    public bool GetCurrentVipService()
    {
        return GetVipServiceForVipLevel(GetCurrentLevel());
    }

    public int GetBonusKeysForVipLevel(int level)
    {
        return -1;
    }

    public int GetCurrentBonusKeys()
    {
        return GetBonusKeysForVipLevel(GetCurrentLevel());
    }

    public float GetDailyGiftMultiplierForVipLevel(int level)
    {
        return _vipLevels[level]._freeGiftMultiplier;
    }

    public float GetCurrentDailyGiftMultiplier()
    {
        return GetDailyGiftMultiplierForVipLevel(GetCurrentLevel());
    }
    #endregion

    public void ResetData()
    {
        // Only points are zeroed, and VipManagerView.instance must exist when this runs.
        _totalVipPoints = 0; 

        VipManagerView.instance.UpdateVipStatusBadge();
    }

    // these are handled differently because this is a one-off instance (you don't need to change scenes or wait for user interaction to show the menu)
    public bool ConditionallyShowVipSyncPopUp()
    {
        // don't show if they have no vip points or if they are already logged in, or if underage
        if (_totalVipPoints == 0 || SocialNetworkFacebook._loggedIn || DataPersister.instance._data.IsUnderAge())
        {
            return false;
        }

        // only show once a day
        var log = DataPersister.instance._log;
        // The popup is eligible when never shown, or from the local midnight after the last show.
        // This uses device time, not server time.
        if (log.lastVipSyncShown.ToLocalTime().Date.AddDays(1) <= DateTime.Now.Date || !HelperMethods.IsSet(log.lastVipSyncShown))
        {        
            // then, only show it some number of times..
            if (log.numVipSyncShown < 3)
            {
                if (VipManagerView.instance != null) VipManagerView.instance.ShowFacebookSyncPopUp();
                // The log is updated whether or not a view was found.
                log.lastVipSyncShown = DateTime.Now;
                ++log.numVipSyncShown;
                return true;
            }
        }

        return false;
    }

    public bool TryShowVipSyncPopUp()
    {
        // don't show if they have no vip points or if they are already logged in, or if underage
        if (_totalVipPoints == 0 || SocialNetworkFacebook._loggedIn || DataPersister.instance._data.IsUnderAge())
        {
            return false;
        }

        // Skips the once-a-day and three-show limits but still records the show, so it counts
        // toward the three allowed by ConditionallyShowVipSyncPopUp.
        var log = DataPersister.instance._log;
        VipManagerView.instance.ShowFacebookSyncPopUp();
        log.lastVipSyncShown = DateTime.Now;
        ++log.numVipSyncShown;
        return true;
    }

    public bool ConditionallyShowDecayWarning()
    {
        DateTime now = _now;
        DateTime lastPurchaseDate = _brain._pd.lastPurchaseDate.ToLocalTime();
        // No warning is shown at level 0 or when a purchase was made in the current server-local
        // calendar month.
        if (GetCurrentLevel() == 0 ||
            (lastPurchaseDate.Month == now.Month && lastPurchaseDate.Year == now.Year))
        {
            return false;
        }

        var log = DataPersister.instance._log;
        // TimeSpan.Days counts whole days, so a remaining 7 days 20 hours still qualifies.
        if (GetTimeLeftInCurrentMonth().Days <= 7)
        {
            // only show once a day..
            if (log.lastVipDecayShown.ToLocalTime().Date.AddDays(1) <= DateTime.Now.Date || !HelperMethods.IsSet(log.lastVipDecayShown))
            {
                // The once-a-day check uses device time, while the month checks above use
                // server-local time.
                VipManagerView.instance.ShowDecayWarningPopup();
                log.lastVipDecayShown = DateTime.Now;
                return true;
            }
        }
        return false;
    }

    public TimeSpan GetTimeLeftInCurrentMonth()
    {
        DateTime now = _now;
        // December rolls over to January of the next year; at Dec 28 18:00 the span to Jan 1 00:00
        // is 3 days 6 hours.
        int nextMonth = now.Month + 1 > 12 ? 1 : now.Month + 1;
        DateTime nextTime = new DateTime(nextMonth == 1 ? now.Year + 1 : now.Year, nextMonth, 1);

        return nextTime - now;
    }

    // if returns true, show a window explaining that they lost a level because they didn't buy anything in the last X months.
    public bool CheckForAndApplyDecay(DateTime now)
    {
        // Level 0 has no points to decay.
        if (GetCurrentLevel() == 0)
        {
            return false;
        }
        
        // Stored dates are converted to local time before their month and year are compared.
        DateTime lastDecayTime = _brain._pd.lastVipDecayAppliedDate.ToLocalTime();

        // is this the first time checking? if not, check if it's too early
        if (HelperMethods.IsSet(_brain._pd.lastVipDecayAppliedDate) &&
            lastDecayTime.Month == now.Month && lastDecayTime.Year == now.Year)
        {
            return false;
        }

        DateTime lastPurchaseDate = _brain._pd.lastPurchaseDate.ToLocalTime();
        var lastMonth = now.Date.AddMonths(-1);
        // Decay applies when the last purchase's month number matches neither this month nor last
        // month; only month numbers are compared here.
        if (lastPurchaseDate.Month != lastMonth.Month && 
            lastPurchaseDate.Month != now.Date.Month)
        {
            // Removes 10% of the current level's span, so a level needing 500 points loses 50,
            // which can drop the player a level.
            float pointsToRemove = GetPointsForNextLevel() * 0.10f;
            RemovePoints(pointsToRemove, now);
            // Recording now makes the month check above return early for the rest of this calendar
            // month.
            _brain._pd.lastVipDecayAppliedDate = now;
            // The tracked sink amount is the float cast to ulong, truncated like the removal
            // itself.
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.vip, TrackingEventType.vip_decay){ vip_exp_sink = (ulong)pointsToRemove}, true);
            return true;
        }

        return false;
    }

    
    /// <summary>
    /// AddPointsNoMult returns this with the levels before and after the change and the float
    /// amount after any multiplier.
    /// </summary>
    public class AddPointsResult
    {
        public int _previousLevel;
        public int _currentLevel;
        public float  _points;
    }

    void VipPointTracking(int points, TrackingEventSub2 source)
    {
        // val is the amount passed in (for decay, the amount removed, as a positive number), and
        // val2 is the running total after the change.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.vip){ sub1 = TrackingEventSub1.vip_points, sub2 = source, val = points, val2 = _totalVipPoints}, true);
    }
}
