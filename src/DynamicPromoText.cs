/*
 * Fills one promo combo's UI text boxes with amounts, prices and timers from a ComboInfo, hiding
 * any box whose value is zero. Init can start from a PromoV2 window, a PromoInfo or a ComboInfo,
 * and each overload narrows to the next. Only the window overload sets _promo, which DoPurchase,
 * GiveComboGift, TriggerActions and ShowTournaments rely on. After a combo Init it listens for
 * promo updates and re-runs Init with the matching active promo, and it stops listening in
 * OnDestroy.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class DynamicPromoText : MonoBehaviour
{
	/// <summary>
	/// Index passed to PromoInfo.GetCombo to choose which combo this component shows.
	/// </summary>
	public int _comboId;
	public CustomFont _coinAmount;
	public CustomFont _expAmount;
	public CustomFont _keysAmount;
	public CustomFont _vipAmount;
	public CustomFont _price;
	public CustomFont _strikeThrough;
	public CustomFont _bonusPercent;
	public CustomFont _cardAmount;
	public CustomFont _loyaltyStarText;
	public CustomFont _diceGameRolls;
	public CustomFont _fuel;

	public TextBoxProxy _doubleXpTime;
	
	public LoyaltyStar[] _loyaltyStars;
	public Transform _spinnerRoot;

	PromoV2 _promo;
	PromoInfo.ComboInfo _comboInfo;
	IapPackageData _packageData;

	public void Init(PromoV2 promo)
	{
		_promo = promo;

		Init(promo._info);
	}

	public void Init(PromoInfo info)
	{
		Init(info.GetCombo(_comboId));
	}

    public void Init(PromoInfo.ComboInfo combo)
	{
		_comboInfo = combo;
		
		// A missing combo leaves every box untouched and skips the update subscription.
		if (_comboInfo == null)
			return;

		if (!string.IsNullOrEmpty(_comboInfo._sku))
		{
			_packageData = _comboInfo.GetIAPPackageData();
			UpdateText(_coinAmount, _packageData.FinalCoinAmount());
			UpdateText(_vipAmount, _packageData.GetFinalVIPPointsAmount());
		}

		UpdateText(_expAmount, _comboInfo._expAmount);

		UpdateText(_keysAmount, _comboInfo._keyAmount);

		UpdateText(_cardAmount, _comboInfo._numCards);

		UpdateText(_loyaltyStarText, _comboInfo._stamps);

		UpdateText(_diceGameRolls, _comboInfo._diceGameRolls);
		
		UpdateText(_fuel, _comboInfo._fuel);

		if (string.IsNullOrEmpty(_comboInfo._sku))
		{
			// A combo without a sku has no price, so the zero value hides the price box.
			UpdateText(_price, 0);
		}
		else if (_price != null)
		{
			_price.SetPriceText(IapManager.instance.GetPriceForSku(_comboInfo.GetFullSku()));
		}

		if (!string.IsNullOrEmpty(_comboInfo._strikeThrough))
		{
			double amount = 0;
			// A numeric strike-through is shown as a plain amount. Otherwise it is treated as a
			// sku suffix and its store price is shown, and a "???" price hides the box instead.
			if (double.TryParse(_comboInfo._strikeThrough, out amount))
			{
				UpdateText(_strikeThrough, amount);
			}
			else
			{
				var price = IapManager.instance.GetPriceForSku(_comboInfo.GetFullStrikeThrough());
				if (price == "???")
				{
					UpdateText(_strikeThrough, 0);
				}
				else if (_strikeThrough != null)
				{
					_strikeThrough.SetPriceText(price);
				}
			}
		}

		float vipMult =  100*Brain.instance._vipManagerModel.GetCurrentCoinPackageMultiplier();
		// Example: a multiplier of 0.25 gives 25, and with _bonusPercent 10 the box shows 35.
		int bonusPercent = Mathf.RoundToInt(_comboInfo._bonusPercent + vipMult);
		
		UpdateText(_bonusPercent, bonusPercent);

		ShowStars(_comboInfo._stamps);

		if (_doubleXpTime != null)
		{
			var mins = _comboInfo.GetBuffMinutes(PromoAction.GiftType.QuestExp);
			if (mins > 0)
			{
				_doubleXpTime.text = HelperMethods.GetTimerTextSmall(new TimeSpan(0, (int) mins, 0));
				_doubleXpTime.gameObject.SetActive(true);
			}
			else
			{
				_doubleXpTime.gameObject.SetActive(false);
			}
		}

		// Removing before adding keeps a single subscription even though Refresh calls Init again.
		PromoManager._onPromosUpdated -= Refresh;
		PromoManager._onPromosUpdated += Refresh;
	}

	void OnDestroy()
	{
		PromoManager._onPromosUpdated -= Refresh;
	}

	/// <summary>
	/// Only the first active promo whose id matches is used; if none matches, the texts keep their
	/// old values.
	/// </summary>
	void Refresh()
	{
		var promos = PromoManager.GetActivePromos();
		foreach (var promo in promos)
		{
			if (promo._id == _comboInfo.promoId)
			{
				Init(promo);
				return;
			}
		}
	}

	void UpdateText(CustomFont textbox, double value)
	{
		if (textbox != null)
		{
			// Zero counts as no value, so a missing reward hides the whole root instead of showing
			// 0.
			if (value == 0)
			{
				FC.Debug.Log("DynamicPromoText: no value for " + textbox.gameObject.name + ", hiding text");
				textbox.SetActiveRoot(false);
			}
			else
			{
				textbox.SetTextSpecial(value);
			}
		}
	}

	public void DoPurchase()
	{
		_promo.DoPurchase(this, _comboInfo);
	}

	public void GiveComboGift()
	{
		_comboInfo.ClaimGift();
		_promo.GiveCreditsForPurchase(_packageData);
	}

	public void TriggerActions()
	{
		_comboInfo.TriggerActions(_promo, _promo._info, false);
	}

	public void ShowTournaments()
	{
		if (UiManager.instance.InSlotMachine)
		{
			_promo.AddOnHideCallback((p) =>
			{
				UiManager.instance.ShowLobby();
			});
		}
		else if(TournamentLobbySideBar.instance!= null)
		{
			_promo.AddOnHideCallback((p) =>
			{
				TournamentLobbySideBar.instance.ShowExpanded(true);
			});
		}

		 _promo.TryHide();
	}

	public LoyaltyStar GetStar()
	{
		return null;
	}

	public void ShowStars(int count)
	{
	}

	public string GetSku()
	{
		return _comboInfo._sku;
	}
}
