using System.Collections;
using DG.Tweening;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingBackgroundController : MonoBehaviour
{
	public static LoadingBackgroundController _instance;
	public GameObject _dontDestroyOnLoad;
	public GameObject _black;
	public GameObject _logo;
	public CanvasGroup _fadeCanvasGroup;
	public Image _logoImage;
	public CanvasGroup _buttonsCanvasGroup;
	public RectTransform _sliderRoot;
	public float _fadeTime = 0.5f;
	private Slider _progressBar;
	private const int _levelToLoad = 1;
	public float _logoHeightPhone = 831f;
	public float _logoHeightTablet = 512f;
	public float _spineLogoScaleTablet = 0.7f;
	private const float MIN_LOADING_VAL = 0.055f;
	public TextBoxProxy _loadingMessage;
	private AsyncOperation _asyncOp;
	private bool _fadingBg;
	private Coroutine _connectToFb;
	public float _calculatedTotalLoadingTime;

	private Coroutine _mainLoadingBarCor;
	private Coroutine textCor;
	
	/// <summary>
	/// Calls compile away unless MANUAL_PROGRESS_BAR is defined. The method writes only while llt
	/// &lt;= 0, i.e. when the timed bar is not driving the slider.
	/// </summary>
	[System.Diagnostics.Conditional("MANUAL_PROGRESS_BAR")]
	public static void SetProgress(float progress)
	{
		if (_instance._progressBar != null && DataPersister.instance != null && DataPersister.instance._log != null && DataPersister.instance._log.llt <= 0f)
		{
			_instance._progressBar.value = System.Math.Max(MIN_LOADING_VAL, progress);
		}
	}

	public void LoadingComplete()
	{
		DownloadManager.instance.DownloadTheme(UiManager.GetFirstTheme(), DownloadRequestSource.ThemeSelector, null, 0);
		PromoManager.DownloadStartingPromos();

		// A user who is not logged in gets the Facebook button and a full bar (1.5 is clamped to
		// the slider maximum). Everyone else fades straight out.
		if (_buttonsCanvasGroup != null && !SocialNetworkFacebook._loggedIn)
		{
			_buttonsCanvasGroup.gameObject.SetActive(true);
			if (_progressBar != null)
			{
				_progressBar.value = 1.5f;
			}
			_buttonsCanvasGroup.DOFade(1f, 0.3f);
		}
		else
		{
			FadeBackground();
		}
	}

	public void FacebookButtonClick()
	{
		ConnectToFB("loading screen");
	}

	private void ConnectToFB(string descr)
	{
		if (_buttonsCanvasGroup != null)
		{
			_buttonsCanvasGroup.interactable = false;
		}

		// Restarting replaces any pending attempt, so repeated clicks cannot start two logins.
		if (_connectToFb != null)
		{
			StopCoroutine(_connectToFb);
		}

		_connectToFb = StartCoroutine(ConnectToFbCor(descr));
	}

	private IEnumerator ConnectToFbCor(string descr)
	{
		// Login waits for tuning data, for UiManager and for the newest save to be fetched.
		while (TuningDataManager._data == null || UiManager.instance == null || UiManager.instance._getNewestSave)
		{
			yield return null;
		}

		if (!SocialNetworkFacebook._loggedIn)
		{
			FC.Debug.Log("connecting to FB from loading screen");
			SocialNetworkFacebook.FacebookLogin(OnFacebookConnected, OnFacebookError, false);
			var events = new TrackingEvent(TrackingEventCategory.channel)
			{
				sub1 = TrackingEventSub1.fb_connect,
				sub2 = TrackingEventSub2.button,
				sub4 = descr,
				sub6 = "click",
				cnt = 1,
			};
			TrackingEngine.UploadEvent(events, true);
		}
		else
		{
			FadeBackground();
		}
	}

	public void OnFacebookError(string error)
	{
		if (_buttonsCanvasGroup != null)
		{
			// Buttons are re-enabled so the user can try again.
			_buttonsCanvasGroup.interactable = true;
		}
	}

	public void OnFacebookConnected(string firstName, string id)
	{
		FadeBackground();
	}

	public void FadeBackground()
	{
		// FadeBackground is reached from LoadingComplete, the Facebook callbacks and LogoAnimator.
		// Only the first call starts the fade.
		if (_fadingBg)
		{
			return;
		}
		_fadingBg = true;
		StartCoroutine(FadeBackgroundCoroutine());
	}

	private void Awake()
	{
		// The black cover stays on until AwakeCor has waited its frames.
		FCUtils.SafeSetStatus(_black, true);
		_instance = this;
		Brain._lbcAwakeTime = Time.realtimeSinceStartup;
		Brain._origScreenWidth = Screen.width;
		Brain._origScreenHeight = Screen.height;
		if (_buttonsCanvasGroup != null)
		{
			_buttonsCanvasGroup.gameObject.SetActive(false);
		}
		AsynchronousLoadingManager.ManageSingleton();
		StartCoroutine(AwakeCor());
	}

	private IEnumerator AwakeCor()
	{
		yield return null;
		Brain.SetDevicePerfState(false, true, true);
		yield return null;
		yield return null;
		FCUtils.SafeSetStatus(_black, false);
		GameObjectLoadingRequest gameSettingsLoadingRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad("game-settings", true, null, null, true);
		// These loops yield only if a request is still loading when the call returns.
		while (gameSettingsLoadingRequest._loading)
		{
			yield return null;
		}
		GameSettings gameSettings = GameSettings.instance;
		if (gameSettings._footprint.progressLoadingBar.IsNotEmpty())
		{
			GameObjectLoadingRequest loadingBarRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad(gameSettings._footprint.progressLoadingBar, true, delegate(GameObject loadingBarGo)
			{
				if (loadingBarGo != null)
				{
					_progressBar = loadingBarGo.GetComponent<Slider>();
				}
			}, null, true);
			while (loadingBarRequest._loading)
			{
				yield return null;
			}
			if (_progressBar != null)
			{
				// worldPositionStays is false, so the slider takes on the layout of _sliderRoot.
				_progressBar.transform.SetParent(_sliderRoot, false);
			}
		}
		GameObjectLoadingRequest audioPlayerRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad("AudioPlayer", true, null, null, true);
		while (audioPlayerRequest._loading)
		{
			yield return null;
		}
		// This must run before the persister exists, because OnDataLoaded reads
		// _calculatedTotalLoadingTime.
		CalculateAndSetTotalLoadingTime();
		new DataPersister();
		DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
        DeltaDNA.DDNA.Instance.StartSDK();

        // Admin users report to the Adjust sandbox and everyone else to production.
        com.adjust.sdk.AdjustEnvironment env = DataPersister.IsAdmin ? com.adjust.sdk.AdjustEnvironment.Sandbox : com.adjust.sdk.AdjustEnvironment.Production;
		FC.Debug.Log("loading: adjust. env=" + env);

        com.adjust.sdk.AdjustConfig adjustConfig = new com.adjust.sdk.AdjustConfig("YOUR_ADJUST_APP_TOKEN", env);
        adjustConfig.setAppSecret(0, 0, 0, 0, 0);
        adjustConfig.setAttributionChangedDelegate(FCAttribution.instance.AdjustAttributionCallback, "Adjust");
        com.adjust.sdk.Adjust.start(adjustConfig);

        // The ID arrives asynchronously. AdvertisingId stays null until the callback runs.
        AdjustExtension.FetchAdvertisingId(); 

		float aspectRatio = (float)Screen.width / (float)Screen.height;
		bool wideScreen = false;
		if (aspectRatio >= Brain.ASPECT_RATIO_FOR_WIDESCREEN)
		{
			wideScreen = true;
		}

		// This object and _dontDestroyOnLoad survive the level 1 load, so the fade can finish in
		// the next scene.
		DontDestroyOnLoad(this);
		DontDestroyOnLoad(_dontDestroyOnLoad);

		yield return new WaitForEndOfFrame();
		_asyncOp = Application.LoadLevelAsync(1);
		yield return _asyncOp;
	}

	private IEnumerator FadeBackgroundCoroutine()
	{
		if (_buttonsCanvasGroup != null)
		{
			_buttonsCanvasGroup.interactable = false;
		}
		if (_progressBar != null)
		{
			// The timed fill is stopped so it does not fight the final 0.25 s ease to maxValue.
			StopCoroutine(_mainLoadingBarCor);
			float currentDuration = 0f;
			float endDuration = 0.25f;
			float lerpMin = _progressBar.value;
			float lerpMax = _progressBar.maxValue;
			while (currentDuration <= endDuration)
			{
				_progressBar.value = Mathf.Lerp(lerpMin, lerpMax, currentDuration / endDuration);
				currentDuration += Time.deltaTime;
				yield return null;
			}
			_progressBar.value = lerpMax;
		}
		if (_fadeCanvasGroup != null)
		{
			float fade = 1f;
			while (_fadeCanvasGroup.alpha > 0f)
			{
				// Alpha falls by 1/_fadeTime per second. Example: 0.5 s gives 2 per second, so the
				// fade is gone after about half a second.
				fade -= 1f / _fadeTime * Time.deltaTime;
				_fadeCanvasGroup.alpha = fade;
				yield return null;
			}
		}
		_logoImage = null;
		if (_connectToFb != null)
		{
			StopCoroutine(_connectToFb);
		}
		
		// Destroy takes effect at the end of the frame, so the next line still runs.
		Destroy(gameObject);
		UiManager.instance.PlayGameLoadedAnimations();
	}

	private void CalculateAndSetTotalLoadingTime()
	{
		float ms = Time.realtimeSinceStartup;
		
		// Estimated total time is startup time scaled by 3.4271. Example: 2 s so far gives about
		// 6.85 s.
		_calculatedTotalLoadingTime = ms * 3.4271f;
	}

    private void OnDestroy()
	{
		if (_connectToFb != null)
		{
			StopCoroutine(_connectToFb);
			_connectToFb = null;
		}
		if (DataPersister.instance != null)
		{
			// Unregistering stops the persister from calling back into a destroyed object.
			DataPersister.instance.RemoveOnDataLoadedCallback(OnDataLoaded);
		}
	}

	private void OnDataLoaded(PersistedData data)
	{
		_mainLoadingBarCor = StartCoroutine(MainLoadingBarCor());
	}

	private IEnumerator MainLoadingBarCor()
	{
		if (_progressBar != null)
		{	PersistedDataLog log = DataPersister.instance._log;
			// An llt of 0 means no value is stored, so the estimate is written into the log.
			if (log.llt == 0f)
			{
				log.llt = _calculatedTotalLoadingTime;
			}
			FC.Debug.Log("CalculatedLoadingTime: " + log.llt.ToString("N2"));
			while (true)
			{
				if (log.llt > 0f)
				{
					float maxValue = (_buttonsCanvasGroup != null) ? 1f : 0.9f;
					// Fill is Time.time/llt, capped at 1 and scaled to 100% with buttons or 90%
					// without, with a floor of 0.055. Example: llt 6.85, Time.time 3.4, no buttons
					// gives about 0.45 of maxValue. Time.time counts from game start.
					_progressBar.value = Mathf.Max(MIN_LOADING_VAL, Mathf.Min(1f, Time.time / log.llt) * (_progressBar.maxValue * maxValue));
				}
				yield return null;
			}
		}
	}

	internal void SetWaitingOnFirstSave(bool status)
	{
		if (status)
		{
			FCUtils.SafeSetStatus(_loadingMessage, true);
			textCor = StartCoroutine(SetWaitingOnFirstSaveCor());
		}
		else
		{
			FCUtils.SafeSetStatus(_loadingMessage, false);
			if (textCor != null)
			{
				StopCoroutine(textCor);
			}
		}
	}

	private IEnumerator SetWaitingOnFirstSaveCor()
	{
		string msg = "Downloading Data";
		string[] msgs = new string[]
		{
			msg,
			msg + ".",
			msg + "..",
			msg + "..."
		};
		while (true)
		{
			// Cycles from zero to three dots every 0.5 s, so one full cycle takes 2 s.
			for (int i = 0; i <= 3; i++)
			{
				_loadingMessage.text = msgs[i];
				yield return new WaitForSeconds(0.5f);
			}
		}
	}
}
