/*
 * Shows a purchase card for the next VIP subscription tier inside whichever WindowV2 contains it.
 * Awake scans the levels from the top for the highest subscribed tier and initialises with the
 * tier above it, or with the first tier when none is subscribed. SubscribeClicked routes the
 * purchase by window type: IAPScreenV2 and PromoV2 buy directly, while any other window opens the
 * VIP purchase popup and hides itself on success. InfoClick builds the info pop-up once and
 * reshows it later, and OnDestroy removes it together with the panel.
 */
using DG.Tweening;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class VipSubscriptionPromoPanel : MonoBehaviour
{
	[Header("Subscription Data")]
	public Image _bannerImage;
	public Image _subMachineImage;

	public TextBoxProxy _subTitle;
	public TextBoxProxy _machineText;
	public TextBoxProxy _dailyCoinsText;
	public TextBoxProxy _monthlyVipText;
	public TextBoxProxy _bonusAmountText;
	public TextBoxProxy _priceText;
	
	public GameObject _availableRoot;
	public GameObject _comingSoonRoot;
 
	public Transform _spinnerPos;

	public VipSubscriptionInfoPopUp _popUpPrefab;

	private PromoInfo.ComboInfo _subData;

	private VipLevelInfo _vipInfo;
	private WindowV2 _window;
	private VipSubscriptionInfoPopUp _infoPopUp;

	private void Awake()
	{
		var allInfos = Brain.instance._vipManagerModel._vipLevels;
		
		// determine next vip level to let user get
		var lastIndexSubscribedTo = -1;
		// e.g. with subscriptions for tiers 0 and 2, the scan stops at 2 and Init gets tier 3.
		for (int i = allInfos.Length - 1; i >= 0; i--)
		{
			if (allInfos[i]._subscriptionSku.IsNotEmpty() && SubscriptionManager.HasSubscriptionForSku(allInfos[i]._subscriptionSku))
			{
				lastIndexSubscribedTo = i;
				break;
			}
		}

		var window = GetComponentInParent<WindowV2>();
		Init(window, allInfos[lastIndexSubscribedTo + 1]);
	}

	public void Init(WindowV2 window, VipLevelInfo vipLevel)
	{
		this._vipInfo = vipLevel;
		var vipSettings = vipLevel.GetSettings();
		this._window = window;

		if (_subMachineImage != null)
		{
			_subMachineImage.sprite = vipSettings._unlockedMachineSprite;
		}

		if (_subTitle != null)
		{
			_subTitle.text = string.Format(" VIP {0} Subscription", vipLevel._name);
		}

		if (_bannerImage != null)
		{
			_bannerImage.sprite = vipSettings._bannerLarge;
		}

		if (vipLevel._subscriptionSku.IsNotEmpty())
		{
			_subData = SubscriptionManager.GetDataForSku(vipLevel._subscriptionSku);
		}

		// A tier with no sku, or with no data for its sku, shows the coming-soon root instead of
		// the offer.
		if (_subData == null)
		{
			_availableRoot.SetActive(false);
			_comingSoonRoot.SetActive(true);
		}
		else
		{

			_availableRoot.SetActive(true);
			_comingSoonRoot.SetActive(false);

			var pkg = _subData.GetIAPPackageData();

			if (_machineText != null)
			{
				_machineText.text = string.Format("VIP {0} Machine!", vipLevel._name);
			}

			if (_dailyCoinsText != null)
			{
				_dailyCoinsText.text = pkg.FinalCoinAmount().ToString("N0");
			}

			if (_monthlyVipText != null)
			{
				_monthlyVipText.text = pkg.GetFinalVIPPointsAmount().ToString("N0");
			}

			if (_bonusAmountText != null)
			{
				// e.g. a bonus of 20 shows as "20%".
				_bonusAmountText.text = string.Format("{0}%", _subData._bonusPercent);
			}

			if (_priceText != null)
			{
				_priceText.text = string.Format("Only {0} per month", IapManager.instance.GetPriceForSku(pkg.sku));
			}

		}
	}

	public void SubscribeClicked()
	{
		var iapWindow = _window as IAPScreenV2;
		if (iapWindow != null)
		{
			iapWindow.DoSubcriptionPurchase(_subData.GetIAPPackageData(), _spinnerPos.position);
			return;
		}

		var promoWindow = _window as PromoV2;
		if (promoWindow != null)
		{
			promoWindow.DoPurchase(null, _subData);
			return;
		}

		// Reached only when the window is neither IAPScreenV2 nor PromoV2.
		var pkg = _subData.GetIAPPackageData();

		var trackingEvent = new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.coin_store)
		{
			store = "StoreSubscriptionPanel",
			promo = "StoreSubscriptionPanel",
			interaction = "purchase",
			sku = pkg.baseSku,
			usd = pkg.dollarPrice,
			mmpName = "IAP"
		};

		UiManager.instance.ShowVipPurchasePopup(_vipInfo, _subData, trackingEvent,
			delegate(bool purchaseSuccess)
		{
			if (purchaseSuccess)
			{
				_window.TryHide();
			}
			else
			{
				if (promoWindow != null)
				{
					promoWindow.AddPurchaseCallbacks();
				}
				if (iapWindow != null)
				{
					iapWindow.AddPurchaseCallbacks();
				}
			}
		});
	}

	public void InfoClick()
	{
		if (_infoPopUp == null)
		{
			// Created without a parent and initialised only once; later clicks just reactivate it,
			// because VipSubscriptionInfoPopUp.Hide deactivates it rather than destroying it.
			_infoPopUp = Instantiate(_popUpPrefab).GetComponent<VipSubscriptionInfoPopUp>();
			_infoPopUp.Init(_vipInfo);
		}
		else
		{
			_infoPopUp.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The pop-up is not a child of this panel, so it is destroyed here explicitly.
	/// </summary>
	private void OnDestroy()
	{
		if (_infoPopUp != null)
		{
			Destroy(_infoPopUp.gameObject);
		}
	}
}
