/*
 * Runs in-app purchasing on Unity IAP as its store listener. It loads the sku list and USD prices
 * from a disk cache or tuning data, starts the store with those skus as consumables, and records
 * localized prices and any purchases that still hold receipts. A purchase flows Purchase →
 * PurchaseSku → ProcessPurchase → PurchaseSucceededEvent → ConsumePurchasedEventAndroid, which
 * rejects repeated order ids and hands off to an IapSignatureCheck; verification leads to
 * RunSuccessCb, and failures lead to RunFailCb. One _iapStoreState field serializes store work: a
 * request that arrives while another runs fills a single pending slot, and RunPendingIapCommand
 * replays it after a success, a failure or an inventory result. Callers must register through
 * AddCallbacks before purchasing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using Debug = ZENLANIX.Debug;

public class IapManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Capacity of the persisted receipt list; once it is full, AddReceipt overwrites entries in a
    /// ring indexed by iapRIdx.
    /// </summary>
    public const int IAP_RECEIPT_LIST_SIZE = 100;

    /// <summary>
    /// Static, so the controller outlives this component; assigned only in OnInitialized, and
    /// IsInitialized needs both this and the extension provider to be non-null.
    /// </summary>
    private static IStoreController _storeController;
    private static IExtensionProvider _storeExtensionProvider;
    /// <summary>
    /// Store product id to localized price string, filled in QueryInventoryEvent; entries are only
    /// added, so the first price seen for an id is kept for the session.
    /// </summary>
    public Dictionary<string, string> _skuPrices = new Dictionary<string, string>();
    /// <summary>
    /// Skus the store reported as still holding a receipt; rebuilt on each inventory result,
    /// cleared when persisted data loads, and a sku is removed as it is consumed.
    /// </summary>
    public HashSet<string> _unconsumedPurchases = new HashSet<string>();

    /// <summary>
    /// While set, GetOverrideSku swaps every purchased sku for a fixed test id and stores the real
    /// sku in _testPurchaseSku so GetNormalSku can map store results back; only one real sku is
    /// remembered at a time.
    /// </summary>
    public static bool _testPurchaseMode;
    public static string _testPurchaseSku;

    /// <summary>
    /// Used by GetUsdPriceForSku to try a price key both with and without this prefix.
    /// </summary>
    public const string REAL_SKU_PREFIX = "twd.";
    public const string SKU_PREFIX = "";
    public const string OTHER_PLATFORM_SKU_PREFIX = "twd.";

    /// <summary>
    /// Disk cache key for the raw sku text taken from tuning data; GetSkusFromCache reads it back
    /// at startup.
    /// </summary>
    public const string SKUS_CACHE = "skus.txt";

    /// <summary>
    /// VIP tiers scanned by GetVipPointsForSku, which reads index 5 directly when no tier is
    /// cheaper than the sku, so at least six entries are needed.
    /// </summary>
    public IapPackageData[] _packageData;

    /// <summary>
    /// Gate for inventory queries: set by BillingSupportedEvent, cleared when the store returns
    /// zero products; QueryInventoryCor and RefreshPurchaseData do nothing while it is false.
    /// </summary>
    public bool _billingPreSupported;
    /// <summary>
    /// True after a successful inventory result and false after an init failure; Purchase refuses
    /// to start while it is false.
    /// </summary>
    public bool _billingSupported;
    /// <summary>
    /// Verified USD added since Init during this session; AddPurchasedSkuVerified adds to it, and
    /// this class does not persist it.
    /// </summary>
    public float _USDSpendToday;
    /// <summary>
    /// Lowercased ISO code taken from the first product of the first successful init and not
    /// replaced afterwards.
    /// </summary>
    public string _currencyCode;

    /// <summary>
    /// Set once a sku list has been parsed, from the cache or from tuning data; both query paths
    /// return early until then.
    /// </summary>
    public bool _gotTuningData { get; private set; }

    /// <summary>
    /// Sku ids registered with the store; the length is the product count QueryInventoryEvent
    /// expects back.
    /// </summary>
    public string[] _masterSkuList;

    /// <summary>
    /// USD price per sku, keyed as written in the sku text; ProcessSkus replaces the whole
    /// dictionary on every parse.
    /// </summary>
    private Dictionary<string, float> _skuUsdPrices;

    /// <summary>
    /// Raw sku text loaded from the disk cache, compared with incoming tuning data so identical
    /// text is not parsed twice.
    /// </summary>
    public string _skusCache;


    /// <summary>
    /// The store operation in flight, where nothing means idle; the same values name the queued
    /// operation in _pendingIapCommand.
    /// </summary>
    private enum IapStoreState
    {
        nothing,
        doingPurchase,
        doingConsume,
        doingQueryInventory,
    }
    private IapStoreState _iapStoreState;
    private string _purchaseError;
    private string _purchaseSku;
    /// <summary>
    /// When true, the next successful purchase goes straight back to idle, with no consume,
    /// verification or success callbacks.
    /// </summary>
    private bool _dontConsumeNext;

    /// <summary>
    /// Last store init error text, shown in Purchase's failure message; cleared by
    /// RefreshPurchaseData before it re-queries.
    /// </summary>
    private string _billingInitError;

    /// <summary>
    /// Single-slot queue: a newer request overwrites an older one, and the sku, force flag,
    /// tracking event and check below belong to it.
    /// </summary>
    private IapStoreState _pendingIapCommand;
    private string _pendingIapSku;
    private bool _pendingIapForceQueryInventory;
    private TrackingEvent _pendingTrackingEvent;

    /// <summary>
    /// Tracking event for the purchase in progress; it goes into new signature checks and order
    /// tracking, and failure paths null it.
    /// </summary>
    private TrackingEvent _trackingEvent;

    /// <summary>
    /// Check for the purchase in progress; the pending check is what a retried failure saves so the
    /// replay continues with the same check.
    /// </summary>
    private IapSignatureCheck _currentIapCheck;
    private IapSignatureCheck _pendingIapCheck;

    /// <summary>
    /// Consecutive init failures; each failure increments it and passes it as the retry delay, so
    /// waits grow 1, 2, 3 and so on; success or a refresh resets it.
    /// </summary>
    private int _queryInventoryRetries;

    public static IapManager instance;

    /// <summary>
    /// Set by RestorePurchases so the next inventory result or init failure reports restore
    /// results; cleared once it has been reported.
    /// </summary>
    private bool _restorePurchasesAttempt;

    /// <summary>
    /// Earliest Time.time for an unforced inventory query; each query pushes it 30 seconds ahead,
    /// and a sku count mismatch zeroes it so the next query can run at once.
    /// </summary>
    private float _nextQueryInventoryTime;
    /// <summary>
    /// Throttle for unforced pending-purchase dialogs, which show at most once per 300 seconds.
    /// </summary>
    private float _pendingSkuMessageNextTime;

    private int _expectedQueryInventorySkuCount;

    /// <summary>
    /// Private events filled only through AddCallbacks and RemoveCallbacks.
    /// </summary>
    private event Action _queryInventoryCb;
    private event Action<string> _failCb;
    private event Action<GenericStoreProduct> _successCb;
    /// <summary>
    /// Raised at the end of RunSuccessCbCor after the success callback; the verified event below is
    /// raised at the end of AddPurchasedSkuVerified.
    /// </summary>
    public event Action _afterSuccessCbUnverified;
    public event Action _afterSuccessCbVerified;

    /// <summary>
    /// Called from AddPurchasedSkuUnverified with the total number of purchases of all skus
    /// starting with "coin" or "promo" respectively.
    /// </summary>
    public static Action<int> _onCoinSkuBought;
    public static Action<int> _onPromoSkuBought;

    void Awake()
    {
        instance = this;
        Init();
    }

    /// <summary>
    /// Both billing flags are cleared just before they are tested, so control reaches
    /// BillingSupportedEvent; the inventory query it starts does nothing until a sku list has been
    /// parsed.
    /// </summary>
    public void Init()
    {
        _billingPreSupported = false;
        _billingSupported = false;
        _USDSpendToday = 0f;
        DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
        _queryInventoryRetries = 0;
        if (_billingSupported)
        {
            Debug.Log("IapManager: init but _billingSupported, so not doing anything");
            return;
        }
        if (_billingPreSupported)
        {
            Debug.Log("IapManager: init but _billingPreSupported, so calling BillingSupportedEvent()");
            BillingSupportedEvent();
        }
        else
        {
            Debug.Log("IapManager: init normal, so calling BillingSupportedEvent()");
            BillingSupportedEvent();
        }
    }

    /// <summary>
    /// Drops store-reported unconsumed skus when persisted data loads; the next inventory result
    /// fills the set again.
    /// </summary>
    private void OnDataLoaded(PersistedData persistedData)
    {
        _unconsumedPurchases.Clear();
    }

    /// <summary>
    /// With no cached file nothing happens and GotTuningData supplies the list later; with one,
    /// GotSkus can start an inventory query if billing is already pre-supported.
    /// </summary>
    public void GetSkusFromCache()
    {
        byte[] bytes = FCDiskUtility.instanceCache.Get(SKUS_CACHE);
        if (bytes != null)
        {
            _skusCache = bytes.GetStringUtf8();
            ProcessSkus(_skusCache);
            GotSkus();
        }
    }

    /// <summary>
    /// Tuning-data sku updates are only processed after this has registered the callback.
    /// </summary>
    public void AfterLoaded()
    {
        TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
    }

    private void GotTuningData(TuningData data)
    {
        // Identical tuning text to the cached text is skipped; otherwise it is parsed, written to
        // the cache for the next start, and GotSkus may trigger another inventory query.
        if (_skusCache == null || _skusCache != TuningDataManager._data.skus)
        {
            ProcessSkus(TuningDataManager._data.skus);
            FCDiskUtility.instanceCache.Add(SKUS_CACHE, TuningDataManager._data.skus.GetBytesUtf8());
            GotSkus();
        }
    }

    private void ProcessSkus(string skus)
    {
        // A fresh dictionary, so prices from an earlier list are dropped; ParseSkus fills it and
        // returns the ids in the list.
        _skuUsdPrices = new Dictionary<string, float>();
        _masterSkuList = IapHelpers.ParseSkus(skus, _skuUsdPrices);
    }

    private void GotSkus()
    {
        _gotTuningData = true;
        if (_billingPreSupported)
        {
            BillingSupportedEvent();
        }
    }

    /// <summary>
    /// Constant false here, so IsInitialized always checks the store objects and RunSuccessCbCor
    /// skips its free-purchase recording.
    /// </summary>
    public static bool IsFreeIap()
    {
        return false;
    }

    /// <summary>
    /// A sku is valid only once the store has returned a price for it, so every sku is invalid
    /// before the first successful inventory result.
    /// </summary>
    public bool IsValidSku(string sku)
    {
        if (string.IsNullOrEmpty(sku))
            return false;

        if (_skuPrices != null)
        {
            if (_skuPrices.ContainsKey(sku) || (!string.IsNullOrEmpty(IapManager.SKU_PREFIX) && _skuPrices.ContainsKey(IapManager.SKU_PREFIX + sku)))
                return true;
        }

        return false;
    }

    /// <summary>
    /// A pending sku shows its dialog with the throttle bypassed; otherwise both billing flags must
    /// be true before a forced refresh runs with the restore flag set for QueryInventoryEvent to
    /// report on.
    /// </summary>
    public void RestorePurchases()
    {
        string orderedSku = HasOwedOrUnconsumedSku();
        if (!string.IsNullOrEmpty(orderedSku))
        {
            ShowPendingSkuDialog(orderedSku, true, true);
        }
        else if (!_billingPreSupported || !_billingSupported)
        {
            UiManager.instance.ShowGenericDialog("Restore Purchases Failed", "Restore Purchases failed: billing is not supported. \nRestarting the app or your phone might fix this.", null, "Ok", "No");
        }
        else
        {
            _restorePurchasesAttempt = true;
            RefreshPurchaseData(null, true);
        }
    }

    /// <summary>
    /// When the sku is already unconsumed or owed, the store is not queried: inventory callbacks
    /// run with current data and any pending command replays.
    /// </summary>
    public void RefreshPurchaseData(string sku = null, bool force = true)
    {
        if (!string.IsNullOrEmpty(sku) && HasUnconsumedSku(sku))
        {
            RunQueryInventoryCb();
        }
        else if (!string.IsNullOrEmpty(sku) && HasOwedSku(sku))
        {
            RunQueryInventoryCb();
        }
        else
        {
            if (_billingPreSupported)
            {
                // A manual refresh starts the retry count and error text over before querying.
                _billingInitError = null;
                _queryInventoryRetries = 0;
                QueryInventory(force);
            }
        }
    }

    private void BillingSupportedEvent()
    {
        _billingPreSupported = true;
        Debug.Log("IapManager: BillingSupportedEvent, got tuning data = " + _gotTuningData);
        QueryInventory();
    }

    /// <summary>
    /// The coroutine runs on Brain.instance rather than on this component.
    /// </summary>
    private void QueryInventory(bool force = true)
    {
        if (_gotTuningData)
        {
            Brain.instance.StartCoroutine(QueryInventoryCor(force));
        }
    }

    public void InitializeUnityIap()
    {
        // An initialized store is not re-queried, so prices and the unconsumed set keep their
        // earlier values; the state is reset to idle so queued work can replay.
        if (IsInitialized())
        {
            Debug.Log("IapManager.InitializeUnityIap: already init, bailing out");
            _iapStoreState = IapStoreState.nothing;
            RunQueryInventoryCb();
        }
        else
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // Every master sku is registered as consumable; UnityPurchasing.Initialize later calls
            // back OnInitialized or OnInitializeFailed.
            for (int i = 0; i < _masterSkuList.Length; ++i)
            {
                builder.AddProduct(_masterSkuList[i], ProductType.Consumable);
            }
            Debug.Log("IapManager.InitializeUnityIap: running UnityPurchasing.Initialize (this also does query inventory)");
            UnityPurchasing.Initialize(this, builder);
        }
    }

    bool IsInitialized()
    {
        if (IsFreeIap())
            return true;

        return _storeController != null && _storeExtensionProvider != null;
    }

    IEnumerator QueryInventoryCor(bool force)
    {
        // While busy, a query is queued unless the busy operation is itself a query, which already
        // brings fresh inventory.
        if (_iapStoreState != IapStoreState.nothing)
        {
            Debug.Log("IapManager: QueryInventoryCor: not querying inventory because we're already doing something: " + _iapStoreState);
            if (_iapStoreState != IapStoreState.doingQueryInventory)
            {
                _pendingIapCommand = IapStoreState.doingQueryInventory;
                _pendingIapForceQueryInventory = force;
            }
            yield break;
        }

        if (!_billingPreSupported)
        {
            Debug.Log("IapManager: QueryInventoryCor: not querying inventory because _billingPreSupported = false");
            yield break;
        }

        // force is ignored during the first 120 seconds of real time: a forced call at 60 seconds
        // still waits for the 30-second throttle, while one at 200 seconds runs at once.
        if (force && Time.realtimeSinceStartup <= 120)
            force = false;

        if (force || Time.time >= _nextQueryInventoryTime)
        {
            _nextQueryInventoryTime = Time.time + 30;
            QueryInventoryInternal();
            yield break;
        }
        else
        {
            Debug.Log("IapManager: QueryInventoryCor: not querying inventory because time. " + Time.time + " vs " + _nextQueryInventoryTime);
        }
    }

    /// <summary>
    /// Unlike QueryInventoryCor, this path has no throttle or pre-supported check;
    /// OnInitializeFailed retries arrive here directly.
    /// </summary>
    private void QueryInventoryInternal()
    {
        if (!_gotTuningData)
        {
            return;
        }

        if (_iapStoreState != IapStoreState.nothing)
        {
            Debug.Log("IapManager: QueryInventoryInternal: not querying inventory because we're already doing something: " + _iapStoreState);
            _pendingIapCommand = IapStoreState.doingQueryInventory;
            _pendingIapForceQueryInventory = true;
            return;
        }

        // The waiter started here is cancelled by RunQueryInventoryCb and by the success and
        // failure paths.
        Brain.instance.RunIapQueryInventoryWaiter();
        // The state is set before init so requests that arrive meanwhile are queued.
        _iapStoreState = IapStoreState.doingQueryInventory;
        _expectedQueryInventorySkuCount = _masterSkuList.Length;
        Debug.Log("IapManager: QueryInventoryInternal: querying inventory with " + _expectedQueryInventorySkuCount.ToString("N0") + " skus");
        InitializeUnityIap();
    }

    /// <summary>
    /// Example: in test mode, "coins_1" returns the fixed test id and leaves _testPurchaseSku as
    /// "coins_1"; outside test mode the sku is returned unchanged.
    /// </summary>
    public static string GetOverrideSku(string sku)
    {
        if (_testPurchaseMode)
        {
            _testPurchaseSku = sku;
            sku = ("android.test.purchased");
        }
        return sku;
    }

    public static string GetNormalSku(string sku)
    {
        if (_testPurchaseMode && sku == ("android.test.purchased"))
        {
            sku = _testPurchaseSku;
        }
        return sku;
    }

    #region init
    /// <summary>
    /// The store calls this once init succeeds; each product is recorded with its price, test ids
    /// are mapped back, and products with a receipt are passed on as unconsumed with their
    /// transaction id.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("IapManager.Init: success!");
        _storeController = controller;
        _storeExtensionProvider = extensions;

        List<GenericStoreProduct> allSkus = new List<GenericStoreProduct>();
        List<GenericStoreProduct> unconsumedPurchases = new List<GenericStoreProduct>();
        var products = _storeController.products.all;
        for (int i = 0, imax = products.Length; i < imax; ++i)
        {
            Product product = products[i];
            allSkus.Add(new GenericStoreProduct(
                GetNormalSku(product.definition.id),
                product.metadata.localizedPriceString));
            if (_currencyCode == null)
            {
                _currencyCode = product.metadata.isoCurrencyCode.ToLower();
            }
            if (product.hasReceipt)
            {
                unconsumedPurchases.Add(new GenericStoreProduct(
                    GetNormalSku(product.definition.id),
                    product.metadata.localizedPriceString,
                    product.transactionID));
            }
        }
        QueryInventoryEvent(allSkus, unconsumedPurchases);
    }

    /// <summary>
    /// Applies a store inventory: it checks the count, records prices, rebuilds the unconsumed set,
    /// shows pending-purchase dialogs, reports restore results and finally runs inventory
    /// callbacks.
    /// </summary>
    private void QueryInventoryEvent(List<GenericStoreProduct> skus, List<GenericStoreProduct> purchases)
    {
        int numSkus = skus.Count;
        Debug.Log(string.Format("IapManager: QueryInventoryEvent success. got {0} skus. currency={1}",
            numSkus, _currencyCode));

        if (skus.Count != _expectedQueryInventorySkuCount)
        {
            string err = "ERROR! Expected sku count did not match returned sku count! " + _expectedQueryInventorySkuCount + " vs " + numSkus;
            Debug.LogError(err);

            StringBuilder sb = new StringBuilder();
            sb.Append("Skus received:");
            foreach (var skuSpecifics in skus)
            {
                sb.AppendFormat(" {0}:{1}", skuSpecifics.productId, skuSpecifics.price);
            }
            // Zeroing the next-query time lets the next unforced query run immediately.
            _nextQueryInventoryTime = 0; //keep trying
            Debug.LogError(sb);
        }

        // Zero products turns off pre-support, so later queries stop until BillingSupportedEvent
        // runs again, yet _billingSupported is still set true below.
        if (numSkus == 0)
        {
            Debug.LogError("IapManager.QueryInventoryEvent: 0 skus found");
            ConsoleLog.instance.SendLogDump(true);
            _billingPreSupported = false;
        }
        else
        {
            _billingPreSupported = true;
        }

        _queryInventoryRetries = 0;
        _billingSupported = true;
        _iapStoreState = IapStoreState.nothing;

        StringBuilder sb1 = new StringBuilder();
        sb1.Append("IapManager: got products:");
        foreach (var skuSpecifics in skus)
        {
            // The first price seen for an id is kept; later inventories do not overwrite it.
            if (!_skuPrices.ContainsKey(skuSpecifics.productId))
                _skuPrices.Add(skuSpecifics.productId, skuSpecifics.price);
            sb1.AppendFormat(" {0}:{1}", skuSpecifics.productId, skuSpecifics.price);
        }
        Debug.Log(sb1.ToString());

        bool anyDialogsShown = false;
        _unconsumedPurchases.Clear();
        string sku = null;
        // Non-promo purchases get a dialog at once; promo ones are deferred. Only the last promo
        // after the last non-promo survives: for promoA, coins1, promoB the loop shows coins1 and
        // promoB is shown after the loop.
        for (int i = 0; i < purchases.Count; ++i)
        {
            var purchase = purchases[i];
            // Purchases without an order id are skipped entirely.
            if (purchase.orderId.IsNotEmpty())
            {
                Debug.Log("got unconsumed purchase. saving it. sku=" + purchase.productId + " orderId=" + purchase.orderId);
                _unconsumedPurchases.Add(purchase.productId);

                if (purchase.productId.Contains("promo"))
                {
                    sku = purchase.productId;
                }
                else
                {
                    ShowPendingSkuDialog(purchase.productId, _restorePurchasesAttempt, false);
                    sku = null;
                }
                anyDialogsShown = true;
            }
        }

        if (!string.IsNullOrEmpty(sku))
        {
            ShowPendingSkuDialog(sku, _restorePurchasesAttempt, false);
        }

        // At most one owed sku gets a dialog: the first non-subscription one in set enumeration
        // order.
        if (DataPersister.instance._data.owedSkus != null)
        {
            foreach (var owedSku in DataPersister.instance._data.owedSkus)
            {
                if (owedSku.Contains("sub"))
                    continue;
                ShowPendingSkuDialog(owedSku);
                anyDialogsShown = true;
                break;
            }
        }

        if (_restorePurchasesAttempt)
        {
            _restorePurchasesAttempt = false;

            // Promo purchases count as shown here even though ShowPendingSkuDialog displays
            // nothing for them.
            if (!anyDialogsShown)
            {
                ShowNoPurchasesToRestoreDialog();
            }
        }

        RunQueryInventoryCb();
    }

    public void ShowNoPurchasesToRestoreDialog()
    {
        UiManager.instance.ShowGenericDialog("Restore Purchases Failed",
                "We couldn't find any purchases to be restored.",
                null, "OK");
    }

    /// <summary>
    /// force bypasses the 300-second throttle; whenever the branch runs the timer is reset, even
    /// for promo skus, for which no dialog is displayed.
    /// </summary>
    public void ShowPendingSkuDialog(string sku, bool force = false, bool showNoPurchasesToRestoreForPromo = false)
    {
        bool showIt = false;
        if (force || Time.time >= _pendingSkuMessageNextTime)
        {
            showIt = true;
            _pendingSkuMessageNextTime = Time.time + 300f;
            string toClaim = null;

            // Checks run in this order, so a sku containing both "unlock" and "bank" gets the
            // unlock text.
            if (sku.Contains("promo"))
            {
                toClaim = "To get your on-sale purchase, open up the sale window again.\n";
                showIt = false;
            }
            else if (sku.Contains("unlock"))
            {
                toClaim = "To claim your unlock, enter any locked machine.\n";
            }
            else if (sku.Contains("bank"))
            {
                toClaim = "To get your piggy bank coins, click the piggy bank.\n";
            }
            else
            {
                toClaim = "To get your coins, open up the Coin Store.\n";
            }

            if (showIt)
            {
                string msg = string.Format("You have a purchase waiting for you: {0}.\n{1}" +
                    "  If you need additional help, contact us from the Options screen.", sku, toClaim);
                // Skipped when the open full-screen window shows its own pending-sku message.
                if (UiManager.instance._currentFullScreenWindow == null || !UiManager.instance._currentFullScreenWindow.HasCustomPendingSkuMessage())
                {
                    UiManager.instance.ShowGenericDialog("Found Pending Purchase!", msg, null);
                }
            }
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        OnInitializeFailed(error.ToString());
    }

    /// <summary>
    /// Clears busy state and purchase support, reports a pending restore as failed, then schedules
    /// QueryInventoryInternal with a delay one step longer; each further failure schedules another
    /// attempt.
    /// </summary>
    public void OnInitializeFailed(string error)
    {
        Debug.Log("IapManager: QueryInventoryFailedEvent, retries=" + _queryInventoryRetries);
        Debug.Log(error);
        Debug.Log("Skus: " + string.Join(", ", _masterSkuList));
        _billingInitError = error;
        _iapStoreState = IapStoreState.nothing;
        _billingSupported = false;

        if (_restorePurchasesAttempt)
        {
            _restorePurchasesAttempt = false;
            UiManager.instance.ShowGenericDialog("Restore Purchases Failed",
                    "Restore Purchases failed: could not query the store. " + error, null, "OK");
        }

        _queryInventoryRetries++;
        HelperMethods.CallAfterDelay(QueryInventoryInternal, _queryInventoryRetries);
    }

    /// <summary>
    /// "???" is the sentinel that Purchase checks to reject skus with no store price.
    /// </summary>
    public string GetPriceForSku(string sku)
    {
        if (!string.IsNullOrEmpty(sku) && _skuPrices != null && _skuPrices.ContainsKey(sku))
            return _skuPrices[sku];
        return "???";
    }

    /// <summary>
    /// Takes the first tier cheaper than the sku and uses the tier before it as the rate. With tier
    /// prices 200,100,50,20,10,5 and a 30 USD sku, 20 at index 3 matches, so the 50 tier sets
    /// points = vipPoints/50 × 30. A match at index 0 uses index 0, and no match uses index 5.
    /// </summary>
    public float GetVipPointsForSku(Brain brain, string sku)
    {
        float usdPrice = GetUsdPriceForSku(sku);
        IapPackageData package = null;
        for (int i = 0; i < _packageData.Length; ++i)
        {
            if (_packageData[i].dollarPrice < usdPrice)
            {
                if (i == 0)
                {
                    package = _packageData[0];
                }
                else
                {
                    package = _packageData[i - 1];
                }
                break;
            }
        }

        if (package == null)
        {
            package = _packageData[5];
        }

        float pointsPerDollar = package.vipPoints / package.dollarPrice;
        return pointsPerDollar * usdPrice;
    }

    /// <summary>
    /// Tries the key with the prefix removed, then with it added: "twd.coins" looks up "coins" and
    /// then "twd.coins". Replace removes every occurrence of the prefix, not just a leading one.
    /// </summary>
    public float GetUsdPriceForSku(string sku)
    {
        if (string.IsNullOrEmpty(sku))
        {
            RemoteSaves.instance.UploadUserError("MAT", "GetUsdPriceForSku: sku is null or empty");
            return 12.34f;
        }
        // An unknown sku is reported and priced at 0, which downstream adds nothing to verified
        // spend.
        string skuNoPrefix = sku.Replace(REAL_SKU_PREFIX, string.Empty);
        string skuPrefix = REAL_SKU_PREFIX + skuNoPrefix;
        if (_skuUsdPrices.ContainsKey(skuNoPrefix))
        {
            return _skuUsdPrices[skuNoPrefix];
        }
        if (_skuUsdPrices.ContainsKey(skuPrefix))
        {
            return _skuUsdPrices[skuPrefix];
        }
        RemoteSaves.instance.UploadUserError("IAP", string.Format("GetUsdPriceForSku: missing sku: {0}", sku));
        return 0f;
    }

    /// <summary>
    /// Returns the first key in dictionary order that contains the text and whose price equals
    /// exactly, using float equality.
    /// </summary>
    public string GetSkuForPrice(string skuContains, float price)
    {
        if (skuContains.IsEmpty())
        {
            Debug.LogError("IapManager.GetSkuForPrice: Need a string to know which sku type to return.");
            return null;
        }

        foreach (var kvp in _skuUsdPrices)
        {
            if (kvp.Key.Contains(skuContains) && kvp.Value == price)
            {
                return kvp.Key;
            }
        }

        Debug.LogError("IapManager.GetSkuForPrice: no sku containing " + skuContains + " for price: " + price);
        return null;
    }
    #endregion

    #region purchase
    /// <summary>
    /// The flag is set after Purchase because Purchase clears it before starting the store request;
    /// the store's later response then skips consumption. Only a fail callback is registered, and
    /// it removes itself.
    /// </summary>
    public void PurchaseWithoutConsume(string sku)
    {
        AddCallbacks(null, PurchaseWithoutConsumeFailCallback, null);
        Purchase(new PurchaseRequest(sku, TreasurePrizeType.None), new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.None));
        _dontConsumeNext = true;
    }

    void PurchaseWithoutConsumeFailCallback(string errorMsg)
    {
        RemoveCallbacks(null, PurchaseWithoutConsumeFailCallback, null);
        Debug.Log("IapManager: PurchaseWithoutConsume error: " + errorMsg);
    }

    public void Purchase(IapPackageData package, TrackingEvent trackingEvent)
    {
        // Coin and gem amounts are cast to ulong for tracking, so any fractional part is dropped.
        double amt = package.FinalCoinAmount();
        trackingEvent.coin_source = (ulong)amt;
        trackingEvent.vip_bonus = (ulong)package.GetVipAddCoinAmount();
        trackingEvent.gem_source = (ulong)package.gemAmount;
        Purchase(new PurchaseRequest(package.sku, TreasurePrizeType.None, amt), trackingEvent);
    }

    /// <summary>
    /// The checks run in order: newer save, known price, guid present, already owed, already
    /// unconsumed, busy, billing supported; only after all of them does a store purchase start.
    /// </summary>
    public void Purchase(PurchaseRequest pr, TrackingEvent trackingEvent)
    {
        if (UiManager.instance._getNewestSave)
        {
            RunFailCb("Error: you have a newer save available. Please return to the lobby.");
            return;
        }

        string normalSku = GetNormalSku(pr._sku);
        Debug.Log("IapManager: Purchase: " + normalSku);
        if (GetPriceForSku(normalSku) == "???")
        {
            Debug.LogError("Error! this sku price is not found! " + normalSku);
            RunFailCb("Price not found.");
            return;
        }

        if (DataPersister.instance == null || DataPersister.instance._data == null || string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            Debug.Log("IapManager: Purchase: guid is not set yet.");
            RunFailCb("We're still setting up your game. Please try your purchase in a couple of minutes.");
            return;
        }

        // An owed sku succeeds again with no store call; RunSuccessCbCor adds it to the owed set
        // again.
        if (HasOwedSku(normalSku))
        {
            Debug.Log("IapManager: Purchase: already own sku. " + normalSku);
            _trackingEvent = trackingEvent;
            RunSuccessCb(new GenericStoreProduct(normalSku, null, trackingEvent));
            return;
        }

        // Goes straight to consume and verify with no new check; it relies on _currentIapCheck
        // already being set, and otherwise ConsumePurchasedEventAndroid fails with an internal
        // error.
        if (HasUnconsumedSku(normalSku))
        {
            Debug.LogError("IapManager: Purchase: already own sku, but need to consume it. sku=" + normalSku + ". not supported in unity IAP!");
            ConsoleLog.instance.SendLogDump(true);
            _trackingEvent = trackingEvent;
            ConsumePurchasedEventAndroid(new GenericStoreProduct(normalSku, null, trackingEvent));
            return;
        }

        _dontConsumeNext = false;

        // The request is queued either way; the fail callback runs unless the busy operation is an
        // inventory query, which replays the purchase afterwards.
        if (_iapStoreState != IapStoreState.nothing)
        {
            if (_iapStoreState != IapStoreState.doingQueryInventory)
            {
                RunFailCb("Error: invalid state for purchase: " + _iapStoreState.ToString());
            }
            _pendingIapCommand = IapStoreState.doingPurchase;
            _pendingIapSku = normalSku;
            _pendingTrackingEvent = trackingEvent;
            return;
        }

        if (!_billingSupported)
        {
            if (string.IsNullOrEmpty(_billingInitError))
                RunFailCb("Error: Store initialization failed.");
            else
                RunFailCb("Store error: " + _billingInitError);
            // A forced refresh is requested so a later attempt may find billing working.
            RefreshPurchaseData(null, true);
            return;
        }

        // The busy state is set before the store call so concurrent requests queue; the override
        // sku is applied only to the id sent to the store.
        _iapStoreState = IapStoreState.doingPurchase;
        _purchaseSku = normalSku;
        _trackingEvent = trackingEvent;
        Brain.instance.RunIapStoreWaiter();
        SocialNetworkFacebook.SetPortraitEnabled();
        _currentIapCheck = new IapSignatureCheck(trackingEvent);
        PurchaseSku(GetOverrideSku(_purchaseSku));
    }
    #endregion

    /// <summary>
    /// The payload defaults to the save guid. Test mode starts the purchase by id, without the
    /// availability check used for real skus.
    /// </summary>
    public void PurchaseSku(string sku, string payload = null)
    {
        if (IsInitialized())
        {
            if (_testPurchaseMode)
            {
                _storeController.InitiatePurchase(sku, payload != null ? payload : DataPersister.instance._data.guid);
                return;
            }

            Product product = _storeController.products.WithID(sku);
            if (product != null && product.availableToPurchase)
            {
                _storeController.InitiatePurchase(product, payload != null ? payload : DataPersister.instance._data.guid);
            }
            else
            {
                string err = (product == null) ? " sku not found" : "product not available for purchase";
                Debug.LogError("IapManager.PurchaseSku: Error, sku=" + sku + ", " + err);
                RunFailCb(err);
            }
        }
        else
        {
            var err = "not initialized yet";
            Debug.LogError("IapManager.PurchaseSku: Error, sku=" + sku + ", " + err);
            RunFailCb(err);
        }
    }

    #region purchase_response
    /// <summary>
    /// The store callback for a completed transaction, including ones not started here, in which
    /// case a check is created from whatever tracking event is current. Returning Complete tells
    /// the store that processing is finished; delivery is then carried by the owed skus.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (_currentIapCheck == null)
        {
            _currentIapCheck = new IapSignatureCheck(_trackingEvent);
        }
        _currentIapCheck.AddPurchase(args.purchasedProduct);
        Debug.Log("IapManager.ProcessPurchase: " + _currentIapCheck.ToString());
        SocialNetworkFacebook.SetPortraitDisabled();

        Product purchase = args.purchasedProduct;
        if (purchase == null || purchase.definition == null || purchase.definition.id.IsEmpty())
        {
            // purchase or sku is null
            RemoteSaves.instance.UploadUserError("IAP", string.Format("error: Purchase or purchase sku is null"));
            // A purchase without a product or sku flags the save as shady and fails with response
            // code 0, so no retry is attempted.
            DataPersister.instance._data.shady = true;
            PurchaseFailedEvent("Store error. Please try again.", 0);
        }
        else
        {
            GenericStoreProduct storeProduct = new GenericStoreProduct(
                GetNormalSku(purchase.definition.id),
                purchase);
            PurchaseSucceededEvent(storeProduct);
        }

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Only the last IAP_RECEIPT_LIST_SIZE receipts are kept, so older repeats are not caught; a
    /// repeat flags the save as shady.
    /// </summary>
    public bool IsUniqueReceipt(string receipt)
    {
        if (DataPersister.instance._data.iapReceipts.Contains(receipt))
        {
            DataPersister.instance._data.shady = true;
            return false;
        }
        return true;
    }

    public void AddReceipt(string receipt, string sku, TrackingEvent te, bool isSandbox)
    {
        // A purchase counts as sandbox when flagged, when the tracking event is dev, or for
        // admins; sandbox purchases skip the revenue reports below.
        if (isSandbox || (te != null && te.dev) || DataPersister.IsAdmin)
        {
            isSandbox = true;
            if (te != null) te.dev = true;
        }

        List<string> iapReceipts = DataPersister.instance._data.iapReceipts;

        // Until the list is full the index is untouched. When it is full, an index of 103
        // overwrites slot 3 and becomes 104.
        if (iapReceipts.Count < IAP_RECEIPT_LIST_SIZE)
        {
            iapReceipts.Add(receipt);
        }
        else
        {
            iapReceipts[DataPersister.instance._data.iapRIdx % IAP_RECEIPT_LIST_SIZE] = receipt;
            DataPersister.instance._data.iapRIdx++;
        }

        float usd = GetUsdPriceForSku(sku);
        AddPurchasedSkuVerified(sku, usd, receipt, isSandbox);
        // The save happens after verified spend is recorded so the receipt and the spend persist
        // together.
        DataPersister.instance.SaveData(true, false, true);

        if (!isSandbox)
        {
            var adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_PURCHASE_EVENT_TOKEN");
            adjustEvent.setRevenue(usd, "USD");
            com.adjust.sdk.Adjust.trackEvent(adjustEvent);
        }

        if (!isSandbox)
        {
            var gameEvent = new DeltaDNA.GameEvent("revenue");
            gameEvent.AddParam("USD", usd);
            gameEvent.AddParam("receipt", receipt);
            gameEvent.AddParam("sku", sku);
            gameEvent.AddParam("playerBank", (double)DataPersister.instance._data.numCoins);
            gameEvent.AddParam("playerLevel", (int)DataPersister.instance._data.xpLevel);
            DeltaDNA.DDNA.Instance.RecordEvent((DeltaDNA.GameEvent)gameEvent);
        }
    }

    /// <summary>
    /// Marks the current tracking event successful with the order id and a normalized sku before
    /// recording the new order.
    /// </summary>
    private void NewOrderTracking(string orderId, Product p)
    {
        if (_trackingEvent != null)
        {
            _trackingEvent.success = true;
            _trackingEvent.txt_val = orderId;
            if (_trackingEvent.sku.IsNotEmpty())
                _trackingEvent.sku = GetNormalSku(_trackingEvent.sku);
        }
        PurchaseTrackingEventStorageManager.PurchaseTracking_NewOrder(orderId, _trackingEvent, p);
    }

    private void PurchaseSucceededEvent(GenericStoreProduct purchase)
    {
        Debug.Log("IapManager.PurchaseSucceededEvent: success!");
        // Every waiter is cancelled because the store has answered.
        Brain.instance.CancelIapQueryInventoryWaiter();
        Brain.instance.CancelIapStoreWaiter();
        Brain.instance.CancelIapFailWaiter();
        _purchaseError = null;

        // The no-consume path returns to idle without success callbacks or a pending replay.
        if (_dontConsumeNext)
        {
            _dontConsumeNext = false;
            _iapStoreState = IapStoreState.nothing;
        }
        else
        {
            _iapStoreState = IapStoreState.doingConsume;
            Brain.instance.RunIapStoreWaiter();
            ConsumePurchasedEventAndroid(purchase);
        }
    }

    /// <summary>
    /// Passes -1, so only the text of the failure reason can select a retry below.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.LogError("IapManager.OnPurchaseFailed: sku=" + product.definition.storeSpecificId + ", reason=" + failureReason);
        PurchaseFailedEvent(failureReason.ToString(), -1);
    }

    public void PurchaseFailedEvent(string error)
    {
        PurchaseFailedEvent(error, -1);
    }

    /// <summary>
    /// A -1002 response or matching text re-queues the current operation, and code 7 or "Item
    /// Already Owned" queues a consume. A retry leaves the state busy and runs no callback; the
    /// saved command replays only once RunPendingIapCommand later finds the state idle.
    /// </summary>
    public void PurchaseFailedEvent(string error, int responseCode)
    {
        Debug.Log("IapManager: PurchaseFailedEvent: " + responseCode + ", " + error);

        bool retry = false;
        if (responseCode == -1002 || error.Contains("-1002:Bad response received"))
        {
            _pendingIapCommand = _iapStoreState;
            retry = true;
        }
        if (responseCode == 7 || error.Contains("7:Item Already Owned"))
        {
            _pendingIapCommand = IapStoreState.doingConsume;
            retry = true;
        }

        // The sku, tracking event and check are all saved so the replay continues the same
        // purchase.
        if (retry)
        {
            _pendingIapSku = _purchaseSku;
            _pendingTrackingEvent = _trackingEvent;
            _pendingIapCheck = _currentIapCheck;
        }
        else
        {
            SocialNetworkFacebook.SetPortraitDisabled();
            _trackingEvent = null;
            _purchaseError = error;
            _iapStoreState = IapStoreState.nothing;
            RunFailCb(error);
        }
    }

    /// <summary>
    /// Starts the fail waiter with a cancellation message; success paths cancel it.
    /// </summary>
    public void OnResumePause()
    {
        Brain.instance.RunIapFailWaiter("Purchase cancelled.");
    }

    /// <summary>
    /// Ends in the same state as a non-retried failure.
    /// </summary>
    public void AfterFailWait(string error)
    {
        Debug.Log("IapManager: PurchaseFailedEvent - AfterFailWait: " + error);
        SocialNetworkFacebook.SetPortraitDisabled();
        _purchaseError = error;
        _iapStoreState = IapStoreState.nothing;
        RunFailCb(error);
    }

    /// <summary>
    /// Normalizes the sku, removes it from the unconsumed set, rejects a repeated order id, then
    /// starts signature verification on the current check.
    /// </summary>
    private void ConsumePurchasedEventAndroid(GenericStoreProduct purchase)
    {
        if (purchase == null || string.IsNullOrEmpty(purchase.productId))
        {
            // purchase or sku is null
            RemoteSaves.instance.UploadUserError("IAP", string.Format("error: purchase or productId is null"));
            DataPersister.instance._data.shady = true;
            PurchaseFailedEvent("Store error. Please try again.", 0);
            return;
        }

        purchase.productId = (GetNormalSku(purchase.productId));
        if (_unconsumedPurchases != null)
        {
            _unconsumedPurchases.Remove(purchase.productId);
        }

        if (purchase.orderId.IsNotEmpty() && !IsUniqueReceipt(purchase.orderId))
        {
            PurchaseFailedEvent("Not a unique receipt: purchase.orderId", 0);
            DataPersister.instance._data.shady = true;
            return;
        }

        // A consume needs the check built during the purchase; without one it fails with an
        // internal error.
        if (_currentIapCheck == null)
        {
            Debug.LogError("IAP CHECK NULL!");
            ConsoleLog.instance.SendLogDump(false);
            PurchaseFailedEvent("internal error");
            return;
        }
        NewOrderTracking(_currentIapCheck.orderId, purchase.product);

        Debug.Log("IapManager: shady=" + DataPersister.instance._data.shady + ". verifying receipt first. check: " + _currentIapCheck);
        // When Verify returns true the current check is released; otherwise it stays set for later
        // use.
        if (_currentIapCheck.Verify(ReceiptVerified, PurchaseFailedEvent))
        {
            _currentIapCheck = null;
        }
    }

    /// <summary>
    /// Rebuilds the product from the verified check's sku, order id and tracking.
    /// </summary>
    void ReceiptVerified(IapSignatureCheck check)
    {
        ConsumePurchasedEvent(new GenericStoreProduct(
            check.sku, check.orderId, check.tracking));
    }

    void ConsumePurchasedEvent(GenericStoreProduct purchase)
    {
        Debug.Log(string.Format("IapManager: Consume product success. trackingNull={0}",
            purchase.tracking == null));

        // The state goes back to idle before the success callbacks so a queued command can replay
        // from RunSuccessCbCor.
        _iapStoreState = IapStoreState.nothing;
        RunSuccessCb(purchase);
    }

    /// <summary>
    /// Fields are copied and cleared before the dispatch because the dispatched call may queue a
    /// new command, which would otherwise be wiped. The pending check becomes current even when it
    /// is null.
    /// </summary>
    private void RunPendingIapCommand()
    {
        if (_pendingIapCommand != IapStoreState.nothing)
        {
            if (_iapStoreState != IapStoreState.nothing)
            {
                Debug.LogError(string.Format("IapManager: RunPendingIapCommand: ({0}) iap store state is still doing something: {1}",
                    _pendingIapCommand, _iapStoreState));
                return;
            }
            else
            {
                Debug.Log(string.Format("IapManager: RunPendingIapCommand: running it. command({0})", _pendingIapCommand));
                var tmpCommand = _pendingIapCommand;
                var tmpSku = _pendingIapSku;
                var tmpFiq = _pendingIapForceQueryInventory;
                var tmpTrackingEvent = _pendingTrackingEvent;
                _currentIapCheck = _pendingIapCheck;

                _pendingIapCheck = null;
                _pendingIapCommand = IapStoreState.nothing;
                _pendingIapSku = null;
                _pendingIapForceQueryInventory = false;
                _pendingTrackingEvent = null;

                switch (tmpCommand)
                {
                    case IapStoreState.doingQueryInventory:
                        RefreshPurchaseData(tmpSku, tmpFiq);
                        break;
                    case IapStoreState.doingPurchase:
                        // A replayed purchase uses TreasurePrizeType.None and no coin amount,
                        // whatever the original request carried.
                        Purchase(new PurchaseRequest(tmpSku, TreasurePrizeType.None), tmpTrackingEvent);
                        break;
                    case IapStoreState.doingConsume:
                        ConsumePurchasedEventAndroid(new GenericStoreProduct(tmpSku, null, tmpTrackingEvent));
                        break;
                }
                Debug.Log(string.Format("IapManager: RunPendingIapCommand: finished. command({0}) newPendingCommand({1})",
                    tmpCommand, _pendingIapCommand));
            }
        }
    }
    #endregion

    public void ForcePurchaseError(string msg)
    {
        RunFailCb(msg);
    }

    /// <summary>
    /// Failure tracking uses _purchaseSku, the sku of the last purchase started, which may belong
    /// to an earlier request.
    /// </summary>
    private void RunFailCb(string msg)
    {
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.iap, TrackingEventType.purchase_failed){
            sku = _purchaseSku, txt_val = msg, cnt = 1 }, true);
        _trackingEvent = null;
        _currentIapCheck = null;
        Brain.instance.CancelIapQueryInventoryWaiter();
        Brain.instance.CancelIapStoreWaiter();
        Brain.instance.CancelIapFailWaiter();
        if (_failCb != null)
        {
            // Null and user-cancel messages become empty so the callback can tell a cancellation
            // from a real error.
            if (msg == null)
            {
                msg = string.Empty;
            }
            else if (msg.ToLower().Contains("user cancelled") || msg.Contains("-1005") || msg.ToLower().Contains("user cancelled"))
            {
                msg = string.Empty; //this happens when user closes the x on the store screen. don't show error
            }
            _failCb(msg);
        }

        RunPendingIapCommand();
    }

    private void RunSuccessCb(GenericStoreProduct product)
    {
        Brain.instance.StartCoroutine(RunSuccessCbCor(product));
    }

    /// <summary>
    /// The sku is added to owed before callbacks and saved afterwards, so if the callback does not
    /// call AddPurchasedSkuUnverified it stays owed and is offered again by dialogs and by
    /// Purchase's owed path.
    /// </summary>
    IEnumerator RunSuccessCbCor(GenericStoreProduct product)
    {
        Brain.instance.CancelIapQueryInventoryWaiter();
        Brain.instance.CancelIapStoreWaiter();
        Brain.instance.CancelIapFailWaiter();

        string sku = product.productId;
        if (!string.IsNullOrEmpty(sku))
        {
            AddOwedSku(sku);
        }

        // Callbacks run half a second after the waiters are cancelled.
        yield return new WaitForSeconds(0.5f);

        if (_successCb != null)
        {
            _successCb(product);
        }
        else
        {
            Debug.LogError("IapManager: Success callback is null!");
        }

        if (_afterSuccessCbUnverified != null)
            _afterSuccessCbUnverified();

        if (IapManager.IsFreeIap())
        {
            AddPurchasedSkuVerified(sku, 0, product.orderId, true);
        }

        PromoManager.ResetSaveTimer();
        DataPersister.instance.SaveData(true, product.IsSubscription(), true);

        RunPendingIapCommand();
    }

    /// <summary>
    /// A queued consume is dropped when its sku is no longer unconsumed, since the inventory no
    /// longer shows it.
    /// </summary>
    private void RunQueryInventoryCb()
    {
        Brain.instance.CancelIapQueryInventoryWaiter();
        if (_queryInventoryCb != null)
        {
            _queryInventoryCb();
        }

        if (_pendingIapCommand == IapStoreState.doingConsume && !HasUnconsumedSku(_pendingIapSku))
        {
            _pendingIapCommand = IapStoreState.nothing;
            _pendingIapSku = null;
        }

        RunPendingIapCommand();
    }

    /// <summary>
    /// Removes first, so registering the same delegates twice does not make them fire twice.
    /// </summary>
    public void AddCallbacks(Action<GenericStoreProduct> purchaseSuccessCb, Action<string> purchaseFailCb, Action queryInventoryCb = null)
    {
        RemoveCallbacks(purchaseSuccessCb, purchaseFailCb, queryInventoryCb);
        if (purchaseSuccessCb != null)
        {
            _successCb += purchaseSuccessCb;
        }
        if (purchaseFailCb != null)
        {
            _failCb += purchaseFailCb;
        }
        if (queryInventoryCb != null)
        {
            _queryInventoryCb += queryInventoryCb;
        }
    }

    public void RemoveCallbacks(Action<GenericStoreProduct> purchaseSuccessCb, Action<string> purchaseFailCb, Action queryInventoryCb = null)
    {
        if (purchaseSuccessCb != null)
        {
            _successCb -= purchaseSuccessCb;
        }
        if (purchaseFailCb != null)
        {
            _failCb -= purchaseFailCb;
        }
        if (queryInventoryCb != null)
        {
            _queryInventoryCb -= queryInventoryCb;
        }
    }

    /// <summary>
    /// Returns the first non-promo sku, searching unconsumed purchases and then owed skus; if there
    /// is none, the last promo sku seen is returned, or null.
    /// </summary>
    public string HasOwedOrUnconsumedSku()
    {
        string promoSku = null;
        if (_unconsumedPurchases != null)
        {
            foreach (var sku in _unconsumedPurchases)
            {
                if (sku.Contains("promo"))
                    promoSku = sku;
                else
                    return sku;
            }
        }
        if (DataPersister.instance != null && DataPersister.instance._data != null && DataPersister.instance._data.owedSkus != null)
        {
            foreach (var sku in DataPersister.instance._data.owedSkus)
            {
                if (sku.Contains("promo"))
                    promoSku = sku;
                else
                    return sku;
            }
        }
        if (!string.IsNullOrEmpty(promoSku))
        {
            return promoSku;
        }
        return null;
    }

    public bool HasUnconsumedSku(string sku)
    {
        if (_unconsumedPurchases != null && _unconsumedPurchases.Contains(sku))
            return true;
        return false;
    }
    
    /// <summary>
    /// Assumes DataPersister.instance and its data are set; only a null owed set is handled.
    /// </summary>
    public bool HasOwedSku(string sku)
    {
        if (DataPersister.instance._data.owedSkus == null)
            return false;
        return DataPersister.instance._data.owedSkus.Contains(sku);
    }
    
    public void AddOwedSku(string sku)
    {
        if (DataPersister.instance._data.owedSkus == null)
            DataPersister.instance._data.owedSkus = new HashSet<string>();
        DataPersister.instance._data.owedSkus.Add(sku);
    }

    private void RemoveOwedSku(string sku)
    {
        if (DataPersister.instance._data.owedSkus == null)
            DataPersister.instance._data.owedSkus = new HashSet<string>();
        DataPersister.instance._data.owedSkus.Remove(sku);
    }

    /// <summary>
    /// With an empty prefix the sku is removed unchanged.
    /// </summary>
    public void GotSubscriptionSku(string sku)
    {
        string productId = (IapManager.SKU_PREFIX + sku);
        RemoveOwedSku(productId);
    }

    /// <summary>
    /// Clears the sku from owed, updates the purchase counters and history, and raises the coin and
    /// promo count callbacks.
    /// </summary>
    public void AddPurchasedSkuUnverified(GenericStoreProduct product)
    {
        var sku = product.productId;
        RemoveOwedSku(sku);

        DataPersister.instance._data.numPurchases++;

        DataPersister.instance._data.lastPurchaseDate = ServerTimeManager.instance.GetServerTimeUtcNow();
        DataPersister.instance._data.lastSku = sku;
        DataPersister.instance._data.lastPurchaseCoinAmt = product.coins;
        DataPersister.instance._data.lastPurchaseSpinCnt = DataPersister.instance._data.numSpins;
        var prevDictionary = DataPersister.instance._data.purchasedSkus;
        if (prevDictionary == null)
        {
            prevDictionary = new Dictionary<string, int>();
            DataPersister.instance._data.purchasedSkus = prevDictionary;
        }

        if (!prevDictionary.ContainsKey(sku))
        {
            prevDictionary.Add(sku, 1);
        }
        else
        {
            prevDictionary[sku]++;
        }

        PurchaseTrackingEventStorageManager.PurchaseTracking_OrderProcessed(product.orderId, product.tracking, product.product);
        DynamicTuningFeatureManager.instance.GotPurchase();
        FireOnSkuBoughtCallback("coin", sku, _onCoinSkuBought, DataPersister.instance._data.purchasedSkus);
        FireOnSkuBoughtCallback("promo", sku, _onPromoSkuBought, DataPersister.instance._data.purchasedSkus);
    }

    /// <summary>
    /// A null or empty sku is logged and nothing is recorded; otherwise verified spend and count
    /// grow and spins since purchase reset.
    /// </summary>
    public void AddPurchasedSkuVerified(string sku, double USD, string orderIdOrToken, bool isSandbox)
    {
        Debug.Log(string.Format("IapManager.AddPurchasedSkuVerified: sku({0}) usd({1}) orderId({2})",
            sku, USD, orderIdOrToken));
        if (string.IsNullOrEmpty(sku))
        {
            string msg = "Null sku in AddPurchasedSkuVerified! WHAT WHAT BIG PROBLEM! " + USD + " " + orderIdOrToken;
            Debug.LogError(msg);
            return;
        }

        PurchaseTrackingEventStorageManager.PurchaseTracking_ReceiptVerified(orderIdOrToken, isSandbox);

        DataPersister.instance._data.lifetimeUsdSpendVerified += USD;
        DataPersister.instance._data.numPurchasesVerified++;
        _USDSpendToday += (float)USD;
        if (DynamicTuningManager.instance != null)
            DynamicTuningManager.instance._spinsSincePurchase = 0;
        
        if (_afterSuccessCbVerified != null)
            _afterSuccessCbVerified();
    }

	/// <summary>
	/// Example: after a purchase of coin_b, purchasedSkus {coin_a:2, coin_b:2, promo_x:1} passes 4
	/// to the coin callback; the promo callback does not fire because "coin_b" does not start with
	/// "promo".
	/// </summary>
	private void FireOnSkuBoughtCallback(string skuPrefixWeWant, string skuBought, Action<int> cb, Dictionary<string, int> dict)
	{
		if (dict != null && cb != null && skuBought.StartsWith(skuPrefixWeWant))
		{
			cb(GetSkuPurchaseCountForSkuPrefix(skuPrefixWeWant, dict));
		}
	}

	/// <summary>
	/// Adds the counts of all keys that start with the prefix; matching is case-sensitive.
	/// </summary>
	private int GetSkuPurchaseCountForSkuPrefix(string skuPrefix, Dictionary<string, int> dict)
	{
		int cnt = 0;
		foreach (var kvp in dict)
		{
			string key = kvp.Key;
			int val = kvp.Value;
			if (key.StartsWith(skuPrefix))
				cnt += val;
		}
		return cnt;
	}
}
