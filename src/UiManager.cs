/*
 * Moves the game's top-level UI between the lobby, a loaded slot machine and full-screen windows,
 * and sends buttons, dialogs, loading screens and cloud-save reloads through that state. The state
 * is held in _state, _parentState and the _inStateTransition flag. HideLobbyAndLoadSlotMachine,
 * ShowLobbyCor, OnOtherUiOpen and OnOtherUiClosed set them, and the button handlers read them
 * through CacheSlotMachineButtonClick, GoBack and IsInLobby to defer or drop clicks that arrive
 * during a transition. A machine load goes from theme selection through a download or a Resources
 * load into LoadSlotMachineAssetBundleCor, which builds the machine and then hides the lobby.
 * Going back reverses this under a loading screen that stays up until every named block on it is
 * removed. Most windows are requested by footprint name through WindowManager or
 * AsynchronousLoadingManager, and the dim overlays are counted so nested windows share one fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using System.Linq;
using JsonFx.Json;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Scene-wide singleton that Awake stores in instance. Other components call it to change screens
/// or show windows. Most methods assume that Awake has run and that the bar, lobby, window and
/// audio singletons they touch already exist.
/// </summary>
public class UiManager : MonoBehaviour {
    #region FIELDS
    #region Component References
    public Canvas _canvas;
    public Camera _cameraUi;
    public AnimationCurve _bounceCurve;                     // Bounce
    public AnimationCurve _easeInOutCurve;
    public AnimationCurve _easeInCurve;
    public AnimationCurve _easeOutCurve;
    /// <summary>
    /// _prizeMoveCurve and _prizeMoveCurveUp drive GenericMoveTransformInArcCor. The first maps
    /// normalised time to progress along the straight path. The second maps it to how much of the
    /// sideways arc offset is added, so an up-curve that starts and ends at zero gives an arc that
    /// returns to the line.
    /// </summary>
    public AnimationCurve _prizeMoveCurve;
    public AnimationCurve _prizeMoveCurveUp;
    public AnimationCurve _prizeScaleCurve;
    public AnimationCurve _prizeTextScaleCurveIn;
    public AnimationCurve _prizeTextScaleCurveOut;
    public AnimationCurve _textComeInCurve;

    protected static Vector3 _youWonXSize = new Vector3(35, 35, 1);

    /// <summary>
    /// Awake rebuilds this list in play mode: the top bar's buttons first, then the bottom bar's.
    /// SetUiButtonStatus toggles all of them together, skipping null entries, and GetUiButtonStatus
    /// reads the first entry as the value for the whole set.
    /// </summary>
    public List<tk2dFcButtonWrapper> _uiButtons;

    public SlotMachine _slotMachine;
    public SlotMachineModel _slotMachineModel;
    public UiManagerSlotMachine _slotMachineUi;
    public GameObject _spinnerPrefab;

    public AssetBundleRemovedGlobalSprites _removedSprites;

    public UIComponent _mainScreenMiddle;                    // Lobby back
    public BlackLayer[] _blackLayers;
    private int _numBlackLayers;        // number of things telling it not to unhide.  This makes it uses LIFO to hide and unhide
    /// <summary>
    /// The overlay image that is currently shown or fading. It is reused by every later fade while
    /// the counter is above zero, and is cleared only when a fade to alpha zero completes. That is
    /// why a different style asked for mid-nesting still fades the same image.
    /// </summary>
    private Image _currentBlackLayer;
    /// <summary>
    /// The fade running on the overlay. SetBlackLayer completes it before starting another, so two
    /// fades never fight over the same image and the old completion callback runs before the new
    /// fade begins.
    /// </summary>
    private Tween _blackLayerTween;
    /// <summary>
    /// Canvas sorting layer and order captured in Awake. RestoreBlackLayerOrder returns to these
    /// values after SetBlackLayerOrder has moved the canvas for a tutorial or recycle window.
    /// </summary>
    private string _originalCanvasLayerName;
    private int _originalCanvasLayerOrder;

    public TextMeshProUGUI _debugText;
    public GameObject _backToLobbyLoadingScreen;
    public CanvasGroup _backToLobbyLoadingBg;
    public TextBoxProxy _backToLobbyLoadingText;
    public LoadingScreenHintManager _hintManager;

    /// <summary>
    /// Handle to the BackToLobbyTimer watchdog, kept so HideBackToLobbyLoading can stop it once the
    /// loading screen really closes. It is null whenever no watchdog is running.
    /// </summary>
    private Coroutine _loadingScreenWaitCor;

    /// <summary>
    /// Block name that ShowLobbyCor registers when it leaves a machine. The back-to-lobby loading
    /// screen stays up until this exact string is passed to HideBackToLobbyLoading or
    /// RemoveBackToLobbyBlock, because blocks are matched by string equality.
    /// </summary>
    public const string NORMAL_BLOCK = "UIManager: Normal Lobby Load";

    /// <summary>
    /// Only the y component is used. GetLobbyHidePosition negates it, so the default of -1000 parks
    /// the lobby scroll rect at y = 1000 while a machine is shown.
    /// </summary>
    public Vector3 _lobbyPositionOut = new Vector3(0f, -1000f, 0f);
    public float _creditBalanceCountupDelaySeconds = 0.1f;

    // Used to call other actions once in slot machine button status
    private event Action _onSlotMachineButtonEnableCallback;
    /// <summary>
    /// Multicast event. SpinReels raises it before every spin request it forwards. Subscribers join
    /// and leave through AddOnMakeActionCallback and RemoveOnMakeActionCallback.
    /// </summary>
    private event Action _onMakeAction;
    /// <summary>
    /// Raised by SetBlackLayer with true whenever an overlay style other than None is applied, and
    /// with false when the style is None. It is raised before the fade starts, not when the fade
    /// ends.
    /// </summary>
    public event Action<bool> _onBlackScreenChanged;

    //fired just when the LOBBY is shown.
    public event Action _onLobbyShow;

    /// <summary>
    /// Raised from LoadSlotMachineAssetBundleCor only when the theme being entered differs from the
    /// last id stored in the save log. Re-entering the same machine does not raise it.
    /// </summary>
    public event Action<SlotMachineThemeConfig> _onSlotMachineChanged;
    public event Action _onShowBackToLobbyLoadingScreen;

    /// <summary>
    /// Keyed by lowercase theme id and filled once in Awake from the game settings asset. When two
    /// configs share an id, the first entry wins and later ones are skipped.
    /// </summary>
    public Dictionary<string, SlotMachineLobbyConfig> _themeConfigs = new Dictionary<string, SlotMachineLobbyConfig>();

    //fired every time the Paytable window closes. Also gets fired in Legacy classic when closing the paytable from the settings option
    public event Action _onPaytableClosed;
    #endregion
    #region State tracking
    /// <summary>
    /// True while the UI is animating between the lobby, a machine and windows. While it is set,
    /// GoBack swallows input, CacheSlotMachineButtonClick defers clicks until it clears, and
    /// IsInLobby reports false. PrepareShowingFullscreenWindow also sets it.
    /// </summary>
    public bool _inStateTransition = false;
    /// <summary>
    /// Static so it can be set before this object exists. When true, SetPhysicsSettings keeps the
    /// lobby's physics timestep even while a machine is the current state.
    /// </summary>
    public static bool _needsPhysics = false;

    /// <summary>
    /// _state is what the player sees now, including FullScreenWindow. _parentState is the lobby or
    /// machine underneath, which OnOtherUiClosed restores. _lastState records the parent at the
    /// moment OnOtherUiOpen ran.
    /// </summary>
    public UiState _state;
    public UiState _lastState;
    public UiState _parentState;
    /// <summary>
    /// Non-null while a full-screen window is up. SetUiButtonsToProperStatus keeps the bar buttons
    /// off while it is set, ResetDataCor keeps looping until it clears, and EnterThemeDelayedCor
    /// waits for it to become null.
    /// </summary>
    public iWindow _currentFullScreenWindow;

    /// <summary>
    /// Deferred action run by BackButtonPressed and PrepareShowingFullscreenWindow before they
    /// change screens. It is not cleared here, so it runs on each such call until its owner resets
    /// it.
    /// </summary>
    public Action _pendingExpManagerStars = null;
    /// <summary>
    /// True only while AddCreditsButton is choosing between the piggy bank and the coin store. It
    /// is set back to false on the paths that finish that choice.
    /// </summary>
    public bool _tryingToShowCoinStore = false;
  
    /// <summary>
    /// Theme id to enter once the lobby tiles exist. EnterThemeWhenReady clears it when no matching
    /// tile is found, and PlayGameLoadedAnimations only sets it when an id is given.
    /// </summary>
    public string _loadThemeWhenReady;

    // used to cache up to one click during a state transition, which will run right after the state transition is over
    private bool _callAfterTransition;

    /// <summary>
    /// Reference height of 768 divided by the real screen height. For example, a 1536-pixel-tall
    /// screen gives 768 / 1536 = 0.5.
    /// </summary>
    private float _screenRatio;

    /// <summary>
    /// Pairs the waiting coroutine with the callback it will run, so CacheSlotMachineButtonClick
    /// can tell whether the same click is already waiting and skip caching it twice.
    /// </summary>
    private class CallAfterTransitionEntry {
        public IEnumerator _cor;
        public Action _callback;
    }
    /// <summary>
    /// Set by CacheSlotMachineButtonClick and set back to null by CallAfterTransition after the
    /// cached click has run. Only the most recent cached click is remembered here.
    /// </summary>
    private CallAfterTransitionEntry _callAfterTransitionEntry = null;

    /// <summary>
    /// Taken from GameSettings in Awake. It maps window and feature names to the prefab or resource
    /// paths that almost every Show method in this class passes to WindowManager or
    /// AsynchronousLoadingManager.
    /// </summary>
    public PrefabFootprintConfig _footprint { get; private set; }
    #endregion
    #region Loading Settings
    /// <summary>
    /// Assigned in Awake. The static helpers, such as IsInLobby and GetThemeLobbyConfig, read it;
    /// IsInLobby returns false until it is set.
    /// </summary>
    public static UiManager instance;
    /// <summary>
    /// _loaded guards the one-time branch of OnDataLoaded and is cleared by a full ResetDataCor so
    /// that branch can run again. _fullyLoaded is set by PlayGameLoadedAnimations and gates
    /// ShowBackToLobbyLoading.
    /// </summary>
    public bool _loaded = false;
    public bool _fullyLoaded = false;
    public bool _enteringLobbyAnimationsPlaying = false;

    /** Piggy bank download. */
    private DownloadRequest _piggyBankRequest;

    #endregion
    #region Reel Audio
    /// <summary>
    /// Copied from HideLobbyAndLoadSlotMachine's tryEnterTournament argument. It is then forced
    /// true when the theme has a progressive tournament and does not set _forceNoJackpot.
    /// </summary>
    public bool _enterTournament = false;
    /// <summary>
    /// Filled asynchronously by the PlaySoundEffect callback in PlayFirstMusic, so it can still be
    /// null just after _ambientMusicStarted becomes true. PlayFirstMusic restarts the ambience in
    /// that case.
    /// </summary>
    [HideInInspector]
    public AudioSource _ambientMusic = null;
    [HideInInspector]
    public bool _ambientMusicStarted = false;
    #endregion
    #region Load Machine / Load Asset Bundle
    /// <summary>
    /// Prefab loaded from Resources for the current theme. HideLobbyAndLoadSlotMachine clears it
    /// together with _themeConfig when a different theme is chosen, so the next Resources load does
    /// not reuse the old machine.
    /// </summary>
    private GameObject _lastSlotMachineResource = null;
    /// <summary>
    /// _themeConfig is the loaded theme component that the machine is built from.
    /// _themeConfigForLobby is the theme the player last picked. Downloads and bundles for any
    /// other theme are rejected by comparing against its id.
    /// </summary>
    public SlotMachineThemeConfig _themeConfig = null;
    public SlotMachineLobbyConfig _themeConfigForLobby = null;
    /// <summary>
    /// True for the whole run of ResetDataCor. ShouldLoadSlotMachine refuses to load a machine
    /// while it is set.
    /// </summary>
    private bool _isDataResetting;

    /// <summary>
    /// Copied from HideLobbyAndLoadSlotMachine's immediately argument.
    /// LoadSlotMachineAssetBundleCor reads it later, after loading has finished asynchronously, to
    /// decide whether HideLobby animates.
    /// </summary>
    private bool _loadSlotMachineImmediately;
    /// <summary>
    /// Time.time when a machine load began. The same moment is sent as the value of the load-start
    /// tracking event.
    /// </summary>
    public float _slotMachineLoadStartTime;
    #endregion
    #region Tracking
    // Guest login tracking to prompt for login
    private TournamentIdentityScreen _tournamentFacebookIdentityScreen;
    #endregion
    #endregion
    #region PROPERTIES/GETTERS
    /// <summary>
    /// Set when Options or Sidebar is pressed while the machine is busy. CheckForOptions consumes
    /// it and reopens Options.
    /// </summary>
    public bool _showOptionsAtEndOfSpin { get; set; }

    /// <summary>
    /// True when the machine is either the visible state or the parent under a full-screen window.
    /// Sidebar setup uses it to tell lobby from machine.
    /// </summary>
    public bool InSlotMachine {
        get {
            if (_parentState == UiState.SlotMachine || _state == UiState.SlotMachine) return true;
            return false;
        }
    }

    /// <summary>
    /// True during any state transition, or while the machine is in a bonus game, spinning or
    /// finishing a spin, or playing its intro. OptionsButtonPressed, SidebarButtonPressed and
    /// GoBack answer it by calling SpinReels instead of opening anything.
    /// </summary>
    private bool WaitingOnSlotMachine {
        get { return _inStateTransition || (SlotMachine.instance != null && (SlotMachine.instance._inBonusGame || SlotMachine.instance.IsSpinningOrEndOfSpin || SlotMachine.instance._introPlaying)); }
    }
    #endregion

    #region Awake/Start
    /// <summary>
    /// Registers the singleton, builds the theme lookup and the bar button list, and prepares the
    /// back-to-lobby loading screen. The buttons start disabled and stay so until WaitForLoaded
    /// runs after data loads.
    /// </summary>
    private void Awake() {
        _loaded = false;

        ZENLANIX.Debug.Log("UiManager Awake: " + Time.realtimeSinceStartup);
        instance = this;

        _screenRatio = 768f / Brain._realScreenHeight;

        // Make sure screen scaling factor is set before loading footprint
        Brain.instance.GetScreenSize();

        // Add theme data keys to dictionary so we can more quickly find information about tiles later.
        SlotMachineLobbyConfig[] themes = GameSettings.instance._asset._themes._value;
        for (int i = 0, iMax = themes.Length; i < iMax; ++i) {
            SlotMachineLobbyConfig config = themes[i];
            // Lowercasing the key lets GetThemeConfig and IsThemeValidForGame match ids whatever
            // their case. GetThemeLobbyConfig does not lowercase, so its callers must pass
            // lowercase ids.
            string id = config._id.ToLower();

            // On a duplicate id the first config is kept and later ones are skipped, instead of
            // letting Dictionary.Add throw.
            if (_themeConfigs.ContainsKey(id)) { continue; }

            _themeConfigs.Add(id, config);
        }

        _footprint = GameSettings.instance._footprint;
        _cameraUi = CameraLocator.instance._ui;

        _originalCanvasLayerName = _canvas.sortingLayerName;
        _originalCanvasLayerOrder = _canvas.sortingOrder;

        // Button collection and loading-screen setup only run in play mode. Outside play mode
        // _uiButtons keeps whatever was serialized.
        if (HelperMethods.IsApplicationPlaying()) {
            _uiButtons = new List<tk2dFcButtonWrapper>();
            for (int i = 0, iMax = LobbyTopBar.instance._buttons.Length; i < iMax; ++i) {
                _uiButtons.Add(LobbyTopBar.instance._buttons[i]);
            }

            for (int i = 0, iMax = LobbyBottomBar.instance._buttons.Length; i < iMax; ++i) {
                _uiButtons.Add(LobbyBottomBar.instance._buttons[i]);
            }

            // Bar buttons stay off until data loads and WaitForLoaded calls
            // SetUiButtonsToProperStatus.
            SetUiButtonStatus(false);

            if (GameSettings.instance._isDorbetorOrCymerio)
                _hintManager = gameObject.AddComponent<LoadingScreenHintManager>();

            // When the footprint names a replacement loading animation, it is loaded
            // asynchronously and swapped in under the same parent, and its CanvasGroup and text
            // proxy replace the references. Until it arrives, the scene's own screen and fields
            // stay in use.
            if (StringExtensions.IsNotEmpty(GameSettings.instance._footprint.backToLobbyLoadingAnimation)) {
                AsynchronousLoadingManager._instance.RequestGameObjectLoad
                (
                    GameSettings.instance._footprint.backToLobbyLoadingAnimation,
                    onLoaded: (GameObject go) => {
                        if (go != null)
                        {
                            go.transform.SetParent(_backToLobbyLoadingScreen.transform.parent);
                            Destroy(_backToLobbyLoadingScreen);
                            _backToLobbyLoadingScreen = go;
                            _backToLobbyLoadingBg = go.GetComponentInChildren<CanvasGroup>();
                            _backToLobbyLoadingText = go.GetComponentInChildren<TextBoxProxy>();
                        }
                    }
                );
            }

            // Turning the screen on and then off lets its components run their activation once,
            // while leaving it hidden for ShowBackToLobbyLoading.
            _backToLobbyLoadingScreen.SetActive(true);
            _backToLobbyLoadingScreen.SetActive(false);

            if (StringExtensions.IsNotEmpty(GameSettings.instance._footprint.removedGlobalSprites)) {
                // The removed-sprites asset is loaded only when the footprint names one; otherwise
                // the serialized reference is kept.
                _removedSprites = Resources.Load(GameSettings.instance._footprint.removedGlobalSprites) as AssetBundleRemovedGlobalSprites;
            }
        }
        // Applies the lobby or machine physics timing for whatever _state holds at start-up.
        SetPhysicsSettings();

        _debugText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hooks OnDataLoaded so that audio settings and the rest of start-up run only after persisted
    /// data is available.
    /// </summary>
    private void Start() {
        ZENLANIX.Debug.Log("UiManager Start: " + Time.realtimeSinceStartup);
        if (HelperMethods.IsApplicationPlaying()) {
            DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
        }
    }
    #endregion
    #region Music and Audio
    /// <summary>
    /// Starts lobby music when the Music group is enabled. It also starts the lobby ambience clip
    /// on the secondary mixer group, at most once until StopLobbyAmbience clears
    /// _ambientMusicStarted.
    /// </summary>
    public void PlayFirstMusic() {
        if (AudioPlayer.instance._globalAudio == null) {
            return;
        }

        if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music)) {
            AudioPlayer.instance.PlayLobbyMusic();
        }

        //Play ambience if exists
        if (AudioPlayer.instance._globalAudio._lobbyAmbience._audioClip != null) {
            // Also restarts when the flag is set but no source has arrived yet, because
            // _ambientMusic is filled only by the PlaySoundEffect callback.
            if (!_ambientMusicStarted || _ambientMusic == null) {
                //DO NOT USE THE LOBBY MUSIC MUSIC GROUP, USE SECONDARY			
                if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music)) {
                    // Ambience plays only when the Lights setting is on or the game is not
                    // classic. Classic non-Lights games keep only the lobby music.
                    if (GameSettings.instance._isLights || !GameSettings.instance._isClassic) {
                        _ambientMusicStarted = true;
                        AudioPlayer.instance._globalAudio._lobbyAmbience._mixer = AudioPlayer.instance._secondaryMusicMixerGroup;
                        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._lobbyAmbience, 0f, 1f, aSrc => {
                            _ambientMusic = aSrc;
                        });

                        // For Lights, the Music group is switched on again after the ambience is
                        // routed to the secondary mixer.
                        if (GameSettings.instance._isLights) {
                            AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, true, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fades the ambience source out over one second and drops the reference, so the next
    /// PlayFirstMusic starts a fresh source. Nothing happens if ambience was never started.
    /// </summary>
    public void StopLobbyAmbience() {
        if (_ambientMusicStarted) {
            AudioPlayer.instance.FadeAudioSource(_ambientMusic, 1f, 0f, 0f, false, true, false);
            _ambientMusicStarted = false;
            _ambientMusic = null;
        }
    }
    #endregion
    #region UI System
    /// <summary>
    /// Runs after each first data load. It shows the lobby at once as a first load, waits for the
    /// Brain and FreeGiftManager, and wires tournament gifts. It then creates the tuning managers
    /// if they are missing and sets the bar buttons to match the current state.
    /// </summary>
    private IEnumerator WaitForLoaded() {
        SetUiButtonStatus(false);
        ShowLobby(true, true);

        // Two yields per pass, so the Brain is polled every other frame until it reports fully
        // loaded.
        while (!Brain.FullyLoaded) {
            yield return 1;
            yield return 1;
        }

        while (FreeGiftManager.instance == null) {
            yield return 1;
            yield return 1;
        }

        // Init runs only after the instance exists, and the tournament gift callback is added
        // straight after it.
        FreeGiftManager.instance.Init();
        FreeGiftManager.instance.AddGotTournamentGiftsCallback(TournamentDataManager.instance.TournamentGiftsReceived);

        // Created only when absent, so reloading data keeps the existing tuning manager.
        if (Brain.instance._dtm == null) {
            Brain.instance._dtm = new DynamicTuningManager(Brain.instance);
        }

        if (DynamicTuningFeatureManager.instance == null) {
            new DynamicTuningFeatureManager(Brain.instance);
        }

        // Buttons come back according to the current state: on in a loaded lobby, off while a
        // full-screen window is up.
        SetUiButtonsToProperStatus();
    }

    /// <summary>
    /// False while _getNewestSave is set, which covers the span from
    /// GotExistingGuidSoShowDialogAndLoadExistingSave until the downloaded save has been replaced
    /// or declined.
    /// </summary>
    public bool CanLeaveLobby() {
        return !_getNewestSave;
    }

    /// <summary>
    /// Gate for starting a machine. It refuses during a data reset, while the gift box window
    /// exists, or unless _state is exactly Lobby, so a full-screen window over the lobby also
    /// refuses.
    /// </summary>
    public bool ShouldLoadSlotMachine() {
        if (_isDataResetting) {
            ZENLANIX.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're reloading data.");
            return false;
        }

        if (GiftBoxWindow.instance != null) {
            ZENLANIX.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're in the gift box window");
            return false;
        }

        if (_state != UiState.Lobby) {
            ZENLANIX.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're not in UiState == Lobby. state(" + _state + ")");
            return false;
        }

        return true;
    }
    #endregion
    #region Slot Machine Load / Unload (and helpers)
    /// <summary>
    /// Starts the lobby-to-machine transition. It sets _state and _parentState to SlotMachine at
    /// once, then gets the theme from a download or from Resources. A finished currentDownload is
    /// used directly, otherwise DownloadManager fetches the theme. Both paths end in
    /// LoadSlotMachineAssetBundle, which builds the machine and hides the lobby.
    /// </summary>
    public void HideLobbyAndLoadSlotMachine(SlotMachineLobbyConfig theme, bool immediately = false, bool tryEnterTournament = false, DownloadRequest currentDownload = null) {
        // Forces a Save Night Promo transition state to block other auto launch tasks from polluting the promo loading process
        PromoManager.SetTransitionState();
        BrainForPausing.instance.EndFpsTracking();

        // Will destroy the pinata assets if its already loaded because its going to be released after going to a machine
        if (GameSettings.instance._isDorbetor) {
            Bonus.instance.UnloadPinataAssets();
        }

        // Switching to a different theme drops the cached prefab and theme config, so
        // LoadSlotMachineFromResources reloads instead of reusing the old machine, and then frees
        // unused assets. Picking the same theme again keeps them.
        if (_themeConfigForLobby != null && _themeConfigForLobby._id != theme._id) {
            if (_themeConfig != null) {
                _themeConfig = null;
            }
            if (_lastSlotMachineResource != null) {
                _lastSlotMachineResource = null;
            }

            UnloadAssets(0f);
        }

        _slotMachineLoadStartTime = Time.time;
        TrackingEngine.UploadEvent(
            new TrackingEvent(TrackingEventCategory.ftue, TrackingEventType.load_theme) {
                sub5 = theme._id,
                sub6 = TrackingEventSub1.start.ToString(),
                val = Time.time,
                cnt = 1
            }, true);

        // The lobby is locked and input is deferred from here until HideLobby's hide finishes and
        // clears _inStateTransition.
        UILobby.instance.SetLockStatus(true);
        _inStateTransition = true;
        ZENLANIX.Debug.Log(string.Format("UiManager.HideLobbyAndLoadSlotMachine: {0}, newTheme={1}", GetCurrentStateDebugInfo(), theme._id));
        // Both states change before loading starts. LoadSlotMachineAssetBundle checks _parentState
        // and drops the load if the player has gone back to the lobby in the meantime.
        _state = UiState.SlotMachine;
        _parentState = UiState.SlotMachine;

        SetPhysicsSettings();

        _themeConfigForLobby = theme;
        _loadSlotMachineImmediately = immediately;
        _enterTournament = tryEnterTournament;

        // A theme that sets _forceNoJackpot never gets its progressive tournament entered
        // automatically.
        if (!theme._forceNoJackpot) {
            // Set proper flags and enter tournaments if specified
            Tournament progTourny = TournamentDataManager.instance.TryGetProgressiveTournament(theme._id);
            if (progTourny != null) {
                _enterTournament = true;
            }
        }

        // Downloadable theme: a finished request gets the bundle-loaded callback and is loaded at
        // once. Otherwise DownloadTheme fetches it, and SlotMachineDownloaded starts the bundle
        // load, which then calls LoadSlotMachineAssetBundle.
        if (theme._DlSlot) {
            DownloadRequestCallbackGroup group = new DownloadRequestCallbackGroup();
            group._assetBundleLoadedCb = LoadSlotMachineAssetBundle;
            // _isDownloading false means the caller's request has already finished. Its
            // SlotMachine callback slot is replaced and no new download is queued.
            if (currentDownload != null && !currentDownload._isDownloading) {
                currentDownload._callbacks[DownloadRequestSource.SlotMachine] = group;
                this.LoadSlotMachine(currentDownload);
            }
            else {
                group._successCb = SlotMachineDownloaded;
                DownloadManager.instance.DownloadTheme(theme._id, DownloadRequestSource.SlotMachine, group);
            }
        }
        else {
            // Non-downloadable themes come from Resources through a coroutine that then joins the
            // same setup path with a null request.
            StartCoroutine(LoadSlotMachineFromResources(theme));
        }
    }

    /// <summary>
    /// Loads the theme prefab from Resources only when no theme config is cached. Either way it
    /// then continues down the shared setup path with a null request.
    /// </summary>
    private IEnumerator LoadSlotMachineFromResources(SlotMachineLobbyConfig theme) {
        if (_themeConfig == null) {
            // Waits until no asset bundle is still being unloaded before loading.
            yield return StartCoroutine(DownloadManager.WaitForAssetBundleUnloaded());
            ZENLANIX.Debug.Log("UiManager: loading slot machine from resources. " + theme._id.ToLower());

            // The resource name is "slot machine - " followed by the lowercase id, or by the
            // lowercase override id when one is set. For example, id "Abc" with no override loads
            // "slot machine - abc".
            string resourceName = StringExtensions.Format("slot machine - {0}", theme._id.ToLower());
            if (StringExtensions.IsNotEmpty(theme._overrideThemeId)) {
                resourceName = StringExtensions.Format("slot machine - {0}", theme._overrideThemeId.ToLower());
                ZENLANIX.Debug.Log("UiManager: Using override theme id: " + theme._overrideThemeId.ToLower());
            }

            ResourceRequest loadRequest = Resources.LoadAsync(resourceName);
            yield return loadRequest;
            _lastSlotMachineResource = loadRequest.asset as GameObject;

            ZENLANIX.Debug.Log("UiManager: done loading slot machine from resources.");
            // When the prefab is missing, _themeConfig stays null, and
            // LoadSlotMachineAssetBundleCor then logs an error and stops without building a
            // machine.
            if (_lastSlotMachineResource == null) {
                ZENLANIX.Debug.LogError("Theme not loaded " + resourceName);
            }
            else {
                _themeConfig = _lastSlotMachineResource.GetComponent<SlotMachineThemeConfig>();
                _themeConfig.Init();
            }
        }

        LoadSlotMachineAssetBundle(null);
    }

    /// <summary>
    /// Success callback for a fresh download. It forwards to LoadSlotMachine and always reports
    /// true.
    /// </summary>
    private bool SlotMachineDownloaded(DownloadRequest req) {
        this.LoadSlotMachine(req);
        return true;
    }

    /// <summary>
    /// Accepts a finished download only when no enabled machine exists and the request's theme is
    /// the one last picked. It then asks the request to load its bundle, which calls back into
    /// LoadSlotMachineAssetBundle.
    /// </summary>
    private void LoadSlotMachine(DownloadRequest req) {
        if (SlotMachine.instance != null && SlotMachine.instance.enabled) {
            ZENLANIX.Debug.Log("not playing slot machine because we already have one enabled");
            return;
        }

        if (_themeConfigForLobby == null) {
            ZENLANIX.Debug.LogError("ThemeConfig is null in UiManager.LoadSlotMachine!");
            return;
        }

        // determine if this is the download we are trying to load
        bool proceed = false;
        if (req == null) {
            ZENLANIX.Debug.LogError("LoadSlotMachine: DownloadRequest is null. this should not happen.");
            return;
        }
        else if (req._theme == _themeConfigForLobby._id) {
            proceed = true;
        }

        if (!proceed) {
            ZENLANIX.Debug.Log("not playing slot machine because we are trying to play " + _themeConfigForLobby._id + " but it isnt downloaded yet");
            return;
        }

        // The SlotMachine source registered in HideLobbyAndLoadSlotMachine receives the
        // bundle-loaded callback.
        req.LoadAssetBundle(DownloadRequestSource.SlotMachine);
    }

    /// <summary>
    /// Drops the callback when the player is no longer in or under the machine, for example after
    /// backing out before the download finished.
    /// </summary>
    private void LoadSlotMachineAssetBundle(DownloadRequest req) {
        if (_parentState != UiState.SlotMachine) {
            return;
        }
        StartCoroutine(LoadSlotMachineAssetBundleCor(req));
    }
    /// <summary>
    /// Builds the machine from the theme config. A download's prefab comes from its bundle and is
    /// handed that bundle and request; the Resources path arrives with req null and uses the cached
    /// _themeConfig. Setup then runs in a fixed order, and the lobby is hidden only after the
    /// machine, reels, UI, audio, symbols and bets are ready.
    /// </summary>
    private IEnumerator LoadSlotMachineAssetBundleCor(DownloadRequest req) {
        // Downloadable themes always need a request here. Null is only expected for Resources
        // themes.
        if (req == null && _themeConfigForLobby._DlSlot) {
            ZENLANIX.Debug.Log("LoadSlotMachineAssetBundle: DownloadRequest is null. this should not happen.");
            yield break;
        }

        if (req != null) {
            // determine if this is the download we are trying to load
            if (req._theme != _themeConfigForLobby._id) {
                req.DoneWithAssetBundle(DownloadRequestSource.SlotMachine);
                yield break;
            }

            string resourceName = StringExtensions.Format("slot machine - {0}", req._theme.ToLower());
            AssetBundleRequest loadRequest = req._assetBundle.LoadAssetAsync(resourceName);
            yield return loadRequest;
            GameObject slotMachine = loadRequest.asset as GameObject;

            _themeConfig = slotMachine.GetComponent<SlotMachineThemeConfig>();
            _themeConfig._assetBundle = req._assetBundle;
            _themeConfig._downloadReq = req;
            _themeConfig.Init();
        }

        if (_themeConfig == null) {
            ZENLANIX.Debug.LogError("LoadSlotMachineAssetBundle: _themeConfig is null!");
            yield break;
        }

        // The model is set up for the theme and the machine camera turned on before the machine
        // and reels are created from the same config.
        _slotMachineModel.SetupForTheme(_themeConfig);
        CameraLocator.instance.SetSlotMachineCameraStatus(true);
        _slotMachine.SetupForTheme();
        LobbyTopBar.instance.SetupForSlots(true);

        ReelManagerView.instance.CreateReels(_slotMachine, _themeConfig._reelsConfig);

        _slotMachineUi.LoadTheme(_themeConfig);

        // Enabled only when needed, so an already active machine is not toggled.
        if (!_slotMachine.enabled || !_slotMachine.gameObject.activeSelf) {
            _slotMachine.enabled = true;
            _slotMachine.gameObject.SetActive(true);
        }

        // Lobby ambience fades out before any machine music starts.
        StopLobbyAmbience();

        // With the Lights setting, the in-game ambience plays through MusicController when the
        // theme has its own music clip.
        if (GameSettings.instance._isLights && _slotMachine._themeConfig != null && _slotMachine._themeConfig._music._audioClip != null) {
            // new lights game
            MusicController.instance.Play(
                clip: AudioPlayer.instance._globalAudio._inGameAmbience, 
                transitionDuration: 0f,
                loop: false
            );
        }

        // The check runs before lastSlotMachine is overwritten just below, so the event fires only
        // on a real theme change. Swapping these two steps would make the ids always match.
        if (DataPersister.instance._log.lastSlotMachine != _themeConfig._id
            && _onSlotMachineChanged != null
        ) {
            _onSlotMachineChanged(_themeConfig);
        }
        DataPersister.instance._log.lastSlotMachine = _themeConfig._id;
        // Symbols are loaded before bet amounts are updated, and paylines are activated but hidden
        // until a win shows them.
        _slotMachine._model._symbolCollectionManagerModel.LoadSymbols(_themeConfig.GetSymbols());
        _slotMachine._model.UpdateBetAmounts(false);
        PaylineController.instance.gameObject.SetActive(true);
        PaylineController.instance.Hide();

        // The last-win display starts from zero for the new machine.
        CreditBalance.instanceLastWin.Reset();

        _slotMachine._music = _themeConfig._music;
        MusicController.instance.SetSlotMachineRef(_slotMachine);
        // Themes with their own music play it at once. Themes without music fade music out in
        // non-classic games and drop the cached music source.
        if (_themeConfig._music != null && _themeConfig._music._audioClip != null) {
            MusicController.instance.PlayMusic(0f);
        } else if (!GameSettings.instance._isClassic) {
            MusicController.instance.FadeMusic(0f);
            if (AudioPlayer.instance._musicAudioSource != null) {
                AudioPlayer.instance._musicAudioSource = null;
            }
        }

        // The lobby is hidden only after setup, using the flag stored by
        // HideLobbyAndLoadSlotMachine.
        HideLobby(_loadSlotMachineImmediately);

        // The model's load runs last, after the lobby hide has started.
        _slotMachineModel.LoadSlotMachine();
    }
    #endregion

    #region Add callbacks
    /// <summary>
    /// Holds a single callback: a later call replaces the earlier one instead of adding to it.
    /// SetSlotMachineButtonStatusForSpin(true) runs and clears it, and ShowLobbyCor and
    /// OnOtherUiClosed drop it.
    /// </summary>
    public void AddOnSlotMachineButtonEnableCallback(Action cb) {
        _onSlotMachineButtonEnableCallback = cb;
    }

    /// <summary>
    /// Subscribers run on every SpinReels call.
    /// </summary>
    public void AddOnMakeActionCallback(Action cb) {
        _onMakeAction += cb;
    }
    public void RemoveOnMakeActionCallback(Action cb) {
        _onMakeAction -= cb;
    }
    #endregion
    #region Cache button clicks during transitions
    // Used to cache up to one button click until after the transition.  
    private IEnumerator CallAfterTransition(Action toCall) {
        // While a click waits, this flag makes IsInLobby report false.
        _callAfterTransition = true;
        // Polls each frame until the transition ends, then runs the click and clears the entry.
        while (_inStateTransition) {
            yield return 1;
        }
        _callAfterTransition = false;
        toCall();
        _callAfterTransitionEntry = null;
    }

    /// <summary>
    /// Returns true when the click has been consumed — dropped, deferred or queued — and the caller
    /// must stop. False means the caller may act now. Before full load the click is dropped. During
    /// a transition it waits for the transition to end. In a machine whose buttons are off it waits
    /// for them to come back on, and SpinReels is called. Under a full-screen window it runs when
    /// the last window hides.
    /// </summary>
    public bool CacheSlotMachineButtonClick(Action cb) {
        if (!Brain.FullyLoaded) {
            ZENLANIX.Debug.Log("CacheSlotMachineButtonClick: Brain.FullyLoaded == false, not doing anything!");
            return true;
        }

        if (_inStateTransition) {
            // A click with the same callback as the one already cached is ignored. A different one
            // gets a new entry and its own waiting coroutine, so the entry names only the latest.
            if (_callAfterTransitionEntry == null || _callAfterTransitionEntry != null && _callAfterTransitionEntry._callback != cb) {
                ZENLANIX.Debug.Log("CacheSlotMachineButtonClick: _inStateTransition = true, caching click via CallAfterTransition");
                _callAfterTransitionEntry = new CallAfterTransitionEntry { _cor = CallAfterTransition(cb), _callback = cb };
                StartCoroutine(_callAfterTransitionEntry._cor);
            }
            return true;
        }

        // Machine buttons that are off, with the state still SlotMachine, mean a spin is in
        // progress with no window on top.
        if (_slotMachine.enabled && _slotMachine._loaded && _state == UiState.SlotMachine && _slotMachineButtonsEnabled == false) {
            ZENLANIX.Debug.Log("CacheSlotMachineButtonClick: in slot machine while spinning and no other windows are up, caching click via AddOnSlotMachineButtonEnableCallback");
            AddOnSlotMachineButtonEnableCallback(cb);
            SpinReels();
            return true;
        }

        if (_state == UiState.FullScreenWindow) {
            ZENLANIX.Debug.Log("CacheSlotMachineButtonClick: in FSW state, caching click via AddLastWindowHidingCallback");
            // The click runs when the last full-screen window starts hiding, not straight away.
            FullScreenWindow.AddLastWindowHidingCallback(cb);
            return true;
        }

        return false;
    }
    #endregion
    #region Bottom Bar

    /// <summary>
    /// Returns the coroutine so that callers such as ResetDataAndLoadSaveCor can yield until the
    /// reset and doneCb have finished.
    /// </summary>
    public Coroutine ResetData(bool fromOptionsScreen = true, Action doneCb = null) {
        return StartCoroutine(ResetDataCor(fromOptionsScreen, doneCb));
    }
    /// <summary>
    /// Brings the UI back to a bare lobby and resets session state. With fromOptionsScreen it also
    /// wipes the local save, downloads and the cache. It runs behind the loading screen opened with
    /// the "CloudSync" block.
    /// </summary>
    private IEnumerator ResetDataCor(bool fromOptionsScreen, Action doneCb) {
        _isDataResetting = true;

        while (!Brain.FullyLoaded) {
            yield return 1;
        }

        // The loading screen covers the window-closing loop below, and the frame wait lets windows
        // that are still loading appear first.
        ShowBackToLobbyLoading("CloudSync");
        yield return 1;     // wait frame to finish loading any windows

        ZENLANIX.Debug.Log("UiManager.ResetDataCor: checking window state");
        // Each pass closes one thing: the no-internet dialog, or else the tuning-data dialog, or
        // else the machine through ShowLobby, or else the top window through BackButtonPressed. It
        // then waits 0.3 s and checks again, until the lobby has no window, no transition and no
        // block.
        while (_currentFullScreenWindow != null || _state != UiState.Lobby || _inStateTransition || WindowManager.instance.IsBlocked()) {
            ZENLANIX.Debug.Log("UiManager.ResetDataCor: returning to lobby / closing all windows...");

            // Waiting out transitions first matters because GoBack swallows any back press made
            // during a transition.
            while (_inStateTransition || WindowManager.instance.IsLoadingState()) {
                yield return 1;
            }

            DownloadingAndErrorDialog dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.NoInternet);
            DownloadingAndErrorDialog dialogInst2 = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingTuningData);

            // Let's close the no connection dialog
            if (dialogInst != null) {
                dialogInst.HideImmediately();
            }
            // Let's close the downloading tuning data dialog, since we now have the loading dialog up
            else if (dialogInst2 != null) {
                dialogInst2.HideImmediately();
            } else if (_state == UiState.SlotMachine) {
                ZENLANIX.Debug.Log("UiManager.ResetDataCor: ShowLobby");
                ShowLobby(); // force close fsw's on top of machine
            }
            else {
                ZENLANIX.Debug.Log("UiManager.ResetDataCor: BackButtonPressed");
                BackButtonPressed();
                while (_inStateTransition || WindowManager.instance.IsLoadingState()) {
                    yield return 1;
                }
            }

            // The 0.3 s pause gives each close time to start before the conditions are checked
            // again.
            yield return new WaitForSeconds(0.3f);
        }

        ZENLANIX.Debug.Log("UiManager.ResetDataCor: resetting data");
        // in case remote saves are ongoing
        RemoteSaves.instance.StopAllCoroutines();
        RemoteSaves.instance.ResetData();       // resets last error shown (so we can show next one as needed)
        TuningDataManager.ResetCheckTime();

        if (GiftBoxWindow.instance != null) {
            GiftBoxWindow.instance.TryHide(false);
        }

        if (TournamentLobbySideBar.instance != null) {
            TournamentLobbySideBar.instance.HideImmediate();
            TournamentLobbySideBar.instance.Clear();
        }

        // Lobby contents reset after the gift box and tournament side bar are closed.
        UILobby.instance.Reset();

        // Purchases not yet consumed are forgotten by replacing the set.
        IapManager.instance._unconsumedPurchases = new HashSet<string>();

        SetUiButtonStatus(false);

        // Full wipe only: unload bundles, reset downloads, disconnect the social login, create new
        // data and save it. _loaded is cleared so the one-time branch of this class's OnDataLoaded
        // can run again.
        if (fromOptionsScreen) {
            yield return StartCoroutine(DownloadManager.WaitForAssetBundleUnloaded());
            DownloadManager.instance.Reset(true);
            _loaded = false;

            if (SocialNetworkFacebook._loggedIn) {
                SocialNetworkFacebook.Disconnect();
            }

            DataPersister.instance.SetupNewData();

            DataPersister.instance.OnDataLoaded(true);

            TuningDataManager.instance._tuningDataDownloaded = false;
            ServerSpinsManager.ResetNeedSpinsThemeId();
            // The new data is saved straight after tuning and server spin state are reset.
            DataPersister.instance.SaveData(true, false, true);
        }

        // State is set to Lobby here and again after the pause below.
        _state = UiState.Lobby;
        _parentState = UiState.Lobby;

        SetUiButtonStatus(false);
        // Buttons stay off for 0.1 s before the cache is cleared.
        yield return new WaitForSeconds(0.1f);
        if (fromOptionsScreen) {
            Caching.ClearCache(); // unity recommends always running this right before
        }
        // Bar buttons come back on after the pause. _isDataResetting is cleared last, so machine
        // loads stay refused until the reset is done.
        SetUiButtonStatus(true);
        _state = UiState.Lobby;
        _parentState = UiState.Lobby;

        _isDataResetting = false;

        ZENLANIX.Debug.Log("UiManager.ResetDataCor: resetting data - done");
        if (doneCb != null) {
            doneCb();
        }
    }

    /// <summary>
    /// Notifies _onMakeAction subscribers, then forwards to the machine with its own force-stop
    /// setting. Many handlers here call it to answer input that arrives during a spin.
    /// </summary>
    public void SpinReels() {
        if (_onMakeAction != null) _onMakeAction();
        _slotMachine.SpinReels(_slotMachine._allowForceStop);
    }
    public void BetMax() {
        _slotMachine.BetMax();
    }
    public void BetIncrease() {
        _slotMachine.BetIncrease();
    }
    public void BetDecrease() {
        _slotMachine.BetDecrease();
    }
    public void BetCycle() {
        _slotMachine.BetCycle();
    }

    //legacy from Lobby bottom bar
    public void AddCreditsButton(Transform windowOpenPosition, bool fromOutOfCoins = false, bool showGems = false) {
        // Stores whether to open on the gem tab, then runs the normal add-credits flow.
        IAPScreenV2._showGems = showGems;
        AddCreditsButton();
    }

    /// <summary>
    /// Opens the coin store unless the click is cached, sometimes going through the piggy bank
    /// first. When piggy bank data is ready and it should be offered, the first call shows the
    /// piggy bank and sets the tried flag. A later call with the flag set stops if the piggy bank
    /// cancelled the store; otherwise it clears both flags and opens the store if none is open.
    /// </summary>
    public void AddCreditsButton() {
        ZENLANIX.Debug.Log("Pressed add credits button");

        if (CacheSlotMachineButtonClick(AddCreditsButton) == true) {
            ZENLANIX.Debug.Log("Cached button click, can't open coin store");
            return;
        }

        ZENLANIX.Debug.Log("Trying to show coin store...");
        _tryingToShowCoinStore = true;
        //First time tapping add credits
        if (Brain.instance._piggyBankModel != null && Brain.instance._piggyBankModel.IsPiggyBankDataReady && PiggyBankWindow.ShouldShowPiggyBankOnCreditButtonClick()) {
            if (!PiggyBankWindow._triedShowingPiggyBankBeforeIapScreen) {
                // The flag is set right after the request, so the next press takes the second
                // branch.
                ShowPiggyBankWindow(AddCreditsButton);
                PiggyBankWindow._triedShowingPiggyBankBeforeIapScreen = true;
                return;
            } else //After showing once
            {
                //User buys a piggy bank inside this screen
                if (PiggyBankWindow._cancelShowingCoinstore) {
                    PiggyBankWindow._cancelShowingCoinstore = false;
                    PiggyBankWindow._triedShowingPiggyBankBeforeIapScreen = false;
                    _tryingToShowCoinStore = false;
                    return;
                }
            }
        }

        // Reached when the piggy bank is not offered or was already tried without a purchase: both
        // flags reset before the store opens.
        _tryingToShowCoinStore = false;
        PiggyBankWindow._triedShowingPiggyBankBeforeIapScreen = false;
        // A store that is already open is not opened again.
        if (IAPScreenV2.instance == null) {
            ShowIAPScreenInternal();
        }
    }

    public void ShowIAPScreen(bool fromOoc = false) {
        IAPScreenV2._fromOoc = fromOoc;
        IAPScreenV2._showGems = false;
        ShowIAPScreenInternal();
    }
    /// <summary>
    /// Without tuning data or a coin store promo, it shows the downloading dialog, resets the promo
    /// save timer and pushes a save to the server instead of opening the store.
    /// </summary>
    public void ShowIAPScreenInternal() {
        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded || PromoManager.GetCoinStorePromo() == null) {
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "trying to open coin store without tuning data", null, null, null, null, false, false);
            PromoManager.ResetSaveTimer();
            DataPersister.instance.SaveToServer(true, true, false, null);
            return;
        }

        IAPScreenV2._clickShowTime = Time.time;
        // The gem flag picks the gem store promo. A promo with an asset bundle is downloaded and
        // shown by PromoManager; otherwise the footprint coin store window opens, with the
        // referrer set to lobby.
        PromoInfo promo = IAPScreenV2._showGems ? PromoManager.GetGemStorePromo() : PromoManager.GetCoinStorePromo();
        if (promo.HasAssetBundle()) {
            PromoManager.DownloadAndShowPromo(promo);
        }
        else
        {
            IAPScreenV2._refer = "lobby";
            WindowManager.instance.TryShowWindow(_footprint.coinStore, null, BusyBehaviour.Queue, 0);
        }
    }

    /// <summary>
    /// force uses ForceShow instead of queueing. The hide callback is attached and the dialog
    /// filled before onShowCb sees the window.
    /// </summary>
    public void ShowIAPPostPurchase(
        double finalCoinAmount, 
        float finalVipPoints, 
        IapPackageData package, 
        bool force = false, 
        Action<WindowV2> onHideCb = null, 
        Action<WindowV2> onShowCb = null) 
    {
        WindowManager.instance.TryShowWindow(_footprint.coinStorePostPurchase, window => {
            window.AddOnHideCallback(onHideCb);
            window.GetComponent<PostPurchaseDialog>().Set(finalCoinAmount, finalVipPoints, package, true);
            if (onShowCb != null) {
                onShowCb(window);
            }
        }, force ? BusyBehaviour.ForceShow : BusyBehaviour.Queue, -1);
    }

    /// <summary>
    /// Returns a coroutine that lasts until the reward dialog hides, so callers can yield on it.
    /// </summary>
    public Coroutine ShowRewardDialog(string windowTitle, double coins, bool immediate = true) {
        return StartCoroutine(ShowRewardDialogCor(windowTitle, coins, immediate));
    }

    private IEnumerator ShowRewardDialogCor(string windowTitle, double coins, bool immediate) {
        // Cleared by the hide callback. The loop at the end polls it each frame.
        bool rewardDialogShown = true;

        ShowRewardDialogInternal(coins, immediate, wnd => {
            rewardDialogShown = false;
        }, wnd => {
            PostPurchaseDialog ppd = wnd.GetComponent<PostPurchaseDialog>();
            if (ppd != null) {
                // The close button is off, and this action pays out: coin spew, coin pile or a
                // plain credit add. The dialog then closes itself after _autoCloseDelay.
                ppd.DisableCloseButton(() => {
                    if (ppd._playCoinSpew) {
                        Transform sourceTransform = null;
                        Vector3 originOffsetSourceTransform = Vector3.zero;

                        // When the text has a sprite asset, the spew starts at the coin amount,
                        // offset to its first character; otherwise it starts at the button label.
                        if (ppd.GetComponentInChildren<TextMeshProUGUI>().spriteAsset != null) {
                            sourceTransform = ppd._coinAmount.transform;

                            originOffsetSourceTransform = ppd._coinAmount._tmProUGUI.GetOffsetForCharacter(0);
                        }
                        else {
                            sourceTransform = ppd._buttonLabel.transform;
                        }

                        SpewManager.instance.SpewCoinsLoop(
                            delay: 0.75f,
                            origin: sourceTransform,
                            originOffsetSourceTransform: originOffsetSourceTransform,
                            currentCreditsObject: CreditBalance.instanceTotalCredits,
                            target: Vector3.zero,
                            win: coins,
                            usingPowerUpCoins: false,
                            fromSpecialOffer: true,
                            popParameter: ""
                        );

                        // The lobby coin loop plays only when there is no accent loop clip and a
                        // lobby loop clip exists.
                        if (AudioPlayer.instance._globalAudio._coinAccentLoop._audioClip == null
                            && AudioPlayer.instance._globalAudio._lobbyCoinLoop._audioClip != null
                        ) {
                            AudioPlayer.instance.PlayLobbyCoinLoop(1.4f, 0f);
                        }
                    }
                    else if (ppd._playCoinPile) {
                        // Pile path: target the credit balance's coin position at z 0, cache the
                        // pile settings, apply the dialog's wind and minimum explosion power,
                        // explode from the coin amount, and add the credits 0.7 s later.
                        var sc = SpewManager.instance._pile;

                        var dest = LobbyTopBar.instance._creditBalance._coinTarget.position;
                        dest.z = 0;
                        sc.SetTarget(dest);
                        sc.CacheSettings();

                        sc._windZone.windMain = ppd._coinPileWind;
                    
                        sc._explosionPower._min = ppd._coinPileCoinAMount;

                        sc.Explode(0, ppd._coinAmount.transform.position, "Popup");

                        HelperMethods.CallAfterDelay(() => {
                            // Credits are added after the pile has started so the balance climbs
                            // as coins arrive.
                            CreditBalance.instanceTotalCredits.AddCredits(coins, false, true, CreditBalanceModel.Giver.Other, string.Empty, 0d, 1f, false, false);
                        }, 0.7f);
                    }
                    else {
                        CreditBalance.instanceTotalCredits.AddCredits(coins, false, true, CreditBalanceModel.Giver.Other, string.Empty, 0d, 0.7f, false, false);
                    }

                    // The credits display is sorted above the dialog's canvas until the delayed
                    // close resets it.
                    LobbyTopBar.instance.SetCreditsCanvasSorting(ppd._root.GetComponent<Canvas>(), 0);

                    // After _autoCloseDelay the sorting is restored, closing is allowed, and
                    // TryHide fires the hide callback that ends the waiting loop.
                    HelperMethods.CallAfterDelay(() => {
                        LobbyTopBar.instance.ResetCreditsCanvasSorting();
                        ppd._canClose = true;
                        ppd.TryHide();
                    }, ppd._autoCloseDelay);
                });

                ppd.ShowVFX();
                ppd.SetTitle(windowTitle);
            }
        });

        // Yielding 0 each frame keeps the returned coroutine alive until the dialog hides.
        while (rewardDialogShown) { yield return 0; }
    }

    /// <summary>
    /// Fills the reward dialog with the coin amount and no VIP points or package; force uses
    /// ForceShow.
    /// </summary>
    private void ShowRewardDialogInternal(double coinAmount, bool force = false, Action<WindowV2> onHideCb = null, Action<WindowV2> onShowCb = null) {
        WindowManager.instance.TryShowWindow(_footprint.rewardDialog, window => {
            window.AddOnHideCallback(onHideCb);
            window.GetComponent<PostPurchaseDialog>().Set(coinAmount, 0, null, true);
            if (onShowCb != null) {
                onShowCb(window);
            }
        }, force ? BusyBehaviour.ForceShow : BusyBehaviour.Queue, -1);
    }

    /// <summary>
    /// Unpacks a purchase result into the detailed overload, passing no show callback.
    /// </summary>
    public void ShowIAPPostPurchase(PurchaseResult purchaseResult, bool force = false, Action<WindowV2> onHideCb = null) {
        ShowIAPPostPurchase(
            finalCoinAmount: purchaseResult._coinsAmount, 
            finalVipPoints: purchaseResult._vipPoints._points, 
            package: purchaseResult._package, 
            force: force,
            onHideCb: onHideCb);
    }

    /// <summary>
    /// Classic and vacation settings hide the theme name and pass an empty one.
    /// </summary>
    public void ShowNewGameUnlocked(SlotMachineLobbyConfig theme, bool removeButtons = false) {
        WindowManager.instance.TryShowWindow(_footprint.newGameUnlockedScreen, window => {
            // Each unlock variant clears the shared finished flag before setting up the window.
            NewGameUnlockedScreen._finished = false;
            INewMachineUnlockWindow unlockWindow = window.GetComponent<INewMachineUnlockWindow>();
            if (unlockWindow != null) {
                bool showName = true;
                string themeName = theme._name;
                if (GameSettings.instance._isClassic || GameSettings.instance._isSlotsVacation) {
                    showName = false;
                    themeName = string.Empty;
                }
                unlockWindow.Set(theme._id, removeButtons, themeName, showName);
            }
        }, BusyBehaviour.Queue, 0);
    }
    public void ShowNewPinataUnlocked(int pinataRank, bool removeButtons = false) {
        WindowManager.instance.TryShowWindow(_footprint.newGameUnlockedScreen, window => {
            NewGameUnlockedScreen._finished = false;
            NewGameUnlockedScreen ngus = window.GetComponent<NewGameUnlockedScreen>();
            if (ngus != null) {
                ngus.Set(pinataRank, removeButtons);
            }
        }, BusyBehaviour.Queue, 0);
    }

    public void ShowChestUnlocked(QuestChestInfo chestInfo) {
        WindowManager.instance.TryShowWindow(_footprint.newGameUnlockedScreen, window => {
            NewGameUnlockedScreen._finished = false;
            NewGameUnlockedScreen ngus = window.GetComponent<NewGameUnlockedScreen>();
            if (ngus != null) {
                ngus.InitChestUnlock(chestInfo);
            }
        }, BusyBehaviour.Queue, 0);
    }

    public void ShowTournamentsUnlocked(bool removeButtons = false) {
        WindowManager.instance.TryShowWindow(_footprint.newGameUnlockedScreen, window => {
            NewGameUnlockedScreen._finished = false;
            NewGameUnlockedScreen ngus = window.GetComponent<NewGameUnlockedScreen>();
            if (ngus != null) {
                ngus.InitTournamentsUnlocked(removeButtons);
            }
        }, BusyBehaviour.Queue, 0);
    }

    public void ShowFreeMaxBetEarned() {
        WindowManager.instance.TryShowWindow(_footprint.newGameUnlockedScreen, window => {
            NewGameUnlockedScreen._finished = false;
            NewGameUnlockedScreen ngus = window.GetComponent<NewGameUnlockedScreen>();
            if (ngus != null) {
                ngus.InitFreeMaxBet();
            }
        }, BusyBehaviour.Queue, 0);
    }

    /// <summary>
    /// Returns null without tuning data. Otherwise the result is whatever the creation callback has
    /// set when TryShowWindow returns, so it is non-null only if the window was created during that
    /// call.
    /// </summary>
    public ChestGrantWindow ShowHeroChestGrantWindow(
        List<ChestType> chests, 
        BusyBehaviour busyBehaviour = BusyBehaviour.Queue, 
        bool tweenChest = false, 
        Vector3 tweenChestTarget = default(Vector3), 
        HeroMainWindow heroMainWindow = null, 
        Action<WindowV2> onClose = null) 
    {
        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded) {
            return null;
        }
        ChestGrantWindow result = null;

        WindowManager.instance.TryShowWindow(_footprint.heroChestGrantWindow, window => {
            result = window.GetComponent<ChestGrantWindow>();
            if (result != null) {
                result.Init(chests, tweenChest, tweenChestTarget, heroMainWindow);
                if (onClose != null) {
                    result.AddOnHideCallback(onClose);
                }
            }
        }, busyBehaviour, 0);

        return result;
    }

    /// <summary>
    /// Needs downloaded tuning data and shows at priority 1.
    /// </summary>
    public void ShowCollectableCardWindow(BusyBehaviour busyBehaviour = BusyBehaviour.Queue) {
        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded) {
            return;
        }

        WindowManager.instance.TryShowWindow(_footprint.collectableCardWindow, null, busyBehaviour, 1);
    }

    /// <summary>
    /// Needs tuning data. force sets ForceShow both on the request and on the window's own
    /// _busyBehaviour, and onClose is attached as a hide callback.
    /// </summary>
    public void ShowTrophyCardGrantWindow(TrophyCardGrantWindow.GrantType type, bool force = false, bool showCardPack = false, double coinAmount = 0d, Action<WindowV2> onClose = null, int priority = 0) {
        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded) {
            return;
        }

        var busyBehavior = force ? BusyBehaviour.ForceShow : BusyBehaviour.Queue;

        WindowManager.instance.TryShowWindow(_footprint.trophyCardGrantWindow, window => {
            TrophyCardGrantWindow w = window.GetComponent<TrophyCardGrantWindow>();
            if (w != null) {
                w._type = type;

                w._useCardPackButton = showCardPack;
                w._coinAmount = coinAmount;
                w._busyBehaviour = busyBehavior;
                if (onClose != null) {
                    w.AddOnHideCallback(onClose);
                }
            }
        }, busyBehavior, priority);
    }

    public void ShowLobbyTutorial() {
        WindowManager.instance.TryShowWindow(_footprint.ftuelobbyTutorial, null, BusyBehaviour.Queue, 0);
    }

    /// <summary>
    /// betArea is dropped once the date store records the tutorial. With all four flags false,
    /// nothing is shown.
    /// </summary>
    public void ShowSlotMachineTutorial(bool spin, bool levelUp, bool betArea, bool coinStoreGift) {
        //remove it from the request since its already Showed
        if (DataPersister.instance._data._dateStore.ContainsKey(FtueSlotMachineTutorial.DATE_STORE_KEY)) {
            betArea = false;
        }

        if (spin || levelUp || betArea || coinStoreGift) {
            //Add priority 100 so its after the add coins popup
            WindowManager.instance.TryShowWindow(_footprint.ftueSlotMachineTutorial, window => { (window as FtueSlotMachineTutorial).Init(spin, levelUp, betArea, coinStoreGift); }, BusyBehaviour.Queue, 100);
        }
    }

    /// <summary>
    /// The canvas sort override applies only when both a layer name and an order other than -1 are
    /// given, and it marks the window _onTop. RestoreBlackLayerOrder undoes it.
    /// </summary>
    public void ShowTrophyCardTutorialWindow(bool force = false, bool giveCardPack = false, string overrideBlackLayerName = "", int overrideBlackLayerOrder = -1) {
        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded) {
            return;
        }

        WindowManager.instance.TryShowWindow(_footprint.trophyCardTutorial, window => {
            TrophyCardTutorialWindow w = window.GetComponent<TrophyCardTutorialWindow>();
            if (w != null) {
                if (overrideBlackLayerName.IsNotEmpty() && overrideBlackLayerOrder != -1) {
                    w._onTop = true;
                    SetBlackLayerOrder(overrideBlackLayerName, overrideBlackLayerOrder);
                }

                w._giveCards = giveCardPack;
            }
        }, force ? BusyBehaviour.ForceShow : BusyBehaviour.Queue, 0);
    }

    /// <summary>
    /// Same sort override as the tutorial window, applied only when the window has the recycle
    /// screen component.
    /// </summary>
    public void ShowTrophyCardRecycleWindow(bool force = false, string overrideBlackLayerName = "", int overrideBlackLayerOrder = -1) {
        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded) {
            return;
        }

        WindowManager.instance.TryShowWindow(_footprint.trophyCardRecycleWindow, window => {
            TrophyCardRecycleScreen w = window.GetComponent<TrophyCardRecycleScreen>();
            if (w != null && overrideBlackLayerName.IsNotEmpty() && overrideBlackLayerOrder != -1) {
                w._onTop = true;
                SetBlackLayerOrder(overrideBlackLayerName, overrideBlackLayerOrder);
            }
        }, force ? BusyBehaviour.ForceShow : BusyBehaviour.Queue, 0);
    }

    private void SetQuitButtonStatus(bool status, float animationTime = 0) {
        status = false;
    }

    /// <summary>
    /// Asks for confirmation through the generic dialog; only a yes answer quits.
    /// </summary>
    public void QuitButtonPressed() {
        ZENLANIX.Debug.Log("UiManager.QuitButtonPressed");
        string bodyText = "Quit TWDSlots?";
        instance.ShowGenericDialog("Quit?", bodyText, QuitResponseReturned, "Quit", "Cancel", false);
    }

    private void QuitResponseReturned(bool response) {
        if (response == true) {
            Application.Quit();
        }
    }

    /// <summary>
    /// GoBack handles every state it knows. The rest of this method runs only when it returns
    /// false: the click may be cached, pending stars run, and then the top window is hidden or else
    /// the lobby shown.
    /// </summary>
    public void BackButtonPressed() {
        SpewManager.instance.StopCoinLoopAudio();

        if (GoBack(lobbyFromFSW: false, fromHardwareButton: false)) {
            return;
        }

        if (CacheSlotMachineButtonClick(BackButtonPressed)) {
            return;
        }

        if (_pendingExpManagerStars != null) {
            _pendingExpManagerStars();
        }

        if (WindowManager.instance.IsShowingWindow()) {
            WindowManager.instance.TryHideCurrentWindow();
        } else {
            ShowLobby();
        }
    }

    /// <summary>
    /// Ignored when the machine is idle but the next XP gain will level up. While a spin or
    /// transition is in progress it calls SpinReels and sets _showOptionsAtEndOfSpin so
    /// CheckForOptions can reopen Options. Otherwise it shows Options at priority 100, reusing an
    /// existing instance, and the request is thrown away if WindowManager is busy.
    /// </summary>
    public void OptionsButtonPressed() {
        if (_slotMachine._state != SlotMachine.State.Spinning && _slotMachine._model._xp.WillLevelUp()) {
            return;
        }

        if (WaitingOnSlotMachine) {
            SpinReels();
            _showOptionsAtEndOfSpin = true;
            return;
        }

        WindowRequest request = null;
        if (OptionsScreen.instance == null) {
            request = new WindowRequest(_footprint.options, 100, null);
        }
        else {
            request = new WindowRequest(OptionsScreen.instance, _footprint.options, 100, null);
        }
        WindowManager.instance.TryShowWindow(request, BusyBehaviour.ThrowAway);
    }

    /// <summary>
    /// Same gating as OptionsButtonPressed, but it also tolerates a missing machine. When deferring
    /// it sets the same _showOptionsAtEndOfSpin flag.
    /// </summary>
    public void SidebarButtonPressed() {
        if (_slotMachine != null && _slotMachine._state != SlotMachine.State.Spinning && _slotMachine._model._xp.WillLevelUp()) {
            return;
        }

        if (WaitingOnSlotMachine) {
            SpinReels();
            _showOptionsAtEndOfSpin = true;
            return;
        }

        WindowRequest request = null;
        if (Sidebar.instance == null) {
            request = new WindowRequest(_footprint.globalSidebar, 100, SidebarSetup);
        }
        else {
            request = new WindowRequest(Sidebar.instance, _footprint.globalSidebar, 100, SidebarSetup);
        }
        WindowManager.instance.TryShowWindow(request, BusyBehaviour.ThrowAway);
    }

    /// <summary>
    /// Tells the sidebar whether it opened from the lobby.
    /// </summary>
    private void SidebarSetup(WindowV2 window) {
        Sidebar side = window.GetComponent<Sidebar>();
        side.Setup(!InSlotMachine);
    }

    /// <summary>
    /// The flag is cleared before reopening, so a second deferral inside OptionsButtonPressed can
    /// set it again.
    /// </summary>
    public void CheckForOptions() {
        if (_showOptionsAtEndOfSpin) {
            _showOptionsAtEndOfSpin = false;
            OptionsButtonPressed();
        }
    }

    public void MysteryGiftButtonPressed() {
        if (CacheSlotMachineButtonClick(MysteryGiftButtonPressed)) {
            return;
        }

        // Loads the window only when it is configured and PrepareShowingFullscreenWindow allows
        // it, which also marks a transition.
        if (!String.IsNullOrEmpty(_footprint.mysteryGiftWindow) && PrepareShowingFullscreenWindow()) {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.mysteryGiftWindow);
        }
    }

    /// <summary>
    /// popup picks the level-up popup instead of the quest reward screen. A theme also fills the
    /// unlock part without showing its name.
    /// </summary>
    public void ShowQuestRewardScreen(Quest quest, bool popup, SlotMachineLobbyConfig theme = null) {
        WindowManager.instance.TryShowWindow(popup ? _footprint.levelUpPopup : _footprint.questRewardScreen, window => {
            window.GetComponent<IQuestRewardWindow>().ShowQuestReward(quest, popup);
            INewMachineUnlockWindow nmuWindow = window.GetComponent<INewMachineUnlockWindow>();
            if (nmuWindow != null && theme != null) {
                nmuWindow.Set(theme._id, false, theme._name, false);
            }
        }, BusyBehaviour.Queue, 0);
    }

    /// <summary>
    /// Instantiates the footprint spinner centred under parent, and destroys it once
    /// destroyCondition returns true or the spinner is already gone.
    /// </summary>
    public void CreateSpinner(Transform parent, Func<bool> destroyCondition) {
        if (String.IsNullOrEmpty(_footprint.spinner)) {
            ZENLANIX.Debug.LogError("UiManager.CreateSpinner error: no spinner resource found in footprint");
        }
        else {
            GameObject spinnerPrefab = Resources.Load<GameObject>(_footprint.spinner);
            GameObject newSpinner = Instantiate(spinnerPrefab);
            newSpinner.transform.SetParent(parent);

            newSpinner.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            HelperMethods.CallAfterCondition(
                () => {
                    if (newSpinner != null) {
                        Destroy(newSpinner);
                    }
                }, () => newSpinner == null || destroyCondition()
            );
        }
    }
    #endregion

    #region PiggyBank loading

    /// <summary>
    /// Needs ready piggy bank data. The click may be cached, and the status callback defaults to a
    /// no-op.
    /// </summary>
    public void ShowPiggyBankWindow(Action onCloseCallback = null, Action<int> downloadStatusCb = null) {
        if (Brain.instance._piggyBankModel == null || !Brain.instance._piggyBankModel.IsPiggyBankDataReady) {
            return;
        }

        if (CacheSlotMachineButtonClick(() => { ShowPiggyBankWindow(onCloseCallback); })) { return; }

        LoadPiggyBank(downloadStatusCb ?? PiggyBankDownloadStatusUpdate);
    }
    /// <summary>
    /// Downloads the piggy bank bundle with success, status, error and bundle-loaded callbacks.
    /// Success and bundle-loaded both end in PiggyBankDownloadComplete.
    /// </summary>
    public void LoadPiggyBank(Action<int> downloadStatusCb) {
        DownloadRequestCallbackGroup group = new DownloadRequestCallbackGroup();
        group._successCb = PiggyBankDownloadComplete;
        group._statusCb = downloadStatusCb;
        group._errorCb = PiggyBankDownloadError;
        group._assetBundleLoadedCb = PiggyBankAssetBundleLoadedCallback;

        DownloadManager.instance.DownloadTheme("piggy-bank", DownloadRequestSource.PiggyBank, group);
    }

    /// <summary>
    /// When the bundle is not loaded yet, this only asks for it. The bundle-loaded callback then
    /// comes back here, keeps the request for DoneWithPiggyBank and queues the window, picking one
    /// of two prefab variants by the _isCymerio setting.
    /// </summary>
    private bool PiggyBankDownloadComplete(DownloadRequest download) {
        if (download._assetBundle == null) {
            download.LoadAssetBundle(DownloadRequestSource.PiggyBank);
            return true;
        }

        _piggyBankRequest = download;
        GameObject piggyBankWindow = download._assetBundle.LoadAsset<GameObject>(StringExtensions.Format("PiggyBankWindow - {0}", GameSettings.instance._isCymerio ? ("cymerio") : ("mobius")));
        WindowManager.instance.TryShowWindow(new WindowRequest(piggyBankWindow, "piggybank", 0, null), BusyBehaviour.Queue);

        return true;
    }
    private void PiggyBankDownloadError(DownloadRequest download) {
        ZENLANIX.Debug.LogError("Bonus: Can't download piggy bank. " + download._error);
    }
    private void PiggyBankAssetBundleLoadedCallback(DownloadRequest download) {
        PiggyBankDownloadComplete(download);
    }
    private void PiggyBankDownloadStatusUpdate(int status) {
    }
    /// <summary>
    /// Releases the kept bundle and frees assets. Repeated calls do nothing once the request is
    /// cleared.
    /// </summary>
    public void DoneWithPiggyBank() {
        if (_piggyBankRequest != null) {
            _piggyBankRequest.DoneWithAssetBundle(DownloadRequestSource.PiggyBank);
            _piggyBankRequest = null;
            UnloadAssets(0f);
        }
    }
    #endregion

    #region Slot machine promotions
    public void ShowWinnerBonusRewardScreen() {
        // Cached or not, the window loads only when configured and the full-screen gate allows it.
        if (CacheSlotMachineButtonClick(ShowWinnerBonusRewardScreen)) return;
        if (!String.IsNullOrEmpty(_footprint.winnerBonusWindow) && PrepareShowingFullscreenWindow()) {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.winnerBonusWindow);
        }
    }
    #endregion

    #region Master Star FSW and helpers
    /// <summary>
    /// Blocked when the machine is idle and about to level up, or while it is in a mini game.
    /// </summary>
    public void ShowMasterStarsScreen() {
        if (_slotMachine._state != SlotMachine.State.Spinning && _slotMachine._model._xp.WillLevelUp()) return;
        if (_slotMachine._state == SlotMachine.State.MinigGame) return;
        if (CacheSlotMachineButtonClick(ShowMasterStarsScreen)) {
            return;
        }
        if (!String.IsNullOrEmpty(_footprint.masteryStarsWindow) && PrepareShowingFullscreenWindow()) {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.masteryStarsWindow);
        }
    }
    #endregion
    #region Tournament FSW and helpers
    /// <summary>
    /// Instantiated straight from Resources, without WindowManager and without touching transition
    /// state.
    /// </summary>
    public void ShowTournamentIsntOverScreen() {
        GameObject screenPrefab = Resources.Load<GameObject>(_footprint.tournamentIsntOverScreen);
        Instantiate(screenPrefab);
    }
    #endregion
    #region Streak
    public void ShowDailyStreakReward(ConsecPromoInfo consecInfo) {
        // The cached lambda captures consecInfo, so the deferred call shows the same streak.
        if (CacheSlotMachineButtonClick(() => { ShowDailyStreakReward(consecInfo); })) { return; }

        if (PrepareShowingFullscreenWindow()) {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(
                _footprint.dailyStreakReward,
                onLoaded: go => {
                    // Init runs once the prefab has loaded, inside the loaded callback.
                    DailyStreakReward comp = go.GetComponent<DailyStreakReward>();
                    comp.Init(consecInfo);
                }
            );
        }
    }
    #endregion
    #region Dialogs
    public void ShowDeviceGuidConflictScreen() {
        // ForceShow at priority -1000.
        WindowManager.instance.TryShowWindow(_footprint.deviceGuidConflict, null, BusyBehaviour.ForceShow, -1000);
    }

    public void ShowWIPDialog() {
        if (string.IsNullOrEmpty(_footprint.workInProgress)) { return; }
        WindowManager.instance.TryShowWindow(_footprint.workInProgress, null, BusyBehaviour.ForceShow, 0);
    }

    public void ShowFaqDialog() {
        if (string.IsNullOrEmpty(_footprint.faq)) { return; }
        WindowManager.instance.TryShowWindow(_footprint.faq, null, BusyBehaviour.Queue, 0);
    }

    /// <summary>
    /// Forced FAQ that jumps to a page tag when one is given and the window has a FaqWindow.
    /// </summary>
    public void ShowFaqDialogForced(string pageTag) {
        if (string.IsNullOrEmpty(_footprint.faq)) {
            return;
        }
        WindowManager.instance.TryShowWindow(_footprint.faq, wnd => {
            if (string.IsNullOrEmpty(pageTag) == false) {
                FaqWindow fw = wnd.GetComponent<FaqWindow>();
                if (fw != null) {
                    fw.ShowPageWithTag(pageTag);
                }
            }
        }, BusyBehaviour.ForceShow, 0);
    }

    public void ShowAboutWindow() {
        if (string.IsNullOrEmpty(_footprint.about)) { return; }
        WindowManager.instance.TryShowWindow(_footprint.about, null, BusyBehaviour.Queue, 0);
    }

    /// <summary>
    /// Shown only when none exists. The ranges variant is used once tuning data has downloaded and
    /// its flags include it.
    /// </summary>
    public void ShowAgeGateScreen(Action<WindowV2> onCreated = null) {
        if (AgeGateScreen.instance == null) {
            string windowToShow = _footprint.ageGate;
            if (TuningDataManager.instance._tuningDataDownloaded && TuningDataManager._data._flags.Contains("ageGateRanges")) {
                windowToShow = _footprint.ageGateRanges;
            }
            WindowManager.instance.TryShowWindow(windowToShow, onCreated, BusyBehaviour.Queue, 0);
        }
    }

    public void ShowConsentGateScreen(Action<WindowV2> onCreated = null) {
        string windowToShow = _footprint.consentGateScreen;

        WindowManager.instance.TryShowWindow(windowToShow, onCreated, BusyBehaviour.Queue, 0);
    }

    public void ShowEmailSignupScreen(Action<WindowV2> onCreated = null) {
        string windowToShow = GameSettings.instance._footprint.emailSignupScreen;

        WindowManager.instance.TryShowWindow(windowToShow, onCreated, BusyBehaviour.Queue, 0);
    }

    #endregion

    #region HourlyScript and helpers
    /// <summary>
    /// Only when neither daily window exists. Dorbetor/Cymerio skip PrepareShowingFullscreenWindow,
    /// so no transition is marked for them. The footprint daily bonus window comes first, then the
    /// daily wheel if enabled, then the plain daily bonus.
    /// </summary>
    public void ShowDailyBonusWindow() {
        if (DailyHourlyWindow.instance == null && DailyBonusDialog.instance == null) {
            if (GameSettings.instance._isDorbetorOrCymerio || PrepareShowingFullscreenWindow()) {
                if (StringExtensions.IsNotEmpty(_footprint.dailyBonus)) {
                    WindowManager.instance.TryShowWindow(_footprint.dailyBonus, null, BusyBehaviour.Queue, 0);
                } else if (GameSettings.instance._useDailyWheel) {
                    DailyHourlyGiftController._instance.OpenDailyWheel();
                } else {
                    DailyHourlyGiftController._instance.OpenDailyBonus();
                }
            }
        }
    }
    #endregion

    public void ShowGiftBoxWindow() {
        WindowManager.instance.TryShowWindow(_footprint.giftBox, null, BusyBehaviour.ThrowAway, 0);
    }

    #region Jackpot Winning
    /// <summary>
    /// Picks the tablet or phone dialog. On load it tags the dialog with the tournament key,
    /// credits the jackpot and records the win. Classic loops coin audio for the spew time computed
    /// from the jackpot and max bet and credits with that bet; other games pass a zero bet and 30
    /// for the last timing argument.
    /// </summary>
    public void ShowJackpotWinnerWindow(double jackpotAmount) {
        string prefabName = GameLoadingManager._tabletSlotMachine ? GameSettings.instance._footprint.progressiveWinDialogTablet : GameSettings.instance._footprint.progressiveWinDialogPhone;
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(prefabName,
            onLoaded: go => {
                if (go != null) {
                    JackpotWinnerDialog jwd = go.GetComponent<JackpotWinnerDialog>();
                    jwd._tournamentKey = TournamentDataManager._data.key;

                    double maxBet = SlotMachine.instance._model._maxBetAmount;


                    if (GameSettings.instance._isClassic) {
                        SpewManager.instance.LoopCoinAudio(
                            CreditBalance.AnimationTimeForWinAmountSpew(jackpotAmount, maxBet));
                        CreditBalance.instanceTotalCredits.AddCredits(jackpotAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, maxBet, 0f, false, false);
                    } else {
                        CreditBalance.instanceTotalCredits.AddCredits(jackpotAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0d, 30f, false, false);
                    }

                    JackpotCounterManager.instance.SetWin(TournamentDataManager._data.key, jackpotAmount);
                }
            }
        );
    }

    /// <summary>
    /// Same dialog flagged as the daily wheel. The coin amount is cast to long, dropping any
    /// fraction, and one tenth of the jackpot is passed as the bet, e.g. 5,000,000 gives 500,000.
    /// </summary>
    public void ShowJackpotWinnerWindowFromBonusWheel(double jackpotAmount, Action onClose = null) {
        string prefabName = GameLoadingManager._tabletSlotMachine ? GameSettings.instance._footprint.progressiveWinDialogTablet : GameSettings.instance._footprint.progressiveWinDialogPhone;
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(prefabName,
            onLoaded: go => {
                if (go != null) {
                    JackpotWinnerDialog jwd = go.GetComponent<JackpotWinnerDialog>();
                    jwd._isDailyWheel = true;
                    jwd._coinAmount = (long)jackpotAmount;
                    jwd.AddOnCloseCallback(onClose);
                    if (GameSettings.instance._isClassic) {
                        SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew(jackpotAmount, jackpotAmount / 10));
                        CreditBalance.instanceTotalCredits.AddCredits(jackpotAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, jackpotAmount / 10, 0f, false, false);
                    } else {
                        CreditBalance.instanceTotalCredits.AddCredits(jackpotAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0d, 30f, false, false);
                    }
                }
            }
        );
    }
    #endregion

    #region Paytable
    /// <summary>
    /// Skipped while the machine is handling the end of a spin. On creation it records themeStart
    /// and jumps to the requested layout unless that layout is None.
    /// </summary>
    public void ShowPaytable(PaytablePage.Layout startLayout = PaytablePage.Layout.None, int numPageSkips = 0, bool themeStart = false
        ) {
        if (SlotMachine.instance._isHandlingEndOfSpin) {
            return;
        }

        WindowRequest req = new WindowRequest(
            GameSettings.instance._footprint.paytable,
            onCreated: go => {
                var pt = go.GetComponent<Paytable>();
                pt._themeStart = themeStart;
                if (startLayout != PaytablePage.Layout.None) {
                    pt.SetPageToLayout(startLayout, numPageSkips);
                }
            }
        );
        WindowManager.instance.TryShowWindow(req, BusyBehaviour.Queue);
    }

    /// <summary>
    /// Raises _onPaytableClosed for its listeners.
    /// </summary>
    public void PaytableClosed() {
        if (_onPaytableClosed != null) _onPaytableClosed();
    }
    #endregion
    #region MoneyBuilderFsw
    public void ShowGoldPass() {
        WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.goldPass, null, BusyBehaviour.Queue, 0);
    }
    #endregion

    #region VIP rewards

    public void ShowVipPromoReward() {
        WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.vipPromoReward, null, BusyBehaviour.Queue, 0);
    }
    #endregion

    #region Tournaments
    public void ShowTournamentBetDialog() {
        if (TournamentBetInterstitial.instance == null) {
            if (CacheSlotMachineButtonClick(ShowTournamentBetDialog)) { return; }

            if (PrepareShowingFullscreenWindow()) {
                AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.betInterstitial);
            }
        }
    }
    #endregion

    public static bool _testTutorialMode = false;
    /// <summary>
    /// Runs on entering a theme: the theme's help at most once a day, the first-spin tutorial for
    /// new players, and the paytable when the theme asks for it.
    /// </summary>
    public void TryShowEnteringHelp() {
        if (_themeConfig == null) { return; }

        if (_themeConfig._tutorialWindow != null || _themeConfig._tutorialTooltips != null) {
            PersistedDataLog log = PersistedDataLog.GetLog();
            Dictionary<string, DateTime> tutorialTimes = log._symbolTutorialShownTimes;

            DateTime lastTime;
            // A theme with no record leaves lastTime at DateTime.MinValue, so its first check
            // always passes.
            tutorialTimes.TryGetValue(_themeConfig._id, out lastTime);

            // Help is skipped when the theme opts out of first-play tutorials and
            // ThemePlayedFirstTime is true.
            if (!_themeConfig.showTutorialOnFirstPlay && Brain.instance._pd.ThemePlayedFirstTime(_themeConfig._id)) {
                return;
            }

            // Example: last shown at 09:00 the day before; at 08:00 today the check fails, after
            // 09:00 it passes. Test mode always passes. The time is stored before showing, so a
            // failed show still counts.
            if (lastTime.AddDays(1) < DateTime.UtcNow || _testTutorialMode) {
                tutorialTimes[_themeConfig._id] = DateTime.UtcNow;
                if (_themeConfig._tutorialWindow != null) {
                    WindowManager.instance.TryShowWindow(new WindowRequest(_themeConfig._tutorialWindow.gameObject, "machineTutorial", 0, null), BusyBehaviour.Queue);
                }

                if (_themeConfig._tutorialTooltips != null) {
                    // Tooltips are parented under the reels after their configured delay, keeping
                    // their world position.
                    HelperMethods.CallAfterDelay(
                        () => {
                            Transform go = Instantiate(_themeConfig._tutorialTooltips);
                            go.SetParent(SlotMachine.instance._reelsHolder, true);
                        }, _themeConfig._tutorialTooltipsDelay);
                }
            }
        }

        // Shown only before the player's first spin.
        if (DataPersister.instance._data.numSpins == 0) {
            ShowSlotMachineTutorial(spin: true, levelUp: false, betArea: false, coinStoreGift: false);
        }

        if (_themeConfig._showPaytableOnStart) {
            PaytablePage.Layout startAt = PaytablePage.Layout.None;
            // Outside classic, with a playable tournament, the paytable opens on Spell when a
            // progressive tournament is active and on Tournament otherwise.
            if (!GameSettings.instance._isClassic && TournamentDataManager.instance != null && TournamentDataManager._data != null && TournamentDataManager.instance.CanPlayInTournament(true)) {
                startAt = TournamentDataManager.instance.ProgressiveTournamentActive() ? PaytablePage.Layout.Spell : PaytablePage.Layout.Tournament;
            }

            ShowPaytable(startLayout: startAt, themeStart: true);
        }
    }

    #region MinitoursBeforeTournFSW
    public bool ShowTournamentUi() {
        return false;
    }
    #endregion
    #region TournamentRankingScreen
    public void ShowTournamentRankingScreen() {
        WindowManager.instance.TryShowWindow(_footprint.rankScreen, null, BusyBehaviour.ForceShow, 0);
    }
    #endregion
    #region IdentityScreen

    public void ShowTournamentFacebookIdentityScreen() {
        // Shown only when a tournament can be played and the player is outside the lobby; the
        // window's component is kept.
        if (TournamentDataManager.instance.CanPlayInTournament(false) && _state != UiState.Lobby) {
            WindowManager.instance.TryShowWindow(_footprint.identityScreen, window => {
                _tournamentFacebookIdentityScreen = window.GetComponent<TournamentIdentityScreen>();
            }, BusyBehaviour.Queue, 0);
        }
    }
    #endregion

    #region TournamentLobbyWindow
    public void ShowTournamentLobbyWindow() {
        WindowManager.instance.TryShowWindow(_footprint.tournamentLobbyWindow, null, BusyBehaviour.Queue, 0);
    }
    #endregion

    #region TournamentResultsScreen
    public void ShowTournamentResultsScreen(TournamentUserScore data = null) {
        WindowManager.instance.TryShowWindow(_footprint.resultsScreen,
            window => {
                TournamentResultsScreenFCE rScript = window.GetComponent<TournamentResultsScreenFCE>();

                // The data is passed through as given, including null.
                rScript.SetData(data);
            }, BusyBehaviour.Queue, -1);
    }
    #endregion

    #region Tournament unlocked
    public bool ShowTournamentsUnlockedScreen() {
        return true;
    }
    #endregion

    #region VIP Subscription
    /// <summary>
    /// Casts the created window to VipSubscriptionWindow for the caller.
    /// </summary>
    public void ShowVipSubscriptionWindow(Action<VipSubscriptionWindow> onCreated = null) {
        WindowManager.instance.TryShowWindow(_footprint.vipSubscriptionWindow,
            w => {
                if (onCreated != null) {
                    onCreated((VipSubscriptionWindow)w);
                }
            }, BusyBehaviour.Queue, 0
        );
    }

    /// <summary>
    /// The request id is the SKU plus "-coins" or "-vip", e.g. "abc" gives "abc-vip", at priority
    /// -100.
    /// </summary>
    public void ShowVipSubscriptionReward(string subSku, bool coins) {
        GameObject prefab = Resources.Load<GameObject>(coins ? _footprint.vipSubscriptionCoinReward : _footprint.vipSubscriptionVipReward);
        var req = new WindowRequest(
            prefab,
            subSku + (coins ? "-coins" : "-vip"),
            priority: -100,
            onCreated: window => {
                VipSubscriptionRewardWindow vsrw = (VipSubscriptionRewardWindow)window;
                vsrw.Init(subSku);

            }
        );
        WindowManager.instance.TryShowWindow(req, BusyBehaviour.Queue);
    }

    public void ShowVipPurchasePopup(VipLevelInfo vipLevel, PromoInfo.ComboInfo subData, TrackingEvent purchaseEvent, Action<bool> onClosePurchasesStatus)
    {
        // Instantiated directly from Resources, outside WindowManager's queue.
        VipSubscriptionPurchasePopup prefab = Resources.Load<VipSubscriptionPurchasePopup>(_footprint.vipSubscriptionPurchasePopup);
        var popup = Instantiate(prefab);
        popup.Init(vipLevel, subData, purchaseEvent, onClosePurchasesStatus);
    }
    #endregion

    // Checks to see if we should show a fullscreen window, and hide the lobby if we should.  returns true if we should continue showing
    public bool PrepareShowingFullscreenWindow() {
        // Refuses before full load. Pending stars run even if a later check refuses.
        if (!Brain.FullyLoaded) {
            return false;
        }

        if (_pendingExpManagerStars != null) _pendingExpManagerStars();

        // Refused while a downloaded save is pending and, outside the lobby, while leveling up. On
        // success _inStateTransition is left true, so GoBack and cached clicks wait until it is
        // cleared.
        if (_getNewestSave) {
            return false;
        }

        if (!IsInLobby() && ExpManager.instance.IsLevelingUp()) {
            return false;
        }

        _inStateTransition = true;
        return true;
    }


    #region Generic dialog from lobby/machine

    // destination function to override the GoBack functionality
    public event Action _escapeKeyOverrideCb;

    // Returns true if handled
    public bool GoBack(bool lobbyFromFSW = false, bool fromHardwareButton = false) {
        // Input during a transition is consumed without effect.
        if (_inStateTransition) {
            ZENLANIX.Debug.Log("UiManager.GoBack - _inStateTransition");
            return true;
        }

        // A registered override replaces all default back handling.
        if (_escapeKeyOverrideCb != null) {
            ZENLANIX.Debug.Log("UiManager.Update: _escapeKeyOverrideCb");
            _escapeKeyOverrideCb();
            return true;
        }

        switch (_state) {
            case UiState.Lobby:
                ZENLANIX.Debug.Log("UiManager.GoBack - Lobby");
                // In the lobby, back always asks whether to quit.
                instance.QuitButtonPressed();
                return true;
            case UiState.SlotMachine:
                // During a spin, bonus, intro or remaining special spins, back only calls
                // SpinReels.
                if (WaitingOnSlotMachine || SlotMachine.instance._model._numSpecialSpins > 0) {
                    SpinReels();
                    return true;
                }

                // The screen back button closes all windows and then returns to the lobby; the
                // hardware button asks first.
                if (!fromHardwareButton) {
                    if (WindowManager.instance.TryHideAllWindows()) {
                        // The lobby is shown only after every window has finished closing.
                        StartCoroutine(ShowLobbyAfterAllWindowsClosedCor());
                    }
                }
                else {
                    ShowGenericDialog("Are You Sure?", "Close game and return to lobby?", (bool b) => {
                        if (b && WindowManager.instance.TryHideAllWindows()) {
                            StartCoroutine(ShowLobbyAfterAllWindowsClosedCor());
                        }
                    }, "Yes", "No", false);
                }

                return true;
            case UiState.FullScreenWindow:
                ZENLANIX.Debug.Log("UiManager.GoBack - FullScreenWindow");

                // lobbyFromFSW closes every window and returns to the lobby; otherwise only the
                // top window closes.
                if (lobbyFromFSW) {
                    if (WindowManager.instance.TryHideAllWindows()) {
                        StartCoroutine(ShowLobbyAfterAllWindowsClosedCor());
                    }
                }
                else {
                    WindowManager.instance.TryHideCurrentWindow();
                }

                return true;

            // Any other state returns false, so BackButtonPressed carries on.
            default:
                return false;
        }
    }
    #endregion

    #region Hide Lobby

    /// <summary>
    /// Completes the lobby hide: turns bar and machine buttons on, hides the lobby views, clears
    /// the transition and frees assets. Classic non-infinite lobbies are also parked at the hide
    /// position.
    /// </summary>
    public void UnloadLobby() {
        if (GameSettings.instance._isClassic && !GameSettings.instance._useInfiniteLobby) {
            UILobby.instance._scrollRectTransform.localPosition = GetLobbyHidePosition();
        }
        SetUiButtonStatus(true);
        SetSlotMachineButtonStatus(true);

        UILobby.instance.Hide();
        UILobbyMap.Hide();
        if (_mainScreenMiddle != null) {
            _mainScreenMiddle._go.SetActive(false);
        }

        _inStateTransition = false;
        instance.UnloadAssets(0f);
    }

    /// <summary>
    /// For example, a shown x of 120 with the default _lobbyPositionOut gives (120, 1000).
    /// </summary>
    private Vector2 GetLobbyHidePosition() {
        return new Vector2(UILobby.instance._scrollRectShownPos.x, -_lobbyPositionOut.y);
    }

    /// <summary>
    /// The animated path removes its own handler on completion, so it runs once.
    /// </summary>
    public void HideLobbyBottomBar(bool immediate = false) {
        if (immediate) {
            LobbyBottomBar.instance.gameObject.SetActive(false);
        }
        else {
            Action lbbHideComplete = null;
            lbbHideComplete = () => {
                LobbyBottomBar.instance.gameObject.SetActive(false);
                LobbyBottomBar._onHideComplete -= lbbHideComplete;
            };
            LobbyBottomBar._onHideComplete += lbbHideComplete;
            LobbyBottomBar.instance.Hide();
        }
    }

    /// <summary>
    /// Animated by default: buttons go off and the transition flag on while the lobby slides away,
    /// and UnloadLobby or the tween's completion turns them back on. The old lobby tweens
    /// _mainScreenMiddle; a running theme selector animation calls UnloadLobby itself; the normal
    /// case moves the scroll rect over 0.3 s. immediately skips the animation and turns buttons on
    /// at once.
    /// </summary>
    public void HideLobby(bool immediately = false) {
        if (!immediately) {
            SetUiButtonStatus(false);
            SetSlotMachineButtonStatus(false);
            _inStateTransition = true;

            // Dorbetor/Cymerio keep the bottom bar during the hide.
            if (!GameSettings.instance._isDorbetorOrCymerio) {
                HideLobbyBottomBar(false);
            }

            if (TournamentLobbySideBar.instance != null) {
                TournamentLobbySideBar.instance.Hide(true);
            }

            if (UILobby.instance == null) {
                Vector3 startPosition = _mainScreenMiddle._startPosition;

                _mainScreenMiddle._t.DOLocalMove(startPosition, 0.5f, false)
                    .SetEase(Ease.InCubic)
                    .OnComplete(() => {
                        SetUiButtonStatus(true);
                        SetSlotMachineButtonStatus(true);
                        _mainScreenMiddle._go.SetActive(false);
                        _inStateTransition = false;
                        instance.UnloadAssets(0f);
                    });
            }
            else if (ThemeSelectorAnimation._runningInstance != null) {
                ThemeSelectorAnimation._runningInstance.OnMachineLoad(UnloadLobby);
            }
            else {
                float hideDuration = 0.3f;

                UILobby.instance._scrollRectTransform.DOLocalMove(GetLobbyHidePosition(), hideDuration, false)
                    .SetEase(Ease.InCubic)
                    .OnComplete(UnloadLobby);
            }

            // The back button is moved to z -1 as it appears.
            tk2dFcButtonWrapper backButton = LobbyTopBar.instance._backButton;
            if (backButton != null) {
                backButton.Show();
                backButton.transform.localPosition = new Vector3(backButton.transform.localPosition.x, backButton.transform.localPosition.y, -1);
            }
            tk2dFcButtonWrapper payButton = LobbyTopBar.instance._payButton;
            if (payButton != null) {
                payButton.Show();
            }
            SetQuitButtonStatus(false, 0.5f);
        } else {
            SetUiButtonStatus(true);
            SetSlotMachineButtonStatus(true);
            SetQuitButtonStatus(false);
            if (LobbyTopBar.instance._backButton != null) {
                LobbyTopBar.instance._backButton.Show();
            }
            if (LobbyTopBar.instance._payButton != null) {
                LobbyTopBar.instance._payButton.Show();
            }

            UILobby.instance.Hide();
            UILobbyMap.Hide();
            if (_mainScreenMiddle != null) {
                _mainScreenMiddle._go.SetActive(false);
            }
            instance.UnloadAssets(0f);
        }

        // Both paths stop the credit count-up and turn off the debug buttons.
        CreditBalance.instanceTotalCredits.StopCreditsAnimation(false);
        LobbyTopBar.instance.EnableDebugButtons(false);
    }
    #endregion
    #region Asset Loading/Unloading
    private float _nextUnloadTime;
    /// <summary>
    /// Frees unused assets and collects garbage. ignoreTimer defaults to true; with false, calls
    /// within 3 s of the last are skipped, e.g. one at 10 s blocks until 13 s. A positive delay
    /// returns the coroutine, otherwise null.
    /// </summary>
    public Coroutine UnloadAssets(float delay, bool ignoreTimer = true) {
        // Guards against running on a destroyed component, which Unity's equality reports as null.
        if (this == null || gameObject == null) {
            return null;
        }

        if (ignoreTimer || Time.time >= _nextUnloadTime) {
            _nextUnloadTime = Time.time + 3f;
            if (delay > 0) {
                return StartCoroutine(UnloadAssetsCor(delay));
            }
            ZENLANIX.Debug.Log("UiManager.UnloadAssets: start");
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
        return null;
    }

    /// <summary>
    /// Waits, yields on the unload operation, waits one more frame, then collects.
    /// </summary>
    private IEnumerator UnloadAssetsCor(float delay) {
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }
        ZENLANIX.Debug.Log("UiManager.UnloadAssetsCor: start");
        yield return Resources.UnloadUnusedAssets();
        yield return 1;
        GC.Collect();
    }
    
    private IEnumerator LoadSlotMachineAtStartup() {
        while (_slotMachineUi == null || !Brain.FullyLoaded) {
            yield return 1;
        }
    }
    #endregion
    #region UI Load/Unload

    /// <summary>
    /// Waits until no window is current, then shows the lobby only if WindowManager is not blocked.
    /// </summary>
    public IEnumerator ShowLobbyAfterAllWindowsClosedCor() {
        while (WindowManager.instance.GetCurrentWindow() != null) {
            yield return null;
        }

        if (!WindowManager.instance.IsBlocked()) {
            ShowLobby();
        }
    }

    /// <summary>
    /// Animates unless the infinite lobby is on.
    /// </summary>
    public void ShowLobby() {
        ShowLobby(GameSettings.instance._useInfiniteLobby, false);
    }

    public void ShowLobby(bool immediately, bool onFirstLoad = false) {
        StartCoroutine(ShowLobbyCor(immediately, onFirstLoad));
    }

    /// <summary>
    /// Returns to the lobby. It refuses during free or special spins unless a save is pending,
    /// covers a machine exit with the loading screen, saves, sets both states to Lobby, turns the
    /// machine off and restores the lobby views, animated or at once. The animated path keeps
    /// buttons off and _inStateTransition true until the slide finishes.
    /// </summary>
    private IEnumerator ShowLobbyCor(bool immediately, bool onFirstLoad = false) {
        if (_slotMachine != null && _slotMachine._model._themeConfig != null) {
            if (_slotMachine._model._numFreeSpins > 0 || _slotMachine._model._numSpecialSpins > 0) {
                if (!_getNewestSave) {
                    yield break;
                }
            }
        }

        ZENLANIX.Debug.Log("UiManager.ShowLobby: immediately=" + immediately + ", " + GetCurrentStateDebugInfo());
        // A click waiting for machine buttons is dropped.
        _onSlotMachineButtonEnableCallback = null;
        if (_slotMachine != null && _slotMachine._callAfterDelay != null) {
            _slotMachine._callAfterDelay.StopAllCoroutines();
        }

        // Forces a Save Night Promo transition state to block other auto launch tasks from polluting the process
        PromoManager.SetTransitionState();

        // The loading screen opens under NORMAL_BLOCK and stays until that block is removed.
        if (_state == UiState.SlotMachine || _parentState == UiState.SlotMachine) {
            ShowBackToLobbyLoading(NORMAL_BLOCK);

            // waits a frame after opening the bcm to let the redraws start and stop
            yield return null;
        }

        CameraLocator.instance._symbols.clearFlags = CameraClearFlags.SolidColor;

        CameraLocator.instance.SetSlotMachineCameraStatus(false);


        if (_state == UiState.SlotMachine || _parentState == UiState.SlotMachine) {
            // A short FPS tracking window replaces the machine's.
            BrainForPausing.instance.EndFpsTracking();

            // this one will only last 5 seconds since we aborted the slot machine
            BrainForPausing.instance.StartFpsTracking("Lobby", BrainForPausing.MachineFeature.None, 5);
        }

        // Aborts while leveling up, after the loading screen and camera changes above have already
        // happened.
        if (ExpManager.instance.IsLevelingUp()) {
            ZENLANIX.Debug.LogError("Cannot return to the lobby because we are leveling up!");
            yield break;
        }

        // every time we return to the lobby we should save.  this is mostly to make sure we save vip xp...if we keep losing it, we should remove it here.
        if (!onFirstLoad) {
            // Skipped on the first load, when data has only just been read.
            DataPersister.instance.SaveData(true, false, true);
            IapManager.instance.RefreshPurchaseData(null, false);
        }

        LobbyTopBar.instance.EnableDebugButtons(true);
        LobbyTopBar.instance.SetupForLobby(immediately);
        CreditBalance.instanceTotalCredits.StopCreditsAnimation(false);

        // State changes before the animation, so IsInLobby still reports false through
        // _inStateTransition until it ends.
        _state = UiState.Lobby;
        _parentState = UiState.Lobby;

        SetPhysicsSettings();

        // BeforeDisable runs now; the machine object is turned off only when the slide completes,
        // or at once on the immediate path.
        if (SlotMachine.instance != null) {
            SlotMachine.instance.BeforeDisable();
            if (PaylineController.instance != null) {
                PaylineController.instance.Hide();
            }
        }

        if (SliderFreeSpins.instance != null && SliderFreeSpins.instance._go.activeInHierarchy) {
            SliderFreeSpins.instance.Hide();
        }

        UILobby lobby = UILobby.instance;
        // The lobby appears now only when it is flagged for instant show.
        if (lobby != null && lobby._instantShow) {
            UILobby.instance.Show();
        }

        //check if refresh is needed to change some UI
        if (UILobby.instance != null) {
            UILobbyMap.Show(UILobby.instance._hasThemeToPlay);
        }

        PlayFirstMusic();

        LobbyBottomBar.instance.gameObject.SetActive(true);
        if (!onFirstLoad) {
            LobbyBottomBar.instance.Show();
        }


        if (!immediately) {
            // The slide hides input until its completion handler restores it through
            // SetUiButtonsToProperStatus.
            SetSlotMachineButtonStatus(false);
            SetUiButtonStatus(false);
            _inStateTransition = true;

            FCSoundClip menuSlideClosedOutSound = AudioPlayer.instance._globalAudio._menuSlideClosedOut;
            if (menuSlideClosedOutSound != null && menuSlideClosedOutSound._audioClip != null) {
                AudioPlayer.instance.PlaySoundEffect(menuSlideClosedOutSound, 0f);
            }

            if (SpewManager.instance != null) {
                SpewManager.instance.StartDisabling();
            }

            // The top bar collapse runs with the same half-second length as the old lobby tween.
            LobbyTopBar.instance.RunCollapseAnimation(0.5f);

            if (UILobby.instance == null) {
                // old lobby - mostly good for debugging in the old style splitted machine
                Holoville.HOTween.HOTween.To(_mainScreenMiddle._t, 0.5f,
                    new Holoville.HOTween.TweenParms()
                        .Prop("localPosition", _mainScreenMiddle._startPosition)
                        .Ease(Holoville.HOTween.EaseType.EaseOutCubic)
                        .OnComplete(new Holoville.HOTween.Core.TweenDelegate.TweenCallback(() => {
                            if (SlotMachine.instance != null) {
                                SlotMachine.instance.enabled = false;
                                SlotMachine.instance.gameObject.SetActive(false);
                            }


                            SetUiButtonsToProperStatus();

                            _inStateTransition = false;


                            if (SpewManager.instance != null) {
                                SpewManager.instance.DisableGameObject();
                            }

                            UnloadAssets(0f);
                        })));
            }
            else {
                // new lobby
                DOTween.To(
                    () => UILobby.instance._scrollRectTransform.localPosition,
                    x => UILobby.instance._scrollRectTransform.localPosition = x,
                    (Vector3)UILobby.instance._scrollRectShownPos,
                    1f)
                    .SetEase(Ease.InQuint)
                    .OnComplete(() => {
                        if (SlotMachine.instance != null) {
                            SlotMachine.instance.enabled = false;
                            SlotMachine.instance.gameObject.SetActive(false);
                        }

                        // Buttons come back only after the machine is off.
                        SetUiButtonsToProperStatus();

                        _inStateTransition = false;

                        // The lobby unlocks once it is in place.
                        UILobby.instance.SetLockStatus(false);

                        // have to wait for scroll rect to slide in before the mask applies
                        UILobby.instance.SetupMaskForDockedCard();

                        if (SpewManager.instance != null) {
                            SpewManager.instance.DisableGameObject();
                        }

                        // The infinite lobby intro plays after the slide.
                        if (GameSettings.instance._useInfiniteLobby) {
                            UILobby.instance.InfiniteLobbyIntroAnimation();
                        }

                        instance.UnloadAssets(0f);
                    });
            }

            tk2dFcButtonWrapper backButton = LobbyTopBar.instance._backButton;
            if (backButton != null) {
                backButton.SetStatus(false);
            }
            tk2dFcButtonWrapper payButton = LobbyTopBar.instance._payButton;
            if (payButton != null) {
                payButton.SetStatus(false);
            }

            SetQuitButtonStatus(true, 0.5f);

            if (_onLobbyShow != null) {
                _onLobbyShow();
            }

            // Tournaments reload only on the animated path.
            TournamentDataManager.instance.LoadTournaments(false);
        }
        else {
            // Immediate path: everything is placed and turned on or off in this frame.
            LobbyTopBar.instance.RunCollapseAnimation(0);
            if (UILobby.instance != null) {
                UILobby.instance._scrollRectTransform.localPosition = UILobby.instance._scrollRectShownPos;
                UILobby.instance.SetLockStatus(false);

                // have to wait for scroll rect to slide in before the mask applies
                UILobby.instance.SetupMaskForDockedCard();
            }
            else {
                _mainScreenMiddle._t.localPosition = _mainScreenMiddle._startPosition;
            }

            if (SlotMachine.instance != null) {
                SlotMachine.instance.enabled = false;
                SlotMachine.instance.gameObject.SetActive(false);
            }

            SetUiButtonsToProperStatus();

            _inStateTransition = false;
            SetSlotMachineButtonStatus(false);

            if (SpewManager.instance != null) {
                SpewManager.instance.DisableGameObject();
            }

            tk2dFcButtonWrapper backButton = LobbyTopBar.instance._backButton;
            if (backButton != null) {
                backButton.SetStatus(false);
            }
            tk2dFcButtonWrapper payButton = LobbyTopBar.instance._payButton;
            if (payButton != null) {
                payButton.SetStatus(false);
            }
            SetQuitButtonStatus(true, 0f);

            // On the first load the intro is left to PlayGameLoadedAnimations.
            if (GameSettings.instance._useInfiniteLobby && !onFirstLoad) {
                UILobby.instance.InfiniteLobbyIntroAnimation();
            }

            if (_onLobbyShow != null) {
                _onLobbyShow();
            }

            instance.UnloadAssets(0f);
        }

        LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();
        // The tournament session ends on both paths.
        TournamentDataManager.instance.EndTournament(false);

        // The predicate passed with the request tests that no side bar instance exists yet.
        if (GameSettings.instance._hasTournaments) {
            // load tournament in lobby
            string footprint = GameSettings.instance._footprint.sideBar;
            if (StringExtensions.IsNotEmpty(footprint)) {
                AsynchronousLoadingManager._instance.RequestGameObjectLoad(
                    footprint, 
                    true,
                    null, 
                    obj => TournamentLobbySideBar.instance == null,
                    true);
            }
        }

        //--Paytable Update
        if (PaylineController.instance != null) {
            PaylineController.instance.StopAfterNextAnimFinishes();
        }

        // The remote save connection is checked after every return to the lobby.
        RemoteSaves.instance.CheckConnection();
    }
    #endregion
    #region Dialogs

    private IEnumerator LoadTournamentsAfterDelay(float delay) {
        yield return new WaitForSeconds(delay);
        TournamentDataManager.instance.LoadTournaments(false);
    }

    #region load/unload assets
    /// <summary>
    /// Closes a device conflict dialog first and skips when an update dialog is already shown.
    /// </summary>
    public void ShowNewVersionAvailableDialog(bool required = true) {
        if (PrepareShowingFullscreenWindow()) {
            if (DeviceGuidConflictDialog.instance != null) {
                DeviceGuidConflictDialog.instance.ForceHide();
            }

            if (UpdateDialog.instance != null && UpdateDialog.instance._isShown) { return; }

            ShowUpdateDialog(required ? UpdateDialog.Mode.Required : UpdateDialog.Mode.NotRequired);
        }
    }

    /// <summary>
    /// The loaded popup is parented under the UI canvas.
    /// </summary>
    public void ShowCollectChestWindow() {
        if (String.IsNullOrEmpty(_footprint.hourlyBonusPopup)) {
            return;
        }

        AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.hourlyBonusPopup,
            onLoaded: go => {
                if (go != null) {
                    go.transform.SetParent(_canvas.transform);
                }
            }
        );
    }

    public void ShowFriendInvitedWindow() {
        Brain.instance.ShowGenericInfoMessage("Your friend bonus will be upgraded once your friend accepts your invite.", null, "OK", "WELL DONE!", false);
    }
    #endregion

    #region Lobby loading
    // Single call to show
    public void ShowBackToLobbyLoading(string blockName) {
        // Does nothing before full load, while the startup background exists, or when the screen
        // is already showing, so a block name is recorded only by the call that opens the screen.
        if (!Brain._fullyLoaded || !_fullyLoaded || LoadingBackgroundController._instance != null || _backToLobbyLoadingScreen.activeSelf == true) {
            return;
        }

        // Passing true completes every running tween before killing it, so their completion
        // callbacks run before the screen appears.
        int numKilled = DOTween.KillAll(true);
        ZENLANIX.Debug.Log("ShowBackToLobbyLoading: killed " + numKilled + " tweens.");

        _backToLobbyLoadingScreen.SetActive(true);
        _backToLobbyLoadingBg.alpha = 1;
        _backToLobbyLoadingText.text = _hintManager.GetHintString();
        AddHideBackToLobbyBlock(blockName);
        // Starts the watchdog that reports a screen left up for 30 s.
        _loadingScreenWaitCor = StartCoroutine(BackToLobbyTimer());

        if (_onShowBackToLobbyLoadingScreen != null) {
            _onShowBackToLobbyLoadingScreen();
        }
    }

    // Call this when you remove the block from this string
    public void HideBackToLobbyLoading(string blockInfo) {

        // Removes the block first. The screen fades over 0.3 s and turns off only when no blocks
        // remain; e.g. after ShowLobbyCor opens it, HideBackToLobbyLoading(NORMAL_BLOCK) closes it
        // unless another block was added.
        RemoveBackToLobbyBlock(blockInfo);

        // An already hidden screen only loses the block.
        if (!_backToLobbyLoadingScreen.activeInHierarchy) { return; }

        if (_backToLobbyHideBlocks.Count > 0) {
            ZENLANIX.Debug.Log("UIManager.HideBackToLobbyLoading: Can't close, remaining blocks (" + _backToLobbyHideBlocks.Count + "): item0=" + _backToLobbyHideBlocks.First());
        }
        else {
            ZENLANIX.Debug.Log("UIManager.HideBackToLobbyLoading");
            _backToLobbyLoadingBg.DOFade(0f, 0.3f).OnComplete(() => {
                _backToLobbyLoadingScreen.SetActive(false);
            });

            // The watchdog stops only when the screen actually closes.
            if (_loadingScreenWaitCor != null) {
                StopCoroutine(_loadingScreenWaitCor);
                _loadingScreenWaitCor = null;
            }
        }
    }
    /// <summary>
    /// Reports whether the screen is active in the hierarchy, which stays true during the 0.3 s
    /// fade.
    /// </summary>
    public bool IsShowingBackToLobbyLoading() {
        return _backToLobbyLoadingScreen.activeInHierarchy;
    }

    /// <summary>
    /// Names of the work that must finish before the screen may close. It is a set, so adding the
    /// same name twice needs only one removal.
    /// </summary>
    private HashSet<string> _backToLobbyHideBlocks;
    public void AddHideBackToLobbyBlock(string blockInfo) {
        if (_backToLobbyHideBlocks == null) {
            _backToLobbyHideBlocks = new HashSet<string>();
        }

        // Duplicates are ignored, and only new names are logged.
        if (!_backToLobbyHideBlocks.Contains(blockInfo)) {
            _backToLobbyHideBlocks.Add(blockInfo);
            ZENLANIX.Debug.Log("UIManager.AddHideBackToLobbyBlock: Added new block: " + blockInfo);
        }
    }

    public void RemoveBackToLobbyBlock(string blockInfo) {
        if (_backToLobbyHideBlocks == null) {
            return;
        }

        // Removing a name that is not present is a no-op.
        if (_backToLobbyHideBlocks.Contains(blockInfo)) {
            _backToLobbyHideBlocks.Remove(blockInfo);
            ZENLANIX.Debug.Log("UIManager.RemoveBackToLobbyBlock: Removed block: " + blockInfo);
        }
    }

    //Send Remote error check
    private IEnumerator BackToLobbyTimer() {
        // After 10 s, if a download is still running, the promo tiles block is removed in case
        // that was all that held the screen. After 20 more seconds, a screen that is still visible
        // is logged with its remaining blocks and download state, and a log dump is sent.
        yield return new WaitForSeconds(10);
        if (_backToLobbyLoadingScreen.activeInHierarchy && DownloadManager.instance._currentDownload != null) {
            ZENLANIX.Debug.Log("UIManager.BackToLobbyTimer: removing promo tiles block because something is still downloading.");
            HideBackToLobbyLoading("UILobby.ShowPromoTiles");
        }

        yield return new WaitForSeconds(20);
        if (_backToLobbyLoadingScreen.activeInHierarchy) {
            ZENLANIX.Debug.Log("remaining blocks: cnt=" + _backToLobbyHideBlocks.Count + ", item0=" + _backToLobbyHideBlocks.First());
            ZENLANIX.Debug.Log("download manager: currentDl=" + ((DownloadManager.instance._currentDownload == null) ? ("null") : (DownloadManager.instance._currentDownload._filename)) + ", queueCnt=" + DownloadManager.instance._queue.Count);
            ZENLANIX.Debug.LogError("UIManager.BackToLobbyTimer: Loading screen still up after 30 seconds, may be stuck.");
            ConsoleLog.instance.SendLogDump(false, RemoteSaves.LogDumpType.GenericError);
        }

    // Cleared when the timer runs to the end.
    _loadingScreenWaitCor = null;
}

