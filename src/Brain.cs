/*
 * Central singleton MonoBehaviour that seeds random generators and sets frame-rate and physics
 * timing in Awake, then in Init creates the tournament, reel-spin and quest managers and
 * configures tweening. Start measures the screen and hooks Android alert events. After that,
 * reading the static FullyLoaded property checks a chain of other singletons and, the first time
 * all are present, runs one-time post-load work. That work registers a tuning-data callback that
 * installs the secure RNG. Update handles the Escape and Space keys and drives periodic saves
 * through _nextSaveTime, which SaveSoon can move. The remaining members are helpers for memory
 * warnings, error dialogs, IAP timeout coroutines and generic delayed-call coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

using UnityAndroidInputReachability;
using Vectrosity;

using ZENLANIX;


public class Brain : MonoBehaviour
{
    /// <summary>
    /// Fixed physics step that Awake applies; the enabled and disabled variants hold the same
    /// value.
    /// </summary>
    public const float PHYSICS_TIMESTEP_DISABLED = 0.0333f;
    public const float PHYSICS_TIMESTEP_ENABLED = 0.0333f;
    public const float PHYSICS_MAXDELTA_DISABLED = 0.3333333f;      //This is 10 iterations of 0.0333f, or 10 iterations of 30fpm physics
    /// <summary>
    /// Upper bound on a single frame's delta time for the enabled state, compared with about ten
    /// steps in the disabled state.
    /// </summary>
    public const float PHYSICS_MAXDELTA_ENABLED = 1f;

    /// <summary>
    /// Applied to Application.targetFrameRate in Awake.
    /// </summary>
    public static int CURRENT_TARGET_FPS = 30;
    public Transform _offscreenCoinSpewLoc;
    public BrainPrefab _brainPrefab = null;
    /// <summary>
    /// Set to 2 in Init and turned into the tk2d platform string "2x".
    /// </summary>
    public int _scaleFactor;

    public float _normalizeFactor;
    /// <summary>
    /// General-purpose generator, seeded in Awake from the device id hash plus the current UTC
    /// ticks, so it differs on each launch.
    /// </summary>
    public UnityRandom _rnd;
    /// <summary>
    /// Backing field for _secureRnd; it stays null until GotTuningData builds it from the tuning
    /// data's rng value.
    /// </summary>
    private UnityRandom m_secureRnd = null;
    public bool _debugSecureRnd = false;
    public bool _lockSecureRndUsage = false;

    /// <summary>
    /// Wraps m_secureRnd: with _debugSecureRnd set, every get and set is logged; with
    /// _lockSecureRndUsage set, both get and set throw, so any access during a locked period fails
    /// loudly.
    /// </summary>
    public UnityRandom _secureRnd
    {
        get
        {
            if (_debugSecureRnd)
                ZENLANIX.Debug.Log("_secureRnd: someone gets me");
            if (_lockSecureRndUsage)
                throw new System.Exception("_secureRnd is locked, but someone tries to get it!");
            return m_secureRnd;
        }

        set
        {
            if (_debugSecureRnd)
                ZENLANIX.Debug.Log("_secureRnd: someone sets me");
            if (_lockSecureRndUsage)
                throw new System.Exception("_secureRnd is locked, but someone tries to set it!");
            m_secureRnd = value;
        }
    }

    public event Action<SlotMachineModel> OnCreatedSlotMachineModel;

    /// <summary>
    /// Raises OnCreatedSlotMachineModel only when it has subscribers, since invoking a null event
    /// would throw.
    /// </summary>
    public void CreatedSlotMachineModel(SlotMachineModel obj)
    {
        if (OnCreatedSlotMachineModel != null)
        {
            OnCreatedSlotMachineModel(obj);
        }
    }

    public SlotMachineModel _slotMachineModel;
    public SlotMachineSpinResolverModel _slotMachineSpinResolverModel;
    public PersistedData _pd = null;
    public ExpManagerModel _xp = null;
    public TuningData _tuningData = null;
    public CreditBalanceModel _credits = null;
    public CreditBalanceModel _gems = null;
    public BonusModel _bonusModel = null;
    public VipManagerModel _vipManagerModel = null;

    public TournamentDataManager _tdm = null;
    public ReelSpinManager _rsm = null;
    public DynamicTuningManager _dtm = null;

    public QuestManager _qm = null;
    public GameSettings _gameSettings = null;
    public GameConsts _gameConsts = null;
    public KeyManager _keyManager = null;
    public PiggyBankModel _piggyBankModel = null;
    public LevelUpModel _levelUpModel = null;

    public SlotMachine _slotMachine = null;
    /// <summary>
    /// Written by SetDevicePerfState: true after switching to half resolution, false after a forced
    /// switch back to full resolution.
    /// </summary>
    public static bool _slowDevice = false;
    public static int _origScreenWidth;
    public static int _origScreenHeight;
    /// <summary>
    /// These screen values are filled in by GetScreenSize.
    /// </summary>
    public static bool _widescreen = false;
    public static float _aspectRatio;
    public static float _screenWidth;
    public static float _aspectRatioMultiplierToWidescreen;
    public static float _realScreenHeight;
    public static float _realScreenWidth;
    /// <summary>
    /// Threshold used by GetScreenSize: a 16:9 screen (about 1.78) counts as widescreen, while 4:3
    /// (about 1.33) does not and gets a multiplier of 1.333/1.5, about 0.889.
    /// </summary>
    public const float ASPECT_RATIO_FOR_WIDESCREEN = 1.5f;
    public const float ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE = 1.6f;
    public const float ASPECT_RATIO_FOR_IPAD = 1.3333334f;
    public const float ASPECT_RATIO_FOR_PHONE_X = 2.1653333f;
    public const float ASPECT_RATIO_FOR_IPHONE5 = 1.775f;
    public const float ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE_LIGHTS = 1.7377778f;

    /// <summary>
    /// Ratio of the 1024x768 reference size to the real screen, set in Init; a 2048x1536 screen
    /// gives (0.5, 0.5).
    /// </summary>
    public static Vector2 _normalizePixelFactor;
    public static float _slotMachineMiddle;

    /// <summary>
    /// Set at the end of Start; Update and FullyLoaded both wait on it.
    /// </summary>
    public static bool _loaded = false;
    /// <summary>
    /// Guards the one-time tween setup at the end of Init.
    /// </summary>
    bool _awake = false;
    /// <summary>
    /// When true, Start skips screen measurement and the alert hookups but still marks the brain as
    /// loaded.
    /// </summary>
    public bool _fakeBrain = false;

    public static bool _trackEverySpin = false;

    public static Shader _blendShader;
    public static Shader _premulShader;
    static Shader _premulHueShiftShader;
    static Shader _blendHueShiftShader;
    public static Shader _PremulHueShiftShader => _premulHueShiftShader;
    public static Shader _BlendHueShiftShader => _blendHueShiftShader;

    /// <summary>
    /// Looks up four tk2d vertex-color shaders by name and keeps them in statics; Shader.Find gives
    /// null for a shader that is not in the build.
    /// </summary>
    static void FindShaders()
    {
        //Jump into cache
        _blendShader = Shader.Find("tk2d/BlendVertexColor");
        _premulShader = Shader.Find("tk2d/PremulVertexColor");
        _premulHueShiftShader = Shader.Find("tk2d/PremulVertexColorHueShift");
        _blendHueShiftShader = Shader.Find("tk2d/BlendVertexColorHueShift");
    }

    /// <summary>
    /// Coroutine that starts a CUDLR server on go if none is enabled. It makes up to 10 attempts,
    /// after an optional delay.
    /// </summary>
    public static IEnumerator SetupCudlr(float delay, GameObject go)
    {
        if (!CUDLR.Server.Enabled)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            int retries = 0;
            while (retries < 10 && !CUDLR.Server.Enabled)
            {
                retries++;
                yield return 1;
                // Each attempt adds a server component and then gives it one second to report
                // Enabled before trying a new port.
                go.AddComponent<CUDLR.Server>();
                yield return new WaitForSeconds(1f);
                if (CUDLR.Server.Enabled)
                    break;

                ZENLANIX.Debug.LogWarning(string.Format("Error: CUDLR couldn't start on port {0}, so trying a new random port.", CUDLR.Server.Port));
                // The integer overload of Random.Range excludes its upper bound, so the port falls
                // in 55000 to 55999.
                CUDLR.Server.Port = UnityEngine.Random.Range(55000, 56000);
            }

            if (CUDLR.Server.Enabled)
                ZENLANIX.Debug.Log("CUDLR: Started!");
            else
                ZENLANIX.Debug.LogWarning("Error: CUDLR couldn't start!");
        }

        // Logs the address even when startup failed or the server was already running.
        ZENLANIX.Debug.Log(string.Format("CUDLR IP: {0}:{1}", Network.player.ipAddress, CUDLR.Server.Port));
        yield return 1;
    }

    public static bool _fullyLoaded = false;
    /// <summary>
    /// _gotSaveTime is the reference point for TimeSinceFullyLoaded.
    /// </summary>
    public static float _lbcAwakeTime;  //The time when LoadingBarController was awake (very early...)
    public static float _assetsLoadedTime;
    public static float _gotSaveTime;
    public static float _gotPromosTime;
    public static float _billingSupportedTime;

    /// <summary>
    /// Assigned in Awake, so the most recently awoken Brain becomes the instance.
    /// </summary>
    public static Brain instance = null;
    void Awake()
    {
        instance = this;

        // The sum is computed as a long and cast to int, which keeps only the low 32 bits as the
        // seed.
        int seed = HelperMethods.DeviceId.GetHashCode();
        long now = DateTime.UtcNow.Ticks;
        _rnd = new UnityRandom((int)(seed + now + 154 + 1));

        //Pick our hacking obfuscation routine crypto keys using common numbers
        CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble.SetNewCryptoKey((long)_rnd._rand.NextDouble());
        CodeStage.AntiCheat.ObscuredTypes.ObscuredLong.SetNewCryptoKey((long)_rnd._rand.NextDouble());
        CodeStage.AntiCheat.ObscuredTypes.ObscuredULong.SetNewCryptoKey((ulong)_rnd._rand.NextDouble());
        CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat.SetNewCryptoKey(_rnd._rand.Next());
        CodeStage.AntiCheat.ObscuredTypes.ObscuredInt.SetNewCryptoKey(_rnd._rand.Next());
        // The string key is the text of one _rnd value, so all six anti-cheat keys change on every
        // launch.
        CodeStage.AntiCheat.ObscuredTypes.ObscuredString.SetNewCryptoKey(_rnd.Value().ToString());

        FCSymbolMask.CacheShaderProperties();

        // Awake starts with the disabled physics timing; nothing else here switches to the enabled
        // values.
        Application.targetFrameRate = Brain.CURRENT_TARGET_FPS;
        Time.maximumDeltaTime = PHYSICS_MAXDELTA_DISABLED;
        Time.fixedDeltaTime = PHYSICS_TIMESTEP_DISABLED;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
    }
    /// <summary>
    /// Only the tween setup at the end is guarded. Everything before the _awake/_loaded check runs
    /// on each call, including starting the IAP tick coroutine and creating new manager
    /// GameObjects.
    /// </summary>
    public void Init()
    {
        FindShaders();

        CollectMemoryStats(true);
        
        StartCoroutine(PendingIapTrackingEventsTick());

        // The constructors receive this Brain; Init does not keep their results itself.
        new VipManagerModel(this);
        new LevelUpModel(this);

        //TournamentDataManager
        GameObject g = new GameObject("Tournament Manager");
        _tdm = g.AddComponent<TournamentDataManager>();
        // Clones a prefab held by GameLoadingManager.instance, so that manager must already exist
        // when Init runs.
        _rsm = GameObject.Instantiate<ReelSpinManager>(GameLoadingManager.instance._reelSpinManager);
        _rsm.gameObject.AddComponent<ReelManagerView>();

        GameObject questManager = new GameObject("Quest Manager");
        _qm = questManager.AddComponent<QuestManager>();

        _normalizePixelFactor = new Vector2((1024f / Screen.width), (768f / Screen.height)); //normalize this baby
        _scaleFactor = 2;
        _normalizeFactor = 1f;
        tk2dSystem.CurrentPlatform = _scaleFactor.ToString() + "x";

        // Returns when Init has already run once or Start has already marked the brain as loaded.
        if (_awake || _loaded == true)
            return;

        _awake = true;

        // Sets tween defaults once: ease-in-out cubic easing, updates on the regular Update loop,
        // and the overwrite manager enabled.
        HOTween.Init(false, false, true);
        HOTween.defEaseType = Holoville.HOTween.EaseType.EaseInOutCubic;
        HOTween.defUpdateType = Holoville.HOTween.UpdateType.Update;
        HOTween.EnableOverwriteManager(true);        
    }
	void Start()
	{
	    if (!_fakeBrain)
	    {
		    GetScreenSize();	        

		    Prime31.EtceteraAndroidManager.askForReviewWillOpenMarketEvent += AskForReviewYes;
		    Prime31.EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClickedEvent;
		    Prime31.EtceteraAndroidManager.alertCancelledEvent += AlertCancelledEvent;
        }
        // Set even for a fake brain, which lets FullyLoaded and Update proceed.
        _loaded = true;

    }
    /// <summary>
    /// Matches exactly two resolution and dpi combinations. It relies on _origScreenWidth and
    /// _origScreenHeight being filled in before the call.
    /// </summary>
    static bool IsHalfRenderSizeDevice()
    {
        if ((_origScreenWidth == 1024) && (_origScreenHeight == 600) && (Screen.dpi == 168))
        {
            return true;
        }

        if ((_origScreenWidth == 1280) && (_origScreenHeight == 800) && (Screen.dpi == 213))
        {
            return true;
        }

        return false;
    }
    static bool IsSlowDevice()
    {
        return false;
    }
    /// <summary>
    /// SystemInfo.systemMemorySize is in megabytes, so devices reporting 550 MB or less count as
    /// low-memory.
    /// </summary>
    static bool IsLowMemoryDevice()
    {
        int systemMemorySize = SystemInfo.systemMemorySize;
        bool isLowMemoryDevice = systemMemorySize <= 550;

        return isLowMemoryDevice;
    }
    /// <summary>
    /// Reads the "sd" preference. A value of 0 means unset and is stored as 1 and saved, so a first
    /// run always takes the half-resolution path. Any other value changes nothing unless force is
    /// set, and then it restores full resolution at quality level 0.
    /// </summary>
    public static void SetDevicePerfState(bool force, bool doResolution = true, bool doQualitySetting = true)
    {
        int sd = PlayerPrefs.GetInt("sd", 0);
        if (sd == 0)
        {
            sd = 1;
            PlayerPrefs.SetInt("sd", sd);
            PlayerPrefs.Save();
        }

        int screenHeight = _origScreenHeight;

        if (sd == 1)
        {
            ZENLANIX.Debug.Log("SetDevicePerfState: sd=" + sd + ", setting SD");
            _slowDevice = true;
            if (doResolution)
            {
                // Integer division rounds odd sizes down; 2048x1536 becomes 1024x768 and 1081 rows
                // become 540.
                Screen.SetResolution(_origScreenWidth / 2, _origScreenHeight / 2, true);
            }
            if (doQualitySetting)
            {
                QualitySettings.SetQualityLevel(3, true);
            }
            // Paylines are sized for the halved height; on the other paths screenHeight stays at
            // the original height.
            screenHeight = _origScreenHeight / 2;
        }
        else if (force)
        {
            ZENLANIX.Debug.Log("SetDevicePerfState: sd=" + sd + ", setting HD");
            _slowDevice = false;
            if (doResolution)
            {
                Screen.SetResolution(_origScreenWidth, _origScreenHeight, true);
            }
            if (doQualitySetting)
            {
                QualitySettings.SetQualityLevel(0, true);
            }
        }

        //Update the paylines to use new pixel size
        if (PaylineController.instance != null)
            PaylineController.instance.UpdatePaylineSize(screenHeight);
    }
    /// <summary>
    /// Uses the tk2d UI camera extents and always divides the longer side by the shorter, so
    /// orientation does not matter. For example, 1136x640 gives 1.775, which is widescreen, a
    /// middle of 420 and a multiplier of 1.
    /// </summary>
    public void GetScreenSize()
    {
        Rect screenExtents = CameraLocator.instance._uiTk2d.ScreenExtents;
        if (screenExtents.width > screenExtents.height)
        {
            _aspectRatio = screenExtents.width / screenExtents.height;
            _screenWidth = screenExtents.width;
            _realScreenHeight = Screen.height;
            _realScreenWidth = Screen.width;
        }
        else
        {
            // In portrait, the real width and height take Screen.height and Screen.width, so
            // _realScreenHeight always holds the shorter screen side.
            _aspectRatio = screenExtents.height / screenExtents.width;
            _screenWidth = screenExtents.height;
            _realScreenHeight = Screen.width;
            _realScreenWidth = Screen.height;
        }
        if (_aspectRatio >= ASPECT_RATIO_FOR_WIDESCREEN)
        {
            _widescreen = true;
            _slotMachineMiddle = 420f;
            _aspectRatioMultiplierToWidescreen = 1f;
        }
        else
        {
            _widescreen = false;
            _slotMachineMiddle = 512f;
            _aspectRatioMultiplierToWidescreen = _aspectRatio / ASPECT_RATIO_FOR_WIDESCREEN;
        }
    }
    public Action<string> _alertButtonClicked;
    /// <summary>
    /// Receives the Android alert button event and forwards the button text to _alertButtonClicked
    /// if one is set.
    /// </summary>
    void AlertButtonClickedEvent(string buttonText)
    {
        ZENLANIX.Debug.Log("Alert button clicked: " + buttonText);
        if (_alertButtonClicked != null)
        {
            _alertButtonClicked(buttonText);
        }
    }
    public Action _alertCancelled;
    void AlertCancelledEvent()
    {
        ZENLANIX.Debug.Log("Alert button cancelled");
        if (_alertCancelled != null)
        {
            _alertCancelled();
        }
    }
    /// <summary>
    /// Reads FullyLoaded every frame, which also triggers the one-time post-load work once
    /// everything is ready. It then instantiates the custom objects from GameSettings and logs the
    /// load timing.
    /// </summary>
    public IEnumerator CheckFullyLoaded()
    {
        while (!FullyLoaded)
        {
            yield return 1;
        }

        // GameSettings.instance itself is used without a null check; only its array is checked.
        if (GameSettings.instance._customGameObjects != null)
        {
            for (int i = 0, iend = GameSettings.instance._customGameObjects.Length; i < iend; i++)
            {
                GameObject go = GameSettings.instance._customGameObjects[i];
                GameObject.Instantiate(go);
            }
        }

        ZENLANIX.Debug.Log(string.Format("FULLY LOADED: time({0:N2}) realTime({1:N2}) frame({2:N0})", Time.time, Time.realtimeSinceStartup, Time.frameCount));
    }

    /// <summary>
    /// Measured from the time the save arrived, not from the moment _fullyLoaded became true.
    /// </summary>
    public static float TimeSinceFullyLoaded => Time.time - _gotSaveTime;

    /// <summary>
    /// Getter with side effects. Each read checks the singletons in order and returns false at the
    /// first one missing; the first read where all pass performs the post-load calls, and later
    /// reads return the cached true at once.
    /// </summary>
    public static bool FullyLoaded
    {
        get
        {
            if (_fullyLoaded == true)
                return true;

            if (instance == null)
                return false;

            if (UiManager.instance == null || UiManager.instance._loaded == false)
                return false;

            if (LobbyTopBar.instance == null)
                return false;

            if (GameLoadingManager._loaded == false)
                return false;

            if (ConsoleLog.instance == null)
                return false;

            if (DataPersister.instance == null || DataPersister.instance._loadedData == false || DataPersister.instance._data == null)
                return false;

            if (AudioPlayer.instance == null)
                return false;

            if (IapManager.instance == null)
                return false;

            if (instance._vipManagerModel == null)
                return false;

            if (SpewManager.instance == null)
                return false;

            if (FreeGiftManager.instance == null)
                return false;

            if (CreditBalance.instanceTotalCredits == null)
                return false;

            if (CreditBalance.instanceGems == null)
                return false;

            if (WindowManager.instance == null)
                return false;

            if (Brain.instance._xp == null)
                return false;

            if (_loaded == false)
                return false;

            // Set before the post-load calls, so any of them that read FullyLoaded again get true
            // instead of running this block a second time.
            _fullyLoaded = true;

            ZENLANIX.Debug.Log("Brain._fullyLoaded true");

            // Registers GotTuningData, which creates the secure RNG and runs the one-time manager
            // initialisation.
            TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);

            BrainForPausing.instance.AfterLoaded();
            IapManager.instance.AfterLoaded();
            BackgroundThemeDownloader.Start();
            CreditBalance.OnFullyLoaded();
            FlexibleUICamera.ForceUpdateAll();
            // Saves immediately once loading completes.
            DataPersister.instance.SaveData();

            BrainForPausing.instance.StartFpsTracking("Lobby", BrainForPausing.MachineFeature.None, 5f);

            return true;
        }
    }

    /// <summary>
    /// Each tuning-data delivery replaces the secure RNG; this throws if _lockSecureRndUsage is set
    /// at that moment.
    /// </summary>
    static void GotTuningData(TuningData tuningData)
    {
        Brain.instance._secureRnd = new UnityRandom(tuningData.rng);
        
        // The static _init flag makes the manager initialisation run on the first delivery only,
        // even when tuning data arrives again.
        if (!_init)
        {
            _init = true;
            TrackingEventManager.OnFullyLoaded();
            DailyChallengeManager.Init();
            SubscriptionManager.Init();

            DiceGameManager.Init();
        }
    }
    static bool _init = false;

    /// <summary>
    /// A player counts as a payer when at least one SKU is recorded; missing persisted data or a
    /// missing SKU list means not a payer.
    /// </summary>
    public bool IsPayer()
    {
        if (_pd == null || _pd.purchasedSkus == null)
            return false;

        return _pd.purchasedSkus.Count > 0;
    }
    /// <summary>
    /// Creates the collection on first use and stores it in the persisted data; returns null when
    /// there is no persisted data yet.
    /// </summary>
    public GenericKeyValueCollection GetGenericKeyValueCollection()
    {
        if (_pd == null)
            return null;

        if (_pd.genericKeyValueCollection == null)
            _pd.genericKeyValueCollection = new GenericKeyValueCollection();

        return _pd.genericKeyValueCollection;
    }
    /// <summary>
    /// Centre of the 1024x768 reference space, regardless of the real screen size.
    /// </summary>
    public static Vector3 GetMiddleScreenPosition()
    {
        return new Vector3(512f, 384f, 0f);
    }

    void LateUpdate()
    {

    }
    /// <summary>
    /// Reads the _fullyLoaded field rather than the property, so Update never triggers the
    /// load-completion work itself.
    /// </summary>
    void Update()
    {
        if (!_loaded)
            return;

        if (!_fullyLoaded)
            return;


        // Escape is handled in priority order: first it reveals a hidden debug HUD, then it is
        // ignored during UI transitions or loading, and otherwise it navigates back.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (DebugButtonsHandler._visibleHud == false)
            {
                DebugButtonsHandler.SetHudVisible(true);
            }
            else if ((UiManager.instance != null) && UiManager.instance._inStateTransition)
            {
                ZENLANIX.Debug.Log("Brain.Update.BackButton: UiManager._inStateTransition");
            }
            else if (WindowManager.instance.IsLoadingState())
            {
                ZENLANIX.Debug.Log("Brain.Update.BackButton: WindowManager.instance.IsLoadingState()");
            }
            else if (UiManager.instance != null)
            {
                ZENLANIX.Debug.Log("Brain.Update.BackButton: UiManager.GoBack");
                UiManager.instance.GoBack(false, true);
            }//Go Back if need be
            else
            {
                ZENLANIX.Debug.Log("Brain.Update.BackButton: UiManager is null");
            }
        }

        // Hitting space allows you to start spinning via spacebar.
        if (Input.GetKeyUp(KeyCode.Space))
        {
            // Space spins only in the slot-machine state and only when the machine object is
            // active in the hierarchy.
            if (UiManager.instance != null && UiManager.instance._state == UiState.SlotMachine)
            {
                if (SlotMachine.instance != null)
                {
                    if (SlotMachine.instance.gameObject != null)
                    {
                        if (SlotMachine.instance.gameObject.activeInHierarchy)
                        {
                            UiManager.instance.SpinReels();
                        }
                    }
                }
            }
        }

        // Periodic saves pause while a stats run is active. Because _nextSaveTime starts at 0, the
        // first fully loaded frame saves, and later saves follow every 120 seconds unless SaveSoon
        // moves the time.
        if (!DebugGameplayTracker.StatsRun(true))
        {
            const float MIN_SAVE_SECONDS = 2 * 60;
            if (Time.realtimeSinceStartup >= _nextSaveTime)
            {
                _nextSaveTime = Time.realtimeSinceStartup + MIN_SAVE_SECONDS;
                DataPersister.instance.SaveData();
            }
        }

        // The persister is updated every frame after loading, whether or not a save is due.
        DataPersister.instance.Update();
    }

    /// <summary>
    /// Logs the current memory summary; the startup flag does not change the output.
    /// </summary>
    public void CollectMemoryStats(bool startup = false)
    {
        ZENLANIX.Debug.Log(string.Format("Memory startup stats: {0}", GetMemoryDebugMessage()));
    }
    public string GetMemoryDebugMessage()
    {
        // Falls back to 0 warnings when DataPersister does not exist yet, which can be the case
        // during Init.
        int mw = DataPersister.instance != null ? DataPersister.instance._log.memoryWarnings : 0;
        return string.Format("warnings={0:N0}, secondsSinceGameStart={1:N0}, systemMemorySize={2:N0}", mw, Time.realtimeSinceStartup, SystemInfo.systemMemorySize);
    }
    float[] _startMemory = new float[3];
    float[] _currentMemory = new float[3];
    /// <summary>
    /// Waits until _resetMemoryWarningTime passes. Because ReceivedMemoryWarning keeps moving that
    /// time 30 seconds ahead, the loop waits again after each new warning; warnings at t=10 and
    /// t=25 give a reset at t=55.
    /// </summary>
    IEnumerator ResetMemoryWarning()
    {
        // While set, ReceivedMemoryWarning starts no second reset coroutine.
        _memoryReset = true;
        while (_resetMemoryWarningTime > 0f && _resetMemoryWarningTime > Time.time)
        {
            yield return new WaitForSeconds(_resetMemoryWarningTime - Time.time);
        }
        if (Time.time >= _resetMemoryWarningTime)
        {
            ZENLANIX.Debug.Log("ResetMemoryWarning: reset.");
            DataPersister.instance._log.memoryWarnings = 0;
        }
        _memoryReset = false;
    }
    bool _memoryReset = false;

    float _nextMemoryWarning = 0f;
    float _resetMemoryWarningTime = 0f;
    /// <summary>
    /// Ignored until fully loaded. Each warning raises the counter and unloads UI assets, but
    /// logging, analytics and console clearing happen at most once every 30 seconds.
    /// </summary>
    public void ReceivedMemoryWarning(string message)
    {
        if (!FullyLoaded)
            return;

        DataPersister.instance._log.memoryWarnings++;


        // Moves the counter reset 30 seconds past this latest warning.
        _resetMemoryWarningTime = Time.time + 30f;
        if (!_memoryReset)
        {
            StartCoroutine(ResetMemoryWarning());
        }

        UiManager.instance.UnloadAssets(0, false);
        if (Time.time < _nextMemoryWarning)
        {
            ZENLANIX.Debug.Log("ReceivedMemoryWarning: need to wait");
            return;
        }

        // Warnings arriving before this time only unload assets and return early.
        _nextMemoryWarning = Time.time + 30.0f;

        CollectMemoryStats();
        string m = null;

        string memStatsMessage = GetMemoryDebugMessage();
        m = String.Format("ReceivedMemoryWarning !!!!!!!!!!!!!!!: {0}", memStatsMessage);
        ZENLANIX.Debug.LogWarning(m);

        //Track it in analytics
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.warning)
        {
            sub1 = TrackingEventSub1.memory_warning,
            cnt = DataPersister.instance._log.memoryWarnings,
            txt_val = memStatsMessage,
            val = _currentMemory[1] - _startMemory[1]
        }, true);
        ConsoleLog.instance.Clear();
    }

    static Action<TuningData> dqd;
    void AskForReviewYes()
    {
    }
    /// <summary>
    /// The dialog is suppressed only while a full-screen window is open and either a coin spew is
    /// showing or the slot machine is spinning or finishing a spin.
    /// </summary>
    public void ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState dialogState, string internalError, System.Action onOneButtonCb = null, string oneButtonText = null, string genericError = null, string customTitle = null, bool stillShowTopBar = false, bool closeFromBlack = false)
    {
        ZENLANIX.Debug.Log("ShowDownloadingAndErrorDialog: " + dialogState + ", " + internalError);

        if (UiManager.instance != null && UiManager.instance._currentFullScreenWindow != null)
        {
            if (SpewManager.instance != null && SpewManager.instance.Shown())
                return;

            if (SlotMachine.instance != null && SlotMachine.instance.IsSpinningOrEndOfSpin)
                return;
        }

        DownloadingAndErrorDialog.ShowDialog(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, closeFromBlack);
    }
    public void ShowGenericErrorMessage(string txt, System.Action cb = null, string buttonText = "Retry")
    {
        // Passes the text as both the internal and the generic error, with no custom title.
        ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.GenericError, txt, cb, buttonText, txt, null, false, false);
    }
    public void ShowGenericInfoMessage(string txt, System.Action cb = null, string buttonText = "OK", string customTitle = "TWDSlots", bool stillShowTopBar = false)
    {
        // Passes closeFromBlack as true, unlike the error variant.
        ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.Info, txt, cb, buttonText, txt, customTitle, stillShowTopBar, true);
    }

    Coroutine _iapStoreWaiter;
    Coroutine _iapQueryInvWaiter;
    Coroutine _iapFailWaiter;

    public void CancelIapFailWaiter()
    {
        if (_iapFailWaiter != null)
        {
            StopCoroutine(_iapFailWaiter);
        }
    }
    /// <summary>
    /// Cancels any pending fail waiter first, so only the newest error is reported.
    /// </summary>
    public void RunIapFailWaiter(string error)
    {
        CancelIapFailWaiter();
        _iapFailWaiter = StartCoroutine(IapFailWaiter(error));
    }
    /// <summary>
    /// After two seconds, passes the error to IapManager.
    /// </summary>
    IEnumerator IapFailWaiter(string error)
    {
        yield return new WaitForSeconds(2f);
        IapManager.instance.AfterFailWait(error);
    }
    public void CancelIapQueryInventoryWaiter()
    {
        if (_iapQueryInvWaiter != null)
        {
            StopCoroutine(_iapQueryInvWaiter);
        }
    }
    /// <summary>
    /// Restarts the 30-second timeout; calling CancelIapQueryInventoryWaiter before it fires
    /// prevents the failure report.
    /// </summary>
    public void RunIapQueryInventoryWaiter()
    {
        CancelIapQueryInventoryWaiter();
        _iapQueryInvWaiter = StartCoroutine(IapQueryInventoryWaiter());
    }
    IEnumerator IapQueryInventoryWaiter()
    {
        yield return new WaitForSeconds(30f);
        // Reports an initialisation failure when the inventory query does not finish in time.
        IapManager.instance.OnInitializeFailed("Query Inventory timeout.");
    }

    public void CancelIapStoreWaiter()
    {
    }
    public void RunIapStoreWaiter()
    {
    }

    /// <summary>
    /// Realtime at or after which Update saves next; Update and SaveSoon both write it.
    /// </summary>
    float _nextSaveTime;

    const float MIN_SAVE_SECONDS = 120.0f;
    const float FAST_SAVE_DELAY = 0.25f;

    /// <summary>
    /// Runs once, 330 seconds after Init, to clear old stored purchase-tracking events.
    /// </summary>
    IEnumerator PendingIapTrackingEventsTick()
    {
        yield return new WaitForSeconds(330f);
        PurchaseTrackingEventStorageManager.PurchaseTracking_ClearOld();
    }

    /// <summary>
    /// Starts the coroutine by its string name so that StopCoroutine with the same name can end an
    /// earlier run before the restart.
    /// </summary>
    public void RunSetPromoWaitForBilling(PromoResponse promo)
    {
        StopCoroutine("SetPromoWaitForBilling");
        StartCoroutine("SetPromoWaitForBilling", promo);
    }

    IEnumerator SetPromoWaitForBilling(PromoResponse promo)
    {
        yield return 0;
    }

    /// <summary>
    /// Checks the condition once per frame and calls function as soon as it holds, in the same step
    /// if it is already true; function is not null-checked here.
    /// </summary>
    public static IEnumerator CallAfterCondition(Action function, Func<bool> condition)
    {
        while (!condition())
        {
            yield return null;
        }
        function();
    }
    /// <summary>
    /// Waits the delay and then calls function, skipping the call when function is null.
    /// </summary>
    public static IEnumerator CallWithDelay(Action function, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (function != null)
        {
            function();
        }
    }

    /// <summary>
    /// Moves the next local save to just after the server's next save. If the server save is 0.1
    /// seconds away, the local save runs in 0.25 seconds; if it is 10 seconds away, in 10.25
    /// seconds. The value is overwritten either way, so it can also move a sooner save later.
    /// </summary>
    internal void SaveSoon()
    {
        float secondsUntilNextServerSave = DataPersister.instance.SecondsUntilNextServerSave();
        if (secondsUntilNextServerSave <= FAST_SAVE_DELAY)
        {
            _nextSaveTime = Time.realtimeSinceStartup + FAST_SAVE_DELAY;
        }
        else
        {
            _nextSaveTime = Time.realtimeSinceStartup + secondsUntilNextServerSave + FAST_SAVE_DELAY;
        }
    }
}
