/*
 * Loads promotional windows and decides when to show them. GotPromos hands server data to a
 * coroutine that waits until the game, tuning data, subscriptions and SKU prices are ready. It
 * then sorts the promos into coin store, tile-only, subscription and trigger-keyed lists. A state
 * machine gates every trigger: Init runs when data has arrived and the loading screen is hidden,
 * whichever happens second. TriggerPromo gathers eligible promos into a queue.
 * ShowNextPromoInQueue downloads, loads and shows them one at a time, and each window's hide
 * callback advances the queue, with a cap on consecutive counted shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZENLANIX;
using UnityEngine;
using Debug = ZENLANIX.Debug;

/// <summary>
/// All state is static, so every caller shares one queue, one show counter and one set of promo
/// lists.
/// </summary>
public static class PromoManager
{
    public static bool _testMode = false;
    
    /// <summary>
    /// ChangeState refuses any move while the state is Off or WaitingForData. Only GotPromosCor,
    /// GotNoPromos and ResetState leave or enter those two states directly.
    /// </summary>
    enum State
    {
        Off, // Promos block
        WaitingForData, // we have never received data from the server
        Lobby, // we have the data, we are in the Lobby
        SlotMachine, // we have the data, we are in the SlotMachine
        WaitingToShow, // waiting for the promo download and asset bundle load to complete
        Transition, // we are out of the machine but we haven't seen a lobby yet.
    }

    /// <summary>
    /// Raised with the live _activePromos list whenever it is rebuilt, pruned or extended, so
    /// subscribers should not keep or change the list.
    /// </summary>
    public static event Action<List<PromoInfo>> _onCheckedForActivePromos;
    /// <summary>
    /// Raised only at the end of a non-empty GotPromosCor run, after all lists and the state have
    /// been updated.
    /// </summary>
    public static event Action _onPromosUpdated;

    /// <summary>
    /// Starts in WaitingForData so triggers are ignored until the first batch of data arrives;
    /// ResetState puts it back here.
    /// </summary>
    private static State _state = State.WaitingForData;

    /// <summary>
    /// Set to 300 seconds after each applied batch; ShouldGetPromosWithSave asks for new data once
    /// Time.time passes it.
    /// </summary>
    private static float _nextCheckTime = 0f;

    /// <summary>
    /// Counts shows since the state last left Transition or the queue last emptied; promos with
    /// DontAddShowLimit are not counted.
    /// </summary>
    private static int _consecPromoShows = 0;
    private const int MAX_CONSEC_SHOWS = 2;

    /// <summary>
    /// Only OnLobbyShow reads this flag, so it stops lobby auto-shows but not explicit TriggerPromo
    /// calls.
    /// </summary>
    private static bool _blockPromos = false;

    /// <summary>
    /// Lets GotPromosCor call Init straight away if the loading screen was hidden before the data
    /// arrived.
    /// </summary>
    private static bool _loadingScreenHidden = false;

    /// <summary>
    /// Holds trigger-bucket and coin store promos but not tile-only or subscription entries, so id
    /// lookups cannot find those. It is null until the first batch arrives.
    /// </summary>
    private static PromoInfo[] _allPromos;
    /// <summary>
    /// One list per trigger type, each sorted by SortPromoInfos; coin store, tile-only and
    /// subscription promos are never placed here.
    /// </summary>
    private static Dictionary<PromoInfo.TriggerType, List<PromoInfo>> _sortedPromos;
    private static List<PromoInfo> _activePromos = new List<PromoInfo>();
    private static List<PromoInfo> _coinStores = new List<PromoInfo>();
    /// <summary>
    /// Promos waiting to be shown; the entry being shown stays here until its window hides and
    /// RemoveFromQueue drops it by url.
    /// </summary>
    private static List<PromoInfo> _validPromoQueue = new List<PromoInfo>();
    private static List<PromoInfo> _promoTilesOnly = new List<PromoInfo>();

    /// <summary>
    /// Bundle urls gathered by DownloadInBgIfNeeded, with no duplicate urls.
    /// </summary>
    public static List<string> _bgDownloadQueue = new List<string>();

    /// <summary>
    /// The request whose bundle is being loaded for display; OnPromoDownloaded uses it to drop a
    /// second success callback for the same promo id.
    /// </summary>
    private static DownloadRequest _lastRequest = null;

    private static string FREE_COINS_AUTO_SHOW = "freeCoinsAutoShow";

    /// <summary>
    /// Minimum lifetime spin count before any Auto-triggered promo may show.
    /// </summary>
    public const int MIN_SPINS = 40;

    // for when SubscriptionManager is finished with its setup
    static Coroutine _gotPromosCor = null;

    /// <summary>
    /// Called from GotPromosCor or OnHideLoadingScreen while the state is Transition. It hooks the
    /// lobby and machine events, leaves Transition and starts the active-time pruning loop.
    /// </summary>
    private static void Init()
    {
        Debug.Log("PromoManager.Init");
        // Removing before adding keeps repeated Init calls from subscribing the same handler
        // twice.
        UILobby.instance._onAfterShow -= OnLobbyShow;
        UILobby.instance._onAfterShow += OnLobbyShow;

        SlotMachine.instance.OnIntroComplete -= OnSlotMachineLoad;
        SlotMachine.instance.OnIntroComplete += OnSlotMachineLoad;
        
        // Leaves Transition for Lobby or SlotMachine, which resets the show counter and the queue.
        // In Lobby, the OnLobbyShow call below then fires the Auto trigger at once.
        SetReadyState();

        OnLobbyShow();
        
        // Each Init starts a new pruning coroutine on the Brain object.
        Brain.instance.StartCoroutine(CheckForActive());
    }

    public static bool IsEnabled()
    {
        // True only when data has arrived or is still pending (not Off) and the promo feature is
        // not disabled remotely.
        return _state != State.Off && !GameGenieHelper.IsFeatureDisabled(GameGenieHelper.Feature.Promos);
    }

    public static bool HasData()
    {
        // Only the coin store list counts as having data; trigger and tile promos are not checked.
        return _coinStores != null && _coinStores.Count > 0;
    }

    public static void ToggleNoPromos(bool status)
    {
        _blockPromos = status;
        Debug.Log("PromoManager: Block status is now: " + _blockPromos);
    }

    /// <summary>
    /// Every 2 seconds, drops active promos whose active time has ended. The loop ends on the first
    /// check after ResetState returns the state to WaitingForData.
    /// </summary>
    static IEnumerator CheckForActive()
    {
        while (_state != State.WaitingForData)
        {
            bool removedPromo = false;
            for (int i = 0; i < _activePromos.Count; i++)
            {
                PromoInfo promoInfo = _activePromos[i];
                if (!promoInfo.InActiveTime())
                {
                    _activePromos.RemoveAt(i);
                    // Stepping the index back keeps the element that slid into slot i from being
                    // skipped.
                    --i;
                    removedPromo = true;
                    Debug.Log("PromoManager.CheckForActive: promo " + promoInfo._id + " is no longer active");
                }
            }

            // Listeners hear about this only when at least one promo was removed on this pass.
            if (removedPromo && _onCheckedForActivePromos != null)
            {
                _onCheckedForActivePromos(_activePromos);
            }
            
            yield return new WaitForSeconds(2f);
        }
    }

    /// <summary>
    /// Turns promos Off only if no data has ever been applied; after that a later empty reply
    /// changes nothing.
    /// </summary>
    public static void GotNoPromos()
    {
        if (_state == State.WaitingForData)
        {
            _state = State.Off;
            Debug.Log("PromoManager.GotNoPromos: Promos Off");
        }
    }

    public static void GotPromos(PromoInfo[] promoInfos)
    {
        // Stopping the running coroutine makes only the newest batch get applied, even if an older
        // one was still waiting for readiness.
        if (_gotPromosCor != null)
        {
            Brain.instance.StopCoroutine(_gotPromosCor);
        }
        _gotPromosCor = Brain.instance.StartCoroutine(GotPromosCor(promoInfos));
    }

    static IEnumerator GotPromosCor(PromoInfo[] promoInfos)
    {
        // wait until we are fully loaded before this.. 
        // otherwise we may try to show promos and super bad stuff will happen.
        while(!Brain.FullyLoaded ||
            TuningDataManager._data == null ||
            !SubscriptionManager._isSetup || 
            IapManager.instance._skuPrices.Count == 0)
        {
            yield return null;
        }

        // wait one more frame so everything else is finished :)
        yield return null;

        // Schedules the next data refresh 300 seconds from now, on the empty and non-empty paths
        // alike.
        _nextCheckTime = Time.time + 300f; // 5 min

        // An empty or null batch resets the all, sorted and active collections and exits. It
        // leaves the coin store and tile lists, the state and the events untouched.
        if (promoInfos == null || promoInfos.Length == 0)
        {
            _allPromos = new PromoInfo[]{};
            _sortedPromos = new Dictionary<PromoInfo.TriggerType, List<PromoInfo>>();
            _activePromos = new List<PromoInfo>();
            yield break;
        }

        Debug.Log(String.Format("got new promos count: {0}", promoInfos.Length));
        List<PromoInfo> allPromos = new List<PromoInfo>();
        List<PromoInfo> activePromos = new List<PromoInfo>();
        List<PromoInfo> coinStorePromos = new List<PromoInfo>();
        List<PromoInfo> promoTilesOnly = new List<PromoInfo>();
        Dictionary<PromoInfo.TriggerType, List<PromoInfo>> sortedPromos = new Dictionary<PromoInfo.TriggerType, List<PromoInfo>>();
        
        List<PromoInfo> subscriptionData = new List<PromoInfo>();

        // The checks run in a fixed order: invalid entries are dropped, then subscription, coin
        // store and tile-only promos are split off. Only what remains goes into a trigger bucket.
        foreach (PromoInfo promoInfo in promoInfos)
        {
            if (!promoInfo.InitAndValidate())
            {
                continue;
            }

            if (promoInfo.IsSubscriptionData())
            {
                Debug.Log(String.Format("PromoManager: Adding subscription data: {0}", promoInfo._id));
                subscriptionData.Add(promoInfo);
                continue;
            }
            
            // Coin store promos go into _allPromos so id lookups find them, but they never join a
            // trigger bucket or the active list.
            if (promoInfo.IsCoinStorePromo())
            {
                Debug.Log(String.Format("PromoManager: Adding coin store promo: {0}", promoInfo._id));
                coinStorePromos.Add(promoInfo);
                allPromos.Add(promoInfo);
                DownloadInBgIfNeeded(promoInfo);
                continue;
            }

            if (promoInfo.IsPromoTileOnly())
            {
                Debug.Log(String.Format("PromoManager: Adding promo tile: {0}", promoInfo._id));
                promoTilesOnly.Add(promoInfo);
                continue;
            }

            allPromos.Add(promoInfo);
            
            var trigger = promoInfo._triggerType;
            if (!sortedPromos.ContainsKey(trigger))
            {
                sortedPromos.Add(trigger, new List<PromoInfo>());
            }
            sortedPromos[trigger].Add(promoInfo);
            
            Debug.Log(String.Format("PromoManager: Adding sorted promo: {0}", promoInfo._id));
            // Whether a promo is active is judged once here; CheckForActive later removes it when
            // its active time ends.
            if (promoInfo.InActiveTime())
            {
                Debug.Log(String.Format("PromoManager: Adding active promo: {0}", promoInfo._id));
                activePromos.Add(promoInfo);
            }

            // Among trigger promos, only Event promos are queued for background download.
            if (promoInfo._promoType == PromoInfo.PromoType.Event)
            {
                DownloadInBgIfNeeded(promoInfo);
            }
        }

        // All lists are sorted with the same comparer, so index 0 of any list is the
        // highest-ranked entry.
        allPromos.Sort(SortPromoInfos);
        activePromos.Sort(SortPromoInfos);
        coinStorePromos.Sort(SortPromoInfos);
        promoTilesOnly.Sort(SortPromoInfos);

        foreach (var kvp in sortedPromos)
        {
            kvp.Value.Sort(SortPromoInfos);
        }

        // The fields are replaced with new objects rather than cleared, so lists handed out
        // earlier by GetActivePromos keep the old contents.
        _allPromos = allPromos.ToArray();
        _activePromos = activePromos;
        _sortedPromos = sortedPromos;
        _coinStores = coinStorePromos;
        _promoTilesOnly = promoTilesOnly;
        
        SubscriptionManager.GotPromoData(subscriptionData.ToArray());
        
        // Reports when the batch lacks a valid coin store or VIP data promo. For example, if only
        // a CoinStore entry arrives, VipData is left in checkTypes and named in the error.
        var checkTypes = new List<PromoInfo.PromoType>()
        {
            PromoInfo.PromoType.CoinStore,
            PromoInfo.PromoType.VipData,
        };
        foreach (var promoInfo in _coinStores)
        {
            if (checkTypes.Contains(promoInfo._promoType))
            {
                checkTypes.Remove(promoInfo._promoType);
            }
        }

        if (checkTypes.Count > 0)
        {
            ZENLANIX.Debug.LogError("PromoManager: missing important promo data for types: " + String.Join(", ", checkTypes.Select((ct) =>
            {
                return ct.ToString();
            }).ToArray()));
            ConsoleLog.instance.SendLogDump(false, RemoteSaves.LogDumpType.GenericError);
        }

        // Refreshes the lobby tiles and tags if the lobby instance exists.
        if (UILobby.instance != null)
        {
            UILobby.instance.SetPromoTiles(_promoTilesOnly);
            UILobby.instance.ResetTags();
        }

        // The first non-empty batch moves the state to Transition. Init follows now if the loading
        // screen is already hidden; otherwise OnHideLoadingScreen calls it.
        if (_state == State.WaitingForData)
        {
            Debug.Log("PromoManager.GotPromosCor: no longer WaitingForData, ready for Init");
            _state = State.Transition;
            if (_loadingScreenHidden)
            {
                Init();
            }
        }

        if (_onCheckedForActivePromos != null) {
            _onCheckedForActivePromos(_activePromos);
        }

        if (_onPromosUpdated != null) {
            _onPromosUpdated();
        }

        // Cleared only on this success path, so GotPromos will not later try to stop a finished
        // coroutine.
        _gotPromosCor = null;
    }

    /// <summary>
    /// Calls Init only while the state is Transition, that is, after data has been applied but
    /// before a ready state was reached.
    /// </summary>
    public static void OnHideLoadingScreen()
    {
        _loadingScreenHidden = true;
        if (_state == State.Transition)
        {
            Init();
        }
    }

    /// <summary>
    /// Queues the url only if the promo has a bundle, the url is not already queued, and
    /// DownloadManager reports the promo as not yet downloaded.
    /// </summary>
    private static void DownloadInBgIfNeeded(PromoInfo promoInfo)
    {
        if (promoInfo.HasAssetBundle() &&
            !_bgDownloadQueue.Contains(promoInfo._url) && 
            !DownloadManager.instance.IsPromoDownloaded(promoInfo))
        {
            Debug.Log(String.Format("PromoManager: bg download id: {0}, ab: {1}", promoInfo._id, promoInfo._url));
            _bgDownloadQueue.Add(promoInfo._url);
        }
    }

    public static void SetTransitionState()
    {
        ChangeState(State.Transition);
    }

    /// <summary>
    /// Ignores requests while Off or WaitingForData, and ignores a request for the current state.
    /// Leaving Transition for any state resets the show counter and empties the queue.
    /// </summary>
    static void ChangeState(State newState)
    {
        if (_state == State.Off || 
            _state == State.WaitingForData ||
            newState == _state)
        {
            Debug.Log(String.Format("PromoManager.ChangeState: tried to change state to {1} but not ready. _state({0})", _state, newState));
            return;
        }

        Debug.Log(String.Format("PromoManager.ChangeState: old state: {0}, new state: {1}", _state, newState));

        if (_state == State.Transition)
        {
            // we changed states out of transition, reset show counter
            _consecPromoShows = 0;
            _validPromoQueue.Clear();
        }

        _state = newState;
    }

    static void SetReadyState()
    {
        // Picks SlotMachine or Lobby from where the UI currently is; this also returns the state
        // from WaitingToShow after a download error or an aborted show.
        ChangeState(UiManager.instance.InSlotMachine ? State.SlotMachine : State.Lobby);
    }

    public static List<PromoInfo> GetActivePromos()
    {
        return _activePromos;
    }

    /// <summary>
    /// Returns the first entry of the sorted result, which has the lowest _priority value, or null
    /// when none qualify.
    /// </summary>
    public static PromoInfo GetActivePromoOfType(PromoInfo.TriggerType triggerType, PromoInfo.PromoType promoType = PromoInfo.PromoType.None)
    {
        var promos = GetActivePromosOfType(triggerType, promoType);
        if (promos.Count > 0)
        {
            return promos[0];
        }
        return null;
    }

    /// <summary>
    /// The Active trigger reads the live active list; other triggers read their bucket, and a
    /// missing bucket gives an empty list. A promo is kept if it matches promoType, is active and
    /// is not on cooldown for this trigger. The result is always a new list, so callers may add to
    /// it.
    /// </summary>
    public static List<PromoInfo> GetActivePromosOfType(PromoInfo.TriggerType triggerType, PromoInfo.PromoType promoType = PromoInfo.PromoType.None)
    {
        List<PromoInfo> promos;
        if (triggerType == PromoInfo.TriggerType.Active)
        {
            promos = _activePromos;
        }
        else
        {
            if (!_sortedPromos.ContainsKey(triggerType))
            {
                return new List<PromoInfo>();
            }
            promos = _sortedPromos[triggerType];
        }

        var activePromos = new List<PromoInfo>();
        foreach (var promoInfo in promos)
        {
            if (!promoInfo.CheckType(promoType))
            {
                continue;
            }
            
            if (promoInfo.IsActive() && !promoInfo.OnCooldown(triggerType))
            {
                activePromos.Add(promoInfo);
                continue;
            }
        }

        if (activePromos.Count > 1)
        {
            activePromos.Sort(SortPromoInfos);
        }

        return activePromos;
    }

    /// <summary>
    /// Gathers promos that are already active for the trigger. With checkInactive, it also adds
    /// bucket promos that are in their active time or ready to activate. It queues them all and
    /// starts showing, returning true only if anything was queued.
    /// </summary>
    public static bool TriggerPromo(PromoInfo.TriggerType triggerType, PromoInfo.PromoType promoType = PromoInfo.PromoType.None, bool checkInactive = true)
    {
        Debug.Log(String.Format("PromoManager.TriggerPromo: trigger {0}, promoType {1}, checkInactive {2}", triggerType, promoType, checkInactive));
        
        if (_state == State.Off ||
            _state == State.WaitingForData)
        {
            Debug.Log("PromoManager: not initialized yet, ignoring trigger");
            return false;
        }

        var activePromoInfos = GetActivePromosOfType(triggerType, promoType);
        
        if (checkInactive)
        {
            // don't check inactive if "Active" was the trigger
            if (triggerType == PromoInfo.TriggerType.Active)
            {
                // From here on an Active trigger is treated as Auto, so it faces the spin gate and
                // scans the Auto bucket for inactive promos.
                triggerType = PromoInfo.TriggerType.Auto; // mainly for testing...
            }

            // don't auto show until at least min spins done
            if (triggerType == PromoInfo.TriggerType.Auto &&
                DataPersister.instance._data.numSpins < MIN_SPINS)
            {
                Debug.Log("PromoManager.TriggerPromo: not showing. less than " + MIN_SPINS + " spins.");
                return false;
            }

            if (_sortedPromos.ContainsKey(triggerType))
            {
                foreach (var promoInfo in _sortedPromos[triggerType])
                {
                    // Skips promos already gathered, matching on url.
                    if (activePromoInfos.Any((pi) => pi._url == promoInfo._url))
                    {
                        continue;
                    }
                    
                    // check type
                    if (!promoInfo.CheckType(promoType))
                    {
                        continue;
                    }

                    // check cooldown
                    if (promoInfo.OnCooldown(triggerType))
                    {
                        continue;
                    }

                    // A promo qualifies if it is inside its active window or is able to start one
                    // now.
                    if (promoInfo.InActiveTime() || promoInfo.ReadyToActivate())
                    {
                        Debug.Log(String.Format("PromoManager.TriggerPromo: found valid promo {0}", promoInfo._id));
                        activePromoInfos.Add(promoInfo);
                    }
                }
            }
        }

        if (activePromoInfos.Count > 0)
        {
            // Appends to whatever is still queued, and ShowNextPromoInQueue re-sorts the whole
            // queue before choosing.
            _validPromoQueue.AddRange(activePromoInfos);

            ShowNextPromoInQueue();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes every queued entry with the same url, not just the first, so duplicates added by
    /// repeated triggers are cleared together.
    /// </summary>
    private static void RemoveFromQueue(PromoInfo promoInfo)
    {
        if (promoInfo != null && _validPromoQueue != null && _validPromoQueue.Count > 0)
        {
            for (int iPromo = 0; iPromo < _validPromoQueue.Count; iPromo++)
            {
                if (_validPromoQueue[iPromo]._url == promoInfo._url)
                {
                    _validPromoQueue.RemoveAt(iPromo);
                    --iPromo;
                }
            }
        }
    }

    /// <summary>
    /// Drops every queued promo of the given type; the index steps back after each removal so
    /// neighbours are not skipped.
    /// </summary>
    public static void RemoveTypeFromQueue(PromoInfo.PromoType promoType)
    {
        for (int iPromo = 0; iPromo < _validPromoQueue.Count; iPromo++)
        {
            if (_validPromoQueue[iPromo]._promoType == promoType)
            {
                _validPromoQueue.RemoveAt(iPromo);
                --iPromo;
            }
        }
    }

    /// <summary>
    /// Takes the best-ranked valid promo from the queue. Invisible promos are activated in place
    /// and the scan continues. The first visible one starts a download and the loop stops, because
    /// the next one is chosen when its window hides.
    /// </summary>
    private static void ShowNextPromoInQueue()
    {
        if (_validPromoQueue != null && _validPromoQueue.Count > 0)
        {
            // Once the cap is reached, only promos with IgnoreShowLimit survive. For example, with
            // the counter at 2 and A (IgnoreShowLimit) and B queued, B is dropped and A is still
            // shown. If none survive, the queue is emptied and the counter reset.
            if (_consecPromoShows >= MAX_CONSEC_SHOWS)
            {
                Debug.Log(String.Format("PromoManager: {0} promos shown in a row. {1} more in queue", _consecPromoShows, _validPromoQueue.Count));
                //handle promos that should ignore the show limit
                List<PromoInfo> toKeep = new List<PromoInfo>();
                foreach (PromoInfo info in _validPromoQueue)
                {
                    if (info.HasActionType(PromoAction.ActionType.IgnoreShowLimit))
                    {
                        Debug.Log(String.Format("PromoManager: keeping promo id {0} in queue. has IgnoreShowLimit", info._id));
                        toKeep.Add(info);
                    }
                }
                _validPromoQueue.Clear();
                if (toKeep.Count > 0)
                {
                    _validPromoQueue.AddRange(toKeep);
                }
                else
                {
                    _consecPromoShows = 0;
                    return;
                }
            }

            // Re-sorting is needed because TriggerPromo appends batches that are sorted only among
            // themselves.
            _validPromoQueue.Sort(SortPromoInfos);
            for (int iPromo = 0; iPromo < _validPromoQueue.Count; iPromo++)
            {
                PromoInfo promoInfo = _validPromoQueue[iPromo];
                if (promoInfo.IsCurrentlyValidPromo())
                {
                    // do it :)
                    // download and show this one
                    if (promoInfo.HasActionType(PromoAction.ActionType.Invisible))
                    {
                        Debug.Log("PromoManager: activating invisible promo " + promoInfo._id);

                        // this one is different!
                        // don't show, but do activate times
                        promoInfo.SetPromoActiveTimes();
                        if (promoInfo.IsActive())
                        {
                            if (!_activePromos.Contains(promoInfo))
                            {
                                AddActivePromo(promoInfo);
                            }
                        }
                        
                        // The actions of the first combo run directly, since no window exists to
                        // run them.
                        var combo = promoInfo.GetCombo(0);
                        if (combo != null)
                        {
                            combo.TriggerActions(null, promoInfo, true);
                        }
                        
                        
                        // Invisible promos leave the queue at once, as no hide callback will
                        // remove them.
                        _validPromoQueue.RemoveAt(iPromo);
                        --iPromo;
                        continue;
                    }
                    else
                    {
                        // Leaves the promo in the queue; the window's hide callback removes it and
                        // calls this method again.
                        DownloadAndShowPromo(promoInfo);
                    }
                    break;
                }
                else
                {
                    // promo no longer valid, remove and keep going
                    Debug.Log(String.Format("PromoManager: {0} no longer valid, removing from queue", promoInfo._id));
                    _validPromoQueue.RemoveAt(0);
                    --iPromo;
                }
            }
        }
        else
        {
            // empty queue, we are done.
            _consecPromoShows = 0;
            _lastRequest = null;
        }
    }

    /// <summary>
    /// Orders by _priority ascending, then _priority2 ascending, then the earlier last-seen time
    /// first. For example, priorities 1 and 2 put the 1 first; with equal priorities, the promo
    /// seen longer ago wins.
    /// </summary>
    static int SortPromoInfos(PromoInfo a, PromoInfo b)
    {
        int result = a._priority.CompareTo(b._priority);
        if (result == 0)
        {
            result = a._priority2.CompareTo(b._priority2);
        }
        if (result == 0)
        {
            result = a.GetLastSeenTime().CompareTo(b.GetLastSeenTime());
        }
        return result;

    }

    /// <summary>
    /// True if any active Event promo has a TryEnterMachine action naming this theme; theme access
    /// lasts only while such a promo stays active.
    /// </summary>
    public static bool IsThemeUnlocked(string themeId)
    {
        foreach (var promoInfo in _activePromos)
        {
            if (promoInfo._promoType == PromoInfo.PromoType.Event && promoInfo.IsActive())
            {
                foreach (var action in promoInfo.GetActionsOfType(PromoAction.ActionType.TryEnterMachine))
                {
                    if (action.ContainsTheme(themeId))
                    {
                        return true; // the promo is active, event is still going on
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Wipes every persisted activation, display-group, seen, shown and show-time record, along
    /// with the queue, so cooldowns and active windows start afresh.
    /// </summary>
    public static void ClearPromoActiveTimes()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        log.promoActivateTimes.Clear();
        log.promoDisplayGroupActivateTimes.Clear();
        log.promoSeenTimes.Clear();
        log.shownPromoLog.Clear();
        log.promoShowTimes.Clear();
        _validPromoQueue.Clear();
    }

    /// <summary>
    /// Setting zero makes ShouldGetPromosWithSave return true on its next call.
    /// </summary>
    public static void ResetSaveTimer() {
        _nextCheckTime = 0f;
    }

    /// <summary>
    /// Besides blocking triggers until new data arrives, this ends any running CheckForActive loop
    /// on its next check.
    /// </summary>
    public static void ResetState() {
        _state = State.WaitingForData;
    }

    public static bool IsWaitingForData
    {
        get { return _state == State.WaitingForData; }
    }

    /// <summary>
    /// True while no data has ever been applied or once the 300-second refresh time has passed.
    /// </summary>
    public static bool ShouldGetPromosWithSave()
    {
        return _state == State.WaitingForData || Time.time >= _nextCheckTime;
    }

    public static PromoInfo[] GetAllPromos()
    {
        return _allPromos;
    }

    /// <summary>
    /// Returns a copy, so callers cannot change the internal tile list.
    /// </summary>
    public static PromoInfo[] GetPromoTiles()
    {
        return _promoTilesOnly.ToArray();
    }

    public static PromoInfo[] GetCoinStores()
    {
        return _coinStores.ToArray();
    }

    /// <summary>
    /// Returns the first currently valid coin store promo of the type, in sort order. When none is
    /// found, an error and a log dump are sent only if SKU prices have loaded.
    /// </summary>
    static PromoInfo GetStorePromo(PromoInfo.PromoType promoType)
    {
        foreach (var promoInfo in _coinStores)
        {
            if (promoInfo._promoType == promoType && promoInfo.IsCurrentlyValidPromo())
            {
                return promoInfo;
            }
        }

        if (IapManager.instance._skuPrices.Count > 0)
        {
            ZENLANIX.Debug.LogError("PromoManager.GetStorePromo: valid store promo not found for type: " + promoType);
            ConsoleLog.instance.SendLogDump(true, RemoteSaves.LogDumpType.GenericError);
        }
        return null;
    }

    public static PromoInfo GetCoinStorePromo()
    {
        return GetStorePromo(PromoInfo.PromoType.CoinStore);
    }

    public static PromoInfo GetGemStorePromo()
    {
        return null;
    }

    public static PromoInfo GetVipDataPromo()
    {
        return GetStorePromo(PromoInfo.PromoType.VipData);
    }
    
    /// <summary>
    /// Checks every combo of every active promo for a matching SKU; null combo arrays and null
    /// combos are skipped.
    /// </summary>
    public static bool IsActivePromoSku(string sku)
    {
        for (int iPromo = 0; iPromo < _activePromos.Count; iPromo++)
        {
            PromoInfo promoInfo = _activePromos[iPromo];
            if (promoInfo.IsActive())
            {
                var combos = promoInfo._comboInfo;
                if (combos != null)
                {
                    for (int iCombo = 0; iCombo < combos.Length; ++iCombo)
                    {
                        PromoInfo.ComboInfo combo = combos[iCombo];
                        if (combo != null && combo._sku == sku)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public static void TryShowPromo(PromoV2 promo, PromoInfo info, DownloadRequest request = null, string refer = "")
    {
        // Nothing is shown in the middle of end-of-spin handling or a machine tile click, or while
        // promos are disabled. The queue is not advanced in that case; a loaded bundle is released
        // and the show given up, so a later trigger downloads and shows the promo again.
        if (SlotMachine.instance._isHandlingEndOfSpin ||
            UITileNew.HandlingMachineClicked() ||
            !IsEnabled())
        {
            if (request != null)
            {
                request.DoneWithAssetBundle(DownloadRequestSource.PromoShow, true);
                _lastRequest = null;
                SetReadyState();
            }
            return;
        }

        Debug.Log("PromoManager.TryShowPromo: showing promo " + info._id);
        // The window request is queued if the window manager is busy, and the callback runs when
        // the window is actually created.
        WindowManager.instance.TryShowWindow(new WindowRequest(promo.gameObject, info._id, 0, (WindowV2 window) =>
        {
            PromoV2 activePromo = window.GetComponent<PromoV2>();
            
            activePromo.Init(info, request, refer);
            // Hiding this window removes its promo from the queue by url and moves on to the next
            // one, which keeps the one-at-a-time chain going.
            activePromo.AddOnHideCallback(new System.Action<WindowV2>(promoWindow =>
            {
                RemoveFromQueue(((PromoV2)promoWindow)._info);
                ShowNextPromoInQueue();
            }));

            // Showing an active promo also marks it active, unless it is already listed or
            // AddActivePromo refuses it.
            if (activePromo._info.IsActive() && !_activePromos.Contains(activePromo._info))
            {
                AddActivePromo(activePromo._info);
            }

            if (!UiManager.instance.InSlotMachine && UILobby.instance != null)
            {
                UILobby.instance.ResetTags();
            }

            // The counter only grows when the window really opens, not when the show is requested.
            if (!info.HasActionType(PromoAction.ActionType.DontAddShowLimit))
            {
                _consecPromoShows++;
            }
        }), BusyBehaviour.Queue);
    }

    /// <summary>
    /// Skips promos with DontActivate. Otherwise it adds, re-sorts when there is more than one
    /// entry, and notifies listeners with the live list.
    /// </summary>
    static void AddActivePromo(PromoInfo promoInfo)
    {
        //check whether promo should NOT be actived
        if (promoInfo.HasActionType(PromoAction.ActionType.DontActivate))
        {
            return;
        }
        _activePromos.Add(promoInfo);
        if (_activePromos.Count > 1)
        {
            _activePromos.Sort(SortPromoInfos);
        }
        
        if (_onCheckedForActivePromos != null) {
            _onCheckedForActivePromos(_activePromos);
        }
    }

    /// <summary>
    /// Runs after each lobby show and once from Init. It settles Transition into Lobby, then shows
    /// VIP popups, Auto promos and the gift or reward popups in that order.
    /// </summary>
    private static void OnLobbyShow()
    {
        if (_blockPromos)
        {
            return;
        }
        if (_state == State.Transition)
        {
            ChangeState(State.Lobby);
        }
        
        // No auto-shows happen while _getNewestSave is set on the UI manager, or in any state
        // other than Lobby, including WaitingToShow.
        if (_state == State.Lobby && !UiManager.instance._getNewestSave)
        {
            Debug.Log("PromoManager.OnLobbyShow");
            LobbyPopupsBeforePromos();
            TriggerPromo(PromoInfo.TriggerType.Auto);
            LobbyPopupsAfterPromos();
            UILobby.instance.ResetTags();
        }
        else
        {
            Debug.Log(String.Format("PromoManager.OnLobbyShow: not auto-showing _state({0}), _getNewestSave({1})", _state, UiManager.instance._getNewestSave));
        }
    }

    static void LobbyPopupsBeforePromos()
    {
        // the vip popups go before the promos, the sync one first
        VipManagerModel vipModel = Brain.instance._vipManagerModel;
        // The decay warning is only tried when the sync popup was not shown.
        if (!vipModel.ConditionallyShowVipSyncPopUp())
        {
            vipModel.ConditionallyShowDecayWarning();
        }
    }

    static void LobbyPopupsAfterPromos()
    {
        // free gifts and vip rewards go after the promos

        VipManagerModel vipModel = Brain.instance._vipManagerModel;
        
        // Only one popup shows: the VIP reward, which also needs a valid VIP data promo, takes
        // precedence over the gift box window.
        if (vipModel._promoActive && 
            vipModel.PromoCanClaimReward() &&
            GetVipDataPromo() != null)
        {
            UiManager.instance.ShowVipPromoReward();
        }
        else if (FreeGiftManager.instance._freeGifts.Any(gift => !gift.Value.claimed))
        {
            UiManager.instance.ShowGiftBoxWindow();
        }
    }

    /// <summary>
    /// Moves out of Transition only; in every other state a machine intro leaves the state
    /// unchanged.
    /// </summary>
    private static void OnSlotMachineLoad()
    {
        if (_state == State.Transition)
        {
            ChangeState(State.SlotMachine);
        }
    }

    /// <summary>
    /// Searches _allPromos by id and does nothing if the id is absent.
    /// </summary>
    public static void DownloadAndShowPromo(string id)
    {
        foreach (var promoInfo in _allPromos)
        {
            if (promoInfo._id == id)
            {
                DownloadAndShowPromo(promoInfo);
                return;
            }
        }
    }

    public static bool HasPromoId(string id)
    {
        foreach (var promoInfo in _allPromos)
        {
            if (promoInfo._id == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Waits until coin store promos exist, then downloads the first valid coin store promo's
    /// bundle with no callbacks, so nothing is shown.
    /// </summary>
    public static void DownloadStartingPromos()
    {
        Action downloadWhenReady = () =>
        {
            PromoInfo promoInfo = PromoManager.GetCoinStorePromo();
            DownloadManager.instance.DownloadPromo(promoInfo._url, DownloadRequestSource.PromoShow, null);
        };

        Func<bool> checkIfReady = () =>
        {
            return _coinStores != null && _coinStores.Count > 0;
        };

        HelperMethods.CallAfterCondition(downloadWhenReady, checkIfReady);
    }

    /// <summary>
    /// Without a bundle it logs an error and returns. Otherwise it enters WaitingToShow and starts
    /// a download whose callbacks load the bundle and show the window. The promo id is passed along
    /// so the callbacks can find it again.
    /// </summary>
    public static void DownloadAndShowPromo(PromoInfo info)
    {
        Debug.Log(String.Format("PromoManager.DownloadAndShowPromo: start. promo id: {0}", info._id));
        if (!info.HasAssetBundle())
        {
            ZENLANIX.Debug.LogError("PromoManager.DownloadAndShowPromo: tried to download promo with no art");
            return;
        }

        // Success and load callbacks later check for WaitingToShow, so any state change before
        // they run cancels the show.
        ChangeState(State.WaitingToShow);

        DownloadRequestCallbackGroup cbGroup = new DownloadRequestCallbackGroup();
        cbGroup._successCb = OnPromoDownloaded;
        cbGroup._assetBundleLoadedCb = OnPromoBundleLoaded;
        cbGroup._errorCb = OnPromoDownloadError;
        DownloadManager.instance.DownloadPromo(info._url, DownloadRequestSource.PromoShow, cbGroup, 0, info._id);
    }

    /// <summary>
    /// Returns to Lobby or SlotMachine; the failed promo stays in the queue.
    /// </summary>
    private static void OnPromoDownloadError(DownloadRequest request)
    {
        Debug.Log(String.Format("PromoManager.OnPromoDownloadError: promo {0}", request._userData));
        SetReadyState();
    }

    /// <summary>
    /// Always returns true. A second success for the same promo id as the request being loaded is
    /// ignored. Otherwise the bundle is loaded only if the state is still WaitingToShow, and is
    /// released if not.
    /// </summary>
    public static bool OnPromoDownloaded(DownloadRequest request)
    {
        if (_lastRequest != null && _lastRequest._userData == request._userData)
        {
            Debug.Log(String.Format("PromoManager.OnPromoDownloaded: request with data ({0}) already loaded, aborting", request._userData));
            return true;
        }

        Debug.Log(String.Format("PromoManager.OnPromoDownloaded: success! promo {0}, path {1}", request._userData, request._path));

        if (_state == State.WaitingToShow)
        {
            _lastRequest = request;
            request.LoadAssetBundle(DownloadRequestSource.PromoShow);
        }
        else
        {
            request.DoneWithAssetBundle(DownloadRequestSource.PromoShow, true);
        }

        return true;
    }

    private static void OnPromoBundleLoaded(DownloadRequest request)
    {
        Brain.instance.StartCoroutine(OnPromoBundleLoadedCor(request));
    }

    /// <summary>
    /// Finds the promo by the id carried in the request, loads the prefab asset named by its url,
    /// and waits until no overlay blocks windows. It shows the promo only if the state and the
    /// promo's validity still hold.
    /// </summary>
    private static IEnumerator OnPromoBundleLoadedCor(DownloadRequest request)
    {
        PromoInfo info = null;
        foreach (PromoInfo promoInfo in _allPromos)
        {
            if (promoInfo._id == request._userData)
            {
                info = promoInfo;
                break;
            }
        }

        // An id missing from the current data is also removed from the active list, and listeners
        // are told.
        if (info == null)
        {
            _activePromos = _activePromos.Where((pi) => pi._id != request._userData).ToList();
            if (_onCheckedForActivePromos != null) {
                _onCheckedForActivePromos(_activePromos);
            }
            Debug.Log("PromoManager.OnPromoBundleLoaded: couldn't find promoInfo for " + request._userData);
            yield break;
        }

        var load = request._assetBundle.LoadAssetAsync(info._url);
        yield return load;

        // On a failed load the downloaded file is deleted and nothing is shown.
        if (load.asset == null)
        {
            string errorMsg = "PromoManager.OnPromoBundleLoaded: COULD NOT LOAD PROMO: " + request._userData + ", " + request._path;
            Debug.LogError(errorMsg);
            ZENLANIX.ConsoleLog.instance.SendLogDump(false, RemoteSaves.LogDumpType.GenericError);
            DownloadManager.instance.DeleteFile(request._filename);
            yield break;
        }

        GameObject prefab = load.asset as GameObject;
        PromoV2 promo = prefab.GetComponent<PromoV2>();

        // only show windows if no overlay is being shown!
        while (WindowManager.instance.IsBlocked())
        {
            yield return null;
        }

        if (promo != null && _state == State.WaitingToShow && info.IsCurrentlyValidPromo())
        {
            TryShowPromo(promo, info, request, "PromoManager");
        }
        else
        {
            Debug.Log("PromoManager.OnPromoBundleLoaded: state changed or no longer valid, not showing promo " + info._id);
            request.DoneWithAssetBundle(DownloadRequestSource.PromoShow, true);
        }
    }
}

/// <summary>
/// A component that holds one PromoInfo on a GameObject.
/// </summary>
public class PromoTesterData : MonoBehaviour
{
    public PromoInfo _promoInfo;
}
