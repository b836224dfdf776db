/*
 * Tracks, per slot theme, the best single win and turns it into a mastery level and a star count
 * within that level. The per-level win thresholds come from tuning text. The static constructor
 * hooks into persisted-data and tuning-data loading: persisted data supplies the best-win
 * dictionary, tuning data fills the threshold table, and then listeners are told the model is
 * ready. Level and star lookups are cached per theme. CheckForMasteryStars, fed each win, stores a
 * new best; when that best reaches the next threshold it drops the theme's cache entries, logs a
 * tracking event and raises the new-star event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public static class MasteryStarsModel
{
    /// <summary>
    /// One inner list per level, in tuning order. The list index is the level number, and each
    /// entry is the win needed for one star of that level.
    /// </summary>
    private static List<List<double>> _allStarsData;
    private static List<string> _levelNames;

    /// <summary>
    /// Per-theme results of GetLevelForTheme and GetStarsInLevelForTheme. CheckForMasteryStars
    /// removes a theme's entries when a goal is reached, so the next lookup recomputes from the new
    /// best.
    /// </summary>
    private static Dictionary<string, int> _cachedLevelForTheme;
    private static Dictionary<string, int> _cachedStarsInLevelForTheme;

    public static PersistedData _pd { get; private set; }
    private static bool _loadedData;

    public static event Action _onMasterStarsDataLoaded;
    public static event Action _onNewStar;

    /// <summary>
    /// Runs on first use of the class and registers for both loads. The lookups below need both the
    /// persisted data and the parsed tuning table.
    /// </summary>
    static MasteryStarsModel()
    {
        DataPersister.instance.AddOnDataLoadedCallback(OnPersistedDataLoaded);
        TuningDataManager.instance.AddOnGotTuningDataCallback(OnTuningDataLoaded);

        _cachedLevelForTheme = new Dictionary<string, int>();
        _cachedStarsInLevelForTheme = new Dictionary<string, int>();
    }

    public static void AddOnMasterStarsDataLoadedCallback(Action cb)
    {
        // A null callback is ignored.
        if (cb == null)
            return;

        _onMasterStarsDataLoaded += cb;
        // A callback added after tuning data has loaded is invoked at once as well as subscribed,
        // so late subscribers still get the ready signal.
        if (_loadedData)
            cb();

    }

    public static void RemoveOnMasterStarsDataLoadedCallback(Action cb)
    {
        _onMasterStarsDataLoaded -= cb;
    }


    static void OnPersistedDataLoaded(PersistedData data)
    {
        _pd = data;
        // Guarantees a dictionary exists so later reads and writes of best wins need no null
        // check.
        if (_pd.highestWinForTheme == null)
            _pd.highestWinForTheme = new Dictionary<string, double>();
    }

    static void OnTuningDataLoaded(TuningData data)
    {
        // Thresholds are parsed before listeners are notified, because their handlers read levels
        // and stars. _loadedData, which gates CheckForMasteryStars, is set only afterwards.
        ParseTuningData(data._masteryStarsData);

        if (_onMasterStarsDataLoaded != null)
            _onMasterStarsDataLoaded();

        _loadedData = true;
    }

    /// <summary>
    /// True only at the last level with every star of it earned, which means the best win is at
    /// least the last level's final threshold.
    /// </summary>
    public static bool IsMaxLevelAndStars(string theme)
    {
        var level = GetLevelForTheme(theme);
        if (GetLevelForTheme(theme) == _allStarsData.Count - 1)
        {
            var maxStars = _allStarsData[level].Count;
            if (GetStarsInLevelForTheme(theme) == maxStars)
            {
                return true;
            }
        }

        return false;
    }

    public static double GetHighestWinForTheme(string theme)
    {
        double win;
        if (_pd.highestWinForTheme.TryGetValue(theme, out win))
        {
            return win;
        }
        return 0;
    }

    /// <summary>
    /// The level equals the number of fully completed levels, clamped to the last index. Example
    /// with thresholds [[100,200,300],[500,1000,2000]]: a win of 350 skips level 1 (2000 &gt; 350)
    /// and matches level 0 (300 &lt;= 350), giving 1. A win of 150 matches nothing and stays 0. A
    /// win of 2500 gives 2, which is clamped to 1.
    /// </summary>
    public static int GetLevelForTheme(string theme)
    {
        var level = 0;
        if (_cachedLevelForTheme.TryGetValue(theme, out level))
        {
            return level;
        }

        var win = GetHighestWinForTheme(theme);

        if (win > 0)
        {
            for (int i = _allStarsData.Count - 1; i >= 0; i--)
            {
                var maxIndex = _allStarsData[i].Count - 1;
                if (_allStarsData[i][maxIndex] <= win)
                {
                    level = i + 1;
                    break;
                }
            }

            if (level == _allStarsData.Count)
            {
                level = _allStarsData.Count - 1;
            }
        }
        else
        {
            level = 0;
        }

        _cachedLevelForTheme.Add(theme, level);

        return level;
    }

    public static int GetStarsInLevelForTheme(string theme)
    {
        var stars = 0;
        if (_cachedStarsInLevelForTheme.TryGetValue(theme, out stars))
        {
            return stars;
        }

        var level = GetLevelForTheme(theme);
        var win = GetHighestWinForTheme(theme);
        if (win > 0)
        {
            // Counts the leading thresholds of the theme's level that the best win reaches,
            // stopping at the first one it misses. With the thresholds above, 150 gives 1 star in
            // level 0, 350 gives 0 stars in level 1, and 2500 gives 3 stars in level 1.
            for (int i = 0, iMax = _allStarsData[level].Count; i < iMax; i++)
            {
                if (_allStarsData[level][i] <= win)
                {
                    stars++;
                }
                else
                {
                    break;
                }
            }
        }
        else
        {
            stars = 0;
        }

        _cachedStarsInLevelForTheme.Add(theme, stars);
        return stars;
    }

    public static string GetLevelName(int level)
    {
        return _levelNames[level];
    }

    public static double[] GetWinAmountsForLevel(int level)
    {
        return _allStarsData[level].ToArray();
    }

    /// <summary>
    /// Returns true only when the win is a new best for the theme and reaches the next goal. A zero
    /// win, or any call before tuning data has loaded, is ignored.
    /// </summary>
    public static bool CheckForMasteryStars(double totalWin, string currentTheme)
    {
        if (!_loadedData || totalWin == 0)
            return false;

        var highestWin = GetHighestWinForTheme(currentTheme);
        // Taken before the new win is stored, so an uncached level and stars come from the old best.
        var goal = GetNextGoal(currentTheme);

        if (highestWin > 0)
        {
            if (highestWin < totalWin)
            {
                _pd.highestWinForTheme[currentTheme] = totalWin;
            }
            else
            {
                // A win equal to or below the stored best stores nothing.
                return false;
            }
        }
        else
        {
            _pd.highestWinForTheme.Add(currentTheme, totalWin);
        }

        // -1 marks a theme already at its final star, so no win counts as a new star there.
        // Example: an old best of 350 gives a goal of 500, and a win of 600 then reports level 1
        // with 1 star.
        if (totalWin >= goal && goal != -1)
        {
            _cachedLevelForTheme.Remove(currentTheme);
            _cachedStarsInLevelForTheme.Remove(currentTheme);
            // The cache entries were removed just above, so the level name and star count sent are
            // recomputed from the new best. The win is truncated to an integer for the event
            // value.
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.feature, TrackingEventType.mastery_stars)
            {
                sub3 = GetLevelName(GetLevelForTheme(currentTheme)),
                sub4 = GetStarsInLevelForTheme(currentTheme).ToString(),
                val = (ulong)(totalWin)
            }, true);

            if (_onNewStar != null)
                _onNewStar();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the threshold of the next unearned star. That is the next one in the current level,
    /// the first of the next level when the current level is full, or -1 past the last level's last
    /// star.
    /// </summary>
    static double GetNextGoal(string theme)
    {
        var level = GetLevelForTheme(theme);
        var stars = GetStarsInLevelForTheme(theme);

        if (stars == _allStarsData[level].Count)
        {
            if (level == _allStarsData.Count - 1)
            {
                return -1;
            }
            else
            {
                return _allStarsData[level + 1][0];
            }
        }

        return _allStarsData[level][stars];
    }

    /// <summary>
    /// Each 'word,digits' pair adds one threshold. Consecutive pairs with the same word share a
    /// level, and a change of word starts a new level, so everything keeps the order of the text.
    /// Example: 'A,100 A,200 B,500' yields names [A, B] and thresholds [[100,200],[500]]. A word
    /// that reappears after another one starts a further level of its own.
    /// </summary>
    static void ParseTuningData(string data)
    {
        _allStarsData = new List<List<double>>();
        _levelNames = new List<string>();

        Regex rx = new Regex(@"(\w+)\,(\d+)");

        // Find matches.
        MatchCollection matches = rx.Matches(data);

        var totalMasteryLevels = 0;
        string lastLevelName = null;

        foreach (Match match in matches)
        {
            var levelName = match.Groups[1].Value;

            if (levelName != lastLevelName)
            {
                _levelNames.Add(levelName);
                lastLevelName = levelName;
                totalMasteryLevels++;
                _allStarsData.Add(new List<double>());
            }

            _allStarsData[totalMasteryLevels - 1].Add(double.Parse(match.Groups[2].Value));
        }
    }
}
