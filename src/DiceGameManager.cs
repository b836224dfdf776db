/*
 * Runs an event-based dice board game. SetupEvent records the current event in static state, and
 * GotTuningData parses tuning text into one DiceGameConfig per event. DiceGameSave holds persisted
 * progress, which rolls, bar completion and board changes update, sending a tracking event each
 * time. Each event has two bundles fetched through DownloadManager: an in-game one for the
 * slot-machine side bar and a board-game one for the game window. Finishing the in-game download
 * schedules the board-game one, and the two _loadAbOnDownload flags decide whether a finished
 * download is loaded and its prefab shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Debug = FC.Debug;

public static class DiceGameManager
{
    /// <summary>
    /// Progress for one event version; the Obscured fields are the anti-cheat library's wrapped
    /// numbers, while _totalRolls and _numBoardPlays are plain ints.
    /// </summary>
    [Serializable]
    public class DiceGameSave
    {
        public ObscuredInt _eventVersion;
        public ObscuredInt _boardIndex;
        public ObscuredInt _nodeIndex;

        public List<ObscuredInt> _bonusGamePicks;
        public List<ObscuredDouble> _bonusGameRewards;

        public ObscuredInt _barTuningLevel;
        public ObscuredDouble _barBetProgress;
        public ObscuredInt _numDiceRolls;

        public int _totalRolls;
        public int _numBoardPlays;

        public DiceGameSave()
        {
            _bonusGamePicks = new List<ObscuredInt>();
            _bonusGameRewards = new List<ObscuredDouble>();
        }

        /// <summary>
        /// Called once a board's treasure is won. The tracking event reports this board's play
        /// count and the new board index while the node index still holds its old value; only then
        /// do node and play count restart at zero.
        /// </summary>
        public void IncreaseBoardIndex(double treasureCoinReward)
        {
            _boardIndex++;
            _bonusGamePicks.Clear();
            _bonusGameRewards.Clear();

            _numBoardPlays++;
            SendTrackingEvent(te => 
            { 
                te.interaction = "treasure";
                te.val = _numBoardPlays;
                te.coin_source = (ulong)treasureCoinReward;
            });

            _nodeIndex = 0;
            _numBoardPlays = 0;
        }

        /// <summary>
        /// Sends the token back to nodeIndex on the same board and counts another play; the count
        /// keeps growing until IncreaseBoardIndex reports and clears it.
        /// </summary>
        public void ResetBoard(int nodeIndex)
        {
            _nodeIndex = nodeIndex;

            _numBoardPlays++;
            SendTrackingEvent(te =>
            {
                te.interaction = "board reset";
                te.val = _numBoardPlays;
            });
        }

        /// <summary>
        /// Moves to the next tuning level, empties the bar and grants one roll, which sends its own
        /// tracking event.
        /// </summary>
        public void IncreaseBarLevel()
        {
            _barTuningLevel++;
            _barBetProgress = 0;
            AddRolls(1, "bar complete");
        }

        /// <summary>
        /// Integer Random.Range excludes its upper bound, so dieRoll is 1 to 6. The move is
        /// clamped: from node 20 a roll of 5 with maxNodeIndex 22 lands on 22.
        /// </summary>
        public int DoRoll(int maxNodeIndex)
        {
            _numDiceRolls--;
            _totalRolls++;

            int dieRoll = UnityEngine.Random.Range(1, 7);
            _nodeIndex = Mathf.Min(_nodeIndex + dieRoll, maxNodeIndex);

            SendTrackingEvent(te => 
            { 
                te.interaction = "roll"; 
                te.val = dieRoll;
            }); 

            return dieRoll;
        }

        /// <summary>
        /// numRolls is added as given, so a negative value removes rolls; refer names the source,
        /// and interaction stays unset.
        /// </summary>
        public void AddRolls(int numRolls, string refer)
        {
            _numDiceRolls += numRolls; 

            SendTrackingEvent(te =>
            {
                te.val = numRolls;
                te.refer = refer;
            });
        }

        /// <summary>
        /// Rolls left, total rolls, node and board go into sub3 to sub6 before cb runs, so cb can
        /// add or overwrite fields; a null cb sends just that snapshot.
        /// </summary>
        public void SendTrackingEvent(Action<TrackingEvent> cb)
        {
            TrackingEvent te = new TrackingEvent(TrackingEventCategory.play, TrackingEventType.dice_game)
            {
                sub3 = _numDiceRolls.ToString(),
                sub4 = _totalRolls.ToString(),
                sub5 = _nodeIndex.ToString(),
                sub6 = _boardIndex.ToString()
            };

            if (cb != null)
            {
                cb(te);
            }

            TrackingEngine.UploadEvent(te, true);
        }
    } 

    /// <summary>
    /// _endTimeUtc and _eventId are not parsed here but stamped on by GetEventConfig.
    /// </summary>
    public class DiceGameConfig
    {
        public DateTime _endTimeUtc;

        public DiceGameBoard.DiceGameBoardConfig[] _boardConfigs;
        /// <summary>
        /// Keys are one less than the bar level in the tuning rows; values are the thresholds the
        /// side bar divides bet progress by.
        /// </summary>
        public Dictionary<int, double> _barBetTuning;

        public double _finalCoinReward;

        public string _eventId;

        /// <summary>
        /// Returns the value of the last key, in enumeration order, that barLevel has reached, or 0
        /// below every key. With keys 0 and 2 enumerated in that order holding 500 and 2000, levels
        /// 0 and 1 give 500 and level 2 or more gives 2000.
        /// </summary>
        public double GetTuningForBarLevel(int barLevel)
        {
            double result = 0;
            foreach (var kvp in _barBetTuning)
            {
                if (barLevel >= kvp.Key)
                {
                    result = kvp.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Row 0 of every block is skipped, and the remaining rows are tab-separated. In the board
        /// blocks, column 0 is a one-based board number from 1 to 3, and a number outside that
        /// range makes the index throw. An unknown block key is logged and skipped.
        /// </summary>
        public static DiceGameConfig Parse(string inputData)
        {
            var result = new DiceGameConfig();
            result._boardConfigs = new DiceGameBoard.DiceGameBoardConfig[] { new DiceGameBoard.DiceGameBoardConfig(), new DiceGameBoard.DiceGameBoardConfig(), new DiceGameBoard.DiceGameBoardConfig() };
            var items = HelperMethods.GetTuningItems(inputData);
            foreach (var item in items)
            {
                switch (item.Key)
                {
                    case "barBetTuning":
                        result._barBetTuning = new Dictionary<int, double>();
                        for (int i = 1; i < item.Value.Length; i++)
                        {
                            string[] subItem = item.Value[i].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
                            result._barBetTuning.Add( int.Parse(subItem[0]) - 1, double.Parse(subItem[1]) );
                        }
                        break;
                    case "boardCoinPositions":
                        // Rows are grouped per board first, so each board gets its prize node
                        // indexes as one array in row order, or an empty array if it has no rows.
                        List<int>[] prizeIndexes = new List<int>[] { new List<int>(), new List<int>(), new List<int>() };
                        for (int i = 1; i < item.Value.Length; i++)
                        {
                            string[] subItem = item.Value[i].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
                            prizeIndexes[int.Parse(subItem[0]) - 1].Add(int.Parse(subItem[1]));
                        }

                        for (int i = 0; i < prizeIndexes.Length; i++)
                        {
                            result._boardConfigs[i]._prizeIndexes = prizeIndexes[i].ToArray();
                        }
                        break;
                    case "boardCoinPrizes":
                        for (int i = 1; i < item.Value.Length; i++)
                        {
                            string[] subItem = item.Value[i].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
                            // Column 2 is passed first and column 1 second to that board's
                            // _prizeWeights.
                            result._boardConfigs[int.Parse(subItem[0]) - 1]._prizeWeights.Add(double.Parse(subItem[2]), double.Parse(subItem[1]));
                        }
                        break;
                    case "treasurePrizes":
                        // Row 1 holds the final reward in its third column, and
                        // StringSplitOptions.None keeps empty columns so the count is not shifted.
                        // Per-board treasure amounts start at row 2.
                        result._finalCoinReward = double.Parse(item.Value[1].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.None)[2]);
                        for (int i = 2; i < item.Value.Length; i++)
                        {
                            string[] subItem = item.Value[i].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
                            result._boardConfigs[int.Parse(subItem[0]) - 1]._treasureCoinAmount = double.Parse(subItem[2]);
                        }
                        break;
                    case "bonusGameRewards":
                        List<double>[] rewardList = new List<double>[] { new List<double>(), new List<double>(), new List<double>() };
                        for (int i = 1; i < item.Value.Length; i++)
                        {
                            string[] subItem = item.Value[i].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
                            rewardList[int.Parse(subItem[0]) - 1].Add(double.Parse(subItem[1]));
                        }

                        for (int i = 0; i < rewardList.Length; i++)
                        {
                            result._boardConfigs[i]._bonusCoinRewards = rewardList[i].ToArray();
                        }
                        break;
                    default:
                        Debug.LogError("DiceGameConfig.Parse: error parsing block: " + item.Key);
                        break;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Until SetupEvent runs, the empty name and version -1 make GetSave return null and
    /// HasActiveEvent false.
    /// </summary>
    private static string _currentEventName = string.Empty;
    private static int _currentEventVersion = -1;
    private static DateTime _currentEventEndTimeUtc = DateTime.MinValue;

    private static Dictionary<string, DiceGameConfig> _eventConfigs;
    /// <summary>
    /// Requests keyed by prefix plus lower-cased event name; an entry, finished or not, stops a
    /// second request for that key.
    /// </summary>
    private static Dictionary<string, DownloadRequest> _eventAssetBundles = new Dictionary<string, DownloadRequest>();
    
    /// <summary>
    /// Ask for the window, or for the InGame flag the side bar, to be shown when the download
    /// finishes; each is cleared once its prefab is shown.
    /// </summary>
    private static bool _loadAbOnDownloadComplete;
    private static bool _loadAbOnDownloadCompleteInGame;

    private const string ASSET_BUNDLE_PREFIX = "dicegame_";
    private const string ASSET_BUNDLE_INGAME_PREFIX = "dicegameingame_";

    public static void Init()
    {
        TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
    }

    public static void SetupEvent(string eventName, int eventVersion, DateTime eventEndTimeUtc)
    {
        _currentEventName = eventName;
        _currentEventVersion = eventVersion;
        _currentEventEndTimeUtc = eventEndTimeUtc;

        // Removing before adding keeps a single handler however often SetupEvent runs.
        SlotMachine.instance.OnLoadUi -= SlotMachineOnLoadUi;
        SlotMachine.instance.OnLoadUi += SlotMachineOnLoadUi;
    }

    private static void SlotMachineOnLoadUi(UiManagerSlotMachine uiManagerSlotMachine)
    {
        // The side bar is skipped when timed-event quests are active, or when a tournament exists
        // for the theme with _enterTournament set and TryGetProgressiveTournament finds none.
        bool hasProgressiveTourny = TournamentDataManager.instance.TournamentForThemeExists(SlotMachine.instance._themeId) && UiManager.instance._enterTournament;
        bool hasTimedTourny = TournamentDataManager.instance.TryGetProgressiveTournament(SlotMachine.instance._themeId) != null;

        bool isInProgressiveTourny = hasProgressiveTourny && !hasTimedTourny;

        if ((TimedEventQuestsManager.instance != null && TimedEventQuestsManager.instance.HasActiveQuests()) ||
            isInProgressiveTourny)
        {
            return;
        }

        if (HasActiveEvent())
        {
            ShowDiceGameSideBar();
        }
    }

    /// <summary>
    /// Writes end time and event id onto the shared cached config, so every caller gets the same
    /// instance. Logs and returns null when no event is set or tuning had no block for it, and it
    /// relies on GotTuningData having filled _eventConfigs.
    /// </summary>
    public static DiceGameConfig GetEventConfig()
    {
        if (_currentEventName.IsNotEmpty() && _eventConfigs.ContainsKey(_currentEventName))
        {
            DiceGameConfig config = _eventConfigs[_currentEventName];
            config._endTimeUtc = _currentEventEndTimeUtc;
            config._eventId = _currentEventName;
            return config;
        }
        else
        {
            Debug.LogError("DiceGameManager.GetGameConfig error: eventConfig not found for eventName: " + _currentEventName);
        }

        return null;
    }

    /// <summary>
    /// A missing save or one from another version is replaced by a fresh one, so progress restarts
    /// per version. The result is stored back into persisted data, so later edits are what gets
    /// saved.
    /// </summary>
    public static DiceGameSave GetSave()
    {
        if (_currentEventVersion == -1)
        {
            return null;
        }

        var result = DataPersister.instance._data._dgs;

        if (result == null || result._eventVersion != _currentEventVersion)
        {
            result = new DiceGameSave();
        }

        result._eventVersion = _currentEventVersion;
        DataPersister.instance._data._dgs = result;

        return result;
    }

    public static bool HasActiveEvent()
    {
        // Past the name, version and end-time checks, the event stays active only while the player
        // is on one of the three boards.
        bool hasActiveEvent = _currentEventName.IsNotEmpty() && _currentEventVersion >= 0 && ServerTimeManager.instance.GetServerTimeUtcNow(false) < _currentEventEndTimeUtc;
        if (hasActiveEvent)
        {
            var saveData = GetSave();
            return (int)saveData._boardIndex < 3;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds every config on each tuning delivery; a duplicate block key makes Add throw.
    /// </summary>
    private static void GotTuningData(TuningData tuningData)
    {
        _eventConfigs = new Dictionary<string, DiceGameConfig>();

        var blocks = HelperMethods.GetTuningBlocks(tuningData._dgt);
        foreach (var block in blocks)
        {
            _eventConfigs.Add(block.Key, DiceGameConfig.Parse(block.Value));
        }
    }

    /// <summary>
    /// Picks a path by download state. A finished bundle is loaded, or shown at once if it is
    /// already loaded. An unfinished one only gets the new statusCb. In both the unfinished and
    /// untracked cases the flag is set and DownloadBoardGameAssets runs; it starts a request only
    /// for an untracked key, so a pending download still opens the window when it finishes.
    /// </summary>
    public static void ShowDiceGame(Action<int> statusCb = null, Action completeCb = null)
    {
        if (_currentEventName.IsEmpty())
        {
            Debug.LogError("DiceGameManager.ShowDiceGame: no event found");
            return;
        }

        string eventKey = ASSET_BUNDLE_PREFIX + _currentEventName.ToLower();
        bool useKey = false;
        if (_eventAssetBundles.ContainsKey(eventKey))
        {
            var download = _eventAssetBundles[eventKey];
            if (download._complete)
            {
                Debug.Log("DiceGameManager.ShowDiceGame: loading asset bundle");
                useKey = true;
                if (download._assetBundle == null)
                {
                    download.LoadAssetBundle(DownloadRequestSource.DiceGame);
                }
                else
                {
                    BoardGameAssetBundleLoaded(download);
                }
            }
            else
            {
                Debug.Log("DiceGameManager.ShowDiceGame: waiting for download to finish");
                if (statusCb != null)
                {
                    download._callbacks[DownloadRequestSource.DiceGame]._statusCb = statusCb;
                }
            }
        }

        if (!useKey)
        {
            _loadAbOnDownloadComplete = true;
            DownloadBoardGameAssets(_currentEventName, statusCb, completeCb);
        }
    }

    /// <summary>
    /// Same flow as ShowDiceGame but for the in-game bundle, placing the side bar in the machine
    /// UI, and silent when no event is set.
    /// </summary>
    public static void ShowDiceGameSideBar(Action<int> statusCb = null, Action completeCb = null)
    {
        if (_currentEventName.IsEmpty())
        {
            return;
        }

        string eventKey = ASSET_BUNDLE_INGAME_PREFIX + _currentEventName.ToLower();
        bool useKey = false;
        if (_eventAssetBundles.ContainsKey(eventKey))
        {
            var download = _eventAssetBundles[eventKey];
            if (download._complete)
            {
                useKey = true;
                if (download._assetBundle == null)
                {
                    download.LoadAssetBundle(DownloadRequestSource.DiceGame);
                }
                else
                {
                    InGameAssetBundleLoaded(download);
                }
            }
            else if (statusCb != null)
            {
                download._callbacks[DownloadRequestSource.DiceGame]._statusCb = statusCb;
            }
        }

        if (!useKey)
        {
            _loadAbOnDownloadCompleteInGame = true;
            DownloadIngameAssets(_currentEventName, statusCb, completeCb);
        }
    }

    /// <summary>
    /// Starts at most one in-game request per event; repeat calls while a request is tracked do
    /// nothing, even with new callbacks.
    /// </summary>
    public static void DownloadIngameAssets(string eventId, Action<int> statusCb, Action completeCb)
    {
        string key = ASSET_BUNDLE_INGAME_PREFIX + eventId.ToLower();
        if (!_eventAssetBundles.ContainsKey(key))
        {
            Debug.Log("DiceGameManager.DownloadIngameAssets: downloading asset bundle " + key);
            DownloadRequestCallbackGroup requestGroup = new DownloadRequestCallbackGroup
            {
                _successCb = (request) =>
                {
                    // Completion rebuilds the dictionary key from _userData, so the event id must
                    // be stored first.
                    request._userData = eventId;
                    if (completeCb != null)
                    {
                        completeCb();
                    }
                    return IngameDownloadComplete(request);
                },
                _assetBundleLoadedCb = InGameAssetBundleLoaded,
                _errorCb = DownloadError,
            };

            if (statusCb != null)
            {
                requestGroup._statusCb = statusCb;
            }

            var downloadRequest = DownloadManager.instance.DownloadTheme(key, DownloadRequestSource.DiceGame, requestGroup);
            _eventAssetBundles[key] = downloadRequest;
        }
    }

    private static bool IngameDownloadComplete(DownloadRequest download)
    {
        string eventId = download._userData;
        Debug.Log("DiceGameManager.IngameDownloadComplete: " + download._filename);
        // A queued download runs as a new request, so the one that completed is the one kept.
        _eventAssetBundles[ASSET_BUNDLE_INGAME_PREFIX + eventId.ToLower()] = download;
        // Loads only when a side bar was asked for and a machine UI exists to hold it; otherwise
        // the download waits for a later ShowDiceGameSideBar.
        if (_loadAbOnDownloadCompleteInGame && SlotMachine.instance._uiManagerSlotMachine != null)
        {
            download.LoadAssetBundle(DownloadRequestSource.DiceGame);
        }

        // Prefetches the board-game bundle after a delay of 1 unless it is already tracked,
        // passing no status or completion callbacks.
        if (!_eventAssetBundles.ContainsKey(ASSET_BUNDLE_PREFIX + eventId.ToLower()))
        {
            HelperMethods.CallAfterDelay(delegate() {
                DownloadBoardGameAssets(eventId, null, null);
            }, 1);
        }

        return true;
    }

    private static void DownloadBoardGameAssets(string eventId, Action<int> statusCb, Action completeCb)
    {
        string key = ASSET_BUNDLE_PREFIX + eventId.ToLower();
        if (!_eventAssetBundles.ContainsKey(key))
        {
            Debug.Log("DiceGameManager.DownloadBoardGameAssets: downloading asset bundle for " + key);
            DownloadRequestCallbackGroup requestGroup = new DownloadRequestCallbackGroup
            {
                _successCb = (request) =>
                {
                    request._userData = eventId;
                    if (completeCb != null)
                    {
                        completeCb();
                    }
                    return BoardGameDownloadComplete(request);
                },
                _assetBundleLoadedCb = BoardGameAssetBundleLoaded,
                _errorCb = DownloadError,
            };

            if (statusCb != null)
            {
                requestGroup._statusCb = statusCb;
            }

            var downloadRequest = DownloadManager.instance.DownloadTheme(key, DownloadRequestSource.DiceGame, requestGroup);
            _eventAssetBundles[key] = downloadRequest;
        }
    }

    private static bool BoardGameDownloadComplete(DownloadRequest download)
    {
        string eventId = download._userData;
        Debug.Log("DiceGameManager.BoardGameDownloadComplete: " + download._filename);
        _eventAssetBundles[ASSET_BUNDLE_PREFIX + eventId.ToLower()] = download;
        if (_loadAbOnDownloadComplete)
        {
            download.LoadAssetBundle(DownloadRequestSource.DiceGame);
        }

        return true;
    }

    /// <summary>
    /// Drops the entry whose key equals the request's _filename, if there is one, so a later call
    /// can start a fresh request.
    /// </summary>
    private static void DownloadError(DownloadRequest download)
    {
        Debug.Log("DiceGameManager.DownloadError for resource " + download._filename);
        if (_eventAssetBundles.ContainsKey(download._filename))
        {
            _eventAssetBundles.Remove(download._filename);
        }
    }

    /// <summary>
    /// Clearing the flag first stops later completions from reopening the window. The prefab name
    /// keeps the event name's case, while the bundle key is lower-cased. The created window is
    /// handed the request.
    /// </summary>
    private static void BoardGameAssetBundleLoaded(DownloadRequest download)
    {
        _loadAbOnDownloadComplete = false;
        string windowName = "DiceGameWindow-" + _currentEventName;
        GameObject diceGameWindow = download._assetBundle.LoadAsset<GameObject>(windowName);
        
        WindowManager.instance.TryShowWindow(
            new WindowRequest(diceGameWindow, windowName, 1000, (uiWindow) =>
        {
            (uiWindow as DiceGameWindow)._downloadRequest = download;
        }),
        BusyBehaviour.Queue);
    }

    /// <summary>
    /// Picks the wide or tablet prefab by Brain._widescreen and parents it to the machine UI at
    /// anchored position zero; DiceGameSideBar.OnDestroy releases the bundle later.
    /// </summary>
    private static void InGameAssetBundleLoaded(DownloadRequest download)
    {
        _loadAbOnDownloadCompleteInGame = false;
        string prefixName = Brain._widescreen ? "DiceGameSideBar-" : "DiceGameSideBarTablet-";
        GameObject sideBarPrefab = download._assetBundle.LoadAsset<GameObject>(prefixName + _currentEventName);
        Transform sideBar = sideBarPrefab.transform.InstantiateAsChild(SlotMachine.instance._uiManagerSlotMachine.transform, true);
        sideBar.GetComponent<DiceGameSideBar>()._downloadRequest = download;
        sideBar.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }
}
