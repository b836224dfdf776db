using System;
using UnityEngine;

/// <summary>
/// The extras of the sale version of the buy-credits button: the sale or mega-sale badge, the best
/// bonus percent of the sale and the time left until it ends.
/// </summary>
public class CustomSlotMachineButtonSaleObjects : MonoBehaviour
{
	public GameObject _saleBadge;
	public GameObject _megaSaleBadge;
	public TextBoxProxy _bonusText;
	public TextBoxProxy _timeLeftText;

	private DateTime _endDateUTC;

	public void SetUpSaleInfo(PromoInfo promoInfo)
	{
		if (_saleBadge != null)
		{
			_saleBadge.SetActive(promoInfo._saleType == PromoInfo.SaleType.Sale);
		}
		if (_megaSaleBadge != null)
		{
			_megaSaleBadge.SetActive(promoInfo._saleType == PromoInfo.SaleType.MegaSale);
		}

		float bonus = 0f;
		for (int i = 0; promoInfo._comboInfo != null && i < promoInfo._comboInfo.Length; i++)
		{
			bonus = Mathf.Max(bonus, promoInfo._comboInfo[i]._bonusPercent);
		}
		if (_bonusText != null)
		{
			_bonusText.text = bonus > 0f ? "+" + Mathf.RoundToInt(bonus) + "%" : string.Empty;
		}
		_endDateUTC = promoInfo._endDateUTC;
		UpdateTimeLeft();
	}

	void Update()
	{
		UpdateTimeLeft();
	}

	private void UpdateTimeLeft()
	{
		if (_timeLeftText == null || _endDateUTC == default(DateTime))
		{
			return;
		}
		TimeSpan left = _endDateUTC - DateTime.UtcNow;
		if (left < TimeSpan.Zero)
		{
			left = TimeSpan.Zero;
		}
		_timeLeftText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)left.TotalHours, left.Minutes, left.Seconds);
	}
}
