using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// The player's experience. Level and experience live in the saved data; the experience each level
/// needs comes from the tuning's level table, and experience levelling is enabled only when the
/// tuning carries one (otherwise levels come from quests alone).
/// </summary>
public class ExpManagerModel
{
	/// <summary>
	/// Experience per coin bet when the theme sets no custom rate.
	/// </summary>
	public const double EXPERIENCE_PER_BET_COIN = 1.0;

	public ExpManager _view;

	public bool _enabled;

	/// <summary>
	/// _expLevels[level] is the experience that completes that level; the last level is the max.
	/// </summary>
	public List<double> _expLevels = new List<double>();

	public event Action<int> _onLevelIncreased;

	public ExpManagerModel(ExpManager view)
	{
		_view = view;
	}

	public int _expLevel
	{
		get { return DataPersister.instance._data.xpLevel; }
	}

	public double _expAmount
	{
		get { return DataPersister.instance._data.xpAmount; }
	}

	public double _nextExpAmount
	{
		get { return GetExpForLevel(_expLevel); }
	}

	/// <summary>
	/// Reads the tuning's "level&lt;TAB&gt;experience" rows; a level missing from the table needs as
	/// much as the level before it.
	/// </summary>
	public void LoadTuningData(TuningData tuning)
	{
		var table = new SortedDictionary<int, double>();
		if (!string.IsNullOrEmpty(tuning._xpl))
		{
			foreach (Match match in Regex.Matches(tuning._xpl, @"(\d+)\t(\d+\.?\d*)"))
			{
				table[int.Parse(match.Groups[1].Value)] = double.Parse(match.Groups[2].Value);
			}
		}

		_expLevels = new List<double>();
		double previous = 0;
		foreach (KeyValuePair<int, double> row in table)
		{
			while (_expLevels.Count < row.Key)
			{
				_expLevels.Add(previous);
			}
			_expLevels.Add(row.Value);
			previous = row.Value;
		}
		_enabled = _expLevels.Count > 1;
	}

	/// <summary>
	/// The level and experience are read from the saved data, so restoring only has to make sure
	/// the saved level is a known one.
	/// </summary>
	public void RestoreFromDataPersister(PersistedData data)
	{
		if (_enabled && data.xpLevel >= _expLevels.Count)
		{
			data.xpLevel = _expLevels.Count - 1;
		}
	}

	public double GetExpForLevel(int level)
	{
		if (_expLevels.Count == 0)
		{
			return 0;
		}
		return _expLevels[Math.Max(0, Math.Min(level, _expLevels.Count - 1))];
	}

	/// <param name="whenDisabled">The answer while experience levelling is off.</param>
	public bool AtMaxLevel(bool whenDisabled)
	{
		if (!_enabled)
		{
			return whenDisabled;
		}
		return _expLevel >= _expLevels.Count - 1;
	}

	public bool WillLevelUp()
	{
		return _enabled && _view.WillLevelUp();
	}

	/// <summary>
	/// The experience a bet earns: the theme's rate per coin bet, times the multiplier and the VIP
	/// experience multiplier. It is added to the player's experience and returned.
	/// </summary>
	public double AddExperienceFromBetAmount(double betAmount, double multiplier)
	{
		if (!_enabled)
		{
			return 0;
		}

		double rate = EXPERIENCE_PER_BET_COIN;
		SlotMachineThemeConfig theme = Brain.instance._slotMachineModel._themeConfig;
		if (theme._useCustomExperienceFromBet)
		{
			rate = theme._customExperienceFromBet;
		}

		double experience = betAmount * rate * multiplier * Brain.instance._vipManagerModel.GetCurrentXpMultiplier();
		AddExperienceRaw(experience, false);
		return experience;
	}

	/// <summary>
	/// Adds experience as given. With checkForLevelUp every level the experience completes is taken
	/// at once; the spin passes false because its own flow shows the level-up.
	/// </summary>
	public void AddExperienceRaw(double experience, bool checkForLevelUp = true)
	{
		if (!_enabled)
		{
			return;
		}

		DataPersister.instance._data.xpAmount = _expAmount + experience;

		if (checkForLevelUp)
		{
			while (!AtMaxLevel(true) && _expAmount >= _nextExpAmount)
			{
				IncrementLevel();
			}
		}
	}

	/// <summary>
	/// Takes one level: the experience that completed it is spent, the saved level goes up and
	/// the view and the level listeners are told.
	/// </summary>
	public void IncrementLevel()
	{
		PersistedData pd = DataPersister.instance._data;
		pd.xpAmount = Math.Max(0, _expAmount - _nextExpAmount);
		pd.xpLevel = _expLevel + 1;

		_view.IncrementLevel();
		OnLevelIncreased(_expLevel);
	}

	/// <summary>
	/// Tells the level listeners, and the bar, which shows the saved level.
	/// </summary>
	public void OnLevelIncreased(int level)
	{
		_view.ResetBar(false);
		if (_onLevelIncreased != null)
		{
			_onLevelIncreased(level);
		}
	}
}
