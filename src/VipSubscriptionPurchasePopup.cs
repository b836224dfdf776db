/*
 * Runs one subscription purchase in a modal card. Init fills the texts from the tier and its
 * package, registers PurchaseComplete and PurchaseError with IapManager and plays a short
 * scale-in, and OnDestroy removes those callbacks. DoPurchase shows a spinner and starts the store
 * purchase, and Close does nothing while that purchase is pending. Close reports the success flag
 * to the caller's callback and destroys the popup, and PurchaseComplete calls it itself after a
 * success.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VipSubscriptionPurchasePopup : MonoBehaviour
{
	public Transform _windowRoot;

	public Image _subMachineImage;
	public TextBoxProxy _subTitle;
	public TextBoxProxy _machineText;
	public TextBoxProxy _dailyCointsText;
	public TextBoxProxy _monthlyVipText;
	public TextBoxProxy _priceText;
	public GameObject _spinner;

	private PromoInfo.ComboInfo _subData;
	private bool _doingPurchase;
	private TrackingEvent _purchaseEvent;
	private System.Action<bool> _onClosePurchaseStatus;

	private bool _purchaseSuccess;

	public void Init(VipLevelInfo vipLevel, PromoInfo.ComboInfo subData, TrackingEvent purchaseEvent, System.Action<bool> onClosePurchaseStatus)
	{
		
		this._subData = subData;
		_purchaseEvent = purchaseEvent;
		_onClosePurchaseStatus = onClosePurchaseStatus;

		var vipSettings = vipLevel.GetSettings();

		_subTitle.text = string.Format("VIP {0} Subscription", vipLevel._name);
		_subMachineImage.sprite = vipSettings._unlockedMachineSprite;
		_machineText.text = string.Format("Access EXCLUSIVE\nVIP {0} Machine!", vipLevel._name);

		var pkg = _subData.GetIAPPackageData();
		_dailyCointsText.text = pkg.FinalCoinAmount().ToString("N0");
		_monthlyVipText.text = pkg.GetFinalVIPPointsAmount().ToString("N0");

		_priceText.text = IapManager.instance.GetPriceForSku(pkg.sku) + " per month";
        
        IapManager.instance.AddCallbacks(PurchaseComplete, PurchaseError);

		_windowRoot.localScale = new Vector3(0.85f, 0.85f, 1);
		_windowRoot.DOScale(Vector3.one, 0.08f);
	}

	void OnDestroy()
	{
		IapManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError);
	}

	public void DoPurchase()
	{
		// Repeated taps are ignored while a purchase is pending.
		if (_doingPurchase) return;

		ShowSpinner();

		_doingPurchase = true;
		IapManager.instance.Purchase(_subData.GetIAPPackageData(), _purchaseEvent);
	}

	void PurchaseComplete(GenericStoreProduct product)
	{
		_doingPurchase = false;
		HideSpinner();

		var pkg = _subData.GetIAPPackageData();
		// The product's coin count is replaced with the package's final amount before it is
		// recorded as an unverified purchase.
		product.coins = pkg.FinalCoinAmount();

		IapManager.instance.AddPurchasedSkuUnverified(product);

		_purchaseSuccess = true;

		Close();
	}

	/// <summary>
	/// A failure only clears the pending flag and hides the spinner; the popup stays open and
	/// _purchaseSuccess stays false, so a later Close reports failure.
	/// </summary>
	void PurchaseError(string msg)
	{
		_doingPurchase = false;
		HideSpinner();

		// sometimes this gets called way after the window is closed
		if (gameObject == null) return;

		if (ConsoleLog.instance != null)
			FC.Debug.Log("Promo.PurchaseError: " + msg);
	}

	public void Close()
	{
		// Blocks closing while the store purchase is pending, so the callback never reports before
		// the purchase result arrives.
		if (_doingPurchase) return;

		if (_onClosePurchaseStatus != null)
		{
			_onClosePurchaseStatus(_purchaseSuccess);
		}

		Destroy(this.gameObject);
	}

	void ShowSpinner()
	{
		if (_spinner != null)
			_spinner.gameObject.SetActive(true);
	}

	void HideSpinner()
	{
		if (_spinner != null)
			_spinner.gameObject.SetActive(false);
	}

	public void OnClickTos()
	{
		Application.OpenURL("http://www.gamestudio.example/Mobile_EULA");
	}

	public void OnClickPrivacy()
	{
		Application.OpenURL("http://www.gamestudio.example/mprivacy");
	}
}
