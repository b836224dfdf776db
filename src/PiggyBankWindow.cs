/*
 * Shows the piggy-bank purchase window and carries a purchase from click to coin grant.
 * OnBeforeShow registers purchase callbacks with IapManager and fills the texts from the model,
 * and OnBeforeHide removes those callbacks. PurchaseToBreakPiggyBank starts DoPurchase, which sets
 * _doingPurchase, blocks hiding through CanHide, and requests the store purchase; PurchaseSuccess
 * or PurchaseError then clears the flag. Static helpers compare the bank's coin value with its
 * price, and other views use them to decide whether to highlight the bank.
 */
using ZENLANIX;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = ZENLANIX.Debug;

public class PiggyBankWindow : WindowV2
{
	[SerializeField] public TextBoxProxy _valueText;
	[SerializeField] public GameObject _valueRoot;
	[SerializeField] public TextBoxProxy _coinText;
	[SerializeField] public TextBoxProxy _vipPointsText;
	[SerializeField] public bool _useInlineGraphics;
	[SerializeField] public TextBoxProxy _breakOpenForSkuText;
	[SerializeField] public bool _breakTextIsPriceOnly;
	[SerializeField] public Transform _piggyImage;

	[SerializeField] public ParticleSystem _coinParticleSystem;
	[SerializeField] public float _waitTimeForIdleAnim;
	[SerializeField] public float _piggyAnimTime;
	[SerializeField] public float _piggyShakeStrength;
	[SerializeField] public float _piggyShakeElasticity;
	[SerializeField] public int _piggyShakeVibrato;

	[SerializeField] public GameObject _purchaseSpinner;

	public static bool _cancelShowingCoinstore;
	public static bool _triedShowingPiggyBankBeforeIapScreen;
	/// <summary>
	/// Set in Start to the most recently started window.
	/// </summary>
	public static PiggyBankWindow instance;

	PiggyBankModel _model;
	bool _doingPurchase;
	string _currentSku;
	bool _showingValue;

	public void Start()
	{
		instance = this;
	}

	protected override void OnBeforeShow()
	{
		base.OnBeforeShow();
		IapManager.instance.AddCallbacks(PurchaseSuccess, PurchaseError, CheckForUnconsumedPurchases);
		_model = Brain.instance._piggyBankModel;
		SetUpUi();
	}

	protected override void OnAfterHide()
	{
		base.OnAfterHide();
		HelperMethods.CallAfterDelay(UiManager.instance.DoneWithPiggyBank, 0.2f);
	}

