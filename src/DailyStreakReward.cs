using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The daily-streak reward popup: shows the streak day reached and the coins it pays; collecting
/// credits the coins and closes the popup.
/// </summary>
public class DailyStreakReward : MonoBehaviour
{
	public TextBoxProxy _dayText;
	public TextBoxProxy _rewardText;
	public Button _collectButton;

	private ConsecPromoInfo _info;
	private bool _collected;

	public void Init(ConsecPromoInfo info)
	{
		_info = info;
		_collected = false;

		if (_dayText != null)
		{
			_dayText.text = string.Format("Day {0} of {1}", _info._day, _info._numDays);
		}
		if (_rewardText != null)
		{
			_rewardText.text = _info._coinAmount.ToString("N0");
		}
		if (_collectButton != null)
		{
			_collectButton.onClick.RemoveListener(Collect);
			_collectButton.onClick.AddListener(Collect);
		}
	}

	public void Collect()
	{
		if (_collected || _info == null)
		{
			return;
		}
		_collected = true;

		Brain.instance._credits.AddCredits(_info._coinAmount, true, CreditBalanceModel.Giver.Other);
		DataPersister.instance.SaveData();
		Destroy(gameObject);
	}
}
