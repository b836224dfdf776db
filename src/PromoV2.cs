/*
 * Promo window that takes an in-app purchase from a combo button through to reward granting. Init
 * stores the promo, initializes every DynamicPromoText beneath the window and registers IAP
 * callbacks, which OnBeforeHide removes. OnAfterShow records when the promo was seen and sends
 * view events. DoPurchase blocks the buttons, stores the combo and package, and starts the store
 * purchase. PurchaseComplete checks the returned sku, then PurchaseCompleteCor grants rewards,
 * unblocks and hides, while PurchaseError only unblocks. RefreshPurchaseDataCallback resumes an
 * owed or unconsumed purchase through the same DoPurchase path once the window is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using FC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class PromoV2 : WindowV2
{
    /// <summary>
    /// Sends completed purchases to the VIP reward flow instead of the regular credit grant.
    /// </summary>
    public bool _vipFlow;

    public DateTime _showTime { get; private set; }
    public PromoInfo _info { get; private set; }
	
	public TextBoxProxy _eventDuration;
	public LoyaltyPanel _loyaltyPanel;
	public VipPanel _vipPanel;
	
	string _refer;
	GameObject _spinner;
	PromoInfo.ComboInfo _purchaseCombo;
	IapPackageData _purchaseData;
	DownloadRequest _downloadRequest;
	Transform _spinnerRoot;

	/// <summary>
	/// One-shot flag: the next DoPurchase buys without consuming and then clears it.
	/// </summary>
	internal static bool _unconsumedPurchase;

	public void Init(PromoInfo info, DownloadRequest request, string refer)
	{
		_info = info;
		_refer = refer;
		_downloadRequest = request;
		_info.SetPromoActiveTimes();
		SetupDynamicTexts(transform);
		SetEventDurationText();
		
		var isVipSpin = false;
		if (!isVipSpin || !info.HasSubscriptionSku())
		{
			// RefreshPurchaseDataCallback, registered here, is where owed or unconsumed skus of
			// this promo's combos are picked up.
			IapManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
			IapManager.instance.RefreshPurchaseData();
		}
	}

	void SetupDynamicTexts(Transform root)
	{
		// Depth-first over the whole hierarchy, inactive children included, so every text gets the
		// window overload and its _promo.
		var dpt = root.GetComponent<DynamicPromoText>();
		if (dpt != null)
		{
			dpt.Init(this);
		}

		for (int i = 0; i < root.childCount; i++)
		{
			SetupDynamicTexts(root.GetChild(i));
		}
	}

	void SetEventDurationText()
	{
		if (_eventDuration != null)
		{
			// Cleared first so the box stays empty unless the promo has an EventTimer action.
			_eventDuration.text = string.Empty;
			if (_info.HasActionType(PromoAction.ActionType.EventTimer))
			{
				// Example: a local start of 5 March 14:30 renders as "March 05 (14:30)".
				var startString = _info._startDateUTC.ToLocalTime().ToString("MMMM dd '('HH':'mm')'");
				var endString = _info._endDateUTC.ToLocalTime().ToString("MMMM dd '('HH':'mm')'");
				_eventDuration.text = "Event period: " + startString + " - " + endString;
			}
		}
	}

	protected override void OnBeforeShow()
	{
	}

	protected override void OnAfterShow()
	{
		_showTime = ServerTimeManager.instance.GetServerTimeUtcNow();

		var log = PersistedDataLog.GetLog();
		if (log != null)
		{
			if(log.promoSeenTimes == null)
			{
				// Created on first use when the log has none.
				log.promoSeenTimes = new Dictionary<string, DateTime>();
			}

			if(_info != null)
			{
				// Keyed by view id, so a repeat view overwrites the earlier time.
				log.promoSeenTimes[_info.GetViewId()] = _showTime;
			}
			else
			{
				FC.Debug.LogError("Promo info is null");
			}
		}
		else
		{
			FC.Debug.LogError("PersistedDataLog is null");
		}

		var promoEvent = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.promo);
		promoEvent.promo = _info._id;
		promoEvent.asset_bundle = _info._url;
		promoEvent.segment = _info._segmentName;
		promoEvent.interaction = "view";
		promoEvent.refer = _refer;
		promoEvent.val = 1;
		promoEvent.sub3 = _info._tokenName;
		promoEvent.sub4 = _info._tokenState;
		promoEvent.sub5 = _info._tokenName2;
		promoEvent.sub6 = _info._tokenState2;

		TrackingEngine.UploadEvent(promoEvent);

		// Coin store promos send a second view event that carries the store name.
		if (_info._promoType == PromoInfo.PromoType.CoinStore)
		{
			promoEvent = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.coin_store);
			promoEvent.promo = _info._id;
			promoEvent.asset_bundle = _info._url;
			promoEvent.store = _info._coinStoreName;
			promoEvent.segment = _info._segmentName;
			promoEvent.interaction = "view";
			promoEvent.val = 1;
			promoEvent.refer = _refer;

			TrackingEngine.UploadEvent(promoEvent);

		}
	}

	protected override void OnBeforeHide()
	{
		// Falls back to the global window-close sound when the window has none set.
		if (_hideSound == null || _hideSound._audioClip == null)
		{
			_hideSound = AudioPlayer.instance._globalAudio._windowClose;
		}

		// Mirrors the AddCallbacks in Init, so a hidden window receives no purchase callbacks.
		IapManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
	}

	protected override void OnAfterHide()
	{
		if (_downloadRequest != null)
		{
			_downloadRequest.DoneWithAssetBundle(DownloadRequestSource.PromoShow);
		}
	}

	public void DoPurchase(DynamicPromoText dpt, PromoInfo.ComboInfo combo)
	{
		if (combo == null)
		{
			FC.Debug.LogError("PromoV2.DoPurchase Error: null combo info");
			return;
		}

		_purchaseCombo = combo;
		_purchaseData = combo.GetIAPPackageData();

		if (dpt != null)
		{
			// With a null dpt, as when PurchaseAfterShow finds no matching text, no loyalty star
			// is attached and the previous spinner root is kept.
			_purchaseData._loyaltyStar = dpt.GetStar();
			_spinnerRoot = dpt._spinnerRoot;
		}

		var trackingEvent = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.promo);
		trackingEvent.store = _info._promoType.ToString();
		trackingEvent.promo = _info._id;
		trackingEvent.asset_bundle = _info._url;
		trackingEvent.segment = _info._segmentName;
		trackingEvent.refer = _refer;
		
		// This click event carries the combo's sku; the second one below carries the package's
		// baseSku.
		trackingEvent.sku = combo._sku;
		trackingEvent.secs = (float) _showTime.Subtract(DateTime.UtcNow).TotalSeconds;
		trackingEvent.interaction = "click";
		trackingEvent.val = 1;
		trackingEvent.sub3 = _info._tokenName;
		trackingEvent.sub4 = _info._tokenState;
		trackingEvent.sub5 = _info._tokenName2;
		trackingEvent.sub6 = _info._tokenState2;

		TrackingEngine.UploadEvent(trackingEvent);

		// The block stays until PurchaseCompleteCor or PurchaseError removes it.
		AddButtonBlock("Start purchase flow for sku " + _purchaseData.sku);

		if (_unconsumedPurchase)
		{
			// This branch shows no spinner and sends no second click event.
			IapManager.instance.PurchaseWithoutConsume(_purchaseData.sku);
			FC.Debug.Log("added sku as unconsumed: " + _purchaseData.sku);
			_unconsumedPurchase = false;
		}
		else
		{
			FC.Debug.Log("Promo: PurchaseIAPPackage: " + _purchaseData.sku);

			trackingEvent = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.promo);
			trackingEvent.store = _info._promoType.ToString();
			trackingEvent.promo = _info._id;
			trackingEvent.asset_bundle = _info._url;
			trackingEvent.segment = _info._segmentName;
			trackingEvent.refer = _refer;
			trackingEvent.sku = _purchaseData.baseSku;
			trackingEvent.secs = (float) _showTime.Subtract(DateTime.UtcNow).TotalSeconds;
			trackingEvent.interaction = "click";
			trackingEvent.val = 1;
			trackingEvent.sub3 = _info._tokenName;
			trackingEvent.sub4 = _info._tokenState;
			trackingEvent.sub5 = _info._tokenName2;
			trackingEvent.sub6 = _info._tokenState2;

			TrackingEngine.UploadEvent(trackingEvent);

			ShowSpinner();
			// The spinner comes first, then the store call with the purchase event built from this
			// package.
			IapManager.instance.Purchase(_purchaseData, GetTrackingEvent(combo, _purchaseData));
		}
	}

	public void AddPurchaseCallbacks()
	{
		IapManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
	}

	public void RemovePurchaseCallbacks()
	{
		IapManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
	}

	public TrackingEvent GetTrackingEvent(PromoInfo.ComboInfo combo, IapPackageData packageData)
	{
		// Coins and VIP points come from the package's final amounts, while gems, keys and
		// experience come from the combo. All are cast to ulong for the event.
		double coins = packageData.FinalCoinAmount();
		float vipExp = packageData.GetFinalVIPPointsAmount();
		var e = new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.promo)
		{
			promo = _info._id,
			asset_bundle = _info._url,
			store = _info._promoType.ToString(),
			segment = _info._segmentName,
			refer = _refer,
			interaction = "purchase",
			sku = packageData.baseSku,
			usd = packageData.dollarPrice,
			coin_source = (ulong) coins,
			gem_source = (ulong) combo._gemAmount,
			key_source = (ulong) combo._keyAmount,
			exp_source = (ulong) combo._expAmount,
			vip_exp_source = (ulong)vipExp,
			secs = (float)_showTime.Subtract(DateTime.UtcNow).TotalSeconds,
			val = 1,
			sub3 = _info._tokenName,
			sub4 = _info._tokenState,
			sub5 = _info._tokenName2,
			sub6 = _info._tokenState2,
			mmpName = "IAP"
		};

		return e;
	}

	void PurchaseComplete(GenericStoreProduct product)
	{
		var sku = product.productId;
		// Without stored package data the completion is handled as an error, which unblocks the
		// buttons and hides the spinner.
		if (_purchaseData == null)
		{
			string msg = "PromoV2: purchase complete but we cant find a package for this sku. " + sku;
			FC.Debug.LogError(msg);
			PurchaseError(msg);
			return;
		}

		// An empty or different sku is rejected the same way, so only the sku that DoPurchase
		// started is credited.
		if (string.IsNullOrEmpty(sku) || sku != _purchaseData.sku)
		{
			string msg = string.Format("PromoV2: purchased sku ({0}) doesn't match what we expected ({1}).", sku, _purchaseData.sku);
			FC.Debug.LogWarning(msg);
			PurchaseError(msg);
			return;
		}

		FC.Debug.LogFormat("PromoV2.PurchaseComplete: Adding unverified sku ({0}) and giving credits. orderId={1}", sku, product.orderId);

		// The coin amount is written onto the product before it is recorded as an unverified
		// purchase.
		product.coins = _purchaseData.FinalCoinAmount();
		IapManager.instance.AddPurchasedSkuUnverified(product);
		
		StartCoroutine(PurchaseCompleteCor());
	}

	IEnumerator PurchaseCompleteCor()
	{
		// Skus containing "sub" skip both reward branches and go straight to unblocking and
		// hiding.
		if (_purchaseCombo._sku.Contains("sub"))
		{
        }
		else if (_vipFlow)
		{
			Brain.instance._vipManagerModel.PromoPurchase();
			UiManager.instance.ShowVipPromoReward();
		}
		else
		{
			var purchaseResult = GiveCreditsForPurchase(_purchaseData);

			if (_vipPanel != null)
			{
				_vipPanel.SetUpVipArea(true);
			}

			// The post-purchase screen waits until the loyalty panel finishes animating the star.
			if (_purchaseData._loyaltyStar != null)
			{
				_loyaltyPanel.Animate(_purchaseData._loyaltyStar);
				while(_loyaltyPanel._animating)
				{
					yield return null;
				}
			}

			UiManager.instance.ShowIAPPostPurchase(purchaseResult);
		}
		
		// Every branch ends here, which removes the block added by DoPurchase and closes the
		// window.
		RemoveButtonBlock("Purchase Complete");
		TryHide();
	}

	public PurchaseResult GiveCreditsForPurchase(IapPackageData package)
	{
		// Coins and gems come from the package. Keys, experience and combo actions come from
		// _purchaseCombo, which only DoPurchase sets, so they are skipped when no purchase has
		// started.
		double amount = package.FinalCoinAmount();
		Brain.instance._credits.AddCredits(amount, false, CreditBalanceModel.Giver.Other);
		Brain.instance._gems.AddCredits(package.gemAmount, false, CreditBalanceModel.Giver.Other);

		var combo = _purchaseCombo;
		if (combo != null)
		{
			if(combo._keyAmount > 0)
			{
				Brain.instance._keyManager.AddKeys(combo._keyAmount);
			}

			if (combo._expAmount > 0)
			{
				Brain.instance._xp.AddExperienceRaw(combo._expAmount);
			}
			combo.TriggerActions(this, _info, false);
		}

		package.GrantCards();

		_info.HandlePurchased();

		if (amount > 0 && RegularWinMessages.instance != null)
		{
			RegularWinMessages.instance.ShowWinAmount(amount);
		}

		if (package.loyaltyStars > 0)
		{
			var data = DataPersister.instance._data;
			// The sum is cast back to ObscuredInt so the stored field keeps the anti-cheat type.
			data.loyaltyStars = (ObscuredInt) (data.loyaltyStars + package.loyaltyStars);
		}

		if (package.diceGameRolls > 0)
		{
			DiceGameManager.GetSave().AddRolls(package.diceGameRolls, "purchase");
		}
		
		if (package.fuel > 0)
		{
			HeroCollectDataCollector.instance._pdObject.ModFuel(package.fuel);
		}

		// VIP points use the package's final amount through AddPointsNoMult, and its return value
		// goes into the result for the post-purchase screen.
		var newPoints = Brain.instance._vipManagerModel.AddPointsNoMult(package.GetFinalVIPPointsAmount(), TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow(false), true);
		return new PurchaseResult()
		{
			_vipPoints = newPoints,
			_coinsAmount = amount,
			_package = package
		};
	}

	void PurchaseError(string msg)
	{
		// The block is removed before the destroyed-object check, so it is lifted even when the
		// window is gone.
		RemoveButtonBlock("Purchase Error");

		if (gameObject == null)
			return;

        if (ConsoleLog.instance != null)
        {
            FC.Debug.Log("Promo.PurchaseError: " + msg);
        }
		HideSpinner();
	}

	void RefreshPurchaseDataCallback()
	{
		if (gameObject == null)
			return;

		if (_info == null)
			return;

		if (_info._comboInfo == null)
			return;

		for (var i = 0; i < _info._comboInfo.Length; i++)
		{
			var combo = _info._comboInfo[i];
			if(combo == null || string.IsNullOrEmpty(combo._sku))
			{
				continue;
			}

			string sku = combo._sku;

			// Only the first combo with an owed or unconsumed sku is resumed per refresh.
			if (IapManager.instance.HasOwedSku(sku) || IapManager.instance.HasUnconsumedSku(sku))
			{
				StartCoroutine(PurchaseAfterShow(sku, combo));
				break;
			}
		}
	}

	IEnumerator PurchaseAfterShow(string sku, PromoInfo.ComboInfo combo)
	{
		AddButtonBlock("Start PurchaseAfterShow");

		// Waits until the window is shown, so the message and the purchase appear over it.
		while (!_isShown)
		{
			yield return null;
		}

		FC.Debug.Log("Promo: found owed or unconsumed sku: " + sku);
		Brain.instance.ShowGenericInfoMessage("There was an error with your last purchase. We've given you your coins.", null, "OK", "TWDSlots");

		DynamicPromoText dpt = null;
		// Inactive texts are included, so the matching combo's spinner root and star can still be
		// found.
		foreach (var t in transform.GetComponentsInChildren<DynamicPromoText>(true))
		{
			if (sku == t.GetSku())
			{
				dpt = t;
				break;
			}
		}
		
		DoPurchase(dpt, combo);
		
		// DoPurchase adds its own block, so removing this one leaves the purchase block in place.
		RemoveButtonBlock("PurchaseAfterShow Complete");
	}

	void ShowSpinner()
	{
		// The spinner anchor falls back from the stored root to the selected button's price box,
		// then to the selected object, then to the window itself.
		var root = _spinnerRoot;
		if (root == null)
		{
			var go = EventSystem.current.currentSelectedGameObject;
			if (go != null)
			{
				var dpt = go.GetComponentInParent<DynamicPromoText>();
				if (dpt != null && dpt._price != null)
				{
					root = dpt._price.transform;
				}
				else
				{
					root = go.transform;
				}
			}
			else
			{
				root = transform;
			}
		}


		// The spinner is given a condition that turns true once IsBlocked returns false.
		UiManager.instance.CreateSpinner(root, () => {return !IsBlocked();});
	}

	void HideSpinner()
	{
		if (_spinner != null)
		{
			Destroy(_spinner.gameObject);
			_spinner = null;
		}
	}
}
