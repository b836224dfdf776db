/*
 * Represents one quest or daily challenge read from a tab-separated data row, tracks progress
 * toward a target amount, and builds the text shown for it. ParseQuest fills three-slot arrays for
 * quantities, star bets and rewards, reads optional chest and timed-event columns, and then builds
 * the symbol list from _extraData. Daily challenges load their saved progress as soon as they are
 * parsed. During play, CheckSpinStartProgress reads the current slot machine model and calls
 * AddProgress, which checks the bet, applies bonus multipliers and calls SetProgress, so each
 * change is capped and saved. Progress is mostly saved as a fraction of the target, so loading
 * multiplies it back by the current _quantity.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using ZENLANIX;

/// <summary>
/// Instances come from ParseQuest, MakeDebugQuest or Empty. An Empty quest has type None and null
/// arrays, so among the members that read those arrays, only ToStringNewLine handles it, by
/// returning early.
/// </summary>
public class Quest {
	// Constants
	#region Constants

	// Theme whose bonus game quests are shown as "Wild Duel"
	private const string WILD_DUEL_THEME = "Shinobi";
	/// <summary>
	/// Theme whose WinXFreeSpins quests are shown as "Hero Respins".
	/// </summary>
	private const string HERO_RESPIN_THEME = "SMB1";
	#endregion
	
	// Data
	#region Data

	private double[] __quantity;
	/// <summary>
	/// Raw timed-event coin reward as parsed. It is read only through _timedEventCoinReward, which
	/// multiplies it by the current timed-event coin multiplier on every read.
	/// </summary>
	private double __timedEventCoinReward;
	
	/// <summary>
	/// Holds different data for different quest types: a comma-separated symbol list for symbol
	/// quests, an Event name for Event quests, a bonus type name for TriggerXBonusGames, or a theme
	/// id for machine-bound and daily challenge quests. RemoveThemeSpecific sets it to null.
	/// </summary>
	public string _extraData {get; private set;}
	/// <summary>
	/// The target is computed on every read from quantity slot 0. It is doubled when a non-daily
	/// quest's level equals the saved hard-mode level. For timed-event quests of the types
	/// ShouldApplyInflation lists, it is then multiplied by the timed-event coin multiplier.
	/// Example: a 1,000,000 WinX target at the hard-mode level with multiplier 1.5 gives 3,000,000.
	/// Saved progress is a fraction of this value, so a change to either setting rescales progress
	/// the next time it is loaded.
	/// </summary>
	public double _quantity { get {
		double value = __quantity[_starIndex];
		if(!_dailyChallenge && DataPersister.instance._data._questHardMode == _level) {
			value *= 2;
		}
		if(_timedEventKey.IsNotEmpty() && ShouldApplyInflation()) {
			value *= TimedEventQuestsManager.instance.GetCoinMultiplier();
		}
		return value;
	}}
	
	//daily challenge data
	public double _dcX { get {return __quantity[0];}}
	/// <summary>
	/// Daily challenges reuse the three quantity slots. Slot 0 is X, slot 1 is Y (the single-spin
	/// payout threshold that WinXSingleSpinY checks) and slot 2 is the points reward.
	/// </summary>
	public double _dcY { get {return __quantity[1];}}
	public double _dcPtsReward { get {return __quantity[2];}}
	
	/// <summary>
	/// Daily challenges also reuse the first two star-bet slots, for a coin reward and a date
	/// value. GetCoinWinnings returns slot 0 for them.
	/// </summary>
	public double _dcCoinReward { get {return _starBets[0];}}
	public double _dcDate { get {return _starBets[1];}}

	public Type _type {get; private set;}
	public Event _event {get; private set;}
	public int _level {get; private set;}
	public string _themeId {get; private set;}
	public double[] _starBets {get; private set;}
	public double[] _rewards {get; private set;}
	public string _displayName {get; private set;}
	public int _numChests {get; private set;}
	public List<ChestType> _chestRewards;
	public string _chestDropTable { get; private set; }
	public bool _dailyChallenge { get; private set; }
	public string _timedEventKey { get; private set; }
	public bool _popupShown { get; set; }
	public double _timedEventCoinReward {
		get {
			double d = __timedEventCoinReward * TimedEventQuestsManager.instance.GetCoinMultiplier();
			return d;
		}
		private set { 
			__timedEventCoinReward = value;
		}
	}
	/// <summary>
	/// Parsed from the third timed-event column by CardManagerModel.ParseDropData.
	/// </summary>
	public KeyValuePair<int, string>[] _timedEventCardData { get; private set; }
	/// <summary>
	/// Absolute progress, in the same units as _quantity. It is assigned only by SetProgress,
	/// DeserializeProgress and DebugDeserializeProgress.
	/// </summary>
	public double _progress { get; private set; }
	/// <summary>
	/// Fixed at 0, so the target, minimum bet, coin reward and difficulty text all read slot 0.
	/// Reward slots 1 and 2 are used instead for VIP points and fuel.
	/// </summary>
	public int _starIndex { get { return 0; } }
	private int _vipRewardIndex { get { return 1; } }
	private int _fuelRewardIndex { get { return 2; } }
	/// <summary>
	/// Running total that AddWinningsDuringQuest adds to.
	/// </summary>
	public double _coinsWonDuringQuest { get; private set; }
	

	/// <summary>
	/// Filled once from _extraData by SetupSymbolValues and null until then. MakeDebugQuest does
	/// not fill it.
	/// </summary>
	private SymbolValue[] _symbolValues;

	#endregion

	/// <summary>
	/// The enum values must match the data list in Quest data file.
	/// </summary>
	public enum Type
	{
		None,					// error
		SpinX,					// Spin X times.
		FreeSpinX,				// Free spin X times.
		BonusGameX,				// Start X bonus games.
		CollectSymbolX,			// Collect X symbols (of a specific type for that theme).
		BigWinX,				// Get X big wins.
		WinSymbolX,				// Collect X winning symbols (of a specific type for that theme).
		WinX,					// Win X coins.
		MaxBet,					// Max bet X times.
		Event,					// Trigger X in-theme game events (respin, stage complete, etc.).
		BetX,					// Bet/wager a total of X coins.
		WinTimes,				// Win any amount X times.
		FreeMaxBet,				// Bet free Max Bet for 20 seconds.
		BreakTheIce,			// Robot Heroes, Break the Ice.
		BreakTheChains,			// Monster Island, Break the Chains.
		WinXFreeSpins,			// SMB Heroes, Win X (Coins) in Free Spins
		WinXBonusGame,			// Shinobi, Win X (Coins) in Bonus Games
		CompleteOthers,
		/// <summary>
		/// Counted in CheckSpinStartProgress when a spin awards free spins while the machine's
		/// free-spin effect flag is off.
		/// </summary>
		FreeSpinXTriggers,
		PinataX,				// SR Heroes, Hit x Pinatas.
		TriggerXBonusGames,		// Shinobi, Play Bonus Games X Times
		X5OAK,					// Get 5-of-a-kind X times.
		TriggerAnyFeature,		// Trigger that feature(s). respins/free spins/bonus game
		TriggerXRespins,		// Number of Respins Triggers
		HourlyBonusX,			// Collect X hourly bonus.
		MaxBetXInMachine,		// Reels Of Glory
		SpinXInMachine,			// Reels Of Glory
		WinXSingleSpinY,		// Reels Of Glory
		LevelUpX,				// Reels of Glory
		WinTimesInMachine,		// Reels Of Glory
		BigWinXInMachine,		// Reels Of Glory
		WinXInMachine,			// Reels Of Glory
		WinXInYSpins,			// Reels Of Glory
		WeeklyMinorReward,		// Auto generated quest that uses weekly reward data
		WeeklyMajorReward,		// Auto generated quest that uses weekly reward data
	}

	/// <summary>
	/// The enum values must match the data list in Quest data file.
	/// </summary>
	public enum Event {
		None,
		AnimalZap,			// Fight the Beast, Cowboy Up! - Vampire Hunter
		RespinX,
		TriggerXLLRespin,
	}

	/// <summary>
	/// Returns a new quest with every field at its default: type None, empty flags and null arrays.
	/// </summary>
	public static Quest Empty { get { return new Quest();	} }
	#region Parsing & Encoding
	/// <summary>
	/// Column order is theme, level, type name, extra data, display name, three quantities, three
	/// star bets and three rewards. When dailyChallengeVersion is below 2 (the default -1
	/// included), the row goes on: one skipped column, a chest column, and an optional timed-event
	/// triple. A failed parse or a missing column is logged and returns null. A blank key column
	/// returns null without logging.
	/// </summary>
	public static Quest ParseQuest(string questData, int dailyChallengeVersion = -1, bool noReward = false) {
		//The reason we are dividing questdata by \t is because questdata is same as cvs L
		string[] questStrings = questData.Split('\t');
		try 
		{
			var idx = 0;
			// From version 2 on, the blank check looks at the second column (the level); below
			// version 2 it looks at the theme column.
			if (questStrings[dailyChallengeVersion < 2 ? 0 : 1].Trim().IsEmpty())
				return null;
			
			// Any non-negative version marks a daily challenge; the default -1 makes a regular
			// quest.
			Quest quest = new Quest() {
				_themeId = questStrings[idx++],
				_level = int.Parse(questStrings[idx++]),
				_type = (Type)Enum.Parse(typeof(Type), questStrings[idx++]),
				_extraData = questStrings[idx++],
				_displayName = questStrings[idx++], 
				__quantity = new double[3],
				_starBets = new double[3],
				_rewards = new double[3],
				_dailyChallenge = dailyChallengeVersion >= 0
			};

			for (int i = 0; i < quest.__quantity.Length; i++) {
				quest.__quantity[i] = double.Parse(questStrings[idx++]);
			}
			for (int i = 0; i < quest._starBets.Length; i++) {
				quest._starBets[i] = double.Parse(questStrings[idx++]);
			}
			// With noReward, the three reward columns are skipped without parsing and the rewards
			// stay zero, so the later columns still line up.
			if (noReward) idx += quest._rewards.Length;
			else {
				for (int i = 0; i < quest._rewards.Length; i++) {
					quest._rewards[i] = double.Parse(questStrings[idx++]);
				}
			}
			// Rows below version 2 carry extra trailing columns. One column is passed over unread
			// before the chest column.
			if(dailyChallengeVersion < 2){
				idx++;
				if (noReward) idx++;
				else {
					// A chest column of the form "N-table" gives N chests from that drop table;
					// any other non-empty text gives one chest from a table of that name. Example:
					// "3-abc" gives 3 chests from abc, while "a-b-c" splits into three parts and
					// is used whole as a single table name.
					string cdT = questStrings[idx++];
					if (cdT.IsNotEmpty()) {
						var dropTables = cdT.Split('-');
						if (dropTables.Length == 2) {
							quest._numChests = int.Parse(dropTables[0]);
							quest._chestDropTable = dropTables[1];
						}
						else {
							quest._numChests = 1;
							quest._chestDropTable = cdT;
						}
					}
				}

				// The timed-event columns are read only when the row is longer than the columns
				// used so far. If only some of the three are present, the out-of-range index falls
				// into the catch and the whole quest is rejected.
				if(idx < questStrings.Length) {
					quest._timedEventKey = questStrings[idx++];
					quest._timedEventCoinReward = double.Parse(questStrings[idx++]);
					quest._timedEventCardData = CardManagerModel.ParseDropData(questStrings[idx++]);
				}
			
				if (quest._type == Type.Event) {
					// Underscores are removed before matching the Event enum, so "Respin_X" parses
					// as RespinX.
					quest._event = (Event)Enum.Parse(typeof(Event), quest._extraData.Replace("_", string.Empty));
				}
				// Bonus-game quests on the Wild Duel theme get a fixed display name. This replaces
				// the parsed one and is used by every text method.
				if(quest._type == Type.WinXBonusGame || quest._type == Type.TriggerXBonusGames) { 
					if(quest._themeId == WILD_DUEL_THEME) {
						quest._displayName = "Wild Duel";
					}
				}
				if(quest._type == Type.WinXFreeSpins && quest._themeId == HERO_RESPIN_THEME) {
					quest._displayName = "Hero Respins";
				}
			}

			// Daily challenges load stored progress here; regular quests are not loaded in this
			// method.
			if (quest._dailyChallenge) {
				quest.DeserializeProgress();
			}

			// Runs for every parsed quest, so that GetSymbolValue, GetProgressKey and the symbol
			// quest types have a list to index.
			quest.SetupSymbolValues();
			return quest;

		} catch (Exception e) {
			ZENLANIX.Debug.LogError("Quest: error parsing: " + e.Message + "\ndata: " + questData);
		}
		return null;
	}

	/// <summary>
	/// Builds a fixed test quest with the same value in every quantity slot and the same value in
	/// every bet and reward slot. It has no timed-event key and no symbol list, and it is not a
	/// daily challenge.
	/// </summary>
	public static Quest MakeDebugQuest(int level) {
		Quest quest = new Quest() {
			_themeId = "Sonic",
			_level = level,
			_type = Quest.Type.WinXBonusGame,
			_extraData = string.Empty,
			_displayName = string.Empty,
			__quantity = new double[3],
			_starBets = new double[3],
			_rewards = new double[3]
		};
		for (int i = 0; i < quest.__quantity.Length; i++) {
			quest.__quantity[i] = 300000;
		}
		for (int i = 0; i < quest._starBets.Length; i++) {
			quest._starBets[i] = 24000;
		}
		for (int i = 0; i < quest._rewards.Length; i++) {
			quest._rewards[i] = 24000;
		}
		return quest;
	}

	#endregion

	/// <summary>
	/// Goes through SetProgress, so the zero is also written to storage.
	/// </summary>
	public void Reset() {
		SetProgress(0);
	}

	/// <summary>
	/// Daily challenges pay the amount held in star-bet slot 0; other quests pay reward slot 0.
	/// </summary>
	public double GetCoinWinnings() {
		if (_dailyChallenge)
			return _dcCoinReward;
		return _rewards[_starIndex];
	}

	/// <summary>
	/// The gem amount comes from QuestManager's chest info for this quest's star index.
	/// </summary>
	public double GetGemWinnings() {
		return GetChestInfo()._gemReward;
	}

	/// <summary>
	/// Reward slot 1 holds base VIP points. They are multiplied by the player's current VIP level
	/// multiplier and rounded to the nearest integer. Example: 40 points at multiplier 1.25 gives
	/// 50.
	/// </summary>
	public int GetVipReward() {
		var a = (float) _rewards[_vipRewardIndex];
		var vipData = Brain.instance._vipManagerModel.GetCurrentVipLevelInfo();
		return Mathf.RoundToInt(a * vipData._vipPointLevelUpMultiplier);
	}
	/// <summary>
	/// Reward slot 2 holds fuel, and any fraction is truncated toward zero.
	/// </summary>
	public int GetFuelRewards() {
		return (int)_rewards[_fuelRewardIndex];
	}

	/// <summary>
	/// Chests are rolled on the first request and cached, so later calls return the same list. With
	/// zero chests an empty list is cached.
	/// </summary>
	public List<ChestType> GetChestRewards() {
		if (_chestRewards == null) {
			_chestRewards = _numChests > 0 ? HeroCollectDataCollector.instance._tuningObject.GetRandomChests(_numChests, _chestDropTable) : new List<ChestType>();
		}
		return _chestRewards;
	}

	public void AddWinningsDuringQuest(double amount) {
		_coinsWonDuringQuest += amount;
	}

	/// <summary>
	/// Daily challenges save absolute progress through DailyChallengeManager. Timed-event quests
	/// save a fraction under GetProgressKey in timedEventQuestProgress. Scatter-flow quests save a
	/// fraction in questProgress. All other quests write one shared currentQuestPercent value, so
	/// only one of them is kept at a time. Fractions come from GetProgressPercent, so they are
	/// capped at 1.
	/// </summary>
	void SerializeProgress() {
		if (_dailyChallenge) {
			DailyChallengeManager.SetChallengeProgress(_type, _progress);
			return;
		}

		if (_timedEventKey.IsNotEmpty()) {
			var savedDict = DataPersister.instance._data.timedEventQuestProgress;
			var key = GetProgressKey();
			savedDict[key] = GetProgressPercent(); 
		}
		else if (QuestManager.instance._scatterFlow || _timedEventKey.IsNotEmpty()) {
			// This branch is reached only when _timedEventKey is empty, so it picks questProgress.
			var savedDict = _timedEventKey.IsNotEmpty() ? DataPersister.instance._data.timedEventQuestProgress : DataPersister.instance._data.questProgress;
			var key = GetProgressKey();
			savedDict[key] = GetProgressPercent();
		}
		else {
			DataPersister.instance._data.currentQuestPercent = GetProgressPercent();
		}
	}

	/// <summary>
	/// Reads the same stores that SerializeProgress writes. Daily challenges get absolute progress
	/// back; the other stores hold a fraction, which is multiplied by the current _quantity.
	/// Example: a saved 0.25 with quantity 400 gives progress 100.
	/// </summary>
	public void DeserializeProgress() {
		if (_dailyChallenge)
		{
			_progress = DailyChallengeManager.GetChallengeProgress(_type);
			return;
		}

		if (QuestManager.instance._scatterFlow || _timedEventKey.IsNotEmpty()) {
			var savedDict = _timedEventKey.IsNotEmpty() ? DataPersister.instance._data.timedEventQuestProgress : DataPersister.instance._data.questProgress;
			var key = GetProgressKey();
			// A missing key is stored as zero first, so the lookup below cannot fail and a later
			// save updates an existing entry.
			if (!savedDict.ContainsKey(key)) {
				savedDict.Add(key, (ObscuredDouble)0d);
			}
			var savedProgress = savedDict[key];
			_progress = savedProgress * _quantity;
		}
		else {
			// Every quest that is not daily, timed-event or scatter-flow reads this same single
			// value.
			var savedProgress = DataPersister.instance._data.currentQuestPercent;
			_progress = savedProgress * _quantity;
		}
	}

	/// <summary>
	/// Gets a guaranteed unique key for this quest.
	/// </summary>
	/// <returns>The progress key.</returns>
	public string GetProgressKey() {
		if (_timedEventKey.IsNotEmpty()) {
			var key = _timedEventKey + "-" + _type + "-" + _level;
			var symbol = GetSymbolValue();
			if (symbol != SymbolValue.None) {
				key += "-" + symbol;
			}
			return key;
		}
		return _themeId + "-" + _level;
	}

	/// <summary>
	/// Sets progress from a fraction, rounded down to a whole unit, and does not save it.
	/// </summary>
	public void DebugDeserializeProgress(double percent) {
		_progress = Math.Floor(percent * _quantity);
	}

	/// <summary>
	/// Caps the value at the current _quantity and saves it at once, so every change made through
	/// this method is persisted.
	/// </summary>
	private void SetProgress(double progress) {
		// Clamps the progress between 0 and _quantity.
		_progress = Math.Min(progress, _quantity);
		SerializeProgress();
	}

	/// <summary>
	/// Reads the current spin state from the slot machine model. When the spin qualifies for this
	/// quest's type, it passes the earned amount and the current bet to AddProgress, which discards
	/// it if the bet is below the quest minimum. Types with no case here, such as FreeMaxBet,
	/// HourlyBonusX, LevelUpX, WinXInYSpins, PinataX and the weekly reward types, are not advanced
	/// by this method.
	/// </summary>
	public void CheckSpinStartProgress(bool includeBonus = true) {
		var model = SlotMachine.instance._model;
		var bet = model.GetBetAmount();
		var allSymbols = model._symbolCollectionManagerModel._finalBoard;
		var resultSummary = model._currentSpinResultSummary;

		switch (_type) {
		case Type.SpinX:
			AddProgress(1, bet, includeBonus);
			break;
		case Type.SpinXInMachine:
			// Machine-bound types count only when _extraData is empty or equals the current theme
			// id.
			if (IsValidForTheme(model._themeConfig._id)) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.BetX:
			// The wager itself is the progress. double.MaxValue is passed as the bet, so the
			// minimum-bet check in IsValidBet always passes. Only paid spins count.
			if (model._spinType == SlotMachineModel.SpinType.Paid) {
				AddProgress(bet, double.MaxValue, includeBonus);
			}
			break;
		case Type.MaxBet:
			if (model.IsMaxBetIndex()) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.MaxBetXInMachine:
			if (model.IsMaxBetIndex() && IsValidForTheme(model._themeConfig._id)) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.FreeSpinX:
			if (model._spinType == SlotMachineModel.SpinType.FreeSpin) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.BonusGameX:
			if (resultSummary._minigamePlays > 0) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.CollectSymbolX:
			var symbols = GetSymbolValues();
			var found = 0;
			// Every board cell showing any listed symbol is counted, so a symbol on 3 cells adds
			// 3. During special spins, reaching the respin mechanic's own symbol leaves the whole
			// loop, so that symbol and any symbols listed after it add nothing on that spin.
			foreach (var symbol in symbols) {
				if (resultSummary._specialSpins > 0) {
					var respins = model.GetCustomMechanics<CustomRespins>();
					if (respins != null && symbol == respins._symbol) {
						break;
					}
				}
				for (int i = 0; i < allSymbols.Length; ++i) {
					for (int j = 0; j < allSymbols[i].Length; ++j) {
						if (allSymbols[i][j]._symbolValue == symbol) {
							found++;
						}
					}
				}
			}
			if (found > 0) {
				AddProgress(found, bet, includeBonus);
			}
			break;
		case Type.WinSymbolX: {
				var wonSymbols = GetSymbolValues();
				int won = 0;
				// Counts the distinct board positions on winning paylines that show a listed
				// symbol. A wild cell counts as Hi_Wild rather than as the payline's symbol. The
				// appeared list stops a position shared by two paylines from counting twice for
				// the same listed symbol.
				foreach (var symbol in wonSymbols) {
					var paylines = model._currentPaylineResults;
					var appeared = new List<SymbolPosition>();
					for (int i = 0; i < paylines.Count; ++i) {
						var payline = paylines[i];
						for (int j = 0; j < payline._count; ++j) {
							var position = new SymbolPosition(payline._reelPositions[j], payline._symbolPositions[j]);
							var foundSymbol = payline._symbol;
							if (allSymbols[position._reel][position._position]._symbolValue == SymbolValue.Hi_Wild) {
								foundSymbol = SymbolValue.Hi_Wild;
							}
							if (foundSymbol == symbol && !appeared.Contains(position)) {
								won++;
								appeared.Add(position);
							}
						}
					}
				}
				if (won > 0) {
					AddProgress(won, bet, includeBonus);
				}
			}
			break;
		case Type.BigWinX:
			if (model._gotBigWin) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.BigWinXInMachine:
			if (model._gotBigWin && IsValidForTheme(model._themeConfig._id)) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.WinX:
			AddProgress(resultSummary._totalPayout, bet, includeBonus);
			break;
		case Type.WinXInMachine:
			if (IsValidForTheme(model._themeConfig._id)) {
				AddProgress(resultSummary._totalPayout, bet, includeBonus);
			}
			break;
		case Type.WinTimes:
			if (resultSummary._containsAnyWin) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.WinTimesInMachine:
			if (IsValidForTheme(model._themeConfig._id) && resultSummary._containsAnyWin) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.WinXFreeSpins:
			// Payout counts on the spin where the respin mechanic reports that its respins ended,
			// or on any free spin.
			var winXResp = model.GetCustomMechanics<CustomRespins>();
			if (winXResp != null && winXResp._endedRespins) {
				AddProgress(resultSummary._totalPayout, bet, includeBonus);
			} else if (model._spinType == SlotMachineModel.SpinType.FreeSpin) {
				AddProgress(resultSummary._totalPayout, bet, includeBonus);
			}
			break;
		case Type.WinXBonusGame:
			var winXbonus = model.GetCustomMechanics<CustomRandomSymbolsWithConditions>();
			if (winXbonus != null && winXbonus._triggered) {
				AddProgress(resultSummary._totalPayout, bet, includeBonus);
			}
			break;
		case Type.FreeSpinXTriggers:
			// A spin that awards free spins counts only while the machine's free-spin effect flag
			// is off.
			if (resultSummary._freeSpins > 0 && !SlotMachine.instance._inFreeSpinModeVfx) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.X5OAK:
			if (SlotMachine.instance.GotFiveOfAKind(resultSummary)) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.TriggerXBonusGames:
			// When a minigame was played and _extraData names a bonus type, only a matching
			// alternating bonus type counts. With no minigame, the random-symbols trigger and the
			// survivors trigger each add 1, so both firing on one spin adds 2.
			if (resultSummary._minigamePlays > 0) {
				if (_extraData.IsNotEmpty()) {
					var respins = model.GetCustomMechanics<AlternatingBonusGame>();
					if (respins != null) {
						if (respins._bonusType.ToString() == _extraData) {
							AddProgress(1, bet, includeBonus);
						}
					}
				} else {
					AddProgress(1, bet, includeBonus);
				}
			} else {
				var respins = model.GetCustomMechanics<CustomRandomSymbolsWithConditions>();
				var surviv = model.GetCustomMechanics<SurvivorsBonusTrigger>();
				if(respins != null && respins._triggered) {
					AddProgress(1, bet, includeBonus);
				}
				if(surviv != null && surviv._bonusTriggered) {
					AddProgress(1, bet, includeBonus);
				}
			}
			break;
		case Type.TriggerAnyFeature:
			if (resultSummary.WonAnyFeature()) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.TriggerXRespins:
			// Counts the spin where respins are awarded while the special spin count is still
			// zero, so each trigger is counted once.
			if(resultSummary._specialSpins > 0 && model._specialSpinCount == 0) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		case Type.Event:
			switch (_event) {
				case Event.AnimalZap:
					AnimalData animal;
					if (resultSummary.TryGetMechanicData("animalValue", out animal)) {
						AddProgress(1, bet, includeBonus);
					}
					break;
				case Event.RespinX:
					if (model._spinType == SlotMachineModel.SpinType.Special) {
						AddProgress(1, bet, includeBonus);
					}
					break;
				case Event.TriggerXLLRespin:
					if (resultSummary.GetMechanicData<bool>("LIGHTNING_LINK_RESPINS")) {
						AddProgress(1, bet, includeBonus);
					}
					break;
			}
			break;
		case Type.WinXSingleSpinY:
			// Quantity slot 1 is the single-spin payout threshold, and a payout equal to it
			// counts.
			if (resultSummary._totalPayout >= _dcY) {
				AddProgress(1, bet, includeBonus);
			}
			break;
		}
	}

	/// <summary>
	/// With includeBonus, the amount is multiplied by QuestManager's bonus percent and by the
	/// quest-experience buff before it is added. Example: 1 spin at bonus 1.5 and buff 2 adds 3.
	/// When the bet is invalid, nothing is added.
	/// </summary>
	public void AddProgress(double progress, double bet = double.MaxValue, bool includeBonus = true) {
		if (IsValidBet(bet)) {
			if (includeBonus) {
				progress *= QuestManager.instance.GetBonusPercent();
				progress *= PromoAction.GetPassiveBuffMod(PromoAction.GiftType.QuestExp);
			}
			SetProgress(_progress + progress);
		}
	}

	/// <summary>
	/// Returns how far progress exceeds the current target, or zero.
	/// </summary>
	public double GetProgressOverflow() {
		double overflow = _progress - _quantity;
		return overflow > 0 ? overflow : 0;
	}

	/// <summary>
	/// GetQuantity uses this to decide whether the bonus divisor applies. It is skipped in scatter
	/// flow and for the max-bet and coin-amount types listed here.
	/// </summary>
	public bool ShouldApplyBonusPercent() {
		return !QuestManager.instance._scatterFlow && _type != Type.MaxBet && _type != Type.FreeMaxBet && _type != Type.WinX && _type != Type.WinXBonusGame && _type != Type.WinXFreeSpins;
	}

	/// <summary>
	/// Types whose _quantity is multiplied by the timed-event coin multiplier.
	/// </summary>
	public bool ShouldApplyInflation() {
		return _type == Type.WinX || _type == Type.WinXBonusGame || _type == Type.WinXFreeSpins || _type == Type.BetX;
	}

	/// <summary>
	/// Daily challenges and small-bets mode accept any bet. Otherwise the bet must be at least
	/// star-bet slot 0, and every bet is rejected when the array is missing.
	/// </summary>
	public bool IsValidBet(double bet) {
		if (_dailyChallenge) {
			return true;
		}
		if (BetAmountManager._smallBetsEnabled) {
			return true;
		}
		if (_starBets != null && _starIndex < _starBets.Length) {
			return bet >= _starBets[_starIndex];
		}
		return false;
	}
	
	public string GetDifficultyText() {
		return GetDifficultyText(_starIndex);
	}

	/// <summary>
	/// Maps index 0, 1 or 2 to a tier name and anything else to an empty string. GetChestIndex is
	/// the reverse mapping and returns -1 for an unknown name.
	/// </summary>
	public static string GetDifficultyText(int levelIndex) {
		switch (levelIndex) {
			case 0: return "Silver";
			case 1: return "Gold";
			case 2: return "Diamond";
		}
		return string.Empty;
	}
	public static int GetChestIndex(string chestName) {
		switch (chestName) {
			case "Silver": return 0;
			case "Gold": return 1;
			case "Diamond": return 2;
			default: return -1;
		}
	}

	public QuestChestInfo GetChestInfo() {
		return QuestManager.instance.GetChestInfo(_starIndex);
	}

	/// <summary>
	/// Truncates the ratio to four decimal places, then sets any unfinished quest that still
	/// reaches 1 to 0.9999. Example: 99,995 of 100,000 gives 0.99995, which truncates to 0.9999.
	/// For the progress bar, FreeMaxBet shows the remaining share 1 - p, never below 0.
	/// </summary>
	public double GetProgressPercent(bool forProgressBar = false) {
		// Round to make sure at 99.99% quests aren't accidentally marked complete.
		var p = (((int) ((_progress / _quantity) * 10000))) / 10000.0;
		if (_progress < _quantity && p >= 1.0) {
			p = 0.9999;
		}
		// Special handling for FreeMaxBet type quest.
		if (forProgressBar && _type == Type.FreeMaxBet) {
			return Math.Max(0.0, 1 - p);
		}
		return Math.Min(1, p);
	}

	/// <summary>
	/// Headline text for each type. Types with no case here, such as the machine-bound ones, get
	/// the fallback text.
	/// </summary>
	public string GetTitleText() {
		switch (_type) {
			case Type.SpinX:
			return "Spin to Complete!";
			case Type.MaxBet:
			return "Bet Max to Complete!";
			case Type.FreeSpinX:
			return "Free Spin to Complete!";
			case Type.BonusGameX:
			return "Play Bonus Games to Complete!";
			case Type.CollectSymbolX:
			return string.Format("Collect {0} to Complete!", _displayName); // _displayName = Coin
			case Type.WinSymbolX:
			return string.Format("Collect Winning {0} to Complete!", _displayName); // _displayName = Coin
			case Type.BigWinX:
			return "Win Big to Complete!";
			case Type.WinX:
			return "Win Coins to Complete!";
			case Type.Event:
			return string.Format("Trigger {0} to Complete!", _displayName); // _displayName = QuestType
			case Type.BetX:
			return "Bet Coins to Complete!";
			case Type.WinTimes:
			return "Win to Complete!";
			case Type.FreeMaxBet:
			return "Max Bet for Free to Complete!";
			case Type.WinXFreeSpins:
			var name = _displayName.IsNotEmpty() ? _displayName : "Free Spins";
			return string.Format("Win Coins in {0} To Complete!", name);
			case Type.WinXBonusGame:
			var name2 = _displayName.IsNotEmpty() ? _displayName : "Bonus Games";
			return string.Format("Win Coins in {0} To Complete!", name2);
			case Type.X5OAK:
			return "Get 5-of-a-Kind Wins to Complete!";
			case Type.TriggerXBonusGames:
			var name3 = _displayName.IsNotEmpty() ? _displayName : "Bonus Games";
			return string.Format("Play {0} to complete!", name3);
			case Type.FreeSpinXTriggers:
			return "Trigger Free Spins to Complete!";
			case Type.TriggerAnyFeature:
			return "Trigger Any Feature to Complete!";
			case Type.TriggerXRespins:
			var name4 = _displayName.IsNotEmpty() ? _displayName : "Respins";
			return string.Format("Trigger {0} to Complete!", name4);
		}
		return "invalid quest type";
	}

	public string GetInstructionTextSimple() {
		return GetInstructionTextSimpleForQuantity(_quantity);
	}

	/// <summary>
	/// Short label with the given amount. When ShouldHideProgressQuantity says to hide it, the text
	/// without a number is used instead. {0:N0} adds group separators and no decimals, so 1500
	/// prints as "1,500" in English cultures.
	/// </summary>
	public string GetInstructionTextSimpleForQuantity(double quantity) {
		if (ShouldHideProgressQuantity(quantity)) {
			return GetInstructionTextNoQuantity();
		}
		string str;
		switch (_type) {
		case Type.SpinX:
			str = string.Format("Spins: {0:N0}", quantity);	break;
		case Type.MaxBet:
			str = string.Format("Max Bets: {0:N0}", quantity);	break;
		case Type.FreeSpinX:
			str = string.Format("Free Spins: {0:N0}", quantity);	break;
		case Type.BonusGameX:
			str = string.Format("Bonus games: {0:N0}", quantity);	break;
		case Type.CollectSymbolX:
			str = string.Format(" x{0:N0}", quantity);	break;
		case Type.WinSymbolX:
			str = string.Format(" x{0:N0}", quantity);	break;
		case Type.BigWinX:
			str = string.Format("Big Wins: {0:N0}", quantity);	break;
		case Type.WinX:
			str = string.Format("Win: {0}", quantity.ConvertToShortNumberNotation(true));	break; // this is in #s
		case Type.Event:
			str = string.Format("Trigger: {1:N0} {0}", _displayName, quantity);	break;
		case Type.BetX:
			str = string.Format("Bet: {0:N0}", quantity);	break;
		case Type.WinTimes:
			str = string.Format("Wins: {0}", quantity);	break;
		case Type.FreeMaxBet:
			str = string.Format("Free Max Bet for {0} seconds", quantity); break;
		case Type.WinXFreeSpins:
			var name = _displayName.IsNotEmpty() ? _displayName : "Free Spins";
			str = string.Format("{0} coins in {1}", quantity, name);
			break;
		case Type.WinXBonusGame:
			var name2 = _displayName.IsNotEmpty() ? _displayName : "Bonus Games";
			str = string.Format("{0} coins in {1}", quantity, name2);
			break;
		case Type.X5OAK:
			str = string.Format("5-of-a-Kind Wins: {0}",  quantity);	break; // this is in #s
		case Type.FreeSpinXTriggers:
			str = string.Format("Free Spin Triggers: {0}",  quantity);	break;
		case Type.TriggerXBonusGames:
			var name3 = _displayName.IsNotEmpty() ? _displayName : "Bonus Game";
			str = string.Format("{0} plays: {1}",  quantity, name3);	break;
		case Type.TriggerAnyFeature:
			str = string.Format("Feature Triggers: {0}",  quantity);	break;
		case Type.TriggerXRespins:
			var name5 = _displayName.IsNotEmpty() ? _displayName : "Respin";
			str = string.Format("{0} Triggers: {1}", name5, quantity);	break;
		default:
			return str = "invalid quest type";
		}
		return str;
	}

	/// <summary>
	/// With skipBetCheck the raw target is shown; otherwise GetQuantity is used, which may divide
	/// the target by the player's bonus multiplier.
	/// </summary>
	public string GetInstructionsText(bool skipBetCheck = false) {
		return GetInstructionsText(skipBetCheck ? _quantity : GetQuantity());
	}

	/// <summary>
	/// One sentence describing the goal. When the amount is exactly 1, a trailing "s" is removed,
	/// so "Get 1 big wins" becomes "Get 1 big win" and "Spin 1 times" becomes "Spin 1 time".
	/// </summary>
	public string GetInstructionsText(double quantity) {
		if (ShouldHideProgressQuantity(quantity)) {
			return GetInstructionTextNoQuantity();
		}
		string str;
		switch (_type) {
			case Type.SpinX:
			str = string.Format("Spin {0:N0} times", quantity);	break;
			case Type.MaxBet:
			str = string.Format("Max bet {0:N0} times", quantity);	break;
			case Type.FreeSpinX:
			str = string.Format("Free spin {0:N0} times", quantity);	break;
			case Type.BonusGameX:
			str = string.Format("Play {0:N0} Bonus games", quantity);	break;
			case Type.CollectSymbolX:
			str = string.Format("Collect {1:N0} {0}", _displayName, quantity);;	break;
			case Type.WinSymbolX:
			str = string.Format("Collect {1:N0} winning {0}", _displayName, quantity);	break;
			case Type.BigWinX:
			str = string.Format("Get {0:N0} big wins", quantity);	break;
			case Type.WinX:
			str = string.Format("Win {0} coins", quantity.ConvertToShortNumberNotation(true));	break; // this is in #s
			case Type.Event:
			str = string.Format("Trigger {1:N0} {0}", _displayName, quantity);	break;
			case Type.BetX: 
			// format as a percentage for now since we don't know the required amount
			str = string.Format("{0:P2}", GetProgressPercent());	break;
			case Type.WinTimes:
			case Type.WinTimesInMachine:
			str = string.Format("Win {0} times", quantity);	break;
			case Type.FreeMaxBet:
			str = string.Format("Free Max Bet for {0} seconds", quantity); break;
			case Type.WinXFreeSpins:
			var name = _displayName.IsNotEmpty() ? _displayName : "Free Spins";
			str = string.Format("Win {0} coins in {1}", quantity.ConvertToShortNumberNotation(true), name);
			break;
			case Type.WinXBonusGame:
			var name2 = _displayName.IsNotEmpty() ? _displayName : "Bonus Games";
			str = string.Format("Win {0} coins in {1}", quantity.ConvertToShortNumberNotation(true), name2);
			break;
			case Type.X5OAK:
			str = string.Format("Get {0} 5-of-a-Kind Wins",  quantity);	break; // this is in #s
			case Type.FreeSpinXTriggers:
			str = string.Format("Trigger Free Spins {0} times",  quantity);	break;
			case Type.TriggerXBonusGames:
			var name3 = _displayName.IsNotEmpty() ? _displayName : "Bonus Game";
			str = string.Format("Play {0} {1} times",  name3, quantity);	break;
			case Type.TriggerAnyFeature:
			str = string.Format("Trigger {0} features",  quantity);	break;
			case Type.TriggerXRespins:
			var name5 = _displayName.IsNotEmpty() ? _displayName : "Respins";
			str = string.Format("Trigger {0} {1}",  quantity, name5);	break;
		default:
			return str = "invalid quest type";
		}
		if (quantity == 1 && str.EndsWith("s")) {
			str = str.Remove(str.Length-1);
		}
		return str;
	}

	/// <summary>
	/// Goal text without any number, used when the amount is hidden. It also covers BreakTheIce,
	/// BreakTheChains and the win-in-feature types.
	/// </summary>
	public string GetInstructionTextNoQuantity() {
		switch (_type) {
		case Type.SpinX:
			return "Spin";
		case Type.MaxBet:
			return "Max Bet";
		case Type.FreeSpinX:
			return "Free Spin";
		case Type.BonusGameX:
			return "Bonus Games";
		case Type.CollectSymbolX:
			return $"Collect {_displayName}";
		case Type.WinSymbolX:
			return $"Collect winning {_displayName}";
		case Type.BigWinX:
			return "Big Win";
		case Type.WinX:
			return "Win Coins";
		case Type.Event:
			return $"Trigger {_displayName}";
		case Type.BetX: 
			return "Bet Coins";
		case Type.WinTimes:
			return "Get Wins";
		case Type.FreeMaxBet:
			return "Free Max Bet";
		case Type.X5OAK:
			return "Get 5-of-a-Kind Wins";
		case Type.FreeSpinXTriggers:
			return "Trigger Free Spins";
		case Type.TriggerXBonusGames:
			var name = _displayName.IsNotEmpty() ? _displayName : "Bonus Games";
			return $"Play {name}";
		case Type.TriggerAnyFeature:
			return "Trigger features";
		case Type.TriggerXRespins:
			var name5 = _displayName.IsNotEmpty() ? _displayName : "Respins";
			return $"Trigger {name5}";
		case Type.BreakTheChains:
			return $"Break the Chains";
		case Type.BreakTheIce:
			return $"Break the Ice";
		case Type.WinXFreeSpins:
			if (_displayName.IsNotEmpty())
				return $"Win in {_displayName}";
			else
				return $"Win in Free Spins";
		case Type.WinXBonusGame:
			if (_displayName.IsNotEmpty())
				return $"Win in {_displayName}";
			else
				return $"Win in Bonus Games";
		}
		return "invalid quest type";
	}

	public string GetProgressText() {
		return GetProgressText(GetQuantity());
	}

	/// <summary>
	/// FreeMaxBet shows _quantity minus progress, formatted with a custom pattern. Other types add
	/// the progress percent with two decimals to the instruction text, and a completed quest shows
	/// 100.
	/// </summary>
	public string GetProgressText(double quantity) {
		if (_type == Type.FreeMaxBet) {
			return string.Format("Free Max Bet Seconds Left: {0}", (_quantity - _progress).ToString("0:00"));
		}

		var str = GetInstructionsText(quantity);
		var progress = IsComplete() ? 1f : GetProgressPercent( );
		str += string.Format(" ({0:N2}%)", progress*100);
		return str;
	}
	/// <summary>
	/// Daily challenges and timed events always show their amount. In round 10, the coin-win types
	/// always show it, symbol types hide it at 1,000 or more, and all other types hide it at 100 or
	/// more.
	/// </summary>
	public bool ShouldHideProgressQuantity(double quantity) {
		if (_dailyChallenge || _timedEventKey.IsNotEmpty()) {
			return false;
		} else if (QuestManager.instance._round10) {
			if (_type == Type.WinX || _type == Type.WinXBonusGame || _type == Type.WinXFreeSpins) {
				return false;
			}
			if (_type == Type.CollectSymbolX || _type == Type.WinSymbolX) {
				return quantity >= 1000;
			}
			return quantity >= 100;
		}
		return false;
	}

	/// <summary>
	/// Number of actions the player needs once bonus is taken into account. When the _round5Ian
	/// flag is on and bonus applies, the target is divided by the bonus percent for the quest's
	/// minimum-bet index and current bet index, multiplied by the quest-experience buff, and
	/// rounded up. Example: a target of 100 with combined multiplier 1.5 gives ceil(66.67) = 67.
	/// </summary>
	public double GetQuantity() {
		if (_dailyChallenge || !QuestManager.instance._round5Ian || !ShouldApplyBonusPercent()) {
			return _quantity;
		}

		var index = SlotMachine.instance._model.GetBetIndexForAmount(GetMinBet());
		var level = SlotMachine.instance._model._currentBetAmountIndex;
		var multiplier = QuestManager.instance.GetBonusProgressLevel().GetBonusPercent(index, level);
		multiplier *= PromoAction.GetPassiveBuffMod(PromoAction.GiftType.QuestExp);
		return Math.Ceiling(_quantity / multiplier);
	}

	public string GetDebugText() {
		return string.Format("({0:N0}/{1:N0})", _progress, _quantity);
	}

	/// <summary>
	/// Star-bet slot 0 is the minimum qualifying bet. When the array is missing, an error is logged
	/// and 0 is returned.
	/// </summary>
	public double GetMinBet() {
		if (_starBets != null && _starIndex < _starBets.Length) {
			return _starBets[_starIndex];
		}
		ZENLANIX.Debug.LogError("Check bet indices here.");
		return 0;
	}

	public double GetBetAmount() {
		return GetBetAmount(_starIndex);
	}

	/// <summary>
	/// Returns -1 for an out-of-range index or a missing array, so callers can tell it apart from a
	/// real bet.
	/// </summary>
	public double GetBetAmount(int index) {
		if (_starBets != null && index >= 0 && index < _starBets.Length) {
			return _starBets[index];
		}
		return -1;
	}

	public SymbolValue[] GetSymbolValues() {
		return _symbolValues;
	}

	/// <summary>
	/// Returns None past the end of the list, for example when the extra data names no symbols.
	/// </summary>
	public SymbolValue GetSymbolValue(int index = 0) {
		if (index < _symbolValues.Length) {
			return _symbolValues[index];
		}
		return SymbolValue.None;
	}

	/// <summary>
	/// Extra data holds a comma-separated list of symbol names for some quest types (e.g. CollectSymbolX and WinSymbolX).
	/// Names that are not valid symbols become SymbolValue.None.
	/// </summary>
	private void SetupSymbolValues() {
		if (_symbolValues == null) {
			// Runs only while the array is null, so the list stays fixed after the first call.
			// Empty entries are dropped, so "A,,B" yields two names.
			var names = _extraData.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
			_symbolValues = new SymbolValue[names.Length];
			for (int i = 0; i < names.Length; i++) {
				SymbolValue symbol;
				try {
					symbol = (SymbolValue)Enum.Parse(typeof(SymbolValue), names[i]);
				}
				catch (Exception) {
					symbol = SymbolValue.None;
				}
				_symbolValues[i] = symbol;
			}
		}
	}

	/// <summary>
	/// Finds symbols in the current theme that match the first listed symbol. For a match, it
	/// returns the static frame of its animation when it has an animation, otherwise its static
	/// sprite. If that sprite is null it moves on to further matches, and it returns null when none
	/// yields a sprite.
	/// </summary>
	public Sprite GetSymbolSprite() {
		var symbolValue = GetSymbolValue();
		if (symbolValue != SymbolValue.None) {
			foreach (var symbol in SlotMachine.instance._themeConfig.GetSymbols(false)) {
				if (symbol._value == symbolValue) {
					var anim = symbol._symbolAnimation;
					if (anim != null) {
						var sr = symbol._symbolAnimation._staticAnimationSR;
						if (sr != null) {
							return sr.sprite;
						}
					}
					else {
						var s = symbol._symbolStatic;
						if (s != null) {
							return s._normalSprite;
						}
					}
				}
			}
		}
		return null;
	}

	public void DebugComplete() {
		SetProgress(_quantity);
	}

	/// <summary>
	/// Leaves the quest one unit short of its target; for a target of 1 this sets progress to zero.
	/// </summary>
	public void DebugAlmostComplete() {
		SetProgress(_quantity - 1);
	}

	/// <summary>
	/// Rebuilds progress from the truncated, capped percentage and rounds it, so progress within
	/// half a unit counts as complete. Example: 99.6 of 100 gives 0.996, then 99.6, which rounds to
	/// 100. For large targets the 0.9999 cap keeps unfinished quests incomplete: 999,999 of
	/// 1,000,000 gives 999,900.
	/// </summary>
	public bool IsComplete() {
		double p = GetProgressPercent() * _quantity;
		return Math.Round(p) >= _quantity;
	}

	/// <summary>
	/// Types whose progress is checked when a spin starts rather than on its result.
	/// </summary>
	public bool UpdateAtSpinStart() {
		return _type == Type.SpinX || _type == Type.FreeSpinX || _type == Type.BetX 
		|| (_type == Type.Event && _event == Event.RespinX);
	}
	
	/// <summary>
	/// Single-line form: each newline becomes a comma, so each field after the first begins with a
	/// comma and a space.
	/// </summary>
	public override string ToString() {
		return ToStringNewLine().Replace("\n", ",");
	}
	
	/// <summary>
	/// Placeholders are numbered out of order so display name and chest count print after type. The
	/// arrays print in short number notation.
	/// </summary>
	public string ToStringNewLine() {
		if (_type == Type.None) {
			return "quest type: None";
		}
		return string.Format(
			"_themeId: {0}\n " +
			"_level: {1}\n " +
			"_type: {2}\n " +
			"_displayName: {7}\n " +
			"_extraData: {3}\n " +
			"_numChests: {8}\n " +
			"_quantity: [{4}]\n " +
			"_betAmounts: [{5}]\n " +
			"_coinRewards: [{6}]", 
			_themeId,
			_level, 
			_type,
			_extraData,
			string.Join(", ", __quantity.Select(val => val.ConvertToShortNumberNotation(true)).ToArray()),
			string.Join(", ", _starBets.Select(val => val.ConvertToShortNumberNotation(true)).ToArray()),
			string.Join(", ", _rewards.Select(val => val.ConvertToShortNumberNotation(true)).ToArray()),
			_displayName,
			_numChests
			);
	}

	/// <summary>
	/// Removes the theme from _displayName and clears _extraData, so the quest is no longer tied to
	/// one machine. It tries the "%m" placeholder first, then the lobby name for the lowercased id,
	/// then the raw id, and stops at the first one found.
	/// </summary>
	private void RemoveThemeSpecific() {
		if (_extraData.IsEmpty()) {
			return;
		}
		if (!RemoveThemeFromDisplayName("%m")) {
			var lobbyConfig = UiManager.GetThemeLobbyConfig(_extraData.ToLower());
			if (lobbyConfig == null || !RemoveThemeFromDisplayName(lobbyConfig._name)) {
				RemoveThemeFromDisplayName(_extraData);
			}
		}
		_extraData = null;
	}

	/// <summary>
	/// Removes " in X" when present, so "Spin in X" becomes "Spin"; otherwise it removes X alone.
	/// Every occurrence is replaced. Returns whether X was in the name.
	/// </summary>
	bool RemoveThemeFromDisplayName(string themeName) {
		if (_displayName.Contains(themeName)) {
			var replace = " in " + themeName;
			if (_displayName.Contains(replace)) {
				_displayName = _displayName.Replace(replace, string.Empty);
			}
			else {
				_displayName = _displayName.Replace(themeName, string.Empty);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Replaces "%m" with the lobby name for the theme in _extraData, or with the raw id when no
	/// lobby config exists. Does nothing when there is no theme or no placeholder.
	/// </summary>
	private void FixDisplayNameForTheme() {
		if (_extraData.IsEmpty() || !_displayName.Contains("%m")) {
			return;
		}
		var lobbyConfig = UiManager.GetThemeLobbyConfig(_extraData.ToLower());
		string displayTheme;
		if (lobbyConfig != null) {
			displayTheme = lobbyConfig._name;
		}
		else {
			displayTheme = _extraData;
		}
		_displayName = _displayName.Replace("%m", displayTheme);
	}

	/// <summary>
	/// A theme that is neither saved as unlocked nor unlocked by a promo has its references removed
	/// first. Because removal runs before the fill, a locked theme's "%m" is stripped rather than
	/// filled in.
	/// </summary>
	public void InitQuestForDailyChallenge()
	{
		if (_extraData.IsNotEmpty())
		{
			if (!DataPersister.instance._data.unlockedMachines.Contains(_extraData) &&
				!PromoManager.IsThemeUnlocked(_extraData))
			{
				RemoveThemeSpecific();
			}
			FixDisplayNameForTheme();
		}
	}

	/// <summary>
	/// An empty _extraData lets any machine count.
	/// </summary>
	private bool IsValidForTheme(string currentTheme) {
		return _extraData.IsEmpty() || currentTheme == _extraData;
	}

	/// <summary>
	/// The Conditional attribute removes calls to this empty method from builds where UNITY_EDITOR
	/// is not defined.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void Test() {
	}

}