/// <summary>
/// Cycles the hint text: after 0.2 s it sets a new hint, fades it in over 0.2 s and holds it for 2
/// s, then fades it out and repeats until stopped.
/// </summary>
private IEnumerator LoadingTextCor() {
    yield return new WaitForSeconds(0.2f);
    while (true) {
        _backToLobbyLoadingText.text = _hintManager.GetHintString();
        _backToLobbyLoadingText.DOFade(1.0f, 0.2f);
        yield return new WaitForSeconds(2.0f);
        _backToLobbyLoadingText.DOFade(0.0f, 0.2f);
    }
}
#endregion

#region Incentivized Push
public void ShowIncentivizedPushWindow() {
}
#endregion
#endregion
#region Helpers
/// <summary>
/// Case-insensitive lookup; unknown ids return null.
/// </summary>
public SlotMachineLobbyConfig GetThemeConfig(string themeId) {
    return _themeConfigs.ContainsKey(themeId.ToLower()) ? _themeConfigs[themeId.ToLower()] : null;
}

/// <summary>
/// Valid when the theme exists and is not tagged ComingSoon.
/// </summary>
public bool IsThemeValidForGame(string themeId) {
    return _themeConfigs != null 
    && _themeConfigs.ContainsKey(themeId.ToLower())
        && _themeConfigs[themeId.ToLower()]._TagType != ThemeSelectorTags.TagType.ComingSoon;
}

