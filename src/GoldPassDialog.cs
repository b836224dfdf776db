/*
 * A purchase dialog for the gold pass SKU. When shown, it registers IAP callbacks, records the
 * show time, and fills in the price and the quest bonus percentage. The buy button starts a
 * purchase that carries a tracking event. On completion, the dialog grants VIP points, persists
 * the gold pass flag, and resets the card collect and daily gift timers before hiding. Callbacks
 * are removed again on hide, using the same three methods.
 */
using System;
using UnityEngine;

public class GoldPassDialog : WindowV2
{
    public static bool _goldPassOn { get { return false; } }
    public GameObject _spinner;
    public TextBoxProxy _priceText;
    public TextBoxProxy _questPercent;
    public Transform _bg;

    private DateTime _showTime;
    /// <summary>
    /// Set only while this dialog's own purchase is in progress, so completion callbacks that
    /// arrive otherwise are ignored.
    /// </summary>
    private bool _doingPurchase;

    private const string GP_SKU = "goldpass1";
    private IapPackageData _purchasePackage;

    public void BuyButtonPressed()
    {
        _doingPurchase = true;
        _spinner.SetActive(true);
        // Pairs with the RemoveButtonBlock calls in PurchaseComplete and PurchaseError.
        AddButtonBlock("Start Purchase");
        
        IapManager.instance.Purchase(_purchasePackage, GetTrackingEvent(_purchasePackage));
    }

    protected override void OnBeforeShow()
    {
        IapManager.instance.AddCallbacks( PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback );
        _showTime = DateTime.UtcNow;

        _priceText.text = "BUY " + IapManager.instance.GetPriceForSku(GP_SKU);

        if ( !Brain._widescreen )
        {
            // Dividing by the adjustment shrinks the background on non-widescreen devices. For
            // example, an adjustment of 1.25 gives a scale of 0.8.
            _bg.localScale = Vector3.one / _tabletSizeAdjustment;
        }

        // The percent is read as a fraction. For example, 0.25 displays as "+25%".
        _questPercent.text = string.Format("+{0}%", (QuestManager.instance.GetGoldPassPercent() * 100f));
    }

    protected override void OnBeforeHide()
    {
        IapManager.instance.RemoveCallbacks( PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback );
    }

    public TrackingEvent GetTrackingEvent( IapPackageData packageToPurchase )
    {
        var trackingEvent = new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.promo)
        {
            store = "goldpass",
            segment = "goldpass",
            refer = "goldpass_window",
            interaction = "purchase",
            sku = packageToPurchase.baseSku,
            usd = packageToPurchase.dollarPrice,
            coin_source = (ulong)packageToPurchase.finalCreditAmount,
            gem_source = (ulong)packageToPurchase.gemAmount,
            vip_exp_source = (ulong)packageToPurchase.vipPoints,
            secs = (float)DateTime.UtcNow.Subtract(_showTime).TotalSeconds,
            val = 1,
            mmpName = "IAP"
        };
        return trackingEvent;
    }

    private void PurchaseComplete( GenericStoreProduct product )
    {
        if ( !_doingPurchase )
        {
            return;
        }
        RemoveButtonBlock("Purchase Complete");

        // Add non-consumable for validation
        IapManager.instance.AddPurchasedSkuUnverified(product);

        //gold pass win! yay
        Brain.instance._vipManagerModel.AddPointsNoMult(_purchasePackage.GetFinalVIPPointsAmount(), TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow());

        DataPersister.instance._data._goldPass = true;
        if ( LobbyBottomBar.instance._goldPassRoot != null )
        {
            LobbyBottomBar.instance._goldPassRoot.SetActive(false);
        }

        // Resetting the card collect start time and the daily gift collect time makes those
        // rewards available again under the gold pass.
        DataPersister.instance._data.cardCollectStartTime = 0;
        DailyGiftController.instance.ResetCollectTime();

        _doingPurchase = false;
        _spinner.SetActive(false);
        TryHide();
    }

    private void PurchaseError(string msg)
    {
        // Clears the purchase state and the spinner so the player can try again.
        _doingPurchase = false;
        _spinner.SetActive(false);
        RemoveButtonBlock("Purchase Error");
        if ( this.gameObject == null )
        {
            return;
        }
        FC.Debug.Log( "GoldPassDialog.PurchaseError: " + msg );
    }

    private void RefreshPurchaseDataCallback()
    {
        string sku = GP_SKU;
        // If the store reports the gold pass SKU as owed or unconsumed, the player is told about
        // it and the purchase flow is run again through BuyButtonPressed.
        if (IapManager.instance.HasOwedSku(sku) || IapManager.instance.HasUnconsumedSku(sku))
        {
            FC.Debug.Log("GoldPassDialog: found owed or unconsumed sku: " + sku);
            Brain.instance.ShowGenericInfoMessage("There was an error with your last purchase. We've given you your gold pass.");
            BuyButtonPressed();
        }
    }
}
