/*
 * Drives the player's level quest: tuning data sets mode flags, chest unlock levels and bonus
 * tiers, then quest list text is parsed into a per-level table keyed by theme, after which the
 * manager subscribes to slot machine, lobby and debug events. Starting a quest ends any running
 * one, picks which slot machine event feeds its progress by quest type, and hands the machine its
 * completion checks. On completion, LevelUp grants rewards, raises the persisted level and forces
 * a save; then either a coroutine sequences the reward windows or the bankroll path starts the
 * next level's quest at once. GotTuningData must run before GotQuestData, because it creates the
 * level lists that quest parsing fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZENLANIX;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class QuestManager : MonoBehaviour
{
    public const string QUEST_3_DAVY = "quest3mira";
    public const string QUEST_3_IAN = "quest3otto";
    public const string QUEST_4_DAVY = "quest4mira";
    public const string QUEST_4_IAN = "quest4otto";
    public const string QUEST_5_IAN = "quest5otto";
    public const string QUEST_5_SCATTER = "quest5scatter";
    public const string QUEST_ROUND_8 = "questRound8";
    public const string QUEST_ROUND_9 = "questRound9";
    public const string QUEST_ROUND_10 = "questRound10";

    /// <summary>
    /// Set in Awake; if more than one manager awakens, the last one to do so wins.
    /// </summary>
    public static QuestManager instance;

    /// <summary>
    /// One tier of bonus progress scaling: a base multiplier plus a step for each bet index above
    /// the quest's minimum bet.
    /// </summary>
    public class BonusProgressLevel
    {
        public int _baseBetIndex; //all bets above this index start at this percent
        public float _basePercent;
        public float _addPercent;

        public float GetBonusPercent(int minBetIndex, int currentIndex)
        {
            // With small bets on, bets below the quest minimum are lifted to it, so they earn
            // exactly the tier base rather than less.
            if (BetAmountManager._smallBetsEnabled && currentIndex < minBetIndex)
            {
                currentIndex = minBetIndex;
            }
            // Example: base 1, step 0.1, base index 0, min bet index 3 and current index 5 give 1
            // + (5 - 3 - 0) * 0.1 = 1.2; without small bets, index 2 would give 0.9.
            return _basePercent + ((currentIndex - minBetIndex) - _baseBetIndex) * _addPercent;
        }
    }

    /// <summary>
    /// Filled by ParseBonusProgressLevels; GetBonusProgressLevel indexes it with
    /// _bonusProgressLevelIndex.
    /// </summary>
    public BonusProgressLevel[] _progressLevels { get; private set; }

    /// <summary>
    /// Quest table: the array index is the 0-based level (quest _level minus 1) and the dictionary
    /// key is the theme id; levels with no quest lines hold empty dictionaries.
    /// </summary>
    private Dictionary<string, Quest>[] _data;
    private Quest _currentQuest;

    public event Action<Quest> OnQuestStart;
    public event Action<Quest> OnQuestEnd;
    public event Action<Quest> OnQuestUpdate;
    public event Action<int> OnQuestCompleteLevelUp;

    /// <summary>
    /// 0-based level read by GetQuest(themeId); StartNewQuest resets it to the started quest's
    /// level minus 1.
    /// </summary>
    private int _levelIndex;
    private int _starIndex;
    /// <summary>
    /// 0-based levels whose quest is FreeMaxBet, recreated empty by each GotTuningData.
    /// </summary>
    public List<int> _treasureQuestLevels { get; private set; }
    private QuestChestInfo[] _chestInfo;
    /// <summary>
    /// Boss levels as written after '*' in the quest data; IsBossNode adds 1 to a 0-based node
    /// index before comparing.
    /// </summary>
    private List<int> _bossQuestLevels;
    /// <summary>
    /// These read fixed chest entries, so chest info must hold at least three parsed entries before
    /// either is used.
    /// </summary>
    public int _unlockLevel2 { get { return _chestInfo[1]._unlockLevel; } }
    public int _unlockLevel3 { get { return _chestInfo[2]._unlockLevel; } }
    private int _firstMultiThemeLevel;

    public int _bonusProgressLevelIndex { get; private set; }

    public bool _singleDifficulty { get; private set; }
    public bool _scatterFlow { get; private set; }
    public bool _round5Ian { get; private set; }
    public bool _round9 { get; private set; }
    public bool _round10 { get; private set; }

    /// <summary>
    /// Handle of the timed-quest progress coroutine, kept so OnBeforeSlotMachineDisable can stop
    /// it.
    /// </summary>
    private Coroutine _timedQuestCor;

    public bool _setup { get; private set; }

    public const int SINGLE_DIFFICULTY_CHEST_INDEX = 1;
    public const int SCATTER_TOOLTOP_LEVEL = 8;

    private float _showDelay = 0.5f;
    /// <summary>
    /// -1 means no bet is saved; a FreeMaxBet start stores the player's bet index here once, and
    /// CheckForComplete restores it and sets it back to -1.
    /// </summary>
    private int _savedBetIndex = -1;
    /// <summary>
    /// Static, so it is shared by all instances; true until GotQuestData parses a list, and set
    /// again on data load and level-up so the next save asks for quest data.
    /// </summary>
    private static bool _needQuestData = true;

    void Awake()
    {
        instance = this;
        // Both callbacks can fire later; OnDataLoaded only rebuilds once GotTuningData has set
        // _setup.
        DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
        TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
    }

    /// <summary>
    /// Late subscribers are called at once with the running quest, so they don't miss a start that
    /// already happened.
    /// </summary>
    public void AddStartCallback(Action<Quest> cb)
    {
        OnQuestStart += cb;
        if (_currentQuest != null)
        {
            cb(_currentQuest);
        }
    }

    public void GotTuningData(TuningData tuningData)
    {
        ZENLANIX.Debug.Log("QuestManager.GotTuningData");

        // _setup marks that tuning has arrived; OnDataLoaded checks it before running this method
        // again.
        _setup = true;
        // Recreating these lists drops entries from earlier quest data; GotQuestData refills them
        // and needs them non-null.
        _treasureQuestLevels = new List<int>();
        _bossQuestLevels = new List<int>();

        // Fixed mode values: bonus tiers by bet are on, scatter flow is off, and there is a single
        // difficulty.
        _round5Ian = true;
        _scatterFlow = false;
        _singleDifficulty = true;

        _round10 = tuningData.HasFlag(QUEST_ROUND_10);
        // Round 10 implies round 9.
        _round9 = _round10 || tuningData.HasFlag(QUEST_ROUND_9);
        // With _scatterFlow set false just above, this yields -1 here.
        if (_scatterFlow)
        {
            _firstMultiThemeLevel = SCATTER_TOOLTOP_LEVEL;
        }
        else
        {
            _firstMultiThemeLevel = -1;
        }

        //BonusProgressLevels
        ParseBonusProgressLevels(tuningData._bpl);

        //QuestChestInfo                data is newline seperated, should be 0-2
        string chestInfo = tuningData.ci;
        if (chestInfo.IsNotEmpty())
        {
            // Only lines that survive the skip below consume an index, so i is the position among
            // real entries; a line that Parse rejects still uses up its index.
            string[] pieces = chestInfo.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
            List<QuestChestInfo> qci = new List<QuestChestInfo>();

            int i = 0;
            for (int index = 0; index < pieces.Length; index++)
            {
                string p = pieces[index];
                if (string.IsNullOrEmpty(p.Trim()) || p.StartsWith("#"))
                {
                    continue; //skip empty, nothing but trimmable whitespace and any comments (indicated by '#')
                }
                QuestChestInfo piece = QuestChestInfo.Parse(p, i++);
                if (piece != null)
                {
                    qci.Add(piece);
                }
            }
            // When the chest text is empty, _chestInfo keeps its previous value.
            _chestInfo = qci.ToArray();
        }
        ZENLANIX.Debug.Log("QuestManager.GotTuningData - done parsing chest info");
    }

    private void ParseBonusProgressLevels(string tuningData)
    {
        // Builds one tier with base percent 1, step 0 and base bet index 0, so the bet level
        // doesn't change the percent.
        _progressLevels = new BonusProgressLevel[1];
        _progressLevels[0] = new BonusProgressLevel
        {
            _basePercent = 1,
        };
    }


    public void GotQuestData(string questListText)
    {
        string[] questLines = questListText.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
        List<Dictionary<string, Quest>> _spawnData = new List<Dictionary<string, Quest>>();
        for (int i = 0, l = questLines.Length; i < l; i++)
        {
            string line = questLines[i];
            if (string.IsNullOrEmpty(line.Trim()) || line.StartsWith("#"))
            {
                continue; //skip empty, nothing but trimmable whitespace
            }
            // Lines starting with '*' list boss levels; every other remaining line is one quest.
            if (line.StartsWith("*"))
            {
                ParseBossLevels(line);
            }
            else
            {
                Quest quest = Quest.ParseQuest(line, -1, false);
                if (quest != null)
                {
                    // Quest levels are 1-based in the text; a level 3 quest goes to index 2.
                    int level = quest._level - 1;
                    if (quest._type == Quest.Type.FreeMaxBet)
                    {
                        _treasureQuestLevels.Add(level);
                    }
                    // Pads with empty dictionaries, so a level 5 quest with no earlier lines still
                    // lands at index 4.
                    while (_spawnData.Count <= level)
                    {
                        _spawnData.Add(new Dictionary<string, Quest>());
                    }
                    // A second quest for the same theme and level is logged and then replaces the
                    // first.
                    if (_spawnData[level].ContainsKey(quest._themeId))
                    {
                        ZENLANIX.Debug.LogError("multiplie quests for theme(" + quest._themeId + ") levelIndex(" + level +
                                            ")");
                    }
                    _spawnData[level][quest._themeId] = quest;
                }
            }
        }
        // The table is assigned only after every line has been parsed.
        _data = _spawnData.ToArray();
        _needQuestData = false;

        ZENLANIX.Debug.Log("QuestManager.GotTuningData - done parsing quest list");

        // Each pair removes before adding, so running GotQuestData again doesn't register a
        // handler twice.
        SlotMachine.instance.OnBetAmountChange -= OnBetAmountChange;
        SlotMachine.instance.OnBetAmountChange += OnBetAmountChange;

        SlotMachine.instance.OnIntroComplete -= OnSlotMachineIntroComplete;
        SlotMachine.instance.OnIntroComplete += OnSlotMachineIntroComplete;

        SlotMachine.instance.OnSpinStart -= OnSpinStart;
        SlotMachine.instance.OnSpinStart += OnSpinStart;

        UiManager.instance._onLobbyShow -= StartQuestForLevel;
        UiManager.instance._onLobbyShow += StartQuestForLevel;

        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;

        // Starts a quest only when none is running; an existing quest keeps its state and hooks.
        if (_currentQuest == null || _currentQuest._type == Quest.Type.None)
        {
            StartQuestForLevel();
        }
    }

    public static void GetDataNextSave()
    {
        _needQuestData = true;
    }

    public static bool ShouldGetQuestsWithSave()
    {
        return _needQuestData;
    }

    void OnDataLoaded(PersistedData pd)
    {
        GetDataNextSave();
        // Skips the rebuild before tuning has arrived or when the loaded 1-based level matches the
        // current 0-based index; otherwise GotTuningData runs again with the stored tuning.
        if (!_setup || _levelIndex == (int)pd.xpLevel - 1)
        {
            return;
        }
        GotTuningData(TuningDataManager._data);
    }

    /// <summary>
    /// Example: "*5,10" adds 5 and 10; int.Parse throws on any non-number part, including the empty
    /// one a trailing comma produces.
    /// </summary>
    private void ParseBossLevels(string bossLevels)
    {
        string l = bossLevels.TrimStart(new char[] { '*' });
        string[] parts = l.Split(new char[] { ',' });
        for (int i = 0, end = parts.Length; i < end; i++)
        {
            _bossQuestLevels.Add(int.Parse(parts[i]));
        }
    }

    public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        buttons.Add(debug.AddButton("Complete Quest", () =>
        {
            if (_currentQuest != null && _currentQuest._type != Quest.Type.None)
            {
                if (UiManager.instance._parentState == UiState.Lobby)
                {
                    ZENLANIX.Debug.Log("Can't complete quest -- we are in the lobby");
                    return;
                }
                _currentQuest.DebugComplete();
                UpdateProgress();
                // The full reward flow starts here only when the gameplay tracker asks for quest
                // flow; otherwise the quest is marked complete and listeners are updated.
                if (DebugGameplayTracker.instance != null && DebugGameplayTracker.instance._showQuestFlow)
                {
                    StartCoroutine(CheckForComplete());
                }
            }
        }, true, OptionsScreenDebugButtons.Visiblity.SlotMachine));
        buttons.Add(debug.AddButton("Almost Complete Quest", () =>
        {
            if (_currentQuest != null)
            {
                _currentQuest.DebugAlmostComplete();
                UpdateProgress();
            }
        }, true, OptionsScreenDebugButtons.Visiblity.SlotMachine));
    }

    /// <summary>
    /// Returns null for a negative or too large index, or before any chest info has been parsed.
    /// </summary>
    public QuestChestInfo GetChestInfo(int chestIndex)
    {
        if (chestIndex < 0 || _chestInfo == null || chestIndex >= _chestInfo.Length)
        {
            return null;
        }
        return _chestInfo[chestIndex];
    }

    /// <summary>
    /// Removes every progress hook StartNewQuest may have added, plus the machine's completion
    /// callbacks, so the next quest starts without stacked handlers; OnQuestEnd fires before the
    /// field is cleared, so listeners receive the ending quest.
    /// </summary>
    private void EndCurrentQuest()
    {
        SlotMachine.instance.OnSpinStarted -= UpdateProgress;
        SlotMachine.instance._bigWin.OnHide -= UpdateProgress;
        SlotMachine.instance.OnPayout -= OnPayout;
        SlotMachine.instance.OnEndMinigame -= OnAfterBonusGame;

        SlotMachine.instance.CheckQuestCompleteBlocking = null;
        SlotMachine.instance.CheckQuestCompleteBankroll = null;

        if (OnQuestEnd != null)
        {
            OnQuestEnd(_currentQuest);
        }
        _currentQuest = null;
    }

    private void OnSlotMachineIntroComplete()
    {
        SlotMachineThemeConfig _machineToVarify = SlotMachine.instance._themeConfig;

        // GetQuest reads the table at the current _levelIndex.
        StartNewQuest(GetQuest(_machineToVarify._id));

        // The overview is skipped when the player already bets at least the quest minimum; the
        // machine buttons are then enabled directly.
        if (ShouldShowOverviewScreen(_currentQuest, true))
        {
            ShowQuestOverview();
        }
        else
        {
            UiManager.instance.SetSlotMachineButtonStatus(true, true);
        }

        // _currentQuest is non-null here because StartNewQuest falls back to Quest.Empty.
        if (_currentQuest._type == Quest.Type.FreeMaxBet)
        {
            ShowTimedQuestScreen();
        }
    }

    /// <summary>
    /// Queued behind any window already showing; the screen is given the running quest when it
    /// opens.
    /// </summary>
    public void ShowQuestOverview()
    {
        WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.questOverviewScreen, delegate (WindowV2 window)
        {
            QuestOverviewScreen qos = window as QuestOverviewScreen;
            qos.Init(_currentQuest, false);
        }, BusyBehaviour.Queue);
    }

    public void ShowTimedQuestScreen()
    {
        WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.timedQuestStartScreen, null, BusyBehaviour.Queue);
    }

    /// <summary>
    /// Turning timed events on hides the quest bar and swaps in the empty quest; turning them off
    /// restores the quest for the saved level.
    /// </summary>
    public void TimedEventQuestModeToggle(bool active)
    {
        if (active)
        {
            QuestBar.instance.gameObject.SetActive(false);
            StartNewQuest(null);
        }
        else
        {
            QuestBar.instance.gameObject.SetActive(true);
            StartQuestForLevel();
        }
    }

    /// <summary>
    /// The level is set first because GetQuest(themeId) reads _levelIndex.
    /// </summary>
    public void StartNewQuest(string themeId, int levelIndex)
    {
        SetLevelIndex(levelIndex);
        StartNewQuest(GetQuest(themeId));
    }

    public void StartNewQuest(Quest quest)
    {
        if (_currentQuest != null)
        {
            EndCurrentQuest();
        }

        // A null quest becomes Quest.Empty, so _currentQuest is non-null after this line.
        _currentQuest = quest ?? Quest.Empty;
        if (_currentQuest._type == Quest.Type.None)
        {
            ZENLANIX.Debug.Log("QuestManager: StartNewQuest: quest type is None, using an empty quest");
        }

        if (UiManager.instance.InSlotMachine)
        {
            // The bonus tier depends on the machine's bet, so it is only computed inside a slot
            // machine; OnBetAmountChange keeps it current afterwards.
            SetBonusProgressLevel();
        }

        if (OnQuestStart != null)
        {
            OnQuestStart(_currentQuest);
        }

        if (_currentQuest != null && _currentQuest._type != Quest.Type.None)
        {
            // The saved theme and star index let StartQuestForLevel resume this quest after a
            // reload.
            PersistedData data = DataPersister.instance._data;
            data.lastPlayedQuestTheme = quest._themeId;
            data.lastPlayedQuestStarIndex = quest._starIndex;

            SetLevelIndex(_currentQuest._level - 1);

            SlotMachine sm = SlotMachine.instance;
            // Progress hooks by type: spin-start quests update on each spin start, BigWinX when
            // the big win display hides, WinXBonusGame on payout if the machine has
            // CustomRandomSymbolsWithConditions and after a minigame otherwise, and every other
            // type on payout, with WinX also counting minigame prizes.
            if (sm != null && sm.isActiveAndEnabled)
            {
                if (_currentQuest.UpdateAtSpinStart())
                {
                    sm.OnSpinStarted += UpdateProgress;
                }
                else if (_currentQuest._type == Quest.Type.BigWinX)
                {
                    sm._bigWin.OnHide += UpdateProgress;
                }
                else if (_currentQuest._type == Quest.Type.WinXBonusGame)
                {
                    CustomRandomSymbolsWithConditions csc = sm._model.GetCustomMechanics<CustomRandomSymbolsWithConditions>();
                    if (csc != null)
                    {
                        sm.OnPayout += OnPayout;
                    }
                    else
                    {
                        sm.OnEndMinigame += OnAfterBonusGame;
                    }
                }
                else
                {
                    sm.OnPayout += OnPayout;
                    if (_currentQuest._type == Quest.Type.WinX)
                    {
                        sm.OnEndMinigame += OnAfterBonusGame;
                    }
                }

                // Max bet quests force the top bet; for FreeMaxBet the player's own bet index is
                // stored only once, so restarting the quest doesn't overwrite it with the max.
                if (_currentQuest._type == Quest.Type.FreeMaxBet || _currentQuest._type == Quest.Type.MaxBet)
                {
                    if (_currentQuest._type == Quest.Type.FreeMaxBet && _savedBetIndex == -1)
                    {
                        _savedBetIndex = SlotMachine.instance._model._currentBetAmountIndex;
                    }
                    sm.BetMax();
                }

                // Hands the machine both completion checks: the windowed coroutine and the
                // immediate bankroll version.
                sm.CheckQuestCompleteBlocking = CheckForComplete;
                sm.CheckQuestCompleteBankroll = CheckForCompleteBankroll;
            }

            // Broadcasts the starting state so progress displays match the loaded progress.
            UpdateProgress();
            ZENLANIX.Debug.Log("QuestManager: StartNewQuest: theme: " + _currentQuest._themeId + ", type:" + _currentQuest._type);
        }
    }

    void OnBetAmountChange(double d)
    {
        SetBonusProgressLevel();
    }

    /// <summary>
    /// Left unchanged while no real quest runs.
    /// </summary>
    private void SetBonusProgressLevel()
    {
        if (_currentQuest != null && _currentQuest._type != Quest.Type.None)
        {
            _bonusProgressLevelIndex = GetBonusProgressLevelForQuest(_currentQuest);
        }
    }

    /// <summary>
    /// Counts the tiers the machine's bet range can reach: betDiff is the number of bet amounts
    /// minus the quest's minimum bet index, and the result is one plus the highest tier whose base
    /// index is strictly below it. Example: 10 amounts, min index 4, betDiff 6, tiers at 0 and 5
    /// give 2.
    /// </summary>
    public int NumBonusLevelsAvailable(Quest quest)
    {
        if (_round5Ian)
        {
            int baseBetIndex = SlotMachine.instance._model.GetBetIndexForAmount(quest.GetMinBet());
            int currentBetIndex = SlotMachine.instance._model._betAmounts.Length;
            int betDiff = currentBetIndex - baseBetIndex;
            for (int l = _progressLevels.Length - 1; l >= 0; l--)
            {
                if (betDiff > _progressLevels[l]._baseBetIndex)
                {
                    return l + 1;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns the highest tier whose base index is at or below the number of steps the current bet
    /// sits above the quest minimum; example: tiers at 0 and 5, min index 4, current index 8,
    /// betDiff 4, gives tier 0. Falls back to 0 when the bet is below every tier.
    /// </summary>
    public int GetBonusProgressLevelForQuest(Quest quest)
    {
        if (_round5Ian)
        {
            int baseBetIndex = SlotMachine.instance._model.GetBetIndexForAmount(quest.GetMinBet());
            int currentBetIndex = SlotMachine.instance._model._currentBetAmountIndex;
            int betDiff = currentBetIndex - baseBetIndex;
            for (int l = _progressLevels.Length - 1; l >= 0; l--)
            {
                if (betDiff >= _progressLevels[l]._baseBetIndex)
                {
                    return l;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Falls back to tier 0 when tier scaling is off.
    /// </summary>
    public BonusProgressLevel GetBonusProgressLevel()
    {
        if (_round5Ian)
        {
            return _progressLevels[_bonusProgressLevelIndex];
        }
        return _progressLevels[0];
    }

    /// <summary>
    /// Only notifies listeners; the progress itself is accumulated on the Quest object.
    /// </summary>
    public void UpdateProgress()
    {
        if (OnQuestUpdate != null)
        {
            OnQuestUpdate(_currentQuest);
        }
    }

    /// <summary>
    /// Immediate completion without windows or waits: level up, credit the winnings, start the next
    /// level's quest and update the bet amounts.
    /// </summary>
    public void CheckForCompleteBankroll()
    {
        if (_currentQuest.IsComplete())
        {
            SlotMachineLobbyConfig newTheme;
            int pinataRank;
            int spinsThisLevel;
            LevelUp(out newTheme, out pinataRank, out spinsThisLevel);
            double winnings = _currentQuest.GetCoinWinnings();
            CreditBalance.instanceTotalCredits.AddCredits(winnings, true, false, CreditBalanceModel.Giver.SlotMachineWin);
            // _levelIndex still points at the finished quest's level, so +1 selects the next one;
            // finishing level 4 (index 3) starts index 4.
            StartNewQuest(GetQuest(_currentQuest._themeId, _levelIndex + 1));

            SlotMachine sm = SlotMachine.instance;
            sm._model.UpdateBetAmounts(false, false);

            NextRewardSliderManager.instance.CheckForNextReward();

            // Outside stats runs, or when the stats config asks for it, the bet is raised to the
            // new quest's minimum.
            if (!DebugGameplayTracker.StatsRun() || DebugGameplayTracker.instance._bankrollConfig._increaseMinBetForQuest)
            {
                if (_currentQuest != null && _currentQuest._type != Quest.Type.None && sm._model._currentBetAmount < _currentQuest.GetMinBet())
                {
                    sm.SetBetIndexByAmount(_currentQuest.GetMinBet());
                }
            }
        }
    }

    private IEnumerator CheckForComplete()
    {
        if (_currentQuest.IsComplete())
        {

            // Buttons are disabled and the reward screen flag is set; the loop near the end waits
            // until that flag is cleared.
            UiManager.instance.SetSlotMachineButtonStatus(false, true);
            UILobbyMap._showLevelUp = true;

            ZENLANIX.Debug.Log("QuestManager.CheckForComplete: Running quest complete flow");
            QuestRewardScreen._blocking = true;

            SlotMachineLobbyConfig newTheme;
            int pinataRank;
            int spinsThisLevel;
            // Rewards, the new level and the forced save all happen before the first wait.
            LevelUp(out newTheme, out pinataRank, out spinsThisLevel);

            // A FreeMaxBet quest that won coins shows a count-up of its total, and the flow waits
            // until no window is showing.
            if (_currentQuest._type == Quest.Type.FreeMaxBet && _currentQuest._coinsWonDuringQuest > 0)
            {
                yield return new WaitForSeconds(0.5f);
                ZENLANIX.Debug.Log("QuestManager.CheckForComplete: Showing countup for FreeMaxBet quest");
                WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.freeMaxBetCountUpScreen, delegate (WindowV2 v2)
                {
                    FreeMaxBetCountUpScreen sc = v2.GetComponent<FreeMaxBetCountUpScreen>();
                    sc.SetCoinTotal(_currentQuest._coinsWonDuringQuest);
                }, BusyBehaviour.Queue);
                while (WindowManager.instance.IsShowingWindow())
                {
                    yield return 1;
                }
            }


            yield return new WaitForSeconds(_showDelay);

            bool pinataUnlock = false;
            bool tournamentUnlock = false;
            QuestChestInfo chestUnlockInfo = null;
            bool gotCards = false;

            if (pinataRank == 0)
            {
                //show this after the level up and before any other window stuff
                pinataUnlock = true;
            }

            if (TournamentDataManager.instance != null &&
                TournamentDataManager.instance._tournamentsOnTuning &&
                TournamentDataManager.instance._tournaments != null &&
                TournamentDataManager.instance._tournaments.Length > 0 &&
                (int)DataPersister.instance._data.xpLevel == TournamentDataManager.instance.GetUnlockLevel())
            {
                //show this after the level up and before any other window stuff
                tournamentUnlock = true;
            }

            // With several difficulties, the first chest from index 1 whose unlock level equals
            // the new level is announced.
            if (!_singleDifficulty)
            {
                for (int i = 1; i < _chestInfo.Length; ++i)
                {
                    QuestChestInfo q = _chestInfo[i];
                    if (q._unlockLevel == (int)DataPersister.instance._data.xpLevel)
                    {
                        chestUnlockInfo = q;
                        break;
                    }
                }
            }

            if (CardManagerModel.GotCardsFromLevelUp)
            {
                gotCards = true;
            }

            if (QuestPopup.instance != null)
            {
                QuestPopup.instance.OnClick();
            }

            // The true argument selects the level-up form: always for _isCymerio, and for
            // _isDorbetor only after fewer than 100 spins with no new theme, unlock, chest or
            // cards.
            if (GameSettings.instance._isCymerio || (GameSettings.instance._isDorbetor && spinsThisLevel < 100 && newTheme == null && !pinataUnlock && !tournamentUnlock &&
                chestUnlockInfo == null && !gotCards))
            {
            ZENLANIX.Debug.Log("QuestManager.CheckForComplete: Showing level up popup");
            UiManager.instance.ShowQuestRewardScreen(_currentQuest, true, newTheme);
            }
            else
            {
                ZENLANIX.Debug.Log("QuestManager.CheckForComplete: Showing quest reward screen.");
                UiManager.instance.ShowQuestRewardScreen(_currentQuest, false, newTheme);
            }

            if (gotCards)
            {
                UiManager.instance.ShowTrophyCardGrantWindow(TrophyCardGrantWindow.GrantType.LevelUp);
            }

            if (GameSettings.instance._isDorbetor && newTheme != null)
            {
                UiManager.instance.ShowNewGameUnlocked(newTheme, _scatterFlow);
            }

            if (pinataUnlock)
            {
                //show this after the level up and before any other window stuff
                UiManager.instance.ShowNewPinataUnlocked(pinataRank);
            }

            if (tournamentUnlock && !GameSettings.instance._isCymerio)
            {
                //show this after the level up and before any other window stuff
                UiManager.instance.ShowTournamentsUnlocked(_scatterFlow);
            }

            if (chestUnlockInfo != null)
            {
                UiManager.instance.ShowChestUnlocked(chestUnlockInfo);
            }

            // _level is 1-based, so using it as an index reads the next level; a level 5 quest
            // looks up index 5, which holds the level 6 quest.
            Quest nextQuest = GetQuest(_currentQuest._themeId, _currentQuest._level);
            //when done with the world's quests, launch the reward slider (free max bet, or theme bet unlock)
            if (_scatterFlow || (nextQuest != null && nextQuest._type == Quest.Type.FreeMaxBet))
            {
                NextRewardSliderManager.instance.UpdateRewardIndex();
                UiManager.instance.ShowFreeMaxBetEarned();
            }
            else if (SlotMachine.instance._model.UpdateBetAmounts(false, false))
            {
                // Reached when finishing unlocked more bet amounts: the new-bet notice waits until
                // the window queue empties; in the last case the reward slider does the same.
                NextRewardSliderManager.instance.UpdateRewardIndex();
                WindowManager.instance._onWindowCloseAndQueueEmpty += ShowNewBetUnlocked;
            }
            else
            {
                WindowManager.instance._onWindowCloseAndQueueEmpty += ShowRewardSlider;
            }

            // Waits for the reward screen flag to be cleared before restoring the bet saved at the
            // FreeMaxBet start.
            while (QuestRewardScreen._blocking)
            {
                yield return 1;
            }

            if (_savedBetIndex >= 0)
            {
                SlotMachine.instance.SetBetIndex(_savedBetIndex);
                _savedBetIndex = -1;
            }
            SlotMachine.instance._triedToSpin = false;

            ZENLANIX.Debug.Log("QuestManager.CheckForComplete: done");
        }
    }

    private void LevelUp(out SlotMachineLobbyConfig newTheme, out int pinataRank, out int spinsThisLevel)
    {
        PersistedData pd = DataPersister.instance._data;
        PersistedDataLog log = PersistedDataLog.GetLog();
        // The first level-up without the log flag reports 999 spins, which is above both
        // thresholds below, so hard mode can't be set that time.
        if (log.levelUp142)
        {
            spinsThisLevel = pd._spinsThisLevel;
        }
        else
        {
            spinsThisLevel = 999;
            log.levelUp142 = true;
        }

        // Hard mode: with round 9 on and a stored level of 20 or more, finishing in fewer spins
        // than the threshold (40 if this level was hard, else 20) marks the next level hard; level
        // 25 done in 15 spins sets hard mode for 26.
        int spinsThatQualify = pd._questHardMode == _currentQuest._level ? 40 : 20;
        if (_round9 && (int)pd.xpLevel >= 20 && spinsThisLevel < spinsThatQualify)
        {
            pd._questHardMode = _currentQuest._level + 1;
        }

        pd._spinsThisLevel = 0;
        pd.currentQuestPercent = 0;
        pd.xpLevel = _currentQuest._level + 1;

        if (_scatterFlow)
        {
            CleanProgressForLevel();
        }

        // Receives the newly unlocked theme or null, which CheckForComplete uses to choose which
        // windows to show.
        Brain.instance._keyManager.UnlockThemesOnLevelUp(out newTheme);

        double currentSpinWinnings = _currentQuest.GetCoinWinnings();
        Brain.instance._credits.AddCredits(currentSpinWinnings, false, CreditBalanceModel.Giver.SlotMachineWin);
        Brain.instance._gems.AddCredits(_currentQuest.GetGemWinnings(), false, CreditBalanceModel.Giver.SlotMachineWin);

        TrackingEvent e = new TrackingEvent(TrackingEventCategory.play, TrackingEventType.level_up);
        e.val = _currentQuest._level;
        e.val2 = spinsThisLevel;
        // Winnings are cast to ulong for the tracking field, dropping any fraction.
        e.coin_source = ((ulong)currentSpinWinnings);
        TrackingEngine.UploadEvent(e);

        int vipPoints = _currentQuest.GetVipReward();
        if (vipPoints > 0)
        {
            Brain.instance._vipManagerModel.AddPointsNoMult(vipPoints, TrackingEventSub2.level_up, ServerTimeManager.instance.GetServerTimeUtcNow());
        }

        int fuel = _currentQuest.GetFuelRewards();
        if (fuel > 0)
        {
            HeroCollectDataCollector.instance._pdObject.ModFuel(fuel);
            e = new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.level_up_reward);
            e.action = "Level-up fuel";
            e.fuel_source = ((ulong)fuel);
            TrackingEngine.UploadEvent(e);
        }

        if (_currentQuest._numChests > 0)
        {
            List<ChestType> chests = _currentQuest.GetChestRewards();
            if (chests != null)
            {
                HeroCollectDataCollector.instance._pdObject.AddChest(chests);
            }
        }

        pinataRank = -1;

        if (OnQuestCompleteLevelUp != null)
        {
            OnQuestCompleteLevelUp((int)pd.xpLevel);
        }

        if (GameSettings.instance._isCymerio)
        {
            SlotMachine.instance._model._xp.OnLevelIncreased((int)pd.xpLevel);
        }

        // Flags quest data for the next save before forcing that save.
        GetDataNextSave();
        //need to force this or we lose the rewards we've just granted
        DataPersister.instance.SaveData(true, false, true);
    }

    /// <summary>
    /// xpLevel is 1-based, so level 1 resumes quest index 0 with the saved theme and star index.
    /// </summary>
    public void StartQuestForLevel()
    {
        int levelIndex = ((int)DataPersister.instance._data.xpLevel) - 1;
        PersistedData data = DataPersister.instance._data;
        SetStarIndex(data.lastPlayedQuestStarIndex);
        StartNewQuest(data.lastPlayedQuestTheme, levelIndex);
    }

    /// <summary>
    /// Clears all persisted quest progress, not only the current theme's.
    /// </summary>
    private void CleanProgressForLevel()
    {
        DataPersister.instance._data.questProgress.Clear();
    }

    public bool ShouldShowOverviewScreen(Quest quest)
    {
        return ShouldShowOverviewScreen(quest, false);
    }

    private bool ShouldShowOverviewScreen(Quest quest, bool onMachineEnter)
    {
        // Checks run in order and the first match returns false: null, None type, level 1 outside
        // scatter flow, progress already made with tiers on, and, on machine entry only, a bet
        // already at the quest minimum.
        if (quest == null)
        {
            ZENLANIX.Debug.Log("QuestManager: ShouldShowOverviewScreen: false, quest is null");
            return false;
        }
        if (quest._type == Quest.Type.None)
        {
            ZENLANIX.Debug.Log("QuestManager: ShouldShowOverviewScreen: false, quest type is None");
            return false;
        }
        if (quest._level == 1 && !_scatterFlow)
        {
            ZENLANIX.Debug.Log("QuestManager: ShouldShowOverviewScreen: false, not scatter flow and level 1");
            return false;
        }
        if (quest._progress > 0 && _round5Ian)
        {
            ZENLANIX.Debug.Log("QuestManager: ShouldShowOverviewScreen: false, has quest progress and Otto variant");
            return false;
        }
        if (onMachineEnter && SlotMachine.instance._model._currentBetAmount >= quest.GetMinBet())
        {
            ZENLANIX.Debug.Log("QuestManager: ShouldShowOverviewScreen: false, current bet > quest min bet");
            return false;
        }
        ZENLANIX.Debug.Log("QuestManager: ShouldShowOverviewScreen: true");
        return true;
    }

    /// <summary>
    /// Timed events forbid it and small bets allow it; otherwise it needs single difficulty without
    /// bet tiers, which is false with the values GotTuningData sets.
    /// </summary>
    public bool CanBetUnderQuestMin()
    {
        if (TimedEventQuestsManager.instance != null && TimedEventQuestsManager.instance.HasActiveQuests())
        {
            return false;
        }
        if (BetAmountManager._smallBetsEnabled)
        {
            return true;
        }
        return _singleDifficulty && !_round5Ian;
    }

    /// <summary>
    /// Handlers on _onWindowCloseAndQueueEmpty unsubscribe themselves, so each runs once per
    /// subscription.
    /// </summary>
    private void ReturnToLobby()
    {
        ZENLANIX.Debug.Log("QuestManager.ReturnToLobby: Returning to lobby.");
        UiManager.instance.ShowLobby();
        WindowManager.instance._onWindowCloseAndQueueEmpty -= ReturnToLobby;
    }

    private void ShowNewBetUnlocked()
    {
        // Does nothing if the player has left the slot machine meanwhile, but still unsubscribes.
        if (UiManager.instance._parentState == UiState.SlotMachine)
        {
            SlotMachine.instance._uiManagerSlotMachine.ShowNewBetUnlocked();
        }
        WindowManager.instance._onWindowCloseAndQueueEmpty -= ShowNewBetUnlocked;
    }

    private void ShowRewardSlider()
    {
        if (UiManager.instance._parentState == UiState.SlotMachine)
        {
            NextRewardSliderManager.instance.ShowReward();
        }
        WindowManager.instance._onWindowCloseAndQueueEmpty -= ShowRewardSlider;
    }

    private void OnSpinStart()
    {
        if (_currentQuest == null)
        {
            return;
        }
        _currentQuest.CheckSpinStartProgress(true);
    }

    /// <summary>
    /// FreeMaxBet quests collect each spin's total payout for the end count-up instead of
    /// broadcasting progress.
    /// </summary>
    private void OnPayout()
    {
        if (_currentQuest._type == Quest.Type.FreeMaxBet)
        {
            _currentQuest.AddWinningsDuringQuest(SlotMachine.instance._model._currentSpinResultSummary._totalPayout);
        }
        else
        {
            UpdateProgress();
        }
    }

    /// <summary>
    /// Pairs the coroutine with a disable hook, so leaving the machine stops it.
    /// </summary>
    public void StartTimerForTimedQuest()
    {
        _timedQuestCor = StartCoroutine(UpdateTimerQuestProgressCor());
        SlotMachine.instance.OnBeforeDisable += OnBeforeSlotMachineDisable;
    }

    private IEnumerator UpdateTimerQuestProgressCor()
    {
        // The bet is read once, so bet changes during the timed quest don't affect the progress
        // added.
        double bet = SlotMachine.instance._model.GetBetAmount(false);
        while (!_currentQuest.IsComplete())
        {
            if (!SlotMachine.instance._inBonusGame)
            {
                // Progress advances by elapsed frame time while no bonus game runs.
                _currentQuest.AddProgress(Time.deltaTime, bet);
                // While the machine is idle a completion check starts each frame; it ends at once
                // while the quest is incomplete.
                if (!SlotMachine.instance.IsSpinningOrEndOfSpin && !SlotMachine.instance._inFreeSpinModeVfx && !SlotMachine.instance.IsSpecialSpinningOrWonSpecialSpins())
                {
                    StartCoroutine(CheckForComplete());
                }
                if (OnQuestUpdate != null)
                {
                    OnQuestUpdate(_currentQuest);
                }
            }
            yield return null;
        }
        // Reached only once the quest completes; a stop from OnBeforeSlotMachineDisable skips this
        // cleanup and unhooks there instead.
        SlotMachine.instance.OnBeforeDisable -= OnBeforeSlotMachineDisable;
        SlotMachine.instance.SetBetButtonsNormal();
    }

    private void OnBeforeSlotMachineDisable()
    {
        if (_timedQuestCor != null)
        {
            StopCoroutine(_timedQuestCor);
            _timedQuestCor = null;
            SlotMachine.instance.OnBeforeDisable -= OnBeforeSlotMachineDisable;
        }
    }

    private void OnAfterBonusGame(MiniGameBase miniGame, TreasurePrize genericCoinPrize, bool showCongrats)
    {
        if (_currentQuest == null)
        {
            return;
        }

        SlotMachineModel model = SlotMachine.instance._model;
        double bet = model.GetBetAmount(false);

        // Only WinX types count minigame prizes; progress is broadcast for every type.
        if (_currentQuest._type == Quest.Type.WinX || _currentQuest._type == Quest.Type.WinXBonusGame)
        {
            _currentQuest.AddProgress(genericCoinPrize._quantity, bet, true);
        }

        UpdateProgress();
    }

    public void QuestUpdateForIdleBonus()
    {
        if (_currentQuest == null)
        {
            return;
        }
        SlotMachineModel model = SlotMachine.instance._model;
        double bet = model.GetBetAmount(false);
        if (_currentQuest._type == Quest.Type.TriggerXBonusGames)
        {
            _currentQuest.AddProgress(1, bet, true);
        }
        else if (_currentQuest._type == Quest.Type.WinTimes && !model._currentSpinResultSummary._containsAnyWin)
        {
            // WinTimes counts an idle bonus only when the spin result holds no win.
            _currentQuest.AddProgress(1, bet, true);
        }
        UpdateProgress();
    }

    /// <summary>
    /// level is a 0-based index; a level past the end of the table gives an empty array.
    /// </summary>
    public Quest[] GetQuestsForLevel(int level)
    {
        if (_data != null && level < _data.Length)
        {
            return _data[level].Values.ToArray();
        }
        return new Quest[0];
    }

    public Quest GetCurrentQuest()
    {
        return _currentQuest;
    }

    public Quest GetQuest(string themeId)
    {
        return GetQuest(themeId, _levelIndex);
    }

    public Quest GetQuest(string themeId, int level)
    {
        // Disabled quests give Quest.Empty before the table is touched.
        if(GameGenieHelper.IsFeatureDisabled(GameGenieHelper.Feature.Quests))
        {
            return Quest.Empty;
        }
        // Every lookup uses the "All" key, so the themeId argument doesn't affect the result.
        themeId = "All"; // F2P Patch for Scatter Quests
        if (_data != null && level >= 0 && level < _data.Length)
        {
            Quest q = null;
            if (_data[level].TryGetValue(themeId, out q))
            {
                // The stored Quest instance is returned after its saved progress is reloaded.
                q.DeserializeProgress();
                return q;
            }
        }
        return Quest.Empty;
    }

    /// <summary>
    /// Collects the theme's quest at each level in level order, skipping levels without one.
    /// </summary>
    public Quest[] GetQuestsForTheme(string themeId)
    {
        List<Quest> quests = new List<Quest>();
        if (_data != null)
        {
            for (int i = 0; i < _data.Length; ++i)
            {
                Quest q;
                if (_data[i].TryGetValue(themeId, out q))
                {
                    quests.Add(q);
                }
            }
        }
        return quests.ToArray();
    }

    /// <summary>
    /// Returns null at max level or when the current level has no quest for the theme.
    /// </summary>
    public Quest GetQuestForThemeAtCurrentLevel(string themeId)
    {
        Quest q = null;
        if (_data != null && !IsMaxLevel() &&
            _data[((int)DataPersister.instance._data.xpLevel) - 1].TryGetValue(themeId, out q))
        {
            return q;
        }
        return q;
    }

    /// <summary>
    /// Timed event quests take precedence; with no real quest the minimum is 0.
    /// </summary>
    public double GetMinBet()
    {
        if (TimedEventQuestsManager.instance != null && TimedEventQuestsManager.instance.HasActiveQuests())
        {
            return TimedEventQuestsManager.instance.GetMinBet();
        }
        double min = 0;
        if (_currentQuest._type != Quest.Type.None)
        {
            min = _currentQuest.GetMinBet();
        }
        return min;
    }

    public float GetGoldPassPercent()
    {
        return _round5Ian ? 1f : 0.1f;
    }

    /// <summary>
    /// Starts at 1, becomes the tier percent when the quest applies bet bonuses, then gains the
    /// gold pass bonus; with tiers on that bonus is 1, so a gold pass at the base tier gives 2.
    /// </summary>
    public double GetBonusPercent()
    {
        BonusProgressLevel level = GetBonusProgressLevel();
        double percent = 1;
        if (_currentQuest.ShouldApplyBonusPercent())
        {
            int minBetIndex = SlotMachine.instance._model.GetBetIndexForAmount(_currentQuest.GetMinBet());
            int currentIndex = SlotMachine.instance._model._currentBetAmountIndex;
            percent = level.GetBonusPercent(minBetIndex, currentIndex);
        }

        if (DataPersister.instance._data.HasGoldPass())
        {
            percent += GetGoldPassPercent();
        }
        return percent;
    }

    /// <summary>
    /// xpLevel is 1-based; with 30 levels in the table, level 31 is max. No table counts as max.
    /// </summary>
    public bool IsMaxLevel()
    {
        if (_data == null)
        {
            return true;
        }
        return ((int)DataPersister.instance._data.xpLevel) > _data.Length;
    }

    public int GetMaxLevel()
    {
        if (_data == null)
        {
            return -1;
        }
        return _data.Length;
    }

    public bool IsFreeMaxBetQuest()
    {
        return _currentQuest != null && _currentQuest._type == Quest.Type.FreeMaxBet;
    }

    public bool IsTreasureNode(int nodeIndex)
    {
        return _treasureQuestLevels != null && _treasureQuestLevels.Count > 0 && _treasureQuestLevels.Contains(nodeIndex);
    }

    /// <summary>
    /// Boss levels are stored 1-based, so node index 4 matches level 5.
    /// </summary>
    public bool IsBossNode(int nodeIndex)
    {
        return _bossQuestLevels != null && _bossQuestLevels.Count > 0 && _bossQuestLevels.Contains(nodeIndex + 1);
    }

    public int GetFirstMultiThemeLevel()
    {
        if (_data == null)
        {
            return -1;
        }
        return _firstMultiThemeLevel;
    }

    /// <summary>
    /// Returns the first entry in file order, not necessarily the smallest.
    /// </summary>
    public int GetFirstBossNode()
    {
        if (_bossQuestLevels != null && _bossQuestLevels.Count > 0)
        {
            return _bossQuestLevels[0];
        }
        return -1;
    }

    public bool ShowQuestsInLobby()
    {
        return _scatterFlow && !IsMaxLevel();
    }

    public void SetLevelIndex(int levelIndex)
    {
        _levelIndex = levelIndex;
    }

    /// <summary>
    /// Example: unlock levels 10 and 20 give 1 star below 10, 2 from 10 to 19 and 3 from 20 on.
    /// </summary>
    public int GetMaxStarsForLevel(int level)
    {
        return level >= _unlockLevel3 ? 3 : (level >= _unlockLevel2 ? 2 : 1);
    }

    public int GetStarIndex()
    {
        return _starIndex;
    }

    /// <summary>
    /// Single difficulty forces index 1 whatever the argument; the running quest then reloads its
    /// saved progress, and reset clears that progress and notifies listeners.
    /// </summary>
    public void SetStarIndex(int starIndex, bool reset = false)
    {
        if (_singleDifficulty)
        {
            starIndex = SINGLE_DIFFICULTY_CHEST_INDEX;
        }
        _starIndex = starIndex;
        if (_currentQuest != null && _currentQuest._type != Quest.Type.None)
        {
            _currentQuest.DeserializeProgress();
            if (reset)
            {
                _currentQuest.Reset();
                UpdateProgress();
            }
        }
    }
}