/// <summary>
/// Counts themes not tagged ComingSoon; an empty map gives 0.
/// </summary>
public int GetNumPlayableThemes() {
    int count = 0;
    if (_themeConfigs != null && _themeConfigs.Count > 0) {
        Dictionary<string, SlotMachineLobbyConfig>.ValueCollection configs = _themeConfigs.Values;
        foreach (SlotMachineLobbyConfig config in configs) {
            if (config._TagType != ThemeSelectorTags.TagType.ComingSoon) {
                ++count;
            }
        }
    }
    return count;
}

/// <summary>
/// True only when the UI is settled in the lobby: _state or _parentState is Lobby, there is no
/// transition, and no click is waiting on machine buttons or on a transition.
/// </summary>
public static bool IsInLobby() {
    if (instance == null) return false;
    if (instance._state != UiState.Lobby && instance._parentState != UiState.Lobby) return false;
    if (instance._inStateTransition) return false;
    if (instance._onSlotMachineButtonEnableCallback != null) return false;
    if (instance._callAfterTransition) return false;

    return true;
}
#endregion
#region Generic Dialogs
/*
		 * You dont need to make an interface to use these
		 * Check GenericDialog.SetData to see how that data is used
		 * */
public void ShowGenericDialog(
    string title, 
    string bodyText, 
    Action<bool> callback,
    string yesButtonText = "Yes",
    string noButtonText = "No",
    bool requireResponse = true) 
{
    // Skipped when a generic dialog already exists, so a second request is dropped, not queued.
    if (GenericDialog.instance == null) {
        WindowRequest req = new WindowRequest(
            GameSettings.instance._footprint.generic,
            onCreated: go => {
                GenericDialog gd = go.GetComponent<GenericDialog>();
                gd.SetData(title, bodyText, callback, yesButtonText, noButtonText, requireResponse);
            }
        );

        WindowManager.instance.TryShowWindow(req, BusyBehaviour.Queue);
    }
}

