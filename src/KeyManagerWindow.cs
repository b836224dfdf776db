/*
 * Shows the full-screen dialog for unlocking a slot-machine theme, either as a key-count view or
 * as a locked view that sells an unlock SKU. Callers pick the view with SetFromPrefab or
 * SetLocked, which also set the theme icon. BeforeShow subscribes to the purchase manager's
 * callbacks and BeforeClose unsubscribes them. Pressing unlock starts DoPurchase, and the outcome
 * arrives later through PurchaseComplete or PurchaseError. The _doingPurchase flag links those
 * steps, blocks a second purchase, and keeps Advance returning true until a callback clears it.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public class KeyManagerWindow : FullScreenWindow
{
	public Action<KeyManagerWindow> OnBuy;
	public Action<KeyManagerWindow> OnUnlock;
	public Action<KeyManagerWindow> OnBeforeDestroy;

	/// <summary>
	/// Set by DoPurchase and cleared by every exit path of the two purchase callbacks, so at most
	/// one store purchase is in flight per window.
	/// </summary>
	private bool _doingPurchase = false;

	// button skus
	public const string UNLOCK_SKU_199 = "unlock1_99";
	public const string UNLOCK_SKU_299 = "unlock2_99";
	public const string UNLOCK_SKU_499 = "unlock4_99";

	public GameObject _unlockButton;

	public Canvas _canvas;

	public RectTransform _panelMain;

	public Transform _themeIconRoot;
	public Transform _unlockedPanel;
	public TextBoxProxy _keyCountText;

	// key image in toolbar
	public Transform _smallKeyT;

	public Transform _lockedPanel;
	public TextBoxProxy _lockedTitle;

	public GameObject _spinner;

	public GameObject[] _debugObjects;

	/// <summary>
	/// False until Start runs and again after BuyOnClick, so button handlers ignore clicks before
	/// the window is ready and after a buy has begun.
	/// </summary>
	private bool _active = false;
	/// <summary>
	/// Once a buy has started, CloseButtonOnClick does nothing, so the close button can't hide the
	/// window during the buy animation; AnimationIsCompleted closes it instead.
	/// </summary>
	private bool _animating = false;

	// We extract some parts of the prefab into variables, for easy access
	// Instantiate
	private Transform _iconInstance;
	// Asset
	public string _themeId;
	public UnityEngine.Object _sender; // tile new

	/// <summary>
	/// Points to the most recently awakened window; nothing in this class clears it on destroy.
	/// </summary>
	public static KeyManagerWindow instance = null;

	private AudioSource _unlockMusic;

	public TextBoxProxy _unlockButtonText;

	public TextBoxProxy _descriptionText;

	private string _currentSku;
	private float _currentSkuPrice;
	private float _currentSkuVipPoints;

	/// <summary>
	/// Set only when a refresh finds an owed or unconsumed unlock SKU; PurchaseComplete then grants
	/// keys instead of unlocking the theme.
	/// </summary>
	private string _pendingSku;

	public override void Awake()
	{
		// We start at scale zero since we animate from that
		transform.localScale = Vector3.zero;

		instance = this;

		base.Awake();

		if (_canvas != null)
		{
			_canvas.worldCamera = CameraLocator.instance._ui;
		}
	}

	public override void Start()
	{
		base.Start();

		// We early skip the loading state
		DoneLoading();

		_active = true;

		foreach(GameObject debugObject in _debugObjects)
		{
			debugObject.SetActive(false);
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		if (_unlockMusic != null)
		{
			AudioPlayer.instance.FadeAudioSource(_unlockMusic, 1.0f, 0.0f, 0.0f, false, true, false);
			_unlockMusic = null;
		}

		if (OnBeforeDestroy != null)
		{
			OnBeforeDestroy(this);
		}
	}

	/// <summary>
	/// Returns true whenever a purchase is outstanding, on top of whatever the base class reports.
	/// </summary>
	override protected bool Advance()
	{
		return base.Advance() || _doingPurchase;
	}

	override protected void BeforeShow()
	{
		base.BeforeShow();

		AudioPlayer.instance.PlaySoundEffect(
			AudioPlayer.instance._globalAudio._unlockPopUp,
			0.0f,
			1.0f,
			null,
			null,
			0.0f,
			1.0f,
			0.0f,
			null,
			AudioPlayer.SoundGroup.Important,
			0.0f,
			false);

		AudioPlayer.instance.PlaySoundEffect(
			AudioPlayer.instance._globalAudio._unlockMusic,
			0.0f,
			1.0f,
			(AudioSource aSrc) => {
				// Kept so OnDestroy can fade this music source out; it stays null if the player
				// never hands back a source.
				_unlockMusic = aSrc;
			},
			null,
			0.0f,
			1.0f,
			0.0f,
			null,
			AudioPlayer.SoundGroup.Important,
			0.0f,
			false);

		// These subscriptions are paired with RemoveCallbacks in BeforeClose, so the store calls
		// back only while the window is open.
		IapManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.unlock_machine)
		{
			interaction = "view",
			tournament = TournamentDataManager.instance.IsTournamentLiveOnTheme(_themeId)? "tournament" : string.Empty,
			sku = _currentSku,
			machine = _themeId,
			val = 1
		}, true);

		//keep the key manager as visible
		LobbyTopBar.instance.MoveKeyManagerToTop();
	}

	public override void CloseButtonOnClick()
	{
		if (!_animating)
		{
			LobbyTopBar.instance.RestoreKeyManager();
			Hide();
		}
	}

	public void BuyOnClick()
	{
		if (!_active) return;

		if (OnBuy != null)
		{
			OnBuy(this);
		}

		_active = false;
		_animating = true;
	}

	public void DebugUnlockOnClick()
	{
		if (!_active) return;

		if (OnUnlock != null)
		{
			OnUnlock(this);
		}

		Hide();
	}

	public void AnimationIsCompleted()
	{
		LobbyTopBar.instance.RestoreKeyManager();

		Hide();
	}

	public void SetFromPrefab(int keyCount, ThemeSelectorCard lobbyCard)
	{
		// show unlocked panel
		if (_unlockedPanel != null)
		{
			_unlockedPanel.gameObject.SetActive(true);
		}

		if (_lockedPanel != null)
		{
			_lockedPanel.gameObject.SetActive(false);
		}

		SetIcon(lobbyCard);

		if (_keyCountText != null)
		{
			_keyCountText.text = keyCount.ToString();
		}
	}

	public void SetLocked(int keyCount, ThemeSelectorCard lobbyCard, string title, string description = "")
	{
		// show locked panel
		if (_lockedPanel != null)
		{
			_lockedPanel.gameObject.SetActive(true);
		}

		if (_unlockedPanel != null)
		{
			_unlockedPanel.gameObject.SetActive(false);
		}

		SetIcon(lobbyCard);
		
		if (_lockedTitle != null)
		{
			_lockedTitle.text = title;
		}

		// The SKU chosen here is reused by the tracking events, DoPurchase and the match check in
		// PurchaseComplete, so SetLocked must run before a purchase starts.
		_currentSku = GetSkuForKeys(keyCount);
		_currentSkuPrice = IapManager.instance.GetUsdPriceForSku(_currentSku);
		_currentSkuVipPoints = IapManager.instance.GetVipPointsForSku(Brain.instance, _currentSku);
		// The store's localized price string is preferred; if no price is listed for the SKU, the
		// label falls back to the USD price from the manager.
		if (IapManager.instance != null && IapManager.instance._skuPrices != null && IapManager.instance._skuPrices.ContainsKey(_currentSku))
		{
			_unlockButtonText.text = "Unlock for " + IapManager.instance._skuPrices[_currentSku];
		}
		else
		{
			_unlockButtonText.text = "Unlock for $" + _currentSkuPrice;
		}

		// An empty description leaves the prefab's existing text unchanged.
		if (_descriptionText != null && description != String.Empty)
			_descriptionText.text = description;
	}

	public void HideKeys()
	{
	}

	/// <summary>
	/// Two keys map to unlock1_99, three to unlock2_99, and every other count, including 0, 4 or 5,
	/// maps to unlock4_99.
	/// </summary>
	string GetSkuForKeys(int keyCount)
	{
		return keyCount == 2 ? UNLOCK_SKU_199 :
				keyCount == 3 ? UNLOCK_SKU_299 :
				UNLOCK_SKU_499;
	}

	/// <summary>
	/// Maps the other way, and any unrecognized SKU gives 5 keys. So a keyCount of 4 maps to
	/// unlock4_99, which maps back to 5 keys.
	/// </summary>
	int GetKeysForSku(string sku)
	{
		return sku == UNLOCK_SKU_199 ? 2 :
				sku == UNLOCK_SKU_299 ? 3 :
				5;
	}

	/// <summary>
	/// Any earlier icon is destroyed first, so calling this again replaces the icon and never
	/// stacks two. A card without its own unlock prefab falls back to a Resources asset named from
	/// _themeId.
	/// </summary>
	void SetIcon(ThemeSelectorCard lobbyCard)
	{
		if (_iconInstance != null)
		{
			Destroy(_iconInstance.gameObject);
		}

		// Load the prefab
		GameObject prefab = null;

		if (lobbyCard._unlockPrefab != null)
		{
			prefab = lobbyCard._unlockPrefab;
		}
		else
		{
			prefab = Resources.Load("lobbycard-" + _themeId + "-unlock") as GameObject;
		}

		if (prefab != null)
		{
			_iconInstance = FCUtils.InstantiateAsChild(prefab.transform, _themeIconRoot, true);

			// set unique id for symbol masking #AIZ114
			var symMask = _iconInstance.GetComponentInChildren<FCSymbolMask>();
			if (symMask != null)
			{
				symMask.SetUniqueId(127, 127);
			}

			var renderers = _iconInstance.GetComponentsInChildren<Renderer>();

			// Moves every renderer onto the canvas's sorting layer so the icon draws at the
			// dialog's depth.
			foreach (var renderer in renderers)
			{
				renderer.sortingLayerName = _canvas.sortingLayerName;
			}
		}
	}


	public void UnlockButtonPressed(Button button)
	{
		// Disabling the button stops repeat taps at the UI level, and DoPurchase's own guard
		// covers any other caller.
		button.interactable = false;
		StartCoroutine(DoPurchase());
	}

	protected override void BeforeClose()
	{
		LobbyTopBar.instance.RestoreKeyManager();

		IapManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
	}

	private void ShowSpinner(bool status)
	{
		if (_spinner != null)
		{
			_spinner.gameObject.SetActive(status);
		}
	}

	private IEnumerator DoPurchase()
	{
		// A purchase is already outstanding, so a second coroutine ends at once.
		if (_doingPurchase)
		{
			yield break;
		}

		ShowSpinner(true);

		_doingPurchase = true;

		// Waits one frame after showing the spinner before the tracking upload and the purchase
		// call.
		yield return true;

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.unlock_machine)
		{
			interaction = "click",
			machine = _themeId,
			val = 1,
			tournament = TournamentDataManager.instance.IsTournamentLiveOnTheme(_themeId)? "tournament" : string.Empty,
			sku = _currentSku,
			secs = Time.time - _windowOpenTime
		}, true);

		IapManager.instance.Purchase(new PurchaseRequest(_currentSku, TreasurePrizeType.None, 0), GetTrackingEvent());
	}

	private TrackingEvent GetTrackingEvent()
	{
		TrackingEvent trackingEvent = new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.unlock_machine)
		{
			store = "key_manager",
			sku = _currentSku,
			usd = (double)_currentSkuPrice,
			interaction = "purchase",
			tournament = TournamentDataManager.instance.IsTournamentLiveOnTheme(_themeId) ? "tournament" : string.Empty,
			vip_exp_source = (ulong)(_currentSkuVipPoints * Brain.instance._vipManagerModel.GetCurrentVipPointMultiplier()),
			secs = Time.time - _windowOpenTime,
			refer = "key_manager",
			mmpName = "IAP"
		};

		return trackingEvent;
	}

	private void RefreshPurchaseDataCallback()
	{
		// Checked in this order, the first SKU that is owed or unconsumed becomes _pendingSku and
		// triggers a purchase flow; later SKUs wait for a later refresh.
		string[] skus = new string[] { UNLOCK_SKU_199, UNLOCK_SKU_299, UNLOCK_SKU_499 };
		foreach (string sku in skus)
		{
			if (IapManager.instance.HasOwedSku(sku)
				|| IapManager.instance.HasUnconsumedSku(sku))
			{
				ZENLANIX.Debug.Log("KeyManagerWindow: found owed or unconsumed sku: " + sku);
				_pendingSku = sku;
				UnlockButtonPressed(null);
				break;
			}
		}
	}

	#region Purchase Callbacks

	private void PurchaseError(string msg)
	{
		// Unity's overloaded equality makes a destroyed window compare equal to null, so a late
		// callback after destruction does nothing.
		if (this == null)
		{
			return;
		}

		_doingPurchase = false;

		if (gameObject == null)
		{
			return;
		}

		// While the window is hidden or changing state, the flag is cleared but the spinner and
		// coroutines are left alone.
		if (!_shown
			|| _inStateTransition)
		{
			return;
		}

		if (ConsoleLog.instance != null)
		{
			ZENLANIX.Debug.Log("PurchaseError");
			ZENLANIX.Debug.Log(msg);
		}

		ShowSpinner(false);

		StopAllCoroutines();
	}

	private void PurchaseComplete(GenericStoreProduct product)
	{
		string productId = product.productId;

		// Ignores completions this window did not start, such as those for other dialogs'
		// purchases.
		if (!_doingPurchase)
		{
			return;
		}

		if (StringExtensions.IsNotEmpty(_pendingSku)
			&& productId != _pendingSku)
		{
			_doingPurchase = false;
			return;
		}
		else if (StringExtensions.IsEmpty(_currentSku)
			|| productId != _currentSku)
		{
			_doingPurchase = false;
			return;
		}

		// If the window closed during the purchase, the product is logged as a user error and
		// handed to the pending-SKU dialog instead of being granted here.
		if (!_shown
		    || _inStateTransition)
		{
			string sMsg = "KeyManagerWindow: purchase success but our window is closed.";
			RemoteSaves.instance.UploadUserError("IAP", sMsg);
			_doingPurchase = false;

			IapManager.instance.ShowPendingSkuDialog(productId, true);

			return;
		}

		ShowSpinner(false);

		StopAllCoroutines();

		// Records the product before granting anything, so the grant branches below run only after
		// the purchase is registered.
		IapManager.instance.AddPurchasedSkuUnverified(product);

		if (StringExtensions.IsNotEmpty(_pendingSku)
			&& productId == _pendingSku)
		{
			ZENLANIX.Debug.Log("KeyManagerWindow.PurchaseComplete: pending sku so granting keys");
			Brain.instance.ShowGenericInfoMessage("There was an error with your last purchase. We've gifted you keys to unlock a machine of your choice.", null);
			Brain.instance._keyManager.AddKeys(GetKeysForSku(productId), true);
		}
		else
		{
			ZENLANIX.Debug.Log("KeyManagerWindow.PurchaseComplete: unlocking machine");
			Brain.instance._keyManager.UnlockTheme(_themeId, null, true);
			Brain.instance._vipManagerModel.AddPointsAndApplyMult(_currentSkuVipPoints, TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow(false), true);
			UiManager.instance.EnterThemeDelayed(_sender as UITileNew);
		}
		_doingPurchase = false;

		Hide();
	}
	#endregion // Purchase Callbacks

	/// <summary>
	/// Always true, so this window reports that it has its own pending-SKU message.
	/// </summary>
	public override bool HasCustomPendingSkuMessage()
	{
		return true;
	}
}
