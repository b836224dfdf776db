/*
 * An error, info and download-progress popup kept in four static slots, one per group of states.
 * ShowDialog reuses the slot's instance or, once WindowManager and GameSettings are ready, opens a
 * new window, retrying after a delay otherwise; SetDialogState then fills the texts and buttons
 * and registers the instance in its slot. Update drives a 30-second progress bar that reveals the
 * buttons and an error text when it fills, hides the tuning-download dialog once the data is
 * ready, and polls the connection every 10 seconds while offline. Hiding is refused until
 * HideImmediately sets _readyToClose, except for Info dialogs, and OnDestroy empties the slot and
 * logs the view time.
 */
using UnityEngine;

public class DownloadingAndErrorDialog : WindowV2
{
	/// <summary>
	/// Seconds before a progress-bar dialog fills its bar and reveals its buttons; Update compares
	/// it against differences of Time.time.
	/// </summary>
	private const float TIMEOUT_TIME = 30;

	public static DownloadingAndErrorDialog instanceSave;
	public static DownloadingAndErrorDialog instanceNoInternet;
	public static DownloadingAndErrorDialog instanceGeneric;
	public static DownloadingAndErrorDialog instanceTuning;

	/// <summary>
	/// Static, so it affects every instance; it stops auto-hiding and connection polling in Update
	/// and is cleared by HideImmediately.
	/// </summary>
	public static bool _testMode;

	/// <summary>
	/// Each state picks a slot in GetInstance and SetInstance and a layout in SetDialogState; None
	/// has no layout and no slot of its own.
	/// </summary>
	public enum DialogState
	{
		None,
		Info,
		GenericErrorTwoButtons,
		GenericError,
		DownloadingTuningData,
		DownloadedSaveReadyToLoad,
		DownloadingSaveReloadAutomatically,
		NoInternet,
	}

	/// <summary>
	/// Time.time when SetDialogState last ran; it feeds the progress bar and the view time of the
	/// closed event.
	/// </summary>
	private float _dialogStartedTime;
	/// <summary>
	/// Next Time.time at which a NoInternet dialog polls the connection; it is 0 until first set,
	/// so the first poll happens on the first shown Update.
	/// </summary>
	private float _nextCheckTime;
	/// <summary>
	/// Set only by HideImmediately; CanHide refuses to hide non-Info dialogs until then.
	/// </summary>
	private bool _readyToClose;
	private DialogState _dialogState;
	private string _internalError;
	/// <summary>
	/// Kept as passed, possibly null, so SetErrorState can show the generic message again after a
	/// timeout.
	/// </summary>
	private string _errorMsg;
	private const string buttonLeftText = "Get Help";
	private const string buttonRightText = "Retry";

	private System.Action _onTwoButtonPressed1;
	private System.Action _onTwoButtonPressed2;
	public System.Action _onOneButtonPressed;
	public TextBoxProxy _title;
	public TextBoxProxy _mainText;
	public GameObject _twoButtons;
	public GameObject _oneButtons;
	public GameObject _allButtons;
	public GameObject _closeButtonX;
	public UnityEngine.UI.Image _progressBar;

	public TextBoxProxy _errorText;
	public TextBoxProxy _oneButtonText;
	public TextBoxProxy _twoButtonText1;
	public TextBoxProxy _twoButtonText2;

	/// <summary>
	/// The two save states share one slot, and Info, both generic error states and anything else,
	/// None included, share the generic slot. The result is null while nothing is registered for
	/// that group.
	/// </summary>
	public static DownloadingAndErrorDialog GetInstance(DialogState dialogState)
	{
		switch (dialogState)
		{
		case DialogState.DownloadedSaveReadyToLoad:
		case DialogState.DownloadingSaveReloadAutomatically:
			return instanceSave;
		case DialogState.NoInternet:
			return instanceNoInternet;
		case DialogState.DownloadingTuningData:
			return instanceTuning;
		case DialogState.Info:
		case DialogState.GenericErrorTwoButtons:
		case DialogState.GenericError:
			return instanceGeneric;
		default:
			return instanceGeneric;
		}
	}