public void ShowUpdateDialog(UpdateDialog.Mode mode) {
    // Also skipped while a generic dialog exists.
    if (GenericDialog.instance == null) {
        WindowRequest req = new WindowRequest(
            GameSettings.instance._footprint.update,
            onCreated: go => {
                UpdateDialog ud = go.GetComponent<UpdateDialog>();
                ud.SetData(mode);
            }
        );

        WindowManager.instance.TryShowWindow(req, BusyBehaviour.Queue);
    }
}

/// <summary>
/// Hides the downloaded-save dialog, then force-shows the cloud sync dialog unless one exists.
/// </summary>
public void ShowCloudSyncDialog(string bodyText1, string bodyText2, Action<CloudSyncDialog.CloudSyncData> callback, string newSaveJson, string newSaveGuid, int newSaveRid, int newSaveVersion) {
    DownloadingAndErrorDialog prevWindow = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
    if (prevWindow != null)
    {
        prevWindow.HideImmediately();
    }
    if (CloudSyncDialog.instance == null) {
        WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.cloudSync,
            window => {
                ((CloudSyncDialog)window).SetData(bodyText1, bodyText2, callback, newSaveJson, newSaveGuid, newSaveRid, newSaveVersion);
            }, BusyBehaviour.ForceShow, 0);
    }
}
#endregion

