/*
 * Drives the full-screen win banner for a slot machine. Each Show method divides the payout by the
 * last bet to get a win type, builds a CustomBigWin.Message, and restarts the single
 * ShowCustomBannerCor coroutine, stopping any earlier one. That coroutine picks a skin label by
 * wager range, starts the coin fountain, fader and rays, and counts the amount up through a
 * HOTween on _currentTextAmount. It then runs the In, Idle and Out phases, either on a
 * BigWinAnimator from the skin or on the Default methods. Between Idle and Out it loops each frame
 * until a click, auto-spin or a timeout ends it, and its exit paths call
 * FinalizeCustomBannerAnimation, which clears _isBlockingFlow and raises OnHide.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ZENLANIX;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Sirenix.OdinInspector;

/// <summary>
/// Core.Register in Awake makes this instance reachable through Core. _slotMachine stays null until
/// WaitForSlotMachineCor finds SlotMachine.instance, so the Show and Hide methods should only run
/// after that.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class BigWinText:MonoBehaviour, IRequireSlotMachine, IRequireGameSettings
{
	public float _showDelay = 1;
	/// <summary>
	/// Filled in Awake from CameraLocator. The component is reparented under this camera, and the
	/// camera's original depth is restored at the start of each show because a ranged label may
	/// override it.
	/// </summary>
	[ReadOnly]
	public Camera _bigTextCamera = null;
	/// <summary>
	/// The banner transform being shown, or null when none is. ShowCustomBannerCor checks it after
	/// every phase; setting it to null, as HideBigWinMessageCor does, makes the coroutine finalize
	/// and stop.
	/// </summary>
	public Transform _currentBigWin = null;
	public Light _coinsLight = null;
	public GameObject _bigTextBigWinGlow = null;
	public BigWinCoin _coinPrefab = null;
	public Transform _coinsRoot = null;
	public GameObject _clickCaptureCanvas = null;
	public CanvasGroup _collectButton = null;
	public CustomBigWin _customBigWin = null;
	public BigWinTextSkin _customBigWinSkin = null;
	public BigWinAnimator _customDialogue = null;
	/// <summary>
	/// Number of legacy BigWinCoin instances made once in Awake; they are used only when no coin
	/// fountain prefab is available for the win type.
	/// </summary>
	public int _coinsNumber = 25;
	public GameObject _coinsRainPrefab = null;
	public GameObject _coinsRainPrefabMega = null;
	public GameObject _coinsRainPrefabEpic = null;

	private Coroutine _autoCloseCor = null;
	/// <summary>
	/// Handle of the running banner coroutine; each Show method stops it before starting a new one,
	/// so only one show coroutine runs at a time.
	/// </summary>
	private Coroutine _showBigWinCor = null;
	private TextBoxProxy _animatedText = null;
	private string _preText = null;
	/// <summary>
	/// The count-up tween on _currentTextAmount. It is null when no count-up is running, which
	/// ScoreAnimationComplete relies on.
	/// </summary>
	private Tweener _animatedTextTweener = null;
	/// <summary>
	/// Target of the slide used when the banner is hidden without killImmediately; its x is set to
	/// -3000 so the banner leaves sideways.
	/// </summary>
	private Vector3 _bigWinEndPos;
	private int _numberTournamentPointSpews = 0;
	private double _tournamentPointsGiven = 0;
	private double _tournamentPointsTotal = 0;
	private BigWinAnimator _bigWinAnimator = null;
	private bool _noClickThrough = false;
	/// <summary>
	/// Measured with scaled Time.time, unlike the idle loop timers, which use Time.unscaledTime.
	/// </summary>
	private float _timeBigWinStarted;
	private bool _useCollectButton = false;
	private bool _useCollectButtonPosition = false;
	private float _originalCameraDepth;
	public Vector3 _collectButtonPosition;
	private string _coinFountainLayer = string.Empty;
	private bool _centerOnReels = false;
	/// <summary>
	/// Captured in Awake and restored when a ranged label gives no collect button position of its
	/// own.
	/// </summary>
	private Vector2 _originalCollectButtonPosition;
	/// <summary>
	/// Legacy coin pool and the looping tweens that drive the coins; StopCoins hides the coins and
	/// clears the tweens.
	/// </summary>
	private List<BigWinCoin> _coins = new List<BigWinCoin>();
	private List<Tweener> _coinsTweeners = new List<Tweener>();
	private IEnumerator _delayedUserClick = null;
	/// <summary>
	/// Last time CurrentTextUpdate wrote the label, used to throttle text writes during the
	/// count-up.
	/// </summary>
	private float _lastUpdateTime;

	public bool _isBlockingFlow { get; set; }
	public bool _interrupted { get; private set; }
	public Transform _coinsRain { get; private set; }
	public bool _isWaitingForInput { get; set; }
	/// <summary>
	/// True once any click was counted during the current show. _numClicksTotal, unlike _numClicks,
	/// is not reset by CheckInterruption, so a click that only finished the count-up still counts
	/// here.
	/// </summary>
	public bool _userClicked
	{
		get
		{
			return _numClicksTotal > 0;
		}
	}
	
	/// <summary>
	/// Clicks since the last reset by CheckInterruption; once the banner is interrupted, the idle
	/// loop ends when this is above zero.
	/// </summary>
	public int _numClicks { get; private set; }
	public int _numClicksTotal { get; private set; }
	/// <summary>
	/// Tweened by name: AnimateScore passes "_currentTextAmount" to HOTween as a string, so
	/// renaming this property breaks the count-up without a compile error.
	/// </summary>
	public double _currentTextAmount { get; set; }

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	
	public delegate float FloatDelegate(double winAmount);
	
	public void NotifyBigWinSoundStarted(float soundLength)
	{
		if (OnBigWinSoundStarted != null)
		{
			OnBigWinSoundStarted(soundLength);
		}
	}

	public void NotifyBigWinSoundFinished()
	{
		if (OnBigWinSoundFinished != null)
		{
			OnBigWinSoundFinished();
		}
	}

	public event System.Action OnHide;
	public event Action<CustomBigWin.Message> OnStart;
	/// <summary>
	/// Called if the big win makes a sound that can be triggerable by peeping
	/// </summary>
	public event Action<float> OnBigWinSoundStarted;
	/// <summary>
	/// Called if a big win sound owned by the big text has stopped
	/// </summary>
	public event Action OnBigWinSoundFinished;
	public event System.Action OnStopScoreAnimation;
	public event System.Action OnStartScoreAnimation;
	public event System.Action OnUserClicked;
	public event Action OnStopBigWinSound;

	/// <summary>
	/// Starts the hide coroutine only if a banner is showing. StartCoroutine runs
	/// HideBigWinMessageCor up to its first yield straight away, so _currentBigWin is already null
	/// when this returns, and ShowCustomBannerCor relies on that before it assigns the new banner.
	/// </summary>
	public void HideBigWinMessage(bool killImmediately = false)
	{
		if (_currentBigWin != null)
		{
			if (_slotMachine._simulatorSkipLogs == false)
	        {
	            ZENLANIX.Debug.Log("BigWinText.HideBigWinMessage: Hiding big win!");
	        }
			if (_autoCloseCor != null)
			{
				StopCoroutine(_autoCloseCor);
			}
			StartCoroutine(HideBigWinMessageCor(killImmediately));
		}
	}

	/// <summary>
	/// Hooked to SlotMachine.OnBeforeDisable in WaitForSlotMachineCor, so the instantiated skin
	/// object is destroyed along with the machine.
	/// </summary>
	public void OnBeforeSlotMachineDisable()
	{
		_customBigWin.DestroyCurrentSkin();
	}

	private IEnumerator HideBigWinMessageCor(bool killImmediately = false)
	{
		// Detaching the banner first makes the running show coroutine see null and finalize at its
		// next check.
		Transform bigWin = _currentBigWin;
		_currentBigWin = null;

		if (killImmediately)
		{
			// The immediate path deactivates the banner and hides the collect button, and it does
			// not call finalize here.
			bigWin.gameObject.SetActive(false);
			_collectButton.alpha = 0;
		}
		else
		{
			// Slides to _bigWinEndPos over 0.3 s under the "default" id, so the
			// HOTween.Kill("default") at the start of a new show cancels this slide.
			HOTween.To(bigWin, 0.3f, new TweenParms().Prop("position", _bigWinEndPos).Ease(EaseType.Linear).Id("default"));
			if (bigWin == _customBigWin._t)
			{
				FinalizeCustomBannerAnimation();
			}
			HideLight();
			yield return new WaitForSeconds(0.3f);
			// If the same transform was shown again during the 0.3 s wait, it is current again and
			// must stay active; only a banner that is no longer current is deactivated.
			if (bigWin != _currentBigWin)
			{
				bigWin.gameObject.SetActive(false);
			}
		}
	}

	void Awake()
	{
		Core.Register<BigWinText>(this);
		_gameSettings = Core.Get<GameSettings>();
		_bigTextCamera = CameraLocator.instance._bigText;
		_originalCameraDepth = _bigTextCamera.depth;
		_originalCollectButtonPosition = (_collectButton.transform as RectTransform).anchoredPosition3D;
		// Assigning transform.parent keeps the world position, so the cached local position is
		// restored afterwards to keep the offset relative to the camera instead.
		var cachedLocalPosition = transform.localPosition;

		transform.parent = _bigTextCamera.transform;
		transform.localPosition = cachedLocalPosition;
		// Legacy coins are only built for games without _isDorbetorOrCymerio, while the fountain
		// prefabs below are loaded for every game.
		if (!_gameSettings._isDorbetorOrCymerio)
		{
			CreateCoins();
		}
		
		// The base fountain is always loaded. Mega and epic are loaded only when their paths are
		// set, and StartCoins falls back to the base prefab when they are null.
		_coinsRainPrefab = Resources.Load(_gameSettings._footprint.coinFountain) as GameObject;

		if (!string.IsNullOrEmpty(_gameSettings._footprint.coinFountainMega))
		{
			_coinsRainPrefabMega = Resources.Load(_gameSettings._footprint.coinFountainMega) as GameObject;
		}

		if (!string.IsNullOrEmpty(_gameSettings._footprint.coinFountainEpic))
		{
			_coinsRainPrefabEpic = Resources.Load(_gameSettings._footprint.coinFountainEpic) as GameObject;
		}
	}

	void Start()
	{
		// The banner starts hidden; ShowCustomBannerCor activates it when a message is shown.
		_customBigWin._t.gameObject.SetActive(false);

		StartCoroutine(WaitForSlotMachineCor());
	}

	void OnDestroy()
	{
		Core.Unregister<BigWinText>(this);
	}

	IEnumerator WaitForSlotMachineCor()
	{
		// Polls once per frame, because Unity resumes a coroutine on the next frame after it
		// yields a boxed int.
		while (SlotMachine.instance == null)
		{
			yield return (1);
		}

		_slotMachine = SlotMachine.instance;
		_slotMachine.OnBeforeDisable += OnBeforeSlotMachineDisable;
	}
	
	public void ShowBigWin(SpinResultSummary summary)
	{
		// The win amount is the free spin carry-over when it is above zero, otherwise the total
		// payout, converted by CheckPointsToCoinsPrivivo. Dividing it by the last bet gives the
		// multiple passed to GetBigWinType; for example, 3000 won on a bet of 100 passes 30.
		var amount = TournamentDataManager.instance.CheckPointsToCoinsPrivivo(summary._freeSpinCarryOver > 0 ? summary._freeSpinCarryOver : summary._totalPayout);
		var betAmount = _slotMachine._model._lastBetAmount;
		var bigWinCountupType = _slotMachine._themeConfig.GetBigWinType((float) (amount / (double) betAmount));

		// This duration is passed along, but ShowCustomBannerCor looks the count-up time up again
		// from bigWinType and the message source.
		var duration = _slotMachine._themeConfig.GetBigWinCountUpTime(bigWinCountupType, false);

		// A count-up message with neither the free spins nor the five-in-a-row flag; the win type
		// is also stored on the message itself.
		var message = new CustomBigWin.Message(
			summary,
			false, false)
		{
			_source = CustomBigWin.Message.Source.Win,
			_bigWinType = bigWinCountupType,
		};

		if (_showBigWinCor != null)
		{
			StopCoroutine(_showBigWinCor);
		}

		_showBigWinCor = StartCoroutine(ShowCustomBannerCor(
			_customBigWin._t,
			message: message,
			animTime: duration, bigWinType: bigWinCountupType
		));
	}

	/// <summary>
	/// Uses the same type lookup as ShowBigWin, but from _totalPayout only. For type -1 the
	/// duration comes from the credit balance spew timing instead of the theme table. The
	/// fiveInARow flag makes the title show its of-a-kind caption and leaves the collect button
	/// settings from ApplyLabel unchanged.
	/// </summary>
	public void Show5InARow(SpinResultSummary summary)
	{
		var amount = TournamentDataManager.instance.CheckPointsToCoinsPrivivo(summary._totalPayout);
		var betAmount = _slotMachine._model._lastBetAmount;
		var bigWinCountupType = _slotMachine._themeConfig.GetBigWinType((float) (amount / (double) betAmount));
		
		var duration = 0f;
		if (bigWinCountupType == -1)
		{
			duration = CreditBalance.AnimationTimeForWinAmountSpew(amount, 0, string.Empty, bigWinCountupType);
		}
		else
		{
			duration = _slotMachine._themeConfig.GetBigWinCountUpTime(bigWinCountupType, false);
		}

		var message = new CustomBigWin.Message(
			summary,
			freeSpinsSummary: false,
			fiveInARow: true)
		{
			_source = CustomBigWin.Message.Source.Win,
		};

		if (_showBigWinCor != null)
		{
			StopCoroutine(_showBigWinCor);
		}

		_showBigWinCor = StartCoroutine(ShowCustomBannerCor(
			_customBigWin._t,
			message: message,
			animTime: duration,
			bigWinType: bigWinCountupType
		));
	}

	/// <summary>
	/// Shows a prepared message with type -1. That type skips the show sound in DoPlaySounds and
	/// makes StartCoins use the base fountain prefab.
	/// </summary>
	public void ShowFreeSpins(CustomBigWin.Message msg, float animationTime = 2.5f)
	{
		if (_showBigWinCor != null)
		{
			StopCoroutine(_showBigWinCor);
		}

		_showBigWinCor = StartCoroutine(ShowCustomBannerCor(_customBigWin._t, message: msg, animTime: animationTime, bigWinType: -1));
	}

	/// <summary>
	/// Returns the count-up time so the caller can wait on it. That time is the theme's free spin
	/// override when it is enabled, otherwise the count-up time for the payout-to-bet type.
	/// fromMinigame marks the source as BonusGame, which also selects the gem text in gem mode. The
	/// fountain's sorting layer, order and camera layer are passed through to StartCoins.
	/// </summary>
	public float ShowFreeSpinsSummary(SpinResultSummary summary, bool fromMinigame = false, bool noClickthrough = false, string coinFountainSortingLayer = "", int coinFountainOrderInlayer = -1, string coinFountainLayer = "")
	{
		var animationTime = 2.5f;

		var bigWinType = _slotMachine._themeConfig.GetBigWinType((float) (summary._totalPayout / (double) _slotMachine._model._lastBetAmount));
		if (bigWinType < 0)
		{
			//don't use less than 0 big win types; use default (0)
			bigWinType = 0;
		}
		if (_slotMachine._themeConfig._useFreeSpinCountUpOverride)
		{
			animationTime = _slotMachine._themeConfig._freeSpinCountUpOverride;
		}
		else
		{
			animationTime = _slotMachine._themeConfig.GetBigWinCountUpTime(bigWinType, false);
		}

		// The congratulations voice-over plays only when the audio player has VO and the clip is
		// valid.
		if (AudioPlayer.instance.hasVO)
		{
			var congratsSound = AudioPlayer.instance._globalVo._lights_VO_congratulations;
			if (FCSoundClip.IsValid(congratsSound))
			{
				AudioPlayer.instance.PlaySoundEffect(congratsSound);
			}
		}
		
		var message = new CustomBigWin.Message(
			summary: summary,
			freeSpinsSummary: true,
			fiveInARow: false)
		{
			_source = fromMinigame ? CustomBigWin.Message.Source.BonusGame : CustomBigWin.Message.Source.FreeSpinsSummary,
		};

		if (fromMinigame)
		{
			_numberTournamentPointSpews = 1;
		}

		if (_showBigWinCor != null)
		{
			StopCoroutine(_showBigWinCor);
		}

		_showBigWinCor = StartCoroutine(ShowCustomBannerCor(
			_customBigWin._t, 
			message: message,
			animTime: animationTime,
			bigWinType: bigWinType,
			noClickthrough: noClickthrough,
			coinFountainSortingLayer: coinFountainSortingLayer,
			coinFountainOrderInLayer: coinFountainOrderInlayer,
			coinFountainLayer: coinFountainLayer));
		
		return animationTime;
	}

	/// <summary>
	/// Instantiates the legacy coin pool once, under _coinsRoot at its origin. It does nothing
	/// without a prefab, and instances that fail the BigWinCoin cast are skipped.
	/// </summary>
	private void CreateCoins()
	{
		if (_coinPrefab == null)
		{
			return;
		}
	
		for (int i = 0; i < _coinsNumber; i++)
		{
			BigWinCoin coin = Instantiate(_coinPrefab) as BigWinCoin;
	
			if (coin != null)
			{
				coin._t.parent = _coinsRoot;
				coin._t.localPosition = Vector3.zero;
				
				_coins.Add(coin);
			}
		}
	}

	/// <summary>
	/// Chooses the skin label for the message and copies its settings into the banner state.
	/// Count-up messages choose by wager, the coin payout divided by the last bet (2500 on a bet of
	/// 50 gives 50), using a separate table for free spins summaries. Literal messages use the
	/// skin's _specificLabel, and when no label is found nothing changes.
	/// </summary>
	private void ApplyLabel(CustomBigWin bigWin, BigWinTextSkin skin, CustomBigWin.Message msg)
	{
		BigWinTextSkin.RangedLabel rangedSkin = null;
		if(msg._messageType == CustomBigWin.MessageType.WinAmountCountUp)
		{
			var wager = TournamentDataManager.instance.CheckPointsToCoinsPrivivo(msg._summary._totalPayout) / (double) _slotMachine._model._lastBetAmount;
			if(msg._freeSpinsSummary)
			{
				rangedSkin = _customBigWin.ApplyRangedFreeSpinsSkin(msg, skin, wager);
			}
			else
			{
				
				rangedSkin = _customBigWin.ApplyRangedSkin(msg, skin, wager);
			}
		}
		else if(msg._messageType == CustomBigWin.MessageType.Literal)
		{
			rangedSkin = _customBigWin.ApplyRangedLabel(msg, skin, skin._specificLabel);
		}

		
		if (rangedSkin != null)
		{
			// Five-in-a-row banners keep whatever collect button settings were left from the
			// previous show.
			if (!msg._fiveInARow)
			{
				_useCollectButton = rangedSkin._useCollectButton;
				_useCollectButtonPosition = rangedSkin._useCollectButtonPosition;
				_collectButtonPosition = rangedSkin._collectButtonPosition;
			}
			// Depth is overridden only for positive values; ShowCustomBannerCor resets it to the
			// original depth before calling here.
			if (rangedSkin.overrideCameraDepth > 0f)
			{
				CameraLocator.instance._bigText.depth = rangedSkin.overrideCameraDepth;
			}

			// Stored for StartCoins, which uses it unless the caller passed a camera layer of its
			// own.
			_coinFountainLayer = rangedSkin._coinFountainOverrideLayer;
			_centerOnReels = rangedSkin._centerOnReels;
		}
	}

	/// <summary>
	/// Called after In, after Idle and on each frame of the idle loop. Once a click arrives, it
	/// marks the show as interrupted and stops both credit animations. If the count-up was still
	/// running, it is forced to its end and the click count is reset, so that first click only
	/// finishes the count-up and a second click is needed to close the banner.
	/// </summary>
	private void CheckInterruption()
	{
		if (_numClicks > 0)
		{
			_interrupted = true;
			if (_delayedUserClick != null)
			{
				StopCoroutine(_delayedUserClick);
			}
			if (ScoreAnimationComplete() == false)
			{
				_numClicks = 0;
			}

			CreditBalance.instanceTotalCredits.StopCreditsAnimation(false);
			CreditBalance.instanceFreeSpin.StopCreditsAnimation(false);
		}
	}

	private void StartCoins(CustomBigWin.Message message, int bigWinType, Vector3 startPos, BigWinTextTitle bigWinTitle)
	{
		if (message._messageType == CustomBigWin.MessageType.WinAmountCountUp && bigWinType != -1 &&
		    (TournamentDataManager.instance.PrivivoStyleTournamentPoints() == false ||
		        _slotMachine._model._isFreeSpinningOrWonFreeSpins == false &&
		        _slotMachine._inBonusGame == false))
		{
			StartCoins(_slotMachine._inBonusGame, new Vector3(startPos.x, 0), bigWinTitle, bigWinType);
		}
	}

	private IEnumerator ShowCustomBannerCor(
		Transform msg,
		CustomBigWin.Message message,
		float animTime,
		int bigWinType,
		bool noClickthrough = false,
		string coinFountainSortingLayer = "",
		int coinFountainOrderInLayer = -1,
		string coinFountainLayer = "")
	{
		// Hides first, which nulls _currentBigWin at once; the state below is then reset before
		// the new banner is assigned.
		_noClickThrough = noClickthrough;
		HideBigWinMessage();

		_isBlockingFlow = true;
		_isWaitingForInput = false;
		_numClicks = 0;
		_numClicksTotal = 0;
		_currentBigWin = msg;
		_interrupted = false;
		_bigWinAnimator = null;

		_customBigWin._extraText.gameObject.SetActive(false);
		if (_delayedUserClick != null)
		{
			StopCoroutine(_delayedUserClick);
			_delayedUserClick = null;
		}

		_timeBigWinStarted = Time.time;

		_bigTextCamera.depth = _originalCameraDepth;
		_coinFountainLayer = string.Empty;
		// Cancels every tween with the "default" id, including the hide slide just started and any
		// leftover DefaultAnimate or DefaultOut tween, so none of them can move the new banner.
		HOTween.Kill("default");
		// The click capture canvas stays on until FinalizeCustomBannerAnimation.
		_clickCaptureCanvas.gameObject.SetActive(true);
		ApplyLabel(_customBigWin, _customBigWinSkin, message);
		yield return null; // wait a frame so the skin gets  setup correctly

		_currentBigWin.gameObject.SetActive(true);
		BigWinTextSkin skin = null;
		BigWinTextTitle bigWinTitle = null;
		BigWinAnimator bigWinAnimator = null;
		
		// Congrats covers every source except Win and FreeSpinsStart. Together with bigWinType, it
		// decides stage2Time and replaces the animTime argument.
		var isCongrats = !(message._source == CustomBigWin.Message.Source.Win ||
		                   message._source == CustomBigWin.Message.Source.FreeSpinsStart);
		animTime = _slotMachine._model._themeConfig.GetBigWinCountUpTime(bigWinType, isCongrats);
		
		// FreeSpinsStart uses the separate dialogue animator when the theme has a custom dialogues
		// prefab. Otherwise the skin, title and animator come from the object ApplyLabel
		// instantiated, searching inactive children too when no active one is found.
		if (_slotMachine._model._themeConfig._customDialoguesPrefab != null &&
		    message._source == CustomBigWin.Message.Source.FreeSpinsStart)
		{
			_bigWinAnimator = _customDialogue;
			skin = _bigWinAnimator.GetComponent<BigWinTextSkin>();
		}
		else if (_customBigWin._instantiatedObject != null)
		{
			skin = _customBigWin._instantiatedObject.GetComponent<BigWinTextSkin>();
			bigWinTitle = _customBigWin._instantiatedObject.GetComponentInChildren<BigWinTextTitle>();
			bigWinAnimator = _customBigWin._instantiatedObject.GetComponentInChildren<BigWinAnimator>();
			if(bigWinTitle == null)
			{
				bigWinTitle = _customBigWin._instantiatedObject.GetComponentInChildren<BigWinTextTitle>(true);
			}
			if(bigWinAnimator == null)
			{
				//this will get animators that start disabled
				bigWinAnimator = _customBigWin._instantiatedObject.GetComponentInChildren<BigWinAnimator>(true);	
			}
			
			_bigWinAnimator = bigWinAnimator;
		}
		
		if (OnStart != null)
		{
			OnStart(message);
		}

		Vector3 startPos;
		Vector3 endPos;

		// A centered banner maps the reel holder position through the reels camera's viewport into
		// the big text camera's world space, so it sits over the reels at z -2150. Otherwise it
		// starts at the viewport center, 1100 units in front of the camera.
		if (_centerOnReels)
		{
			Vector3 viewPortPos = CameraLocator.instance._activeReelsCamera.WorldToViewportPoint(_slotMachine._reelsHolder.position);
			viewPortPos = CameraLocator.instance._bigText.ViewportToWorldPoint(viewPortPos);
			startPos = viewPortPos;
			startPos.z = -2150;
			endPos = startPos;
			endPos.z = -2150;
		}
		else
		{
			startPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 1100));
			endPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, -100));
		}

		Vector3 slowStartPos = Vector3.Lerp(startPos, endPos, 0.62f);

		float stage1Time = 0.2f;
		float stage2Time = animTime;
		float stage3Time = 0.5f;
		float stage4Time = 0.2f;

		if (message._messageType == CustomBigWin.MessageType.Literal)
		{
			stage3Time = 1f;
		}

		// The fountain is skipped for FreeSpinsStart. A coinFountainLayer passed by the caller
		// wins over the one ApplyLabel set.
		if (message._source != CustomBigWin.Message.Source.FreeSpinsStart)
		{
			StartCoins(
				_slotMachine._inBonusGame,
				new Vector3(startPos.x, 0),
				bigWinTitle,
				bigWinType,
				coinFountainSortingLayer,
				coinFountainOrderInLayer,
				coinFountainLayer == string.Empty ? _coinFountainLayer : coinFountainLayer
				);
		}
		// Only the hide slide uses endPos, which moves the banner off to x -3000.
		endPos.x = -3000;

		_slotMachine._uiManagerSlotMachine.TurnOnBlackLayers(stage1Time);
		DoPlaySounds(message, bigWinType, stage1Time);
		
		// The same early exit follows each later phase: if HideBigWinMessage ran in the meantime,
		// finalize and stop.
		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		_currentBigWin.position = startPos;
		// Without an animator the banner is scaled to 1.4 on widescreen and 1.2 otherwise; with an
		// animator it gets unit scale.
		if (_bigWinAnimator == null) //use default logic
		{
			if (Brain._widescreen)
			{
				_currentBigWin.localScale = new Vector3(1.4f, 1.4f, 1);
			}
			else
			{
				_currentBigWin.localScale = new Vector3(1.2f, 1.2f, 1);
			}
		}
		else
		{
			_currentBigWin.localScale = Vector3.one;
		}

		_bigWinEndPos = endPos;

		bool showFountain = true;
		
		if (showFountain)
			PlayRays();
		
		if (_gameSettings._isLights)
		{
			if (_bigTextBigWinGlow != null)
			{
				_bigTextBigWinGlow.SetActive(false);
			}
		}

		// The fader returned here is the one faded out after the idle loop.
		SpriteRenderer activeFader = DoFadeIn(startPos);

		_customBigWin._text.text = string.Empty;
		_customBigWin._messageBox.text = string.Empty;

		if (bigWinTitle != null)
		{
			if (message._fiveInARow)
			{
				// used a special method here since _title.gameObject.SetActive(true) might be used by the skin to define entry start point
				bigWinTitle.ToggleOfAKindCaption(true);
			}
			else
			{
				bigWinTitle.ToggleOfAKindCaption(false);
			}
		}

		string preText = string.Empty;
		if (message._messageType == CustomBigWin.MessageType.WinAmountCountUp)
		{
			if (_customBigWinSkin._noCountUp == false)
			{
				// Passed as the count-up's completion callback. The lambda given to AnimateScore
				// reads this variable when it runs, so the handler added with += below also runs.
				Action countUpFinished = () =>
				{
					if (_bigWinAnimator != null) {
						_bigWinAnimator.OnCountUpFinished();
					}
				};
				
				TextBoxProxy textControl = _customBigWin._text;

				var amount = message._summary._freeSpinCarryOver > 0 ? message._summary._freeSpinCarryOver : message._summary._totalPayout;
				
				
				
				// The label is chosen in order: the title override, then the skin's credit text,
				// else the banner's own text box. In gem mode, bonus games and free spins switch
				// to _gemCreditText instead.
				if (skin != null)
				{
					textControl.text = string.Empty;
					if (bigWinTitle != null && bigWinTitle._textLabelOverride != null)
					{
						textControl = bigWinTitle._textLabelOverride;
					}
					else if (skin._creditText != null)
					{
						textControl = skin._creditText;
					}
					
					if (TournamentDataManager.instance.PrivivoStyleTournamentPoints())
					{
						// prefix with a gem icon
						preText = "<sprite=0>";
						if (message._source == CustomBigWin.Message.Source.BonusGame ||
						    _slotMachine._model._isFreeSpinningOrWonFreeSpins)
						{
							textControl = skin._gemCreditText;
						}

						if (message._source == CustomBigWin.Message.Source.Win)
						{
							// Bonus gems for a Win depend on the last bet; they are shown on the
							// skin and spewed from its gem panel, to the free spin balance during
							// free spins.
							double gemsFromBigWins =
								TournamentDataManagerModel.GetBigWinPointsForBet(_slotMachine._model._lastBetAmount);
							skin.ShowBonusGems(string.Format("<sprite=0>{0} Bonus Diamonds",
								gemsFromBigWins.ToString("N0")));
							if (_slotMachine._model._isFreeSpinningOrWonFreeSpins)
							{
								SpewManager.instance.SpewTournamentPoints(gemsFromBigWins, 0.3f, skin._gemPanel.transform,
									CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin,
									0, false, "<sprite=0>");
								// chain another spew at the end of the first one, to transfer to free spins banked credits
								countUpFinished += () =>
								{
									SpewManager.instance.SpewTournamentPoints(amount, 0.3f, skin._gemPanel.transform,
										CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin,
										0, false, "<sprite=0>");
								};
							}
							else
							{
								SpewManager.instance.SpewTournamentPoints(gemsFromBigWins, 0.3f, skin._gemPanel.transform);
							}
						}
					}
				}
				textControl.gameObject.SetActive(true);

				// An animator with _animateScore false gets the amount set at once through instant
				// mode, and the completion callbacks still run.
				bool _animateScore = true;

				if (_bigWinAnimator != null)
				{
					_animateScore = _bigWinAnimator._animateScore;
				}

				if (_animateScore)
				{
					AnimateScore(textControl,
						winAmount: amount,
						animationTime: stage2Time,
						delay: 0,
						onComplete: () => { countUpFinished(); },
						preText: preText);
				}
				else
				{
					AnimateScore(textControl,
						winAmount: amount,
						animationTime: stage2Time,
						delay: 0,
						onComplete: () => { countUpFinished(); },
						preText: preText,
						instant: true);
				}
			}
		}
		else 
		{
			// Literal messages write _text into the skin's message box when it has one, otherwise
			// into the banner's message box, unless the skin turns changing text off.
			if (_customBigWinSkin._noChangingText == false)
			{
				TextBoxProxy textControl = _customBigWin._messageBox;
				if (skin != null)
				{
					if (skin._messageBox != null)
					{
						textControl.text = string.Empty;
						if (bigWinTitle != null && bigWinTitle._textLabelOverride != null)
						{
							textControl = bigWinTitle._textLabelOverride;
						}
						else
						{
							textControl = skin._messageBox;
							skin._messageBox.gameObject.SetActive(true);
						}
					}
				}
				ShowMessage(textControl, message._text);

				// With rotator text, the rotator alternates _text and _rotatorText for
				// _message1Time and _message2Time. Without it, the skin's credit text is cleared
				// so no old amount stays visible.
				if (string.IsNullOrEmpty(message._rotatorText) == false)
				{
					TextMessageRotator rotator = _customBigWin._textRotator;
					if (rotator != null)
					{
						if (skin != null)
						{
							rotator._digitsOnly = skin._creditText;
							rotator._letters = skin._messageBox;
						}
						rotator.enabled = true;
						rotator.StartRotation(message._text, message._message1Time, message._rotatorText,
							message._message2Time);
					}
				}
				else
				{
					if (skin != null && skin._creditText != null)
					{
						skin._creditText.text = string.Empty;
					}
				}
			}
		}
		
		// Clicks are accepted from the In phase onward unless clickthrough is disabled.
		if (noClickthrough == false)
		{
			_isWaitingForInput = true;
		}
        
		//if the animator doesnt exist, DefaultIn is run to scale up the banner
		if (_bigWinAnimator != null)
		{
			yield return StartCoroutine(
				_bigWinAnimator.In(
					message: message, 
					panel: _currentBigWin
				)
			);
		}
		else
		{
			yield return StartCoroutine(
				DefaultIn(bigWinT: _currentBigWin)
			);
		}

		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		if (noClickthrough == false)
		{
			CheckInterruption();
		}

		//here is where the idle animation is done
		if (_bigWinAnimator != null)
		{
			yield return StartCoroutine(
				_bigWinAnimator.Idle(
					message: message,
					panel: _currentBigWin,
					userClicked: _userClicked)
			);
		}
		else
		{
			yield return StartCoroutine(
				DefaultAnimate(bigWinT: _currentBigWin, message: message)
			);
		}

		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		if (noClickthrough == false)
		{
			CheckInterruption();
		}
		// Zero means no timeout. FreeSpinsStart banners with _autoClose close after
		// _autoCloseDelay, and any other uninterrupted banner closes stage2Time seconds after
		// Idle, so a 4 s count-up keeps it up for 4 s more.
		float forcedEndTime = 0;
		if (message._source == CustomBigWin.Message.Source.FreeSpinsStart)
		{
			if (_bigWinAnimator._autoClose == true)
			{
				forcedEndTime = Time.unscaledTime + _bigWinAnimator._autoCloseDelay;
			}
		}
		//if nothing interrupted and we want to keep the message up a while after score counting is done:
		else if (_interrupted == false)
		{
			forcedEndTime = Time.unscaledTime + stage2Time;
		}

		if (noClickthrough == false)
		{
			_isWaitingForInput = true;
		}

		

		// Captured once, so a banner that was interrupted before the loop needs only one click to
		// close.
		bool wasInterrupted = _interrupted;

		float congratsCloseTime = 0;
		// During auto-spin, free spins summaries close after the animator's congrats delay, or
		// after stage2Time when there is no animator.
		if (_slotMachine._isAutoSpinning && message._source == CustomBigWin.Message.Source.FreeSpinsSummary)
		{
			congratsCloseTime = Time.unscaledTime + (_bigWinAnimator != null ? _bigWinAnimator._congratsAutoCloseDelay : stage2Time);
		}

		//this while loop is where the banner idles until action is taken (by the user or auto)
		//if the banner is left on without clicking next, it should be on this loop to wait for an action to be taken
		while (true)
		{
			// On each frame, once the banner is interrupted, a click breaks the loop; before that,
			// CheckInterruption polls for clicks and re-arms input. After the frame, the loop also
			// ends if the banner was hidden, if a Win shows during auto-spin or free spins, or if
			// the congrats time or forcedEndTime has passed.
			if (wasInterrupted)
			{
				if (_numClicks > 0)
				{
					break;
				}
			}
			else if (_interrupted)
			{
				if (_numClicks > 0)
				{
					break;
				}
			}
			else if (noClickthrough == false)
			{
				CheckInterruption();
				_isWaitingForInput = true;
			}

			yield return null;
			if (_currentBigWin == null)
			{
				break;
			}

			// Win banners do not wait during auto-spin or free spins; they leave the loop after
			// one frame of idling.
			if ((_slotMachine._isAutoSpinning ||
			     SlotMachine.instance._isFreeSpinningOrWonFreeSpins) &&
			    message._source == CustomBigWin.Message.Source.Win)
			{
				break;
			}

			if (_slotMachine._isAutoSpinning && message._source == CustomBigWin.Message.Source.FreeSpinsSummary)
			{
				if (Time.unscaledTime > congratsCloseTime)
				{
					break;
				}
			}
			// Forced-end timing applies to every game except those flagged _isDorbetorOrCymerio,
			// which use it only when more free spins were won.
			if(GameSettings.instance._isDorbetorOrCymerio == false || SlotMachine.instance.WonMoreFreeSpins())
			{
				if (forcedEndTime > 0
				    && Time.unscaledTime > forcedEndTime)
				{
					break;
				}
			}
		}

		// Raised on every exit from the loop, including timeouts and auto-spin exits, not only on
		// real clicks.
		if (OnUserClicked != null)
		{
			OnUserClicked();
		}

		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		// The rays stop, and the fader and collect button fade out as the Out phase starts; the
		// default Out lasts stage4Time, which is 0.2 s.
		StopRays();
		DoFadeOut(activeFader, stage4Time);

		if (_collectButton != null)
		{
			if (_useCollectButton)
			{
				HOTween.To(_collectButton, 0.2f, new TweenParms().Prop("alpha", 0));
			}
		}

		//OUT is where the banner is scaled down
		if (_bigWinAnimator != null)
		{
			yield return StartCoroutine(
				_bigWinAnimator.Out(
					message: message,
					panel: _currentBigWin,
					outTime: stage4Time
				)
			);
		}
		else
		{
			yield return StartCoroutine(
				DefaultOut(bigWinT: _currentBigWin, animTime: stage4Time)
			);
		}

		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		// On the normal end the banner is deactivated and cleared before finalizing, so a later
		// HideBigWinMessage does nothing.
		_currentBigWin.gameObject.SetActive(false);
		_currentBigWin = null;

		FinalizeCustomBannerAnimation();
	}

	/// <summary>
	/// Scales the banner from 0.1 to 1 over 0.8 s with a linear ease. _isDorbetorOrCymerio games
	/// take the time and the on/off switch from the title, add a 0.1 s delay and use an
	/// overshooting ease; with the animation off they just wait the title's time. In lights games
	/// the coroutine does not wait for the tween, so Idle starts while the banner is still growing.
	/// </summary>
	private IEnumerator DefaultIn(Transform bigWinT)
	{
		float animTime = 0.8f;
		EaseType scaleEase = EaseType.Linear;
		float delay = 0;

		bool doAnimation = true;

		if (_gameSettings._isDorbetorOrCymerio)
		{
			var title = bigWinT.GetComponentInChildren<BigWinTextTitle>();	
			if (title != null)
			{
				doAnimation = title._defaultAnimateIn;
				animTime = title._animationInTime;
			}

			delay = 0.1f;
			scaleEase = EaseType.EaseOutBack;
		}

		if (doAnimation)
		{
			bigWinT.localScale = new Vector3(0.1f, 0.1f, 1);

			Tweener t = HOTween.To(bigWinT, animTime, new TweenParms().Prop("localScale", Vector3.one, false).Ease(scaleEase).Delay(delay));
			if (_gameSettings._isLights == false)
			{
				yield return StartCoroutine(t.WaitForCompletion());
			}
		}
		else
		{
			yield return new WaitForSeconds(animTime);
		}
	}

	/// <summary>
	/// After a 1 s delay, moves the banner by hidePos relative to its current position over 0.5 s,
	/// then hides its ornaments, the title in other games, and the rays. Win banners in games
	/// without _isDorbetorOrCymerio skip this phase. _isDorbetorOrCymerio games use the skin's hide
	/// offset and start hiding the title at once, passing 0 if the user clicked and -1 otherwise.
	/// </summary>
	private IEnumerator DefaultAnimate(Transform bigWinT, CustomBigWin.Message message)
	{
		//no default animations for non-dorbetor games (besides upscale&final settle down)
		if (message._source == CustomBigWin.Message.Source.Win && _gameSettings._isDorbetorOrCymerio == false)
		{
			yield break;
		}
		
		float animationTime = 0.5f;
		Vector3 hidePos = new Vector3(0, -342, 0);

		Action onComplete = () =>
		{
			// The banner transform may have been destroyed by the time the tween completes.
			if (bigWinT == null)
			{
				return;
			}

			BigWinTextOrnamentAnimator[] ornamentAnimators = bigWinT.GetComponentsInChildren<BigWinTextOrnamentAnimator>();
			foreach (BigWinTextOrnamentAnimator animator in ornamentAnimators)
			{
				animator.Hide();
			}

			if (_gameSettings._isDorbetorOrCymerio == false)
			{
				var title = bigWinT.GetComponentInChildren<BigWinTextTitle>();
				if (title != null)
				{
					title.Hide();
				}
			}

			StopRays();
		};

		if (_gameSettings._isDorbetorOrCymerio)
		{
			animationTime = 0.5f;
			hidePos = _customBigWinSkin._hidePos;

			var title = bigWinT.GetComponentInChildren<BigWinTextTitle>();
			if (title != null)
			{
				title.Hide(_userClicked ? 0 : -1);
			}
		}

		// The "default" id lets the next show cancel this slide.
		Tweener tween = HOTween.To(
				bigWinT, 
				animationTime, 
				new TweenParms()
					.Prop("position", hidePos, true)
					.Ease(EaseType.EaseOutCirc)
					.Delay(1)
					.OnComplete(() => onComplete())
					.Id("default"));

		yield return tween.WaitForCompletion();
	}

	/// <summary>
	/// Shrinks the banner to 0.1 over animTime under the "default" id, and the coroutine waits
	/// until the tween completes.
	/// </summary>
	private IEnumerator DefaultOut(Transform bigWinT, float animTime)
	{
		Vector3 targetScale = new Vector3(0.1f, 0.1f, 0.1f);
		EaseType ease = EaseType.Linear;

		if (_gameSettings._isDorbetorOrCymerio)
		{
			// For _isDorbetorOrCymerio games the banner collapses only vertically, with an ease
			// that overshoots; otherwise it shrinks uniformly to 0.1.
			targetScale = bigWinT.localScale;
			targetScale.y = 0;
			ease = EaseType.EaseInBack;
		}

		Tweener tween = HOTween.To(
			bigWinT,
			animTime,
			new TweenParms()
				.Prop("localScale", targetScale)
				.Ease(ease)
				.Id("default"));

		yield return tween.WaitForCompletion();
	}

	/// <summary>
	/// Sets the fader's target color and tweens it from fully transparent to that color over 0.5 s.
	/// By default this is black at 0.2 alpha on the banner's fader. Custom skins use the custom
	/// fader at the banner's x and y and z -1000, unless the skin supplies its own z and sorting.
	/// Without _useFader, the default fader is made transparent and is still returned.
	/// </summary>
	private SpriteRenderer DoFadeIn(Vector3 startPos)
	{
		SpriteRenderer ret = _customBigWin._fader;
		
		if (_customBigWinSkin._useFader)
		{
			Color color = new Color(0, 0, 0, 0.2f);
			if (_customBigWinSkin._useCustomFader)
			{
				ret = _customBigWin._customFader;
				ret.transform.position = new Vector3(startPos.x, startPos.y, -1000);
				ret.sprite = _customBigWinSkin._customFaderSprite;
				color.a = _customBigWinSkin._faderPower;

				if (_customBigWinSkin._customFaderDoSetup)
				{
					Vector3 fPos = ret.transform.position;
					fPos.z = _customBigWinSkin._customFaderZPos;
					ret.transform.position = fPos;

					ret.sortingLayerName = _customBigWinSkin._customFaderSortingLayer;
					ret.sortingOrder = _customBigWinSkin._customFaderOrderInLayer;
				}
			}

			ret.color = color;

			HOTween.From(ret, 0.5f, new TweenParms().Prop("color", new Color(0, 0, 0, 0), false).Ease(EaseType.Linear));
		}
		else
		{
			ret.color = new Color(0, 0, 0, 0);
		}
		return ret;
	}

	/// <summary>
	/// Activates and plays each ray particle system. StopRays only stops them, so the objects stay
	/// active.
	/// </summary>
	private void PlayRays()
	{
		if (_customBigWin._fxRays != null && _customBigWin._fxRays.Length > 0)
		{
			for (int i = 0, imax = _customBigWin._fxRays.Length; i < imax; i++)
			{
				_customBigWin._fxRays[i].gameObject.SetActive(true);
				_customBigWin._fxRays[i].Play();
			}
		}
	}

	public void StopRays()
	{
		if (_customBigWin._fxRays != null && _customBigWin._fxRays.Length > 0)
		{
			for (int i = 0, imax = _customBigWin._fxRays.Length; i < imax; i++)
			{
				_customBigWin._fxRays[i].Stop();
			}
		}
	}

	/// <summary>
	/// Fades to transparent only when the skin uses a fader; it pairs with the fader returned by
	/// DoFadeIn.
	/// </summary>
	private void DoFadeOut(SpriteRenderer fader, float animTime)
	{
		if (_customBigWinSkin._useFader)
		{ 
			HOTween.To(fader, animTime, new TweenParms().Prop("color", new Color(0, 0, 0, 0), false).Ease(EaseType.Linear));
		}
	}

	private void DoPlaySounds(CustomBigWin.Message message, int bigWinType, float delay)
	{
		//don't do sound effects on the small (15x) wins;
		//those are exclusively crossfaded loops
		if (bigWinType == -1)
		{
			return;
		}

		// One shared show sound plays for every win type except -1.
		if(FCSoundClip.IsValid(AudioPlayer.instance._globalAudio._bigWinShowSound))
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._bigWinShowSound);
		}
	}

	/// <summary>
	/// Shared end step for every exit of ShowCustomBannerCor and for hiding the custom banner. It
	/// stops the light, rays and coins, tells listeners to stop the big win sound, fades the
	/// collect button, removes the click capture, clears _isBlockingFlow and _isWaitingForInput,
	/// lifts the black layers over 0.25 s and raises OnHide.
	/// </summary>
	private void FinalizeCustomBannerAnimation()
	{
        if (_slotMachine._simulatorSkipLogs == false)
        {
            ZENLANIX.Debug.Log("BigWinText.FinalizeCustomBannerAnimation: Finalizing animation");
        }
		HideLight();
		StopRays();
		StopCoins();
		if (OnStopBigWinSound != null)
		{
			OnStopBigWinSound();
		}
		HOTween.To(_collectButton, 0.2f, new TweenParms().Prop("alpha", 0));
		_clickCaptureCanvas.gameObject.SetActive(false);
		_isBlockingFlow = false;
		_isWaitingForInput = false;

		_slotMachine._uiManagerSlotMachine.TurnOffBlackLayers(0.25f);
		if (OnHide != null)
		{
			OnHide();
		}
	}

	/// <summary>
	/// A click counts only while input is armed, clickthrough is allowed and CanAcceptClicks
	/// passes. Counting a click disarms input, so one click is taken per arming, and it calls the
	/// animator's OnSkip.
	/// </summary>
	public void CustomBigWinOnClick()
	{
		if (_isWaitingForInput)
		{
			if (_noClickThrough == false)
			{
				if (CanAcceptClicks())
				{
					_isWaitingForInput = false;
					_numClicksTotal++;
					_numClicks++;
					
					ZENLANIX.Debug.Log("BigWinText: Click caught: ending big win");
	
					if (_bigWinAnimator != null)
					{
						_bigWinAnimator.OnSkip();
					}
				}
			}
		}
	}

	/// <summary>
	/// Prevents bigwin cancellation clicks in the first second of display
	/// </summary>
	private bool CanAcceptClicks()
	{
		// Other games accept clicks at once; the lockout is measured from _timeBigWinStarted.
		if (GameSettings.instance._isDorbetorOrCymerio)
		{
			return Time.time > _timeBigWinStarted + 1f;
		}

		return true;
	}

	/// <summary>
	/// Sends a click after delay seconds; ShowCustomBannerCor and CheckInterruption stop it if it
	/// is still pending.
	/// </summary>
	private IEnumerator DelayedUserClick(float delay)
	{
		yield return new WaitForSeconds(delay);
		CustomBigWinOnClick();
		_delayedUserClick = null;
	}

    public void SetCustomBigWinSkin(BigWinTextSkin skin)
    {
		// Instantiates the skin under the banner transform and keeps that copy, not the given
		// prefab, as _customBigWinSkin.
		_customBigWinSkin = _customBigWin.CreateSkin(skin);
	}

    public void SetCustomDialogue(BigWinAnimator banner)
    {
        _customDialogue = banner;

    }

    /// <summary>
    /// Plays one coin effect. Type 1 prefers the mega fountain and type 2 the epic one, each
    /// falling back to the base prefab when it is missing. A fountain is only created when none is
    /// active, and it is placed at startPos. Its sorting layer comes from the override, or from a
    /// fixed layer for games without _isDorbetorOrCymerio. Its order in layer comes from the
    /// override or the skin, and its camera layer is set when one is given.
    /// </summary>
    public void StartCoins(bool inBonusGame, Vector3 startPos, BigWinTextTitle bigWinTitle, int bigWinType = 0, string overrideSortingLayer = "", int overrideOrderInLayer = -1, string cameraLayer = "")
    {
		bool showFountain = true;

		
		if (showFountain)
		{
			GameObject prefab = _coinsRainPrefab;
			if (bigWinType == 1 && _coinsRainPrefabMega != null)
				prefab = _coinsRainPrefabMega;
			else if (bigWinType == 2 && _coinsRainPrefabEpic != null)
				prefab = _coinsRainPrefabEpic;
			
			if (prefab != null)
			{
				if (_coinsRain == null)
				{
					_coinsRain = Instantiate(prefab).transform;

					_coinsRain.position = startPos;

					if (overrideSortingLayer.IsNotEmpty())
					{
						UITools.SetSortingLayer(overrideSortingLayer, _coinsRain.gameObject);
					}
					else if (_gameSettings._isDorbetorOrCymerio == false)
					{
						UITools.SetSortingLayer("FSW", _coinsRain.gameObject);
					}

					if (overrideOrderInLayer != -1)
					{
						UITools.SetOrderInLayer(overrideOrderInLayer, _coinsRain.gameObject);
					}
					else if (_customBigWinSkin._coinFountainSettings._orderInLayer._inUse)
					{
						UITools.SetOrderInLayer(_customBigWinSkin._coinFountainSettings._orderInLayer._value, _coinsRain.gameObject);
					}

					if (cameraLayer.IsNotEmpty())
					{
						HelperMethods.ChangeLayer(_coinsRain.gameObject, cameraLayer);
					}
				}
			}
			else //legacy
			{
				// Without any prefab, the legacy coins fall from above the screen. Each starts at
				// a random x between viewport -0.2 and 1.2, at viewport y 1.5, and drops 2000
				// units over 1 s after a random delay of up to 1 s. The drop restarts endlessly
				// until StopCoins kills the tweens.
				ShowLight();
				Vector3 startPosition = _bigTextCamera.ViewportToWorldPoint(new Vector3(-0.2f, 1.5f, 620));
				Vector3 endPosition = _bigTextCamera.ViewportToWorldPoint(new Vector3(1.2f, 1.5f, 620));


				foreach (BigWinCoin coin in _coins)
				{
					coin.gameObject.SetActive(true);

					coin._t.position = new Vector3(UnityEngine.Random.Range(startPosition.x, endPosition.x),
						UnityEngine.Random.Range(startPosition.y, endPosition.y), startPosition.z);

					Tweener t = HOTween.To(coin._t, 1, new TweenParms().Prop("position", new Vector3(0, -2000, 0), true)
						.Prop("localRotation", new PlugQuaternion(new Vector3(1000, UnityEngine.Random.Range(-720f, 720f), 90),
							EaseType.Linear, true))
						.Delay(UnityEngine.Random.Range(0f, 1f)).Ease(EaseType.Linear).Loops(-1, LoopType.Restart));

					_coinsTweeners.Add(t);

					// Random.Range(0, 4) returns 0 to 3, so only 2 and 3 pass and about half of
					// the coins play their animation.
					if (UnityEngine.Random.Range(0, 4) > 1)
					{
						coin.PlayAnimation(UnityEngine.Random.Range(0f, 4f));
					}
				}
			}
		}
	}

	/// <summary>
	/// On the fountain path, emission is stopped so particles already falling can finish, the
	/// object is given a DelayedDestruction with _delay 5, and the reference is dropped so the next
	/// StartCoins makes a new fountain. On the legacy path, the coins are hidden and their looping
	/// tweens are killed.
	/// </summary>
	public void StopCoins()
	{
		if (_coinsRain != null)
		{
			ParticleSystem[] childrenParticles = _coinsRain.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem particleSys in childrenParticles)
			{
				particleSys.enableEmission = false;
			}

			DelayedDestruction delayed = _coinsRain.GetOrAddComponent<DelayedDestruction>();
			delayed._delay = 5;
			_coinsRain = null;
		}
		else
		{
			foreach (BigWinCoin coin in _coins)
			{
	            coin.gameObject.SetActive(false);
			}

			foreach (Tweener tw in _coinsTweeners)
			{
				tw.Kill();
			}

			_coinsTweeners.Clear();
		}
	}

	private void ShowLight()
	{
		if (_coinsLight != null)
		{
			_coinsLight.enabled = true;
		}
	}

	private void HideLight()
	{
		if (_coinsLight != null)
		{
			_coinsLight.enabled = false;
		}
	}


	private void ShowMessage(TextBoxProxy label, string val)
	{
		label.text = val;
	}

	/// <summary>
	/// Resets the label to "0", kills any unfinished earlier count-up, then tweens
	/// _currentTextAmount from 0 to winAmount with a quadratic ease-in, so the number starts slowly
	/// and speeds up. Each update goes through the throttled CurrentTextUpdate. On completion it
	/// writes the exact amount, runs onComplete, raises OnStopScoreAnimation and shows the collect
	/// button if the skin uses one. Instant mode sets the amount and runs the same callbacks
	/// without a tween.
	/// </summary>
	private void AnimateScore(
		TextBoxProxy label,
		double winAmount,
		float animationTime,
		float delay,
		Action onComplete = null,
		string preText = "",
		bool instant = false)
	{
		_animatedText = label;

		if (_animatedText != null)
		{
			_animatedText.text = "0";
		}

		if (_animatedTextTweener != null && !_animatedTextTweener.isComplete)
		{
			_animatedTextTweener.Kill();
		}

		if (instant == false)
		{
			_currentTextAmount = 0;
			_preText = preText;
			_tournamentPointsGiven = 0;

			_animatedTextTweener = HOTween.To(
				this,
				animationTime,
				new TweenParms()
					.Prop("_currentTextAmount", winAmount)
					.Delay(delay)
					.Ease(EaseType.EaseInQuad)
					.OnStart(() =>
					{
						if (OnStartScoreAnimation != null)
						{
							OnStartScoreAnimation();
						}
					})
					.OnUpdate(CurrentTextUpdate)
					.OnComplete(() =>
					{
						// done
						_currentTextAmount = winAmount;
						if (_animatedText != null)
						{
							_animatedText.text = _preText + _currentTextAmount.ToString("N0");
						}

						_animatedTextTweener = null;
						if (onComplete != null)
						{
							onComplete();
						}

						if (OnStopScoreAnimation != null)
						{
							OnStopScoreAnimation();
						}

						// For _isDorbetorOrCymerio games the fountain stops as soon as the
						// count-up ends rather than when the banner closes.
						if (_gameSettings._isDorbetorOrCymerio)
						{
							StopCoins();
						}

						// The collect button goes to the skin's given position if it has one, else
						// back to the position stored in Awake, and its x is then aligned with the
						// skin.
						if (_collectButton != null && _useCollectButton == true)
						{
							RectTransform rect = _collectButton.transform as RectTransform;
							if (_useCollectButtonPosition)
							{
								rect.anchoredPosition3D = _collectButtonPosition;
							}
							else
							{
								rect.anchoredPosition3D = _originalCollectButtonPosition;
							}

							_collectButton.transform.position = new Vector3(_customBigWinSkin.transform.position.x, _collectButton.transform.position.y, _collectButton.transform.position.z);

							HOTween.To(_collectButton, 0.2f, new TweenParms().Prop("alpha", 1));
						}
					}));
		}
		else
		{
			_currentTextAmount = winAmount;
			CurrentTextUpdate();

			if (onComplete != null)
			{
				onComplete();
			}

			if (OnStopScoreAnimation != null)
			{
				OnStopScoreAnimation();
			}
		}
	}

	/// <summary>
	/// Returns true when no count-up tween is held. Otherwise it forces the tween to its end and
	/// returns false, which CheckInterruption treats as a click spent on finishing the count-up.
	/// </summary>
	private bool ScoreAnimationComplete()
	{
		bool ret = true;
		if (_animatedTextTweener != null)
		{
			_animatedTextTweener.Complete();
			ret = false;
		}
		return ret;
	}
	
	// NOTE: don't let this get called more frequently than 0.001f seconds or else you'll burn yourself off of a fire
	private void CurrentTextUpdate()
	{
		//added delay to slow down the credits cashing
		//this will not effect normal credit spin up as that STARTS immediately, while this starts at 0.2 seconds into spinning
		if (Time.time > _lastUpdateTime + UiManager.instance._creditBalanceCountupDelaySeconds)
		{
			// Writes at most once per _creditBalanceCountupDelaySeconds, so a 0.05 s delay allows
			// about 20 writes a second. N0 rounds to whole numbers with group separators, so
			// 12345.6 shows as 12,346 in an en-US culture.
			if (_animatedText != null)
			{
				_animatedText.text = _preText + _currentTextAmount.ToString("N0");
			}

			_lastUpdateTime = Time.time;
		}
	}

	#region Big Win Custom Banner
	
	/// <summary>
	/// Serializable holder for the banner's scene parts and for the skin object placed under _t.
	/// _instantiatedObject is the current skin or label copy, and ShowCustomBannerCor reads its
	/// skin, title and animator components.
	/// </summary>
	[System.Serializable]
	public class CustomBigWin
	{
		#region Members

		public enum MessageType
		{
			Literal,
			WinAmountCountUp
		}

		public Transform _t = null;
		public TextBoxProxy _text = null;
		public TextBoxProxy _messageBox = null;
		public TextBoxProxy _extraText = null;
		public ParticleSystem[] _fxRays = null;
		public SpriteRenderer _fader = null;

		public SpriteRenderer _customFader = null;

		public TextMessageRotator _textRotator = null;

		/// <summary>
		/// The label shown last; it is hidden before the next label is applied.
		/// </summary>
		private GameObject _currentLabel = null;
		#endregion

		#region Properties

		public Transform _instantiatedObject { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Looks up the label for a wager multiple, applies it, and turns off the text rotator,
		/// which ShowCustomBannerCor turns back on only for literal messages with rotator text.
		/// </summary>
		public BigWinTextSkin.RangedLabel ApplyRangedSkin(CustomBigWin.Message message, BigWinTextSkin skin, double winWager)
		{
			BigWinTextSkin.RangedLabel rSkin = skin.GetRangedLabel(winWager);
			ApplyRangedLabel(message, skin, rSkin); 
			
			if (_textRotator != null)
			{
				_textRotator.enabled = false;
			}

			return rSkin;
		}
		
		public BigWinTextSkin.RangedLabel ApplyRangedFreeSpinsSkin(CustomBigWin.Message message, BigWinTextSkin skin, double winWager)
		{
			BigWinTextSkin.RangedLabel rSkin = skin.GetRangedFreeSpinsLabel(winWager);
			ApplyRangedLabel(message, skin, rSkin); 
			
			if (_textRotator != null)
			{
				_textRotator.enabled = false;
			}

			return rSkin;
		}

		/// <summary>
		/// Hides the previous label, then shows the new one. Generic skins reuse the label object
		/// inside the skin in place, while other skins instantiate a new copy under _t, which
		/// becomes _instantiatedObject; the previous copy is only deactivated. A null label leaves
		/// everything hidden and is returned as it is.
		/// </summary>
		public BigWinTextSkin.RangedLabel ApplyRangedLabel(CustomBigWin.Message message, BigWinTextSkin skin, BigWinTextSkin.RangedLabel rLabel)
		{
			if (_currentLabel != null)
			{
				_currentLabel.SetActive(false);
			}

			if (rLabel != null)
			{
				if (skin._generic)
				{
					rLabel._instantiatedObjectPrefab.gameObject.SetActive(true);
					_currentLabel = rLabel._instantiatedObjectPrefab.gameObject;
				}
				else
				{
					_instantiatedObject = rLabel._instantiatedObjectPrefab.InstantiateAsChild(_t, true);
					_currentLabel = _instantiatedObject.gameObject;
				}

				// For generic skins this activates the skin object made by CreateSkin, since
				// _instantiatedObject is not replaced on that path.
				_instantiatedObject.gameObject.SetActive(true);
			}
            
			return rLabel;
		}

		public void DestroyCurrentSkin()
		{
			if (_instantiatedObject != null)
			{
				GameObject.Destroy(_instantiatedObject.gameObject);
			}
		}

        public BigWinTextSkin CreateSkin(BigWinTextSkin skin)
        {
			_instantiatedObject = skin.transform.InstantiateAsChild(_t, true);
			return _instantiatedObject.GetComponent<BigWinTextSkin>();
        }

		#endregion

		#region Nested classes
		
		/// <summary>
		/// Banner content. The summary constructor makes a count-up of the win, and the string
		/// constructor makes a literal text message. _message1Time and _message2Time default to 3 s
		/// and set how long each text shows in the rotator.
		/// </summary>
		public class Message
		{
			/// <summary>
			/// The source decides the congrats timing (everything except Win and FreeSpinsStart),
			/// the auto-close behaviour, the gem text and whether the coins play.
			/// </summary>
			public enum Source
			{
				Win,
				FreeSpinsStart,
				FreeSpinsSummary,
				BonusGame,
				Tournament,
			}

			public MessageType _messageType;
			public SpinResultSummary _summary;
			public Source _source;
			public string _text;
			public float _message1Time = 3;
			public float _message2Time = 3;
			public bool _freeSpinsSummary;
			public string _rotatorText;
			public bool _fiveInARow;
			public int _bigWinType;

			public Message(SpinResultSummary summary, bool freeSpinsSummary = false, bool fiveInARow = false)
			{
				_messageType = MessageType.WinAmountCountUp;
				_summary = summary;
				_freeSpinsSummary = freeSpinsSummary;
				_fiveInARow = fiveInARow;
			}

			public Message(string text)
			{
				_messageType = MessageType.Literal;
				_text = text;
				_freeSpinsSummary = false;
			}
		}

		#endregion
	}


	#endregion
}
