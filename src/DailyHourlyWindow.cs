/*
 * Fills the bonus window's labels and pays out once. SetValues stores the hourly flag and formats
 * each amount and their sum; Collect uses that flag to pick the hourly or the daily controller,
 * then destroys the window.
 */
using UnityEngine;

/// <summary>
/// The daily or hourly bonus window: the base amount, the VIP bonus, the returning-player bonus
/// and their total. Collecting hands over to the bonus controller that pays it, then closes.
/// </summary>
public class DailyHourlyWindow : MonoBehaviour
{
	public static DailyHourlyWindow instance;

	public TextBoxProxy _titleText;
	public TextBoxProxy _baseText;
	public TextBoxProxy _vipBonusText;
	public TextBoxProxy _returnBonusText;
	public TextBoxProxy _totalText;
	public GameObject _vipBonusRoot;
	public GameObject _returnBonusRoot;

	private bool _isHourly;
	private bool _collected;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		// Cleared only while it still points here, so a newer window keeps its reference.
		if (instance == this)
		{
			instance = null;
		}
	}

	public void SetValues(float baseAmount, float vipBonus, float returnBonus, bool isHourly)
	{
		_isHourly = isHourly;
		TextBoxProxy.SafeSetText(_titleText, isHourly ? "HOURLY BONUS" : "DAILY BONUS");
		TextBoxProxy.SafeSetText(_baseText, baseAmount.ToString("N0"));
		TextBoxProxy.SafeSetText(_vipBonusText, vipBonus.ToString("N0"));
		TextBoxProxy.SafeSetText(_returnBonusText, returnBonus.ToString("N0"));
		// Example: 1000, 250 and 0 give a total of 1,250, and the return row below is hidden.
		TextBoxProxy.SafeSetText(_totalText, (baseAmount + vipBonus + returnBonus).ToString("N0"));
		if (_vipBonusRoot != null)
		{
			_vipBonusRoot.SetActive(vipBonus > 0);
		}
		if (_returnBonusRoot != null)
		{
			_returnBonusRoot.SetActive(returnBonus > 0);
		}
	}

	public void Collect()
	{
		// Destroy takes effect at frame end, so this flag stops a second press from paying again.
		if (_collected)
		{
			return;
		}
		_collected = true;
		if (_isHourly)
		{
			if (DailyHourlyGiftController._instance != null)
			{
				DailyHourlyGiftController._instance.CollectBonuses();
			}
		}
		else if (DailyGiftController.instance != null)
		{
			DailyGiftController.instance.GetGift();
		}
		Destroy(gameObject);
	}
}