#region State transitions
//called at the start of a state transition from Lobby to an FSW or SM
public void OnOtherUiOpen() {
    // Machine buttons go off when a window covers a loaded machine. _parentState stays as it is,
    // so OnOtherUiClosed can return to it.
    if (_parentState == UiState.SlotMachine && _slotMachine != null && _slotMachine._themeLoaded) {
        SetSlotMachineButtonStatus(false);
    }

    _lastState = _parentState;
    _state = UiState.FullScreenWindow;
}

public void UpdateUIButtonStatusToWindow(iWindow window) {
    SetUiButtonStatus(false);
}

//called at the end of a state transition from Lobby to an FSW or SM
public void OnOtherUiClosed() {
    // Only the last window closing restores state.
    if (WindowManager.instance.IsShowingWindow()) {
        return;
    }

    if (_parentState == UiState.SlotMachine && _slotMachine != null && _slotMachine._themeLoaded) {
        // Drops a click waiting on machine buttons so it does not fire after the window closes.
        _onSlotMachineButtonEnableCallback = null;
    }

    SetUiButtonsToProperStatus();

    // _state returns to the lobby or machine recorded as parent, and physics timing follows it.
    _state = _parentState;

    SetPhysicsSettings();
}
#endregion
#region Enable/Disable Local Transitions
public bool _slotMachineButtonsEnabled = true;

