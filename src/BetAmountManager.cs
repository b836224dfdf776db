using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The bet amounts a player may choose, by level and theme, read from the tuning:
/// _bal rows are "theme&lt;TAB&gt;level&lt;TAB&gt;bet,bet,..." (theme "*" for every theme) and a level
/// keeps the bets of the highest row not above it; _dbi rows are "theme&lt;TAB&gt;index" for the
/// default bet; _sbs lists the small bets that go in front of the regular ones.
/// </summary>
public class BetAmountManager : MonoBehaviour
{
	public const string ALL_THEMES = "*";
	public const string NO_BET_UPSELL_FLAG = "noBetUpsell";

	public static double[] _smallBets = new double[0];
	public static bool _smallBetsEnabled;
	public static bool _noBetUpsell;

	private static Dictionary<string, SortedDictionary<int, double[]>> _betTables = new Dictionary<string, SortedDictionary<int, double[]>>();
	private static Dictionary<string, int> _defaultBetIndex = new Dictionary<string, int>();

	private void Awake()
	{
		TuningDataManager.instance.AddOnGotTuningDataCallback(LoadTuningData);
	}

	private void OnDestroy()
	{
		if (TuningDataManager.instance != null)
		{
			TuningDataManager.instance.RemoveOnGotTuningDataCallback(LoadTuningData);
		}
	}

	public static void LoadTuningData(TuningData tuning)
	{
		_betTables = new Dictionary<string, SortedDictionary<int, double[]>>();
		if (!string.IsNullOrEmpty(tuning._bal))
		{
			foreach (Match match in Regex.Matches(tuning._bal, @"(\S+)\t(\d+)\t([\d\.,]+)"))
			{
				string theme = match.Groups[1].Value.ToLower();
				SortedDictionary<int, double[]> table;
				if (!_betTables.TryGetValue(theme, out table))
				{
					table = new SortedDictionary<int, double[]>();
					_betTables.Add(theme, table);
				}
				table[int.Parse(match.Groups[2].Value)] = ParseBets(match.Groups[3].Value);
			}
		}

		_defaultBetIndex = new Dictionary<string, int>();
		if (!string.IsNullOrEmpty(tuning._dbi))
		{
			foreach (Match match in Regex.Matches(tuning._dbi, @"(\S+)\t(\d+)"))
			{
				_defaultBetIndex[match.Groups[1].Value.ToLower()] = int.Parse(match.Groups[2].Value);
			}
		}

		_smallBets = string.IsNullOrEmpty(tuning._sbs) ? new double[0] : ParseBets(tuning._sbs);
		_smallBetsEnabled = _smallBets.Length > 0;
		_noBetUpsell = tuning.HasFlag(NO_BET_UPSELL_FLAG);
	}

	/// <summary>
	/// The bets open at a level, small bets first when asked; null while no tuning has arrived.
	/// </summary>
	public static double[] GetBetAmountsForLevelAndTheme(int level, string themeId, bool includeSmallBets = true)
	{
		SortedDictionary<int, double[]> table = GetTable(themeId);
		if (table == null)
		{
			return null;
		}

		double[] bets = null;
		foreach (KeyValuePair<int, double[]> row in table)
		{
			if (bets != null && row.Key > level)
			{
				break;
			}
			bets = row.Value;
		}

		if (!includeSmallBets || !_smallBetsEnabled)
		{
			return (double[])bets.Clone();
		}
		var all = new List<double>(_smallBets);
		all.AddRange(bets);
		return all.ToArray();
	}

	public static double[] GetHighestLevelBetAmounts(string themeId)
	{
		SortedDictionary<int, double[]> table = GetTable(themeId);
		if (table == null)
		{
			return null;
		}

		double[] bets = null;
		foreach (KeyValuePair<int, double[]> row in table)
		{
			bets = row.Value;
		}
		return (double[])bets.Clone();
	}

	public static int GetDefaultBetAmountIndex(string themeId)
	{
		int index;
		if (themeId != null && _defaultBetIndex.TryGetValue(themeId.ToLower(), out index))
		{
			return index;
		}
		if (_defaultBetIndex.TryGetValue(ALL_THEMES, out index))
		{
			return index;
		}
		return 0;
	}

	/// <summary>
	/// How far bets have grown at the player's level: its lowest bet over the lowest bet of the
	/// first level. 1 without tuning.
	/// </summary>
	private static double GetBetInflation()
	{
		SortedDictionary<int, double[]> table = GetTable(null);
		if (table == null)
		{
			return 1;
		}

		double[] baseBets = null;
		foreach (KeyValuePair<int, double[]> row in table)
		{
			baseBets = row.Value;
			break;
		}
		double[] levelBets = GetBetAmountsForLevelAndTheme(DataPersister.instance._data.xpLevel, null, false);
		if (baseBets.Length == 0 || levelBets.Length == 0 || baseBets[0] <= 0)
		{
			return 1;
		}
		return levelBets[0] / baseBets[0];
	}

	/// <summary>
	/// A bet written for the first level, scaled to the bets of the player's level.
	/// </summary>
	public static double GetInflatedBetAmount(double bet)
	{
		return bet * GetBetInflation();
	}

	/// <summary>
	/// A bet at the player's level, scaled back to the bets of the first level.
	/// </summary>
	public static double GetNormalizedBetAmount(double bet)
	{
		return bet / GetBetInflation();
	}

	/// <summary>
	/// For tracking: the bet's place in the player's current bet list ("3/8"), "small 1/3" for a
	/// small bet, or the amount itself when it is in neither.
	/// </summary>
	public static string GetBetDescription(double bet)
	{
		int smallIndex = Array.IndexOf(_smallBets, bet);
		if (smallIndex >= 0)
		{
			return string.Format("small {0}/{1}", smallIndex + 1, _smallBets.Length);
		}

		double[] bets = GetBetAmountsForLevelAndTheme(DataPersister.instance._data.xpLevel, Brain.instance._slotMachineModel._themeConfig._id, false);
		int index = bets == null ? -1 : Array.IndexOf(bets, bet);
		if (index >= 0)
		{
			return string.Format("{0}/{1}", index + 1, bets.Length);
		}
		return bet.ToString("N0");
	}

	private static SortedDictionary<int, double[]> GetTable(string themeId)
	{
		SortedDictionary<int, double[]> table;
		if (!string.IsNullOrEmpty(themeId) && _betTables.TryGetValue(themeId.ToLower(), out table) && table.Count > 0)
		{
			return table;
		}
		if (_betTables.TryGetValue(ALL_THEMES, out table) && table.Count > 0)
		{
			return table;
		}
		return null;
	}

	private static double[] ParseBets(string text)
	{
		var bets = new List<double>();
		foreach (string part in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			bets.Add(double.Parse(part.Trim(), CultureInfo.InvariantCulture));
		}
		return bets.ToArray();
	}
}
