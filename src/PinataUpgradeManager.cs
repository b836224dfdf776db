/*
 * Tracks which pinatas are unlocked and a shared upgrade-point economy, with per-rank rewards and
 * effects parsed from tuning strings. When tuning arrives, the callback registered by the static
 * constructor parses four strings, binds to the persisted data, and unlocks pinatas for the
 * player's XP level. Many methods use _data and the parsed lists without checking _hasData, so
 * they rely on that callback having run. Pinata plays fill a progress count whose threshold comes
 * from a list; filling it grants an upgrade point. PinataData.AddUpgradePoint spends that point to
 * advance one pinata's own level.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ObscuredTypes = CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Random = UnityEngine.Random;

public class PinataData
{
    public int _upgradeLevel; //what level you have gotten the pinata to (1-5)
    public int _pointsInCurrentLevel; //current number of points you have gotten on the pinata
    /// <summary>
    /// Index into the per-rank upgrade and VFX lists; it is set to the unlock-list index when the
    /// pinata is unlocked.
    /// </summary>
    public int _rank;

    public PinataData()
    {
    }

    public PinataData(int upradeLevel, int pointsInCurrentLevel, int rank)
    {
        _upgradeLevel = upradeLevel;
        _pointsInCurrentLevel = pointsInCurrentLevel;
        _rank = rank;
    }

    public override string ToString()
    {
        return string.Format("{0} {1} {2}", _upgradeLevel, _pointsInCurrentLevel, _rank);
    }

    public double NormalCoinValue
    {
        get
        {
            return PinataUpgradeManager.GetNormalCoinTotalForRank(_rank);
        }
    }

    public double EpicCoinValue
    {
        get
        {
            return PinataUpgradeManager.GetEpicCoinTotalForRank(_rank);
        }
    }

    public double CoinsPerTap
    {
        get
        {
            return PinataUpgradeManager.GetCoinsPerTapRank(_rank);
        }
    }

    public int PointsForUpgrade
    {
        get
        {
            return PinataUpgradeManager.GetUpgradePointsNeededForRank(_rank);
        }
    }

    public List<KeyValuePair<int, int>> TapEffects
    {
        get
        {
            return PinataUpgradeManager.GetVfxConfigForRank(_rank)._tapEffects;
        }
    }

    public List<KeyValuePair<int, int>> GetBreakEffects(bool epic)
    {
        PinataVfxConfig config = PinataUpgradeManager.GetVfxConfigForRank(_rank);
        return epic ? config._epicBreakEffects : config._breakEffects;
    }

    /// <summary>
    /// When no shared upgrade point is available it returns false and changes nothing; otherwise
    /// the point is spent before progress is checked.
    /// </summary>
    public bool AddUpgradePoint(out bool gotLevelUp)
    {
        gotLevelUp = false;
        if (PinataUpgradeManager.TrySpendUpgradePoint())
        {
            _pointsInCurrentLevel++;
            gotLevelUp = CheckForLevelUp();
            return true;
        }
        return false;
    }

    /// <summary>
    /// bool if we went up a level or not
    /// </summary>
    /// <returns></returns>
    public bool CheckForLevelUp()
    {
        // A rank whose points-to-next-level is 0 never levels up; on a level-up any points beyond
        // the threshold are dropped.
        if (PointsForUpgrade != 0 && _pointsInCurrentLevel >= PointsForUpgrade)
        {
            _upgradeLevel++;
            _pointsInCurrentLevel = 0;
            return true;
        }
        return false;
    }
}

public class PinataUpgradeData
{
    public int _pointsToNextLevel;
    public double _coinAmountPerTap;
    public double _coinAmountTotal;
    public double _epicCoinAmountTotal;
}

public class PinataVfxConfig
{
    public List<KeyValuePair<int, int>> _tapEffects;
    public List<KeyValuePair<int, int>> _breakEffects;
    public List<KeyValuePair<int, int>> _epicBreakEffects;
}

public static class PinataUpgradeManager
{
    private const int CURRENT_PINATA_TOTAL = 11; // The number of possible pinatas that needs to be progressed
    /// <summary>
    /// Number of captured groups read from each VFX tuning row.
    /// </summary>
    private const int CURRENT_VFX_TOTAL = 5; // The number of tap and break VFX that are supported

    //These point tuning values are defined in the tuning for how many points are needed per upgrade level
    private static List<int> _pointsToUpgradeList;

    private static List<PinataUpgradeData> _allPinatasUpgradeData; //this is for each pinata
    private static List<PinataVfxConfig> _allPinatasVfxConfigs;

    private static List<int> _pinataUnlockLevels;

    private static PersistedData _data;
    private static bool _hasData;

    /// <summary>
    /// -1 means no rank is forced.
    /// </summary>
    private static int _forcePinataRank;

    static PinataUpgradeManager()
    {
        // A static constructor runs once, on the first use of the class, so
        // TuningDataManager.instance must exist by then.
        TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
        _forcePinataRank = -1;
    }

    private static void GotTuningData(TuningData data)
    {
        ParseUnlockLevels(data._pld);

        ParseUpgradeTuning(data._pud);

        ParsePointsPerUpgrade(data._pupd);

        ParseVfxTuning(data._pvc);

        _data = DataPersister.instance._data;
        _hasData = true;

        // A missing or empty list is replaced by a fresh one before the unlock pass adds to it.
        if (_data.unlockedPinatas == null || _data.unlockedPinatas.Count == 0)
        {
            _data.unlockedPinatas = new List<PinataData>();
        }

        CheckForUnlockPinatas();
    }

    public static List<int> GetPinataUnlockList()
    {
        return _pinataUnlockLevels;
    }

    /// <summary>
    /// Unlocks at most one pinata per call and reports its rank, so a caller can announce each
    /// unlock in turn. Example: levels [1,5,10], XP 6, one unlocked: index 0 is skipped because 0
    /// &gt; 0 fails, and index 1 is added as rank 1.
    /// </summary>
    public static bool DidPinataUnlock(out int rank)
    {
        rank = -1;
        if (!_hasData)
        {
            return false;
        }
        ObscuredTypes.ObscuredInt xpLevel = DataPersister.instance._data.xpLevel;
        for (int i = 0, c = _pinataUnlockLevels.Count; i < c; i++)
        {
            if (_pinataUnlockLevels[i] <= xpLevel && i > _data.unlockedPinatas.Count - 1)
            {
                //add the pinata
                _data.unlockedPinatas.Add(new PinataData() { _rank = i });
                rank = i;
                return true;
            }
        }
        return false;
    }

    public static void CheckForUnlockPinatas()
    {
        if (!_hasData)
        {
            return;
        }
        ObscuredTypes.ObscuredInt xpLevel = DataPersister.instance._data.xpLevel;
        for (int i = 0, c = _pinataUnlockLevels.Count; i < c; i++)
        {
            // Adding grows the count, so later qualifying indices keep passing the i > Count−1
            // check, and one call unlocks every index the XP level allows.
            if (_pinataUnlockLevels[i] <= xpLevel && i > _data.unlockedPinatas.Count - 1)
            {
                //add the pinata
                _data.unlockedPinatas.Add(new PinataData() { _rank = i });
            }
        }
    }

    public static PinataData GetRandomPinata(bool startPinata, out bool epic)
    {
        //determine if this is a normal or an epic pinata
        epic = Random.value < 0.2f; //TUNING

        // The forced rank indexes the unlocked list by position.
        if (_forcePinataRank >= 0 && _forcePinataRank < _data.unlockedPinatas.Count)
        {
            return _data.unlockedPinatas[_forcePinataRank];
        }
        int r;
        int startPinataRank = DataPersister.instance._log.startPinata;
        // A stored start pinata, where -1 means none, is reused while in range; otherwise a random
        // pick is stored for start requests until ResetStartPinata clears it.
        if (startPinata && startPinataRank != -1 && startPinataRank < _data.unlockedPinatas.Count)
        {
            r = startPinataRank;
        }
        else
        {
            // The int overload of Random.Range excludes its upper bound, and indexing needs at
            // least one unlocked pinata.
            r = Random.Range(0, _data.unlockedPinatas.Count);
            if (startPinata)
            {
                DataPersister.instance._log.startPinata = r;
            }
        }
        return _data.unlockedPinatas[r];
    }

    public static void ResetStartPinata()
    {
        DataPersister.instance._log.startPinata = -1;
    }

    /// <summary>
    /// Get tuning amount for points needed for upgrade level
    /// </summary>
    /// <returns></returns>
    public static int GetPointsForCurrentUpgradeLevel()
    {
        ObscuredTypes.ObscuredInt currentUpgradeLevel = _data.currentUpgradeLevel;
        // Levels past the tuned list reuse the last threshold. Example: list [5,10,20] at level 7
        // gives 20.
        if (currentUpgradeLevel >= _pointsToUpgradeList.Count)
        {
            currentUpgradeLevel = _pointsToUpgradeList.Count - 1;
        }
        return _pointsToUpgradeList[currentUpgradeLevel];
    }

    /// <summary>
    /// Get the tuning amount for the points needed for the next level up
    /// </summary>
    /// <returns></returns>
    public static int GetPointsForNextUpgradeLevel()
    {
        int upgradeLevel = _data.currentUpgradeLevel + 1;
        if (_data.currentUpgradeLevel + 1 >= _pointsToUpgradeList.Count)
        {
            upgradeLevel = _pointsToUpgradeList.Count - 1;
        }
        return _pointsToUpgradeList[upgradeLevel];
    }

    public static int GetCurrentPointsForUpgradeLevel()
    {
        return _data.pointsInUpgradeLevel;
    }

    /// <summary>
    /// Add a point to the points that have been earned for a pinata
    /// </summary>
    public static bool AddPinataPlay(bool viewOnly)
    {
        // viewOnly predicts whether one more play would earn a point without changing saved data.
        if (viewOnly)
        {
            return CheckForUpgradePointView(_data.pointsInUpgradeLevel + 1);
        }
        _data.pointsInUpgradeLevel += 1;
        return CheckForNewUpgradePoint();
    }

    public static bool TrySpendUpgradePoint()
    {
        if (_data.upgradePoints > 0)
        {
            _data.upgradePoints -= 1;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Check how many points we have used - if we have enough, then add a new upgrade point
    /// </summary>
    public static bool CheckForNewUpgradePoint()
    {
        int pointsForLevel = GetPointsForCurrentUpgradeLevel();
        if (pointsForLevel <= _data.pointsInUpgradeLevel)
        {
            // The level stops at the last list index, and progress resets to 0 with no carry-over.
            // Example: thresholds [3,5] at level 0 with 3 points gives level 1, 0 points and one
            // more upgrade point.
            if (_data.currentUpgradeLevel != _pointsToUpgradeList.Count - 1)
            {
                _data.currentUpgradeLevel++;
            }
            _data.pointsInUpgradeLevel = 0;
            _data.upgradePoints++;
            return true;
        }
        return false;
    }

    private static bool CheckForUpgradePointView(float pointsInUpgradeLevel)
    {
        int pointsForLevel = GetPointsForCurrentUpgradeLevel();
        return pointsForLevel <= pointsInUpgradeLevel;
    }

    public static void AddUpgradePoints(int total)
    {
        _data.upgradePoints += total;
    }

    public static double GetNormalCoinTotalForRank(int rank)
    {
        PinataUpgradeData data = _allPinatasUpgradeData[rank];
        return data._coinAmountTotal;
    }

    /// <summary>
    /// Get the coins per tap for a particular
    /// </summary>
    /// <param name="rank"></param>
    /// <returns></returns>
    public static double GetCoinsPerTapRank(int rank)
    {
        PinataUpgradeData data = _allPinatasUpgradeData[rank];
        return data._coinAmountPerTap;
    }

    public static double GetEpicCoinTotalForRank(int rank)
    { 
        PinataUpgradeData data = _allPinatasUpgradeData[rank];
        return data._epicCoinAmountTotal;
    }

    public static int GetUpgradePointsNeededForRank(int rank)
    {
        PinataUpgradeData data = _allPinatasUpgradeData[rank];
        return data._pointsToNextLevel;
    }

    public static PinataVfxConfig GetVfxConfigForRank(int rank)
    {
        return _allPinatasVfxConfigs[rank];
    }

    public static void ForcePinataRank(int rank)
    {
        _forcePinataRank = rank;
    }

    private static void ParseUnlockLevels(string tuning)
    {
        _pinataUnlockLevels = new List<int>();
        // Empty entries are dropped, and int.Parse throws on anything that is not an integer.
        string[] values = tuning.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0, c = values.Length; i < c; i++)
        {
            _pinataUnlockLevels.Add(int.Parse(values[i]));
        }
    }

    private static void ParsePointsPerUpgrade(string tuning)
    {
        _pointsToUpgradeList = new List<int>();
        string[] values = tuning.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0, c = values.Length; i < c; i++)
        {
            _pointsToUpgradeList.Add(int.Parse(values[i]));
        }
    }

    /// <summary>
    /// Parse the tuning values to get the upgrade points and reward amounts
    /// </summary>
    /// <param name="tuning"></param>
    private static void ParseUpgradeTuning(string tuning)
    {
        _allPinatasUpgradeData = new List<PinataUpgradeData>();

        int pinataCount = 0;

        // Each run of four comma-joined unsigned integers becomes the next rank's data, and text
        // between matches is ignored. Example: "10,5,100,200" gives 10 points to the next level, 5
        // per tap, a 100 total and a 200 epic total.
        foreach (Match matchObj in Regex.Matches(tuning, "(\\d+,\\d+,\\d+,\\d+)"))
        {
            string[] myValues = matchObj.Groups[0].Value.Split(',');
            int valueIndex = 0;

            PinataUpgradeData data = new PinataUpgradeData();

            data._pointsToNextLevel = int.Parse(myValues[valueIndex++]);
            data._coinAmountPerTap = double.Parse(myValues[valueIndex++]);
            data._coinAmountTotal = double.Parse(myValues[valueIndex++]);
            data._epicCoinAmountTotal = double.Parse(myValues[valueIndex++]);

            _allPinatasUpgradeData.Add(data);
            pinataCount++;

            if (pinataCount >= CURRENT_PINATA_TOTAL)
            {
                pinataCount = 0;
            }
        }
    }

    public static void ParseVfxTuning(string tuning)
    {
        _allPinatasVfxConfigs = new List<PinataVfxConfig>();

        int pinataCount = 0;
        int effectCount = 0;

        // Every three five-number matches form one rank's tap, break and epic-break rows, in that
        // order; a new config is created at the start of each triple.
        foreach (Match matchObj in Regex.Matches(tuning, "(\\d+),(\\d+),(\\d+),(\\d+),(\\d+)"))
        {
            if (effectCount == 0)
            {
                _allPinatasVfxConfigs.Add(new PinataVfxConfig());
            }

            List<KeyValuePair<int, int>> vfxConfigRow = new List<KeyValuePair<int, int>>();
            for (int i = 1; i < CURRENT_VFX_TOTAL + 1; i++)
            {
                int vfxValue = int.Parse(matchObj.Groups[i].Value);
                // Only positive values are kept, as pairs of effect index (0–4) and value.
                // Example: "0,3,0,0,1" gives [(1,3),(4,1)].
                if (vfxValue > 0)
                {
                    vfxConfigRow.Add(new KeyValuePair<int, int>(i - 1, vfxValue)); //Since vfx's start at 0 and going up
                }
            }

            switch (effectCount)
            {
                case 0:
                    _allPinatasVfxConfigs[pinataCount]._tapEffects = vfxConfigRow;
                    break;
                case 1:
                    _allPinatasVfxConfigs[pinataCount]._breakEffects = vfxConfigRow;
                    break;
                case 2:
                    _allPinatasVfxConfigs[pinataCount]._epicBreakEffects = vfxConfigRow;
                    break;
            }

            effectCount++;
            if (effectCount >= 3)
            {
                effectCount = 0;
                pinataCount++;
            }
        }
    }
}