/// <summary>
/// Enabling runs the cached callback. The callback is cleared before it is called, so it can
/// register another.
/// </summary>
public void SetSlotMachineButtonStatusForSpin(bool status) {
    _slotMachineButtonsEnabled = status;

    if (status) {
        if (_onSlotMachineButtonEnableCallback != null) {
            Action temp = _onSlotMachineButtonEnableCallback;
            _onSlotMachineButtonEnableCallback = null;
            ZENLANIX.Debug.Log("running callback 1");
            temp();
        }
    }
}

/// <summary>
/// No-op without a machine UI or when the buttons are already in the requested state. Enabling
/// waits out the intro. Enabling also calls SpinAgain and greys all bet buttons during a free max
/// bet quest.
/// </summary>
public void SetSlotMachineButtonStatus(bool status, bool hideBigWinMessage = true) {
    if (_slotMachineUi == null || _slotMachineUi._slotMachineButtonStatus == status) {
        return;
    }

    if (status) {
        if (SlotMachine.instance._introPlaying)
            return;
    }

    _slotMachineUi.SetSlotMachineButtonsStatus(status);
    _slotMachineUi.SetReelBgButtonsStatus(status);

    if (status) {
        _slotMachine.SpinAgain();

        if (QuestManager.instance.IsFreeMaxBetQuest()) {
            SetBetButtonsGrey(true);
        } else {
            _slotMachine.SetBetButtonsNormal();
        }
    }

    // Reel colliders follow the same on/off state.
    ReelManagerView.instance.ToggleReelColliders(status);
}