	/// <summary>
	/// Mirrors GetInstance, except that None matches no case and changes nothing.
	/// </summary>
	public static void SetInstance(DialogState dialogState, DownloadingAndErrorDialog instance)
	{
		switch (dialogState)
		{
		case DialogState.DownloadedSaveReadyToLoad:
		case DialogState.DownloadingSaveReloadAutomatically:
			instanceSave = instance;
			break;
		case DialogState.NoInternet:
			instanceNoInternet = instance;
			break;
		case DialogState.DownloadingTuningData:
			instanceTuning = instance;
			break;
		case DialogState.Info:
		case DialogState.GenericErrorTwoButtons:
		case DialogState.GenericError:
			instanceGeneric = instance;
			break;
		}
	}

	public void Awake()
	{
		_dialogState = DialogState.None;
	}

	/// <summary>
	/// Stores the raw message but shows an empty string when it is null.
	/// </summary>
	internal void SetError(string internalError, string errorMsg)
	{
		_internalError = internalError;
		_errorMsg = errorMsg;
		if (errorMsg == null)
		{
			errorMsg = string.Empty;
		}
		_errorText.text = errorMsg;
	}

	/// <summary>
	/// Called once, when the progress bar times out: download and offline states get a fixed
	/// timeout message, generic states show the stored message again, and Info and None leave the
	/// text as it is.
	/// </summary>
	private void SetErrorState()
	{
		switch (_dialogState)
		{
		case DialogState.DownloadingTuningData:
		case DialogState.DownloadedSaveReadyToLoad:
		case DialogState.DownloadingSaveReloadAutomatically:
		case DialogState.NoInternet:
			SetError(_internalError, "Error: Server connection timeout. Please connect to the internet.");
			break;
		case DialogState.GenericErrorTwoButtons:
		case DialogState.GenericError:
			SetError(_internalError, _errorMsg);
			break;
		case DialogState.Info:
			break;
		}
	}

