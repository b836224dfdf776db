using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DG.Tweening;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Shared helpers: delayed calls, layers, number and timer texts, time stamps, tuning text
/// parsing, JSON and device information.
/// </summary>
public static class HelperMethods
{
    // Lines end in '\n'; a '\r' left by CRLF text stays on the line (number parsing skips it).
    public static readonly char[] SPLIT_NEWLINES = new char[] { '\n' };
    public static readonly char[] SPLIT_TAB = new char[] { '\t' };
    public static readonly char[] SPLIT_COMMA = new char[] { ',' };
    public static readonly char[] SPLIT_COMMA_OR_SPACE = new char[] { ',', ' ' };
    public static readonly char[] SPLIT_NEWLINES_COMMA_TAB = new char[] { '\r', '\n', ',', '\t' };

    static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    // Suffix letters of the short number notation: index 1 is thousands, 2 millions, and so on.
    static readonly string[] NUMBER_LETTERS = new string[] { "", "K", "M", "B", "T", "Q" };

    static readonly Regex EMAIL_REGEX = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.CultureInvariant);

    static CallAfterDelayObj _globalCaller;
    static string _launchedGuid;

    #region Delayed calls

    /// <summary>
    /// Calls action after delay seconds (delay 0: next frame), counted in game time or, with
    /// useUnscaledTime, in real time. A call made while a slot machine is up runs on the
    /// machine's caller, so leaving the machine (UiManager.ShowLobby stops those coroutines)
    /// drops it; otherwise it runs on a caller that lives for the whole session.
    /// </summary>
    public static void CallAfterDelay(Action action, float delay = 0f, bool useUnscaledTime = false)
    {
        if (action == null)
        {
            return;
        }
        bool inMachine = UiManager.instance != null && UiManager.instance.InSlotMachine;
        GetCaller(inMachine).CallAfterDelay(action, delay, useUnscaledTime);
    }

    /// <summary>
    /// Calls action on the first frame the condition holds (at once when it already holds).
    /// </summary>
    public static void CallAfterCondition(Action action, Func<bool> condition)
    {
        if (action == null)
        {
            return;
        }
        GetCaller(false).CallAfterCondition(action, condition);
    }

    static CallAfterDelayObj GetCaller(bool onSlotMachine)
    {
        if (onSlotMachine && SlotMachine.instance != null && SlotMachine.instance._callAfterDelay != null && SlotMachine.instance._callAfterDelay.gameObject.activeInHierarchy)
        {
            return SlotMachine.instance._callAfterDelay;
        }
        if (_globalCaller == null)
        {
            GameObject go = new GameObject("CallAfterDelay");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _globalCaller = go.AddComponent<CallAfterDelayObj>();
        }
        return _globalCaller;
    }

    #endregion

    #region Objects and layers

    /// <summary>
    /// Moves the object, and with includeChildren its whole hierarchy, to the named layer.
    /// </summary>
    public static void ChangeLayer(this GameObject go, string layerName, bool includeChildren = true)
    {
        int layer = LayerMask.NameToLayer(layerName);
        if (layer < 0)
        {
            FC.Debug.LogError("HelperMethods.ChangeLayer: unknown layer '" + layerName + "'");
            return;
        }
        ChangeLayer(go, layer, includeChildren);
    }

    public static void ChangeLayer(this GameObject go, int layer, bool includeChildren = true)
    {
        if (go == null)
        {
            return;
        }
        go.layer = layer;
        if (includeChildren)
        {
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                ChangeLayer(t.GetChild(i).gameObject, layer, true);
            }
        }
    }

    public static void ChangeLayersRecursively(Transform root, string layerName)
    {
        if (root == null)
        {
            return;
        }
        ChangeLayer(root.gameObject, layerName, true);
    }

    /// <summary>
    /// Depth-first search of the whole hierarchy below parent for a child with the given name.
    /// </summary>
    public static Transform FindDeepChild(Transform parent, string name)
    {
        if (parent == null)
        {
            return null;
        }
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindDeepChild(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static T GetOrAddComponent<T>(this Transform t) where T : Component
    {
        return GetOrAddComponent<T>(t.gameObject);
    }

    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component == null)
        {
            component = go.AddComponent<T>();
        }
        return component;
    }

    /// <summary>
    /// "Root/Child/Grandchild" for logs.
    /// </summary>
    public static string GetFullHierarchyPath(this Transform t)
    {
        if (t == null)
        {
            return "null";
        }
        StringBuilder sb = new StringBuilder(t.name);
        for (Transform p = t.parent; p != null; p = p.parent)
        {
            sb.Insert(0, p.name + "/");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Puts t under parent, stretched over the whole of it.
    /// </summary>
    public static void ParentToStretched(this Transform t, Transform parent)
    {
        t.SetParent(parent, false);
        t.localScale = Vector3.one;
        t.localRotation = Quaternion.identity;
        RectTransform rt = t as RectTransform;
        if (rt != null)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
        else
        {
            t.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Moves t in world space to end along a quadratic curve whose middle is pulled by
    /// curveOffset.
    /// </summary>
    public static Tweener DOCurvedMove(this Transform t, Vector3 end, Vector3 curveOffset, float time)
    {
        bool started = false;
        Vector3 start = t.position;
        Vector3 control = Vector3.zero;
        return DOTween.To(() => 0f, x =>
        {
            if (!started)
            {
                started = true;
                start = t.position;
                control = (start + end) * 0.5f + curveOffset;
            }
            if (t != null)
            {
                t.position = Bezier(start, control, end, x);
            }
        }, 1f, time).SetTarget(t);
    }

    /// <summary>
    /// Moves t in world space to end along a curve in the x/y plane: the middle of the path is
    /// pushed sideways, perpendicular to the direction of travel, by power units (negative bends
    /// the other way).
    /// </summary>
    public static Tweener DOCurvedMove2D(this Transform t, Vector3 end, float power, float time)
    {
        bool started = false;
        Vector3 start = t.position;
        Vector3 control = Vector3.zero;
        return DOTween.To(() => 0f, x =>
        {
            if (!started)
            {
                started = true;
                start = t.position;
                Vector3 dir = end - start;
                Vector3 side = new Vector3(-dir.y, dir.x, 0f);
                if (side.sqrMagnitude > 0f)
                {
                    side.Normalize();
                }
                control = (start + end) * 0.5f + side * power;
            }
            if (t != null)
            {
                t.position = Bezier(start, control, end, x);
            }
        }, 1f, time).SetTarget(t);
    }

    static Vector3 Bezier(Vector3 a, Vector3 b, Vector3 c, float x)
    {
        float u = 1f - x;
        return a * (u * u) + b * (2f * u * x) + c * (x * x);
    }

    public static Rect Union(Rect a, Rect b)
    {
        return Rect.MinMaxRect(Mathf.Min(a.xMin, b.xMin), Mathf.Min(a.yMin, b.yMin), Mathf.Max(a.xMax, b.xMax), Mathf.Max(a.yMax, b.yMax));
    }

    /// <summary>
    /// The smallest rect holding all the rects; an empty list gives a zero rect.
    /// </summary>
    public static Rect Union(IEnumerable<Rect> rects)
    {
        bool first = true;
        Rect result = new Rect(0f, 0f, 0f, 0f);
        foreach (Rect r in rects)
        {
            result = first ? r : Union(result, r);
            first = false;
        }
        return result;
    }

    #endregion

    #region Numbers

    /// <summary>
    /// Short notation with at most one decimal, cut not rounded: 1550 gives "1.5K", 12345678
    /// "12.3M". Without shortenThousands, amounts under a million stay whole with group
    /// separators ("150,000").
    /// </summary>
    public static string ConvertToShortNumberNotation(this double value, bool shortenThousands = true)
    {
        int letterIndex = GetLetterIndex(value);
        if (!shortenThousands && letterIndex == 1)
        {
            letterIndex = 0;
        }
        return FormatShort(value, letterIndex, 1, false);
    }

    /// <summary>
    /// Short notation using the value's own letter, which is handed back so other amounts can be
    /// shown in the same unit.
    /// </summary>
    public static string ConvertToShortNumberNotation(this double value, out int letterIndex)
    {
        return ConvertToShortNumberNotation(value, out letterIndex, -1);
    }

    /// <summary>
    /// Short notation in the given letter (-1: the value's own letter); letterIndex is the letter
    /// used.
    /// </summary>
    public static string ConvertToShortNumberNotation(this double value, out int letterIndex, int forcedLetterIndex)
    {
        letterIndex = forcedLetterIndex >= 0 ? Mathf.Min(forcedLetterIndex, NUMBER_LETTERS.Length - 1) : GetLetterIndex(value);
        return FormatShort(value, letterIndex, 1, false);
    }

    /// <summary>
    /// Short notation with three significant digits, trailing zeros dropped: "1.23M", "12.3M",
    /// "123M".
    /// </summary>
    public static string ConvertToShortNumberNotation3(double value, bool shortenThousands = true)
    {
        int letterIndex = GetLetterIndex(value);
        if (!shortenThousands && letterIndex == 1)
        {
            letterIndex = 0;
        }
        return FormatShort(value, letterIndex, -1, false);
    }

    /// <summary>
    /// Three significant digits with trailing zeros kept ("1.00M", "12.5K"); amounts under a
    /// thousand are whole numbers.
    /// </summary>
    public static string ConvertToShortNumberNotationAlways3(double value)
    {
        return FormatShort(value, GetLetterIndex(value), -1, true);
    }

    /// <summary>
    /// The short-notation letter of a value: 0 under a thousand, 1 thousands (K), 2 millions (M),
    /// 3 billions (B), 4 trillions (T), 5 and above (Q).
    /// </summary>
    public static int GetLetterIndex(double value)
    {
        double abs = Math.Abs(value);
        int index = 0;
        while (abs >= 1000d && index < NUMBER_LETTERS.Length - 1)
        {
            abs /= 1000d;
            index++;
        }
        return index;
    }

    /// <summary>
    /// decimals &gt;= 0 keeps that many decimals; -1 keeps three significant digits.
    /// </summary>
    static string FormatShort(double value, int letterIndex, int decimals, bool keepZeros)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            return "0";
        }
        if (letterIndex <= 0)
        {
            return Math.Truncate(value).ToString("N0", CultureInfo.InvariantCulture);
        }

        double scaled = value / Math.Pow(1000d, letterIndex);
        double abs = Math.Abs(scaled);
        if (decimals < 0)
        {
            decimals = abs >= 100d ? 0 : (abs >= 10d ? 1 : 2);
        }
        double factor = Math.Pow(10d, decimals);
        // Cut, not rounded, so an amount never shows as more than it is.
        double cut = Math.Truncate(scaled * factor + (scaled >= 0 ? 1e-9 : -1e-9)) / factor;

        string format = decimals == 0 ? "#,0" : "#,0." + new string(keepZeros ? '0' : '#', decimals);
        return cut.ToString(format, CultureInfo.InvariantCulture) + NUMBER_LETTERS[letterIndex];
    }

    public static int IntPow(int x, uint power)
    {
        int result = 1;
        while (power != 0)
        {
            if ((power & 1) == 1)
            {
                result *= x;
            }
            x *= x;
            power >>= 1;
        }
        return result;
    }

    /// <summary>
    /// Modulo that is never negative for a positive m: Mod(-1, 5) is 4.
    /// </summary>
    public static int Mod(int x, int m)
    {
        int r = x % m;
        return r < 0 ? r + m : r;
    }

    public static bool NearlyEquals(float a, float b, float epsilon)
    {
        return Math.Abs(a - b) <= epsilon;
    }

    public static double RoundToDigits(this double value, int digits)
    {
        return Math.Round(value, digits, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates with the engine's random).
    /// </summary>
    public static void Shuffle<T>(IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    /// <summary>
    /// The bet that a theme's tuning values are written for: the paytable bet when the theme sets
    /// one, otherwise the payout base of the loaded machine.
    /// </summary>
    public static double GetBaseBet(SlotMachineThemeConfig themeConfig)
    {
        if (themeConfig != null && themeConfig._usePaytableBet && themeConfig._paytableBet > 0)
        {
            return themeConfig._paytableBet;
        }
        return PaylineResult.GetPayoutBaseValue();
    }

    #endregion

    #region Time

    /// <summary>
    /// A DateTime counts as set once it holds anything but the default (DateTime.MinValue).
    /// </summary>
    public static bool IsSet(this DateTime date)
    {
        return date != DateTime.MinValue;
    }

    /// <summary>
    /// Whole seconds from 1970-01-01 to the clock value of date.
    /// </summary>
    public static long TotalSeconds(this DateTime date)
    {
        return (long)(date - new DateTime(1970, 1, 1, 0, 0, 0, date.Kind)).TotalSeconds;
    }

    public static long ConvertToUnixTimestamp(DateTime date)
    {
        DateTime utc = date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date;
        return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, utc.Kind)).TotalSeconds;
    }

    /// <summary>
    /// A UTC DateTime from seconds since 1970-01-01.
    /// </summary>
    public static DateTime ConvertFromUnixTimestamp(double timestamp)
    {
        return UNIX_EPOCH.AddSeconds(timestamp);
    }

    /// <summary>
    /// The first Monday 00:00 after date (a Monday gives the Monday a week later).
    /// </summary>
    public static DateTime GetNextMondayMidnight(this DateTime date)
    {
        int daysUntilMonday = ((int)DayOfWeek.Monday - (int)date.DayOfWeek + 7) % 7;
        if (daysUntilMonday == 0)
        {
            daysUntilMonday = 7;
        }
        return date.Date.AddDays(daysUntilMonday);
    }

    /// <summary>
    /// "MM:SS", with all the minutes in the first part (75 minutes give "75:00").
    /// </summary>
    public static string ToStringMinutesSeconds(this TimeSpan time)
    {
        if (time < TimeSpan.Zero)
        {
            time = TimeSpan.Zero;
        }
        return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", (int)time.TotalMinutes, time.Seconds);
    }

    /// <summary>
    /// The time in its largest whole unit: number "3", units "days".
    /// </summary>
    public static void GetTimerText(TimeSpan time, out string number, out string units)
    {
        if (time < TimeSpan.Zero)
        {
            time = TimeSpan.Zero;
        }
        int value;
        string unit;
        if (time.TotalDays >= 1d)
        {
            value = (int)time.TotalDays;
            unit = "day";
        }
        else if (time.TotalHours >= 1d)
        {
            value = (int)time.TotalHours;
            unit = "hour";
        }
        else if (time.TotalMinutes >= 1d)
        {
            value = (int)time.TotalMinutes;
            unit = "minute";
        }
        else
        {
            value = (int)time.TotalSeconds;
            unit = "second";
        }
        number = value.ToString(CultureInfo.InvariantCulture);
        units = value == 1 ? unit : unit + "s";
    }

    public static string GetTimerText(TimeSpan time)
    {
        string number;
        string units;
        GetTimerText(time, out number, out units);
        return number + " " + units;
    }

    /// <summary>
    /// Compact timer text of the two largest units, a zero second unit left out: "1h30m", "2d",
    /// "45s".
    /// </summary>
    public static string GetTimerTextSmall(TimeSpan time)
    {
        if (time < TimeSpan.Zero)
        {
            time = TimeSpan.Zero;
        }
        int days = (int)time.TotalDays;
        if (days > 0)
        {
            return days + "d" + (time.Hours > 0 ? time.Hours + "h" : string.Empty);
        }
        if (time.Hours > 0)
        {
            return time.Hours + "h" + (time.Minutes > 0 ? time.Minutes + "m" : string.Empty);
        }
        if (time.Minutes > 0)
        {
            return time.Minutes + "m" + (time.Seconds > 0 ? time.Seconds + "s" : string.Empty);
        }
        return time.Seconds + "s";
    }

    #endregion

    #region Text and data

    public static bool IsValidEmail(string email)
    {
        return !string.IsNullOrEmpty(email) && EMAIL_REGEX.IsMatch(email.Trim());
    }

    /// <summary>
    /// The text cut to at most maxLength characters.
    /// </summary>
    public static string MaxLength(string text, int maxLength)
    {
        if (text == null || text.Length <= maxLength)
        {
            return text;
        }
        return text.Substring(0, maxLength);
    }

    /// <summary>
    /// The parsed object, or null (default) when the JSON does not parse.
    /// </summary>
    public static T ParseJson<T>(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return default(T);
        }
        try
        {
            return JsonReader.Deserialize<T>(json);
        }
        catch (Exception e)
        {
            FC.Debug.LogWarning("HelperMethods.ParseJson<" + typeof(T).Name + ">: " + e.Message);
            return default(T);
        }
    }

    public static string WriteJson(object value)
    {
        return JsonWriter.Serialize(value);
    }

    /// <summary>
    /// Tuning text holding several named blocks, each started by a line "[[name]]"; gives each
    /// name with the block's text (lines up to the next block).
    /// </summary>
    public static List<KeyValuePair<string, string>> GetTuningBlocks(string data)
    {
        List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
        if (string.IsNullOrEmpty(data))
        {
            return result;
        }
        string name = null;
        StringBuilder sb = new StringBuilder();
        foreach (string rawLine in data.Split(SPLIT_NEWLINES, StringSplitOptions.None))
        {
            string line = rawLine.Trim();
            if (line.StartsWith("[[") && line.EndsWith("]]") && line.Length > 4)
            {
                if (name != null)
                {
                    result.Add(new KeyValuePair<string, string>(name, sb.ToString()));
                }
                name = line.Substring(2, line.Length - 4).Trim();
                sb.Length = 0;
            }
            else if (name != null)
            {
                sb.Append(rawLine.TrimEnd('\r')).Append('\n');
            }
        }
        if (name != null)
        {
            result.Add(new KeyValuePair<string, string>(name, sb.ToString()));
        }
        return result;
    }

    /// <summary>
    /// Tuning text holding named items, each started by a line "[name]"; gives each name with the
    /// non-empty lines below it (the first of them is the item's header row).
    /// </summary>
    public static List<KeyValuePair<string, string[]>> GetTuningItems(string data)
    {
        List<KeyValuePair<string, string[]>> result = new List<KeyValuePair<string, string[]>>();
        if (string.IsNullOrEmpty(data))
        {
            return result;
        }
        string name = null;
        List<string> lines = new List<string>();
        foreach (string rawLine in data.Split(SPLIT_NEWLINES, StringSplitOptions.None))
        {
            string line = rawLine.Trim();
            if (line.StartsWith("[") && line.EndsWith("]") && !line.StartsWith("[[") && line.Length > 2)
            {
                if (name != null)
                {
                    result.Add(new KeyValuePair<string, string[]>(name, lines.ToArray()));
                }
                name = line.Substring(1, line.Length - 2).Trim();
                lines.Clear();
            }
            else if (name != null && line.Length > 0)
            {
                lines.Add(rawLine.TrimEnd('\r'));
            }
        }
        if (name != null)
        {
            result.Add(new KeyValuePair<string, string[]>(name, lines.ToArray()));
        }
        return result;
    }

    #endregion

    #region App and device

    public static bool IsApplicationPlaying()
    {
        return Application.isPlaying;
    }

    public static string DeviceId
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    /// <summary>
    /// The operating system name sent to the server: "android", "ios", "webgl", "osx", "windows"
    /// or "linux".
    /// </summary>
    public static string OperatingSystem
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "android";
                case RuntimePlatform.IPhonePlayer:
                    return "ios";
                case RuntimePlatform.WebGLPlayer:
                    return "webgl";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "osx";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "windows";
                default:
                    return "linux";
            }
        }
    }

    /// <summary>
    /// The content-pack platform folder name of the running build.
    /// </summary>
    public static string Platform
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WebGLPlayer:
                    return "WebGL";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "StandaloneOSX";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "StandaloneWindows";
                default:
                    return "StandaloneLinux64";
            }
        }
    }

    /// <summary>
    /// The loaded machine's name, "lobby" when none is loaded.
    /// </summary>
    public static string CurrentSlotMachineName
    {
        get
        {
            SlotMachine sm = SlotMachine.instance;
            if (sm != null && sm._themeConfig != null && !string.IsNullOrEmpty(sm._themeConfig._name))
            {
                return sm._themeConfig._name;
            }
            return "lobby";
        }
    }

    /// <summary>
    /// The tournament layout applies in an entered, non-progressive tournament of the loaded
    /// theme, and while timed quests or a dice event are active.
    /// </summary>
    public static bool UseTournamentLayout()
    {
        SlotMachine sm = SlotMachine.instance;
        if (sm == null || sm._themeConfig == null)
        {
            return false;
        }
        if (TimedEventQuestsManager.instance != null && TimedEventQuestsManager.instance.HasActiveQuests())
        {
            return true;
        }
        if (DiceGameManager.HasActiveEvent())
        {
            return true;
        }
        TournamentDataManager tournaments = TournamentDataManager.instance;
        return tournaments != null
            && UiManager.instance != null
            && UiManager.instance._enterTournament
            && tournaments.TryGetProgressiveTournament(sm._themeConfig._id) == null
            && tournaments.TournamentForThemeExists(sm._themeConfig._id);
    }

    /// <summary>
    /// Called whenever the game starts with a known player guid; the first time for a guid in
    /// this session it is kept for the debug info and a session start event is sent.
    /// </summary>
    public static void LaunchedGameAndGuidHasBeenSet(string guid)
    {
        if (string.IsNullOrEmpty(guid) || guid == _launchedGuid)
        {
            return;
        }
        _launchedGuid = guid;
        FC.Debug.Log("HelperMethods.LaunchedGameAndGuidHasBeenSet: guid=" + guid);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.session, TrackingEventType.game_start)
        {
            sub3 = CurrentSlotMachineName,
            cnt = 1
        });
    }

    /// <summary>
    /// The client's identity and device, one "name: value" per line, for support mails and log
    /// dumps.
    /// </summary>
    public static string GetClientDebugInfo()
    {
        StringBuilder sb = new StringBuilder();
        foreach (string line in GetLoggingHeaderGetDeviceInfo())
        {
            sb.AppendLine(line);
        }
        return sb.ToString().TrimEnd();
    }

    public static List<string> GetLoggingHeaderGetDeviceInfo()
    {
        List<string> info = new List<string>();
        DataPersister dp = DataPersister.instance;
        string guid = dp != null && dp._data != null ? dp._data.guid : _launchedGuid;
        info.Add("guid: " + (guid ?? string.Empty));
        info.Add("fbId: " + (dp != null ? dp._FacebookUserId ?? string.Empty : string.Empty));
        info.Add("deviceId: " + DeviceId);
        info.Add("version: " + AppVersion._VersionNumber + " (" + Application.version + ")");
        info.Add("platform: " + Platform);
        info.Add("os: " + SystemInfo.operatingSystem);
        info.Add("device: " + SystemInfo.deviceModel);
        info.Add("memory: " + SystemInfo.systemMemorySize + "MB");
        info.Add("screen: " + Screen.width + "x" + Screen.height);
        info.Add("time: " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC");
        return info;
    }

    #endregion
}