/// <summary>
/// Reports the first registered bar button.
/// </summary>
public bool GetUiButtonStatus() {
    return _uiButtons[0].enabled;
}

public void SetUiButtonStatus(bool status) {
    // Null entries are skipped.
    for (int i = 0; i < _uiButtons.Count; ++i) {
        if (_uiButtons[i] != null) {
            _uiButtons[i].Enabled = status;
        }
    }
}

/// <summary>
/// Bar buttons are on only with no full-screen window and, in the lobby, with UILobby loaded. In a
/// loaded machine the same value goes to the machine buttons.
/// </summary>
public void SetUiButtonsToProperStatus() {
    bool status = _currentFullScreenWindow == null;
    if (_parentState == UiState.Lobby) {
        if (UILobby.instance == null || !UILobby.instance._loaded) {
            status = false;
        }
    }

    SetUiButtonStatus(status);

    if (_parentState == UiState.SlotMachine && _slotMachine != null && _slotMachine.enabled && _slotMachine._themeLoaded) {
        SetSlotMachineButtonStatusForSpin(status);
        SetSlotMachineButtonStatus(status);
    }
}
#endregion
#region Black layers
#region BlackLayer Class
/// <summary>
/// Inspector pairing of an overlay style with its image. GetBlackLayer returns the first entry
/// whose style matches.
/// </summary>
[Serializable]
public class BlackLayer {
    public BlackLayer.Style _style;
    public Image _img;

    public enum Style {
        None,
        Black,
        White,
        Textured,
    }
}
#endregion
/// <summary>
/// Counted removal: only the last removal fades the overlay out, and extra calls clamp at zero.
/// E.g. two adds followed by two removes give a single fade at the end.
/// </summary>
public void RemoveBlackLayer(float duration = 0.2f, float delay = 0f) {
    --_numBlackLayers;
    if (_numBlackLayers < 0) _numBlackLayers = 0;

    if (_numBlackLayers == 0) {
        SetBlackLayer(BlackLayer.Style.None, duration, delay, 0f);
    }
}

/// <summary>
/// Only the first add of a nesting fades in. Later styles and alphas are ignored until the count
/// returns to zero.
/// </summary>
public void AddBlackLayer(BlackLayer.Style backStyle, float duration = 0.2f, float delay = 0f, float alpha = 0.88f) {
    if (_numBlackLayers == 0) {
        SetBlackLayer(backStyle, duration, delay, alpha);
    }

    ++_numBlackLayers;
}

// Note: does not take into account # black layers. That logic is taken care of via Add/RemoveBlackLayer().
private void SetBlackLayer(BlackLayer.Style style, float duration, float delay, float alpha) {
    // Listeners hear true for any style other than None.
    if (_onBlackScreenChanged != null) {
        _onBlackScreenChanged(style != BlackLayer.Style.None);
    }

    // Completing the previous fade first runs its callback. If that fade was going to zero, it
    // clears _currentBlackLayer, so a new style is looked up below.
    if (_blackLayerTween != null) {
        _blackLayerTween.Complete();
    }
    bool ranOnComplete = false;
    TweenCallback onComplete = () => {
        // Guard so the callback body runs only once.
        if (ranOnComplete) { return; }
        ranOnComplete = true;

        _blackLayerTween = null;

        // Only a fade to zero hides and releases the image.
        if (alpha == 0f && _currentBlackLayer != null) {
            _currentBlackLayer.gameObject.SetActive(false);
            _currentBlackLayer = null;
        }
    };

    // A current image is reused even when a different style is requested.
    if (_currentBlackLayer != null) {
        if (alpha > 0f) {
            _currentBlackLayer.gameObject.SetActive(true);
        }
        _blackLayerTween = _currentBlackLayer.DOFade(alpha, duration).SetDelay(delay).OnComplete(onComplete);
    }
    else {
        // With no current image, the style picks one; a style with no entry leaves nothing shown.
        _currentBlackLayer = GetBlackLayer(style);
        if (_currentBlackLayer != null) {
            if (alpha > 0f) {
                _currentBlackLayer.gameObject.SetActive(true);
            }
            _blackLayerTween = _currentBlackLayer.DOFade(alpha, duration).SetDelay(delay).OnComplete(onComplete);
        }
    }
}

/// <summary>
/// Returns null when no entry matches.
/// </summary>
private Image GetBlackLayer(BlackLayer.Style style) {
    for (int i = 0; i < _blackLayers.Length; ++i) {
        BlackLayer bl = _blackLayers[i];
        if (bl._style == style) {
            return bl._img;
        }
    }

    return null;
}

public bool IsBlackLayerEnabled() {
    return _numBlackLayers > 0;
}

/// <summary>
/// Overrides the canvas sorting layer and order. RestoreBlackLayerOrder returns to the values
/// captured in Awake.
/// </summary>
public void SetBlackLayerOrder(string layerName, int order) {
    if (_canvas != null) {
        _canvas.sortingLayerName = layerName;
        _canvas.sortingOrder = order;
    }
}

public void RestoreBlackLayerOrder() {
    SetBlackLayerOrder(_originalCanvasLayerName, _originalCanvasLayerOrder);
}
#endregion
#region Top bar special cases (highlighting ability etc.)
public void SetTopBarCanGreyOut(bool status = true) {
    // true lets the top bar be dimmed; false moves it above the overlay.
    LobbyTopBar.instance.MoveAboveBlack(!status, true);
}
#endregion
#region Generic functions

#region State Getters
/// <summary>
/// One-line state summary for logs, including the frame count.
/// </summary>
public string GetCurrentStateDebugInfo() {
    SlotMachine sm = SlotMachine.instance;
    return string.Format("lobbyState={0}, gameState={1}, machineTheme={2}, machineState={3}, frame={4:N0}", instance._state, GetCurrentGameState(), (sm != null && sm._themeConfig != null) ? sm._themeConfig._id : "null", (sm != null) ? sm._state.ToString() : "null", Time.frameCount);
}

public GameState GetCurrentGameState() {
    // The machine counts only when it exists and is enabled.
    if (SlotMachine.instance != null && SlotMachine.instance.enabled) return GameState.SlotMachine;
    return GameState.Lobby;
}

/// <summary>
/// Returns the theme id inside a machine, and "Lobby" otherwise.
/// </summary>
public string GetCurrentGameStateTheme() {
    GameState gameState = GetCurrentGameState();
    if (gameState == GameState.SlotMachine)
        return SlotMachine.instance._themeId;
    return gameState.ToString();
}
#endregion
#region Spin text functions
/// <summary>
/// The two machine text lines are exclusive: each of these methods shows one and hides the other.
/// </summary>
public void ShowFreeSpinsRemaining(int cnt) {
    _slotMachineUi._xPaysY.text = string.Format("{0} free spins remaining.", cnt);
    _slotMachineUi._xPaysY.gameObject.SetActive(true);
    _slotMachineUi._youWonX.gameObject.SetActive(false);
}

public void ShowTextJackpotLevel() {
    _slotMachineUi._xPaysY.gameObject.SetActive(false);
    _slotMachineUi._youWonX.gameObject.SetActive(true);
}

public void ShowTextXPaysY(int cnt, string symbolName, double winAmount, int paylineId) {
    // E.g. 3, "Star", 1200 gives "3 x Star pays 1,200." with comma grouping in the current
    // culture.
    _slotMachineUi._xPaysY.text = string.Format("{0} x {1} pays {2:N0}.", cnt, symbolName, winAmount);
    _slotMachineUi._xPaysY.gameObject.SetActive(true);
    _slotMachineUi._youWonX.gameObject.SetActive(false);
}

public void ShowTextXPaylinesWinsY(int numPaylines, double winAmount) {
    // A single payline uses singular wording.
    if (numPaylines == 1)
        _slotMachineUi._youWonX.text = string.Format("{0} payline wins {1:N0}!", numPaylines, winAmount);
    else
        _slotMachineUi._youWonX.text = string.Format("{0} paylines wins {1:N0}!", numPaylines, winAmount);

    _slotMachineUi._xPaysY.gameObject.SetActive(false);
    _slotMachineUi._youWonX.gameObject.SetActive(true);
}

public void ShowTextYouWonX(string win) {
    _slotMachineUi._youWonX.text = string.Format("You won {0}!", win);
    _slotMachineUi._xPaysY.gameObject.SetActive(false);
    _slotMachineUi._youWonX.gameObject.SetActive(true);
}

public void ShowOutOfCoins() {
    // Records the out-of-money tracking objective.
    Tracking.CompleteObjective(TrackingObjective.SawOutOfMoneyMessage, 0d);

    _slotMachineUi._youWonX.text = "You're out of coins. Get more now!";
    _slotMachineUi._xPaysY.gameObject.SetActive(false);
    _slotMachineUi._youWonX.gameObject.SetActive(true);
}

/// <summary>
/// Number of rotating messages.
/// </summary>
private const int MAX_LINES_PLAYED_MESSAGES = 3;
private int _messageRotator = 0;

public void ShowMessageRotation() {
    // The counter modulo 3 picks the message, e.g. calls 0 to 3 show lines, unlock, bigger bets,
    // then lines again.
    int msgCycler = _messageRotator % MAX_LINES_PLAYED_MESSAGES;
    _messageRotator++;

    switch (msgCycler) {
        case 0:
            ShowLinesPlayed();
            break;
        case 1:
            ShowLinesPlayed("Level up to unlock scene!");
            break;
        case 2:
            ShowLinesPlayed("Bigger bets level up faster!");
            break;
    }
}

public void ShowLinesPlayed(string otherMsg = null) {
    _slotMachineUi._xPaysY.gameObject.SetActive(false);
    _slotMachineUi._youWonX.gameObject.SetActive(true);
    // Null shows the default lines message.
    if (otherMsg == null) {
        _slotMachineUi._youWonX.text = "Playing 30 lines - Good Luck!";
    }
    else {
        _slotMachineUi._youWonX.text = otherMsg;
    }
}
#endregion
#region Bet button helpers
/// <summary>
/// Turns off plus and its FX and highlight; the max-bet FX and highlight follow.
/// </summary>
public void SetBetPlusGrey(bool isGrey) {
    _slotMachineUi._betPlus.Interactable = !isGrey;
    if (_slotMachineUi._betPlusFX != null) {
        _slotMachineUi._betPlusFX.SetActive(!isGrey);
    }
    if (_slotMachineUi._betMaxFX != null) {
        _slotMachineUi._betMaxFX.SetActive(!isGrey);
    }
    if (_slotMachineUi._betPlusHighlight != null) {
        _slotMachineUi._betPlusHighlight.SetActive(!isGrey);
    }
    if (_slotMachineUi._betMaxHighlight != null) {
        _slotMachineUi._betMaxHighlight.SetActive(!isGrey);
    }
}

public void SetMaxBetGrey(bool isGrey) {
    _slotMachineUi._maxBet.Interactable = !isGrey;
    if (_slotMachineUi._betMaxHighlight != null) {
        _slotMachineUi._betMaxHighlight.SetActive(!isGrey);
    }
}

public void SetBetMinusGrey(bool isGrey) {
    _slotMachineUi._betMinus.Interactable = !isGrey;
}

public void SetBetButtonsGrey(bool isGrey) {
    // Greys minus, plus and max bet.
    SetBetMinusGrey(true);
    SetBetPlusGrey(true);
    SetMaxBetGrey(true);
}
#endregion
#region transition bool functions
public void SetInStateTransition(bool value) {
    // Public setter for other components.
    _inStateTransition = value;
}

#endregion
#region Misc

// Used in loot/reward windows, for example, to tween in the loot items
public void GenericMoveTransformInArc(Transform prize, Vector3 endPos, float totalTime, float arcAmount = 250f, Action onDoneCb = null) {
    StartCoroutine(GenericMoveTransformInArcCor(prize, endPos, totalTime, arcAmount, onDoneCb));
}

/// <summary>
/// Moves prize from its position to endPos over totalTime, adding a sideways offset. Both ends get
/// a z 100 below the smaller one, e.g. z 0 and 5 give -100. The offset is perpendicular to travel
/// in the screen plane: moving along +x gives (0,-arcAmount,0), scaled by _prizeMoveCurveUp, while
/// _prizeMoveCurve sets progress. The loop stops after the frame where t reaches 1, then calls
/// onDoneCb.
/// </summary>
private IEnumerator GenericMoveTransformInArcCor(Transform prize, Vector3 endPos, float totalTime, float arcAmount, Action onDoneCb) {
    Vector3 startPos = prize.position;
    float time = 0;
    startPos.z = Mathf.Min(endPos.z, startPos.z) - 100;
    endPos.z = startPos.z;
    prize.position = startPos;
    Vector3 diff = (endPos - startPos).normalized;
    Vector3 upVec = Vector3.Cross(diff, Vector3.forward) * arcAmount;
    upVec.z = 0;

    while (true) {
        yield return 1;
        time += Time.deltaTime;
        float t = time / totalTime;
        prize.position = Vector3.Lerp(startPos, endPos, _prizeMoveCurve.Evaluate(t)) + Vector3.Lerp(Vector3.zero, upVec, _prizeMoveCurveUp.Evaluate(t));
        if (t >= 1) break;
    }

    if (onDoneCb != null) {
        onDoneCb();
    }
}

#endregion
#endregion
#region Cloud activity

/// <summary>
/// GotExistingGuidSoShowDialogAndLoadExistingSave reads 2 as a request for the side-by-side cloud
/// sync dialog, and sets it back to 0 at the end of its non-auto paths.
/// </summary>
public static int _facebookConnectedCloudSync = 0;

