/*
 * Tracks the daily challenges, the sequence of daily card quests and the countdown to the next
 * daily reset, all in static state. Init subscribes progress handlers to slot machine, bonus and
 * level events, and each handler adds progress to the matching quest in _questDict. Tuning data
 * fills _questDict and picks the three challenges of the day, and their saved progress lives in
 * PersistedData. CheckForComplete runs after spins and bonuses: it grants card or chest rewards
 * for a finished card quest and opens the popup for a finished challenge. GiveRewardForQuest then
 * pays the coins and marks the challenge collected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static RemoteSaves;
using ScratchCardAsset;
using ScratchCardAsset.Core;
using ScratchCardAsset.Core.Data;
using UnityEngine;

public static class DailyChallengeManager
{
    #region Static fields and constructor

    /// <summary>
    /// The day's three chosen challenges, rebuilt from the keys of _dailyChallengeProgress by
    /// AddChallengesToList and sorted by ascending _level.
    /// </summary>
    public static Quest[] _questDictList;

    /// <summary>
    /// The first challenge in _questDictList that is not both complete and collected, or null once
    /// all of them are done.
    /// </summary>
    public static Quest _currentQuest;

    /// <summary>
    /// Frame number of the last UpdateChallengeTime run, which stops it from running twice in one
    /// frame. -1 forces the next call to run, and UpdateCor waits until it leaves -1.
    /// </summary>
    private static int _lastTimeUpdate = -1;

    /// <summary>
    /// Every quest parsed from tuning that is dated today or has _level above 3, keyed by type so
    /// each type appears at most once.
    /// </summary>
    public static Dictionary<Quest.Type, Quest> _questDict { get; private set; }

    /// <summary>
    /// Ordered daily card quests, of which only the one at _pd._dailyCardQuestIndex is active.
    /// </summary>
    public static Quest[] _cardQuests;

    public static event Action OnChallengesReset;

    /// <summary>
    /// Creates the chest list up front so it is not null before the first chest award replaces it.
    /// </summary>
    static DailyChallengeManager()
    {
        _chestsAwarded = new List<ChestType>();
    }

    #endregion

    #region To Clean Up

    //  please put all items here if we're going to remove them
    //  once one of these is more of a definite keep, pull it out of this
    //  section and into a more meaningful organizational grouping
    // Public:
    public static string _dailyCardEventRewardText { get; private set; }

    public static event Action<Quest> OnDailyCardQuestUpdated;

    #endregion // To Clean Up

    #region Global (ish) Elements

    /// <summary>
    /// Reads through to the live persisted data on each access, so writes here land in the saved
    /// data.
    /// </summary>
    private static PersistedData _pd { get { return DataPersister.instance._data; } }

    /// <summary>
    /// Time from the stored challenge date to the following midnight. UpdateCor counts it down
    /// every second.
    /// </summary>
    public static TimeSpan _timeLeft { get; private set; }

    /// <summary>
    /// Must run after SlotMachine, the hero collect collector and Brain exist, because it
    /// dereferences their instances directly.
    /// </summary>
    public static void Init()
    {
        SlotMachine.instance.OnSpinStart += OnSpinStart;
        SlotMachine.instance._model._onBonusGamePlayed += OnBonusGamePlayed;
        SlotMachine.instance.OnEndMinigame += OnEndMinigame;
        SlotMachine.instance.OnEndOfSpinSequenceDone += CheckForComplete;
        SlotMachine.instance.OnLoadUi += OnLoadSlotMachineUi;
        HourlyBonusPinataWindow.OnPinataPlay += OnPinataPlay;
        HourlyBonusPinataWindow.OnPinataComplete += CheckForComplete;
        // GotTuningData is the step that actually loads the quests. If tuning has no challenge
        // data, it unsubscribes the handlers added above.
        TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
        PromoManager._onCheckedForActivePromos += GotActivePromos;
        // Returning from pause re-checks the date, so a day that passed while paused triggers the
        // reset.
        BrainForPausing.instance.AddBackFromPauseCallback(UpdateChallengeTime);

        HourlyBonusWindow.OnHourlyBonusPlay += OnHourlyBonusCollect;
        HourlyBonusWindow.OnBonusComplete += CheckForComplete;
        SlotMachine.instance._model._xp._onLevelIncreased += OnLevelUp;

        // The hero objects are only used for chest rewards in the _isCymerio branch of
        // CheckForComplete.
        _heroPD = HeroCollectDataCollector.instance._pdObject;
        _heroTuning = HeroCollectDataCollector.instance._tuningObject;

        if(DailyChallengePopupWindow._instance != null)
        {
            DailyChallengePopupWindow._instance.Hide(true);
        }

        // The countdown coroutine idles until the first UpdateChallengeTime sets _lastTimeUpdate.
        Brain.instance.StartCoroutine(UpdateCor());
    }

    /// <summary>
    /// Keeps the first active DailyTrophyCard promo. An active promo makes card quests available
    /// outside the configured event window.
    /// </summary>
    private static void GotActivePromos(List<PromoInfo> promoInfos)
    {
        // Cleared first, so a promo list with no active card promo turns the promo path off.
        _dailyCardPromo = null;
        foreach(PromoInfo pi in promoInfos)
        {
            if(pi._promoType == PromoInfo.PromoType.DailyTrophyCard)
            {
                if(pi.IsActive())
                {
                    _dailyCardPromo = pi;
                    break;
                }
            }
        }
    }

    private static void OnEndMinigame(MiniGameBase game, TreasurePrize prize, bool showCongrats)
    {
        // On the Cymerio build, challenge progress is counted only at or above the configured
        // unlock level. The same gate appears in every progress handler.
        if(GameSettings.instance._isCymerio)
        {
            if(DataPersister.instance._data.xpLevel < TuningDataManager._data._dcul)
            {
                return;
            }
        }

        // Progress is the prize quantity, not 1, so a prize of 5 advances the quest by 5.
        Quest quest;
        if(_questDict.TryGetValue(Quest.Type.WinXBonusGame, out quest))
        {
            if(quest.IsComplete() == false)
            {
                // Completed quests are skipped so progress does not pile up past completion. The
                // same guard appears in every handler below.
                quest.AddProgress(prize._quantity);
            }
        }

    }

    private static void OnBonusGamePlayed(int cnt)
    {
        if(GameSettings.instance._isCymerio)
        {
            if(DataPersister.instance._data.xpLevel < TuningDataManager._data._dcul)
            {
                return;
            }
        }

        Quest quest;
        // Counts one per bonus game event, whatever the count passed in.
        if(_questDict.TryGetValue(Quest.Type.BonusGameX, out quest))
        {
            if(quest.IsComplete() == false)
            {
                quest.AddProgress(1);
            }
        }
    }

    private static void OnPinataPlay()
    {
        if(GameSettings.instance._isCymerio)
        {
            if(DataPersister.instance._data.xpLevel < TuningDataManager._data._dcul)
            {
                return;
            }
        }
        Quest quest;
        if(_questDict.TryGetValue(Quest.Type.PinataX, out quest))
        {
            if(quest.IsComplete() == false)
            {
                quest.AddProgress(1);
            }
        }
        
    }

    private static void OnHourlyBonusCollect()
    {
        if(GameSettings.instance._isCymerio)
        {
            if(DataPersister.instance._data.xpLevel < TuningDataManager._data._dcul)
            {
                return;
            }
        }

        Quest quest;
        if(_questDict.TryGetValue(Quest.Type.HourlyBonusX, out quest))
        {
            if(quest.IsComplete() == false)
            {
                quest.AddProgress(1);
            }
        }
    }

    private static void OnLevelUp(int level)
    {
        if(GameSettings.instance._isCymerio)
        {
            if(DataPersister.instance._data.xpLevel < TuningDataManager._data._dcul)
            {
                return;
            }
        }

        Quest quest;
        if(_questDict.TryGetValue(Quest.Type.LevelUpX, out quest))
        {
            if(quest.IsComplete() == false)
            {
                quest.AddProgress(1);
            }
        }
    }

    /// <summary>
    /// Spin progress is checked only on the current challenge, unlike the other handlers, which
    /// look up a quest by type.
    /// </summary>
    private static void OnSpinStart()
    {
        if(GameSettings.instance._isCymerio)
        {
            if(DataPersister.instance._data.xpLevel < TuningDataManager._data._dcul)
            {
                return;
            }
        }

        // Spin progress stops when the feature flag is off, or when a debug tracker exists with
        // quest flow hidden.
        if(GameGenieHelper.IsFeatureDisabled(GameGenieHelper.Feature.DailyChallenges) || (DebugGameplayTracker.instance != null && !DebugGameplayTracker.instance._showQuestFlow))
        {
            return;
        }

        // Copied into a local so the null check and the call use the same reference.
        Quest current = _currentQuest;
        if(current != null && current.IsComplete() == false)
        {
            current.CheckSpinStartProgress();
        }

        // daily cards

        if(!TournamentDataManager.instance.TournamentActive(true))
        {
            // The card bar listeners are notified even when quest is null, which lets them react
            // to there being no active card quest.
            Quest quest = GetCurrentCardQuest();
            if(quest != null)
            {
                quest.CheckSpinStartProgress();
            }

            if(OnDailyCardQuestUpdated != null)
            {
                OnDailyCardQuestUpdated(quest);
            }
        }
    }

    /// <summary>
    /// Returns null when there are no card quests, a tournament is active, the time is outside the
    /// event window with no card promo active, or every card quest has already been completed.
    /// </summary>
    public static Quest GetCurrentCardQuest()
    {
        if(_cardQuests != null && !TournamentDataManager.instance.TournamentActive(true))
        {
            DateTime now = ServerTimeManager.instance.GetServerTimeLocal();
            // && binds before ||, so an active promo counts as open whatever the dates are.
            if (now > _dailyCardEventStart && now < _dailyCardEventEnd || _dailyCardPromo != null)
            {
                // The index goes past the end once the last card quest is finished, which ends the
                // card sequence for the day.
                if (_pd._dailyCardQuestIndex < _cardQuests.Length)
                {
                    return _cardQuests[_pd._dailyCardQuestIndex];
                }
            }
        }
        return null;
    }

    #endregion // Global Elements

    #region Complete

    public static event Action OnCheckForComplete;

    /// <summary>
    /// Runs at the end of each spin sequence and after pinata and hourly bonus games, and is also
    /// called directly by the debug completion helpers.
    /// </summary>
    public static void CheckForComplete()
    {
        // do daily card quest first, as card windows stack, otherwise we'll get the chest stuff merged with daily cards
        Quest quest = GetCurrentCardQuest();
        
        // _extraData holds reward groups in the form count-rarity, separated by '|'. For example,
        // "3-a|1-b" is parsed as 3 of rarity a and then 1 of rarity b.
        if(quest != null && quest.IsComplete())
        {
                // award cards
                string[] groups = quest._extraData.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                // Only the first group is requested with priority set to true.
                bool priority = true;
                foreach(string group in groups)
                {
                    string[] parts = group.Split(new char[] { '-' });
                    // Each group needs a numeric part before the '-' and a rarity part after it.
                    int count = int.Parse(parts[0]);
                    string rarity = parts[1];
                    if(GameSettings.instance._isDorbetor)
                    {
                        CardManagerModel.GetRandomCards(count, rarity, priority, null);
                    } else if(GameSettings.instance._isCymerio)
                    {
                        // The chest list is replaced for each group before it is added to the hero
                        // data.
                        _chestsAwarded = _heroTuning.GetRandomChests(count, rarity);
                        _heroPD.AddChest(_chestsAwarded);
                    }
                    
                    priority = false;
                }

                // Moves to the next card quest before the grant window opens, so
                // GetCurrentCardQuest in the close callback returns the next quest.
                _pd._dailyCardQuestIndex++;
                if(GameSettings.instance._isDorbetor)
                {
                    // When the grant window closes, the next quest's progress is reset and the bar
                    // listeners are told about it. Otherwise the bar would keep showing the
                    // finished quest.
                    UiManager.instance.ShowTrophyCardGrantWindow(TrophyCardGrantWindow.GrantType.DailyCardQuest, true, false, 0.0f, 
                                                                    (WindowV2 window) => 
                                                                    {
                                                                        Quest nextQuest = GetCurrentCardQuest();
                                                                        if(nextQuest != null) 
                                                                        {
                                                                            nextQuest.Reset();
                                                                        }

                                                                        if(OnDailyCardQuestUpdated != null)
                                                                        {
                                                                            OnDailyCardQuestUpdated(nextQuest);
                                                                        }
                                                                    }, 
                                                                0);
                } else if(GameSettings.instance._isCymerio)
                {
                    UiManager.instance.ShowHeroChestGrantWindow(_chestsAwarded, BusyBehaviour.Queue, false, new Vector3(), null, null);
                }
        }

        // see if a daily challenge was completed
        if(DailyChallengePopupWindow._isBlocked || (UiManager.instance.InSlotMachine && SlotMachine.instance._isFreeSpinningOrWonFreeSpins))
        {
            return;
        }

        // Runs a day rollover first, so completion is judged against the current day's challenges.
        UpdateChallengeTime();

        // Handles at most one challenge per call because of the break, so two challenges finishing
        // together open their popups on successive calls. CompleteOthers is excluded because its
        // progress comes from collecting the others.
        foreach(KeyValuePair<Quest.Type, Quest> kvp in _questDict)
        {
            Quest challenge = kvp.Value;
            if(challenge._type != Quest.Type.CompleteOthers && !IsCollected(challenge) && challenge.IsComplete() && challenge._popupShown == false)
            {
                // Only shows the popup. The challenge is recorded as collected when
                // GiveRewardForQuest runs.
                SetCollected(challenge);
                _currentQuest = GetCurrentChallenge();
                if(OnChallengesUpdated != null)
                {
                    OnChallengesUpdated();
                }
                break;
            }
        }

        OnCheckForComplete.Invoke();
    }

    #endregion

    #region Reset Challenges

    /// <summary>
    /// Clamps the local server time and compares it with the stored challenge date. On a new
    /// calendar day it clears challenge and card progress, plus the weekly counters once the Monday
    /// after the stored date has been reached. Finally it recomputes _timeLeft.
    /// </summary>
    private static void UpdateChallengeTime()
    {
        // Many callers run in the same frame, such as IsCollected inside the CheckForComplete
        // loop. This keeps the work to once per frame.
        if(_lastTimeUpdate == Time.frameCount)
        {
            return;
        }
        _lastTimeUpdate = Time.frameCount;

        DateTime timeNowUtc = ServerTimeManager.instance.GetServerTimeUtcNow();
        DateTime timeNow = ServerTimeManager.instance.GetServerTimeLocal();

        // take whatever is less, now or utc+1, for some reason utc offset can be in the future for some perons, fine by me
        if(timeNow > timeNowUtc.AddDays(1))
        {
            // Caps local time at UTC plus one day, so a large positive offset cannot jump the
            // reset more than a day ahead.
            timeNow = timeNowUtc.AddDays(1);
        }

        // A clock earlier than the stored date changes nothing, so moving the clock backwards
        // cannot trigger a reset.
        if(timeNow > _pd._dailyChallengeDate)
        {
            if(timeNow.Date > _pd._dailyChallengeDate.Date)
            {
                // If the stored date falls on a Wednesday, this gives the following Monday's
                // midnight. The counters are cleared only when today is on or after that Monday.
                DateTime lastUpdate = HelperMethods.GetNextMondayMidnight(_pd._dailyChallengeDate);
                FC.Debug.Log("UpdateChallengeTime.WeeklyReset: " + lastUpdate);
                if(timeNow.Date >= lastUpdate)
                {
                    _pd.wcp = 0;
                    _pd.wcpc = 0;
                }

                // This and the card reset run only when the calendar day changes, not on every
                // later time within the same day.
                ResetChallengeProgress();
                ResetDailyCardQuests();
            }

            // Stored even within the same day, so _timeLeft is measured from the most recent
            // check.
            _pd._dailyChallengeDate = timeNow;
        }

        // Example: a stored time of 18:30 gives 5h30m, the time until that date's next midnight.
        _timeLeft = _pd._dailyChallengeDate.AddDays(1).Date.Subtract(_pd._dailyChallengeDate);
    }

    /// <summary>
    /// Public, so it can also be called outside the daily rollover. Each call wipes progress and
    /// collected state.
    /// </summary>
    public static void ResetChallengeProgress()
    {
        FC.Debug.Log("DailyChallengeManager.ResetChallengeProgress: start");
        // New empty collections drop all of yesterday's progress and collections. The keys
        // refilled below decide which challenges are active.
        _pd._dailyChallengeProgress = new Dictionary<string, double>();
        _pd._dailyChallengeCollected = new HashSet<string>();
        _pd._dcl = DataPersister.instance._data.xpLevel;

        // A wcpc of 1000 or more clears both weekly values at the daily reset, in addition to the
        // Monday reset.
        if(_pd.wcpc >= 1000)
        {
            _pd.wcp = 0;
            _pd.wcpc = 0;
        }

        // If the day of year differs from the last tuning parse, tuning is parsed again, which
        // picks today's dated quests and refills three progress keys.
        int today = ServerTimeManager.instance.GetServerTimeLocal().Date.DayOfYear;
        if(_today != today)
        {
            FC.Debug.Log("DailyChallengeManager.ResetChallengeProgress: refreshing tuning data with new date=" + today + ", old=" + _today);
            GotTuningData(TuningDataManager._data);
        }

        if(_questDict != null)
        {
            int cnt = 0;
            foreach(KeyValuePair<Quest.Type, Quest> kvp in _questDict)
            {
                Quest quest = kvp.Value;
                // Every quest's progress is reset, but only today's dated quests are added as
                // keys, at most three of them.
                quest.Reset();
                if(quest._dcDate == today)
                {
                    _pd._dailyChallengeProgress[kvp.Key.ToString()] = 0;
                    cnt++;
                    if(cnt >= 3)
                    {
                        break;
                    }
                }
            }

            // Builds the list from the progress keys after they are refilled, so it reflects
            // today's choice.
            AddChallengesToList();

            // The list is sorted by _level, so the lowest-level challenge becomes current.
            _currentQuest = _questDictList.Length > 0 ? _questDictList[0] : null;
            if(OnChallengesReset != null)
            {
                OnChallengesReset();
            }
        }
    }

    /// <summary>
    /// Each progress key is parsed back into a Quest.Type and looked up in _questDict, so every key
    /// must have a matching entry there.
    /// </summary>
    private static void AddChallengesToList()
    {
        _questDictList = new Quest[_pd._dailyChallengeProgress.Count];
        int i = -1;
        foreach(KeyValuePair<string, double> kvp in _pd._dailyChallengeProgress)
        {
            FC.Debug.Log("DailyChallengeManager: new daily challenge: " + kvp.Key);
            ++i;
            // i starts at -1 and is incremented before each write, so it ends at the last filled
            // index.
            _questDictList[i] = _questDict[(Quest.Type)Enum.Parse(typeof(Quest.Type), kvp.Key)];
        }
        Array.Sort(_questDictList,
                    delegate (Quest quest, Quest quest1)
                    {
                        return quest._level.CompareTo(quest1._level);
                    });

        // Turns the last index into a count: three keys leave i at 2, which becomes 3.
        i++;
        if(i != 3)
        {
            FC.Debug.LogError("DailyChallengeManager.ResetChallengeProgress: didnt get 3 challenges! cnt=" + i + " questDictCnt=" + _questDict.Count);

            return;
        }
    }

    /// <summary>
    /// returns currently active quests OR all quests for today are completed and collected and doesnt currently have an active quest
    /// </summary>
    /// <returns></returns>
    private static Quest GetCurrentChallenge()
    {
        // Builds the list lazily if tuning has filled the progress keys but the list has not been
        // built yet.
        if(_questDictList == null)
        {
            AddChallengesToList();
        }
        // The list is ordered by level, so this returns the lowest-level challenge that still
        // needs work or collecting.
        for(int i = 0, isz = _questDictList.Length; i < isz; ++i)
        {
            if(!IsQuestCompleteAndCollected(_questDictList[i]))
            {
                return _questDictList[i];
            }
        }

        return null;
    }

    private static bool IsQuestCompleteAndCollected(Quest quest)
    {
        bool complete = quest.IsComplete();
        bool completeAndCollected = complete && _pd._dailyChallengeCollected.Contains(quest._type.ToString());
        // True only when the quest is complete and its type is also in the collected set.
        return complete && completeAndCollected;
    }

    #endregion

    #region Daily Cards

    /// <summary>
    /// Runs on a day change. It resets every card quest and restarts the sequence at index 0, then
    /// notifies listeners with whichever card quest is active now.
    /// </summary>
    public static void ResetDailyCardQuests()
    {
        if(_cardQuests != null)
        {
            foreach(Quest quest in _cardQuests)
            {
                quest.Reset();
            }
        }
        _pd._dailyCardQuestIndex = 0;
        if(OnDailyCardQuestUpdated != null)
        {
            OnDailyCardQuestUpdated(GetCurrentCardQuest());
        }
    }

    #endregion

    /// <summary>
    /// Debug helper that completes the first unfinished challenge, other than CompleteOthers, that
    /// has a saved progress key. It sets the stored progress to the quest's target and then runs
    /// the normal completion check.
    /// </summary>
    public static void CompleteChallenge()
    {
        foreach(KeyValuePair<Quest.Type, Quest> kvp in _questDict)
        {
            if(!kvp.Value.IsComplete() && kvp.Value._type != Quest.Type.CompleteOthers)
            {
                if(_pd._dailyChallengeProgress.ContainsKey(kvp.Value._type.ToString()))
                {
                    FC.Debug.Log("DailyChallengeManager.CompleteChallenge: " + kvp.Value._type);
                    SetChallengeProgress(kvp.Value._type, kvp.Value._quantity);
                    kvp.Value.DebugComplete();
                    CheckForComplete();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Debug helper that forces the active card quest complete and runs the reward path right away.
    /// </summary>
    public static void CompleteCardQuest()
    {
        Quest quest = GetCurrentCardQuest();
        if(quest != null)
        {
            quest.DebugComplete();
            CheckForComplete();
        }
    }

    /// <summary>
    /// Missing keys read as 0, so challenges that are not active today report no progress.
    /// </summary>
    public static double GetChallengeProgress(Quest.Type questType)
    {
        string key = questType.ToString();
        if(!_pd._dailyChallengeProgress.ContainsKey(key))
        {
            return 0;
        }
        return _pd._dailyChallengeProgress[key];
    }

    /// <summary>
    /// Counts only over the three chosen challenges, and skips CompleteOthers so it does not count
    /// itself.
    /// </summary>
    public static void GetCompleteOthersProgress(out int total, out int completed)
    {
        total = 0;
        completed = 0;

        for(int i = 0, isz = _questDictList.Length; i < isz; ++i)
        {
            Quest quest = _questDictList[i];
            if(quest._type != Quest.Type.CompleteOthers)
            {
                ++total;
                if(IsQuestCompleteAndCollected(quest))
                {
                    ++completed;
                }
            }
        }
    }

    /// <summary>
    /// Stores an absolute value, not an increment. A value of 0 is ignored, so a missing key is
    /// only created once there is real progress.
    /// </summary>
    public static void SetChallengeProgress(Quest.Type questType, double progress)
    {
        if(progress == 0)
        {
            return;
        }

        // Rolls over the day first, so progress is not written into yesterday's collection just
        // before it is replaced.
        UpdateChallengeTime();

        string key = questType.ToString();
        if(!_pd._dailyChallengeProgress.ContainsKey(key))
        {
            _pd._dailyChallengeProgress.Add(key, 0);
        }
        _pd._dailyChallengeProgress[key] = progress;
    }

    /// <summary>
    /// Also triggers the daily rollover check before reading the collected set.
    /// </summary>
    public static bool IsCollected(Quest quest)
    {
        UpdateChallengeTime();
        return _pd._dailyChallengeCollected.Contains(quest._type.ToString());
    }

    private static void SetCollected(Quest quest)
    {
        FC.Debug.Log("DailyChallengeManager.SetCollected: " + quest._type);
        DailyChallengePopupWindow.ShowPopup(quest);
    }

    /// <summary>
    /// Pays out a finished challenge once. It returns false if this type was already collected
    /// today, and true after granting coins and points, advancing CompleteOthers and notifying
    /// listeners.
    /// </summary>
    public static bool GiveRewardForQuest(Quest quest)
    {
        // hide the pop up if open
        if (DailyChallengePopupWindow._instance != null)
        { 
            DailyChallengePopupWindow._instance.Hide(true);
        }

        // The collected set, keyed by type name, is what stops a second payout for the same type
        // on the same day.
        if (_pd._dailyChallengeCollected.Contains(quest._type.ToString()))
        {
            FC.Debug.Log("DailyChallengeManager.GiveRewardForQuest: quest type already complete, aborting " + quest._type);
            return false;
        }
        FC.Debug.Log("DailyChallengeManager.GiveRewardForQuest: " + quest._type);
        Brain.instance._credits.AddCredits(quest.GetCoinWinnings(), false, CreditBalanceModel.Giver.SlotMachineWin, 0d, false);
        // Must come before CompleteOthers progress and GetCurrentChallenge, which both read the
        // collected set.
        _pd._dailyChallengeCollected.Add(quest._type.ToString()); // need to add collected before checking with CheckCompleteOtherChallenge :/
        // Points are rounded to the nearest whole number. For example, 12.6 adds 13 to wcp.
        _pd.wcp = _pd.wcp + Mathf.RoundToInt((float)quest._dcPtsReward);
        Quest.Type type = Quest.Type.CompleteOthers;
        // Collecting CompleteOthers itself does not count toward CompleteOthers.
        if (quest._type != type && _questDict.ContainsKey(type) && !_questDict[type].IsComplete())
        {
            _questDict[type].AddProgress(1);
        }

        // Moves current on to the next challenge that is not yet complete and collected.
        _currentQuest = GetCurrentChallenge();
        if (OnChallengesUpdated != null)
        {
            OnChallengesUpdated();
        }

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.daily_challenge)
        {
            interaction = "collect",
            coin_source = (ulong)quest.GetCoinWinnings(),
            val2 = quest._dcPtsReward,
            sub4 = quest._type.ToString(),
        }, true);

        return true;
    }

    public static TimeSpan GetResetTimeLeft()
    {
        UpdateChallengeTime();
        return _timeLeft;
    }

    /// <summary>
    /// Raised about once a second by UpdateCor with the remaining reset time.
    /// </summary>
    public static event Action<TimeSpan> OnTimerTick;

    #region Got Tuning Data

    /// <summary>
    /// Parses the daily challenge list, keeping quests dated today or above level 3. It repairs the
    /// three saved progress keys, refreshes time and current quest, and then parses the daily card
    /// event block.
    /// </summary>
    public static void GotTuningData(TuningData tuningData)
    {
        // With no challenge data the feature turns itself off by removing the handlers that Init
        // added, and then stops before any state changes.
        if(string.IsNullOrEmpty(tuningData._dc))
        {
            SlotMachine.instance.OnSpinStart -= OnSpinStart;
            SlotMachine.instance._model._onBonusGamePlayed -= OnBonusGamePlayed;
            SlotMachine.instance.OnEndMinigame -= OnEndMinigame;
            SlotMachine.instance.OnEndOfSpinSequenceDone -= CheckForComplete;
            SlotMachine.instance.OnLoadUi -= OnLoadSlotMachineUi;
            HourlyBonusPinataWindow.OnPinataPlay -= OnPinataPlay;
            HourlyBonusPinataWindow.OnPinataComplete -= CheckForComplete;
            PromoManager._onCheckedForActivePromos -= GotActivePromos;
            HourlyBonusWindow.OnHourlyBonusPlay -= OnHourlyBonusCollect;
            HourlyBonusWindow.OnBonusComplete -= CheckForComplete;
            SlotMachine.instance._model._xp._onLevelIncreased -= OnLevelUp;
            return;
        }

        // ParseQuest is called with 2 here and 1 for card quests. Adding a second quest of the
        // same type throws, so tuning must list each type once per day.
        Dictionary<Quest.Type, Quest> questDict = new Dictionary<Quest.Type, Quest>();
        string[] entries = tuningData._dc.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
        // Saved for ResetChallengeProgress, which parses again when the day of year changes.
        _today = ServerTimeManager.instance.GetServerTimeLocal().Date.DayOfYear;

        FC.Debug.LogWarning("DailyChallengeManager.GotTuningData: today=" + _today + ", " + ServerTimeManager.instance.GetServerTimeLocal());
        for(int i = 0, isz = entries.Length; i < isz; ++i)
        {
            string entry = entries[i];
            if(string.IsNullOrEmpty(entry.Trim()) || entry.StartsWith("#"))
            {
                continue;
            }

            Quest quest = Quest.ParseQuest(entry, 2, true);
            if(quest != null)
            {
                // Quests of level above 3 are kept whatever their date, but they are never chosen
                // as one of the three daily picks below.
                if(_today == quest._dcDate || quest._level > 3)
                {
                    questDict.Add(quest._type, quest);
                    FC.Debug.LogWarning("DailyChallengeManager.GotTuningData: got valid daily challenge: " + quest._level + "-" + quest._type + ", " + quest._displayName + ", x=" + quest._dcX + ", y=" + quest._dcY);
                }
                else
                {
                    FC.Debug.LogWarning("DailyChallengeManager.GotTuningData: quest is for a different day: " + quest._dcDate + ", today=" + _today);
                }
            }
        }
        // Published before the validity check below, so even a rejected set replaces the previous
        // dictionary.
        _questDict = questDict;

        // Fewer than five usable quests aborts the parse after logging, leaving progress and the
        // card data unchanged.
        if(_questDict == null || _questDict.Count < 5)
        {
            FC.Debug.LogError("DailyChallengeManager.GotTuningData: _questDict.Count < 5, cnt=" + _questDict.Count);
            ConsoleLog.instance.SendLogDump(true, LogDumpType.GenericError);
            return;
        }


        // clear out dailyChallengeProgress - means failed restart
        if(_pd._dailyChallengeProgress.Count > 3)
        {
            // More than three saved keys means an earlier reset went wrong, so all saved picks are
            // dropped and chosen again.
            FC.Debug.LogWarning("DailyChallengeManager.GotTuningData: clearing _dailyChallengeProgress, cnt=" + _pd._dailyChallengeProgress.Count);
            // Clearing here also drops the progress values, so those challenges start again from
            // zero.
            _pd._dailyChallengeProgress.Clear();
        }

        // remove any saved daily challenges if it isnt in our master dictionary
        List<string> unknownQuests = null;
        // Unknown types are collected first and removed afterwards, because the dictionary cannot
        // be changed while it is being enumerated.
        foreach(KeyValuePair<string, double> kvp in _pd._dailyChallengeProgress)
        {
            if(!_questDict.ContainsKey((Quest.Type)Enum.Parse(typeof(Quest.Type), kvp.Key)))
            {
                if(unknownQuests == null)
                {
                    unknownQuests = new List<string>();
                }
                unknownQuests.Add(kvp.Key);
            }
        }
        if(unknownQuests != null)
        {
            foreach(string q in unknownQuests)
            {
                FC.Debug.LogWarning("DailyChallengeManager.GotTuningData: removing unknown challenge type from PD: " + q);
                _pd._dailyChallengeProgress.Remove(q);
            }
        }

        // fill in placeholder dailyChallenges - means they will stay the same for the rest of the day
        int sanityCheck = 100;
        // Each pass adds the first level 1 to 3 quest, in dictionary order, that is not already a
        // key. Up to 100 passes keep this from looping forever when too few such quests exist.
        while(_pd._dailyChallengeProgress.Count < 3 && sanityCheck > 0)
        {
            --sanityCheck;
            foreach(KeyValuePair<Quest.Type, Quest> kvp in _questDict)
            {
                if(kvp.Value._level <= 3)
                {
                    if(!_pd._dailyChallengeProgress.ContainsKey(kvp.Key.ToString()))
                    {
                        FC.Debug.Log("DailyChallengeManager.GotTuningData: adding daily challenge: " + kvp.Key);
                        _pd._dailyChallengeProgress[kvp.Key.ToString()] = 0;
                        // Stops after one addition because the dictionary being enumerated has
                        // just changed.
                        break;
                    }
                }
            }
        }

        // Anything other than exactly three picks is logged, and the time, current quest and card
        // data are left as they were.
        if(_pd._dailyChallengeProgress.Count != 3)
        {
            FC.Debug.LogError("DailyChallengeManager.GotTuningData: _dailyChallengeProgress.Count != 3, cnt=" + _pd._dailyChallengeProgress.Count);
            ConsoleLog.instance.SendLogDump(true, LogDumpType.GenericError);
            return;
        }

        // Forces UpdateChallengeTime to run even if it already ran this frame, and releases
        // UpdateCor's wait.
        _lastTimeUpdate = -1;
        UpdateChallengeTime(); // sets timeleft to be accurate
        // Picks the first challenge that still needs work, for listeners notified on the next
        // line.
        _currentQuest = GetCurrentChallenge();
        FC.Debug.Log("DailyChallengeManager.GotTuningData: done! challengesCount=" + DailyChallengeManager._questDict.Count + " currentQuest='" + (_currentQuest == null ? "null" : _currentQuest._displayName) + "' timeLeft=" + _timeLeft);

        if(DailyChallengeManager.OnChallengesReset != null)
        {
            DailyChallengeManager.OnChallengesReset();
        }

        #region daily card

        // The card block's first three lines are the event start, the event end and the reward
        // text, and quests follow from the fourth line. Both dates go through DateTime.Parse, so
        // they must be in a format it accepts.
        List<Quest> dailyCardQuests = new List<Quest>();
        string dcq = tuningData._dcq;
        if(!string.IsNullOrEmpty(dcq))
        {
            entries = tuningData._dcq.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);

            _dailyCardEventStart = DateTime.Parse(entries[0]);
            _dailyCardEventEnd = DateTime.Parse(entries[1]);
            _dailyCardEventRewardText = entries[2].Trim();

            // Blank lines and lines starting with '#' are skipped, as in the challenge list above.
            for(int i = 3, isz = entries.Length; i<isz; ++i)
            {
                string entry = entries[i];
                if(string.IsNullOrEmpty(entry.Trim()) || entry.StartsWith("#"))
                {
                    continue;
                }
                Quest quest = Quest.ParseQuest(entry, 1, false);
                if(quest != null)
                {
                    dailyCardQuests.Add(quest);
                }
            }

            // Replaced only when card data is present, so a tuning set without it keeps the
            // previous card quests.
            _cardQuests = dailyCardQuests.ToArray();
        }

        #endregion // daily card
    }

    /// <summary>
    /// Set by GotActivePromos, and checked in GetCurrentCardQuest.
    /// </summary>
    private static PromoInfo _dailyCardPromo = null;

    #endregion

    /// <summary>
    /// Day of year at the last tuning parse. -1 means tuning has not been parsed yet.
    /// </summary>
    private static int _today = -1;

    #region Load And Show Cards (These two should eventually be migrated in one place, maybe card manager or trophy card window?)

    private static void OnLoadSlotMachineUi(UiManagerSlotMachine ui)
    {
        ShowTrophyCardBar();
    }

    /// <summary>
    /// Called each time the slot machine UI loads. It shows the card bar only when there is an
    /// active card quest, cards are unlocked and no tournament is running.
    /// </summary>
    public static void ShowTrophyCardBar()
    {
        // if tournament is active dont show it
        if(TournamentDataManager.instance.TournamentActive(true) || CardManagerModel.IsLocked)
        {
            return;
        }

        Quest quest = GetCurrentCardQuest();
        if(quest != null)
        {
            // Tablet layouts switch to the horizontal bar only when the current theme asks for it.
            string barToLoad = GameSettings.instance._footprint.dailyCardEventBar;
            if(GameLoadingManager._tabletSlotMachine)
            {
                if(SlotMachine.instance._themeConfig._useHorizontalTrophyCardBarInTablet)
                {
                    barToLoad = GameSettings.instance._footprint.dailyCardEventBarHorizontal;
                }
            }


            // The predicate reports whether no DailyCardEventBar instance exists yet. The code
            // that follows expects DailyCardEventBar.instance to be set as soon as this call
            // returns.
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(barToLoad, true, null,
                                (UnityEngine.Object obj) =>
                                {
                                    return DailyCardEventBar.instance == null;
                                }, false);

            // Fills the bar with the active quest before it is shown.
            OnDailyCardQuestUpdated(quest);
            DailyCardEventBar.instance.Show();
        }
    }

    #endregion // Show Daily Cards

    /// <summary>
    /// If challenges are already loaded, the new callback runs at once, so late subscribers start
    /// with current data.
    /// </summary>
    public static void AddOnChallengesUpdatedCb(Action cb)
    {
        OnChallengesUpdated += cb;
        if(_questDict != null)
        {
            cb();
        }
    }

    public static void RemoveOnChallengesUpdatedCb(Action cb)
    {
        OnChallengesUpdated -= cb;
    }

    /// <summary>
    /// Debug helper. It adds progress straight to the quest by type and expects that type to be in
    /// _questDict.
    /// </summary>
    public static void DebugAddProgress(Quest.Type type, double progress)
    {
        _questDict[type].AddProgress(progress);
    }

    /// <summary>
    /// Counts _timeLeft down once a second in real frame time. At zero it forces a date recheck,
    /// which runs the daily reset.
    /// </summary>
    private static IEnumerator UpdateCor()
    {
        // Waits until GotTuningData or another UpdateChallengeTime call sets _lastTimeUpdate.
        while(_lastTimeUpdate == -1) // wait for challenges to be loaded
        {
            yield return null;
        }

        // Collects frame time and fires on each whole second that passes.
        float timer = 0;
        while(true)
        {
            yield return null;
            timer += Time.deltaTime;
            if(timer >= 1.0f)
            {
                // The whole elapsed time is subtracted, so a 3.4 second frame removes 3.4 seconds
                // at once.
                _timeLeft = _timeLeft.Subtract(TimeSpan.FromSeconds(timer));
                // Setting _lastTimeUpdate to -1 lets GetResetTimeLeft run UpdateChallengeTime
                // again in the same frame.
                if(_timeLeft.Ticks <= 0)
                {
                    _lastTimeUpdate = -1;
                    _timeLeft = GetResetTimeLeft();
                }
                if(OnTimerTick != null)
                {
                    OnTimerTick(_timeLeft);
                }

                // keep the time roughtly accurate without this way our clock weirdness made the timer blow up
                if(timer < 2.0f)
                {
                    // Between one and two seconds, the leftover fraction carries into the next
                    // tick. For example, 1.3 leaves 0.3.
                    --timer;
                }
                else
                {
                    // After a long stall the whole seconds are dropped and the fraction is kept.
                    // For example, 3.4 leaves 0.4, so only one tick fires instead of a burst.
                    int diff = (int)timer;
                    timer -= diff;
                }
            }

        }
    }

    /// <summary>
    /// Card event window taken from the first two lines of the tuning card block. Both are compared
    /// with local server time.
    /// </summary>
    private static DateTime _dailyCardEventStart, _dailyCardEventEnd;
    /// <summary>
    /// The chests from the most recent reward group, which are shown in the chest grant window.
    /// </summary>
    private static List<ChestType> _chestsAwarded;
    private static HeroCollectPersistedData _heroPD;
    private static HeroCollectTuning _heroTuning;
    /// <summary>
    /// Private so subscribers go through AddOnChallengesUpdatedCb, which also calls them straight
    /// away when data is already loaded.
    /// </summary>
    private static event Action OnChallengesUpdated;
}
