/*
 * Runs one slot machine theme as a Unity component. It loads and unloads the theme's objects,
 * keeps the bet index in step with the bet credit display and the save, and drives each spin from
 * the spin button to the end of the spin. A spin passes the gate checks in SpinReels, then
 * SpinReelsRoutine pays and starts the reels. ReelHasStopped counts the reels down, and
 * ReelsHaveStoppedCor hands off to SlotMachineFlow and then calls TrySpinAgain to chain auto, free
 * or special spins. Bet, coin and free spin counts live in the model held in _model, while this
 * class keeps view-side flags such as _isHandlingEndOfSpin, _isStarting and _isStopping that block
 * re-entry. Theme code hooks in through events and through sets of coroutine factories that the
 * blocking emitters run one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using static EventFlow;

/// <summary>
/// Unity makes sure this object has a UiManagerSlotMachine, but the instance this class works with
/// through _uiManagerSlotMachine is the one SetupForTheme finds on an instantiated extra.
/// </summary>
[RequireComponent(typeof(UiManagerSlotMachine))]
public class SlotMachine : MonoBehaviour
{
    /// <summary>
    /// Parent of the reels. MoveReels positions it relative to _originalReelsPos, which Start
    /// captures and MoveReels can re-save.
    /// </summary>
    public Transform _reelsHolder;
    private Vector3 _originalReelsPos;
    public Animator _reelHolderAnimator;

    [HeaderAttribute("Components")]
    public SymbolCollectionManager _symbolCollectionManagerPrefab;

    public SymbolLandAnimation _symbolLandAnimationPrefab;
    public RegularWinMessages _regularWinMessagesPrefab;

    /// <summary>
    /// Cleared in BeforeDisable so a theme unlock seen on one visit is not carried into the next.
    /// </summary>
    public SlotMachineLobbyConfig _themeUnlocked;

    /// <summary>
    /// Instances of the theme's extra prefabs, created by SetupForTheme and destroyed by
    /// UnloadSlotMachine. UnloadSlotMachine then nulls the array, so it relies on SetupForTheme
    /// having run first.
    /// </summary>
    private GameObject[] _extras;

    public State _state { get; private set; }

    /// <summary>
    /// True only while the state is MinigGame. Entering or leaving a bonus game is therefore just a
    /// ChangeState call.
    /// </summary>
    public bool _inBonusGame
    {
        get { return _state == State.MinigGame; }
    }

    /// <summary>
    /// Plain assignment with no event or validation. Callers choose every transition, and
    /// ReelsHaveStoppedCor uses this to return to Idle.
    /// </summary>
    public void ChangeState(State newState)
    {
        _state = newState;
    }

    public bool _gotBigWin { get; private set; }
    public bool _allowAutoSpin = true;
    public bool _allowForceStop = true;
    public bool _bigWinBannerClosed { get; private set; }
    /// <summary>
    /// Starts as "Lobby", so the first theme entered always counts as a machine change in
    /// SlotMachineIsEntered and records "Lobby" as the previous machine.
    /// </summary>
    private string _lastThemeId = "Lobby";
    public float _delayNoWin;
    public const float NO_WIN_AUTOSPIN_DELAY = 0.5f;
    /// <summary>
    /// Static and set in Awake to the same value as _paylineAnimTime, so every machine instance
    /// shares the latest configured payline animation time.
    /// </summary>
    public static float _additionalAutospinDelay;
    public float _delayBeforeAnyWin = 0.25f;
    public static float _paylineAnimTime;
    public const float _defaultSpinDelay = 0.5f;
    public const float _winAutoSpinDelay = 2.5f;
    public const float _bigWinSpinDelay = 2.5f;

    [HideInInspector] public int _bonusGameNumFreeSpins;
    [HideInInspector] public int _bonusGameFreeSpins;
    [HideInInspector] public int _bonusGameFreeSpinsDone;
    [HideInInspector] public bool _doneFreeSpinning;
    [HideInInspector] public int _totalFreeSpins;
    /// <summary>
    /// Stamped with Time.time in SpinReelsRoutine just before the spin lockout wait.
    /// </summary>
    [HideInInspector] public float _spinStartTime;
    [HideInInspector] public double _lastFreeSpinPayout;
    /// <summary>
    /// WonFreeSpins needs this to be zero and WonMoreFreeSpins needs it above zero, so it is the
    /// value that tells a first trigger apart from a retrigger.
    /// </summary>
    [HideInInspector] public int _prevNumFreeSpins;
    private Transform _currentFreeSpinEffect;
    public SpinResultSummary _lastSpinResultSummary;
    /// <summary>
    /// Unlike _lastSpinResultSummary, this is replaced only when a spin paid something, so it keeps
    /// the last winning spin across later losing spins.
    /// </summary>
    public SpinResultSummary _lastWinResultSummary;
    public List<PaylineResult> _lastPaylineResults;
    [HideInInspector] public double _bonusGameWinnings;
    private bool _showCongratsAfterBonus;
    [HideInInspector] public bool _stoppedAnimatingSymbols;
    /// <summary>
    /// While above zero, SpinReelsRoutine waits frame by frame after paying for the spin and before
    /// the board is generated. LoadSlotMachine resets it to zero.
    /// </summary>
    [HideInInspector] public int _spinLockout;
    public bool _introPlaying;
    [HideInInspector] public bool _loaded;
    [HideInInspector] public bool _themeLoaded;
    [HideInInspector] public Transform _spewCoinsTransform;
    [HideInInspector] public TripleJackpotSymbolEffect _tripleJackpotEffect;

    public SpinTracking _spinTracking = new SpinTracking();

    /// <summary>
    /// Null whenever the model has no theme config. Callers such as SaveData check emptiness before
    /// using it as a dictionary key.
    /// </summary>
    public string _themeId
    {
        get { return _themeConfig == null ? null : _themeConfig._id; }
    }

    public event System.Action<bool> _OnSetChildRendering;

    /// <summary>
    /// Shows or hides the lobby top bar, each object in _renderingChildren (the UI manager and,
    /// when present, the theme-specific object added in LoadSlotMachine), and the reel holder
    /// animator's object. Subscribers are told in between so theme code can follow along.
    /// </summary>
    public void SetChildRendering(bool status)
    {
        ZENLANIX.Debug.Log("SlotMachine.SetChildRendering status: " + status);
        LobbyTopBar.instance.gameObject.SetActive(status);
        for (int i = 0, iLen = _renderingChildren.Count; i < iLen; i++)
        {
            _renderingChildren[i].SetActive(status);
        }
        if (_OnSetChildRendering != null)
            _OnSetChildRendering(status);

        if (_reelHolderAnimator != null)
            _reelHolderAnimator.gameObject.SetActive(status);
    }

    public event System.Action<List<PaylineResult>> OnBeforeSpinResultCalculation;
    public event System.Action<List<PaylineResult>, SpinResultSummary> OnPostProcessSpinResults;
    public event System.Action<List<PaylineResult>, SpinResultSummary> OnAfterSpinResultCalculation;
    /// <summary>
    /// Asked through EmitShouldStartMinigame. With no subscriber the answer is true. With several,
    /// a multicast Func returns only the last handler's value.
    /// </summary>
    public event System.Func<bool> ShouldStartMinigame;
    public event System.Action<int> OnStartFreeSpins;
    public event System.Action<int> OnRetriggerFreeSpins;
    public event System.Action OnBeforeCreditsAssign;
    public event System.Action<FullSpinData> OnStartFreeSpinsBlockingSimulator;
    /// <summary>
    /// These hooks are plain delegates, not events. Where this class reads them, a null hook means
    /// the default behaviour (play the sound or make the effect).
    /// </summary>
    public System.Func<bool> ShouldPlayFreeSpinsWinAccent;
    public System.Func<bool> ShouldPlayBonusGameWinAccent;
    public System.Func<SymbolValue, bool> ShouldPlayDefaultSymbolStopSounds;
    public System.Func<bool> ShouldPlayWinLineWhooshSound;
    public System.Func<bool> ShouldUseDefaultFreeSpinsEffect;
    /// <summary>
    /// A HashSet keeps the same factory from being added twice. EmitOnStartFreeSpinsBlocking and
    /// HandleFreeSpins run each one to completion in turn, in the set's enumeration order.
    /// </summary>
    public System.Collections.Generic.HashSet<System.Func<int, IEnumerator>> OnStartFreeSpinsBlocking;
    public System.Action<int> OnReelSuspense;

    /// <summary>
    /// Removing before adding keeps one subscription even if a caller registers twice. If free
    /// spins are already pending, the callback fires at once with the remaining count, so late
    /// subscribers still see a round in progress.
    /// </summary>
    public void AddStartFreeSpinsCallback(System.Action<int> callback)
    {
        if (callback != null)
        {
            OnStartFreeSpins -= callback;
            OnStartFreeSpins += callback;
            if (_model._numFreeSpins > 0)
                callback(_model._numFreeSpins);
        }
    }

    public event System.Action<double> OnEndFreeSpins;
    public event System.Action OnBetChange;
    public event System.Action<double> OnBeforeFreeSpinsSummary;
    public event System.Action<double> OnAfterFreeSpinsSummary;
    public event System.Action<MiniGameBase, TreasurePrize, bool> OnEndMinigame;
    public event System.Action OnResetForSpin;
    public event System.Action OnBeforeSpinReels;
    /// <summary>
    /// Sets of coroutine factories that the matching Emit...Blocking methods run in sequence, each
    /// waiting for the previous one. Awake creates them, so adding to them before Awake fails.
    /// </summary>
    public System.Collections.Generic.HashSet<System.Func<IEnumerator>> OnReelsStopBlocking;
    public System.Collections.Generic.HashSet<System.Func<IEnumerator>> OnAfterShowPaylineResultsBlocking;
    public System.Collections.Generic.HashSet<System.Func<IEnumerator>> OnBeforeShowPaylineResultsBlocking;
    public System.Collections.Generic.HashSet<System.Func<IEnumerator>> OnBeforeSpinReelsBlocking;
    public event System.Action OnSpinStart;
    public event System.Action OnSpinStarted;
    public event System.Action OnBeforePileSpew;
    public event System.Action<int> OnReelStop;
    public event System.Action<int> OnReelStopLate;
    public event System.Action OnBeforeReelsStopped;
    public event System.Action OnReelsStopped;
    public event System.Action OnPayout;
    public event System.Action OnBeforeDisable;

    public event System.Action OnEarlyLoad;
    public event System.Action<SlotMachineThemeConfig> OnLoad;
    public event System.Action OnNowPlayIntro;
    public event System.Action OnIntroComplete;
    public event System.Action OnWillHideLoadingScreen;

    public event System.Action OnBeforeShowPaylineResults;
    public event System.Action OnShowPaylineResults;
    /// <summary>
    /// A single optional coroutine factory. EmitCheckQuestCompleteBlocking starts it and waits when
    /// it is set.
    /// </summary>
    public System.Func<IEnumerator> CheckQuestCompleteBlocking;
    public event System.Action<EventFlow.Arg> OnCustomFlowEvent;
    public event System.Action<PaylineSymbolPositions, PaylineController.PaylineAnimationState, int> OnPaylineAnimate;

    /// <summary>
    /// Relays payline animation steps from outside callers to subscribers. It does nothing when
    /// there are none.
    /// </summary>
    public void EmitOnPaylineAnimate(PaylineSymbolPositions payline, PaylineController.PaylineAnimationState state, int index)
    {
        if (OnPaylineAnimate != null)
            OnPaylineAnimate(payline, state, index);
    }
    public System.Action CheckQuestCompleteBankroll;
    public event System.Action<double> OnBetAmountChange;
    public event System.Action OnBeforeEndOfSpinSequence;
    public event System.Action OnEndOfSpinSequenceDone;
    public event System.Action onBigWinSequenceDone;
    public event System.Action OnMaxBet;
    public event System.Action OnBeforeFreeSpinsCountUp;
    public event System.Action<UiManagerSlotMachine> OnLoadUi;
    public event System.Action<UiManagerSlotMachine> OnUnloadUi;

    public bool _creditBalanceDebug = false;
    /// <summary>
    /// Filled lazily by ShouldShowIntro and kept only in memory, so the once-per-theme intro rule
    /// resets each time this component is created.
    /// </summary>
    private List<string> _introShownThemes;

    ////////////////////////////////////////////////////////////////////////////////////

    public SlotMachineModel _model { get; set; }
    /// <summary>
    /// Cached in Awake so other code avoids repeated transform and gameObject lookups.
    /// </summary>
    public Transform _t { get; private set; }
    public GameObject _go { get; private set; }
    public GameObject _themeSpecificUIObject { get; set; }
    /// <summary>
    /// Read through the model, so a null _model makes this and _themeId fail. Changing theme means
    /// changing the model's config.
    /// </summary>
    public SlotMachineThemeConfig _themeConfig { get { return _model._themeConfig; } }
    public UiManagerSlotMachine _uiManagerSlotMachine { get; set; }
    public SlotMachineSpinResolverModel _spinResolver { get; set; }
    public SymbolCollectionManager _symbolCollectionManager { get; set; }
    public FCMusicClip _music { get; set; }
    public AudioSource _reelSpinSoundSource { get; set; }
    public float _processingDelay { get; set; }
    public float _freeSpinsDelay { get; set; }
    public float _freeSpinsBannerShowDelay { get; set; }

    private GameSettings _gameSettings;
    public BigWinText _bigWin;

    [HideInInspector]
    public CallAfterDelayObj _callAfterDelay;
    /// <summary>
    /// Set in both Awake and OnEnable, so the most recently enabled machine is the one other
    /// systems reach.
    /// </summary>
    public static SlotMachine instance;

    /// <summary>
    /// Frame on which Update forces a garbage collection. SpinReelsRoutine sets it ten frames ahead
    /// on every tenth paid spin.
    /// </summary>
    private int _gcFrame = 0;

    public bool _doThousandSpinSimulations { get; set; }
    public int _numberOfSimulations { get; set; }
    public bool _didSpin { get; set; }
    /// <summary>
    /// Set while SpinReelsRoutine waits on _spinLockout. SpinReels refuses new spins while it is
    /// set, so taps during the wait do not start a second routine.
    /// </summary>
    public bool _isWaitingToSpinFromLockout { get; set; }
    public bool _isSpinning { get { return _state == State.Spinning; } }
    /// <summary>
    /// Cleared at the end of ReelsHaveStoppedCor, in OnEnable and in StopTest. While set, SpinReels
    /// and ShouldSpinAgain both refuse to spin.
    /// </summary>
    public bool _isHandlingEndOfSpin { get; set; }
    /// <summary>
    /// While set, ShouldSpinAgain returns true even after a quick stop. The failing paths in
    /// SpinReelsRoutine (out of coins, credit mismatch) clear it.
    /// </summary>
    public bool _triedToSpin { get; set; }
    public bool _isStopping { get; set; }
    public bool _isStarting { get; set; }
    /// <summary>
    /// Set by DoQuickStop when a stop is asked for while the spin is still starting.
    /// SpinReelsRoutine honours it once the reels are running, if force stop is allowed.
    /// </summary>
    public bool _shouldStopAfterStart { get; set; }
    /// <summary>
    /// Set to the reel count before the reels spin and decremented by ReelHasStopped. Reaching zero
    /// starts the end of the spin.
    /// </summary>
    public int _numReelsSpinning { get; set; }
    public bool _isAutoSpinning { get; set; }
    public bool _didQuickStop { get; set; }
    /// <summary>
    /// When both are set, ShouldSpinAgain does not treat the quick stop as a reason to pause
    /// autospin.
    /// </summary>
    public bool _forcedQuickStop { get; set; }
    /// <summary>
    /// The running PileCor, kept so ShowCoinPile can stop the previous pile before starting a new
    /// one. PileCor clears it on every exit.
    /// </summary>
    private IEnumerator _pileCor;
    public bool _editReelMode { get; set; }
    public bool _inFreeSpinModeVfx = false;
    public bool _inFreeSpinModeOrWonFreeSpins = false;
    /// <summary>
    /// Non-null while the out-of-coins coroutine runs. DoOutOfCoins returns early in that case so
    /// the flow cannot stack.
    /// </summary>
    private Coroutine _oocCor;
    private bool _showedPromoOrCoinStorePrev = false; // Show a promo or sale first on out of coins instead of the coinstore
    /// <summary>
    /// Earliest UTC time the out-of-coins save and tracking event may run again. OutOfCoinsCor
    /// pushes it one minute ahead each time it fires.
    /// </summary>
    private System.DateTime _oocEventLimiter = System.DateTime.MinValue;
    public int _scatterWinCount { get { return _model._scatterWinCount; } }
    public bool _inFreeSpinsStartScreen { get; private set; }

    public RegularWinMessages _regularWinMessages { get; private set; }

    /// <summary>
    /// Checked in order by DoOutOfCoins. The first callback that returns true cancels the whole
    /// out-of-coins flow.
    /// </summary>
    public List<System.Func<bool>> _shouldBlockOocFlow = new List<System.Func<bool>>();

    public System.Action OnBeforeSimulatorSpinStart;
    [HideInInspector] public bool _simulatorRunning;
    [HideInInspector] public bool _simulatorAllRunning;
    [HideInInspector] public bool _gameplaySimulator;

    /// <summary>
    /// Sets the singleton and caches settings, then builds child helpers and the blocking sets. It
    /// registers with Brain before the model is constructed, because the model is given
    /// Brain.instance and this machine.
    /// </summary>
    void Awake()
    {
        instance = this;

        _gameSettings = GameSettings.instance;

        _bigWin = Core.Get<BigWinText>();

        _go = this.gameObject;
        _t = this.transform;

        // A child object hosting CallAfterDelayObj, so delayed calls live under the machine and
        // are destroyed with it.
        GameObject callAfterDelayGO = new GameObject();
        callAfterDelayGO.transform.parent = this._t;
        callAfterDelayGO.name = "CallAfterDelay";
        _callAfterDelay = callAfterDelayGO.AddComponent<CallAfterDelayObj>();

        OnReelsStopBlocking = new System.Collections.Generic.HashSet<System.Func<IEnumerator>>();
        OnAfterShowPaylineResultsBlocking = new System.Collections.Generic.HashSet<System.Func<IEnumerator>>();
        OnBeforeShowPaylineResultsBlocking = new System.Collections.Generic.HashSet<System.Func<IEnumerator>>();
        OnBeforeSpinReelsBlocking = new System.Collections.Generic.HashSet<System.Func<IEnumerator>>();
        OnStartFreeSpinsBlocking = new System.Collections.Generic.HashSet<System.Func<int, IEnumerator>>();
        // BetAmountManager is always added. The information message and reward slider components
        // are added only when the game settings ask for them.
        _go.AddComponent<BetAmountManager>();
        if (_gameSettings._useInformationMessages)
        {
            _go.AddComponent<InformationMessages>();
        }
        if (_gameSettings._isDorbetorOrCymerio)
        {
            _go.AddComponent<NextRewardSliderManager>();
        }

        // The collection manager is parented to the machine so it follows the machine's lifetime.
        // The symbol land animation is optional and is only created when its prefab is set.
        _symbolCollectionManager = Instantiate(_symbolCollectionManagerPrefab) as SymbolCollectionManager;
        _symbolCollectionManager.transform.parent = _t;

        if (_symbolLandAnimationPrefab != null)
        {
            var symbolLandAnimation = Instantiate(_symbolLandAnimationPrefab) as SymbolLandAnimation;
            symbolLandAnimation.transform.parent = _t;
        }
        // Payline animation time is copied from animation settings once here. Both static fields
        // keep that value until another machine wakes.
        _paylineAnimTime = _gameSettings._animationSettings._paylineAnimationTime;
        _additionalAutospinDelay = _paylineAnimTime;

        Brain.instance._slotMachine = this;

        _model = new SlotMachineModel(Brain.instance, this);
        _spinResolver = _model._spinResolver;

        _loaded = false;
        _themeLoaded = false;
        _isHandlingEndOfSpin = false;
        // Starts idle and unloaded. WaitForLoaded sets _loaded to true, and only then do OnDisable
        // and SaveData act.
        _state = State.Idle;

        UiManager.instance._slotMachine = this;
        UiManager.instance._slotMachineModel = _model;

        ServerSpinsManager.Init();
    }

    /// <summary>
    /// Objects that SetChildRendering toggles. LoadSlotMachine rebuilds the list on each load, so
    /// it holds only the current theme's objects.
    /// </summary>
    private List<UnityEngine.GameObject> _renderingChildren = new List<UnityEngine.GameObject>();

    /// <summary>
    /// Instantiates the theme's extras under this transform at local x and y of zero while keeping
    /// each prefab's z. If several extras carry a UiManagerSlotMachine, the last one in the array
    /// wins. LoadSlotMachine reads _uiManagerSlotMachine and UiManager.instance._slotMachineUi,
    /// which are assigned here, so this must run before it. An extra without a UI manager leaves
    /// _uiManagerSlotMachine unchanged, so the spin button lookup below relies on one being found
    /// at some point.
    /// </summary>
    public void SetupForTheme()
    {
        var slotMachineExtras = _themeConfig._reelsConfig._SlotMachineExtras._objects;
        _extras = new UnityEngine.GameObject[slotMachineExtras.Length];
        for (int i = 0; i < _extras.Length; i++)
        {
            _extras[i] = UnityEngine.Object.Instantiate(slotMachineExtras[i]) as UnityEngine.GameObject;
            _extras[i].transform.SetParent(this.transform);
            _extras[i].transform.localPosition = new Vector3(0, 0, _extras[i].transform.localPosition.z);

            UiManagerSlotMachine objUiManager = _extras[i].GetComponent<UiManagerSlotMachine>();
            if (objUiManager != null)
            {
                _uiManagerSlotMachine = objUiManager;
            }            
        }

        UiManager.instance._slotMachineUi = _uiManagerSlotMachine;

        // Coins spewed for tournament points start from the spin button.
        _spewCoinsTransform = _uiManagerSlotMachine._spinButton.transform;

        // Subscribers added through AddOnUiLoadCallback receive the newly found UI manager here.
        if (OnLoadUi != null)
        {
            OnLoadUi(_uiManagerSlotMachine);
        }
    }

    /// <summary>
    /// Releases the theme's asset bundle, destroys the theme-specific object and every extra, and
    /// marks the theme unloaded. OnUnloadUi fires before the extras are destroyed, so listeners can
    /// still reach the UI manager.
    /// </summary>
    internal void UnloadSlotMachine()
    {
        // Release the asset bundle that was loaded with the machine, just in case it didn't already happen.
        if (_themeConfig._downloadReq != null)
        {
            _themeConfig._downloadReq.DoneWithAssetBundle(DownloadRequestSource.SlotMachine, true);
        }
        _themeConfig._assetBundle = null;

        if (_themeSpecificUIObject != null)
        {
            Destroy(_themeSpecificUIObject);
            _themeSpecificUIObject = null;
        }

        if (OnUnloadUi != null)
        {
            OnUnloadUi(_uiManagerSlotMachine);
        }

        for (int i = 0; i < _extras.Length; i++)
        {
            Destroy(_extras[i]);
        }
        _extras = null;

        _themeLoaded = false;
    }

    // This will call the callback immediately if the UI is already loaded
    public void AddOnUiLoadCallback(System.Action<UiManagerSlotMachine> cb)
    {
        OnLoadUi += cb;
        if (_uiManagerSlotMachine != null) cb(_uiManagerSlotMachine);
    }

    public void SetUiActive(bool active)
    {
        _uiManagerSlotMachine.gameObject.SetActive(active);
    }

    /// <summary>
    /// Hides the machine right after creation. It stays inactive until theme loading turns it on.
    /// </summary>
    void Start()
    {
        this.enabled = false;
        this.gameObject.SetActive(false);

        CreateRegularWinMessages();

        LobbyTopBar.instance.AddSlotMachineCallbacks();

        // Read before any MoveReels call, so offsets are measured from the scene's starting reel
        // position.
        _originalReelsPos = _reelsHolder.position;
    }

    /// <summary>
    /// Positions the reels at the saved base plus offset, so repeated calls do not add up. For
    /// example, an offset of (0, -2, 0) with animTime 0 places the reels two units below the base
    /// at once. A positive animTime tweens there with DOTween using the given ease. With savePos
    /// the current position first becomes the new base.
    /// </summary>
    public void MoveReels(Vector3 offset, float animTime = 0f, Ease easeType = Ease.Linear, bool savePos = false)
    {
        if (savePos)
        {
            _originalReelsPos = _reelsHolder.position;
        }
        if (animTime == 0f)
        {
            _reelsHolder.position = _originalReelsPos + offset;
        }
        else
        {
            DOTween.To(() => { return _reelsHolder.position; }, (pos) => { _reelsHolder.position = pos; }, _originalReelsPos + offset, animTime).SetEase(easeType);
        }
    }

    /// <summary>
    /// Returns the component of type T on the theme-specific object. It returns null when there is
    /// no such object or the component is missing, and logs only in the second case.
    /// </summary>
    public T GetMechanicsView<T>() where T : MonoBehaviour
    {
        if (_themeSpecificUIObject != null)
        {
            T comp = _themeSpecificUIObject.GetComponent<T>();
            if (comp == null)
            {
                ZENLANIX.Debug.Log("Mechanics View not found " + typeof(T));
            }
            return comp;
        }
        return null;
    }

    /// <summary>
    /// Matches on the runtime type's short name, so the string must equal the class name exactly
    /// and namespaces are ignored. The first matching view on the object is returned.
    /// </summary>
    public CustomMechanicsView GetMechanicsView(string type)
    {
        if (_themeSpecificUIObject != null)
        {
            var views = _themeSpecificUIObject.GetComponents<CustomMechanicsView>();
            foreach (var view in views)
            {
                if (view.GetType().Name == type)
                {
                    return view;
                }
            }
        }
        ZENLANIX.Debug.Log("Mechanics view not found " + type);
        return null;
    }

    private void CreateRegularWinMessages()
    {
        if (_regularWinMessagesPrefab != null)
        {
            _regularWinMessages = Instantiate(_regularWinMessagesPrefab);
        }
    }

    /// <summary>
    /// Blocks windows, prepares off-screen cameras and rebuilds the rendering list, then disables
    /// the machine buttons until the intro finishes. It sets tournament panels, fires OnEarlyLoad,
    /// instantiates the theme-specific object, and finishes in WaitForLoaded on the next end of
    /// frame.
    /// </summary>
    public void LoadSlotMachine()
    {
        WindowManager.instance.AddWindowBlock("SlotMachine Loading");
        OffScreenCameras.instance.InitForTheme(_themeConfig);

        _renderingChildren.Clear();
        _renderingChildren.Add(_uiManagerSlotMachine.gameObject);

        _themeLoaded = false;
        UiManager.instance.SetSlotMachineButtonStatus(false, true);

        // A tournament counts only when one exists for this theme and the player chose to enter
        // it. A progressive tournament is looked up separately.
        bool hasTournament = TournamentDataManager.instance.TournamentForThemeExists(_themeConfig._id) && UiManager.instance._enterTournament;
        bool hasProg = TournamentDataManager.instance.TryGetProgressiveTournament(_themeConfig._id) != null;
        {
            if (TournamentGameUiFCE.instance != null)
            {
                if (_gameSettings._hasTournaments)
                {
                    GameObject progressivePanel = TournamentGameUiFCE.instance._progressivePanel;

                    if (progressivePanel != null)
                    {
                        // The progressive panel shows only when both a tournament and a
                        // progressive tournament apply.
                        if (hasTournament && hasProg)
                        {
                            progressivePanel.SetActive(true);
                        }
                        else
                        {
                            progressivePanel.SetActive(false);
                        }
                    }

                    GameObject tourney = TournamentGameUiFCE.instance._tournamentParent.gameObject;

                    if (tourney != null)
                    {
                        // The plain tournament UI shows only for a tournament without a
                        // progressive one, so at most one of the two panels is active.
                        if (hasTournament && !hasProg)
                        {
                            tourney.SetActive(true);
                        }
                        else
                        {
                            tourney.SetActive(false);
                        }
                    }
                }
                else
                {
                    TournamentGameUiFCE.instance._tournamentParent.gameObject.SetActive(false);
                }
            }
        }

        _spinLockout = 0;
        _didSpin = false;
        if (OnEarlyLoad != null)
        {
            OnEarlyLoad();
        }

        if (_themeConfig._themeSpecificUIObjectPrefab != null)
        {
            _themeSpecificUIObject = Instantiate(_themeConfig._themeSpecificUIObjectPrefab);
            _themeSpecificUIObject.transform.parent = this.transform;
            _renderingChildren.Add(_themeSpecificUIObject);
        }

        var ui = UiManager.instance._slotMachineUi;
        // Turning the spin button off and on again restarts its enable logic for the new theme.
        if (ui._spinButton != null)
        {
            ui._spinButton.gameObject.SetActive(false);
            ui._spinButton.gameObject.SetActive(true);
        }
        if (ui._spinButtonCanvas != null)
        {
            ui._spinButtonCanvas.overrideSorting = true;
            ui._spinButtonCanvas.sortingLayerName = "Default";
            ui._spinButtonCanvas.sortingOrder = ui._spinButtonSortingOrder;
        }

        // For themes whose UI stays hidden during the intro, both UIs are faded out at once here.
        // IntroComplete fades them back in over half a second.
        if (!_themeConfig._uiDuringIntroAnim)
        {
            LobbyTopBar.instance.SetUIAlpha(0f, 0f);
            SlotMachine.instance._uiManagerSlotMachine.SetUIAlpha(0f, 0f);
        }

        StartCoroutine(WaitForLoaded());
    }

    /// <summary>
    /// Waits until the end of the current frame so the objects created in LoadSlotMachine are set
    /// up. It then marks the machine loaded, registers the payline-done and data-loaded callbacks,
    /// and prepares the symbol collection model. After that it fires OnLoad and enters the machine,
    /// so the entry bet is set after OnLoad listeners ran.
    /// </summary>
    private IEnumerator WaitForLoaded()
    {
        yield return new WaitForEndOfFrame();

        _loaded = true;
        _state = State.Idle;

        // Lets PaylineResultsDone chain the next spin when payline display finishes. OnDisable
        // removes it again.
        PaylineController.instance.AddDoneShowingResultsCallback(PaylineResultsDone);
        DataPersister.instance.AddOnDataLoadedCallback(DataPersisterOnDataLoaded);

        _model._symbolCollectionManagerModel.SetupForTheme(_themeConfig);

        if (OnLoad != null)
        {
            OnLoad(_themeConfig);
        }

        ZENLANIX.Debug.Log("SlotMachine.LoadSlotMachine: done! " + _themeId);

        _themeLoaded = true;

        SlotMachineIsEntered();

        // Free spins kept in the save resume their round at the bet now set, with no trigger spin.
        if (_model.EnableFreeSpinMode(true))
        {
            ActivateFreeSpinMode();
            _inFreeSpinModeVfx = true;
            FreeSpinsStartFlow._freeSpinTriggerSpin = null;
            EmitOnStartFreeSpins(_model._numFreeSpins);
        }

        WindowManager.instance.RemoveWindowBlock("SlotMachine Loaded");

        // wait for reels & intro anim to settle
        yield return 1;
        yield return 1;
        yield return 1;

        // Raised three frames after the window block is lifted, giving the reels and intro
        // animation time to settle.
        if (OnWillHideLoadingScreen != null)
        {
            OnWillHideLoadingScreen();
        }

        // When the lobby's theme selector animation is still running, the intro waits for it to
        // call back. Otherwise it starts now.
        if (ThemeSelectorAnimation._runningInstance != null)
        {
            ThemeSelectorAnimation._runningInstance.OnMachineAfterDoneLoading(StartIntro);
        }
        else
        {
            StartIntro();
        }
        BrainForPausing.instance.StartFpsTracking(_themeId, BrainForPausing.MachineFeature.Spin);
    }

    /// <summary>
    /// With no intro subscriber the intro counts as finished at once. A subscriber must later call
    /// IntroComplete itself or the machine buttons stay disabled.
    /// </summary>
    private void StartIntro()
    {
        ZENLANIX.Debug.Log("SlotMachine.StartIntro");

        if (OnNowPlayIntro != null)
        {
            OnNowPlayIntro();
        }
        else
        {
            IntroComplete();
        }
    }

    /// <summary>
    /// Ends the intro, offers the entering help and restores the faded UI. If nobody handles
    /// OnIntroComplete, it re-enables the machine buttons here, so a subscriber takes over that
    /// duty.
    /// </summary>
    public void IntroComplete()
    {
        _introPlaying = false;

        UiManager.instance.TryShowEnteringHelp();

        if (!_themeConfig._uiDuringIntroAnim)
        {
            LobbyTopBar.instance.SetUIAlpha(1f, 0.5f);
            _uiManagerSlotMachine.SetUIAlpha(1f, 0.5f);
        }

        if (OnIntroComplete != null)
        {
            OnIntroComplete();
        }
        else
        {
            UiManager.instance.SetSlotMachineButtonStatus(true, true);
        }
    }

    /// <summary>
    /// In the scatter quest flow the intro shows only on the first visit to each theme during this
    /// session. Outside that flow it always shows.
    /// </summary>
    public bool ShouldShowIntro()
    {
        if (QuestManager.instance._scatterFlow)
        {
            if (_introShownThemes == null)
            {
                _introShownThemes = new List<string>();
            }
            if (_introShownThemes.Contains(_themeId))
            {
                return false;
            }
            _introShownThemes.Add(_themeId);
            return true;
        }
        return true;
    }

    private void DataPersisterOnDataLoaded(PersistedData data)
    {
        // Bet indices are persisted per theme except in the Lights and Dorbetor/Cymerio modes,
        // which skip both loading and saving.
        if(!GameSettings.instance._isLights && !GameSettings.instance._isDorbetorOrCymerio)
        {   
            if (DataPersister.instance._log.betAmounts == null)
                DataPersister.instance._log.betAmounts = new Dictionary<string, int>();

            // The first time a theme is seen, its default bet index is stored, so the read below
            // always finds a key.
            if (!DataPersister.instance._log.betAmounts.ContainsKey(_themeId))
                DataPersister.instance._log.betAmounts.Add(_themeId, BetAmountManager.GetDefaultBetAmountIndex(_themeId));

            _model._currentBetAmountIndex = DataPersister.instance._log.betAmounts[_themeId];

            // A change of zero re-applies the stored index through ChangeBetIndex, which syncs the
            // bet credit display and the buttons. It runs only while the machine is active.
            if (this.gameObject.activeInHierarchy)
                ChangeBetIndex(0);
        }
    }

    /// <summary>
    /// Each enable starts with autospin off and free spin mode cleared in the model. WaitForLoaded
    /// can then restore saved free spins.
    /// </summary>
    void OnEnable()
    {
        instance = this;

        _isHandlingEndOfSpin = false;
        SetAutoSpin(false);

        _model.DisableFreeSpinMode();
    }

    /// <summary>
    /// Resets spin tracking for the visit and sends a change-machine event only when the theme
    /// differs from the last one entered. It then picks the entry bet.
    /// </summary>
    public void SlotMachineIsEntered()
    {
        _spinTracking.Reset();

        if (_themeId != _lastThemeId)
        {
            // val2 is the seconds spent loading, measured from the load start time kept by
            // UiManager.
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.change_machine)
            {
                sub5 = _themeId
                ,
                sub6 = TrackingEventSub6.complete.ToString(),
                val = Time.time
                ,
                val2 = Time.time - UiManager.instance._slotMachineLoadStartTime
                ,
                cnt = 1,
                previous_machine = _lastThemeId
            }, true);
        }

        _lastThemeId = _themeId;

        SetSlotMachineEnterBet();
    }

    /// <summary>
    /// Cleanup runs only after a completed load. It saves the bet, removes the payline callback and
    /// destroys the triple jackpot effect and symbol pools before unloading the model.
    /// </summary>
    void OnDisable()
    {
        if (_loaded)
        {
            if (ConsoleLog.instance != null) { SaveData(); }

            if (PaylineController.instance != null)
            {
                PaylineController.instance.RemoveDoneShowingResultsCallback(PaylineResultsDone);
            }

            if (_tripleJackpotEffect != null)
            {
                Destroy(_tripleJackpotEffect.gameObject);
                _tripleJackpotEffect = null;
            }
            SymbolPoolManager.DestroyPools();
            _model.UnloadSlotMachine();
            _oocCor = null;

            CoinPileController.OnSlotMachineUnload();
        }
    }

    /// <summary>
    /// Writes the current bet index under the theme's key in the persisted log. It is skipped in
    /// the Lights and Dorbetor/Cymerio modes and when the theme id, load state or log dictionary is
    /// missing.
    /// </summary>
    public void SaveData()
    {
        if (GameSettings.instance._isLights || GameSettings.instance._isDorbetorOrCymerio)
            return;

        if (_themeId.IsNotEmpty() && _loaded && DataPersister.instance != null && DataPersister.instance._log != null &&
            DataPersister.instance._log.betAmounts != null)
        {
            if (!DataPersister.instance._log.betAmounts.ContainsKey(_themeId))
                DataPersister.instance._log.betAmounts.Add(_themeId, 0);

            DataPersister.instance._log.betAmounts[_themeId] = _model._currentBetAmountIndex;
        }
        else
        {
            ZENLANIX.Debug.Log("SlotMachine: not saving because something is null");
        }
    }

    /// <summary>
    /// Pressing the A key sets _simulatorRunning on the current machine. A collection is forced
    /// only on the exact frame scheduled in _gcFrame.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            SlotMachine.instance._simulatorRunning = true;
        }
        if (Time.frameCount == _gcFrame)
        {
            System.GC.Collect();
        }
    }

    /// <summary>
    /// Does nothing when the machine is already inactive. Otherwise it drops the pending theme
    /// unlock, sends the spin tracking batch, and stops coin loops and off-screen animations before
    /// telling subscribers.
    /// </summary>
    public void BeforeDisable()
    {
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        _themeUnlocked = null;
        _spinTracking.SendAndReset("slot machine disabled", TrackingEventType.spin);

        SpewManager.instance.StopCoinsLoop();
        _triedToSpin = false;

        if (_gameSettings._isLights && UiManagerLights.instance != null)
        {
            UiManagerLights.instance.AnimateCredits(false, true);
        }
        if (OffScreenCameras.instance != null)
        {
            OffScreenCameras.instance.CleanAnimationsAndCameras();
        }
        if (OnBeforeDisable != null)
        {
            OnBeforeDisable();
        }
    }

    public void OnPause()
    {
        SetAutoSpin(false);
        if (_spinTracking != null)
        {
            _spinTracking.SendAndReset("game paused", TrackingEventType.spin);
        }
    }

    /// <summary>
    /// Besides setting the flag, it keeps the screen awake during autospin or free spins and
    /// refreshes the spin button texts. Turning autospin on while idle clears the quick-stop flag
    /// and tries to spin right away.
    /// </summary>
    public void SetAutoSpin(bool status)
    {
        _isAutoSpinning = status;
        if (_isHandlingEndOfSpin && status)
        {
            _didQuickStop = false;
        }
        // Reads _isFreeSpinningOrWonFreeSpins, which requires the model's free spin state and not
        // _doneFreeSpinning.
        Screen.sleepTimeout = (_isAutoSpinning || _isFreeSpinningOrWonFreeSpins) ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;

        if (_uiManagerSlotMachine != null)
        {
            _uiManagerSlotMachine.SetSpinSubText(GetSpinButtonSubText());
            if (GameSettings.instance._isDorbetorOrCymerio)
            {
                _uiManagerSlotMachine.SetSpinButtonTexts(GetSpinButtonText(), GetSpinButtonSubText());
                _uiManagerSlotMachine.SetSpinButtonAutoSpin(status);
            }
        }

        // While a spin is running, the flag alone is enough, because ReelsHaveStoppedCor calls
        // TrySpinAgain when the spin ends.
        if (status && !_isSpinning)
        {
            _didQuickStop = false;
            TrySpinAgain();
        }
    }

    public string GetSpinButtonSubText()
    {
        return _isAutoSpinning ? "Push to Stop" : "Hold for Auto-Spin";
    }

    public string GetSpinButtonText()
    {
        if (GameSettings.instance._isDorbetorOrCymerio)
        {
            return _isAutoSpinning ? "AUTO" : "SPIN";
        }
        return string.Empty;
    }

    /// <summary>
    /// Entry point for a spin request. It runs through checks for tuning data, level-up, quest
    /// reward, tutorial, lockout, end-of-spin handling and the back-to-lobby states, and any of
    /// them can cancel the request. When idle it starts SpinReelsRoutine. When already spinning and
    /// alsoStopReels is true, it attempts a quick stop. TrySpinAgain passes false, so chained spins
    /// never quick-stop.
    /// </summary>
    public void SpinReels(bool alsoStopReels = true)
    {
        _didSpin = true;
        bool hasServerData = TuningDataManager.instance._tuningDataDownloaded;

        if (!hasServerData)
        {
            ZENLANIX.Debug.Log("SpinReels: not spinning because waiting for tuning data");
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "trying to spin without tuning data");
            return;
        }
        if (LevelUpAnimationBase._block)
        {
            ZENLANIX.Debug.Log("SpinReels: not spinning because LevelUpAnimationBase._block");
            return;
        }

        SpewManager.instance.StopCoinLoopAudio();

        // A tap during a count-up finishes the count-up first. The spin still continues if no
        // later check blocks it.
        if (SpewManager.instance._coinsLoopRunning || IsCountingUp())
        {
            StopCountUp();
        }

        if (QuestRewardScreen._blocking)
        {
            ZENLANIX.Debug.Log("SpinReels: not spinning because QuestRewardScreen is blocking");
            return;
        }
        if (FtueSlotMachineTutorial._blockSpin)
        {
            ZENLANIX.Debug.Log("SpinReels: not spinning because FtueSlotMachineTutorial is blocking");
            return;
        }
        if (_isWaitingToSpinFromLockout)
        {
            ZENLANIX.Debug.Log("SpinReels: not spinning because _isWaitingToSpinFromLockout");
            return;
        }
        if (_isHandlingEndOfSpin)
        {
            ZENLANIX.Debug.Log("SpinReels: not spinning because _isHandlingEndOfSpin");
            return;
        }
        // we are quiting silently - soon the lobby bootloader will reload
        if (UiManager.instance._getNewestSave)
        {
            ZENLANIX.Debug.Log("SpinReels: not spinning because _getNewestSave");
            UiManager.instance.GoBack(true, false);
            return;
        }
        if (UiManager.instance.IsShowingBackToLobbyLoading())
        {
            ZENLANIX.Debug.Log("SpinReels: not spinning because IsShowingBackToLobbyLoading");
            return;
        }

        // _isSpinning is set inside SpinReelsRoutine, so a second tap during the spin reaches the
        // quick stop branch.
        if (!_isSpinning)
        {
            StartCoroutine(SpinReelsRoutine());
        }
        else if (alsoStopReels)
        {
            ZENLANIX.Debug.Log("SpinReels: not spinning because already spinning");
            bool quitPressed = DoQuickStop();
            if (quitPressed)
            {
                _uiManagerSlotMachine.AnimateSpinButton();
            }
        }
        else
        {
            ZENLANIX.Debug.Log("SpinReels: not spinning because everything failed");
        }
    }

    /// <summary>
    /// The Dorbetor/Cymerio modes jump to the top bet index. Other modes take the highest bet the
    /// coin balance covers.
    /// </summary>
    public void BetMax()
    {
        if (GameSettings.instance._isDorbetorOrCymerio)
        {
            ChangeBetIndexToMaxAvailable();
        }
        else
        {
            ChangeBetIndexToMaxAffordable();
        }
    }

    public void BetIncrease()
    {
        ChangeBetIndex(1);
    }

    public void BetDecrease()
    {
        ChangeBetIndex(-1);
    }

    /// <summary>
    /// Steps up by one. At the top, the model is told to drop to the lowest index instead of
    /// staying out of range.
    /// </summary>
    public void BetCycle()
    {
        ChangeBetIndex(1, true);
    }

    /// <summary>
    /// Toggles reel edit mode. With forceOn it returns without change when the mode is already on.
    /// With server spins it refuses until a spin for this theme exists. The big spin button is
    /// hidden while editing.
    /// </summary>
    public bool SetReelEditMode(bool forceOn = false)
    {
        if(forceOn && _editReelMode)
        {
            return _editReelMode;
        }
        _editReelMode = !_editReelMode;
        if (_editReelMode && ServerSpinsManager.UseServerSpins)
        {
            if (!ServerSpinsManager.HasSpinsForTheme || ServerSpinsManager.GetCurrentSpin() == null)
            {
                ZENLANIX.Debug.LogError("cant set reel edit, need to spin first");
                _editReelMode = false;
            }
        }
        ReelManagerView.instance.SetReelEdit(_editReelMode);
        if (_uiManagerSlotMachine._spinButtonBig != null)
        {
            _uiManagerSlotMachine._spinButtonBig.gameObject.SetActive(!_editReelMode);
        }
        return _editReelMode;
    }

    /// <summary>
    /// Uses the custom dimming behaviour when present. Otherwise it greys plus at the top index and
    /// minus at the bottom, with max bet never greyed. OnBetChange fires in both cases.
    /// </summary>
    public void SetBetButtonsNormal()
    {
        if(CustomButtonDimBehaviour._instance != null)
        {
            CustomButtonDimBehaviour._instance.SetAll(true);
        }
        else
        {
            UiManager.instance.SetMaxBetGrey(false);
            if (_model.IsMaxBetIndex())
            {
                UiManager.instance.SetBetPlusGrey(true);
            }
            else
            {
                UiManager.instance.SetBetPlusGrey(false);
            }
            if (_model.IsMinBetIndex())
            {
                UiManager.instance.SetBetMinusGrey(true);
            }
            else
            {
                UiManager.instance.SetBetMinusGrey(false);
            }
        }

        if (OnBetChange != null)
        {
            OnBetChange();
        }
    }

    /// <summary>
    /// Bets are locked while any special or free spins remain, so every bet change method returns
    /// early then.
    /// </summary>
    public bool CanChangeBet()
    {
        if (_model._numSpecialSpins > 0)
        {
            return false;
        }

        if (_model._numFreeSpins > 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Converts an absolute index into a relative change. For example, current index 3 and newIndex
    /// 5 give ChangeBetIndex(2).
    /// </summary>
    public void SetBetIndex(int newIndex)
    {
        ChangeBetIndex(newIndex - _model._currentBetAmountIndex);
    }

    /// <summary>
    /// Moves the index by amt through the model, saves, then adds the difference between the new
    /// bet (plus tournament ante) and the old displayed bet to the bet credit display. For example,
    /// a displayed 100 and a new bet of 200 plus 0 ante add 100. OnBetAmountChange fires only when
    /// the amount really changed.
    /// </summary>
    public void ChangeBetIndex(int amt, bool dropToLowestIfOutOfRange = false)
    {
        if (!CanChangeBet())
        {
            return;
        }

        double oldBetAmount = CreditBalance.instanceBetAmount.GetCredits();

        _model.SetBetIndex(_model._currentBetAmountIndex + amt, dropToLowestIfOutOfRange);
        SaveData();

        double newBetAmount = _model.GetBetAmount(false);
        // The displayed bet includes the tournament ante, so the difference above is measured
        // against an amount that already had ante included.
        newBetAmount += TournamentDataManager.instance.GetBetAnteAmount(newBetAmount);

        CreditBalance.instanceBetAmount.AddCredits(newBetAmount - oldBetAmount, true, false, CreditBalanceModel.Giver.SlotMachineWin);
        SetBetButtonsNormal();

        if (oldBetAmount != newBetAmount && OnBetAmountChange != null)
            OnBetAmountChange(newBetAmount);
    }

    // setting of bet always has the player's coin balance in mind
    // this func is responsible of setting bet always properly
    // at game entry we should also use this, unless we were playing on machine that was left with minimum or small bets
    // purpose is that users dont dont accidentally play with bigger bet than they intended
    public void ChangeBetIndexToMaxAffordable()
    {
        if (!CanChangeBet())
        {
            return;
        }

        // Scans from the top index down to 0 and keeps the first bet the coins cover. For example,
        // bets 100, 200, 500 and 1000 with 600 coins give index 2. With too few coins for even
        // index 0, the index stays -1 and nothing changes.
        int defaultIndex = -1;

        for (int i = _model._maxBetIndex; i >= 0; i--)
        {
            double thisBetAmount = _model.GetBetAmountForIndex(i);

            if (_model._data.numCoins >= thisBetAmount)
            {
                defaultIndex = i;
                break;
            }
        }

        if (defaultIndex != -1)
        {
            SetBetIndex(defaultIndex);
            if (OnMaxBet != null)
            {
                OnMaxBet();
            }
        }
    }

    public void ChangeBetIndexToMaxAvailable()
    {
        if (!CanChangeBet())
        {
            return;
        }

        // Takes the model's top index without checking coins. The -1 check only guards a model
        // that reports no indices.
        int defaultIndex = _model._maxBetIndex;

        if (defaultIndex != -1)
        {
            SetBetIndex(defaultIndex);
            if (OnMaxBet != null)
            {
                OnMaxBet();
            }
        }
    }

    /// <summary>
    /// Aims the bet at a tenth of the total credits. For example, 10000 credits give a target of
    /// 1000, and with bets 100, 500, 1000 and 2000 the scan stops at the first bet not below 1000
    /// (index 2) and picks index 1. When the current bet already meets the target, or no stopping
    /// point is found, ChangeBetIndex(0) just re-applies the current index.
    /// </summary>
    public void AdjustCurrentBetIndex()
    {
        double currentBetAmount = _model.GetBetAmount(false);

        double fiveSecondsOfCoins = CreditBalance.instanceTotalCredits.GetCredits() / 10;
        if ((fiveSecondsOfCoins) > currentBetAmount)
        {
            int replacementIndex = -1;

            for (int i = 0; i < _model._maxBetIndex; i++)
            {
                if (fiveSecondsOfCoins > _model._betAmounts[i])
                {
                    if (i == _model._maxBetIndex)
                    {
                        replacementIndex = i;
                    }
                }
                else
                {
                    replacementIndex = i - 1;
                    break;
                }
            }

            if (replacementIndex != -1)
            {
                int amountToChange = replacementIndex - _model._currentBetAmountIndex;
                ChangeBetIndex(amountToChange);
            }
            else
            {
                ChangeBetIndex(0);
            }
        }
        else
        {
            ChangeBetIndex(0);
        }
    }

    /// <summary>
    /// Converts an amount into a relative index change using the model's lookup for that amount.
    /// </summary>
    public void SetBetIndexByAmount(double betAmount)
    {
        int _betAmount = _model.GetBetIndexForAmount(betAmount) - _model._currentBetAmountIndex;
        ChangeBetIndex(_betAmount);
    }

    // confirm that user landed here from lobby, this is checked by checking if tutorial has ever been run
    // tutorial is always run after coinrain to lobby
    public void SetSlotMachineEnterBet()
    {
        // Stays -1 for returning players, so only lastBet decides unless the theme has been spun
        // at most once.
        double expectedBetAmount = -1;

        int[] theseSpins;
        DataPersister.instance._data.themeSpins.TryGetValue(_themeId, out theseSpins);
        if (theseSpins == null || (theseSpins[0] <= 1))
        {
            int defaultIndex = BetAmountManager.GetDefaultBetAmountIndex(_themeId);
            // Clamps the default index into the bet table for themes with fewer bet levels than
            // the default.
            defaultIndex = defaultIndex > _model._betAmounts.Length - 1 ? _model._betAmounts.Length - 1 : defaultIndex;
            expectedBetAmount = _model._betAmounts[defaultIndex];
        }

        double lastBet = PersistedDataLog.GetLog().lastBetAmount;
        // At level 1 or below, the saved last bet is replaced by the first bet after the small-bet
        // range (the index equal to the number of small bets), or by 0 when small bets are off.
        if(DataPersister.instance._data.xpLevel <= 1)
        {
            if (BetAmountManager._smallBetsEnabled)
            {
                lastBet = _model._betAmounts[BetAmountManager._smallBets.Length];
            }
            else
            {
                lastBet = 0;
            }
        }

        // The larger of the two wins. For example, an expected 500 and a last bet of 0 give 500.
        SetBetIndexByAmount(System.Math.Max(expectedBetAmount, lastBet));
    }

    // return true if quit was pressed during quickstop
    private bool DoQuickStop()
    {
        // A stop already in progress swallows the tap.
        if (_isStopping)
        {
            return false;
        }

        // While the reels are still starting, the stop is only recorded. SpinReelsRoutine performs
        // it after starting, and true is returned so the button animates.
        if (_isStarting)
        {
            _shouldStopAfterStart = true;
            return true;
        }

        // Themes can turn quick stop off, and the reel manager can refuse it. Both cases leave the
        // spin untouched.
        if (!_themeConfig._allowQuickStop || !ReelSpinManager.instance.CanQuickStop())
        {
            return false;
        }

        bool didQuitPressed = false;

        _isStopping = true;
        ZENLANIX.Debug.Log("DoQuickStop: StopAllCoroutines on SlotMachine");
        // Stops every coroutine started on this component, including any pile or spin-again
        // coroutine, before the reels jump to their final board.
        StopAllCoroutines();

        // A successful quick stop also ends autospin, so a tap during autospin both stops the
        // reels and ends the chain.
        _didQuickStop = ReelSpinManager.instance.QuickStop(_model._currentSpinData);
        if (_didQuickStop)
        {
            SetAutoSpin(false);
            didQuitPressed = true;
        }

        // The spin loop sound fades over half a second here. ReelHasStopped cuts it with zero fade
        // time instead.
        if (_reelSpinSoundSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_reelSpinSoundSource, 0.5f, 0, 0, false, true);
            _reelSpinSoundSource = null;
        }
        return didQuitPressed;
    }

    /// <summary>
    /// Called once per reel. Both stop events fire for each reel, and when the count reaches zero
    /// the end of the spin starts. A reel reporting twice would push the count below zero and skip
    /// that step.
    /// </summary>
    public void ReelHasStopped(int reelId)
    {
        _numReelsSpinning--;

        if (OnReelStop != null)
        {
            OnReelStop(reelId);
        }

        if (OnReelStopLate != null)
        {
            OnReelStopLate(reelId);
        }

        if (_numReelsSpinning == 0)
        {
            StartCoroutine(ReelsHaveStoppedCor());

            if (_reelSpinSoundSource != null)
            {
                AudioPlayer.instance.FadeAudioSource(_reelSpinSoundSource, 0, 0, 0, false, true);
                _reelSpinSoundSource = null;
            }
        }
    }

    /// <summary>
    /// Calls are removed entirely unless the VERBOSE_LOGS symbol is defined, so the log string is
    /// not even built in normal builds.
    /// </summary>
    [System.Diagnostics.Conditional("VERBOSE_LOGS")]
    public static void VerboseLog(string log)
    {
        ZENLANIX.Debug.Log(Time.realtimeSinceStartup.ToString("N4") + ": " + log);
    }

    /// <summary>
    /// Shows the spin payout plus any bonus game winnings as floating text, but only when the
    /// prefab exists and coins text animations are on. Big wins skip it. During free spins the text
    /// is placed 100 units above the free spin balance's coin target.
    /// </summary>
    private void ShowRegularWinMessages()
    {
        if (_regularWinMessages != null && _gameSettings._animationSettings._hasCoinsTextAnimations)
        {
            if (_gotBigWin)
            {
                // do nothing - bigish win calls it															
            }
            else
            {
                if (_model._isFreeSpinningOrWonFreeSpins)
                {
                    _regularWinMessages.ShowWinAmount(_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings, CreditBalance.instanceFreeSpin._coinTarget.position + new Vector3(0f, 100f, 0f), 1.6f, 1f, 1f);
                }
                else
                {
                    _regularWinMessages.ShowWinAmount(_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings, 1.6f, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Copies the model's current results into the last-spin fields. The last-win summary changes
    /// only for a positive payout.
    /// </summary>
    public void SetLastSummaryAndLastWinSummary()
    {
        _lastPaylineResults = _model._currentPaylineResults;
        _lastSpinResultSummary = _model._currentSpinResultSummary;

        if (_lastSpinResultSummary != null && _lastSpinResultSummary._totalPayout > 0)
        {
            _lastWinResultSummary = _lastSpinResultSummary;
        }
    }

    public void EmitOnBeforeReelsStopped()
    {
        if (OnBeforeReelsStopped != null)
        {
            OnBeforeReelsStopped();
        }
    }

    public void EmitOnReelsStopped()
    {
        if (OnReelsStopped != null)
        {
            OnReelsStopped();
        }
    }

    public void EmitOnAfterSpinResultCalculation()
    {
        if (OnAfterSpinResultCalculation != null)
        {
            OnAfterSpinResultCalculation(_lastPaylineResults, _lastSpinResultSummary);
        }
    }

    /// <summary>
    /// Each blocking emitter runs every factory in its set in turn and waits for each coroutine to
    /// finish before the next. The caller's yield therefore resumes only after all of them.
    /// </summary>
    public IEnumerator EmitOnReelsStoppedBlocking()
    {
        if (OnReelsStopBlocking != null)
        {
            foreach (var cor in OnReelsStopBlocking)
            {
                yield return StartCoroutine(cor());
            }
        }
    }

    public void EmitOnBigWinSequenceDone()
    {
        if (onBigWinSequenceDone != null)
        {
            onBigWinSequenceDone();
        }
    }

    public void EmitOnEndOfSpinSequenceDone()
    {
        if (OnEndOfSpinSequenceDone != null)
        {
            OnEndOfSpinSequenceDone();
        }
    }

    public void EmitCheckQuestCompleteBankroll()
    {
        if (CheckQuestCompleteBankroll != null)
        {
            CheckQuestCompleteBankroll();
        }
    }

    public IEnumerator EmitCheckQuestCompleteBlocking()
    {
        if (CheckQuestCompleteBlocking != null)
        {
            yield return StartCoroutine(CheckQuestCompleteBlocking());
        }
    }

    public void EmitOnBeforeShowPaylineResults()
    {
        if (OnBeforeShowPaylineResults != null)
            OnBeforeShowPaylineResults();
    }

    public IEnumerator EmitOnBeforeShowPaylineResultsBlocking()
    {
        if (OnBeforeShowPaylineResultsBlocking != null)
        {
            foreach (var cor in OnBeforeShowPaylineResultsBlocking)
            {
                yield return StartCoroutine(cor());
            }
        }
    }

    public IEnumerator EmitOnAfterShowPaylineResultsBlocking()
    {
        if (OnAfterShowPaylineResultsBlocking != null)
        {
            foreach (var cor in OnAfterShowPaylineResultsBlocking)
            {
                yield return StartCoroutine(cor());
            }
        }
    }

    public void EmitOnShowPaylineResults()
    {
        if (OnShowPaylineResults != null)
            OnShowPaylineResults();
    }

    public void EmitCustomFlowEvent(EventFlow.Arg flowEvent)
    {
        if (OnCustomFlowEvent != null)
            OnCustomFlowEvent(flowEvent);
    }

    public void EmitOnPayout()
    {
        if (OnPayout != null)
            OnPayout();
    }

    public void EmitOnBeforeCreditsAssign()
    {
        if (OnBeforeCreditsAssign != null)
            OnBeforeCreditsAssign();
    }

    public void EmitOnStartFreeSpins(int numFreeSpins)
    {
        if (OnStartFreeSpins != null)
            OnStartFreeSpins(numFreeSpins);
    }
    public IEnumerator EmitOnStartFreeSpinsBlocking(int numFreeSpins)
    {
        if (OnStartFreeSpinsBlocking != null)
        {
            foreach (var cor in OnStartFreeSpinsBlocking)
            {
                yield return StartCoroutine(cor(numFreeSpins));
            }
        }
    }

    /// <summary>
    /// Passes the free spin count from the last spin summary, so SetLastSummaryAndLastWinSummary
    /// must already have run for this spin.
    /// </summary>
    public void EmitOnRetriggerFreeSpins()
    {
        if (OnRetriggerFreeSpins != null)
            OnRetriggerFreeSpins(_lastSpinResultSummary._freeSpins);
    }

    public void EmitOnBeforeFreeSpinsSummary(double fsPayout)
    {
        if (OnBeforeFreeSpinsSummary != null)
            OnBeforeFreeSpinsSummary(fsPayout);
    }

    public void EmitOnBeforeFreeSpinsCountUp()
    {
        if (OnBeforeFreeSpinsCountUp != null)
            OnBeforeFreeSpinsCountUp();
    }

    public void EmitOnEndFreeSpins(double fsPayout)
    {
        if (OnEndFreeSpins != null)
            OnEndFreeSpins(fsPayout);
    }

    public void EmitOnAfterFreeSpinsSummary(double fsPayout)
    {
        if (OnAfterFreeSpinsSummary != null)
            OnAfterFreeSpinsSummary(fsPayout);
    }

    /// <summary>
    /// Returns true when no one subscribed, so themes without a hook start minigames by default.
    /// </summary>
    public bool EmitShouldStartMinigame()
    {
        return ShouldStartMinigame == null || ShouldStartMinigame();
    }

    public bool EmitShouldPlayBonusGameWinAccent()
    {
        return ShouldPlayBonusGameWinAccent == null || ShouldPlayBonusGameWinAccent();
    }

    /// <summary>
    /// Runs only in the new flow. It saves (except in the gameplay simulator), parks the popup
    /// queue, clears the spin window block, and waits for SlotMachineFlow to play out the results.
    /// It then restores the queue, returns to Idle, re-enables the spin button and chains the next
    /// spin.
    /// </summary>
    public IEnumerator ReelsHaveStoppedCor()
    {
        if (_themeConfig._useNewFlow)
        {
            if (!_gameplaySimulator)
                DataPersister.instance.SaveData();

            yield return 1;

            // save queue first so we can add popups that show after the slotmachine
            WindowManager.instance.SaveAndClearQueue();

            // remove the window block after the reels stop
            WindowManager.instance.RemoveWindowBlock("Spin Complete");

            var flow = Core.Get<SlotMachineFlow>();
            // Mastery stars are checked with this spin's payout before the flow shows results.
            MasteryStarsModel.CheckForMasteryStars(_model._currentSpinResultSummary._totalPayout, _themeConfig._id);
            yield return StartCoroutine(flow.ReelsHaveStopped());
            EmitOnBigWinSequenceDone();

            if (OnBeforeEndOfSpinSequence != null)
            {
                OnBeforeEndOfSpinSequence();
            }

            // Popups queued during the spin's results come back only after the end-of-spin hooks
            // ran.
            WindowManager.instance.RestoreQueue();

            // the end of spin sequence is done: the machine takes the next spin
            _isHandlingEndOfSpin = false;
            // _isHandlingEndOfSpin is cleared before TrySpinAgain, since ShouldSpinAgain refuses
            // while it is set.
            ChangeState(State.Idle);
            UiManager.instance.SetSlotMachineButtonStatusForSpin(true);
            EmitOnEndOfSpinSequenceDone();
            UiManager.instance.CheckForOptions();
            TrySpinAgain();

            yield break;
        }

        ZENLANIX.Debug.LogError("Old flow is obsolete.");
    }

    /// <summary>
    /// Ends the free spin round once the model is in free spin state and the free plus special
    /// spins left add up to zero or less.
    /// </summary>
    public void CheckFreeSpinningDone()
    {
        if (_model._isFreeSpinningOrWonFreeSpins && _model._numFreeSpins + _model._numSpecialSpins <= 0)
        {
            OnFreeSpinningDone();
        }
    }

    public void TrackFreeSpinResults()
    {
        // Do nothing
    }

    public bool shouldShowBigTextAnimation
    {
        get
        {
            if (_gameSettings._animationSettings._hasBigWinBanners)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Needs a custom big win skin. A five-of-a-kind banner shows only when the skin supports it
    /// and the spin is not also a big win, in which case the big win banner takes over.
    /// </summary>
    private void ShowBigWin(SpinResultSummary summary, bool gotBigWin, bool gotFiveOfAKind)
    {
        if (_bigWin._customBigWinSkin != null)
        {
            if (_bigWin._customBigWinSkin._containsFiveOfAKind && gotFiveOfAKind && !gotBigWin)
            {
                _bigWin.Show5InARow(summary);
            }
            else if (gotBigWin)
            {
                _bigWin.ShowBigWin(summary);
            }
        }
    }

    /// <summary>
    /// True when any current payline result spans as many symbols as there are reels, so on a
    /// five-reel theme it means five of a kind.
    /// </summary>
    public bool GotFiveOfAKind(SpinResultSummary summary)
    {
        bool gotFiveOfAKind = false;
        for (int i = 0; i < _model._currentPaylineResults.Count; i++)
        {
            PaylineResult result = _model._currentPaylineResults[i];
            if (result._count == _model._reelsConfig._NumReels)
            {
                gotFiveOfAKind = true;
                break;
            }
        }
        return gotFiveOfAKind;
    }

    /// <summary>
    /// Restarts the coin pile for each win by stopping any pile still waiting from an earlier spin.
    /// Nothing runs if there is no pile.
    /// </summary>
    public void ShowCoinPile()
    {
        if (SpewManager.instance._pile != null)
        {
            if (_pileCor != null)
            {
                StopCoroutine(_pileCor);
            }

            _pileCor = PileCor();
            StartCoroutine(_pileCor);
        }
    }

    /// <summary>
    /// Skips the pile when the theme disables it or the spin paid nothing. Otherwise it waits out
    /// the pile's delay in 0.1 second steps and stops waiting early if a new spin starts. For
    /// example, a 0.5 second delay takes five checks. Big wins, and five of a kind where the theme
    /// disables it, end before any coins fly.
    /// </summary>
    private IEnumerator PileCor()
    {
        if (_themeConfig._disablePileCoinsAnimation)
        {
            _pileCor = null;
            yield break;
        }

        if (_model._currentSpinResultSummary._totalPayout <= 0)
        {
            _pileCor = null;
            yield break;
        }
        CoinPileController pile = SpewManager.instance._pile;
        float waitTime = pile._delayTime;
        while (waitTime > 0)
        {
            yield return new WaitForSeconds(0.1f);
            if (_isSpinning)
            {
                break;
            }
            waitTime -= 0.1f;
        }
        if (OnBeforePileSpew != null)
        {
            OnBeforePileSpew();
        }
        if (_model._gotBigWin)
        {
            _pileCor = null;
            yield break;
        }
        if (_themeConfig._disablePileCoinsOn5OAK && _model._got5OAK)
        {
            _pileCor = null;
            yield break;
        }

        // Coins fly toward the free spin balance during free spins and toward the total credits
        // otherwise, aiming at the coin target when one is set.
        CreditBalance credits = _model._isFreeSpinningOrWonFreeSpins ? CreditBalance.instanceFreeSpin : CreditBalance.instanceTotalCredits;
        if (pile != null)
        {
            if (!pile._useCustomPosition)
            {
                var target = credits._coinTarget != null ? credits._coinTarget.position : credits.transform.position;

                pile.SetTarget(target);
            }

            bool useTopRain = false;
            // The explosion strength comes from the payout relative to the last bet.
            float power = CoinPileController.WinToPower(_model._currentSpinResultSummary._totalPayout, _model._lastBetAmount);

            if (useTopRain)
            {
                pile.EmitTop(power);
            }
            else
            {
                pile.Explode(power);
            }

            FCSoundClip coinClip = null;
            // The sound depends on payout over bet. For example, 250 on a 100 bet gives 2.5 and
            // the first burst sound, while 400 gives 4 and the second one unless it was a big win.
            // With a payout of zero, no clip is chosen and PlaySound does nothing.
            double fivePlusWin = _model._currentSpinResultSummary._totalPayout / _model._lastBetAmount;
            if (fivePlusWin > 0 && fivePlusWin <= 3)
            {
                coinClip = useTopRain ? AudioPlayer.instance._globalAudio._coinRainSound : AudioPlayer.instance._globalAudio._coinBurstSound;
            }
            else if (fivePlusWin > 3 && !_model._gotBigWin)
            {
                coinClip = useTopRain ? AudioPlayer.instance._globalAudio._coinRainSound2 : AudioPlayer.instance._globalAudio._coinBurstSound2;
            }

            PlaySound(coinClip);
        }
        _pileCor = null;
    }

    /// <summary>
    /// For each bonus XP position in the summary, it finds the symbol on the reel view and spews
    /// stars from it. Each star adds the XP amount for the last bet.
    /// </summary>
    private void AddBonusExperience(SpinResultSummary summary, SpinTracking spinTracking)
    {
        if (summary._bonusXp != null)
        {
            for (int i = 0, iLen = summary._bonusXp._symbolPositions.Length; i < iLen; i++)
            {
                ReelSymbol symbol = ReelManagerView.instance.GetSymbols(summary._bonusXp._reelPositions[i])[summary._bonusXp._symbolPositions[i]];
                Transform origin = symbol._SymbolRoot;
                _model._xp._view.AddFakeExperienceWithSpewingStars(
                    _model._lastBetAmountXp,
                    origin,
                    _model.GetExpStarAmount(),
                    false);
            }
        }
    }

    /// <summary>
    /// Returns the first non-coming-soon theme whose unlock level is exactly one above the player's
    /// current level. Reaching that level would unlock it.
    /// </summary>
    private SlotMachineLobbyConfig GetThemeUnlocked()
    {
        foreach (ThemeSpecificSettings setting in _gameSettings._themeSpecificSettings)
        {
            if (setting != null && setting.RequiresLevel() && _model._xp._expLevel + 1 == setting._unlockLevel
                && setting._theme._TagType != ThemeSelectorTags.TagType.ComingSoon)
            {
                return setting._theme;
            }
        }
        return null;
    }

    internal void RunOnEndMinigame(MiniGameBase miniGameBase, TreasurePrize genericCoinPrize, bool showCongrats)
    {
        if (OnEndMinigame != null)
        {
            OnEndMinigame(miniGameBase, genericCoinPrize, showCongrats);
        }
    }

    public bool WonXInARow(int num, bool ignoreSpecialSymbols = false)
    {
        return _model._currentSpinData.WonXInARow(num, ignoreSpecialSymbols);
    }

    public PaylineResult WonXInARowOnPaylineWithSymbol(int num, SymbolValue symbol)
    {
        return _model._currentSpinData.WonXInARowOnPaylineWithSymbol(num, symbol);
    }

    /// <summary>
    /// Finds the result with the highest count, keeping the first on ties and optionally skipping
    /// bonus and scatter symbols. It returns it only if that count equals num. For example, counts
    /// 3, 5 and 4 with num 5 return the second result, while num 4 returns null.
    /// </summary>
    public PaylineResult WonXInARowOnPayline(int num, List<PaylineResult> results, bool ignoreSpecialSymbols = false)
    {
        PaylineResult theResult = null;
        if (results != null && results.Count > 0)
        {
            int matchingCount = -1;
            for (int i = 0; i < results.Count; i++)
            {
                PaylineResult paylineResult = results[i];
                if (ignoreSpecialSymbols && (paylineResult._symbol == SymbolValue.Hi_Bonus || paylineResult._symbol == SymbolValue.Hi_Scatter))
                {
                    continue;
                }
                if (paylineResult._count > matchingCount)
                {
                    theResult = paylineResult;
                    matchingCount = paylineResult._count;
                }
            }
            if (matchingCount == num)
            {
                return theResult;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns false when the free spins feature is disabled. With an override summary, a win means
    /// it awarded free spins and the machine is not already in a free spin round. Otherwise it is a
    /// first trigger: no free spins before this spin, some now, and no retrigger on the final free
    /// spin.
    /// </summary>
    public bool WonFreeSpins(SpinResultSummary resultOverride = null)
    {
        if(GameGenieHelper.IsFeatureDisabled(GameGenieHelper.Feature.FreeSpins))
        {
            return false;
        }

        if (resultOverride != null)
        {
            return resultOverride._freeSpins > 0 && !_inFreeSpinModeOrWonFreeSpins;
        }
        return !_model._retriggerOnFinalFreeSpin && _prevNumFreeSpins == 0 && _model._numFreeSpins > 0;
    }

    /// <summary>
    /// The model's free spin state counts only until OnFreeSpinningDone sets _doneFreeSpinning.
    /// SpinReelsRoutine clears that flag again on the next spin.
    /// </summary>
    public bool _isFreeSpinningOrWonFreeSpins
    {
        get { return _model._isFreeSpinningOrWonFreeSpins && !_doneFreeSpinning; }
    }

    public bool IsSpecialSpinning()
    {
        // not ready at the time of win sound
        return _model._specialSpinCount > 0;
    }

    public bool IsSpecialSpinningOrWonSpecialSpins()
    {
        // not ready the time of the win sound
        return _model._numSpecialSpins > 0 || _model._specialSpinCount > 0;
    }

    /// <summary>
    /// A retrigger needs free spins pending before this spin and a summary, either the override or
    /// the last one, that awarded more.
    /// </summary>
    public bool WonMoreFreeSpins(SpinResultSummary resultOverride = null)
    {
        SpinResultSummary summary = resultOverride ?? _lastSpinResultSummary;
        return _prevNumFreeSpins > 0 && summary != null && summary._freeSpins > 0;
    }

    public double GetWinRatio()
    {
        return _model._currentSpinResultSummary.GetWinRatio();
    }

    /// <summary>
    /// Handles a first trigger and a retrigger differently. A first trigger raises the start event,
    /// plays the accent sound, makes the free spin effect, credits the free spin balance and waits
    /// for every start-screen coroutine. Bet buttons are greyed afterwards while spins remain. A
    /// retrigger only plays sounds and raises the retrigger event.
    /// </summary>
    private IEnumerator HandleFreeSpins(SpinResultSummary summary)
    {
        int numFreeSpins = _model._numFreeSpins;

        if (WonFreeSpins())
        {
            _inFreeSpinModeVfx = true;
            if (OnStartFreeSpins != null)
            {
                OnStartFreeSpins(numFreeSpins);
            }
            bool shouldPlaySound = instance.ShouldPlayFreeSpinsWinAccent == null || instance.ShouldPlayFreeSpinsWinAccent();
            if (shouldPlaySound)
            {
                FCSoundClip clip = AudioPlayer.instance._globalAudio._defaultToScatterSound;
                if (FCSoundClip.IsValid(clip)) AudioPlayer.instance.PlaySoundEffect(clip);
            }
            if (GameSettings.instance._isEvledex)
            {
                if (AudioPlayer.instance._globalVo != null && FCSoundClip.IsValid(AudioPlayer.instance._globalVo._freeGamesStartVO))
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalVo._freeGamesStartVO, 1f);
            }
            bool shouldMakeFreeSpinsEffect = instance.ShouldUseDefaultFreeSpinsEffect != null ? instance.ShouldUseDefaultFreeSpinsEffect() : true;
            if (shouldMakeFreeSpinsEffect)
            {
                TryCreateFreeSpinsEffect();
            }
            // Tournament point styling adds a sprite prefix to the free spin balance text. The
            // credited amount is the same either way.
            if (TournamentDataManager.instance.PrivivoStyleTournamentPoints())
            {
                CreditBalance.instanceFreeSpin.AddCredits(_model._freeSpinPayout, false, false, CreditBalanceModel.Giver.SlotMachineWin, "<sprite=0>");
            }
            else
            {
                CreditBalance.instanceFreeSpin.AddCredits(_model._freeSpinPayout, false, false, CreditBalanceModel.Giver.SlotMachineWin);
            }

            // Readers can tell that the start-screen coroutines below are still running.
            _inFreeSpinsStartScreen = true;
            if (OnStartFreeSpinsBlocking != null)
            {
                foreach (var cor in OnStartFreeSpinsBlocking)
                {
                    yield return StartCoroutine(cor(numFreeSpins));
                }
            }
            _inFreeSpinsStartScreen = false;
            if (numFreeSpins > 0)
            {
                UiManager.instance.SetBetMinusGrey(true);
                UiManager.instance.SetBetPlusGrey(true);
                UiManager.instance.SetMaxBetGrey(true);
            }
            else
            {
                SetBetButtonsNormal();
            }
        }
        else if (WonMoreFreeSpins())
        {
            bool shouldPlaySound = instance.ShouldPlayFreeSpinsWinAccent == null || instance.ShouldPlayFreeSpinsWinAccent();
            if (shouldPlaySound)
            {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultToScatterSound);
                PlayRetriggerVoiceOver();
            }
            if (GameSettings.instance._isEvledex)
            {
                PlayRetriggerVoiceOver();
            }
            if (OnRetriggerFreeSpins != null)
            {
                OnRetriggerFreeSpins(_lastSpinResultSummary._freeSpins);
            }
        }
    }

    private void PlayRetriggerVoiceOver()
    {
        if (AudioPlayer.instance._globalVo != null && FCSoundClip.IsValid(AudioPlayer.instance._globalVo._lights_VO_Retrigger))
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalVo._lights_VO_Retrigger);
    }

    /// <summary>
    /// Creates at most one free spin effect at the reel holder's position, and only when the UI has
    /// a prefab for it. It returns whether one was made.
    /// </summary>
    public bool TryCreateFreeSpinsEffect()
    {
        var prefab = _uiManagerSlotMachine._freeSpinEffectPrefab;
        if (prefab != null && _currentFreeSpinEffect == null)
        {
            _currentFreeSpinEffect = (Instantiate(prefab) as Transform);
            _currentFreeSpinEffect.parent = this.transform;
            _currentFreeSpinEffect.position = _reelsHolder.position;
            return true;
        }
        return false;
    }

    public bool TryDestroyFreeSpinsEffect()
    {
        if (_currentFreeSpinEffect != null)
        {
            Destroy(_currentFreeSpinEffect.gameObject);
            _currentFreeSpinEffect = null;
            return true;
        }
        return false;
    }

    private void CoinHitCallback(double amount)
    {
    }

    /// <summary>
    /// A delay of zero or less saves on the first step without waiting a frame.
    /// </summary>
    public IEnumerator SaveAfterDelay(float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        DataPersister.instance.SaveData();
    }

    /// <summary>
    /// Skips the flow when one is already running or any blocker callback says so. Otherwise it
    /// ends autospin, shows the out-of-coins message and starts OutOfCoinsCor, which clears _oocCor
    /// when done.
    /// </summary>
    public void DoOutOfCoins(float windowDelay = 0f)
    {
        if (_oocCor != null)
        {
            ZENLANIX.Debug.Log("DoOutOfCoins: already in ooc flow, doing nothing");
            return;
        }

        for (int i = 0; i < _shouldBlockOocFlow.Count; i++)
        {
            if (_shouldBlockOocFlow[i]())
            {
                ZENLANIX.Debug.Log("DoOutOfCoins: blocked by ooc callback");
                return;
            }
        }
        ZENLANIX.Debug.LogWarning("DoOutOfCoins: OUT OF COINS!!!");

        SetAutoSpin(false);

        if (InformationMessages.instance != null)
        {
            InformationMessages.instance.ShowOutOfCoins();
            if (GameSettings.instance._isDorbetorOrCymerio)
            {
                CreditBalance.instanceLastWin.Reset();
            }
        }
        _oocCor = StartCoroutine(OutOfCoinsCor(windowDelay));
    }

    private IEnumerator OutOfCoinsCor(float windowDelay)
    {
        // ran into a infinite call like crazy when we called this multiple times and has server flags 
        if (System.DateTime.UtcNow >= _oocEventLimiter)
        {
            // At most one save and out-of-coins event per minute, however often the flow restarts.
            _oocEventLimiter = System.DateTime.UtcNow.AddMinutes(1);
            DataPersister.instance.SaveData(true, false, true); // we need log to be saved to know what slot they ran out of coins
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.out_of_coin)
            {
                bet = (ulong)_model.GetBetAmount(false)
            }, true);
        }

        // The gameplay simulator skips the window delay.
        float delay = windowDelay;
        if (_gameplaySimulator)
        {
            delay = 0;
        }

        yield return new WaitForSeconds(delay);

        // The piggy bank shows only when the previous out-of-coins flow showed a promo or the coin
        // store and the piggy bank content is downloaded. Showing it clears the flag, so the two
        // options take turns.
        bool showPiggyBank = _showedPromoOrCoinStorePrev && PiggyBankWindow.ShouldHighlightPiggyBank(true);
        if (showPiggyBank && !DownloadManager.instance.IsThemeDownloaded("piggy-bank"))
        {
            // Don't show piggy bank if it couldn't be downloaded
            showPiggyBank = false;
        }

        // first check if a sale is active and show that
        // otherwise, check if the player can play in a tournament

        if (!showPiggyBank)
        {
            bool foundPromo = PromoManager.TriggerPromo(PromoInfo.TriggerType.Active, PromoInfo.PromoType.Sale, true);
            if (!foundPromo)
            {
                // The promo search tries an active sale first, then a tournament-specific or plain
                // out-of-coins promo. A failed tournament search falls back to the plain one. With
                // no promo at all, the coin store opens.
                PromoInfo.TriggerType triggerType =
                    TournamentDataManager.instance.CanPlayInTournament() ?
                        PromoInfo.TriggerType.OocTourney :
                        PromoInfo.TriggerType.OocNoTourney;

                foundPromo = PromoManager.TriggerPromo(triggerType, PromoInfo.PromoType.None, true);

                if (!foundPromo && triggerType == PromoInfo.TriggerType.OocTourney)
                {
                    foundPromo = PromoManager.TriggerPromo(PromoInfo.TriggerType.OocNoTourney, PromoInfo.PromoType.None, true);
                }
            }
            if (foundPromo)
            {
                yield return new WaitForSeconds(1f);
            }
            else
            {
                UiManager.instance.ShowIAPScreen(true);
            }
            _showedPromoOrCoinStorePrev = true;
        }
        else
        {
            UiManager.instance.ShowPiggyBankWindow();
            _showedPromoOrCoinStorePrev = false;
            yield return new WaitForSeconds(1f);
        }

        DataPersister.instance._data.oocDate = ServerTimeManager.instance.GetServerTimeUtcNow(false);

        // The flow counts as running until every window block is lifted, so DoOutOfCoins stays
        // blocked while the player is in the store or promo.
        while (WindowManager.instance.IsBlocked())
        {
            yield return null;
        }
        ZENLANIX.Debug.Log("OutOfCoinsCor: ooc flow complete");
        _oocCor = null;
    }

    /// <summary>
    /// Marks the round finished in the view flags. Outside the simulators it also hides the free
    /// spin slider, removes the effect, restores the bet buttons and asks Brain to save.
    /// </summary>
    public void OnFreeSpinningDone()
    {
        _doneFreeSpinning = true;
        _inFreeSpinModeOrWonFreeSpins = false;
        _inFreeSpinModeVfx = false;
        if (!_gameplaySimulator && !_simulatorRunning)
        {
            if (SliderFreeSpins.instance != null)
            {
                SliderFreeSpins.instance.Hide();
            }
            TryDestroyFreeSpinsEffect();
            SetBetButtonsNormal();
            Brain.instance.SaveSoon();
        }
    }

    public string GetFreeSpinsText(int cnt)
    {
        return string.Format("{0} free spins", cnt);
    }

    public string GetFreeSpinResultsText(int numFreeSpins, double payout)
    {
        return string.Format("{0:N0}] with [{1}] free spins[", payout, numFreeSpins);
    }

    /// <summary>
    /// A count of exactly 1 gets the singular wording. Any other count, zero included, uses the
    /// plural form.
    /// </summary>
    public string GetMinigamePlaysText(int cnt)
    {
        if (cnt == 1)
        {
            return "a free mini-game play";
        }
        return string.Format("{0} free mini-game plays", cnt);
    }

    /// <summary>
    /// Fired by PaylineController when payline display finishes. It chains a spin after 0.1 seconds
    /// if ShouldSpinAgain allows it at this point.
    /// </summary>
    private void PaylineResultsDone()
    {
        if (ShouldSpinAgain())
        {
            StartCoroutine(SpinAgainWithDelayCor(0.1f));
        }
    }

    /// <summary>
    /// Ignored while the machine is inactive, because coroutines cannot start then. Otherwise it
    /// retries after half a second.
    /// </summary>
    public void SpinAgain()
    {
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }
        StartCoroutine(SpinAgainWithDelayCor(0.5f));
    }

    private IEnumerator SpinAgainWithDelayCor(float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        TrySpinAgain();
    }

    /// <summary>
    /// Passes false so an automatic retry never turns into a quick stop of a spin already running.
    /// </summary>
    public void TrySpinAgain()
    {
        if (ShouldSpinAgain())
        {
            SpinReels(false);
        }
    }

    /// <summary>
    /// The order of checks matters. It refuses when the machine is inactive, in transition or
    /// outside the slot machine state, while the end of a spin is handled, during count-ups or coin
    /// loops, and in reel edit mode. Pending special spins always continue, and free spins continue
    /// unless the option for non-automatic free spins is on. A remembered tap comes before the
    /// quick-stop pause, which itself comes before autospin.
    /// </summary>
    private bool ShouldSpinAgain()
    {
        if (!this.enabled || !this.gameObject.activeInHierarchy)
        {
            return false;
        }
        
        if (UiManager.instance._inStateTransition)
        {
            return false;
        }
        if (UiManager.instance._state != UiState.SlotMachine)
        {
            return false;
        }
        if (_isHandlingEndOfSpin)
        {
            return false;
        }

        // if we're counting up lets not spin yet
        if (IsCountingUp())
        {
            return false;
        }
        if (SpewManager.instance._coinsLoopRunning)
        {
            return false;
        }
        if (_editReelMode)
        {
            return false;
        }
        if (_model._numSpecialSpins > 0)
        {
            return true;
        }
        if (_model._isFreeSpinningOrWonFreeSpins && _model._numFreeSpins > 0)
        {
            if (OptionsScreen._nonAutoFreeSpin)
                return false;

            return true;
        }
        if (_triedToSpin)
        {
            return true;
        }
        if (_didQuickStop && !_forcedQuickStop)
        {
            return false;
        }
        if (_isAutoSpinning)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears payline display, stops animation on every visible 2D symbol, lets subscribers reset,
    /// and stops any count-up and off-screen animations before the next board appears.
    /// </summary>
    public void ResetSymbolsAndPaylineForSpin()
    {
        PaylineController.instance.ResetForSpin();
       
        ReelManagerView.instance.ForEachReel(reel =>
        {
            foreach (ReelSymbol visibleSymbol in reel._symbolsVisible)
            {
                ReelSymbol2D symbol = visibleSymbol as ReelSymbol2D;
                if (symbol != null)
                {
                    symbol.StopAllCoroutines();
                    symbol.StopPlayingAnimation();
                }
            }
        });
        

        if (OnResetForSpin != null)
        {
            OnResetForSpin();
        }

        StopCountUp();
        OffScreenCameras.instance.ResetForSpin();
    }

    /// <summary>
    /// Finishes every balance animation at once. The free spin balance is left running while the
    /// quest reward screen blocks.
    /// </summary>
    public void StopCountUp()
    {
        if (CreditBalance.instanceLastWin != null)
        {
            CreditBalance.instanceLastWin.StopCreditsAnimation(false);
        }
        if (CreditBalance.instanceTotalCredits != null)
        {
            CreditBalance.instanceTotalCredits.StopCreditsAnimation(false);
        }
        if (CreditBalance.instanceFreeSpin != null && !QuestRewardScreen._blocking)
        {
            CreditBalance.instanceFreeSpin.StopCreditsAnimation(false);
        }
        if (CreditBalance.instanceGems != null)
        {
            CreditBalance.instanceGems.StopCreditsAnimation(false);
        }

        SpewManager.instance.StopCoinsLoop();

        if (_gameSettings._isLights && UiManagerLights.instance != null)
        {
            UiManagerLights.instance.AnimateCredits(false, true);
        }
    }

    /// <summary>
    /// True when any balance display is still animating. Both SpinReels and ShouldSpinAgain use
    /// this to avoid starting a spin mid count-up.
    /// </summary>
    public bool IsCountingUp()
    {
        if (CreditBalance.instanceLastWin != null && CreditBalance.instanceLastWin._uiIsUpdating)
        {
            return true;
        }
        if (CreditBalance.instanceTotalCredits != null && CreditBalance.instanceTotalCredits._uiIsUpdating)
        {
            return true;
        }
        if (CreditBalance.instanceFreeSpin != null && CreditBalance.instanceFreeSpin._uiIsUpdating)
        {
            return true;
        }
        if (CreditBalance.instanceGems != null && CreditBalance.instanceGems._uiIsUpdating)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks the button, level-up, an optional credit debug check, affordability and server spins.
    /// It then sets Spinning, pays for the spin, and waits on any spin lockout before generating
    /// the final board. After that it runs the before-spin hooks, starts the reels and sound, and
    /// applies any quick stop that was asked for during the start.
    /// </summary>
    IEnumerator SpinReelsRoutine()
    {
        if (!_uiManagerSlotMachine._spinButton.enabled)
        {
            ZENLANIX.Debug.Log("not spinning: spin button is not enabled");
            yield break;
        }
        if (ExpManager.instance.IsLevelingUp())
        {
            ZENLANIX.Debug.Log("not spinning: we are leveling up");
            yield break;
        }

        if (_tripleJackpotEffect != null)
        {
            _tripleJackpotEffect.StopAnimation();
        }

        _stoppedAnimatingSymbols = false;

        // With the debug flag on and outside free spin visuals, the spin is refused when saved
        // coins and displayed coins differ by 900 or more in either direction.
        if (_creditBalanceDebug && !_inFreeSpinModeVfx)
        {
            double displayedCredits = CreditBalance.instanceTotalCredits._displayedCredits;
            ObscuredDouble modelCredits = DataPersister.instance._data.numCoins;
            ZENLANIX.Debug.Log("CreditBalanceDebug: model=" + modelCredits.ToString("N0") + " view=" + displayedCredits.ToString("N0"));
            double difference = ((double)modelCredits) - displayedCredits;
            if (difference >= 900 || difference <= -900)
            {
                ZENLANIX.Debug.LogError("credit balance mismatch!");
                _triedToSpin = false;
                yield break;
            }
        }
        _model.InvokeOnBeforeSpinStart();
        // Before-spin listeners run first, so they can change what the spin costs before
        // affordability is checked.
        if (_model.CanPayForSpin() == false)
        {
            DoOutOfCoins();
            ZENLANIX.Debug.Log("not spinning: out of coins");
            _triedToSpin = false;
            yield break;
        }
        if (!ServerSpinsManager.HasMoreSpins())
        {
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "ServerSpinsManager.OutOfSpins");
            yield break;
        }

        // Set before paying, so a tap from here on goes to the quick stop branch of SpinReels
        // instead of starting a second routine.
        _state = State.Spinning;

        _model.InitSpin();

        _uiManagerSlotMachine.AnimateSpinButton();

        if (_model._numFreeSpins > 0 || _model._numSpecialSpins > 0 || QuestManager.instance.IsFreeMaxBetQuest())
        {
            UiManager.instance.SetBetMinusGrey(true);
            UiManager.instance.SetBetPlusGrey(true);
            UiManager.instance.SetMaxBetGrey(true);
        }
        else
        {
            SetBetButtonsNormal();
        }
        _doneFreeSpinning = false;

        ResetSymbolsAndPaylineForSpin();
        // The model's free spin mode is cleared for each spin. EnableFreeSpinMode below turns it
        // on again when the board calls for it.
        _model.DisableFreeSpinMode();

        // Changed order of the cleanup, as the spin function has dependencies to cleanup functions
        UiManager.instance.SetSlotMachineButtonStatusForSpin(false);
        if (_model._isFreeSpinningOrWonFreeSpins)
        {
            _totalFreeSpins++;
        }

        // The model decides whether this spin is paid, a free spin or a special spin, and deducts
        // coins only for a paid spin. The branches below just count free spins and log.
        SlotMachineModel.SpinType spinType = _model.PayCreditsToSpin();
        if (spinType == SlotMachineModel.SpinType.Paid)
        {
            if (!_simulatorSkipLogs)
            {
                ZENLANIX.Debug.Log("SpinReels: Paid spin. bet=" + _model._lastBetAmount.ToString("N0") + " newBalance=" + DataPersister.instance._data.numCoins.ToString("N0") + " autospin=" + _isAutoSpinning + " theme=" + (_themeConfig == null ? "null" : _themeConfig._id));
            }
        }
        else if (spinType == SlotMachineModel.SpinType.FreeSpin)
        {
            _bonusGameFreeSpinsDone++;
            if (!_simulatorSkipLogs)
            {
                ZENLANIX.Debug.Log("SpinReels: Free spin. bet=" + _model._lastBetAmount.ToString("N0") + " freeSpinsLeft=" + _model._numFreeSpins + " theme=" + (_themeConfig == null ? "null" : _themeConfig._id));
            }
        }
        else if (spinType == SlotMachineModel.SpinType.Special)
        {
            if (!_simulatorSkipLogs)
            {
                ZENLANIX.Debug.Log("SpinReels: Special spin. bet=" + _model._lastBetAmount.ToString("N0") + " specialSpinCount=" + _model._specialSpinCount + " theme=" + (_themeConfig == null ? "null" : _themeConfig._id));
            }
        }

        _model.ActivateOverridedForcedWin();

        int numSpins = _model.IncrementSpinCounter(spinType);

        // Schedules a collection ten frames ahead on every tenth paid spin. For example, paid spin
        // number 20 at frame 500 sets the collection for frame 510.
        if (spinType == SlotMachineModel.SpinType.Paid && ((numSpins % 10) == 0))
        {
            _gcFrame = Time.frameCount + 10;
        }

        _spinStartTime = Time.time;
        _isStopping = false;
        _isStarting = true;
        _didQuickStop = false;
        _forcedQuickStop = false;
        _shouldStopAfterStart = false;
        _bonusGameWinnings = 0;

        // Checked each frame until another system lowers the lockout. The spin is already paid for
        // while it waits.
        while (_spinLockout > 0)
        {
            ZENLANIX.Debug.Log("spin lockout: " + _spinLockout);
            _isWaitingToSpinFromLockout = true;
            yield return 1;
        }

        _isWaitingToSpinFromLockout = false;

        // The final board is generated and the end-of-spin logic run before the reels move, so the
        // reels spin toward a known result.
        _model.GenerateAndApplyFinalBoard();
        _model.RunOnEndOfSpin();

        ReelSpinManager.instance.SetupSpin(true, _model._currentSpinData);
        bool freespinEnabled = EnableFreeSpinMode();

        if (freespinEnabled && _gameplaySimulator && OnStartFreeSpinsBlockingSimulator != null)
        {
            OnStartFreeSpinsBlockingSimulator(_model._currentSpinData);
        }

        // The reel count is set after setup and before spinning, ready for ReelHasStopped to count
        // down.
        _numReelsSpinning = _model._reelsConfig._NumReels;

        if (OnBeforeSpinReelsBlocking != null)
        {
            // _allowForceStop is cleared while the before-spin coroutines run and then restored,
            // so anything reading it during them sees false.
            bool forceStop = _allowForceStop;

            _allowForceStop = false;

            foreach (var cor in OnBeforeSpinReelsBlocking)
            {
                yield return StartCoroutine(cor());
            }

            _allowForceStop = forceStop;
        }

        if (OnBeforeSpinReels != null)
        {
            OnBeforeSpinReels();
        }
        TryPlaySpinLoopSound();

        // doing this so that we can handle most of the end of spin events after the reels stop spinning.
        WindowManager.instance.AddWindowBlock("Spin Start");

        ReelSpinManager.instance.Spin();

        if (OnSpinStart != null)
        {
            OnSpinStart();
        }

        if (OnSpinStarted != null)
        {
            OnSpinStarted();
        }

        // From here DoQuickStop stops the reels directly. A stop asked for during the start is
        // applied below when force stop is allowed.
        _isStarting = false;

        if (_shouldStopAfterStart && _allowForceStop)
        {
            DoQuickStop();
        }

        // In point-style tournaments each spin spews points worth the last bet. During free spins
        // after the first one counted, they fly to the free spin balance.
        if (TournamentDataManager.instance.PrivivoStyleTournamentPoints())
        {
            double points = TournamentDataManagerModel.GetNormalPointsForBet(_model._lastBetAmount);
            if (_model._isFreeSpinningOrWonFreeSpins && _totalFreeSpins != 0)
            {
                SpewManager.instance.SpewTournamentPoints(points, 0.1f, _spewCoinsTransform, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0f, false, "<sprite=0>");
            }
            else
            {
                SpewManager.instance.SpewTournamentPoints(points, 0.1f, _spewCoinsTransform, null, null, null, 0f, !GameLoadingManager._tabletSlotMachine, string.Empty);
            }
        }
    }

    public bool IsGeneratingSpinDoctorSpins()
    {
        return false;
    }

    /// <summary>
    /// Normal paid spins feed full results into spin tracking. Free and special spins record only
    /// the bet and payout for win frequency.
    /// </summary>
    private void AddSpinResult()
    {
        if (IsGeneratingSpinDoctorSpins())
        {
            return;
        }

        bool isNormalSpin = !_model._isFreeSpinningOrWonFreeSpins && _model._specialSpinCount == 0 && _model._currentSpinResultSummary._specialSpins == 0;

        if (isNormalSpin)
        {
            _spinTracking.AddSpinResult((float)(double)_model._lastBetAmount, _model._currentSpinResultSummary);
        }
        else
        {
            _spinTracking.AddWinFrequency((float)(double)_model._lastBetAmount, _model._currentSpinResultSummary._totalPayout);
        }
    }

    /// <summary>
    /// Asks the model to enter free spin mode for this spin's result and, on success, resets the
    /// view's free spin counters.
    /// </summary>
    private bool EnableFreeSpinMode()
    {
        if (_model.EnableFreeSpinMode(false))
        {
            ActivateFreeSpinMode();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Remembers the payout at the start of the round and restarts the per-round free spin count at
    /// zero.
    /// </summary>
    public void ActivateFreeSpinMode()
    {
        _lastFreeSpinPayout = _model._freeSpinPayout;
        _totalFreeSpins = 0;
        _inFreeSpinModeOrWonFreeSpins = true;
    }

    public bool IsSpinningOrEndOfSpin
    {
        get { return _isSpinning || _isHandlingEndOfSpin; }
    }

    /// <summary>
    /// Picks a random default reel spin loop (the upper bound of Random.Range for integers is
    /// exclusive). The callback stores the playing source so DoQuickStop and ReelHasStopped can
    /// fade it out.
    /// </summary>
    private void TryPlaySpinLoopSound()
    {
        FCSoundClip clip = null;
        if (clip == null)
        {
            FCSoundClip[] candidates = null;
            if (AudioPlayer.instance._globalAudio != null)
                candidates = AudioPlayer.instance._globalAudio._defaultReelSpinLoops;
            if (candidates != null && candidates.Length > 0)
            {
                clip = candidates[Random.Range(0, candidates.Length)];
            }
        }

        if (FCSoundClip.IsValid(clip))
        {
            float fadeInTime = 0f;
            AudioPlayer.instance.PlaySoundEffect(clip, fadeInTime, 1f, (src) => { _reelSpinSoundSource = src; });
        }
    }

    /// <summary>
    /// Reads from the model's final board, which holds a value only after
    /// GenerateAndApplyFinalBoard ran for the current spin.
    /// </summary>
    public SymbolSpriteData GetFinalBoardSymbolData(int reelId, int index)
    {
        return _model._symbolCollectionManagerModel._finalBoard[reelId][index];
    }

    /// <summary>
    /// After a one second wait, it runs the spin resolver on the same final board 1000 times for
    /// each requested simulation, without moving reels or paying.
    /// </summary>
    private IEnumerator DoSpinSimulations()
    {
        yield return new WaitForSeconds(1f);
        ZENLANIX.Debug.Log("Doing " + _numberOfSimulations + " 1000 spin simulations.");
        for (int i = 0; i < _numberOfSimulations; i++)
        {
            for (int j = 0; j < 1000; j++)
            {
                _model._spinResolver.ProcessSpinResult(_model._symbolCollectionManagerModel._finalBoard);
            }
        }
    }

    private void ShowPaytable()
    {
        UiManager.instance.ShowPaytable(PaytablePage.Layout.None, 0, false);
    }

    /// <summary>
    /// Runs once until the next spin clears _stoppedAnimatingSymbols. It resets symbols and
    /// paylines, drops the end-of-spin flag and stops every coroutine on this component.
    /// </summary>
    public void StopTest()
    {
        if (!_stoppedAnimatingSymbols)
        {
            _stoppedAnimatingSymbols = true;
            ResetSymbolsAndPaylineForSpin();
            _isHandlingEndOfSpin = false;
            StopAllCoroutines();
        }
    }

    private void ButtonSpinReels()
    {
        UiManager.instance.SpinReels();
    }

    private void ButtonBetDecrease()
    {
        UiManager.instance.BetDecrease();
    }

    private void ButtonBetIncrease()
    {
        UiManager.instance.BetIncrease();
    }

    #region SOUNDS

    private void PlaySound(FCSoundClip clip)
    {
        if (FCSoundClip.IsValid(clip)) AudioPlayer.instance.PlaySoundEffect(clip);
    }

    #endregion SOUNDS

    #region SIMULATOR

    /// <summary>
    /// True in any simulator mode. Spin logging in SpinReelsRoutine checks it to stay silent during
    /// bulk runs.
    /// </summary>
    [HideInInspector] public bool _simulatorSkipLogs
    {
        get { return _simulatorRunning || _simulatorAllRunning || _gameplaySimulator; }
    }
    [HideInInspector] public bool _simulatorAnyRunning
    {
        get { return _simulatorRunning || _simulatorAllRunning; }
    }

    #endregion SIMULATOR

    /// <summary>
    /// Machine states held in _state. Idle and Spinning are set in this class, MinigGame backs
    /// _inBonusGame, and other states are reached only through ChangeState calls.
    /// </summary>
    public enum State
    {
        Idle = 0,
        HandlingResults = 1,
        MinigGame = 2,
        FreeSpinsSummary = 3,
        Spinning = 4,
        FreeSpinsStartScreen = 5,
    }
}