	public void SetUpUi()
	{
		_currentSku = _model.CurrentPurchaseSku;
		string price = IapManager.instance.GetPriceForSku(_currentSku);
		_coinText.text = "<sprite=0>" + _model.PiggyBankCoinTotal.ToString("N0");
		_vipPointsText.text = "" + _model.CurrentVipPointsForPurchase.ToString("N0");
		// When the store returns no localized price, the text falls back to the model's dollar
		// value with a dollar sign.
		_breakOpenForSkuText.text = string.Format("CRACK NOW FOR ONLY {0}!", price.IsNotEmpty() ? price : "$" + _model.CurrentDollarValue);


		int val;
		_showingValue = IsValueGreaterThanPrice(out val);
		if (_valueText != null)
		{
			if (_showingValue)
			{
				_valueText.text = "$" + val + " value!";
			}
			else
			{
				// Hides the whole value group when one is assigned, otherwise only the text.
				if (_valueRoot != null)
					_valueRoot.SetActive(false);
				else
					_valueText.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Returns false with val 0 while the model is missing, tuning data is still needed, or billing
	/// is unsupported. Otherwise val is the coins' value, and the price is the dollar string parsed
	/// with the invariant culture, optionally multiplied by the out-of-coins multiplier. Example:
	/// 4.99 with multiplier 2 gives 9.98, so val 11 passes and val 10 fails, because val must
	/// exceed price plus 1.
	/// </summary>
	public static bool IsValueGreaterThanPrice(out int val, bool checkOOCMultiplier = false)
	{
		val = 0;
		PiggyBankModel piggyBankModel = Brain.instance._piggyBankModel;
		if (piggyBankModel == null)
		{
			Debug.LogError("Piggy bank model is null.");
			return false;
		}

		if (piggyBankModel.ShouldGetTuningData())
			return false;

		if (!IapManager.instance._billingSupported)
			return false;

		// value based on coins in the piggy bank
		val = piggyBankModel.CalculateCoinValue();

		float price = checkOOCMultiplier ? float.Parse(piggyBankModel.CurrentDollarValue, System.Globalization.CultureInfo.InvariantCulture) * piggyBankModel.CurrentOocMultiplier : float.Parse(piggyBankModel.CurrentDollarValue, System.Globalization.CultureInfo.InvariantCulture);

		// floating point values are sometimes off by an epsilon, so give it a little extra on the lower side.
		if (val > price + 1)
			return true;

		return false;
	}

	public static bool IsValueGreaterThanPrice(bool checkOOCMultiplier = false)
	{
		int val;
		return IsValueGreaterThanPrice(out val, checkOOCMultiplier);
	}

	public static bool ShouldShowPiggyBankOnCreditButtonClick()
	{
		// Dorbetor and Cymerio have a totally different out of coins game mode so ignore piggy bank there
		if (GameSettings.instance._isDorbetorOrCymerio) {
			return false;
		}
		// SlotMachine.instance can be null here if it is during transitioning to a new game.
		if (SlotMachine.instance == null || SlotMachine.instance._themeConfig == null) {
			return false;
		}
		// True only when the balance cannot pay for a spin and the bank is worth highlighting.
		return !SlotMachine.instance._model.CanPayForSpin() && ShouldHighlightPiggyBank();
	}

	public static bool ShouldHighlightPiggyBank(bool fromOoc = false)
	{
		PiggyBankModel piggyBankModel = Brain.instance._piggyBankModel;
		if (piggyBankModel == null || !piggyBankModel.IsPiggyBankDataReady)
			return false;

		// For out-of-coins checks with that logic on, paying players are excluded unless the model
		// allows the logic for payers.
		if (piggyBankModel.UseOocLogic && fromOoc && !piggyBankModel.UseOOCLogicForPayers && Brain.instance.IsPayer())
		{
			return false;
		}

		// only show for this player if the value is great than the price. this logic is different
		// than the standard show/hide logic (becase differenent themes use different logic).
		if (IsValueGreaterThanPrice(true))
		{
			return true;
		}

		return false;
	}

	protected override void OnAfterShow()
	{
		base.OnAfterShow();
		// The idle shake runs only when the value label is shown, and StopAllCoroutines ends it on
		// purchase success or error.
		if (_showingValue && !GameSettings.instance._isDorbetorOrCymerio)
		{
			StartCoroutine(PlayPiggyIdleAnimation());
		}

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.piggy_bank)
		{
			interaction = "view/open",
			sku = _currentSku,
		});

		IapManager.instance.RefreshPurchaseData();
	}

	IEnumerator PlayPiggyIdleAnimation()
	{
		while (true)
		{
			_piggyImage.DOPunchRotation(new Vector3(0, 0, _piggyShakeStrength), _piggyAnimTime, _piggyShakeVibrato, _piggyShakeElasticity);

			_coinParticleSystem.time = 0;
			_coinParticleSystem.Play();

			yield return new WaitForSeconds(_waitTimeForIdleAnim);
		}
	}

	protected override bool CanHide()
	{
		return !_doingPurchase;
	}

	public void PurchaseToBreakPiggyBank()
	{
		StartCoroutine(DoPurchase());
	}

	IEnumerator DoPurchase()
	{
		// A second click while a purchase is in progress is ignored.
		if (_doingPurchase)
		{
			yield break;
		}

		_doingPurchase = true;

		// Yielding a plain value delays the rest by one frame.
		yield return 1;

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.piggy_bank)
		{
			interaction = "click",
			sku = _currentSku,
		});

		IapManager.instance.Purchase(new PurchaseRequest(_currentSku), GetTrackingEvent(_currentSku));

