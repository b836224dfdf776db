/*
 * A startup loader that runs a chain of coroutines started from Awake. LoadLobbyAssets sets up
 * Brain, the data persister and the currencies, then loads the bars, notifications, tiled lobby,
 * lobby map and UI manager. It then starts LoadSlotMachineAssets, which loads the spew manager,
 * big win texts, slot machine and reel config. That step starts LoadNonEssentialAssets, which
 * waits for tuning, save, age gate, billing and promos before ending the loading screen. Each
 * prefab goes through AsynchronousLoadingManager and is polled once per frame until _loading
 * clears.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class GameLoadingManager : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so the most recently awakened loader owns the static.
    /// </summary>
    public static GameLoadingManager instance = null;

    public GameObject _importantStuff;
    public GameObject _paylines;
    public ReelSpinManager _reelSpinManager;
    public GameObject _spewManager;
    public GameObject _uiManager;
    public GameSettings _gameSettings;
    public Transform _uiCanvas;
    public TreasurePrizeDefinitions _prizeDef;
    public TextAsset _defaultPaylineFile;
    public TextAsset _globalPaylineFile;

    /// <summary>
    /// _loaded is set at the start of LoadNonEssentialAssets and _allLoadingDone at its very end.
    /// </summary>
    public static bool _loaded = false;
    public static bool _tabletSlotMachine;
    public static bool _allLoadingDone;

    void Awake() {
        instance = this;

        StartCoroutine(LoadLobbyAssets());
    }

    IEnumerator LoadLobbyAssets() {
        // Initialize Brain
        _gameSettings = GameSettings.instance;
        var brain = Brain.instance;
        brain._gameSettings = _gameSettings;
        brain._gameConsts = new GameConsts();
        
        new ServerTimeManager();

        // data persister must be created before anything that uses local player data is created
        DataPersister.instance.Start();
        
        // Instantiate important async creations
        Instantiate(_importantStuff);

        _gameSettings.AddOnTuningDataLoadedCallback();

        brain.Init();
        // Yielding a plain value in a Unity coroutine just waits one frame.
        yield return 1; //Let brain init

        brain._credits = new CreditBalanceModel(CreditBalanceModel.CreditType.Coins, false);
        brain._gems = new CreditBalanceModel(CreditBalanceModel.CreditType.Gems, false);

        _prizeDef.LoadPrizes();

        if (_gameSettings._usePiggyBank)
        {
            brain._piggyBankModel = new PiggyBankModel();

            yield return 1;
        }

        //Load prefabs by footprint
        var footprint = _gameSettings._footprint;
        if(footprint == null) {
            FC.Debug.LogError("no footprint set in game settings");
        }

        //Load Bars
        var alm = AsynchronousLoadingManager._instance;

        string topBarPrefabName = footprint.topBar;
        string bottomBarPrefabName = footprint.bottomBar;

        // Below an aspect ratio of 1.6, for example 1.33, the tablet bar prefabs are used when
        // their names are not empty. At 1.78 the default bars stay.
        if (Brain._aspectRatio < 1.6f)
        {
            if (footprint.topBarTablet.IsNotEmpty())
            {
                topBarPrefabName = footprint.topBarTablet;
            }
            if (footprint.bottomBarTablet.IsNotEmpty())
            {
                bottomBarPrefabName = footprint.bottomBarTablet;
            }
        }

        // The top bar is reparented through LobbyTopBar.instance, so that instance must be set by
        // the time this load finishes.
        var barRequest = alm.RequestGameObjectLoad(topBarPrefabName);
        while (barRequest._loading)
            yield return 1;
        barRequest = null;

        // re-parent it
        LobbyTopBar.instance.transform.SetParent(CameraLocator.instance._root, true);
        yield return 1;

        barRequest = alm.RequestGameObjectLoad(bottomBarPrefabName);
        while (barRequest._loading)
            yield return 1;
        barRequest = null;
        yield return 1;

        // load the notification prefab
        if (footprint.winNotifications.IsNotEmpty())
        {
            var notificationsloadRequest = alm.RequestGameObjectLoad(footprint.winNotifications);
            while (notificationsloadRequest._loading)
                yield return 1;
            notificationsloadRequest = null;
            yield return 1;
        }
        
        //Load Tiled Lobby
        var lobby = alm.RequestGameObjectLoad(footprint.tiledLobby, true, (go) =>
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetParent(_uiCanvas);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = Vector2.zero;
        });
        while (lobby._loading == true)
            yield return 1;
        lobby = null;

        // The lobby map coroutine is awaited, so the UI manager is created only after the map has
        // loaded.
        yield return StartCoroutine(LoadLobbyMap());

        //Create UIManager
        if(_uiManager != null) {
            var uiManager = Instantiate(_uiManager);
            uiManager.transform.SetParent(CameraLocator.instance._root, true);
            yield return 1;
        }
        else {
            FC.Debug.LogError("UIManager not set");
        }

        yield return 1;

        //next step, in order
        StartCoroutine(LoadSlotMachineAssets());
    }

    /// <summary>
    /// Lets other code load the lobby map again and receive its UILobbyMap component through the
    /// callback.
    /// </summary>
    public void CreateLobbyMap(System.Action<UILobbyMap> loadedCb)
    {
        StartCoroutine(LoadLobbyMap(loadedCb));
    }

    /// <summary>
    /// If the footprint has no lobby map name, nothing loads and the callback is never invoked.
    /// </summary>
    IEnumerator LoadLobbyMap(System.Action<UILobbyMap> loadedCb = null)
    {
        var footprint = _gameSettings._footprint;

        //map
        if (!String.IsNullOrEmpty(footprint.lobbyMap))
        {
            var mapLoadingRq = AsynchronousLoadingManager._instance.RequestGameObjectLoad(footprint.lobbyMap, true, (go) =>
            {
                RectTransform rt = go.GetComponent<RectTransform>();
                rt.SetParent(_uiCanvas);
                rt.anchoredPosition = Vector2.zero;
                rt.sizeDelta = Vector2.zero;

                if(loadedCb != null)
                {
                    loadedCb.Invoke(go.GetComponent<UILobbyMap>());
                }
            });
            while (mapLoadingRq._loading)
                yield return 1;
            mapLoadingRq = null;
        }
    }

    IEnumerator LoadNonEssentialAssets()
    {
        new Tracking(Brain.instance);

        _loaded = true;
        
        AudioPlayer p = AudioPlayer.instance;
        if (p != null)
        {
            p.SetGlobalAudio(GameSettings.instance.GetGlobalAudio());
            UiManager.instance.PlayFirstMusic();
        }

        // time lobby tiles were done loading
        UILobby.instance._extraTimeToLoadTilesStart = Time.time;

        // Waits for Brain's own fully loaded check before recording asset load time.
        yield return StartCoroutine(Brain.instance.CheckFullyLoaded());

        // track loading stage times
        Brain._assetsLoadedTime = Time.time;

        // save our stage 1 times in the db
        TrackingEngine.UploadEvent(new TrackingEvent(
            TrackingEventCategory.debug,
            TrackingEventType.client_perf)
            {
                sub1 = TrackingEventSub1.loading_1,
                val = Brain._lbcAwakeTime,
                val2 = Brain._assetsLoadedTime,
                cnt = 1
            });

        // Start of the 60 second window used by the no internet check below.
        float setReadyTime = Time.time;

        TuningData tuning = TuningDataManager._data;
        // The loading screen is put into its waiting state if tuning or save data is missing, or
        // if the age gate has not been seen yet.
        if (tuning == null || DataPersister.instance._data == null || DataPersister.instance._data.guid.IsEmpty())
        {
            if (LoadingBackgroundController._instance != null)
            {
                LoadingBackgroundController._instance.SetWaitingOnFirstSave(true);
            }
        }
        else if (tuning != null && !DataPersister.instance._log.seenAgeGateScreen)
        {
            if (LoadingBackgroundController._instance != null)
            {
                LoadingBackgroundController._instance.SetWaitingOnFirstSave(true);
            }
        }

        // Tuning data is polled each frame. Each time 60 seconds pass, the timer resets and the no
        // internet dialog is shown if none exists, so it can reappear every minute.
        while (TuningDataManager._data == null)
        {
            if (Time.frameCount % 500 == 0) FC.Debug.Log("waiting on tuning data");
            
            yield return 1;

            // timeout for no internet check
            if (Time.time - setReadyTime > 60f)
            {
                setReadyTime = Time.time;
                if (DownloadingAndErrorDialog.instanceNoInternet == null)
                {
                    Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.NoInternet, "waiting on first save");
                }
            }
        }

        // Once tuning arrives, any no internet dialog still up is hidden.
        var dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.NoInternet);
        if (dialogInst != null)
        {
            dialogInst.HideImmediately();
        }

        // blocked location: show the gate and stop loading
        if (!DataPersister.IsAdmin && TuningDataManager._data.HasFlag("WA_BLOCKED"))
        {
            Instantiate(Resources.Load(GameSettings.instance._footprint.locationGate));
            while (true)
            {
                yield return 1;
            }
        }

        // Wait for save data to be loaded for meta game logic
        while (DataPersister.instance._data == null || DataPersister.instance._data.guid.IsEmpty())
        {
            if (Time.frameCount % 500 == 0) FC.Debug.Log("waiting on save");
            yield return 1;
        }
        Brain._gotSaveTime = Time.time;
        FC.Debug.Log("GameLoadingManager: got save & tuning data. time=" + Time.time.ToString("N2"));
        SocialNetworkFacebook.FacebookInit();

        // A new player's first start: the consent and age gates, and the loading waits for them
        if (!DataPersister.instance._log.seenAgeGateScreen)
        {
            UiManager.instance.ShowConsentGateScreen();
            UiManager.instance.ShowAgeGateScreen(window => ((AgeGateScreen)window).Fill(false));
            while (!DataPersister.instance._log.seenAgeGateScreen)
            {
                yield return 1;
            }
        }

        // Block billing
        if (!IapManager.instance._billingPreSupported)
        {
            FC.Debug.Log("GameLoadingManager: billing not supported, waiting 3 seconds for it.");

            // Billing gets at most 3 seconds to report support; after that, loading goes on either
            // way.
            float waitBillingSupportedEndTime = Time.time + 3f;

            while (!IapManager.instance._billingPreSupported && Time.time < waitBillingSupportedEndTime)
            {
                yield return 1;
            }
        }
        Brain._billingSupportedTime = Time.time;
        
        // Only players with at least 40 spins and billing support wait for promo data and promo
        // tiles, and this wait has no timeout.
        if (DataPersister.instance._data.numSpins >= 40 && IapManager.instance._billingPreSupported)
        {
            while (PromoManager.IsWaitingForData || !UILobby.instance.AllPromoTilesLoaded())
            {
                if (Time.frameCount % 500 == 0) FC.Debug.Log("waiting on: gotSkus=" + !IapManager.instance._billingSupported + " promos=" + PromoManager.IsWaitingForData + " promoTiles=" + !UILobby.instance.AllPromoTilesLoaded());
                yield return 1;
            }
        }
        Brain._gotPromosTime = Time.time;

        if (LoadingBackgroundController._instance != null)
        {
            LoadingBackgroundController._instance.SetWaitingOnFirstSave(false);
        }

        // done
        FC.Debug.Log("GameLoadingManager: fully done loading everything. Times: _lbcAwakeTime=" + Brain._lbcAwakeTime.ToString("N2")
            + " _assetsLoadedTime=" + Brain._assetsLoadedTime.ToString("N2")
            + " _gotSaveTime=" + Brain._gotSaveTime.ToString("N2")
            + " _gotBillingSupportedTime=" + Brain._billingSupportedTime.ToString("N2")
            + " _gotPromosTime=" + Brain._gotPromosTime.ToString("N2")
            + "\nbilling=" + IapManager.instance._billingPreSupported
            + " promos=" + PromoManager.IsWaitingForData + " promoTiles=" + !UILobby.instance.AllPromoTilesLoaded());

        // save our stage 2 times in the db
        TrackingEngine.UploadEvent(new TrackingEvent(
            TrackingEventCategory.debug,
            TrackingEventType.client_perf)
            {
                sub1 = TrackingEventSub1.loading_2,
                val = Brain._gotSaveTime,
                val2 = Brain._gotPromosTime,
                cnt = 1,
                AdjustDeviceId = AdjustExtension.AdvertisingId,
                AndroidId = AdjustExtension.AndroidId
            });

        // The lobby entry steps run only when a loading background exists; _allLoadingDone is set
        // regardless.
        if (LoadingBackgroundController._instance != null)
        {
            UiManager.instance._enteringLobbyAnimationsPlaying = true;
            DataPersister.instance._log.llt = Time.time;
            LoadingBackgroundController._instance.LoadingComplete();

            if (!GameSettings.instance._useInfiniteLobby && !GameSettings.instance._lobby._noSlideInOnLoad)
            {
                UILobby.instance.GetVisibleTilesForSlideIn();
            }
            LobbyTopBar.instance.Hide(true);
        }        

        _allLoadingDone = true;
    }

    /// <summary>
    /// A non-empty spew manager name in the footprint is loaded from Resources; otherwise the
    /// serialized _spewManager prefab is instantiated.
    /// </summary>
    IEnumerator LoadSlotMachineAssets() {
        // Spew manager
        var spewManager = _gameSettings._footprint.spewManager;
        if(spewManager != string.Empty) {
            Instantiate(Resources.Load(spewManager));
        }
        else {
            Instantiate(_spewManager);
        }

        //Load Big wins
        var footprint = _gameSettings._footprint;
        var alm = AsynchronousLoadingManager._instance;
        var bigWinRequest = alm.RequestGameObjectLoad(footprint.bigTexts);
        while(bigWinRequest._loading)
            yield return 1;
        yield return 1;

        // figure out if we're the 2 grid of tablet slot machines
		if (_gameSettings._isClassic)
		{
            if (_gameSettings._isLights)
            {
                _tabletSlotMachine = Brain._aspectRatio >= Brain.ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE_LIGHTS ? false : true;
            }
            else
            {
                _tabletSlotMachine = Brain._aspectRatio >= Brain.ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE ? false : true;
            }
        }
		else
		{
			_tabletSlotMachine = Brain._aspectRatio >= Brain.ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE ? false : true;
		}
		
        //Create slot machine
        var slotMachineRequest = alm.RequestGameObjectLoad(footprint.slotMachine);
        while(slotMachineRequest._loading)
            yield return 1;
        slotMachineRequest = null;
        
        // slot machine creates itself
        Brain.instance._slotMachine._t.SetParent(CameraLocator.instance._root, true);
        yield return 1;

        // The reel config loads only when the footprint names one, and it is awaited before the
        // last loading stage starts.
        if (GameSettings.instance._footprint.reelsConfigData.IsNotEmpty())
        {
            // MUST be done before reels are loaded, but after the spin servers start responding
            var reelsConfigReq = alm.RequestGameObjectLoad(GameSettings.instance._footprint.reelsConfigData, true, null, null, false);
            while (reelsConfigReq._loading)
                yield return 1;
        }
        
        StartCoroutine(LoadNonEssentialAssets());
    }
}
