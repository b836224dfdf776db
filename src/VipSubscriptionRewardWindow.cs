/*
 * Init fetches a subscription's coin or VIP point reward through SubscriptionManager and shows it
 * after _preText. A coin reward also triggers the VipCollect promo and is added to the credit
 * balance only after the window hides.
 */
using UnityEngine;

public class VipSubscriptionRewardWindow : WindowV2
{
	public bool _coins;
	public TextBoxProxy _amountText;
	public string _preText;

	private string _subSku;
	private double _rewardAmount;

	public void Init(string subSku)
	{
		this._subSku = subSku;

		_rewardAmount = _coins ? SubscriptionManager.CollectSubCoins(_subSku) : SubscriptionManager.CollectSubVipPoints(_subSku);
		_amountText.text = _preText + _rewardAmount.ToString("N0");

		if (_coins)
		{
			PromoManager.TriggerPromo(PromoInfo.TriggerType.VipCollect);
		}
	}

	protected override void OnAfterHide()
	{
		base.OnAfterHide();

		if (_coins)
		{
			CreditBalance.instanceTotalCredits.AddCredits(_rewardAmount);
		}
	}
}