		FCUtils.SafeSetStatus(_purchaseSpinner, true);
	}

	TrackingEvent GetTrackingEvent(string sku)
	{
		return new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.piggy_bank)
		{
			interaction = "purchase",
			sku = _currentSku,
			usd = float.Parse(_model.CurrentDollarValue, System.Globalization.CultureInfo.InvariantCulture),
			vip_exp_source = (ulong)_model.CurrentVipPointsForPurchase,
			coin_source = (ulong)_model.PiggyBankCoinTotal,
			secs = Time.time - _windowOpenTime,
		};
	}

	private void PurchaseSuccess(GenericStoreProduct product)
	{
		string sku = product.productId;
		// Ignores callbacks for other SKUs, and callbacks that arrive when this window started no
		// purchase.
		if (_currentSku.IsEmpty() || _currentSku != sku)
		{
			return;
		}

		if (!_doingPurchase)
		{
			return;
		}

		if (!_isShown)
		{
			// in this case, the transaction will stay the platform's purchase queue and will happen the next
			// time the app is opened (and the purchase is valid and hasn't been consumed yet)
			string err = "PiggyBankWindow: purchase success but our window is closed. " + _isShown;
			RemoteSaves.instance.UploadUserError("IAP", err, true); // = always log bc we've had people who have this bug and it's been un resolvable for us
			_doingPurchase = false;
			IapManager.instance.ShowPendingSkuDialog(sku);
			return;
		}

		// Stops the idle animation and any purchase coroutine still pending.
		StopAllCoroutines();

		Debug.Log("PiggyBankWindow.PurchaseComplete: granting coins");

		// record how much we're spending this for tracking data
		double usd = _model.PiggyBankCoinTotal;
		float vipPoints = _model.CurrentVipPointsForPurchase;

		_model.PiggyBankPurchased();

		product.coins = usd; // pass the coins through so it gets added when verified
		IapManager.instance.AddPurchasedSkuUnverified(product);

		Brain.instance._vipManagerModel.AddPointsNoMult(vipPoints, TrackingEventSub2.purchase,
			ServerTimeManager.instance.GetServerTimeUtcNow());

		// play sound and particle
		if (GameSettings.instance._isClassic)
		{
			SpewManager.instance.LoopCoinAudio(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH * 19f);
		}
		else
		{
			FCSoundClip clip = AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount);
			if (clip._audioClip != null)
			{
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount));
			}
		}

		// Classic games also pass one-seventeenth of the coin total as the last argument; other
		// games pass 0.
		Brain.instance._credits.AddCredits(usd, false, CreditBalanceModel.Giver.Other, GameSettings.instance._isClassic ? _model.PiggyBankCoinTotal / 17 : 0);

		UiManager.instance.ShowIAPPostPurchase(usd, vipPoints, null);

		// Cleared before hiding so that CanHide lets TryHide close the window.
		_doingPurchase = false;

		DataPersister.instance.SaveToServer(true, true, false);

		_cancelShowingCoinstore = true;
		TryHide(false);
	}

	private void PurchaseError(string errorMessage)
	{
		// Catches a destroyed Unity object whose callback is still registered.
		if (this == null)
			return;

		// Cleared before the visibility check so a later purchase can start even when the window
		// is closed.
		_doingPurchase = false;

		if (gameObject == null || !_isShown)
			return;

		if (ConsoleLog.instance != null)
		{
			Debug.Log("PurchaseError");
			Debug.Log(errorMessage);
		}

		StopAllCoroutines();
	}

	void CheckForUnconsumedPurchases()
	{
		// Only the first owed or unconsumed SKU in the tuned list is handled: it becomes
		// _currentSku and runs the normal purchase flow.
		List<string> skuHolder = TuningDataManager._data._piggyBankSkus;
		if (skuHolder != null)
		{
			int skuCount = skuHolder.Count;
			for (int i = 0; i < skuCount; ++i)
			{
				string sku = skuHolder[i];
				if (IapManager.instance.HasOwedSku(sku) || IapManager.instance.HasUnconsumedSku(sku))
				{
					Debug.Log("PiggyBankWindow: found owed or unconsumed sku: " + sku);
					Brain.instance.ShowGenericInfoMessage("There was an error with your last purchase. We've given you your Piggy Bank coins.");
					_currentSku = sku;
					PurchaseToBreakPiggyBank();

					break;
				}
			}
		}
	}

	protected override void OnBeforeHide()
	{
		base.OnBeforeHide();

		// Removes the same three callbacks added in OnBeforeShow, so a hidden window stops
		// reacting to purchases.
		IapManager.instance.RemoveCallbacks(PurchaseSuccess, PurchaseError, CheckForUnconsumedPurchases);
	}
}
