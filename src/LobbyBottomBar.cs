/*
 * Runs the lobby's bottom bar as a singleton. Awake defers Initialize until the canvas scaler is
 * ready; Initialize records the rest position and starts hidden, and Show/Hide then slide between
 * that position and one shifted by _hideOffset, raising static completion events. When tuning data
 * arrives, the bar refreshes the gold pass button and follows gift changes for its badge. It also
 * waits for the free chest model before showing fuel and tracking fuel changes. Update watches
 * Facebook login to swap two roots. Button handlers route to UiManager or WindowManager; locked
 * features get an unlock tooltip and a lock wiggle instead.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using FC;

public class LobbyBottomBar : MonoBehaviour
{
    public static event System.Action _onShowComplete;
    public static event System.Action _onHideComplete;

    /// <summary>
    /// Added to the rest position to get the hidden position.
    /// </summary>
    public Vector2 _hideOffset = Vector2.zero;
    public float _hideDuration = 0.25f;
    public static LobbyBottomBar instance = null;
    public bool IsHidden { get { return _isHidden; } }
    public bool IsInitialized { get { return _initialized; } }
    protected bool _isHidden = false;
    protected bool _initialized = false;
    /// <summary>
    /// Filled once by Initialize; Show and Hide tween relative to it.
    /// </summary>
    protected Vector2 _initialPos = Vector2.zero;
    public tk2dFcButtonWrapper[] _buttons;
    public Transform[] _uiSlots;

    public tk2dFcButtonWrapper _vipButton;
    public tk2dFcButtonWrapper _buyButton;
    [SerializeField] GameObject _facebookRoot;
    [SerializeField] GameObject _comingSoonRoot;
    public GameObject _heroCollectData;
    public GameObject _availableChestsIcon;
    TextBoxProxy _availableChestsCountText;
    public Transform _heroesButton;
    [SerializeField] Transform _cardCollectionLockIcon;
    [SerializeField] Transform _cardCollectionTooltipParent;

    [SerializeField] NotificationBadge _giftsBadge;
    [SerializeField] Transform _dailyChallengeLockIcon;
    [SerializeField] Transform _dailyChallengeToolTipParent;
    [SerializeField] Transform _comingSoonLock;

    public GameObject _goldPassRoot;
    public TextBoxProxy _fuelAmountText;
    public SupplyRunUiView _supplyRunUi;

    protected RectTransform _rect;
    protected uGUICanvasAutoScaler _scaler;

    HeroCollectDataCollector _heroDataCollector;
    /// <summary>
    /// Last frame's login state, so the roots swap only on a change.
    /// </summary>
    private bool _prevLoggedIn;
    private bool _prevUnderAge;
    /// <summary>
    /// Kept so Show can cancel a hide slide still in progress.
    /// </summary>
    DG.Tweening.Tweener _hideTweener;


    private void Awake()
    {
        instance = this;
        _rect = GetComponent<RectTransform>();

        // Read from the object referenced by _heroCollectData, not from the copy instantiated
        // further down.
        _heroDataCollector = _heroCollectData.GetComponent<HeroCollectDataCollector>();
        _availableChestsCountText = _availableChestsIcon.GetComponentInChildren<TextBoxProxy>();
        _availableChestsIcon.SetActive(false);

        _scaler = GetComponent<uGUICanvasAutoScaler>();
        // Without a scaler, Initialize never runs, so Show and Hide stay no-ops.
        if (null != _scaler)
        {
            if (_scaler.IsInitialized)
            {
                Initialize();
            }
            else
            {
                _scaler._onInitialized += Initialize;
            }
        }

        TuningDataManager.instance.AddOnGotTuningDataCallback(OnGotTuningDataCallback);
        CardManagerModel.Init();

        if (_heroCollectData != null)
        {
            // Spawns a copy of the hero collect data object under this bar.
            Transform heroCollectInstance = Instantiate(_heroCollectData).transform;
            heroCollectInstance.SetParent(transform);
        }
    }
    private void Update()
    {
        // Handle facebook enabling
        if (SocialNetworkFacebook._loggedIn != _prevLoggedIn)
        {
            if (SocialNetworkFacebook._loggedIn)
            {
                _comingSoonRoot.SafeSetStatusInv(_facebookRoot);
            }
            else
            {
                _facebookRoot.SafeSetStatusInv(_comingSoonRoot);
            }
        }
        // Stored after the comparison, so the first frame with login true triggers the swap, since
        // the field starts false.
        _prevLoggedIn = SocialNetworkFacebook._loggedIn;
    }

    void OnGotTuningDataCallback(TuningData data)
    {
        RefreshGoldPass(data);

        StartCoroutine(OnGotTuningCor());
        // Badge handlers are attached only once tuning data exists.
        FreeGiftManager.instance._onFreeGiftsListUpdated += OnGiftListUpdated;
        FreeGiftManager.instance._onFreeGiftRemoved += OnFreeGiftRemoved;
    }

    IEnumerator OnGotTuningCor()
    {
        // Waits frame by frame until the free chest model is ready, then shows fuel and follows
        // its changes.
        while (!_heroDataCollector._pdObject._freeChestModel._initialized)
        {
            yield return null;
        }

        OnFuelModified();
        _heroDataCollector._pdObject.OnFuelModified += OnFuelModified;
    }

    /// <summary>
    /// Applies the same lock state to the side bar's heroes icon when a side bar exists.
    /// </summary>
    public void ToggleCardCollectionLock(bool status)
    {
        _cardCollectionLockIcon.SafeSetStatus(status);

        if (LobbySideBar.instance != null)
        {
            LobbySideBar.instance._heroesLockIcon.SafeSetStatus(status);
        }
    }
    #region Customized UiManger Calls
    public void RefreshGoldPass(TuningData data)
    {
        if (_goldPassRoot == null)
        {
            return;
        }
        // The gold pass button shows only when the player lacks a gold pass and the feature is
        // switched on.
        _goldPassRoot.SetActive(!DataPersister.instance._data.HasGoldPass() && GoldPassDialog._goldPassOn);
    }
    #endregion

    protected void Initialize()
    {
        // Taken after the scaler has placed the bar, so this is the laid-out rest position.
        _initialPos = new Vector2(_rect.localPosition.x, _rect.localPosition.y);

        // Must be set before the Hide call, which returns early when not initialized.
        // Unsubscribing makes this run only once.
        _initialized = true;
        _scaler._onInitialized -= Initialize;

        // Start hidden.
        Hide();
    }

    public void Show()
    {
        if (!IsInitialized)
            return;

        if (!IsHidden)
            return;

        _isHidden = false;

        // Cancels only a hide tween still playing; the show tween itself is not stored.
        if (_hideTweener != null && _hideTweener.IsActive() && _hideTweener.IsPlaying())
        {
            _hideTweener.Kill();
            _hideTweener = null;
        }

        // No need to handle overlap for this one.
        _rect.DOLocalMove(_initialPos, _hideDuration).OnComplete(() => { if (_onShowComplete != null) _onShowComplete(); });
    }

    public void Hide()
    {
        if (!IsInitialized)
            return;

        if (IsHidden)
            return;

        _isHidden = true;

        if (_hideTweener != null)
        {
            _hideTweener.Kill();
            _hideTweener = null;
        }

        // Target is rest plus offset, e.g. rest (0,-500) with offset (0,-200) slides to (0,-700)
        // over _hideDuration.
        _hideTweener = _rect.DOLocalMove(_initialPos + _hideOffset, _hideDuration).OnComplete(() => { if (_onHideComplete != null) _onHideComplete(); });
    }

    public void ConnectToFB(string descr)
    {
        // Starts the login and logs a click tracking event, with descr telling which button was
        // used.
        SocialNetworkFacebook.FacebookLogin(OnFacebookConnected, OnFacebookError, false);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
        {
            sub1 = TrackingEventSub1.fb_connect,
            sub2 = TrackingEventSub2.button,
            sub4 = descr,
            sub6 = "click",
            cnt = 1,
        }, true);
    }

    public void OnFacebookError(string error)
    {
    }

    public void OnFacebookConnected(string firstName, string id)
    {
        // On success, hides the Facebook root and shows the coming-soon root.
        _facebookRoot.SafeSetStatus(false);
        _comingSoonRoot.SafeSetStatus(true);
    }

    public void ShowWIPDialogPressed()
    {
        UiManager.instance.ShowWIPDialog();
    }

    public void ShowGiftBoxPressed()
    {
        UiManager.instance.ShowGiftBoxWindow();
    }
    public void ShowCollectableCardWindow()
    {
        // A locked collection always wiggles the lock, but shows the tooltip only once tuning data
        // is downloaded, since the unlock level comes from tuning. Unlocked, the window is queued.
        if (CardManagerModel.IsLocked)
        {
            if (TuningDataManager.instance._tuningDataDownloaded)
            {
                ShowTooltip();
            }
            AnimateLock(_cardCollectionLockIcon);
            return;
        }
        UiManager.instance.ShowCollectableCardWindow(BusyBehaviour.Queue);
    }

    public void ShowHeroCollectWindow()
    {
        //pressing it from outside/hidden
        if (_heroCollectData != null && TuningDataManager.instance._tuningDataDownloaded)
        {
            // Does nothing until tuning data is downloaded. Unlocked, it forces the window open
            // rather than queuing it.
            if (_heroDataCollector._pdObject.IsLocked())
            {
                ShowTooltip();
                AnimateLock(_cardCollectionLockIcon);
                return;
            }

            UiManager.instance.ShowCollectableCardWindow(BusyBehaviour.ForceShow);
        }
    }
    public void ShowSupplyRunWindow(int modelIndex)
    {
        //pressing it from outside/hidden
        if (_heroCollectData != null && TuningDataManager.instance._tuningDataDownloaded)
        {
            if (_heroDataCollector._pdObject.IsLocked())
            {
                ShowTooltip();
                AnimateLock(_cardCollectionLockIcon);
                return;
            }
            if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
            {
                return;
            }
            // Opens the collectable card window, then switches it to the supply run view for
            // modelIndex.
            WindowManager.instance.TryShowWindow(UiManager.instance._footprint.collectableCardWindow, (WindowV2 v2) =>
            {
                var cardController = v2.GetComponent<HeroMainWindow>();
                cardController.ShowSupplyRunWindow(modelIndex);
            }, BusyBehaviour.ForceShow);
        }
    }
    public void AddCreditsButton(Transform btn)
    {
        UiManager.instance.AddCreditsButton(btn);
    }
    public void ShowGoldPassDialogPressed()
    {
        // Ignored until the game is fully loaded and IAP tuning data has arrived.
        if (Brain.FullyLoaded && IapManager.instance._gotTuningData)
        {
            UiManager.instance.ShowGoldPass();
        }
    }
    public void ShowSlotMachineSelection()
    {
        if (UILobby.instance == null)
        {
            return;
        }
        // Resets the quest level index to -1 before showing the lobby container.
        QuestManager.instance.SetLevelIndex(-1);
        UILobbyContainer lobbyContainer = UILobby.instance.gameObject.GetComponent<UILobbyContainer>();
        if (lobbyContainer != null)
        {
            lobbyContainer.Show();
        }
    }

    void OnFreeGiftRemoved(string giftGuid)
    {
        if (_giftsBadge != null)
        {
            // The badge shows the full remaining gift count, not a decrement.
            _giftsBadge.SetBadgeNumber(FreeGiftManager.instance._freeGifts.Count);
        }
    }

    void OnGiftListUpdated()
    {
        if (_giftsBadge != null)
        {
            _giftsBadge.SetBadgeNumber(FreeGiftManager.instance._freeGifts.Count);
        }
    }
    void OnFuelModified()
    {
        // N0 format gives thousands separators and no decimals, e.g. 12345 as "12,345" in en-US.
        _fuelAmountText.text = _heroDataCollector._pdObject._currentFuel.ToString("N0");
    }

    public void ComingSoonPressed()
    {
        AnimateLock(_comingSoonLock);
    }

    public void ShowDailyChallenges()
    {
        DailyChallengeWindow.TryShowWindow(false);
    }
    void ShowTooltip()
    {
        // Text embeds the unlock level, e.g. level 5 gives "Unlocks at\nLEVEL 5"; the tooltip is
        // parented under the card collection tooltip parent.
        SmallTooltipBox.SetupAndShow("supply-run-unlock", "Unlocks at\nLEVEL " + _heroDataCollector._tuningObject.UnlockLevel(), (GameObject go) =>
        {
            go.transform.SetParent(_cardCollectionTooltipParent, false);
        });
    }

    public void AnimateLock(Transform lockT)
    {
        if (lockT != null)
        {
            float rotationTime = 0.1f;
            // The tween id is the lock's instance ID, so a new press kills the running wiggle
            // before restarting. The sequence tilts to +20, swings 5 yoyo loops between ±20 and
            // returns to 0: 0.1+0.5+0.1 = 0.7 s.
            DOTween.Kill(lockT.GetInstanceID());
            DOTween.Sequence().Append(lockT.DORotate(new Vector3(0, 0, 20), rotationTime)).
                   Append(lockT.DORotate(new Vector3(0, 0, -20), rotationTime).SetLoops(5, LoopType.Yoyo)).
                   Append(lockT.DORotate(new Vector3(0, 0, 0), rotationTime)).SetId(lockT.GetInstanceID());
        }
    }


}
