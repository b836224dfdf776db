/*
 * Runs the coin store window: it builds one row per package of the active coin or gem store promo,
 * lets a row or a caller pick a package, and hands that package to IapManager for purchase while
 * blocking buttons and showing a spinner. Completion and error come back through callbacks
 * registered in Start and removed in OnDestroy. On completion the window grants coins, gems, cards
 * and VIP points locally, plays the loyalty star animation, then shows the post-purchase view and
 * closes. Static flags set before the window opens decide whether closing restores layer order or
 * chains to the piggy bank window. IapSignatureCheck wraps a store receipt for verification
 * through RemoteSaves, and LoyaltyStar describes a group of stars that a package row can fly into
 * the loyalty panel.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Coffee.UIEffects;
using DG.Tweening;
using FC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IAPScreenV2 : WindowV2
{
    /// <summary>Package prefab</summary>
    public IapPackage _packagePrefabCoins;

    public IapPackage _packagePrefabGems;

    /// <summary>Package parent</summary>
    public RectTransform _coinPackagesRoot;
    public RectTransform _gemPackagesRoot;

    /// <summary>
    /// Gems are switched off here: the getter always returns false, and setting true only logs a
    /// warning, so nothing is stored.
    /// </summary>
    public static bool _showGems
    {
        get { return false; }
        set { if (value) FC.Debug.LogWarning("No gems in twd"); }
    }

    public TextMeshProUGUI _appStoreText;

    public static IAPScreenV2 instance = null;

    /// <summary>Spinner waiting for iap manager to return a receipt</summary>
    public GameObject _spinner;

    public LoyaltyPanel _loyaltyPanel;

    public VipPanel _vipPanel;

    /// <summary>
    /// Static so it outlives the window. It is cleared in OnDestroy and after a completed purchase,
    /// and while it is set, closing restores the black layer order.
    /// </summary>
    public static bool _fromPinataWindow = false;
    /// <summary>
    /// Suppresses the piggy bank follow-up in OnBeforeHide, and is reset to false on every hide
    /// that reaches the end of that method.
    /// </summary>
    public static bool _fromOoc = false;
    public static string _refer;
    /// <summary>
    /// Subtracted from Time.time when the view event is sent, so val2 holds the seconds from this
    /// stamp to the end of the show.
    /// </summary>
    public static float _clickShowTime = 0;

    private PromoInfo _promoInfoCoins = null; // promo info used on show
    private PromoInfo _promoInfoGems = null; // promo info used on show

    /// <summary>
    /// Where the spinner is placed. It stays at Vector3.zero until a package row with a spinner
    /// anchor, or DoSubcriptionPurchase, sets it.
    /// </summary>
    private Vector3 _spinnerPosition;
    /// <summary>
    /// Must be set before DoPurchase or DoSubscriptionPurchase, which read it without a null check.
    /// PurchaseComplete also compares incoming skus against it.
    /// </summary>
    private IapPackageData _selectedPackage; // the selected package to buy
    /// <summary>
    /// Holds every row created by CreatePackages. It is used to look up packages by sku and to
    /// refresh them after a purchase.
    /// </summary>
    List<IapPackage> _packages; // pool of packs
    /// <summary>
    /// Set once a purchase is credited, which makes OnBeforeHide clear queued promos instead of
    /// offering the piggy bank.
    /// </summary>
    private bool _didPurchase = false;

    public void Awake()
    {
        // The most recently awoken window becomes the static instance.
        instance = this;

        if (_appStoreText != null)
        {
            string sprite = string.Empty;

            _appStoreText.text = sprite + "Secure Transactions through the Google Play Store";
        }

        // Allocated in Awake, so CreatePackages and the purchase callbacks rely on this window
        // having awoken first.
        _packages = new List<IapPackage>();
    }

    public void CreateCoinPackages()
    {
        PromoInfo promoInfo = PromoManager.GetCoinStorePromo();

        // A missing promo only logs an error and leaves the root empty, so the store shows no coin
        // rows.
        if (promoInfo == null)
        {
            FC.Debug.LogError("IAPScreenV2: couldn't find coin store promo");
        }
        else
        {
            _promoInfoCoins = promoInfo;
            CreatePackages(_coinPackagesRoot, _packagePrefabCoins, _promoInfoCoins);
        }
    }

    public void CreateGemPackages()
    {
        PromoInfo promoInfo = PromoManager.GetGemStorePromo();

        if (promoInfo == null)
        {
            FC.Debug.LogError("IAPScreenV2: couldn't find gem store promo");
        }
        else
        {
            _promoInfoGems = promoInfo;
            CreatePackages(_gemPackagesRoot, _packagePrefabGems, _promoInfoGems);
        }
    }

    /// <summary>
    /// Builds one IapPackageData per entry of promoInfo._comboInfo by index, sorts them by
    /// dollarPrice from highest to lowest, and instantiates a row for each under parent. For
    /// example, prices 1.99, 19.99 and 4.99 become rows 19.99, 4.99 and 1.99, and SetImage receives
    /// the sorted positions 0, 1 and 2 rather than the promo's own order. Rows are appended to
    /// _packages on every call, so each call adds rows instead of replacing them.
    /// </summary>
    private void CreatePackages(Transform parent, IapPackage prefab, PromoInfo promoInfo)
    {

        IapPackageData[] packages = promoInfo._comboInfo.Select(
            (ci, i) => promoInfo.GetIAPPackageData(i)).OrderByDescending(p => p.dollarPrice).ToArray();

        FC.Debug.Log("IAPScreenV2: creating packages from promo id: " + promoInfo._id);

        for (int i = 0; i < packages.Length; i++)
        {
            IapPackageData package = packages[i];

            // create from prefab instead of pool
            IapPackage row = GameObject.Instantiate(prefab);
            row.Init(this, promoInfo);
            row.SetPackageData(package, 0);
            row.SetImage(i);
            row.ShowStars(package.loyaltyStars);
            // Passing false keeps the prefab's local layout under the new parent instead of
            // preserving its world position.
            row.transform.SetParent(parent, false);

            if (package.hotTag)
                row.ToggleHotTag(true);

            if (package.bestValueTag)
                row.ToggleBestBuyTag(true);

            // init buttons
            WindowButton[] butts = row.GetComponentsInChildren<WindowButton>(true);

            foreach (WindowButton butt in butts)
            {
                butt.Init(this);
            }

            _packages.Add(row);
        }
    }

    /// <summary>
    /// Undoes the callback registration from Start so IapManager no longer calls into a destroyed
    /// window. If the store was opened from the pinata window, it also restores the black layer
    /// order and clears that static flag for the next opening.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        IapManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);

        if (_fromPinataWindow)
        {
            UiManager.instance.RestoreBlackLayerOrder();
            _fromPinataWindow = false;
        }
    }

    // this gets called when someone clicked on a packages internal buy button
    // not to be confused with the big fat green buy button if there is one
    public void SelectPackage(IapPackage package)
    {
        if (IsBlocked()) return;

        if (package._spinnerPosition != null)
        {
            _spinnerPosition = package._spinnerPosition.position;
        }

        _selectedPackage = package._data;
    }

    // an alternate way. call this to select the package you want to be purchasing if you arent calling
    // select by passing a whole object
    public void SelectPackage(IapPackageData package)
    {
        if (IsBlocked()) return;

        _selectedPackage = package;
    }

    /// <summary>
    /// Helper to select and purchase in one call
    /// </summary>
    public void SelectPackageAndPurchase(IapPackage package)
    {
        SelectPackage(package);
        DoPurchase();
    }

    /// <summary>
    /// Helper to select and purchase in one call
    /// </summary>
    public void SelectPackageAndPurchase(IapPackageData package)
    {
        SelectPackage(package);
        DoPurchase();
    }

    /// <summary>
    /// Sets the spinner position explicitly because the data-only SelectPackage does not. It then
    /// sends the purchase with a VIP subscription tracking event instead of the coin store one.
    /// </summary>
    public void DoSubcriptionPurchase(IapPackageData package, Vector3 spinnerPos)
    {
        if (IsBlocked()) return;
        _spinnerPosition = spinnerPos;
        SelectPackage(package);
        DoSubscriptionPurchase();
    }

    // big button clicked
    private void BuyButtonOnClick()
    {
        DoPurchase();
    }

    private void WatchVideosOnClick()
    {
    }

    private void CompleteOffersOnClick()
    {
    }

    /// <summary>
    /// Registers the three purchase callbacks with IapManager. AddPurchaseCallbacks and
    /// RemovePurchaseCallbacks repeat the same registration for outside callers, and OnDestroy
    /// removes it.
    /// </summary>
    private void Start()
    {
        // setup calbbacks
        IapManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
    }

    /// <summary>
    /// Marks the store as seen, looks for purchases that were paid but not credited, and sends a
    /// view tracking event. During the first 60 seconds since app start it scans the data
    /// IapManager already holds; after that it asks IapManager to refresh that data instead. When
    /// no coin promo was found, the promo fields fall back to empty strings and store is set to
    /// "default".
    /// </summary>
    protected override void OnAfterShow()
    {
        base.OnAfterShow();

        // new type tutorial
        Tracking.CompleteObjective(TrackingObjective.SawScreenCoins);

        // contact the server for any consumables we didn't commit
        if (Time.realtimeSinceStartup < 60f) RefreshPurchaseDataCallback();
        else IapManager.instance.RefreshPurchaseData();

        TrackingEngine.UploadEvent(new TrackingEvent(
                TrackingEventCategory.dialog,
                TrackingEventType.coin_store)
        {
            promo = _promoInfoCoins == null ? string.Empty : _promoInfoCoins._id,
            asset_bundle = _promoInfoCoins == null ? string.Empty : _promoInfoCoins._url,
            store = _promoInfoCoins == null ? "default" : _promoInfoCoins._coinStoreName,
            segment = _promoInfoCoins == null ? string.Empty : _promoInfoCoins._segmentName,
            interaction = "view",
            val = 1,
            refer = _refer,
            val2 = Time.time - _clickShowTime,
        }, true);
    }

    /// <summary>
    /// After a purchase, queued promos and sale promos are dropped. Otherwise, unless the store
    /// came from the ooc path, the piggy bank window is chained to run after the hide, but only
    /// once its theme is downloaded.
    /// </summary>
    protected override void OnBeforeHide()
    {
        base.OnBeforeHide();

        if (_didPurchase)
        {
            WindowManager.instance.RemovePromosFromQueue();
            PromoManager.RemoveTypeFromQueue(PromoInfo.PromoType.Sale);
        }
        else if (_fromOoc == false && PiggyBankWindow.ShouldHighlightPiggyBank(false))
        {
            if (DownloadManager.instance.IsThemeDownloaded("piggy-bank") == false)
                return;

            AddOnHideCallback(v2 => UiManager.instance.ShowPiggyBankWindow());
        }

        _fromOoc = false;
    }

    /// <summary>
    /// Scans the rows for a sku that IapManager reports as owed or unconsumed and that is not an
    /// active promo sku, then replays the purchase of the first match through PurchaseAfterShow.
    /// The break limits this to one recovery per scan, since the replay blocks buttons until it
    /// completes.
    /// </summary>
    private void RefreshPurchaseDataCallback()
    {
        foreach (IapPackage package in _packages)
        {
            string sku = package._data.sku;

            if (IapManager.instance.HasOwedSku(sku) || IapManager.instance.HasUnconsumedSku(sku))
            {
                if (PromoManager.IsActivePromoSku(sku) == false)
                {
                    StartCoroutine(PurchaseAfterShow(package));
                    break;
                }
            }
        }
    }

    private void RefreshPackages()
    {
        foreach (IapPackage package in _packages)
        {
            package.RefreshData();
        }
    }

    /// <summary>
    /// Waits one frame at a time until buttons are unblocked, because SelectPackageAndPurchase does
    /// nothing while blocked. It then tells the player and runs the purchase.
    /// </summary>
    private IEnumerator PurchaseAfterShow(IapPackage package)
    {
        while (IsBlocked()) yield return 1;

        FC.Debug.Log("IAPScreenV2: found owed or unconsumed sku: " + package._data.sku);
        Brain.instance.ShowGenericInfoMessage(
            "There was an error with your last purchase. We've given you your coins.", null, "OK");
        SelectPackageAndPurchase(package);
    }

    /// <summary>
    /// Linear search over the created rows; it returns null when no row carries the sku.
    /// </summary>
    public IapPackageData GetPackageForSku(string sku)
    {
        foreach (IapPackage package in _packages)
        {
            if (package._data.sku == sku) return package._data;
        }

        return null;
    }

    /// <summary>
    /// Buttons stay blocked until ResetButtonBlock runs in PurchaseError, in the subscription
    /// branch of PurchaseComplete, or at the end of LoyalityCor.
    /// </summary>
    private void SetUiToPurchasingState()
    {
        AddButtonBlock("Doing Purchase");
        ShowSpinner(true);
    }

    /// <summary>
    /// Blocks input and sends a click event, then asks IapManager to buy the selected package with
    /// a separate purchase event built by GetTrackingEvent. The package's own _promoInfo is used
    /// rather than the window's, so each row reports the promo it came from.
    /// </summary>
    private void DoPurchase()
    {
        if (IsBlocked()) return;

        SetUiToPurchasingState();

        PromoInfo promoInfo = _selectedPackage._promoInfo;

        TrackingEngine.UploadEvent(new TrackingEvent(
            TrackingEventCategory.dialog,
            TrackingEventType.coin_store)
        {
            interaction = "click",
            promo = promoInfo._id,
            asset_bundle = promoInfo._url,
            store = promoInfo._promoType.ToString(),
            segment = promoInfo._segmentName,
            val = 1,
            sku = _selectedPackage.baseSku,
            refer = _refer,
            secs = Time.time - _windowOpenTime,
        }, true);

        IapManager.instance.Purchase(_selectedPackage, GetTrackingEvent(promoInfo));
    }

    public void AddPurchaseCallbacks()
    {
        IapManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
    }

    public void RemovePurchaseCallbacks()
    {
        IapManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
    }

    /// <summary>
    /// Follows the same flow as DoPurchase but without the click event. The casts to ulong truncate
    /// coin and VIP amounts to whole numbers, so 1500.7 coins is reported as 1500.
    /// </summary>
    private void DoSubscriptionPurchase()
    {
        if (IsBlocked()) return;

        SetUiToPurchasingState();
        double coinsAmount = _selectedPackage.FinalCoinAmount();
        float vipPoints = _selectedPackage.GetFinalVIPPointsAmount();
        TrackingEvent tracking = new TrackingEvent(
            TrackingEventCategory.purchase,
            TrackingEventType.promo)
        {
            store = "vip_sub_panel_coin_store",
            refer = _refer,
            interaction = "purchase",
            sku = _selectedPackage.baseSku,
            usd = _selectedPackage.dollarPrice,
            coin_source = (ulong)coinsAmount,
            vip_exp_source = (ulong)vipPoints,
            secs = Time.time - _windowOpenTime,
            val = 1,
            mmpName = "IAP"
        };
        IapManager.instance.Purchase(_selectedPackage, tracking);
    }

    /// <summary>
    /// Reads _selectedPackage, so it must only be called after a package is selected. VIP points
    /// are truncated to a whole number.
    /// </summary>
    private TrackingEvent GetTrackingEvent(PromoInfo promoInfo)
    {
        TrackingEvent tracking = new TrackingEvent(
            TrackingEventCategory.purchase,
            TrackingEventType.coin_store)
        {
            store = promoInfo._promoType.ToString(),
            promo = promoInfo._id,
            asset_bundle = promoInfo._url,
            segment = promoInfo._segmentName,
            interaction = "purchase",
            sku = _selectedPackage.baseSku,
            usd = _selectedPackage.dollarPrice,
            vip_exp_source = (ulong)_selectedPackage.GetFinalVIPPointsAmount(),
            secs = Time.time - _windowOpenTime,
            refer = _refer,
            mmpName = "IAP"
        };
        return tracking;
    }

    /// <summary>
    /// Unity's overloaded == makes a destroyed window compare equal to null, so late errors are
    /// ignored. Otherwise it stops coroutines, including a pending PurchaseAfterShow or
    /// LoyalityCor, hides the spinner and unblocks buttons. PurchaseComplete also uses it as its
    /// failure path.
    /// </summary>
    private void PurchaseError(string msg)
    {
        // UIManager can destroy the window for other reasons while we wait for iap manager to be done
        if (gameObject == null) return;

        // show error
        if (ConsoleLog.instance != null)
        {
            FC.Debug.Log("PurchaseError");
            FC.Debug.Log(msg);
        }

        StopAllCoroutines();
        ShowSpinner(false);
        ResetButtonBlock("Purchase Failed");
    }

    /// <summary>
    /// Credits a finished store purchase. Callbacks whose sku does not match the current selection
    /// are dropped, since one purchase can report more than once. Skus containing "sub" count as
    /// subscriptions and close the window without granting anything here. Any other sku must match
    /// a row, or it is routed to PurchaseError. Credits are granted before IapManager records the
    /// sku as unverified, so the coin amount can be written onto the product first.
    /// </summary>
    private void PurchaseComplete(GenericStoreProduct product)
    {
        string sku = product.productId;

        // make sure we are still in the purchasing state
        // an iOS buy followed by a 2nd android restore buy will fire callbacks multiple times
        if (_selectedPackage == null || sku != _selectedPackage.sku) return;

        StopAllCoroutines();
        ShowSpinner(false);


        // if its vip 
        if (sku.Contains("sub"))
        {
            ResetButtonBlock("Purchase Complete");

            _fromPinataWindow = false; // its vip not pinata anymore
            CloseButton();
            return;
        }

        // get the package by sku
        IapPackageData package = GetPackageForSku(sku);
        if (package == null)
        {
            string err = "IAPScreenV2: purchase complete but we cant find a package for this sku. " + sku;
            FC.Debug.Log(err);
            PurchaseError(err);
            return;
        }

        FC.Debug.Log("IAPScreenV2.PurchaseComplete: Adding unverified sku and giving credits: " + sku);
        // give credits. iap manager will also fire an event to server to make sure we get it
        PurchaseResult res = GiveCreditsForPurchase(package);
        product.coins = res._coinsAmount;
        IapManager.instance.AddPurchasedSkuUnverified(product);

        if (_vipPanel != null)
        {
            _vipPanel.SetUpVipArea(true);
        }

        // Rows are refreshed and the VIP panel redrawn before the loyalty animation, so they
        // already show post-purchase values while it plays.
        RefreshPackages();
        _didPurchase = true;

        StartCoroutine(LoyalityCor(package, res));
    }

    /// <summary>
    /// Packages without loyalty stars just wait half a second. Otherwise the stars are added to
    /// persisted data first, so LoyaltyPanel's slot math sees the new total, and the coroutine
    /// waits until the panel's animation ends. It then unblocks buttons, shows the post-purchase
    /// view and closes the window.
    /// </summary>
    private IEnumerator LoyalityCor(IapPackageData package, PurchaseResult purchaseResult)
    {
        if (purchaseResult._package.loyaltyStars <= 0)
        {
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            GiveLoyaltyStarsForPurchase(package);
            if (_loyaltyPanel != null)
            {
                // The row is found by reference to the same data object that was granted.
                IapPackage packageRow = _packages.Find(a => a._data == package);
                _loyaltyPanel.Animate(packageRow.GetStar(purchaseResult._package.loyaltyStars));
                while (_loyaltyPanel._animating)
                {
                    yield return null;
                }
            }
        }

        yield return null;

        ResetButtonBlock("Purchase Complete");

        // Copied before the static flag is cleared below, because the callback may run after that
        // reset.
        bool fromPinata = _fromPinataWindow;
        UiManager.instance.ShowIAPPostPurchase(purchaseResult, true, x =>
        {
            if (fromPinata)
                UiManager.instance.RestoreBlackLayerOrder();
        });

        _fromPinataWindow = false;
        CloseButton();
    }

    /// <summary>
    /// Grants coins from FinalCoinAmount, gems, cards and VIP points straight to the player's
    /// balances. It records what was given in a PurchaseResult, which feeds the post-purchase view
    /// and the product's coin field. VIP points go through AddPointsNoMult and are stamped with
    /// server time.
    /// </summary>
    private PurchaseResult GiveCreditsForPurchase(IapPackageData package)
    {
        PurchaseResult purchaseResult = new PurchaseResult();
        double coins = package.FinalCoinAmount();
        Brain.instance._credits.AddCredits(coins, false, CreditBalanceModel.Giver.Other);
        Brain.instance._gems.AddCredits(package.gemAmount, false, CreditBalanceModel.Giver.Other);
        SpewManager.instance.LoopCoinAudio(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH * 19f);
        package.GrantCards();

        VipManagerModel.AddPointsResult addPointsResult = Brain.instance._vipManagerModel.AddPointsNoMult(
                package.GetFinalVIPPointsAmount(),
                TrackingEventSub2.purchase,
                ServerTimeManager.instance.GetServerTimeUtcNow());

        purchaseResult._vipPoints = addPointsResult;
        purchaseResult._coinsAmount = coins;
        purchaseResult._package = package;

        return purchaseResult;
    }

    /// <summary>
    /// Only adds to the persisted total and does not save. LoyaltyPanel reads this total and
    /// subtracts from it when the reward is collected.
    /// </summary>
    private void GiveLoyaltyStarsForPurchase(IapPackageData package)
    {
        PersistedData persistedData = DataPersister.instance._data;
        persistedData.loyaltyStars += package.loyaltyStars;
    }

    public void WatchToEarnClicked()
    {

    }

    /// <summary>
    /// Restyles and repositions the spinner on every call, including when hiding it, using the last
    /// stored _spinnerPosition.
    /// </summary>
    private void ShowSpinner(bool status)
    {
        if (_spinner != null)
        {
            Spinner spinnerScript = _spinner.GetComponent<Spinner>();
            if (spinnerScript != null)
            {
                spinnerScript.SetStyle(GameSettings.instance._spinnerStyle);
            }
            _spinner.transform.position = _spinnerPosition;
            _spinner.gameObject.SetActive(status);
        }
    }
}

/// <summary>
/// Wraps one Unity IAP Product together with its tracking event for receipt verification through
/// RemoteSaves. It keeps the success and failure callbacks that Success and Error later invoke.
/// </summary>
public class IapSignatureCheck
{
    private UnityEngine.Purchasing.Product _purchase;
    private Action<IapSignatureCheck> _successCb;
    private Action<string, int> _failCb;

    private TrackingEvent _tracking;
    private bool _isSandbox;
    private string _orderId;

    /// <summary>
    /// Without a product, json, sku and orderId are empty, and Verify returns false until
    /// AddPurchase supplies one.
    /// </summary>
    public IapSignatureCheck(TrackingEvent tracking)
    {
        _tracking = tracking;
    }

    public IapSignatureCheck(UnityEngine.Purchasing.Product purchase, TrackingEvent tracking)
    {
        _purchase = purchase;
        _tracking = tracking;
    }

    public string json
    {
        get
        {
            return _purchase == null ? string.Empty : _purchase.receipt;
        }
    }

    public string sku
    {
        get
        {
            return _purchase == null ? string.Empty : _purchase.definition.id;
        }
    }

    /// <summary>
    /// Prefers the store's transaction id and marks the purchase as real. Without one, it builds an
    /// id from the persisted purchase count, for example test-3 when numPurchases is 3, and marks
    /// the purchase as sandbox. That id is cached, so later reads return the same value even if the
    /// count changes. Each read also copies the sandbox flag into the tracking event's dev field.
    /// </summary>
    public string orderId
    {
        get
        {
            if (_purchase == null)
                return string.Empty;

            if ((_purchase.transactionID).IsNotEmpty())
            {
                _isSandbox = false;
                if (_tracking != null)
                {
                    _tracking.dev = _isSandbox;
                }
                return _purchase.transactionID;
            }

            if (_orderId != null)
                return _orderId;

            _orderId = string.Format("test-{0}", DataPersister.instance._data.numPurchases);
            _isSandbox = true;
            if (_tracking != null)
            {
                _tracking.dev = _isSandbox;
            }
            return _orderId;
        }
    }

    /// <summary>
    /// The dev flag is recomputed on every read and is also set for admin players and
    /// non-production servers. _isSandbox is only current after orderId has been read.
    /// </summary>
    public TrackingEvent tracking
    {
        get
        {
            if (_tracking != null)
            {
                _tracking.dev = _isSandbox
                    || DataPersister._isAdmin
                    || RemoteSaves._server != RemoteSaves.ServerType.Prod;
            }
            return _tracking;
        }
    }

    /// <summary>
    /// A null product is ignored, which keeps any earlier one.
    /// </summary>
    public void AddPurchase(UnityEngine.Purchasing.Product purchase)
    {
        if (purchase != null)
        {
            _purchase = purchase;
        }
    }

    /// <summary>
    /// Stores the callbacks and writes orderId into the tracking event before verifying, which also
    /// settles _isSandbox for the tracking getter. When there is no receipt it returns false, and
    /// neither callback is ever invoked.
    /// </summary>
    public bool Verify(Action<IapSignatureCheck> successCb, Action<string, int> failCb)
    {
        _successCb = successCb;
        _failCb = failCb;
        if (_tracking != null)
        {
            _tracking.txt_val = orderId;
        }
        return Verify();
    }

    public override string ToString()
    {
        return string.Format("sku = {0}\n json = {1}\n orderId = {3}\n isSandbox = {4}\n tracking = {2}"
            , sku, json, _tracking == null ? "null" : "set", orderId, _isSandbox);
    }

    /// <summary>
    /// Sends only when a product with a non-empty receipt exists. A true result means the request
    /// was handed to RemoteSaves, not that the receipt passed.
    /// </summary>
    public bool Verify()
    {
        if (string.IsNullOrEmpty(json) == false && _purchase != null)
        {
            RemoteSaves.instance.VerifyReceipt(this);
            return true;
        }

        return false;
    }

    public void Success()
    {
        if (_successCb != null)
        {
            _successCb(this);
        }
    }

    /// <summary>
    /// Failure callbacks always receive 0 as their integer argument from here.
    /// </summary>
    public void Error(string msg)
    {
        if (_failCb != null)
        {
            _failCb(msg, 0);
        }
    }
}

/// <summary>
/// Serialized setup for a group of stars. LoyaltyPanel.Animate clones _root and moves the first
/// _count children of the clone.
/// </summary>
[Serializable]
public class LoyaltyStar
{
    /// <summary>
    /// how many stars will move from this point.
    /// </summary>
    public int _count;
    public GameObject _root;
    public Transform[] _stars;
}
