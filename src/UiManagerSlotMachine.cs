/*
 * Runs the in-game slot machine UI. Start subscribes to SlotMachine and WindowManager events, and
 * OnDestroy removes the same handlers. Those events drive the payout label, the free-spin count on
 * the spin button, an idle effect and crossfades between the bet area and the free-spin area,
 * which are tweened under the DOTween id "ui_fs". Spin-button presses start a per-frame hold
 * coroutine that swaps the art after _holdTimeForSpinButtonSwap and turns on autospin after
 * _holdTimeForAutoSpin; the button-up handler reads the same _spinButtonDownTime to decide whether
 * to keep it. The bet, paytable, max-bet and buy-credits handlers forward to UiManager, while
 * LoadTheme and SetupProgressiveCounter attach per-theme big-win visuals and a jackpot counter.
 */
using DG.Tweening;
using Facebook.Unity;
using FC;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UiManagerSlotMachine : MonoBehaviour
{
	public const float PAYLINE_WIDTH = 30f;
	public const float SIDEBAR_GAME_UI_WIDTH_WIDESCREEN = 0f;
	public const float SIDEBAR_GAME_UI_WIDTH = 146f;
	public const float WIDESCREEN_BOOST_BAR_WIDTH = 0f;
	public const float WIDESCREEN_SPIN_BAR_WIDTH = 350f;

	/// <summary>
	/// Last value passed to SetSlotMachineButtonsStatus; each button's Enabled flag is set
	/// separately from it.
	/// </summary>
	public bool _slotMachineButtonStatus;
	public tk2dCameraAnchor[] _anchors;

	public tk2dFcButtonWrapper _spinButton;
	public tk2dFcButtonWrapper _spinButtonBig;
	[SerializeField]
	private Animator _spinButtonAnimator;
	public Canvas _spinButtonCanvas;
	public TextBoxProxy _spinButtonText;
	public TextBoxProxy _spinButtonSubText;
	public TextBoxProxy _autospinLabel;
	public TextBoxProxy _freeSpinAmountText;
	public GameObject _freeSpinsText;
	/// <summary>
	/// Captured in Awake from _spinButtonCanvas, or 0 when that canvas is not assigned.
	/// </summary>
	public int _spinButtonSortingOrder { get; private set; }
	/// <summary>
	/// When true, SetFreeSpinText leaves the spin button text unchanged while the machine reports
	/// free spins won.
	/// </summary>
	public bool _dontUpdateFreeSpinTextOnFreeSpinWon { get; set; }
	public tk2dFcButtonWrapper[] _slotMachineButtons;
	public tk2dButton[] _reelBgButtons;
	public CanvasGroup _informationMessages;
	public TextBoxProxy _xPaysY;
	public TextBoxProxy _youWonX;
	public string _textHighlightColor;
	public CanvasGroup _rootCanvasGroup;
	public Transform _reelCanvas;

	[SerializeField]
	private CanvasGroup _betArea;
	[SerializeField]
	private CanvasGroup _freeSpinArea;
	[SerializeField]
	private CanvasGroup _featureActiveArea;
	public CanvasGroup[] _normalSpinAreas;
	public CanvasGroup[] _freeSpinAreas;
	/// <summary>
	/// Mirrors the last status given to SetFreeSpinUiEnabled; while it is true, SetFreeSpinText
	/// writes the count even when it is zero.
	/// </summary>
	private bool _freeSpinAreaEnabled = false;
	/// <summary>
	/// True after ToggleFreeSpinsTexts(true), so SetSpinButtonText switches the labels only once
	/// and afterwards updates just the number.
	/// </summary>
	private bool _freeSpinTextsEnabled = false;

	public tk2dFcButtonWrapper _betPlus;
	public tk2dFcButtonWrapper _betMinus;
	public tk2dFcButtonWrapper _betCycle;
	public tk2dFcButtonWrapper _maxBet;
	public tk2dFcButtonWrapper _buyCreditsNormalVersion;
	public tk2dFcButtonWrapper _buyCreditsSaleVersion;
	public CustomSlotMachineButtonSaleObjects _buyCreditsButtonSaleObjects;
	/// The current active buy credits button, either normal or sale version
	public tk2dFcButtonWrapper _buyCredits { get; set; }
	public tk2dFcButtonWrapper _payTable;

	public GameObject _betPlusFX;
	public GameObject _betPlusHighlight;
	public GameObject _betMaxFX;
	public GameObject _betMaxHighlight;
	public GameObject _newBetSlider;
	public NextRewardSlider _nextRewardSlider;

	public GameObject[] _reelsBackgrounds;
	public Transform _rootBet;
	public Transform _bottomBackground;

	public Transform[] _helpScreenHighlightedAreas;
	public tk2dButton[] _helpScreenButtons;

	/// <summary>
	/// Coroutine handles are kept so a new press can stop the running coroutine before starting
	/// another one.
	/// </summary>
	public IEnumerator _spinButtonCor;
	public IEnumerator _maxBetButtonCor;
	public Transform[] _uiSlots;

	private GameSettings _gameSettings;
	private SlotMachine _slotMachine;

	public MessageBoxDialog _confirmMaxBetDialogPrefab;

	public Transform _maxBetToolTip;
	public Transform _maxBetToolTipRoot;
	private bool _toolTipShown = false;
	/// <summary>
	/// Created the first time ButtonMaxBet needs it and reused afterwards; _toolTipHideCor holds
	/// its pending five-second auto-hide.
	/// </summary>
	private SlotMachineToolTip _instantiatedToolTip = null;
	private Coroutine _toolTipHideCor = null;

	public TextBoxProxy _debugText;

	public Transform _jackpotPos;
	/// <summary>
	/// Loaded by SetupProgressiveCounter, destroyed and cleared in OnBeforeDisable.
	/// </summary>
	private JackpotCounter _counter;

	public GameObject _uiRoot;
	public Canvas _uiFrontRoot;

	public GameObject _uiBehindRoot;

	public RectTransform _leftSideUi;
	public RectTransform _rightSideUi;

	/// <summary>
	/// Set by the button handlers to the button that last triggered an action.
	/// </summary>
	public tk2dFcButtonWrapper _latestButtonPressed { get; set; }

	public TextMeshProUGUI _payoutBoxLabel;
	public GameObject _payoutBox;
	public WinBoxAnimationView _winBoxAnimation;

	public Transform _winnerBonusInGamePos;
	public CanvasGroup _blackLayers;

	public Transform _messageBarTopTarget;

	public RectTransform _messageBarLeftBg;
	public RectTransform _messageBarRightBg;

	public SwappableBottomBarSprites _spriteSwapper;

	// Autospin fx
	// Autospin activated when button hold
	public float _holdTimeForAutoSpin = 1f;
	// Autospin activated by touching spin button
	public float _holdTimeForAutoSpinVfx;	// Activate hold to spin vfx after hold this time down
	public ParticleSystem _autoSpinFX = null;
	public GameObject _autoSpinEnabledFX = null;

	public bool _useAutoSpinTextColor = false;
	public bool _useAutoSpinTextColorWhenPressed = false;
	public Color _autoSpinTextColor = Color.white;

	public Sprite _autoSpinSprite;
	public Sprite _pressedSpinSprite;

	public bool _useFreeSpinAreas = true;

	public bool _initiateAutoSpinWithSpinButton = false;

	public Image _spinButtonArt;

	public GameObject _idleVfx = null;
	public float _idleVfxWait;
	public event Action<bool> _onSpinIdleVfxToggled;

	public Transform _freeSpinEffectPrefab;

	/// <summary>
	/// Payout box labels: LAST_WIN on load and on normal spins, WINNER_PAID after a paying spin,
	/// TOTAL_WIN while free spins run.
	/// </summary>
	private const string LAST_WIN = "Last Win";
	private const string WINNER_PAID = "Winner Paid";
	private const string TOTAL_WIN = "Total Free Game Win";

	public GameObject _tabletTournamentView;
	public GameObject _phoneTournamentView;

	public GameObject[] _midPanelBgImages;

	public Transform _customBetAreaUiRoot;

	/// <summary>
	/// Seconds the spin button has been held. It is reset on each press and accumulated per frame
	/// by Handle_spinButtonButtonAutoFireEvent, and button-up compares it with
	/// _holdTimeForAutoSpin.
	/// </summary>
	private float _spinButtonDownTime = 0f;

	/// <summary>
	/// Static event raised by LoadTheme with the theme id.
	/// </summary>
	public static event Action<string> _onSlotMachinePlayed;

	public float _holdTimeForSpinButtonSwap = 0.4f;	// Hold time before swapping to autospin sprite when the button is released

	// Store original layer name to restore it later
	private string _uiFrontOriginalLayer;
	/// <summary>
	/// Time.time at the last idle-timer reset. It stays 0 until the first reset, and Update
	/// requires it to be positive, so no idle effect shows before then.
	/// </summary>
	private float _lastSpinTime;

	// Store the default spin sprite (defined in the scene file)
	private Sprite _defaultSpinSprite;

	// Callback invoked whenever the buy credit button is updated (e.g. on promo drawer open / close).
	public event Action _onBuyButtonUpdated;

	/// <summary>
	/// Caches singletons and prepares the UI before Start subscribes to machine events. The black
	/// layers are tweened to alpha 0, and the tournament view is chosen by aspect ratio.
	/// </summary>
	void Awake()
	{
		this._gameSettings = GameSettings.instance;
		this._slotMachine = SlotMachine.instance;
		if (this._slotMachine == null)
		{
			FC.Debug.LogError("Slot machine not set.");
		}

		int count = this._anchors.Length;
		for (int i = 0; i < count; i++)
		{
			// Every anchor is attached to the UI camera; the array must be assigned, even if
			// empty.
			this._anchors[i].AnchorCamera = CameraLocator.instance._ui;
		}

		if (this._debugText != null)
		{
			this._debugText.gameObject.SetActive(false);
			this._debugText.text = string.Empty;
		}

		// Start game black backgrounds are hidden
		TurnOffBlackLayers(0f);

		if (this._spinButtonArt != null)
		{
			// Stored before any sprite swap so autospin and button-up can restore the sprite set
			// in the scene.
			_defaultSpinSprite = this._spinButtonArt.sprite;
		}

		this._spinButtonSortingOrder = this._spinButtonCanvas != null ? this._spinButtonCanvas.sortingOrder : 0;

		if (LetterboxWidescreen.IsEnabled)
		{
			// Removed again in OnDestroy under the same IsEnabled check; the following
			// SetSize(true) applies the layout once immediately.
			LetterboxWidescreen._instance._onChangeState += this.SetSize;
		}
		SetSize(true);

		// Turn off idle vfx for Start Game and set default values.
		FCUtils.SafeSetStatus(this._idleVfx, false);

		// Setup UI for tournaments
		this._phoneTournamentView.SetActive(false);
		this._tabletTournamentView.SetActive(false);
		if (UiManager.instance._enterTournament)
		{
			// An aspect within 0.001 of 4:3 (1.3333) picks the tablet view. Anything else, for
			// example 16:9 at 1.7778, or a missing tablet view picks the phone view.
			bool classicAspect = HelperMethods.NearlyEquals(Brain._aspectRatio, 4f / 3f, 0.001f);
			if (this._tabletTournamentView != null && classicAspect)
			{
				this._tabletTournamentView.SetActive(true);
			}
			else
			{
				this._phoneTournamentView.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Ignores a false state. On true, it copies position, size and scale from LobbyTopBar's
	/// RectTransform so this bar occupies exactly the same rectangle.
	/// </summary>
	private void SetSize(bool letterboxState)
	{
		if (!letterboxState)
		{
			return;
		}

		RectTransform bar = this.GetComponent<RectTransform>();
		RectTransform lobbyBar = LobbyTopBar.instance.GetComponent<RectTransform>();

		bar.position = lobbyBar.position;
		bar.sizeDelta = lobbyBar.sizeDelta;
		bar.localScale = lobbyBar.localScale;
	}

	void Start()
	{
		ExpManager.instance._starSpewOrigin = this._spinButton.transform;
		// Each subscription here has a matching removal in OnDestroy.
		this._slotMachine.OnStartFreeSpins += OnStartFreeSpins;
		this._slotMachine.OnSpinStart += this.OnSpinStart;
		this._slotMachine.OnPayout += this.OnPayout;
		this._slotMachine.OnLoad += this.OnMachineLoad;
		this._slotMachine.OnBeforeDisable += this.OnBeforeDisable;

		// Idle-effect hooks are added only when _idleVfx is assigned, and OnDestroy removes them
		// under the same condition.
		if (_idleVfx != null)
		{
			this._slotMachine.OnReelsStopped += this.ResetIdleVfxTimer;
			this._slotMachine.OnIntroComplete += this.ResetIdleVfxTimer;
			WindowManager.instance._onWindowOpen += this.DisableIdleVfx;
			WindowManager.instance._onWindowClose += this.OnWindowClose;
		}

		// The area object is activated once and then hidden with an immediate alpha change, so
		// later transitions only change CanvasGroup alpha.
		this._freeSpinArea.gameObject.SetActive(true);
		this.SetFreeSpinUiEnabled(false, true);

		if (CreditBalance.instanceFreeSpin != null)
		{
			CreditBalance.instanceFreeSpin.Reset();
		}

		InitAutoSpinFX();
	}

	/// <summary>
	/// Shows the idle effect once _idleVfxWait seconds have passed since the last reset, if no
	/// window is open and the machine is not spinning, autospinning or in free spins. For example,
	/// reels stop at t=10 with a wait of 5, and the effect appears on the first frame after t=15.
	/// The activeSelf check means the event fires once per activation.
	/// </summary>
	void Update()
	{
		// Active idle vfx if window has been closed before x amount of time
		if (this._idleVfx != null && !this._idleVfx.activeSelf && _lastSpinTime > 0 && !WindowManager.instance.IsShowingWindow() && !this._slotMachine.IsSpinningOrEndOfSpin && !_slotMachine._isAutoSpinning && !_slotMachine._inFreeSpinModeOrWonFreeSpins)
		{
			if (Time.time > (_lastSpinTime + this._idleVfxWait))
			{
				this._idleVfx.gameObject.SetActive(true);
				_onSpinIdleVfxToggled?.Invoke(true);
			}
		}
	}

	void OnDestroy()
	{
		if (this._slotMachine != null)
		{
			this._slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
			this._slotMachine.OnSpinStart -= this.OnSpinStart;
			this._slotMachine.OnPayout -= this.OnPayout;
			this._slotMachine.OnLoad -= this.OnMachineLoad;
			this._slotMachine.OnBeforeDisable -= this.OnBeforeDisable;

			if (this._idleVfx != null)
			{
				this._slotMachine.OnReelsStopped -= this.ResetIdleVfxTimer;
				this._slotMachine.OnIntroComplete -= this.ResetIdleVfxTimer;
				WindowManager.instance._onWindowOpen -= this.DisableIdleVfx;
				WindowManager.instance._onWindowClose -= this.OnWindowClose;
			}
		}

		if (LetterboxWidescreen.IsEnabled)
		{
			LetterboxWidescreen._instance._onChangeState -= SetSize;
		}
	}

	/// <summary>
	/// Hides the idle effect when any window opens; OnWindowClose restarts the countdown from the
	/// moment the window closes.
	/// </summary>
	private void DisableIdleVfx(WindowV2 window)
	{
		if (this._idleVfx != null)
		{
			this._idleVfx.gameObject.SetActive(false);
			_onSpinIdleVfxToggled?.Invoke(false);
		}
	}

	private void OnWindowClose(WindowV2 window)
	{
		ResetIdleVfxTimer();
	}

	private void ResetIdleVfxTimer()
	{
		this._lastSpinTime = Time.time;
	}

	/// <summary>
	/// Instantiates the effects only when none are assigned in the scene, picking the widescreen or
	/// tablet prefab from the footprint. Each is parented under the spin button at zero offset and
	/// unit scale.
	/// </summary>
	private void InitAutoSpinFX()
	{
		if (this._autoSpinFX == null)
		{
			GameObject fx = Brain._widescreen ? this._gameSettings._footprint.fxAutoSpin : this._gameSettings._footprint.fxAutoSpinTablet;
			if (fx != null)
			{
				GameObject go = UnityEngine.Object.Instantiate(fx);
				go.transform.SetParent(this._spinButton.transform, false);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				ParticleSystemWrapper psw = go.GetComponent<ParticleSystemWrapper>();
				if (psw != null)
				{
					this._autoSpinFX = psw._particles;
					// Emission starts off because PlayAutoSpinFX treats enableEmission as its
					// "already playing" flag.
					this._autoSpinFX.enableEmission = false;
				}
			}
		}

		if (this._autoSpinEnabledFX == null)
		{
			GameObject fx = Brain._widescreen ? this._gameSettings._footprint.fxAutoSpinEnabled : this._gameSettings._footprint.fxAutoSpinEnabledTablet;
			if (fx != null)
			{
				GameObject go = UnityEngine.Object.Instantiate(fx);
				go.transform.SetParent(this._spinButton.transform, false);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				this._autoSpinEnabledFX = go;
				this._autoSpinEnabledFX.SetActive(false);
			}
		}
    }

	/// <summary>
	/// Shows the payout box. The label becomes TOTAL_WIN when free spins remain, WINNER_PAID when
	/// the last spin paid, and otherwise keeps the label set at spin start. Then it refreshes the
	/// free-spin count.
	/// </summary>
	void OnPayout()
	{
		FCUtils.SafeSetStatus(this._payoutBox, true);

		if (this._payoutBoxLabel != null)
		{
			int extraFreeSpins = this._slotMachine._model._numFreeSpins;
			if (extraFreeSpins > 0)
			{
				this._payoutBoxLabel.text = TOTAL_WIN;
			}
			else if (this._slotMachine._lastSpinResultSummary._totalPayout > 0)
			{
				this._payoutBoxLabel.text = WINNER_PAID;
			}
		}

		this.SetFreeSpinText(this._slotMachine._model._numFreeSpins);
	}

	/// <summary>
	/// Writes the count only while free-spin UI is enabled or spins remain. It skips the write when
	/// _dontUpdateFreeSpinTextOnFreeSpinWon is set and the machine reports free spins won.
	/// </summary>
	void SetFreeSpinText(int freeSpins)
	{
		if (this._freeSpinAreaEnabled || freeSpins > 0)
		{
			if (!this._dontUpdateFreeSpinTextOnFreeSpinWon || !this._slotMachine.WonFreeSpins(null))
			{
				this.SetSpinButtonText(freeSpins);
			}
		}
	}

	/// <summary>
	/// Resets the payout label, hides the idle effect and, in free-spin mode, shows the remaining
	/// count.
	/// </summary>
	void OnSpinStart()
	{
		if (this._payoutBoxLabel != null)
		{
			string topLabel = LAST_WIN;

			// TOTAL_WIN is used only while free spinning with a nonzero _prevNumFreeSpins;
			// otherwise the label reads LAST_WIN.
			if (this._slotMachine._model._isFreeSpinningOrWonFreeSpins && this._slotMachine._prevNumFreeSpins != 0)
			{
				topLabel = TOTAL_WIN;
			}

			this._payoutBoxLabel.text = topLabel;
		}

		FCUtils.SafeSetStatus(this._idleVfx, false);

		this._onSpinIdleVfxToggled?.Invoke(false);

		if (this._slotMachine._inFreeSpinModeVfx)
		{
			int freeSpins = this._slotMachine._model._numFreeSpins;
			// On a retrigger, this spin's awarded spins are left out. For example, a model count
			// of 12 with 5 from this spin shows 7.
			if (this._slotMachine._model._gotFreeSpinRetrigger)
			{
				freeSpins -= this._slotMachine._model._currentSpinResultSummary._freeSpins;
			}

			this.SetFreeSpinText(freeSpins);
		}
    }

	/// <summary>
	/// Sets the "Pressed" trigger; Handle_spinButtonButtonUpEvent sets "Normal" afterwards.
	/// </summary>
	public void AnimateSpinButton()
	{
		if (this._spinButtonAnimator != null)
		{
			this._spinButtonAnimator.SetTrigger("Pressed");
		}
	}

	/// <summary>
	/// Resets the UI for a freshly loaded machine and selects the active buy-credits button.
	/// </summary>
	void OnMachineLoad(SlotMachineThemeConfig themeConfig)
	{
		// For classic machines in tablet mode on widescreen, the side panels are moved 36 units
		// inward from each edge.
		if (this._gameSettings._isClassic && GameLoadingManager._tabletSlotMachine && Brain._widescreen)
		{
			if (this._leftSideUi != null)
			{
				this._leftSideUi.anchoredPosition = new Vector2(36, 0);
			}
			if (this._rightSideUi != null)
			{
				this._rightSideUi.anchoredPosition = new Vector2(-36, 0);
			}
		}

		FCUtils.SafeSetStatus(this._uiRoot, true);
		this.SetFreeSpinUiEnabled(false, true);

		if (this._payoutBoxLabel != null)
		{
			this._payoutBoxLabel.text = LAST_WIN;
		}

		if (this._buyCreditsNormalVersion != null)
		{
			PromoInfo promoInfo = PromoManager.GetCoinStorePromo();
			// A promo counts as a sale when its type is not Default. The sale button is used only
			// if it exists, and _onBuyButtonUpdated fires whenever the normal button is assigned.
			bool onSale = promoInfo != null && promoInfo._saleType != PromoInfo.SaleType.Default;
			if (onSale && this._buyCreditsSaleVersion != null)
			{
				this._buyCredits = this._buyCreditsSaleVersion;
				this._buyCreditsButtonSaleObjects.SetUpSaleInfo(promoInfo);
				this._buyCreditsNormalVersion.gameObject.SetActive(false);
				this._buyCreditsSaleVersion.gameObject.SetActive(true);
			}
			else
			{
				this._buyCredits = this._buyCreditsNormalVersion;
				this._buyCreditsNormalVersion.gameObject.SetActive(true);
				if (this._buyCreditsSaleVersion != null)
				{
					this._buyCreditsSaleVersion.gameObject.SetActive(false);
				}
			}

			_onBuyButtonUpdated?.Invoke();
		}
	}

	/// <summary>
	/// Destroys the jackpot counter so the next SetupProgressiveCounter loads a new one, then hides
	/// the UI root.
	/// </summary>
	void OnBeforeDisable()
	{
		if (this._counter != null)
		{
			Destroy(this._counter.gameObject);
			this._counter = null;
		}

		FCUtils.SafeSetStatus(this._uiRoot, false);
	}

	/// <summary>
	/// Clears the free-spin balance, fades the free-spin area in over one second and writes the
	/// current count from the model.
	/// </summary>
	void OnStartFreeSpins(int obj)
	{
		// Reset free spin amount to 0
		CreditBalance.instanceFreeSpin.Reset();

		this.SetFreeSpinUiEnabled(true, false);
		this.SetFreeSpinText(this._slotMachine._model._numFreeSpins);

		if (this._payoutBoxLabel != null)
		{
			this._payoutBoxLabel.text = TOTAL_WIN;
		}
	}

	/// <summary>Attempt to show free spins text and amount on spin button, fallback to legacy if not available</summary>
	public void SetSpinButtonText(int freeSpins)
	{
		// There are two layouts. With dedicated amount and label objects, the labels are switched
		// on once and only the number changes. Otherwise main and sub text are written, for
		// example 1 gives "1" and "Free Spin Left", and 3 gives "3" and "Free Spins Left".
		if (this._freeSpinAmountText != null && this._freeSpinsText != null)
		{
			// If FS text is inactive, set it to active (show SPIN and free spins too)
			if (!this._freeSpinTextsEnabled)
			{
				ToggleFreeSpinsTexts(true);
			}

			this._freeSpinAmountText.text = freeSpins.ToString();
		}
		else
		{
			this.SetSpinButtonTexts(freeSpins.ToString(), "Free Spin" + (freeSpins == 1 ? string.Empty : "s") + " Left");
		}
	}

	/// <summary>Show free spins text and amount on spin button</summary>
	public void ToggleFreeSpinsTexts(bool status)
	{
		// When free-spin areas are not used, neither the objects nor _freeSpinTextsEnabled change,
		// so SetSpinButtonText calls this again on every update.
		if (!this._useFreeSpinAreas)
		{
			return;
		}

		if (status)
		{
			if (this._freeSpinAmountText != null && this._freeSpinsText != null)
			{
				this._freeSpinsText.gameObject.SetActive(true);
				this._freeSpinAmountText.gameObject.SetActive(true);
				this._spinButtonText.gameObject.SetActive(false);
				if (this._spinButtonSubText != null)
				{
					this._spinButtonSubText.gameObject.SetActive(false);
				}
			}

			// The flag is set even without the dedicated objects, which only affects whether
			// SetSpinButtonText calls this again.
			this._freeSpinTextsEnabled = true;
		}
		else
		{
			// Turning off either restores the normal labels or, without dedicated objects,
			// rewrites "SPIN!" and the machine's sub text.
			if (this._freeSpinAmountText != null && this._freeSpinsText != null)
			{
				this._freeSpinsText.gameObject.SetActive(false);
				this._freeSpinAmountText.gameObject.SetActive(false);
				this._spinButtonText.gameObject.SetActive(true);
				if (this._spinButtonSubText != null)
				{
					this._spinButtonSubText.gameObject.SetActive(true);
				}
			}
			else
			{
				// Refresh values from themeConfig
				this.SetSpinButtonTexts("SPIN!", this._slotMachine.GetSpinButtonSubText());
			}

			this._freeSpinTextsEnabled = false;
		}
	}

	public void SetSpinButtonTexts(string mainText, string subText)
	{
		if (this._spinButtonText != null)
		{
			this._spinButtonText.text = mainText;
		}

		if (this._spinButtonSubText != null)
		{
			this._spinButtonSubText.text = subText;
		}
	}

	public void SetSpinSubText(string subText)
	{
		if (this._autospinLabel != null)
		{
			this._autospinLabel.text = subText;
		}
	}

	/// <summary>
	/// Swaps the sprite only if an autospin sprite is assigned; when autospin is off, the text
	/// returns to white.
	/// </summary>
	public void SetSpinButtonAutoSpin(bool autoSpin)
	{
		if (this._autoSpinSprite != null)
		{
			this.SetSpinButtonArt(autoSpin ? this._autoSpinSprite : _defaultSpinSprite);
		}

		if (this._useAutoSpinTextColor && this._spinButtonText != null)
		{
			this._spinButtonText.color = autoSpin ? this._autoSpinTextColor : Color.white;
		}
	}

	/// <summary>
	/// Switches between base and free-spin UI by crossfading CanvasGroups, instantly or over
	/// tweens. Turning off also restores the normal spin labels and stops any WinAreaAnimator in
	/// children at once.
	/// </summary>
	public void SetFreeSpinUiEnabled(bool status, bool immediate = false)
	{
		this._freeSpinAreaEnabled = status;

		if (!status)
		{
			ToggleFreeSpinsTexts(status);

			var winAreaAnimator = gameObject.GetComponentInChildren<WinAreaAnimator>();
			if (winAreaAnimator != null)
				winAreaAnimator.StopInstant();
		}

		// When status is true, the free-spin area fades in and the bet area fades out; when false,
		// the roles reverse. The tween closures capture these two groups as they are at call time.
		CanvasGroup fadeIn = status ? this._freeSpinArea : this._betArea;
		CanvasGroup fadeOut = status ? this._betArea : this._freeSpinArea;

		// Kill free spin / base ui tween
		DOTween.Kill("ui_fs");

		if (immediate)
		{
			SetFSAlpha(fadeIn, fadeOut, 1f, status);
		}
		else
		{
			float fadeDelay = 0;
			// With this GameSettings flag set and turning off, the free-spin areas fade out over 0
			// to 1 second. After a 2-second delay, the main crossfade runs from 2 to 3 seconds
			// without touching those areas, and its completion clears the free-spin balance.
			if (this._gameSettings._isSegaOrCymerio && !status)
			{
				fadeDelay = 2.0f;

				// Fade out the free spin areas first
				DOVirtual.Float(0f, 1f, 1.0f, (float a) => { SetFSAreasAlpha(status ? a : 1f - a); }).SetId("ui_fs");
			}

			DOVirtual.Float(0f, 1f, 1f, (float a) => {
				// Free spin areas are faded separately above
				if (this._gameSettings._isSegaOrCymerio && !status)
				{
					SetFSAlpha(fadeIn, fadeOut, a, status, true);
				}
				else
				{
					SetFSAlpha(fadeIn, fadeOut, a, status);
				}
			}).SetDelay(fadeDelay).SetId("ui_fs").OnComplete(() => {
				// Reset free spin amount to 0
				if (this._gameSettings._isSegaOrCymerio && !status)
				{
					CreditBalance.instanceFreeSpin.Reset();
				}
			});
		}
	}

	/// <summary>
	/// Immediate mode sets the feature area's alpha directly. When showing, a fully visible
	/// free-spin area fades out first, and the feature area fades in after that 0.5 seconds. When
	/// hiding, the free-spin area fades back in if free-spin mode is active. These fades carry no
	/// id, so killing "ui_fs" does not stop them.
	/// </summary>
	public void SetFeatureActive(bool status, bool immediate = false)
	{
		if (immediate)
		{
			this._featureActiveArea.alpha = status ? 1 : 0;
		}
		else if (status)
		{
			float featureAreaDelay = 0f;
			if (this._freeSpinArea.alpha == 1)
			{
				this._freeSpinArea.DOFade(0f, 0.5f);
				featureAreaDelay = 0.5f;
			}
			this._featureActiveArea.DOFade(1f, 0.5f).SetDelay(featureAreaDelay);
		}
		else
		{
			this._featureActiveArea.DOFade(0f, 0.5f);

			// Unhide free spin UI in case we were in a bonus round or feature run during free spins
			if (SlotMachine.instance._inFreeSpinModeVfx)
			{
				this._freeSpinArea.DOFade(1f, 0.5f);
			}
		}
	}

	/// <summary>
	/// Stores the value and sets Enabled on every button; the array must be non-null.
	/// </summary>
	public void SetSlotMachineButtonsStatus(bool val)
	{
		this._slotMachineButtonStatus = val;

		int count = this._slotMachineButtons.Length;
		for (int i = 0; i < count; i++)
		{
			tk2dFcButtonWrapper button = this._slotMachineButtons[i];

			button.Enabled = val;
		}
	}

	/// <summary>
	/// Toggles each button component's enabled flag and leaves its GameObject active.
	/// </summary>
	public void SetReelBgButtonsStatus(bool val)
	{
		int count = this._reelBgButtons.Length;
		for (int i = 0; i < count; i++)
		{
			tk2dButton button = this._reelBgButtons[i];
			button.enabled = val;
		}
	}
	
	/// <summary>
	/// Replaces the group that later SetFreeSpinUiEnabled calls fade; tweens already running keep
	/// the group they captured.
	/// </summary>
	public void SetBetArea(CanvasGroup val)
	{
		this._betArea = val;
	}

	public void SetFSArea(CanvasGroup val)
	{
		this._freeSpinArea = val;
	}

	public void SetFSAreaAlpha(float a)
	{
		if (this._freeSpinArea != null)
		{
			this._freeSpinArea.alpha = a;
		}
	}

	public void SetBetAreaAlpha(float a)
	{
		if (this._betArea != null)
		{
			this._betArea.alpha = a;
		}
	}

	/// <summary>
	/// Returns 1 when the group is missing, treating it as fully visible.
	/// </summary>
	public float GetFSAreaAlpha()
	{
		return (this._freeSpinArea != null) ? this._freeSpinArea.alpha : 1f;
	}

	public float GetBetAreaAlpha()
	{
		return (this._betArea != null) ? this._betArea.alpha : 1f;
	}

	/// <summary>
	/// a is fade progress from 0 to 1. For example, with status true and a=0.25, the free-spin area
	/// is 0.25, the bet area 0.75, the normal areas 0.75 and the free-spin areas 0.25.
	/// </summary>
	void SetFSAlpha(CanvasGroup fadeIn, CanvasGroup fadeOut, float a, bool status, bool skipFSAreas = false)
	{
		if (fadeIn != null)
		{
			fadeIn.alpha = a;
		}
		if (fadeOut != null)
		{
			fadeOut.alpha = 1f - a;
		}

		SetNormalAreasAlpha(status ? (1f - a) : a);

		if (!skipFSAreas)
		{
			SetFSAreasAlpha(status ? a : 1f - a);
		}
	}

	/// <summary>
	/// Does nothing when free-spin areas are not used; null entries are skipped.
	/// </summary>
	void SetFSAreasAlpha(float a)
	{
		if (this._useFreeSpinAreas)
		{
			foreach (CanvasGroup cg in this._freeSpinAreas)
			{
				if (cg == null)
				{
					continue;
				}
				cg.alpha = a;
			}
		}
	}

	void SetNormalAreasAlpha(float a)
	{
		foreach (CanvasGroup cg in this._normalSpinAreas)
		{
			if (cg == null)
			{
				continue;
			}
			cg.alpha = a;
		}
	}

	/// <summary>
	/// Kept so a new SetUIAlpha call can complete the previous fade, jumping it to its end value
	/// before starting another.
	/// </summary>
	Tweener _rootCanvasGroupAlphaTweener;

	public void SetUIAlpha(float alpha, float animTime = 0f)
	{
		if (this._rootCanvasGroup != null)
		{
			if(this._rootCanvasGroupAlphaTweener != null)
			{
				this._rootCanvasGroupAlphaTweener.Kill(true);
				this._rootCanvasGroupAlphaTweener = null;
			}

			// Tweens only for a positive time and a changed alpha; otherwise the alpha is set at
			// once.
			if(animTime > 0f && this._rootCanvasGroup.alpha != alpha)
			{
				this._rootCanvasGroupAlphaTweener = this._rootCanvasGroup.DOFade(alpha, animTime);
			}
			else
			{
				this._rootCanvasGroup.alpha = alpha;
			}
		}
	}

	/// <summary>
	/// When autospin is allowed and can start from the spin button, the release stops the hold
	/// effect and its coroutine. A hold shorter than _holdTimeForAutoSpin, for example 0.6 seconds
	/// against 1, turns autospin off and restores the default art; a longer hold keeps the autospin
	/// sprite. Otherwise the default art and white text are restored. The "Normal" trigger is
	/// always set.
	/// </summary>
	public void Handle_spinButtonButtonUpEvent(UnityEngine.EventSystems.BaseEventData data)
	{
		this._latestButtonPressed = this._spinButton;

		if (this._slotMachine._allowAutoSpin && this._initiateAutoSpinWithSpinButton)
		{
			this.StopAutoSpinFX(true);

			if (this._spinButtonCor != null)
			{
				StopCoroutine(this._spinButtonCor);
				this._spinButtonCor = null;
			}

			// Autospin wasn't initiated, so reset the spin button art
			if (this._spinButtonDownTime < this._holdTimeForAutoSpin)
			{
				this._slotMachine.SetAutoSpin(false);
				FCUtils.SafeSetStatus(this._autoSpinEnabledFX, false);
				// Swap back to normal spin button
				if (this._autoSpinSprite != null)
				{
					this.SetSpinButtonArt(this._defaultSpinSprite);
                }
				if (_useAutoSpinTextColorWhenPressed && this._spinButtonText != null)
				{
					this._spinButtonText.color = Color.white;
                }
            }

			// Autospin was activated while held, so keep the autospin sprite
			else if (this._autoSpinSprite != null)
			{
				this.SetSpinButtonArt(this._autoSpinSprite);
			}
		}
		else
		{
			if (this._autoSpinSprite != null)
			{
				this.SetSpinButtonArt(this._defaultSpinSprite);
			}
			if (_useAutoSpinTextColorWhenPressed && this._spinButtonText != null)
			{
				this._spinButtonText.color = Color.white;
			}
        }

		if (this._spinButtonAnimator != null)
		{
			this._spinButtonAnimator.SetTrigger("Normal");
		}
	}

	void SetSpinButtonArt(Sprite sprite)
	{
		if (this._spinButtonArt != null && sprite != null)
		{
			this._spinButtonArt.sprite = sprite;
		}
	}

	/// <summary>
	/// Treats the press as coming from the spin button and hides an open max-bet tooltip.
	/// </summary>
	public void Handle_spinButtonButtonDownEvent()
	{
		this.Handle_spinButtonButtonDownEventInternal(true);

		if (this._instantiatedToolTip != null && this._instantiatedToolTip._Shown)
		{
			this._instantiatedToolTip.Hide();
		}
	}

	/// <summary>
	/// Handles the hold on spin button event, including autospin fire.
	/// </summary>
	/// <param name="fromSpinButton">Whether to enable autospin.</param>
	public void Handle_spinButtonButtonDownEventInternal(bool fromSpinButton)
	{
		this._spinButtonDownTime = 0f;		// Reset value to count timer for autospin
		// Handle spin or fire
		if (this._slotMachine._isAutoSpinning)
		{
			// A press during autospin stops it instead of spinning. Clearing fromSpinButton keeps
			// the hold timer from starting, so the same press cannot turn autospin back on.
			this._slotMachine.SetAutoSpin(false);
			fromSpinButton = false;
		}
		else
		{
			this._latestButtonPressed = this._spinButton;

			this._slotMachine._triedToSpin = true;

			UiManager.instance.SpinReels();
		}

		// Handle autospin timer
		if (this._spinButtonCor != null)
		{
			// Any earlier hold timer is stopped so only one coroutine counts _spinButtonDownTime.
			this.StopCoroutine(this._spinButtonCor);
			this._spinButtonCor = null;
		}
		if (this._slotMachine._allowAutoSpin && fromSpinButton)
		{
			this._spinButtonCor = this.Handle_spinButtonButtonAutoFireEvent();
			this.StartCoroutine(this._spinButtonCor);
		}
	}

	/// <summary>
	/// Counts hold time each frame. With the defaults, the pressed sprite appears at 0.4 seconds
	/// and autospin starts at 1 second, which ends the loop. The loop also ends when the spin
	/// button is disabled. If autospin cannot start from the button, it runs until stopped or
	/// disabled. The final _spinButtonDownTime is left for button-up to read.
	/// </summary>
	IEnumerator Handle_spinButtonButtonAutoFireEvent()
	{
		this._spinButtonDownTime = 0;
		while (true)
		{
			if (!this._spinButton.Enabled)
			{
				FC.Debug.Log("UIManagerSlotMachine.Handle_spinButtonButtonAutoFireEvent: Spin button disabled, breaking out of loop.");
				yield break;
			}

			this._spinButtonDownTime += Time.deltaTime;

			// Initiate autospin vfx if spin buttons has active during _holdTimeForAutoSpinVfx value
			if (!GameSettings.instance._isSlotsVacation)
			{
				// The hold effect starts once the hold passes _holdTimeForAutoSpinVfx, unless
				// _isSlotsVacation is set or autospin is already running.
				if (this._spinButtonDownTime > this._holdTimeForAutoSpinVfx && !this._slotMachine._isAutoSpinning)
				{
					this.PlayAutoSpinFX();
				}
			}

			// Swap art if holding down and can't autospin or before autospin swap
			if (!this._slotMachine._isAutoSpinning && _spinButtonDownTime >= _holdTimeForSpinButtonSwap)
			{
				if (this._autoSpinSprite != null)
				{
					this.SetSpinButtonArt(this._pressedSpinSprite != null ? this._pressedSpinSprite : this._autoSpinSprite);
					// Pressed text color
					if (_useAutoSpinTextColorWhenPressed && this._spinButtonText != null)
					{
						this._spinButtonText.color = this._autoSpinTextColor;
					}
				}
			}

			// Enable autospin if long enough have the spin button pressed
			if (this._spinButtonDownTime >= this._holdTimeForAutoSpin && this._initiateAutoSpinWithSpinButton)
			{
				FC.Debug.Log("UIManagerSlotMachine.Handle_spinButtonButtonAutoFireEvent: We got enough time to set autospin!");
				// Autospin
				this._slotMachine.SetAutoSpin(true);
				FCUtils.SafeSetStatus(this._autoSpinEnabledFX, true);
				FCUtils.SafeSetStatus(this._autoSpinFX, true);

				// Change sprite
				this.SetSpinButtonArt(this._autoSpinSprite);

				// Stop autospin fx
				this.StopAutoSpinFX();

				break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Turn on / off autospin by targeting the auto spin button explicitly.
	/// </summary>
	public void ToggleAutoSpin()
	{
		bool newValue = !this._slotMachine._isAutoSpinning;
		this._slotMachine.SetAutoSpin(newValue);

		// Fx and sprite changes to auto spin
		if (newValue)
		{
			FCUtils.SafeSetStatus(this._autoSpinEnabledFX, true);
			FCUtils.SafeSetStatus(this._autoSpinFX, true);

			// Change sprite
			this.SetSpinButtonArt(this._autoSpinSprite);

			// Stop autospin fx
			this.StopAutoSpinFX();
		}
	}

	/// <summary>
	/// Does nothing in free-spin mode or during autospin. The enableEmission check makes repeated
	/// per-frame calls start the particles only once.
	/// </summary>
	void PlayAutoSpinFX()
	{
		if (!SlotMachine.instance._inFreeSpinModeVfx && !SlotMachine.instance._isAutoSpinning)
		{
			if (this._autoSpinFX != null && !this._autoSpinFX.enableEmission)
			{
				// Is it active ?
				if (!this._autoSpinFX.gameObject.activeSelf)
				{
					this._autoSpinFX.gameObject.SetActive(true);
				}

				// Time it!
				this._autoSpinFX.time = 0;

				// Start it up!!
				this._autoSpinFX.enableEmission = true;
				this._autoSpinFX.Play();
			}
		}
	}

	/// <summary>
	/// Turns emission off and stops the system. stopChilds also clears and stops every child
	/// system, and immediate deactivates the object.
	/// </summary>
	void StopAutoSpinFX(bool immediate = false, bool stopChilds = false)
	{
		if (this._autoSpinFX != null)
		{
			this._autoSpinFX.enableEmission = false;
			this._autoSpinFX.Stop();
			if (stopChilds)
			{
				var particleSystems = this._autoSpinFX.GetComponentsInChildren<ParticleSystem>();
				foreach (var ps in particleSystems)
				{
					ps.Clear();
					ps.Stop();
				}
			}

			if (immediate)
			{
				this._autoSpinFX.gameObject.SetActive(false);
			}
		}
	}

    
	#region Button Handlers

	/// <summary>
	/// Marks the attempt before asking UiManager to spin, as the spin-button press does.
	/// </summary>
	void ButtonSpinReels()
	{
		this._slotMachine._triedToSpin = true;

		UiManager.instance.SpinReels();
	}

	/// <summary>
	/// Plays the click only when neither classic nor the other GameSettings flag is set, because
	/// those games play it elsewhere; with that flag the quest bar shows its bet-down effect.
	/// </summary>
	public void ButtonBetDecrease()
	{
		this._latestButtonPressed = this._betMinus;

		UiManager.instance.BetDecrease();

		// Play UI sound for uncommon games, common games will play the sound on the same location always
		if (!_gameSettings._isClassic && !_gameSettings._isSegaOrCymerio)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
		}

		if (this._gameSettings._isSegaOrCymerio)
		{
			QuestBar.instance.PlayBetDownFx();
		}

		if (this._instantiatedToolTip != null && this._instantiatedToolTip._Shown)
		{
			this._instantiatedToolTip.Hide();
		}
	}
    
	public void ButtonBetIncrease()
	{
		this._latestButtonPressed = this._betPlus;

		UiManager.instance.BetIncrease();

		// Play UI sound for uncommon games, common games will play the sound on the same location always
		if (!_gameSettings._isClassic && !_gameSettings._isSegaOrCymerio)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
		}

		if (this._gameSettings._isSegaOrCymerio)
		{
			QuestBar.instance.PlayBetUpFx();
		}

		if (this._instantiatedToolTip != null && this._instantiatedToolTip._Shown)
		{
			this._instantiatedToolTip.Hide();
		}
    }
    
	/// <summary>
	/// In classic games the press is ignored while reels spin or the big-win text blocks flow. Here
	/// _latestButtonPressed is set after the cycle call.
	/// </summary>
	public void ButtonBetCycle()
	{
		if (this._gameSettings._isClassic)
		{
			if (SlotMachine.instance._isSpinning)
			{
				return;
			}
			else if (Core.Get<BigWinText>()._isBlockingFlow)
			{
				return;
			}
		}

		UiManager.instance.BetCycle();
		this._latestButtonPressed = this._betCycle;
	}

	/// <summary>
	/// Ignored while the machine handles end of spin. The layout stays default unless a tournament
	/// can be played outside classic, in which case it is progressive or special depending on the
	/// active tournament.
	/// </summary>
	public void ButtonPaytable()
	{
		if (!_slotMachine._isHandlingEndOfSpin)
		{
			this._latestButtonPressed = this._payTable;

			// Special is available in tournaments in all games, except in classic
			PaytablePage.Layout defaultLayout = default(PaytablePage.Layout);
			if (TournamentDataManager.instance.CanPlayInTournament(true) && !GameSettings.instance._isClassic)
			{
				defaultLayout = TournamentDataManager.instance.ProgressiveTournamentActive() ? PaytablePage.Layout.TournamentSpecialProgressive : PaytablePage.Layout.TournamentSpecial;
			}

			UiManager.instance.ShowPaytable(defaultLayout);
		}
    }
    
	public void AddCreditsButton(Transform btn)
	{
		this._latestButtonPressed = this._buyCredits;

		UiManager.instance.AddCreditsButton(btn);
	}

	/// <summary>
	/// Classic games ignore this during a spin or a blocking big win. With a confirm prefab and
	/// _confirmMaxBet set, a dialog is shown (not during a spin), and "ok" runs MaxBetButtonCor;
	/// the click sound plays for any answer outside classic. Otherwise the bet is maxed at once and
	/// a tooltip shows the amount.
	/// </summary>
	public void ButtonMaxBet()
	{
		if (this._gameSettings._isClassic)
		{
			if (SlotMachine.instance._isSpinning)
			{
				return;
			}
			else if (Core.Get<BigWinText>()._isBlockingFlow)
			{
				return;
			}
		}

		this._latestButtonPressed = this._maxBet;

		if (this._confirmMaxBetDialogPrefab != null && this._gameSettings._confirmMaxBet)
		{
			if (this._slotMachine.IsSpinningOrEndOfSpin)
			{
				return;
			}

			MessageBoxDialog dialog = Instantiate(this._confirmMaxBetDialogPrefab) as MessageBoxDialog;
			dialog._expandFromPosition = this._maxBet.transform;
			dialog.SetData(string.Empty, "Confirm Max Bet", (string s) => {
				if (s == "ok")
				{
					if (this._maxBetButtonCor != null)
					{
						StopCoroutine(this._maxBetButtonCor);
						this._maxBetButtonCor = null;
					}
					this._maxBetButtonCor = this.MaxBetButtonCor();
					this.StartCoroutine(this._maxBetButtonCor);
				}

				// Play UI sound, for uncommon games as the others always play this sound
				if (!_gameSettings._isClassic)
				{
					AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
				}
			});
		}
		else
		{
			UiManager.instance.BetMax();

			if (this._maxBetToolTip != null)
			{
				if (this._instantiatedToolTip == null)
				{
					// Create new
					Transform tt = FCUtils.InstantiateAsChild(this._maxBetToolTip, this._maxBetToolTipRoot);

					this._instantiatedToolTip = tt.GetComponent<SlotMachineToolTip>();
				}

				// Show only when toolTip not shown
				if (!this._instantiatedToolTip._Shown)
				{
					// "N0" formats with group separators and no decimals, for example 250000 as
					// "250,000" in an English culture. The hide coroutine is restarted so only one
					// timer is pending.
					this._instantiatedToolTip.Show(CreditBalance.instanceBetAmount.GetCredits().ToString("N0"));
					// Restart the auto-hide timer so only one timer is active at once
					if (this._toolTipHideCor != null)
					{
						StopCoroutine(this._toolTipHideCor);
					}
					this._toolTipHideCor = this.StartCoroutine(CallWithDelay(this._instantiatedToolTip.Hide, 5f));
				}
			}

			if (this._gameSettings._isSegaOrCymerio)
			{
				QuestBar.instance.PlayBetUpFx();
			}
		}
	}

	public void ShowNewBetUnlocked()
	{
		if (this._newBetSlider != null)
		{
			this._newBetSlider.SetActive(true);
		}
	}
    
	public void ButtonWIP()
	{
		UiManager.instance.ShowWIPDialog();
    }

    #endregion

	/// <summary>
	/// Waits 0.5 seconds after confirmation, then maxes the bet and spins.
	/// </summary>
	IEnumerator MaxBetButtonCor()
	{
		yield return new WaitForSeconds(0.5f);
		this._slotMachine._triedToSpin = true;

		UiManager.instance.BetMax();
		UiManager.instance.SpinReels();
	}

	#region Themes

	/// <summary>
	/// Raises _onSlotMachinePlayed, uploads an enter_game play event and applies big-win visuals.
	/// The skin and dialogue come from _slotMachine._themeConfig rather than the theme parameter,
	/// and the skin falls back to the footprint's generic skin.
	/// </summary>
	public void LoadTheme(SlotMachineThemeConfig theme)
	{
		// Send event to keep track on the currently played game.
		if (_onSlotMachinePlayed != null)
		{
			_onSlotMachinePlayed(theme._id);
		}

		// Analytics
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play)
		{
			sub2 = TrackingEventSub2.enter_game,
			sub3 = theme._id,
			cnt = 1
		}, true);

		// Set custom big win skin, if exists, fallback to shared big win skin
		BigWinTextSkin customBigWinSkin = this._slotMachine._themeConfig._customBigWinSkin != null ? this._slotMachine._themeConfig._customBigWinSkin : this._gameSettings._footprint.genericBigWin;
		Core.Get<BigWinText>().SetCustomBigWinSkin(customBigWinSkin);

        
        // Instantiate dialogue prefab if any and destroy previous one
        if (this._slotMachine._themeConfig._customDialoguesPrefab != null) {
            // Destroy previous custom dialogue
            BigWinText bigWinText = Core.Get<BigWinText>();
            // The previous custom dialogue is destroyed before the new one is parented under
            // BigWinText and registered.
            if (bigWinText._customDialogue != null) {
                Destroy(bigWinText._customDialogue.gameObject);
            }

            // Instantiate next custom dialogue
            BigWinAnimator newDialogue = Instantiate(this._slotMachine._themeConfig._customDialoguesPrefab);
            newDialogue.transform.SetParent(bigWinText.transform);
            bigWinText.SetCustomDialogue(newDialogue);
        }
    }

    #endregion

    public void ShowReelsBackgrounds()
	{
		int bgCount = this._reelsBackgrounds.Length;
		for (int i = 0; i < bgCount; i++)
		{
			FCUtils.SafeSetStatus(this._reelsBackgrounds[i], true);
		}
	}

	public void HideReelsBackgrounds()
	{
		int bgCount = this._reelsBackgrounds.Length;
		for (int i = 0; i < bgCount; i++)
		{
			FCUtils.SafeSetStatus(this._reelsBackgrounds[i], false);
		}
	}

	public void HideUIForFreeSpins()
	{
		FCUtils.SafeSetStatus(this._rootBet, false);
		FCUtils.SafeSetStatus(this._bottomBackground, false);
    }

	public void ResetUIForFreeSpins()
	{
		FCUtils.SafeSetStatus(this._rootBet, true);
		FCUtils.SafeSetStatus(this._bottomBackground, true);
    }

	/// <summary>
	/// Waits the delay, then calls the function if it is not null.
	/// </summary>
	public static IEnumerator CallWithDelay(Action function, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (function != null)
		{
			function();
		}
	}

	public void SetInformationMessagesAlpha(float alpha)
	{
		if (this._informationMessages != null)
		{
			this._informationMessages.alpha = alpha;
		}
    }

    /// <summary>
    /// Works only when the footprint names a counter asset. An existing counter is re-registered
    /// under the current tournament key without reloading; otherwise the asset is requested
    /// asynchronously.
    /// </summary>
    public void SetupProgressiveCounter()
    {
        if (!string.IsNullOrEmpty(this._gameSettings._footprint.slotsProgressiveCounter))
        {
            if (this._counter != null)
            {
				JackpotCounterManager.instance.SetCounter(TournamentDataManager._data.key, this._counter);
				return;
            }

            string expectedTheme = this._slotMachine._themeId;
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._gameSettings._footprint.slotsProgressiveCounter, true, delegate (GameObject go)
            {
                // A counter created while the load was pending is destroyed before the new one is
                // placed at _jackpotPos and registered.
                if (this._counter != null)
                {
                    Destroy(this._counter.gameObject);
                }

                if (go != null)
                {
                    this._counter = go.GetComponent<JackpotCounter>();
                    this._counter.transform.SetParent(this._jackpotPos, false);
                    this._counter.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

					JackpotCounterManager.instance.SetCounter(TournamentDataManager._data.key, this._counter);
				}
			}, delegate (UnityEngine.Object asset)
			{
				// The loaded asset is rejected if the player left the slot machine, the theme
				// changed since the request, or this component was destroyed; Unity's overloaded
				// null checks cover the destroyed case.
				if (!UiManager.instance.InSlotMachine)
				{
					return false;
				}
				if (expectedTheme != this._slotMachine._themeId)
				{
					return false;
				}
				if (this == null || this.transform == null || this.gameObject == null || !this.transform || !this.gameObject || this._jackpotPos == null)
				{
					return false;
				}
				return true;
			}, true);
		}
    }

	/// <summary>
	/// Saves the current layer on every call, so ResetUiFrontLayer must run between changes to keep
	/// restoring the first layer.
	/// </summary>
	public void ChangeUiFrontLayer(string layer)
	{
		this._uiFrontOriginalLayer = this._uiFrontRoot.sortingLayerName;
		this._uiFrontRoot.sortingLayerName = layer;
	}

	public void ResetUiFrontLayer()
	{
		if (StringExtensions.IsNotEmpty(this._uiFrontOriginalLayer))
		{
			this._uiFrontRoot.sortingLayerName = this._uiFrontOriginalLayer;
		}
	}

	/// <summary>
	/// Tweens the black layers' CanvasGroup alpha to 1 over the given time.
	/// </summary>
	public void TurnOnBlackLayers(float time)
	{
		DOTween.To(
			() => this._blackLayers.alpha,
			x => this._blackLayers.alpha = x,
			1f,
			time);
	}

	/// <summary>
	/// Tweens the black layers' alpha to 0; Awake passes 0 to hide them at start.
	/// </summary>
	public void TurnOffBlackLayers(float time)
	{
		DOTween.To(
			() => this._blackLayers.alpha,
			x => this._blackLayers.alpha = x,
			0f,
			time);
	}
}
