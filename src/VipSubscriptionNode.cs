/*
 * Fills one VIP tier card for VipSubscriptionWindow. Init paints the assets and bonus texts, looks
 * up the tier's subscription data, picks a State and enables the matching entry of _stateRoots.
 * SubscribeClicked then acts on that State: a locked tier shows a tooltip and an unlocked one
 * hands the purchase to the window. InfoClicked passes the tier to the window.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VipSubscriptionNode : MonoBehaviour
{
	/// <summary>
	/// The values index _stateRoots by their order, so that array needs at least four roots ordered
	/// ComingSoon, Locked, Unlocked, Active.
	/// </summary>
	private enum State
	{
		ComingSoon,
		Locked,
		Unlocked,
		Active
	}

	public bool _reColorAssets = true;

	public bool _useSubBanner = true;

	public Image _singleBgImage;

	public Image _bgLeft;

	public Image _bgRight;

	public Transform _spinnerRoot;

	[Header("Level Data")]
	public Image _badge;

	public TextBoxProxy _titleText;

	public TextBoxProxy _bonusCoinText;

	public TextBoxProxy _bonusVipText;

	public TextBoxProxy _dailyBonusText;

	public TextBoxProxy _unlockText;

	public TextBoxProxy _heroCollectBonus;

	public TextBoxProxy _pushNotifText;

	public TextBoxProxy _supplyRunText;

	public TextBoxProxy _StoreGiftText;

	public TextBoxProxy _vipPointLevelUpMultiplier;

	public TextBoxProxy _vipRequiredText;

	[Header("Subscription Data")]
	public Image _subBannerLeft;

	public Image _subBannerRight;

	public Image _subMachineImage;

	public TextBoxProxy _subTitle;

	public TextBoxProxy _machineText;

	public TextBoxProxy _dailyCointsText;

	public TextBoxProxy _monthlyVipText;

	public TextBoxProxy _priceText;

	public TextBoxProxy[] _infoTextsToColor;

	public GameObject[] _stateRoots;

	public GameObject _infoRoot;

	public GameObject _infoButtonRoot;

	/// <summary>
	/// Set only at the end of Init, and the click handlers read it, so Init must run before any
	/// click.
	/// </summary>
	public VipLevelInfo _vipLevel { get; private set; }

	private State _state;

	private PromoInfo.ComboInfo _subData;

	private VipSubscriptionWindow _window;

	public void Init(VipSubscriptionWindow window, VipLevelInfo vipLevel, VipSubscriptionWindow.VipLevelAssets assets)
	{
		// All state roots are switched off first, so after a repeat Init only the newly chosen one
		// stays active.
		foreach (var go in _stateRoots)
		{
			go.SetActive(false);
		}

		var vipSettings = vipLevel.GetSettings();
		var currentLevel = Brain.instance._vipManagerModel.GetCurrentLevel();
		_window = window;

		// A single background takes priority; the split pair is used only when both halves are
		// assigned.
		if (_singleBgImage != null)
		{
			_singleBgImage.sprite = assets._bgImage;
		}
		else if (_bgLeft != null && _bgRight != null)
		{
			_bgLeft.sprite = assets._bgImage;
			_bgRight.sprite = assets._bgImage;
		}

		if (_reColorAssets)
		{
			_machineText.color = assets._machineTextFaceColor;

			foreach (var info in _infoTextsToColor)
			{
				info.color = assets._infoTextFaceColor;
			}
		}

		if (_badge != null)
		{
			_badge.sprite = vipSettings._badge;
		}

		if (_titleText != null)
		{
			_titleText.text = vipLevel._name;
		}

		// Unlike the badge, title and unlock texts, these eight fields are not null-checked, so
		// each must be assigned.
		_bonusCoinText.text = "+" + vipLevel.GetCoinMultiplierText();
		_bonusVipText.text = "+" + vipLevel.GetVipMultiplierText();
		_dailyBonusText.text = "+" + vipLevel.GetDailyBonusMultiplierText();
		_pushNotifText.text = "+" + vipLevel.GetPushNotifMultiplierText();
		_supplyRunText.text = "+" + vipLevel.GetSupplyRunMultiplierText();
		_StoreGiftText.text = "+" + vipLevel.GetStoreGiftMultiplierText();
		_vipPointLevelUpMultiplier.text = "+" + vipLevel.GetVIPPointMultiplierText();
		_heroCollectBonus.text = "+" + vipLevel.GetHeroCollectMultiplierText();

		if (_unlockText != null)
		{
			_unlockText.text = string.Format("Unlocks VIP {0} Subscription", vipLevel._name);
		}

		if (_useSubBanner)
		{
			_subBannerLeft.sprite = vipSettings._bannerSmall;
			_subBannerRight.sprite = vipSettings._bannerSmall;
			_subTitle.text = string.Format("{0} Subscription", vipLevel._name);
		}

		// _subData is cleared first, so a tier without a sku never keeps the data from an
		// earlier Init on the same node.
		_subData = null;
		if (vipLevel._subscriptionSku.IsNotEmpty())
		{
			_subData = SubscriptionManager.GetDataForSku(vipLevel._subscriptionSku);
		}

		// A tier with subscription data is Locked when its index is above the player's level, e.g.
		// index 3 at level 2. At or below that level it is Active if a subscription for the sku is
		// held, and Unlocked otherwise.
		if (_subData == null)
		{
			_state = State.ComingSoon;

			_infoRoot.SetActive(false);

			if (_infoButtonRoot != null) _infoButtonRoot.SetActive(false);
		}
		else
		{
			_infoRoot.SetActive(true);
			if (_infoButtonRoot != null) _infoButtonRoot.SetActive(true);

			if (vipLevel._levelIndex > currentLevel)
			{
				_state = State.Locked;
			}
			else if (SubscriptionManager.HasSubscriptionForSku(vipLevel._subscriptionSku))
			{
				_state = State.Active;
			}
			else
			{
				_state = State.Unlocked;
			}

			_subMachineImage.sprite = vipSettings._unlockedMachineSprite;
			_machineText.text = string.Format("Access EXCLUSIVE\nVIP {0} Machine!", vipLevel._name);

			var pkg = _subData.GetIAPPackageData();
			_dailyCointsText.text = pkg.FinalCoinAmount().ToString("N0");
			_monthlyVipText.text = pkg.GetFinalVIPPointsAmount().ToString("N0");

			_priceText.text = IapManager.instance.GetPriceForSku(pkg.sku) + " per month";
		}

		this._vipLevel = vipLevel;

		_stateRoots[(int)_state].SetActive(true);
	}

	public void SubscribeClicked()
	{
		switch (_state)
		{
			// ComingSoon and Active cards ignore the click.
			case State.ComingSoon:
				break;

			case State.Locked:
				_window.ShowTooltip(_vipLevel._levelIndex, -164f, string.Format("VIP {0} is required to subscribe", _vipLevel._name));
				break;

			case State.Unlocked:
				_window.DoPurchase(this, _subData);
				break;

			case State.Active:
				break;
		}
	}

	public void InfoClicked()
	{
		_window.InfoClick(_vipLevel);
	}
}
