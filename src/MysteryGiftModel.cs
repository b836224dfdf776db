/*
 * Holds the level-to-coins mystery gift table parsed from tuning data and tracks the gift at the
 * player's level and the next one above it. Outside the vacation variant, the static constructor
 * registers for tuning data and level-ups. Each level change rescans the table and raises
 * _onMysteryGiftChanged with the next gift.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using FC;
using Debug=FC.Debug;


public static class MysteryGiftModel
{
	public struct MysteryGiftLevel
	{
		public ObscuredInt lvl;
		public ObscuredLong coins;

		public override string ToString()
		{
			return string.Format("level={0} coins={1:N0}", lvl, coins);
		}
	}


	public static List<MysteryGiftLevel> _data;

	public static MysteryGiftLevel _currentGift { get; private set; }
	public static MysteryGiftLevel _nextGift    { get; private set; }

	public static event Action<MysteryGiftLevel> _onMysteryGiftChanged;

	
	static MysteryGiftModel()
	{
		if (!GameSettings.instance._isSlotsVacation)
		{
			TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
			Brain.instance._xp._onLevelIncreased += OnLevelIncreased;
			// A level reached that holds a gift opens the window to collect it.
			Brain.instance._xp._onLevelIncreased += lvl => MysteryGiftWindow.TryShowForCollecting();
		}
	}

	
	static void GotTuningData(TuningData tuningData)
	{
		_data = new List<MysteryGiftLevel>();

		if(tuningData._mysteryGift == null)
		{
			Debug.LogError("Tuning data for mystery gift not found.");
			return;
		}

		// Each match is a pair of word tokens split by commas or whitespace, so "10, 5000" gives
		// level 10 with 5000 coins.
		var matches = Regex.Matches(tuningData._mysteryGift, "([\\w]+)(?:[, \\s]+)([\\w]+)(?:[\n\r]*)");

		foreach(Match match in matches)
		{
			int  lvl   = int.Parse(match.Groups[1].Value);
			long coins = long.Parse(match.Groups[2].Value);

			_data.Add(new MysteryGiftLevel { lvl=lvl, coins=coins });
		}

		// Recomputes the gifts for the stored level at once when XP is already initialised.
		if(ExpManager._init)
		{
			OnLevelIncreased((int)DataPersister.instance._data.xpLevel);
		}
	}

	
	static void OnLevelIncreased(int lvl)
	{
		bool foundNext = false;

		if(_data != null)
		{
			// The scan stops at the first entry above lvl, so the table needs ascending levels.
			// _currentGift changes only on an exact match and otherwise keeps its old value.
			for(int i = 0, n = _data.Count; i < n; i++)
			{
				ObscuredInt giftLvl = _data[i].lvl;

				if(giftLvl == lvl)
				{
					_currentGift = _data[i];
				}
				else if(giftLvl > lvl)
				{
					_nextGift = _data[i];
					foundNext = true;

					if(_onMysteryGiftChanged != null)
					{
						Debug.LogFormat("MysteryGift: next gift. {0}", _nextGift);
						_onMysteryGiftChanged.Invoke(_nextGift);
					}

					break;
				}
			}
		}

		// With no higher entry, the next gift becomes the default with level 0, which listeners
		// treat as none.
		if(!foundNext)
		{

			_nextGift = new MysteryGiftLevel();
			if(_onMysteryGiftChanged != null)
			{
				_onMysteryGiftChanged.Invoke(_nextGift);
			}
		}
	}
}