public void ResetDataAndLoadSave(string json, string newGuid, int expectedRandomId) {
    StartCoroutine(ResetDataAndLoadSaveCor(json, newGuid, expectedRandomId));
}
/// <summary>
/// Partial reset, then the data is replaced with the downloaded save, the save dialog hidden, the
/// lobby shown at once, _getNewestSave cleared and the new guid registered.
/// </summary>
private IEnumerator ResetDataAndLoadSaveCor(string json, string newGuid, int expectedRandomId) {
    ZENLANIX.Debug.Log("ResetDataAndLoadSaveCor: start");
    // Yielding on the returned coroutine waits until the reset and its callback have run.
    yield return ResetData(false, () => {
        ZENLANIX.Debug.Log("ResetDataAndLoadSaveCor: done with reset");
        SetUiButtonStatus(false);

        // load the data
        StartCoroutine(DataPersister.instance.ReplaceDataWithDownloadedSave(json, newGuid, expectedRandomId, () => {
            ZENLANIX.Debug.Log("ResetDataAndLoadSaveCor: done loading save, now showing lobby");

            DownloadingAndErrorDialog prevWindow = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
            if (prevWindow != null) {
                prevWindow.HideImmediately();
            }

            UiManager.instance.ShowLobby(true);
            _getNewestSave = false;
            HelperMethods.LaunchedGameAndGuidHasBeenSet(newGuid);
        }));
    });
}

/// <summary>
/// Set while a downloaded save is waiting. It blocks leaving the lobby and opening full-screen
/// windows, and it lets ShowLobbyCor leave a machine during free spins.
/// </summary>
public bool _getNewestSave = false;

/// <summary>
/// Brings the UI to the lobby before a save is replaced. It waits for the theme selector and the
/// intro, then closes closable windows with 0.25 s pauses and backs out of the machine, stopping
/// early if the downloaded-save dialog appears. It then re-enters
/// GotExistingGuidSoShowDialogAndLoadExistingSave with autoLoad false.
/// </summary>
private IEnumerator WaitForLobbyToReloadSaveCor(string guid, string pdJson, int expectedRandomId) {
    ZENLANIX.Debug.Log("WaitForLobbyToReloadSaveCor start");

    // wait for all windows to close
    while (ThemeSelectorAnimation._runningInstance != null || (SlotMachine.instance != null && SlotMachine.instance._introPlaying)) {
        yield return 1;
    }

    while (_state != UiState.Lobby || _inStateTransition) {
        yield return 1;

        DownloadingAndErrorDialog dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
        // A downloaded-save dialog already up ends the wait.
        if (_state == UiState.FullScreenWindow && dialogInst != null) {
            ZENLANIX.Debug.Log("WaitForLobbyToReloadSaveCor breaking out because we're looking at the downloading stuff dialog");
            break;
        }

        WindowV2 window = WindowManager.instance.GetCurrentWindow();
        if (window != null && window._isShown == true) {
            // small delay before closing
            yield return new WaitForSeconds(0.25f);
            // The window is checked again after the pause, and closed only if it allows closing
            // for cloud sync.
            if (window != null && window._isShown == true && window.CanCloseForCloudSync()) {
                window.TryHide(false);

                // small delay after closing
                yield return new WaitForSeconds(0.25f);
                continue;
            }
        }

        // The pause lets an exit already under way settle before GoBack is called.
        if (_state == UiState.SlotMachine) {
            yield return new WaitForSeconds(0.25f);
            if (_state == UiState.SlotMachine) {
                GoBack();
                yield return new WaitForSeconds(0.25f);
            }
        }
    }

    ZENLANIX.Debug.Log("WaitForLobbyToReloadSaveCor reloading save now");
    SetUiButtonStatus(false); // it would have been set to true by cloud sync at this point
    yield return new WaitForSeconds(0.25f); // Cloud Sync needs to return before we clear out data
    GotExistingGuidSoShowDialogAndLoadExistingSave(guid, false, pdJson, expectedRandomId);
}

/// <summary>
/// Entry point for a save found on another device. autoLoadSave replaces the data at once.
/// Otherwise, if the UI is not settled in the lobby, it defers to WaitForLobbyToReloadSaveCor. Once
/// in the lobby, _facebookConnectedCloudSync 2 shows local versus remote, and any other value shows
/// a downloaded-save dialog whose confirm resets and loads.
/// </summary>
public void GotExistingGuidSoShowDialogAndLoadExistingSave(string guid, bool autoLoadSave, string pdJson, int expectedRandomId) {
    ZENLANIX.Debug.Log("GotExistingGuidSoShowDialogAndLoadExistingSave, autoLoadSave=" + autoLoadSave);

    // Set before anything else, so lobby exits and new windows are refused while this runs.
    _getNewestSave = true;

    DownloadingAndErrorDialog with = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.NoInternet);
    if (with != null) {
        with.HideImmediately();
    }

    if (!autoLoadSave) {
        DownloadingAndErrorDialog windowInstance = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
        // A dialog already on screen means an earlier call is in progress.
        if (_state == UiState.FullScreenWindow && windowInstance != null)
        {
            ZENLANIX.Debug.Log("GotExistingGuidSoShowDialogAndLoadExistingSave but Downloading save dialog already exists.  Returning!");
            return;
        }
        if (_state != UiState.Lobby || _inStateTransition) {
            _getNewestSave = true;
            StartCoroutine(WaitForLobbyToReloadSaveCor(guid, pdJson, expectedRandomId));
            return;
        }
    }

    //now decide whether we should load the save, and if so, do it...
    if (autoLoadSave) {
        ZENLANIX.Debug.Log("GotExistingGuidSoShowDialogAndLoadExistingSave: replacing save start");
        StartCoroutine(DataPersister.instance.ReplaceDataWithDownloadedSave(pdJson, guid, expectedRandomId,
            delegate () {
                ZENLANIX.Debug.Log("GotExistingGuidSoShowDialogAndLoadExistingSave: replacing save done");

                DownloadingAndErrorDialog prevWindow = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
                if (prevWindow != null) {
                    prevWindow.HideImmediately();
                }

                instance.ShowLobby(true);
                _getNewestSave = false;
            }));
        // Returns before the reset of _facebookConnectedCloudSync at the end.
        return;
    }
    else if (_facebookConnectedCloudSync == 2) {
        PersistedData remotePd = null;
        try {
            // The payload is parsed from index 12. Shorter strings throw and land in the catch.
            remotePd = JsonReader.Deserialize<PersistedData>(pdJson.Substring(12));
        }
        catch (Exception e) {
            remotePd = null;
            ZENLANIX.Debug.LogError("LoadNewData fail! failed parsing json: JsonFx exception: " + e.Message + ", " + pdJson);
        }

        if (remotePd != null) {
            DateTime localUpdateDate = DataPersister.instance._data.updateDate;
            // An unset date on either side is shown as now.
            if (!HelperMethods.IsSet(localUpdateDate)) {
                localUpdateDate = DateTime.Now;
            }

            DateTime remoteUpdateDate = remotePd.updateDate;
            if (!HelperMethods.IsSet(remoteUpdateDate)) {
                remoteUpdateDate = DateTime.Now;
            }

            // Local and remote summaries: last played (month name, day, year), level, and coins
            // with grouping.
            string text = string.Format("Last Played: {0}\nLevel: {1}\nCoins: {2}", localUpdateDate.ToString("MMMM dd, yyyy"), DataPersister.instance._data.xpLevel, DataPersister.instance._data.numCoins.ToString("N0"));
            string text2 = string.Format("Last Played: {0}\nLevel: {1}\nCoins: {2}", remoteUpdateDate.ToString("MMMM dd, yyyy"), remotePd.xpLevel, remotePd.numCoins.ToString("N0"));
            instance.ShowCloudSyncDialog(text, text2, LoadSaveCallback, pdJson, guid, expectedRandomId, remotePd.versionNumber);
        }
        else {
            // Data that cannot be parsed clears the flag and shows nothing.
            ZENLANIX.Debug.LogWarning("LoadNewData fail! deserialized object was null.");
            _getNewestSave = false;
        }

        DownloadingAndErrorDialog prevWindow = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
        if (prevWindow != null) {
            prevWindow.HideImmediately();
        }
    }
    else {
        Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad,
            GetCloudSyncSaveInfoString("loading save"),
            ()=> {
                ZENLANIX.Debug.Log("GotExistingGuidSoShowDialogAndLoadExistingSave: _facebookConnectedCloudSync=" + _facebookConnectedCloudSync);

                instance.ResetDataAndLoadSave(pdJson, guid, expectedRandomId);
            }, null, null, null, false, false);
    }

    // Reset on both non-auto paths.
    _facebookConnectedCloudSync = 0;
}

/// <summary>
/// p1 picks the remote save. Otherwise the local save is kept, the connect reward granted, tuning
/// marked for re-download and the data written.
/// </summary>
private void LoadSaveCallback(CloudSyncDialog.CloudSyncData data) {
    if (data.p1) {
        ZENLANIX.Debug.Log("CloudSync: loading remote save");
        StartCoroutine(ResetDataAndLoadSaveCor(data.newSaveJson, data.newSaveGuid, data.newSaveRid));
    }
    else {
        ZENLANIX.Debug.Log("CloudSync: loading local save");
        _getNewestSave = false;
        SocialNetworkFacebook.GiveConnectReward();

        // save Data with cloud sync window version number to prevent cloud sync push loop
        DataPersister.instance._data.versionNumber = data.newSaveVersion;
        ServerSpinsManager.ResetNeedSpinsThemeId();

        TuningDataManager.instance._tuningDataDownloaded = false;
        DataPersister.instance.WriteData(true, true, true);
    }
}

/// <summary>
/// Builds the prefix, ": " and days in a row, e.g. "loading save:  daysPlayedInARow(4)".
/// </summary>
public string GetCloudSyncSaveInfoString(string txt) {
    StringBuilder sb = new StringBuilder();
    if (sb == null) {
        ZENLANIX.Debug.LogError("SB is null in GetCloudSyncSaveInfoString!");
        return "Bad info";
    }

    sb.Append(txt + ": ");

    PersistedData data = Brain.instance._pd;

    sb.AppendFormat(" daysPlayedInARow({0})", data.daysPlayedInARow);
    return sb.ToString();
}
#endregion

/// <summary>
/// Applies sound and music settings on every call; the rest runs only until _loaded is set.
/// </summary>
private void OnDataLoaded(PersistedData d) {
    ZENLANIX.Debug.Log("UiManager.OnDataLoaded is called; _loaded = " + _loaded);

    AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Important, d.sounds, true);

    AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, d.music, true);

    PlayFirstMusic();

    if (_loaded) {
        return;
    }

    // really, this should already be null
    _themeConfig = null;

    if (StringExtensions.IsNotEmpty(d.guid)) {
        // The guid is registered only when present.
        HelperMethods.LaunchedGameAndGuidHasBeenSet(d.guid);
    }

    _loaded = true;
    // The flag is set before the start-up coroutine begins, so a repeat call skips it.
    StartCoroutine(WaitForLoaded());
}

public void ShowReview() {
    string title = "Like TWDSlots?";
    string message = "Leave us a 5-star review!";

    bool userCanChooseCancel = false;

    // Native review prompt without a cancel choice.
    Prime31.EtceteraAndroid.askForReviewNow(title, message, userCanChooseCancel);
}

private IEnumerator PopUpReviewScreenCor(float delay) {
    yield return new WaitForSeconds(delay);
    PopUpReviewScreenImmediately();
}

/// <summary>
/// Finished is set true first, so if the window cannot show, the review flow counts as done. It
/// turns false only when the load is requested.
/// </summary>
private void PopUpReviewScreenImmediately() {
    ReviewScreen._finished = true;
    if (StringExtensions.IsNotEmpty(_footprint.rateUs) && PrepareShowingFullscreenWindow()) {
        ReviewScreen._finished = false;
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.rateUs);
    }
}

/// <summary>
/// popUpReview marks the pop-up variant and shows it now or after the delay; otherwise the normal
/// screen is shown.
/// </summary>
public void ShowReviewScreen(bool popUpReview, float delay = 0f) {
    if (popUpReview) {
        ReviewScreen._popUpReview = true;
        if (delay == 0f) {
            PopUpReviewScreenImmediately();
        }
        else {
            StartCoroutine(PopUpReviewScreenCor(delay));
        }

        return;
    }

    ShowNormalReviewScreen();
}

private void ShowNormalReviewScreen() {
    if (!String.IsNullOrEmpty(_footprint.rateUs) && PrepareShowingFullscreenWindow()) {
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.rateUs);
    }
}

public void ShowReviewQuestionnaireScreen() {
    WindowManager.instance.TryShowWindow(_footprint.rateUs, null, BusyBehaviour.Queue, 0);
}

/// <summary>
/// Public coroutine that the caller must start. A null callback logs an error.
/// </summary>
public IEnumerator RunAfterDelay(Action cb, float secondsDelay) {
    yield return new WaitForSeconds(secondsDelay);
    if (cb != null) {
        cb();
    }
    else {
        ZENLANIX.Debug.LogError("UiManager.RunAfterDelay: you are trying to run null action");
    }
}

#region AudioHelpers
/// <summary>
/// Plays the button click only when audio and a valid clip exist.
/// </summary>
public void PlayButtonSound(float delay = 0f) {
    if (AudioPlayer.instance == null || AudioPlayer.instance._globalAudio == null) {
        return;
    }
    FCSoundClip fcSoundClipButtonSound = AudioPlayer.instance._globalAudio._uiButtonClick;
    if (FCSoundClip.IsValid(fcSoundClipButtonSound)) {
        AudioPlayer.instance.PlaySoundEffect(fcSoundClipButtonSound, delay);
    }
}
#endregion

// Returns the first element in the theme array
public static string GetFirstTheme() {
    // Returns the first element of the settings theme array; an empty array throws.
    return GameSettings.instance._themes[0]._id;
}

/// <summary>
/// Exact key match. Awake stores ids in lowercase, so mixed case misses, unlike GetThemeConfig.
/// </summary>
public static SlotMachineLobbyConfig GetThemeLobbyConfig(string themeId) {
    SlotMachineLobbyConfig returnVal = null;
    if (instance._themeConfigs.TryGetValue(themeId, out returnVal))
        return returnVal;
    return null;
}

public void EnterThemeDelayed(UITileNew tile) {
    StartCoroutine(EnterThemeDelayedCor(tile));
}

/// <summary>
/// Waits until no full-screen window is up, then clicks the tile as the player would, if the tile
/// still exists.
/// </summary>
private IEnumerator EnterThemeDelayedCor(UITileNew tile) {
    while (_currentFullScreenWindow != null) yield return 1;
    if (tile != null) tile.OnPointerClick(null);
}

#region Go Directly to Machine from Other Evirons
/// <summary>
/// Stores the id and tries at once.
/// </summary>
public void EnterThemeWhenReady(string themeId) {
    _loadThemeWhenReady = themeId;
    EnterThemeWhenReady();
}

/// <summary>
/// Unsubscribes first, so a queue-empty notification triggers it once. A matching tile selects the
/// theme and returns; otherwise the tile ids are logged, the id cleared and a log dump sent.
/// </summary>
private void EnterThemeWhenReady() {
    WindowManager.instance._onWindowCloseAndQueueEmpty -= EnterThemeWhenReady;
    if (_loadThemeWhenReady.IsNotEmpty() && UILobby.instance != null && UILobby.instance._tiles != null) {
        var tiles = UILobby.instance._tiles;
        for (int i = 0, iMax = tiles.Count; i < iMax; ++i) {
            UITileNew cur = tiles[i];

            if (cur != null && cur._theme != null && cur._theme._id.IsNotEmpty() && cur._theme._id == _loadThemeWhenReady) {
                UILobby.instance.SelectTheme(_loadThemeWhenReady, true, 0f, false, false, true, null);
                return;
            }
        }

        for (int i = 0, iMax = tiles.Count; i < iMax; ++i) {
            UITileNew cur = tiles[i];

            if (cur != null && cur._theme != null && cur._theme._id.IsNotEmpty()) {
                ZENLANIX.Debug.Log("tile " + i + ": " + cur._theme._id);
            }
        }

        ZENLANIX.Debug.LogError("EnterThemeWhenReady: error! theme=" + _loadThemeWhenReady + ", tilesCnt=" + tiles.Count);
    }
    else {
        ZENLANIX.Debug.LogError("EnterThemeWhenReady: error! theme=" + _loadThemeWhenReady + ", tiles=null");
    }

    _loadThemeWhenReady = null;
    ConsoleLog.instance.SendLogDump(true, RemoteSaves.LogDumpType.GenericError);

}
#endregion

#region GameLoaded
/// <summary>
/// Marks the game fully loaded, shows both bars, tells PromoManager, and plays the lobby intro or
/// tile slide. It then shows the lobby tutorial if due.
/// </summary>
public void PlayGameLoadedAnimations() {

    //Fully Loaded flag to prompt power ups
    ZENLANIX.Debug.Log("UiManager.PlayGameLoadedAnimations");
    _fullyLoaded = true;

    LobbyBottomBar.instance.Show();
    LobbyTopBar.instance.Show(false);

    PromoManager.OnHideLoadingScreen();

    if (GameSettings.instance._useInfiniteLobby) {
        UILobby.instance.InfiniteLobbyIntroAnimation();
    }
    else if (!GameSettings.instance._lobby._noSlideInOnLoad) {
        UILobby.instance._tileSlideCor = StartCoroutine(UILobby.instance.SlideInVisibleTiles());
    }


    bool willShowTutorial = false;
    string themeIdToLoad = string.Empty;

    willShowTutorial = FtueLobbyTutorial.WillShowTutorial();
    if (willShowTutorial) {
        ShowLobbyTutorial();
    }
    else if (StringExtensions.IsNotEmpty(themeIdToLoad)) {
        _loadThemeWhenReady = themeIdToLoad;
        ZENLANIX.Debug.Log("UiManager: loading into " + _loadThemeWhenReady + " when loaded");

        // A blocked WindowManager delays the entry until its queue empties.
        if (WindowManager.instance.IsBlocked()) {
            WindowManager.instance._onWindowCloseAndQueueEmpty += EnterThemeWhenReady;
        } else {
            EnterThemeWhenReady();
        }
    }
}

#endregion

#region physics settings
/// <summary>
/// The lobby, or _needsPhysics, uses the enabled timestep and maximum delta; machines use the
/// disabled pair. It is called on every state change here.
/// </summary>
public void SetPhysicsSettings() {
    if (_state == UiState.Lobby || _needsPhysics == true) {
        Time.maximumDeltaTime = Brain.PHYSICS_MAXDELTA_ENABLED;
        Time.fixedDeltaTime = Brain.PHYSICS_TIMESTEP_ENABLED;       // default is 0.02, we set it to 0.0333, which is 30 fps equivalent
    } else {
        Time.maximumDeltaTime = Brain.PHYSICS_MAXDELTA_DISABLED;    // default is 0.3, we round it up to 0.333
        Time.fixedDeltaTime = Brain.PHYSICS_TIMESTEP_DISABLED;      // default is 0.02, we set it to 0.0333, which is 30 fps equivalent
    }
}

public event Action<float> _onFadeSlotMachineLoadingScreen;

/// <summary>
/// Forwards fadeTime to the _onFadeSlotMachineLoadingScreen listeners.
/// </summary>
public void OnFadeSlotMachineLoadingScreen(float fadeTime) {
    if (_onFadeSlotMachineLoadingScreen != null) {
        _onFadeSlotMachineLoadingScreen(fadeTime);
    }
}

#endregion

}