	public static void ShowDialog(DialogState dialogState,
		string internalError,
		System.Action onOneButtonCb = null,
		string oneButtonText = null,
		string genericError = null,
		string customTitle = null,
		bool stillShowTopBar = false,
		bool closeFromBlack = false,
		string twoButtonsText1 = null,
		string twoButtonsText2 = null,
		System.Action onTwoButton1 = null,
		System.Action onTwoButton2 = null)
	{
		DownloadingAndErrorDialog instance = GetInstance(dialogState);
		// With no registered instance a new window must be opened, which needs WindowManager and
		// the footprint's dialog prefab.
		if (instance == null)
		{
			if (WindowManager.instance == null || GameSettings.instance == null || GameSettings.instance._footprint == null)
			{
				FC.Debug.LogWarning("DownloadingAndErrorDialog.ShowDialog: something is null, waiting to show...");
				// Runs ShowDialog again with every argument through Brain's delayed call (delay
				// argument 1), repeating until the managers exist.
				Brain.instance.StartCoroutine(Brain.CallWithDelay(() =>
				{
					FC.Debug.LogWarning("DownloadingAndErrorDialog.ShowDialog: trying to show again...");
					ShowDialog(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, closeFromBlack, twoButtonsText1, twoButtonsText2, onTwoButton1, onTwoButton2);
				}, 1));
				return;
			}

			// The window is set up in the callback once it exists; that SetDialogState call
			// registers it, so later calls for the same group take the else branch.
			WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.downloadingAndError, (window) =>
			{
				var dialog = window.GetComponent<DownloadingAndErrorDialog>();
				dialog.SetDialogState(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, twoButtonsText1, twoButtonsText2, onTwoButton1, onTwoButton2);
			}, BusyBehaviour.ForceShow, 0);
		}
		else
		{
			instance.SetDialogState(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, twoButtonsText1, twoButtonsText2, onTwoButton1, onTwoButton2);
		}
	}

	private void SetDialogState(DialogState dialogState,
		string internalError,
		System.Action onOneButtonCb = null,
		string oneButtonText = null,
		string genericError = null,
		string customTitle = null,
		bool stillShowTopBar = false,
		string twoButtonsText1 = null,
		string twoButtonsText2 = null,
		System.Action onTwoButton1 = null,
		System.Action onTwoButton2 = null)
	{
		// Registering first makes GetInstance return this dialog for its group even while it is
		// still being set up.
		SetInstance(dialogState, this);

		_dialogState = dialogState;
		// Restarts the 30-second progress bar on every state change, a reused instance included.
		_dialogStartedTime = Time.time;
		_internalError = internalError;
		_onOneButtonPressed = onOneButtonCb;
		_onTwoButtonPressed1 = onTwoButton1;
		_onTwoButtonPressed2 = onTwoButton2;
		// Null texts fall back to the default left and right labels.
		_twoButtonText1.text = twoButtonsText1 == null ? buttonLeftText : twoButtonsText1;
		_twoButtonText2.text = twoButtonsText2 == null ? buttonRightText : twoButtonsText2;

		// Everything is hidden first so only the elements each case turns on stay visible; None
		// turns on nothing.
		DisableAll();
		switch (_dialogState)
		{
		case DialogState.DownloadedSaveReadyToLoad:
			_title.text = "Cloud Sync";
			_mainText.text = "We found your existing game on our servers. Press \"OK\" to load your saved game.";
			_oneButtonText.text = "OK";
			_oneButtons.SetActive(true);
			_allButtons.SetActive(true);
			break;
		// The download and offline states show the progress bar and leave _allButtons off, so
		// Update reveals the buttons only after the timeout.
		case DialogState.DownloadingSaveReloadAutomatically:
			_twoButtons.SetActive(true);
			_progressBar.gameObject.SetActive(true);
			_title.text = "Cloud Sync";
			_mainText.text = "Now syncing your game with the Cloud...";
			break;
		case DialogState.DownloadingTuningData:
			_twoButtons.SetActive(true);
			_progressBar.gameObject.SetActive(true);
			_title.text = "Just a moment...";
			_mainText.text = "Downloading Data ...";
			break;
		case DialogState.NoInternet:
			_twoButtons.SetActive(true);
			_progressBar.gameObject.SetActive(true);
			_title.text = "Internet Connection Required";
			_mainText.text = "Cannot connect to server. Please check your internet connection.";
			break;
		case DialogState.GenericError:
			_oneButtons.SetActive(true);
			_allButtons.SetActive(true);
			_title.text = "Error";
			// GenericError and Info show oneButtonText and genericError as given, with no default.
			_oneButtonText.text = oneButtonText;
			_mainText.text = genericError;
			break;
		case DialogState.GenericErrorTwoButtons:
			_allButtons.SetActive(true);
			_twoButtons.SetActive(true);
			_title.text = customTitle ?? string.Empty;
			_mainText.text = genericError;
			break;
		case DialogState.Info:
			_oneButtons.SetActive(true);
			_allButtons.SetActive(true);
			// A null or empty customTitle gives the product title instead.
			_title.text = string.IsNullOrEmpty(customTitle) ? "TWDSlots" : customTitle;
			_oneButtonText.text = oneButtonText;
			_mainText.text = genericError;
			break;
		}

		// While the loading screen exists, the dialog is moved onto an overlay canvas so it draws
		// above it.
		if (LoadingBackgroundController._instance != null)
		{
			SetForViewOnLoadingScreen();
		}

		// The opened event carries the state name and the internal error; OnDestroy sends a
		// matching closed event.
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.show)
				{
					sub1 = TrackingEventSub1.error_dialog,
					sub3 = _dialogState.ToString(),
					sub6 = "opened",
					cnt = 1,
					txt_val = _internalError
				}, true);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Empties the slot for the last state, so the next ShowDialog for that group opens a new
		// window.
		SetInstance(_dialogState, null);
		// Example: shown at Time.time 12.5 and destroyed at 20 gives a view time of 7.5 seconds.
		float viewTime = Time.time - _dialogStartedTime;
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.show)
				{
					sub1 = TrackingEventSub1.error_dialog,
					sub3 = _dialogState.ToString(),
					sub6 = "closed",
					cnt = 1,
					val = viewTime,
					txt_val = _internalError
				}, true);
	}

	private void DisableAll()
	{
		_allButtons.SetActive(false);
		_twoButtons.SetActive(false);
		_oneButtons.SetActive(false);
		_progressBar.gameObject.SetActive(false);
		// _errorText may be unassigned here, so it is checked before clearing.
		if (_errorText != null)
		{
			_errorText.text = string.Empty;
		}
	}

    public void OnPress1Button()
	{
        // Hides before running the callback; this handler and OnAfterHide both null the one-button
        // callback after calling it, so whichever runs first is the one that calls it.
        HideImmediately();

		if (_onOneButtonPressed != null)
		{
			_onOneButtonPressed();
			_onOneButtonPressed = null;
		}
	}

	public void OnPress2Button1()
	{
        // The two-button callbacks run only from these handlers, never from OnAfterHide.
        HideImmediately();

		if (_onTwoButtonPressed1 != null)
		{
			_onTwoButtonPressed1();
			_onTwoButtonPressed1 = null;
		}
	}

	public void OnPress2Button2()
	{
        HideImmediately();

		if (_onTwoButtonPressed2 != null)
		{
			_onTwoButtonPressed2();
			_onTwoButtonPressed2 = null;
		}
	}

	private void Update()
	{
		// Nothing ticks while the window is not shown, so the timeout and the polling pause.
		if (!_isShown)
		{
			return;
		}

		if (_progressBar.gameObject.activeInHierarchy)
		{
			// Example: 15 seconds in gives fillAmount 0.5; at 30 or more the buttons are revealed,
			// the bar is hidden and the error text is set, and since _allButtons is then active
			// this runs only once.
			float dialogShownTime = Time.time - _dialogStartedTime;
			_progressBar.fillAmount = dialogShownTime / TIMEOUT_TIME;
			if (!_allButtons.activeInHierarchy && dialogShownTime >= TIMEOUT_TIME)
			{
				_allButtons.SetActive(true);
				_progressBar.gameObject.SetActive(false);
				SetErrorState();
			}
		}

		// Test mode still runs the timeout above but skips the auto-hide and the polling below.
		if (_testMode)
		{
			return;
		}

		// The tuning dialog closes itself once tuning and tournament data are loaded and, when
		// server spins are used, spins exist for the theme.
		if (_dialogState == DialogState.DownloadingTuningData && TuningDataManager.instance._tuningDataDownloaded && TournamentDataManager._dataLoaded)
		{
			if (!ServerSpinsManager.UseServerSpins || ServerSpinsManager.HasSpinsForTheme)
			{
                HideImmediately();
			}
		}

        if (_dialogState == DialogState.NoInternet)
        {
            if (Time.time >= _nextCheckTime)
            {
                // Re-registers on each poll so the NoInternet slot points at this dialog, then
                // asks RemoteSaves to check the connection and schedules the next check 10 seconds
                // later.
                SetInstance(_dialogState, this);
                RemoteSaves.instance.CheckConnection(null);
                _nextCheckTime = Time.time + 10;
            }
        }
	}

	public void SetTestMode()
	{
		_testMode = true;
	}

    public void HideImmediately()
	{
		// The flag must be set before TryHide so CanHide allows the hide; test mode is cleared
		// afterwards.
		_readyToClose = true;
		TryHide(ignoreButtonBlock: false);
		_testMode = false;
	}

	protected override void OnAfterHide()
	{
		// Runs the pending one-button callback on any hide, not only on a button press.
		if (_onOneButtonPressed != null)
		{
			_onOneButtonPressed();
			_onOneButtonPressed = null;
		}
	}

	protected override bool CanHide()
	{
		// For the "Info" type dialogs, because we can show it from anywhere :(
		if (_dialogState == DialogState.Info)
		{
			return true;
		}

		return _readyToClose;
	}

	private void SetForViewOnLoadingScreen()
	{
		var canvas = _root.GetComponent<Canvas>();

		// A screen-space overlay with sorting order 400 renders above other canvases with a lower
		// order.
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		canvas.sortingOrder = 400;

		transform.localPosition = new Vector3(0, 0, -400);

		// Hides the close button and sets the next check to float.MaxValue, which stops NoInternet
		// polling while on the loading screen.
		_closeButtonX.SetActive(false);
		_nextCheckTime = float.MaxValue;

		var scaler = _root.GetComponent<UnityEngine.UI.CanvasScaler>();
		// Scales against a 1024x768 reference, matching height only (matchWidthOrHeight 1).
		scaler.referenceResolution = new Vector2(1024, 768);
		scaler.screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
		scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
		scaler.matchWidthOrHeight = 1;
		scaler.referencePixelsPerUnit = 100;
		scaler.enabled = true;
	}
}
