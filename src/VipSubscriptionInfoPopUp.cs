using FC;
using System.Linq;
using UnityEngine;

public class VipSubscriptionInfoPopUp : MonoBehaviour
{
	private const string VIP_SUB_NAME = "%SUBNAME%";
	private const string VIP_PRICE = "%PRICE%";
	private const string DEVICE_STORE = "%PLATFORM%";

	private const string COIN_GIFT = "%COINGIFT%";
	private const string POINTS_GIFT = "%POINTSGIFT%";

	public TextBoxProxy _text;

	[TextArea]
	public string _baseText;

	private VipLevelInfo _currentVipInfo;

	public void Init(VipLevelInfo vipInfo)
	{
		if (vipInfo._name == _currentVipInfo._name)
		{
			return;
		}



		_currentVipInfo = vipInfo;

		var name = vipInfo._name.ToUpper();

		var info = SubscriptionManager.GetDataForSku(vipInfo._subscriptionSku);
		var pkg = info.GetIAPPackageData();
		var price = IapManager.instance.GetPriceForSku(pkg.sku);

		var coins = pkg.FinalCoinAmount().ToString("N0");
		var points = pkg.GetFinalVIPPointsAmount().ToString("N0");

		var store = "Google Play Store";
#if UNITY_IOS
		store = "App Store";
#endif

		var finalText = _baseText.Replace(VIP_SUB_NAME, name);
		finalText = finalText.Replace(VIP_PRICE, price);
		finalText = finalText.Replace(DEVICE_STORE, store);

		finalText = finalText.Replace(COIN_GIFT, coins);
		finalText = finalText.Replace(POINTS_GIFT, points);

		if (vipInfo._levelIndex == 0)
		{
			var lines  = finalText.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.None);

			finalText = string.Join("\n", lines.Skip(2).ToArray());
		}

		_text.text = finalText;
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
