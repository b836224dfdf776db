/*
 * Runs timed-event quests on the slot machine. Tuning text is parsed into quests grouped per event
 * and per level, and persisted data holds each event's level, quest progress and data version.
 * Once SlotMachine.instance exists, spin, payout, big-win, bonus-game and end-of-sequence events
 * advance the current level's quests and refresh their progress bars. When all quests of a level
 * are complete, a dialog shows the reward; GiveRewardAndIncreaseLevel then pays it and starts the
 * next level. Promo and in-game asset bundles are downloaded per event, kept by full bundle name,
 * and released after a short delay.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

using UnityEngine.Events;
using Facebook.Unity;

public class TimedEventQuestsManager : MonoBehaviour
{
	/// <summary>
	/// Each prefab and bundle name below is built as the prefix followed by the event id, so one
	/// bundle pair serves exactly one event.
	/// </summary>
	private const string FOLDER_PREFIX = "TimedEventQuestPrefabs/";
	private const string ENTER_PROMO = "TimedEventQuestEnterPromo-";
	private const string PROGRESS_BAR_PREFIX = "TimedEventQuestProgressBar-";
	private const string PROGRESS_BAR_PREFIX_TABLET = "TimedEventQuestProgressBarTablet-";
	private const string PROGRESS_BAR_ROOT_PREFIX_TABLET = "TimedEventQuestTabletProgressBarRoot-";
	private const string DIALOG_PREFIX = "TimedEventQuestDialog-";
	private const string REWARD_PREFIX = "TimedEventQuestReward-";
	private const string MAP_COMPLETE_PREFIX = "TimedEventQuestMapComplete-";
	/// <summary>
	/// EventDownloadComplete uses a substring test against this prefix to spot promo bundles; the
	/// in-game prefix below does not contain this exact text, so in-game bundles are never taken
	/// for promo ones.
	/// </summary>
	private const string ASSET_BUNDLE_PREFIX = "timedeventquest_";
	private const string IN_GAME_ASSET_BUNDLE_PREFIX = "timedeventquestingame_";
	/// <summary>
	/// Suffixes for keys in persisted data: the event id plus this suffix stores the data version
	/// in the level dictionary, and the event id plus the coin suffix caches the bet multiplier in
	/// the progress dictionary.
	/// </summary>
	private const string VERSION = "-version";
	private const string COIN_MULTIPLIER = "-coinMult";

	public const string LOADING_BLOCK_INFO = "TimedEventQuests: loading promo";

	public const string TUTORIAL_ID = "twd_event_tq_tutorial";

	/// <summary>
	/// Set in Awake; the most recently woken manager wins.
	/// </summary>
	public static TimedEventQuestsManager instance;

	/// <summary>
	/// Quests of the current level of the current event; empty between levels and after EndQuests.
	/// </summary>
	public List<Quest> _currentQuests { get; private set; }

	/// <summary>
	/// Event key, then a list indexed by zero-based level, then the quests of that level; replaced
	/// as a whole each time tuning data arrives.
	/// </summary>
	private Dictionary<string, List<List<Quest>>> _questsPerEvent;
	/// <summary>
	/// Keyed by full bundle name, prefix included. Unloading sets an entry to null but keeps its
	/// key.
	/// </summary>
	private Dictionary<string, DownloadRequest> _eventAssetBundles;
	private Dictionary<string, DateTime> _eventEndTimes;
	private SlotMachine _slotMachine;
	private string _currentEvent;
	private List<TimedEventQuestProgressBar> _progressBars;
	private TimedEventQuestProgressBarRoot _tabletRoot;
	private PersistedData _data;
	/// <summary>
	/// Holds a single pending callback: each promo load overwrites it, and it is cleared after it
	/// runs once.
	/// </summary>
	private Action _downloadCompleteCb;
	/// <summary>
	/// True while OnLobbyShow has added a window block that ShowEnterPromo still has to remove.
	/// </summary>
	private bool _addedWindowBlock;

	//Atlantis specific
	private HeroCollectPersistedData _heroPD = HeroCollectDataCollector.instance._pdObject;
	private HeroCollectTuning _heroTuning = HeroCollectDataCollector.instance._tuningObject;
	[NonSerialized]
	public List<ChestType> _chestsAwarded = new List<ChestType>();

	/// <summary>
	/// Tells SetUpSlotMachineForQuests to reuse the existing bars instead of building them. It is
	/// set in OnLobbyShow and cleared by StartQuests and EndQuests.
	/// </summary>
	public bool QuestsInProgress { get; private set; }

	public TimedEventQuestMissionReward Reward { get; private set; }

	public bool DownloadingEventAssetBundles { get; private set; }

	/// <summary>
	/// Registers for persisted and tuning data, then waits for the slot machine, since that may not
	/// exist yet when this object wakes.
	/// </summary>
	private void Awake()
	{
		instance = this;
		_currentQuests = new List<Quest>();
		DataPersister.instance.AddOnDataLoadedCallback(OnPersistedDataLoaded);
		TuningDataManager.instance.AddOnGotTuningDataCallback(OnTuningDataLoaded);
		//Atlantis specific
		_heroPD = HeroCollectDataCollector.instance._pdObject;
		_heroTuning = HeroCollectDataCollector.instance._tuningObject;

		StartCoroutine(WaitForSlotMachine());
	}

	/// <summary>
	/// Polls once per frame until the slot machine singleton exists, then hooks every quest handler
	/// to it.
	/// </summary>
	private IEnumerator WaitForSlotMachine()
	{
		while(SlotMachine.instance == null)
		{
			yield return null;
		}

		_slotMachine = SlotMachine.instance;
		_slotMachine.OnSpinStart += OnSpinStart;
		_slotMachine.OnEndMinigame += OnAfterBonusGame;
		_slotMachine.OnPayout += OnPayout;
		_slotMachine._bigWin.OnHide += OnEndBigWin;
		_slotMachine.OnEndOfSpinSequenceDone += OnEndOfSpinSequenceDone;
		// The slot machine consults this predicate; it becomes true only once every current quest
		// is complete.
		_slotMachine._shouldBlockOocFlow.Add(AreCurrentQuestsComplete);
	}

	private void OnDestroy()
	{
		_slotMachine.OnSpinStart -= OnSpinStart;
		_slotMachine.OnEndMinigame -= OnAfterBonusGame;
		_slotMachine.OnPayout -= OnPayout;
		_slotMachine._bigWin.OnHide -= OnEndBigWin;
		_slotMachine.OnEndOfSpinSequenceDone -= OnEndOfSpinSequenceDone;
		_slotMachine._shouldBlockOocFlow.Remove(AreCurrentQuestsComplete);
		TuningDataManager.instance.RemoveOnGotTuningDataCallback(OnTuningDataLoaded);
		DataPersister.instance.RemoveOnDataLoadedCallback(OnPersistedDataLoaded);
	}

	/// <summary>
	/// Keeps saved levels and progress only if they were written for this version of the event.
	/// Example: stored version 3 and versionNum 4, so both dictionaries are emptied for every event
	/// and only the new version key is left. With no version key stored, the same reset happens.
	/// </summary>
	public void CheckEventPersistedData(string eventId, int versionNum)
	{
		//Check if data is stored for this version, if it isn't then we must restart everything
		if(_data.timedEventQuestLevel == null || _data.timedEventQuestProgress == null)
		{
			return;
		}
		string key = eventId + VERSION;
		if(_data.timedEventQuestLevel.ContainsKey(key))
		{
			ZENLANIX.Debug.Log("TimedEventQuestsManager.CheckEventPersistedData: Using version " + _data.timedEventQuestLevel[key] + " for event " + eventId);
			if(_data.timedEventQuestLevel[key] == versionNum)
			{
				return;
			}
		}

		ZENLANIX.Debug.Log("TimedEventQuestsManager.CheckEventPersistedData: New version is " + versionNum + " for event " + eventId );
		// Clear wipes the dictionaries for all events, not only this one, so nothing saved under
		// an older version carries over.
		_data.timedEventQuestLevel.Clear();
		_data.timedEventQuestProgress.Clear();
		_data.timedEventQuestLevel.Add(key, versionNum);
	}

	/// <summary>
	/// Stores the event's end time, overwriting any earlier value; OnEndOfSpinSequenceDone compares
	/// server time against it.
	/// </summary>
	public void SetEventEndDate(string eventId, DateTime endDate)
	{
		if(_eventEndTimes == null)
		{
			_eventEndTimes = new Dictionary<string, DateTime>();
		}

		if(_eventEndTimes.ContainsKey(eventId))
		{
			ZENLANIX.Debug.Log("TimedEventQuestsManager.SetEventEndDate: Previous endTime for " + eventId + " was " + _eventEndTimes[eventId]);
		}

		_eventEndTimes[eventId] = endDate;
		ZENLANIX.Debug.Log("TimedEventQuestsManager.SetEventEndDate: endTime for " + eventId + " is now " + endDate);
	}

	/// <summary>
	/// An unknown event gets DateTime.MaxValue, so server-time checks against it never treat the
	/// event as ended.
	/// </summary>
	public DateTime GetEventEndDate(string eventId)
	{
		if(_eventEndTimes != null && _eventEndTimes.ContainsKey(eventId))
		{
			return _eventEndTimes[eventId];
		}
		ZENLANIX.Debug.LogError("TimedEventQuestsManager.GetEventEndDate: No end date for " + eventId);
		return DateTime.MaxValue;
	}

	public bool HasActiveQuests()
	{
		return _currentQuests != null && _currentQuests.Count > 0;
	}

	public string GetCurrentEventId()
	{
		if(HasActiveQuests())
		{
			return _currentEvent;
		}
		return string.Empty;
	}

	/// <summary>
	/// Builds a fresh event map from the tuning text, one quest per non-empty line; lines starting
	/// with "#" are skipped. Lines that fail to parse (null) are dropped.
	/// </summary>
	private void OnTuningDataLoaded(TuningData data)
	{
		if(string.IsNullOrEmpty(data._teq))
		{
			return;
		}

		string[] allLines = data._teq.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
		Dictionary<string, List<List<Quest>>> eventQuests = new Dictionary<string, List<List<Quest>>>();
		for (int i=0, count=allLines.Length; i<count; i++)
		{
			string line = allLines[i];
			//Empty lines will be ignored
			if(string.IsNullOrEmpty(line.Trim()) || line.StartsWith("#"))
			{
				continue;
			}
			Quest quest = Quest.ParseQuest(line, -1, true);
			if(quest != null)
			{
				List<List<Quest>> questsPerEvent;
				if(eventQuests.TryGetValue(quest._timedEventKey, out questsPerEvent))
				{
					//Check to make sure there are enough levels for this quest
					//We have to offset it because timed event levels start at 1 but the index of the quest will be 0
					int levelOffset = quest._level - 1;
					if(levelOffset >= questsPerEvent.Count)
					{
						List<Quest> quests = new List<Quest>();
						quests.Add(quest);
						questsPerEvent.Add(quests);
					}
					else
					{
						questsPerEvent[levelOffset].Add(quest);
					}
				}
				else
				{
					questsPerEvent = new List<List<Quest>>();
					List<Quest> quests = new List<Quest>();
					quests.Add(quest);
					questsPerEvent.Add(quests);
					eventQuests.Add(quest._timedEventKey, questsPerEvent);
				}
			}
		}
		// Assigned only after the whole text is parsed, so readers never see a half-built map.
		_questsPerEvent = eventQuests;
	}

	/// <summary>
	/// Makes sure both persisted dictionaries exist, so later lookups and writes need no null
	/// checks.
	/// </summary>
	private void OnPersistedDataLoaded(PersistedData data)
	{
		_data = data;
		if(_data.timedEventQuestLevel == null)
		{
			_data.timedEventQuestLevel = new Dictionary<string, int>();
		}
		if(data.timedEventQuestProgress == null)
		{
			_data.timedEventQuestProgress = new Dictionary<string, ObscuredDouble>();
		}
	}

	/// <summary>
	/// When quests are already in progress the existing bars are shown and refreshed; otherwise the
	/// whole UI is built from the in-game bundle. The lobby and debug subscriptions added here are
	/// removed in OnLobbyShow or RemoveLobbyCallbacks.
	/// </summary>
	public void SetUpSlotMachineForQuests()
	{
		if(QuestsInProgress)
		{
			if(_tabletRoot != null)
			{
				_tabletRoot.gameObject.SetActive(true);
			}
			for (int i=0, count=_progressBars.Count; i<count; i++)
			{
				_progressBars[i].gameObject.SetActive(true);
				_progressBars[i].UpdateProgress(true);
			}
		}
		else
		{
			SetUpUi();
		}

		OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
		UiManager.instance._onLobbyShow += OnLobbyShow;
	}

	public void SetQuestsForLevel(string id)
	{
		_currentEvent = id;
		StartQuests(GetLevelInEvent(_currentEvent));
	}

	/// <summary>
	/// Levels are zero-based. A missing event gets level 0, which is also written into persisted
	/// data.
	/// </summary>
	public int GetLevelInEvent(string eventId)
	{
		int level;
		if(!_data.timedEventQuestLevel.TryGetValue(eventId, out level))
		{
			level = 0;
			_data.timedEventQuestLevel.Add(eventId, level);
		}
		return level;
	}

	/// <summary>
	/// The reward comes from the first quest of the level. A level outside the range returns null;
	/// an unknown event id throws from the dictionary indexer.
	/// </summary>
	public TimedEventQuestMissionReward GetRewardForLevel(int level, string eventId)
	{
		if(level >= 0 && level < _questsPerEvent[eventId].Count)
		{	
			List<Quest> quests = _questsPerEvent[eventId][level];
			return new TimedEventQuestMissionReward(quests[0]);
		}
		return null;
	}

	/// <summary>
	/// Adds the level's quests to the current list and restores their saved progress. Past the last
	/// level nothing starts, which leaves the current list empty.
	/// </summary>
	private void StartQuests(int level)
	{
		if (level >= _questsPerEvent[_currentEvent].Count)
		{
			return;
		}

		List<Quest> quests = _questsPerEvent[_currentEvent][level];
		//Check that all quests are complete
		bool hasReward = true;
		for (int i=0, count=quests.Count; i<count; i++)
		{
			_currentQuests.Add(quests[i]);
			//Restore progress from persisted data
			quests[i].DeserializeProgress();
			hasReward = hasReward && quests[i].IsComplete();
		}
		// If the restored level is already complete, the reward is set up right away, so it can
		// still be paid.
		if(hasReward)
		{
			Reward = new TimedEventQuestMissionReward(_currentQuests[0]);
		}
		QuestsInProgress = false;
	}

	public bool AreCurrentQuestsComplete()
	{
		if(_currentQuests == null || _currentQuests.Count == 0)
		{
			return false;
		}

		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			if(!_currentQuests[i].IsComplete())
			{
				return false;
			}
		}
		return true;
	}

	//Called after the reward has been awarded
	private void CompleteQuests()
	{
		// Removes the quests' progress keys from persisted data before clearing the list. The
		// coin-multiplier key is left in place, so it carries over to later levels.
		if (_currentQuests == null || _currentQuests.Count == 0)
		{
			return;
		}
		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			_data.timedEventQuestProgress.Remove(_currentQuests[i].GetProgressKey());
		}
		_currentQuests.Clear();
	}

	//This is called after all coins and free cards have been awarded so there shouldn't be any randomness in the rewards here
	public void GiveRewardAndIncreaseLevel()
	{
		// Pays coins first, then cards or chests, then clears the reward and moves to the next
		// level; the tracking event records the level before it goes up.
		Brain.instance._credits.AddCredits(Reward._coinReward, false, CreditBalanceModel.Giver.SlotMachineWin);
		// This GetLevelInEvent call also makes sure the level key exists, which the increment
		// further down needs.
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.timed_quest) { coin_source = (ulong)Reward._coinReward, sub3 = _currentEvent, sub4 = GetLevelInEvent(_currentEvent).ToString() }, true);

		if (Reward._cardData != null && Reward._cardData.Length > 0)
		{
			for (int i=0, count=Reward._cardData.Length; i<count; i++)
			{
				KeyValuePair<int, string> cards = Reward._cardData[i];
				if(GameSettings.instance._isDorbetor)
				{
					CardManagerModel.GetRandomCards(cards.Key, cards.Value, false);
				}
				//Atlantis will give out treasure chests instead
				else if(GameSettings.instance._isCymerio)
				{
					// Each card entry replaces the list of awarded chests, so after the loop it
					// holds only the last entry's chests.
					_chestsAwarded = _heroTuning.GetRandomChests(cards.Key, cards.Value);
					_heroPD.AddChest(_chestsAwarded);
				}
			}
		}
		Reward = null;

		//Reset quests and increase level
		CompleteQuests();
		DataPersister.instance.SaveData(true, false, true);
		// Reaching the final level leaves no current quests; the persisted level then equals the
		// level count.
		int level = ++_data.timedEventQuestLevel[_currentEvent];
		if (level < _questsPerEvent[_currentEvent].Count)
		{
			StartQuests(level);
		}
	}

	/// <summary>
	/// Tears down the quest UI, releases the in-game bundle and turns promos back on.
	/// </summary>
	public void EndQuests()
	{
		//We shouldn't still have quests here but just in case

		if(_currentQuests != null && _currentQuests.Count > 0)
		{
			_currentQuests.Clear();
		}

		if(_progressBars != null && _progressBars.Count > 0)
		{
			//We'll just destroy and recreate the tablet root but reset each progress bar for the widescreen layout
			if(_tabletRoot != null)
			{
				// On tablet the bars are children of the root, so destroying the root removes them
				// all.
				Destroy(_tabletRoot.gameObject);
				_tabletRoot = null;
			}
			else
			{
				for (int i=0, count=_progressBars.Count; i<count; i++)
				{
					Destroy(_progressBars[i].gameObject);
				}
			}
			_progressBars.Clear();
		}
		QuestsInProgress = false;

		UnloadInGameAssets(_currentEvent);
		PromoManager.ToggleNoPromos(false);
	}

	/// <summary>
	/// After a spin finishes, outside free spins, checks whether the event has ended or whether a
	/// reward is due.
	/// </summary>
	private void OnEndOfSpinSequenceDone()
	{
		if (_currentQuests == null || _currentQuests.Count == 0)
		{
			return;
		}
		//Re-evaluate all quests one more time after the spin sequence is complete 
		if(_slotMachine._inFreeSpinModeOrWonFreeSpins)
		{
			return;
		}

		bool allComplete=true;
		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			if(!_currentQuests[i].IsComplete())
			{
				allComplete=false;

				// Checked only at the first incomplete quest: if server time has passed the end
				// date, RemoveLobbyCallbacks ends the quests and the lobby is shown.
				if(ServerTimeManager.instance.GetServerTimeUtcNow() >= _eventEndTimes[_currentEvent])
				{
					RemoveLobbyCallbacks();
					UiManager.instance.ShowLobby(true);
				}
				break;
			}
		}

		//If all quests are complete, show the rewards, otherwise start up the next quest
		if(allComplete)
		{
			// Auto-spin is stopped so the dialog is not buried under further spins. The dialog
			// shows the level one-based, for example persisted level 0 shows as 1.
			Reward = new TimedEventQuestsManager.TimedEventQuestMissionReward(_currentQuests[0]);
			_slotMachine._isAutoSpinning = false;
			ShowDialog(_currentEvent, v2=>
            {
                TimedEventQuestDialog dialog = v2.GetComponent<TimedEventQuestDialog>();
                dialog.Init(_currentQuests, GetThemeIdForCurrentLevel(_currentEvent), GetLevelInEvent(_currentEvent)+1, ()=>{UiManager.instance.GoBack();}, true);
            }, false);
		}
	}

	/// <summary>
	/// Uses the running quests' theme while there are any; otherwise it looks up the theme from the
	/// persisted level.
	/// </summary>
	public string GetThemeIdForCurrentLevel(string eventId)
	{
		if(_currentQuests != null && _currentQuests.Count > 0)
		{
			return _currentQuests[0]._themeId;
		}
		int level = GetLevelInEvent(eventId);
		return GetThemeIdForLevel(eventId, level);
	}

	public string GetThemeIdForLevel(string eventId, int level)
	{
		if(level >= 0 && level < _questsPerEvent[eventId].Count)
		{
			return _questsPerEvent[eventId][level][0]._themeId;
		}
		ZENLANIX.Debug.LogError("TimedEventQuestsManager.GetThemeIdForLevel: Level " + level + " is not valid");
		return string.Empty;
	}

	public bool HasEventWithId(string id)
	{
		return _questsPerEvent.ContainsKey(id);
	}

	/// <summary>
	/// Mean of the quests' progress percents; for example 0.5 and 1.0 give 0.75. With no quests it
	/// returns 0.
	/// </summary>
	public double GetOverallQuestProgress()
	{
		if (_currentQuests == null || _currentQuests.Count == 0)
		{
			return 0;
		}
		double total = 0;
		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			total += _currentQuests[i].GetProgressPercent(false);	
		}
		return total/_currentQuests.Count;
	}

	private void UpdateProgress(int index)
	{
		_progressBars[index].UpdateProgress(false);
	}

	/// <summary>
	/// Hides either the tablet root or, in widescreen, each bar on its own.
	/// </summary>
	public void HideUI()
	{
		if(_tabletRoot != null)
		{
			//Must close the info panel if it's open otherwise it'll still be open when we show the UI again
			if(_tabletRoot._moreInfoRoot != null)
			{
				_tabletRoot.HideInfoPanel(true);
			}
			_tabletRoot.gameObject.SetActive(false);
		}
		else
		{
			for (int i=0, count=_progressBars.Count; i<count; i++)
			{
				_progressBars[i].gameObject.SetActive(false);
			}
		}
	}

	public void ShowUI()
	{
		if(_tabletRoot != null)
		{
			_tabletRoot.gameObject.SetActive(true);
		}
		else
		{
			for (int i=0, count=_progressBars.Count; i<count; i++)
			{
				_progressBars[i].gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Picks where the bars go: under an existing tablet root, under a new tablet root when not
	/// widescreen, or straight under the lobby top bar in widescreen. Bars are then matched to
	/// quests by index, reusing old ones and creating the rest.
	/// </summary>
	private void SetUpUi()
	{
		int existingCount = 0;
		Transform progressBarRoot = LobbyTopBar.instance._timedEventQuestViewRoot;
		if(_tabletRoot != null)
		{
			if(!_tabletRoot.gameObject.activeSelf)
			{
				_tabletRoot.gameObject.SetActive(true);
			}
			progressBarRoot = _tabletRoot._progressBarRoot;
		}
		else if(!Brain._widescreen)
		{
			// The tablet root comes from the in-game bundle, so that bundle must already be loaded
			// for the current event.
			GameObject rootPrefab = _eventAssetBundles[IN_GAME_ASSET_BUNDLE_PREFIX + _currentEvent]._assetBundle.LoadAsset<GameObject>(PROGRESS_BAR_ROOT_PREFIX_TABLET + _currentEvent);
			Transform root = FCUtils.InstantiateAsChild(rootPrefab.transform, progressBarRoot, true);
			_tabletRoot = root.GetComponent<TimedEventQuestProgressBarRoot>();
			progressBarRoot = _tabletRoot._progressBarRoot;
		}

		if(_progressBars == null)
		{
			_progressBars = new List<TimedEventQuestProgressBar>();
		}
		else
		{
			existingCount = _progressBars.Count;
			// Surplus bars are destroyed from the end. Example: 3 bars and 2 quests give diff 1,
			// so bar 2 is destroyed and the list is cut to indexes 0 and 1. On tablet the bar's
			// description object is destroyed too, because it lives under the info panel.
			int diff = existingCount - _currentQuests.Count;
			if(diff > 0)
			{
				for (int j=_progressBars.Count - 1; j>_currentQuests.Count - 1; j--)
				{
					if(_tabletRoot != null)
					{
						Destroy(_progressBars[j]._descRoot.gameObject);
					}
					Destroy(_progressBars[j].gameObject);
				}
				_progressBars = _progressBars.GetRange(0, _currentQuests.Count);
			}
		}

		string prefix = Brain._widescreen ? PROGRESS_BAR_PREFIX : PROGRESS_BAR_PREFIX_TABLET;
		GameObject prefab = _eventAssetBundles[IN_GAME_ASSET_BUNDLE_PREFIX + _currentEvent]._assetBundle.LoadAsset<GameObject>(prefix + _currentEvent);
		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			TimedEventQuestProgressBar progressBar;
			// existingCount keeps the count from before trimming, so for quest indexes below it
			// the bar already exists and is reused; only higher indexes get new bars.
			if(i >= existingCount)
			{
				Transform bar = FCUtils.InstantiateAsChild(prefab.transform, progressBarRoot, true);
				progressBar = bar.GetComponent<TimedEventQuestProgressBar>();
				_progressBars.Add(progressBar);

				//The widescreen progress bar root is an entire prefab so it's handled differently
				if(_tabletRoot != null && _tabletRoot._moreInfoRoot != null)
				{
					// On tablet the description is moved into the shared info panel, while the bar
					// itself stays under the bar root.
					progressBar._descRoot.transform.SetParent(_tabletRoot._moreInfoRoot);
				}
					
			}
			else
			{
				progressBar = _progressBars[i];
				if(!progressBar.gameObject.activeSelf)
				{
					progressBar.gameObject.SetActive(true);
				}
			}
			progressBar.Init(_currentQuests[i]);
		}
	}

	public double GetMinBet()
	{
		if(_currentQuests != null)
		{
			double lowest = _currentQuests[0].GetMinBet();
			return HelperMethods.RoundToDigits(lowest * GetCoinMultiplier(), 1);
		}
		return 0;
	}

	/// <summary>
	/// Computed once per event and cached in progress data. Example: quest min bet 1000 and
	/// inflated bet 2500 give 2.5, which GetMinBet multiplies back onto the min bet before
	/// rounding.
	/// </summary>
	public double GetCoinMultiplier()
	{
		string key = _currentEvent + COIN_MULTIPLIER;
		if(!_data.timedEventQuestProgress.ContainsKey(key))
		{
			double minBet = _currentQuests[0].GetMinBet();
			double inflatedBet = BetAmountManager.GetInflatedBetAmount(minBet);
			double multiplier = inflatedBet / minBet;
			_data.timedEventQuestProgress[key] = multiplier;
		}

		return _data.timedEventQuestProgress[key];
	}

	public void RemoveLobbyCallbacks()
	{
		UiManager.instance._onLobbyShow -= OnLobbyShow;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
		EndQuests();
	}

	/// <summary>
	/// Unsubscribes itself, so it reacts only to the first lobby show. If the lobby has a theme
	/// queued the quests end; otherwise the promo reloads and shows the map, with windows blocked
	/// meanwhile.
	/// </summary>
	private void OnLobbyShow()
	{
		UiManager.instance._onLobbyShow -= OnLobbyShow;
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
		if(UILobby.instance._hasThemeToPlay)
		{
			EndQuests();
		}
		else
		{
			UiManager.instance.AddHideBackToLobbyBlock(LOADING_BLOCK_INFO);
			WindowManager.instance.AddWindowBlock(LOADING_BLOCK_INFO);
			_addedWindowBlock = true;
			QuestsInProgress = true;
			TimedEventQuestEnterPromo._showMapImmediately = true;
			// LoadPromoAssetBundle stores this lambda, and EventDownloadComplete runs it once the
			// promo bundle is loaded.
			LoadPromoAssetBundle(null, _currentEvent, null, ()=>{ShowEnterPromo(_currentEvent);});
			HideUI();
		}
	}

	/// <summary>
	/// Only incomplete quests with a type are checked. Quests that update at spin start refresh
	/// their bar here; OnPayout skips them.
	/// </summary>
	private void OnSpinStart()
	{
		if (_currentQuests == null || _currentQuests.Count == 0)
		{
			return;
		}
		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			if(_currentQuests[i]._type != Quest.Type.None && !_currentQuests[i].IsComplete())
			{		
				_currentQuests[i].CheckSpinStartProgress(false);	
				if(_currentQuests[i].UpdateAtSpinStart())
				{
					UpdateProgress(i);
				}
			}
		}
	}

	/// <summary>
	/// Bonus prizes count only for WinX and WinXBonusGame quests, at the current bet, but every
	/// incomplete quest's bar is refreshed.
	/// </summary>
	private void OnAfterBonusGame(MiniGameBase miniGame, TreasurePrize genericCoinPrize, bool showCongrats)
	{
		if (_currentQuests == null || _currentQuests.Count == 0)
		{
			return;
		}
		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			if(_currentQuests[i].IsComplete())
			{
				continue;
			}
			double betAmount =  _slotMachine._model.GetBetAmount(false);
			if((_currentQuests[i]._type == Quest.Type.WinX || _currentQuests[i]._type == Quest.Type.WinXBonusGame))
			{
				_currentQuests[i].AddProgress(genericCoinPrize._quantity, betAmount, false);
			}
			UpdateProgress(i);
		}
	}

	/// <summary>
	/// Each quest's bar is refreshed at one point: spin-start quests in OnSpinStart, BigWinX quests
	/// in OnEndBigWin, and the rest here.
	/// </summary>
	private void OnPayout()
	{
		if (_currentQuests == null || _currentQuests.Count == 0)
		{
			return;
		}
		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			if(_currentQuests[i]._type != Quest.Type.None && !_currentQuests[i].UpdateAtSpinStart() && _currentQuests[i]._type != Quest.Type.BigWinX)
			{
				UpdateProgress(i);
			}
		}
	}

	private void OnEndBigWin()
	{
		if (_currentQuests == null || _currentQuests.Count == 0)
		{
			return;
		}
		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			if(_currentQuests[i]._type != Quest.Type.None && _currentQuests[i]._type == Quest.Type.BigWinX)
			{
				UpdateProgress(i);
			}
		}
	}

	/// <summary>
	/// Queues the enter promo from the promo bundle with a priority of 1000.
	/// </summary>
	public void ShowEnterPromo(string eventId)
	{
		GameObject prefab = _eventAssetBundles[ASSET_BUNDLE_PREFIX + eventId]._assetBundle.LoadAsset<GameObject>(ENTER_PROMO + eventId);
		WindowManager.instance.TryShowWindow(new WindowRequest(prefab, ENTER_PROMO+eventId, 1000, null), BusyBehaviour.Queue);
		if(_addedWindowBlock)
		{
			WindowManager.instance.RemoveWindowBlock("TimedEventQuests: loading promodone");
			_addedWindowBlock = false;
		}
	}

	/// <summary>
	/// Loads the dialog prefab from the in-game bundle; force shows it at once instead of queueing
	/// it.
	/// </summary>
	public void ShowDialog(string eventId, Action<WindowV2> onCreatedCb, bool force = false)
	{
		GameObject prefab = _eventAssetBundles[IN_GAME_ASSET_BUNDLE_PREFIX + eventId]._assetBundle.LoadAsset<GameObject>(DIALOG_PREFIX + eventId);
		WindowManager.instance.TryShowWindow(new WindowRequest(prefab, DIALOG_PREFIX+eventId, 0, onCreatedCb), force ? BusyBehaviour.ForceShow : BusyBehaviour.Queue);
	}

	public void ShowRewardPopup(string eventId, Action<WindowV2> onCreatedCb, bool force = false)
	{
		WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.coinStorePostPurchase, onCreatedCb, force ? BusyBehaviour.ForceShow : BusyBehaviour.Queue);
	}

	public void ShowMapCompletePopup(string eventId, Action<WindowV2> onCreatedCb, bool force = false)
	{
		GameObject prefab = _eventAssetBundles[ASSET_BUNDLE_PREFIX + eventId]._assetBundle.LoadAsset<GameObject>(MAP_COMPLETE_PREFIX + eventId);
		WindowManager.instance.TryShowWindow(new WindowRequest(prefab, MAP_COMPLETE_PREFIX+eventId, 0, onCreatedCb), force ? BusyBehaviour.ForceShow : BusyBehaviour.Queue);
	}

	/// <summary>
	/// Starts both downloads: the in-game bundle without status or error callbacks, and the promo
	/// bundle, which drives the tile's status and the completion callback.
	/// </summary>
	public void LoadEventAssetBundles(UITileNew tile, string eventId, Action<DownloadRequest> errorCb, Action completeCb)
	{
		ZENLANIX.Debug.Log("TimedEventQuestManager.LoadEventAssetBundle: Loading asset bundles for " + eventId);
		//Load the in game asset bundle
		DownloadingEventAssetBundles = true;
		DownloadRequestCallbackGroup cbGroup = new DownloadRequestCallbackGroup
		{
			_successCb = EventDownloadComplete,
			_assetBundleLoadedCb = EventAssetBundleLoadedCallback
		};
		tile.DownloadStatus(0);
		DownloadManager.instance.DownloadTheme(IN_GAME_ASSET_BUNDLE_PREFIX + eventId, DownloadRequestSource.TimedQuest, cbGroup);
		//Load the promo asset bundle
		LoadPromoAssetBundle(tile, eventId, errorCb, completeCb);
	}

	private void LoadPromoAssetBundle(UITileNew tile, string eventId, Action<DownloadRequest> errorCb, Action completeCb)
	{
		DownloadRequestCallbackGroup cbGroup = new DownloadRequestCallbackGroup
		{
			_successCb = (DownloadRequest request) =>
			{
				if(tile != null)
				{
					tile.HideStatus();
				}
				return EventDownloadComplete(request);
			},
			_errorCb = errorCb,
			_assetBundleLoadedCb = EventAssetBundleLoadedCallback
		};
		
		if(tile != null)
		{
			cbGroup._statusCb = tile.DownloadStatus;
		}
		
		// A later promo load replaces this callback before the earlier one has run.
		_downloadCompleteCb = completeCb;
		DownloadManager.instance.DownloadTheme(ASSET_BUNDLE_PREFIX + eventId, DownloadRequestSource.TimedQuest, cbGroup);
	}

	/// <summary>
	/// Entered both when a download succeeds and when its asset bundle has loaded. The first pass
	/// starts loading the bundle; the second stores the loaded bundle and, for promo bundles, runs
	/// the pending callback.
	/// </summary>
	private bool EventDownloadComplete(DownloadRequest download)
	{
		// The bail-out below applies only to promo bundles that arrive while quests are not
		// running and the UI is blocked, mid-transition or away from the lobby.
		bool isPromo = download._theme.Contains(ASSET_BUNDLE_PREFIX);
		//Check that we are not anywhere where we don't want to interrupt
		if (!QuestsInProgress && isPromo && (WindowManager.instance.IsBlocked() || UiManager.instance._inStateTransition || UiManager.instance._state != UiState.Lobby))
		{
			//This can happen if an in progress event filled a time window gap
			if(download._assetBundle != null)
			{
				download.DoneWithAssetBundle(DownloadRequestSource.TimedQuest, true);
			}
			// The event id is recovered by stripping the promo prefix from the bundle name.
			UnloadInGameAssets(download._theme.Replace(ASSET_BUNDLE_PREFIX, string.Empty));
			UiManager.instance.RemoveBackToLobbyBlock(LOADING_BLOCK_INFO);
			return true;
		}

		if(download._assetBundle == null)
		{
			if(isPromo)
			{
				UiManager.instance.ShowBackToLobbyLoading(LOADING_BLOCK_INFO);
			}
			// Returns without updating the flag; the asset-bundle-loaded callback brings the
			// request back here with the bundle set.
			download.LoadAssetBundle(DownloadRequestSource.TimedQuest);
			return true;
		}

		if(_eventAssetBundles == null)
		{
			_eventAssetBundles = new Dictionary<string, DownloadRequest>();
		}

		// A repeat download of the same theme replaces the stored request.
		if(!_eventAssetBundles.ContainsKey(download._theme))
		{
			_eventAssetBundles.Add(download._theme, download);
		}
		else
		{
			_eventAssetBundles[download._theme] = download;
		}

		ZENLANIX.Debug.Log("TimedEventQuestsManager.EventDownloadComplete: Asset bundle loaded for " + download._theme);
		if(isPromo)
		{
			UiManager.instance.ShowBackToLobbyLoading(LOADING_BLOCK_INFO);
			// With no pending callback the promo bundle is not needed, so it is released at once
			// together with the event's in-game bundle.
			if(_downloadCompleteCb != null)
			{
				_downloadCompleteCb();
				_downloadCompleteCb = null;
			}
			else
			{
				if(download._assetBundle != null)
				{
					download.DoneWithAssetBundle(DownloadRequestSource.TimedQuest, true);
				}
				UnloadInGameAssets(download._theme.Replace(ASSET_BUNDLE_PREFIX, string.Empty));
				UiManager.instance.RemoveBackToLobbyBlock(LOADING_BLOCK_INFO);
			}
		}
		// Cleared by whichever bundle finishes loading, in-game or promo.
		DownloadingEventAssetBundles = false;
		return true;
	}

	private void EventAssetBundleLoadedCallback(DownloadRequest download)
	{
		EventDownloadComplete(download);
	}

	/// <summary>
	/// Nothing happens while the app is quitting. With no stored promo bundle, cb still runs,
	/// straight away.
	/// </summary>
	public void UnloadEventAssets(string eventId, Action cb = null)
	{
		if(BrainForPausing._appIsQuitting)
		{
			return;
		}

		if(_eventAssetBundles != null && _eventAssetBundles.ContainsKey(ASSET_BUNDLE_PREFIX + eventId))
		{
			// Runs after 0.05 seconds. The entry is set to null rather than removed, so its key
			// stays in the dictionary.
			HelperMethods.CallAfterDelay(()=>
            {
                _eventAssetBundles[ASSET_BUNDLE_PREFIX + eventId].DoneWithAssetBundle(DownloadRequestSource.TimedQuest, true);
                _eventAssetBundles[ASSET_BUNDLE_PREFIX + eventId] = null;
                UiManager.instance.UnloadAssets(0, true);
                if (cb != null)
                {
                    cb();
                }
            }, 0.05f, false);
		}
		else
		{
			if(cb != null)
			{
				cb();
			}
		}
	}

	public void UnloadInGameAssets(string eventId)
	{
		if(BrainForPausing._appIsQuitting)
		{
			return;
		}
		if(_eventAssetBundles != null && _eventAssetBundles.ContainsKey(IN_GAME_ASSET_BUNDLE_PREFIX + eventId))
		{
			HelperMethods.CallAfterDelay(()=>
            {
                // Needed because unloading leaves the key with a null value, so a second unload of
                // the same event finds the key but no request.
                if (_eventAssetBundles[IN_GAME_ASSET_BUNDLE_PREFIX + eventId] == null)
                {
                    return;
                }
                _eventAssetBundles[IN_GAME_ASSET_BUNDLE_PREFIX + eventId].DoneWithAssetBundle(DownloadRequestSource.TimedQuest, true);
                _eventAssetBundles[IN_GAME_ASSET_BUNDLE_PREFIX + eventId] = null;
                UiManager.instance.UnloadAssets(0, true);
            }, 0.05f, false);
		}
	}

	/// <summary>
	/// Adds a debug button that completes every current quest.
	/// </summary>
	private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
	{
		buttons.Add(debug.AddButton("Complete All Timed Quests", DebugCompleteQuests, true, OptionsScreenDebugButtons.Visiblity.Both));
	}

	private void DebugCompleteQuests()
	{
		if (_currentQuests == null || _currentQuests.Count == 0)
		{
			return;
		}
		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			_currentQuests[i].DebugComplete();
		}
	}

	public void DebugCompleteQuest(int questIndex)
	{
		if (_currentQuests == null || _currentQuests.Count == 0)
		{
			return;
		}
		if(questIndex >= _currentQuests.Count)
		{
			ZENLANIX.Debug.LogError("TimedEventQuestManager.DebugCompleteQuest: No quest index " + questIndex);
			return;
		}
		_currentQuests[questIndex].DebugComplete();
		_progressBars[questIndex].UpdateProgress(false);
	}

	public void DebugDisplayQuestData()
	{
		if (_currentQuests == null || _currentQuests.Count == 0)
		{
			return;
		}

		string data = String.Empty;
		for (int i=0, count=_currentQuests.Count; i<count; i++)
		{
			data += _currentQuests[i].GetInstructionTextSimple() + ", Percent: " + _currentQuests[i].GetProgressPercent(false) + ", Progress: " + _currentQuests[i]._progress;
			if(i < _currentQuests.Count-1)
			{
				data += "\n";
			}
		}
		ZENLANIX.Debug.Log(data);
	}

	/// <summary>
	/// Sets every event's level to the given value and drops the current quests. Keys containing
	/// "version" are skipped, which protects the keys ending in the version suffix.
	/// </summary>
	public void DebugSetTimedQuestLevel(int level)
	{
		_currentQuests.Clear();
		var keys = new List<string>();
		foreach (var kvp in _data.timedEventQuestLevel)
		{
			if (!kvp.Key.Contains("version"))
			{
				keys.Add(kvp.Key);
			}
		}
		for (int i=0, count=keys.Count; i<count; i++)
		{
			_data.timedEventQuestLevel[keys[i]] = level;
		}
	}

	/// <summary>
	/// Copies the coin reward and card entries from a quest; each entry pairs a count with a string
	/// key.
	/// </summary>
	public class TimedEventQuestMissionReward
	{
		public double _coinReward;
		public KeyValuePair<int, string>[] _cardData;

		public TimedEventQuestMissionReward(Quest quest)
		{
			_coinReward = quest._timedEventCoinReward;
			_cardData = quest._timedEventCardData;
		}

		/// <summary>
		/// Sums the counts of all card entries; for example counts 2 and 3 give 5. With no entries
		/// it returns 0.
		/// </summary>
		public int GetCardTotal()
		{
			int total = 0;
			if(_cardData != null && _cardData.Length>0)
			{
				for (int i=0, count=_cardData.Length; i<count; i++)
				{
					total += _cardData[i].Key;
				}
			}
			return total;
		}
	}
}
