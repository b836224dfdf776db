/*
 * Builds a VIP subscription screen and the window system it runs in. VipSubscriptionWindow creates
 * one node per VIP level from the VIP model, fills the progress and level widgets, and sends a
 * purchase through IapManager; buttons stay blocked and a spinner stays visible until the success
 * or error callback arrives. WindowManager is a singleton that shows a WindowRequest at once when
 * it is unblocked and Ready, and otherwise queues, force-shows or drops it. A block counter and a
 * small state machine decide when the highest-priority queued request is shown next. WindowButton
 * and WindowBlockButtonDisable read that block to reject or disable clicks, and
 * WinBoxAnimationView chains Spine animations for a win box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Spine;
using Spine.Unity;

#pragma warning disable 0067

/// <summary>
/// Window for VIP subscription offers, with one node per VIP level and a header showing the
/// player's current level and progress. Every optional widget is null-checked, so a prefab may
/// leave it out.
/// </summary>
public class VipSubscriptionWindow : WindowV2
{
    /// <summary>
    /// Per-level visuals. Entry i styles VIP level i, because nodes and the banner index this array
    /// with the same level number as the model's _vipLevels.
    /// </summary>
    [Serializable]
    public class VipLevelAssets
    {
        public Sprite _bgImage;
        public Color _machineTextFaceColor;
        public Color _infoTextFaceColor;
    }

    /// <summary>
    /// Indexed by VIP level. Its Length also decides whether a next level exists, so it must hold
    /// one entry per level in order.
    /// </summary>
    public VipLevelAssets[] _vipAssets;
    public VipSubscriptionNode _nodePrefab;
    public VipSubscriptionInfoPopUp _popUpPrefab;
    public Transform _nodeRoot;
    public GameObject _spinner;
    public TextBoxProxy _totalDailyCoins;
    public TextBoxProxy _totalMonthlyVip;
    public RectTransform _tooltipRoot;
    public TextBoxProxy _tooltipText;
    public Image _vipLevelBadge;
    public Image _progressBarBanner;
    public TextBoxProxy _currentLevelText;
    public GameObject _nextLevelParent;
    public TextBoxProxy _nextLevelText;
    public ProgressBarControl _vipProgressBar;
    public TextBoxProxy _vipPercentageText;
    public GameObject _toolTipPrefab;

    /// <summary>
    /// Set when the window is shown. GetTrackingEvent reports the seconds from here to the
    /// purchase.
    /// </summary>
    private DateTime _showTime;
    /// <summary>
    /// True from DoPurchase until either purchase callback runs. While it is set, further purchase
    /// clicks are ignored rather than queued.
    /// </summary>
    private bool _doingPurchase;
    /// <summary>
    /// Offer of the pending purchase. GetTrackingEvent and PurchaseComplete read it, so it is
    /// assigned before IapManager.Purchase is called.
    /// </summary>
    private PromoInfo.ComboInfo _purchaseData;
    private VipSubscriptionInfoPopUp _infoPopUp;
    private VipSubscriptionNode[] _nodes;
    /// <summary>
    /// Only one small tooltip instance is kept. ShowToolTip destroys the previous one before
    /// creating the next.
    /// </summary>
    private GameObject _toolTip;
    /// <summary>
    /// True while a scale tween on _tooltipRoot is running. ShowTooltip and HideTooltip return
    /// early while it is set, so calls made during a tween are dropped.
    /// </summary>
    private bool _tooltipAnim;

    /// <summary>
    /// Parallel to _toolTipTexts. The same index picks the parent object and its text.
    /// </summary>
    public List<GameObject> _toolTipParentObject = new List<GameObject>();
    public List<string> _toolTipTexts = new List<string>();

    protected override void OnBeforeShow()
    {
        // Base setup runs first, then purchase callbacks are registered. They are removed in
        // OnBeforeHide, so each show and hide pair registers exactly once.
        base.OnBeforeShow();
        _showTime = DateTime.UtcNow;
        IapManager.instance.AddCallbacks(new Action<GenericStoreProduct>(PurchaseComplete), new Action<string>(PurchaseError), null);

        VipManagerModel vipModel = Brain.instance._vipManagerModel;
        _nodes = new VipSubscriptionNode[vipModel._vipLevels.Length];
        for (int i = 0; i < _nodes.Length; i++)
        {
            // worldPositionStays is false, so the node keeps its prefab-local transform under
            // _nodeRoot and the layout there places it.
            VipSubscriptionNode node = Instantiate(_nodePrefab);
            node.transform.SetParent(_nodeRoot, false);
            node.Init(this, vipModel._vipLevels[i], _vipAssets[i]);
            _nodes[i] = node;
        }

        if (_totalDailyCoins != null)
        {
            _totalDailyCoins.text = SubscriptionManager.GetTotalDailyCoins().ToString("N0");
        }

        if (_totalMonthlyVip != null)
        {
            _totalMonthlyVip.text = SubscriptionManager.GetTotalMonthlyVip().ToString("N0");
        }

        int currentLevel = vipModel.GetCurrentLevel();

        if (_vipProgressBar != null)
        {
            // Fraction of the current level already earned. For example, 250 of 1000 points gives
            // 0.25, and the second argument asks the bar to set the value directly.
            _vipProgressBar.SetValue((float)vipModel.GetCurrentPointsForLevel() / (float)vipModel.GetPointsForNextLevel(), true, 0f);
            _totalMonthlyVip.text = vipModel.GetTotalPoints().ToString("N0");
            float percentage = (float)vipModel.GetCurrentPointsForLevel() / (float)vipModel.GetPointsForNextLevel();
            // 0.25 becomes 25, and "N0" rounds to a whole number with group separators, giving
            // "25%".
            percentage *= 100f;
            _vipPercentageText.text = percentage.ToString("N0") + "%";
        }

        if (_vipLevelBadge != null)
        {
            // The badge comes from the model's level settings, while the banner below comes from
            // this window's _vipAssets for the same level.
            _vipLevelBadge.sprite = vipModel._vipLevels[currentLevel].GetSettings()._badge;
        }

        if (_currentLevelText != null)
        {
            _currentLevelText.text = vipModel.GetNameForVipLevel(currentLevel);
        }

        if (_progressBarBanner != null)
        {
            _progressBarBanner.sprite = _vipAssets[currentLevel]._bgImage;
        }

        if (_nextLevelParent != null)
        {
            // With 5 asset entries and current level 4, nextLevel is 5, which is not below 5, so
            // the next-level group is hidden.
            int nextLevel = currentLevel + 1;
            if (nextLevel < _vipAssets.Length)
            {
                _nextLevelText.text = vipModel.GetNameForVipLevel(nextLevel);
            }
            else
            {
                _nextLevelParent.SetActive(false);
            }
        }
    }

    protected override void OnBeforeHide()
    {
        // Destroys the lazily created info popup so the next show starts without one. The purchase
        // callbacks are then unregistered.
        base.OnBeforeHide();
        if (_infoPopUp != null)
        {
            Destroy(_infoPopUp.gameObject);
        }

        IapManager.instance.RemoveCallbacks(new Action<GenericStoreProduct>(PurchaseComplete), new Action<string>(PurchaseError), null);
    }

    /// <summary>
    /// Starts a purchase for one node's offer. The block, flag and spinner set here are undone only
    /// by PurchaseComplete or PurchaseError, so IapManager must call back one of them.
    /// </summary>
    public void DoPurchase(VipSubscriptionNode node, PromoInfo.ComboInfo subData)
    {
        if (_doingPurchase)
        {
            return;
        }

        _purchaseData = subData;
        AddButtonBlock("Start Purchase");
        _doingPurchase = true;
        // The spinner is moved to the world position of the clicked node's spinner root before it
        // is shown.
        ShowSpinner(node._spinnerRoot.position);
        // The tracking event is built here from _purchaseData, which was just set, and gets handed
        // over together with the package.
        IapManager.instance.Purchase(subData.GetIAPPackageData(), GetTrackingEvent());
    }

    /// <summary>
    /// Index selects both the parent and the text from the two parallel lists. The new tooltip sits
    /// 150 units to the right of its parent in local space.
    /// </summary>
    public void ShowToolTip(int index)
    {
        if (_toolTip != null)
        {
            Destroy(_toolTip);
        }

        _toolTip = Instantiate(_toolTipPrefab, Vector3.zero, Quaternion.identity, _toolTipParentObject[index].transform);
        _toolTip.transform.localPosition = new Vector3(150f, 0f, 0f);
        _toolTip.GetComponent<SmallTooltipBox>()._txt.text = _toolTipTexts[index];
    }

    /// <summary>
    /// Describes the pending purchase for tracking. The coin and VIP point amounts are cast to
    /// ulong, so any fraction is cut off; for example, 1500.9 coins become 1500.
    /// </summary>
    public TrackingEvent GetTrackingEvent()
    {
        IapPackageData packageData = _purchaseData.GetIAPPackageData();
        double coins = packageData.FinalCoinAmount();
        float vipPoints = packageData.GetFinalVIPPointsAmount();

        TrackingEvent trackingEvent = new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.promo)
        {
            store = "vip_subscription_window",
            refer = "vip_subscription_window",
            promo = "vip_subscription_window",
            interaction = "purchase",
            sku = packageData.baseSku,
            usd = packageData.dollarPrice,
            coin_source = (ulong)coins,
            vip_exp_source = (ulong)vipPoints,
            secs = (float)DateTime.UtcNow.Subtract(_showTime).TotalSeconds,
            val = 1d,
            mmpName = "IAP"
        };

        return trackingEvent;
    }

    private void PurchaseComplete(GenericStoreProduct product)
    {
        // The flag and button block are cleared before anything else, so the window is usable
        // again even if a later step fails.
        _doingPurchase = false;
        RemoveButtonBlock("Purchase Success");
        HideSpinner();

        IapPackageData packageData = _purchaseData.GetIAPPackageData();
        // The product's coin count is overwritten with the package's final amount before it is
        // recorded as an unverified purchase.
        product.coins = packageData.FinalCoinAmount();
        IapManager.instance.AddPurchasedSkuUnverified(product);
        // Closes this window after a successful purchase.
        TryHide(false);
    }

    private void PurchaseError(string msg)
    {
        // Same reset as on success. The window stays open so another offer can be tried.
        _doingPurchase = false;
        RemoveButtonBlock("Purchase Error");
        HideSpinner();

        if (gameObject == null)
        {
            return;
        }

        // The message is logged only when a ConsoleLog instance exists.
        if (ConsoleLog.instance != null)
        {
            FC.Debug.Log("Promo.PurchaseError: " + msg);
        }
    }

    /// <summary>
    /// Shows the shared tooltip on a VIP node. If the window is not shown yet, the call is retried
    /// with the same arguments once _isShown becomes true.
    /// </summary>
    public void ShowTooltip(int vipLevelIndex, float yPos, string message)
    {
        if (_tooltipAnim)
        {
            return;
        }

        if (!_isShown)
        {
            HelperMethods.CallAfterCondition(() => ShowTooltip(vipLevelIndex, yPos, message), () => _isShown);
            return;
        }

        _tooltipAnim = true;
        _tooltipText.text = message;
        // The tooltip root is reparented under the node, so yPos is an anchored offset inside that
        // node.
        _tooltipRoot.SetParent(_nodes[vipLevelIndex].transform);
        _tooltipRoot.anchoredPosition = new Vector2(0f, yPos);
        // The tooltip starts at 1% scale and grows to full size over 0.3 s. It is activated after
        // the tween is created, so the first frame it appears is already small.
        _tooltipRoot.localScale = new Vector3(0.01f, 0.01f, 1f);
        _tooltipRoot.DOScale(Vector3.one, 0.3f).OnComplete(() =>
        {
            _tooltipAnim = false;
        });
        _tooltipRoot.gameObject.SetActive(true);
    }

    public void HideTooltip()
    {
        // Ignored while a tween runs or when the tooltip is already inactive, so a hide without a
        // prior show does nothing.
        if (_tooltipAnim || !_tooltipRoot.gameObject.activeSelf)
        {
            return;
        }

        _tooltipAnim = true;
        // Shrinks back to 1% over 0.3 s, and only then deactivates and releases the animation
        // lock.
        _tooltipRoot.DOScale(new Vector3(0.01f, 0.01f, 1f), 0.3f).OnComplete(() =>
        {
            _tooltipRoot.gameObject.SetActive(false);
            _tooltipAnim = false;
        });
    }

    /// <summary>
    /// The popup is created on the first click and reused afterwards: later clicks reactivate it,
    /// and Init is called every time with the new level info.
    /// </summary>
    public void InfoClick(VipLevelInfo info)
    {
        if (_infoPopUp == null)
        {
            _infoPopUp = Instantiate(_popUpPrefab).GetComponent<VipSubscriptionInfoPopUp>();
        }
        else
        {
            _infoPopUp.gameObject.SetActive(true);
        }

        _infoPopUp.Init(info);
    }

    private void ShowSpinner(Vector3 pos)
    {
        // The spinner is optional. Without one, a purchase proceeds with no visual indicator.
        if (_spinner != null)
        {
            _spinner.transform.position = pos;
            _spinner.SetActive(true);
        }
    }

    private void HideSpinner()
    {
        if (_spinner != null)
        {
            _spinner.SetActive(false);
        }
    }
}

/// <summary>
/// Keeps a Button non-interactable while WindowManager holds at least one block.
/// WindowManager.instance must already exist when this Awake runs.
/// </summary>
[RequireComponent(typeof(Button))]
public class WindowBlockButtonDisable : MonoBehaviour
{
    private Button _button;

    private void Awake()
    {
        _button = GetComponent<Button>();
        // Registering immediately invokes the callback with the current block state, so the button
        // starts in the right state.
        WindowManager.instance.AddWindowBlockChangedCallback(OnWindowBlockChanged);
    }

    private void OnDestroy()
    {
        // Unregisters so the manager no longer calls into a destroyed button.
        WindowManager.instance.RemoveWindowBlockChangedCallback(OnWindowBlockChanged);
    }

    private void OnWindowBlockChanged(bool status)
    {
        _button.interactable = !status;
    }
}

/// <summary>
/// Button that accepts a click only when its owning window is not blocked, unless
/// _ignoreButtonBlock is set. Init must run before the first click because _window is used
/// unchecked.
/// </summary>
public class WindowButton : Button
{
    public bool _playClickSound = true;
    public bool _ignoreButtonBlock;

    private WindowV2 _window;

    public void Init(WindowV2 window)
    {
        _window = window;
    }

    public string GetName()
    {
        // Drops the "(Clone)" suffix Unity adds to instantiated objects, so "CloseBtn(Clone)" is
        // logged as "CloseBtn".
        return gameObject.name.Replace("(Clone)", string.Empty);
    }

    public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }

        // The click sound plays before the block check, so a blocked click still makes a sound.
        if(_playClickSound && UiManager.instance != null)
        {
            UiManager.instance.PlayButtonSound();
        }

        if (_window.IsBlocked() == false || _ignoreButtonBlock)
        {
            LogMessage(string.Format("WindowButton click accepted: Window: {0}, Button: {1}", _window.GetName(), GetName()));
            // Only here does the base Button raise its onClick.
            base.OnPointerClick(eventData);
        }
        else
        {
            LogMessage(string.Format("WindowButton click BLOCKED: Window: {0}, Button: {1}", _window.GetName(), GetName()));
            return;
        }
    }

    private void LogMessage(string message)
    {
        // With the window's debug flag on, every click message goes through LogError so it stands
        // out.
        if (_window._debugLogs)
        {
            FC.Debug.LogError(message);
        }
        else
        {
            FC.Debug.Log(message);
        }
    }
}

#pragma warning disable 0067

/// <summary>
/// Singleton that owns window display. Requests are shown at once or queued; queued requests are
/// shown one at a time by priority whenever the manager is unblocked and Ready.
/// </summary>
public class WindowManager : MonoBehaviour
{
    public Button _backClickButton;
    public Graphic _backClickBlock;

    /// <summary>
    /// Always false, so LogMessage uses LogError only when it is given error = true.
    /// </summary>
    public bool _debugLogs { get { return false; } } // disabled

    /// <summary>
    /// Setup until the game is fully loaded; Ready when a window may be shown; Loading while a
    /// requested window is being created; WindowShowing while at least one window is open.
    /// </summary>
    private enum State
    {
        Setup,
        Ready,
        Loading,
        WindowShowing
    }

    private State _state;
    /// <summary>
    /// Pending requests. It also holds the request currently loading, because ShowWindow adds it
    /// back until AddCurrentWindow or a failed load removes it.
    /// </summary>
    private List<WindowRequest> _windowQueue;

    private bool _usingBackupQueue; // used to hold new requests in queue while other requests are being processed at the end of spin
    /// <summary>
    /// Holds requests set aside by SaveAndClearQueue and, while _usingBackupQueue is set, new
    /// requests that may not show during the end-of-spin flow.
    /// </summary>
    private List<WindowRequest> _windowQueueBackup;

    /// <summary>
    /// Count of active blocks. Every AddWindowBlock needs a matching RemoveWindowBlock, and
    /// listeners hear only the 0→1 and →0 transitions.
    /// </summary>
    private int _windowBlock;

    /// <summary>
    /// In opening order. The last entry is the topmost window returned by GetCurrentWindow.
    /// </summary>
    public List<WindowV2> _currentWindows { get; private set; }

    public event Action<WindowV2> _onWindowOpen;
    public event Action<WindowV2> _onWindowClose;
    public event Action _onWindowCloseAndQueueEmpty;
    private event Action<bool> _onWindowBlockChanged;

    public static WindowManager instance;

    private void Awake()
    {
        // A second instance logs an error but still takes over the static reference, so the last
        // Awake wins.
        if (instance != null)
        {
            FC.Debug.LogError("WindowManager: more than one instance");
        }

        instance = this;
        _state = State.Setup;
        _windowQueue = new List<WindowRequest>();
        _windowQueueBackup = new List<WindowRequest>();
        _currentWindows = new List<WindowV2>();
    }

    private void Start()
    {
        // This block keeps every request queued until WaitForLoaded removes it after
        // Brain.FullyLoaded.
        AddWindowBlock("Waiting for FullyLoaded");
        StartCoroutine(WaitForLoaded());
    }

    private System.Collections.IEnumerator WaitForLoaded()
    {
        while (!Brain.FullyLoaded)
        {
            // Yielding any non-null value waits one frame before checking again.
            yield return 1;
        }

        RemoveWindowBlock("Load Complete");
        // Entering Ready also shows the first queued request.
        SetState(State.Ready);
    }

    /// <summary>
    /// The new callback is told the current state at once. A negative counter matches neither
    /// branch, so no initial call is made in that case.
    /// </summary>
    public void AddWindowBlockChangedCallback(Action<bool> cb)
    {
        _onWindowBlockChanged += cb;
        if (_windowBlock > 0)
        {
            cb(true);
        }
        else if (_windowBlock == 0)
        {
            cb(false);
        }
    }

    public void RemoveWindowBlockChangedCallback(Action<bool> cb)
    {
        _onWindowBlockChanged -= cb;
    }

    public void TryShowWindow(string resourceName, Action<WindowV2> onCreated = null, BusyBehaviour onBusy = BusyBehaviour.Queue, int priority = 0)
    {
        TryShowWindow(new WindowRequest(resourceName, priority, onCreated), onBusy);
    }

    /// <summary>
    /// Shows a request at once only when there is no block, the state is Ready, and either the
    /// request may show during the end-of-spin flow or the backup queue is not in use. Otherwise
    /// onBusy decides what happens to it.
    /// </summary>
    public void TryShowWindow(WindowRequest request, BusyBehaviour onBusy = BusyBehaviour.Queue)
    {
        if ((IsBlocked() == false && _state == State.Ready) && (request._showDuringEndOfSpinFlow ||
            _usingBackupQueue == false)) // don't show new windows while processing windows from before the win animation started
        {
            ShowWindow(request);
            return;
        }

        // Requests that may not show during the end-of-spin flow go to the backup queue while
        // SaveAndClearQueue is in effect; all others go to the main queue.
        List<WindowRequest> queue = (request._showDuringEndOfSpinFlow == false && _windowQueueBackup != null && _usingBackupQueue) ? _windowQueueBackup : _windowQueue;

        switch (onBusy)
        {
            case BusyBehaviour.Queue:
                // Duplicates are matched by resource name against open windows and the chosen
                // queue.
                if (_currentWindows.Any(wq => wq._request._resourceName == request._resourceName) ||
                    queue.Any(wq => wq._resourceName == request._resourceName)) // don't queue duplicates
                {
                    LogMessage("Throwing away request, already in queue: " + request);
                    break;
                }

                LogMessage("Adding request to queue: " + request);
                queue.Add(request);
                break;
            // ForceShow ignores the block and the state, and refuses only a second copy of a
            // window that is already open.
            case BusyBehaviour.ForceShow:
                if (_currentWindows.Any(wq => wq._request._resourceName == request._resourceName)) // don't force show duplicates of same window
                {
                    LogMessage("Throwing away request, already showing window: " + request);
                    break;
                }

                LogMessage("Force show window: " + request);
                ShowWindow(request);
                break;
            case BusyBehaviour.ThrowAway:
                LogMessage("Throwing away request: " + request);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Creates a window from one of three sources: a prefab instantiated immediately, an already
    /// instantiated window that is reactivated, or an asynchronous load by resource name.
    /// </summary>
    private void ShowWindow(WindowRequest request)
    {
        LogMessage("Showing window from request: " + request);
        SetState(State.Loading);
        // While the window loads, the request sits in the queue, so duplicate checks in
        // TryShowWindow see it.
        _windowQueue.Add(request); // add again to queue so windows can be loaded without fear of race condition

        System.Action<GameObject> callback = go =>
        {
            // A failed load drops the request and returns to Ready, which immediately tries the
            // next queued request.
            if (go == null)
            {
                _windowQueue.Remove(request);
                SetState(State.Ready);
                return;
            }

            WindowV2 window = go.GetComponent<WindowV2>();
            if (window != null)
            {
                AddCurrentWindow(request, window);
            }
        };

        // The prefab path runs the same callback synchronously, so a window is open before
        // ShowWindow returns.
        if (request._prefab != null)
        {
            GameObject window = Instantiate(request._prefab);
            callback(window);
        }
        else if (request._instantiatedWindow != null)
        {
            request._instantiatedWindow.gameObject.SetActive(true);
            AddCurrentWindow(request, request._instantiatedWindow);
        }
        else
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(request._resourceName, true, callback, null, false);
        }
    }

    /// <summary>
    /// Registers a newly shown window. It also gives the window OnWindowHide as its close callback,
    /// so closing goes back through the manager.
    /// </summary>
    private void AddCurrentWindow(WindowRequest request, WindowV2 window)
    {
        _windowQueue.Remove(request);

        _currentWindows.Add(window);
        window.Init(request, OnWindowHide);
        request.DoCreatedCallback(window);

        // The back-click blocker follows the flags of the newest window; OnWindowHide recomputes
        // them across the windows left open.
        _backClickBlock.gameObject.SetActive(true);
        _backClickButton.enabled = window._tryCloseFromBackClick;
        _backClickBlock.raycastTarget = window._blockBackClicks;

        if (window._blackLayerStyle != UiManager.BlackLayer.Style.None)
        {
            UiManager.instance.AddBlackLayer(window._blackLayerStyle, 0.2f, 0f, window._blackAlpha);
        }

        // Once this state is set, SetState ignores further changes until every window has closed,
        // so IsBlocked stays true and new requests queue.
        SetState(State.WindowShowing);

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.show)
        {
            success = true,
            sub3 = window.name,
            val = Time.time
        }, true);

        if (_onWindowOpen != null)
        {
            _onWindowOpen(window);
        }

        UiManager.instance.OnOtherUiOpen();
    }

    /// <summary>
    /// Does nothing while blocked. Otherwise it shows the highest-priority request;
    /// OrderByDescending is stable, so equal priorities keep arrival order.
    /// </summary>
    private void ShowNextInQueue()
    {
        if (IsBlocked())
        {
            return;
        }

        if (_windowQueue.Count > 0)
        {
            LogMessage("Showing window from queue!");

            // Sort by descending priority
            if (_windowQueue.Count > 1)
            {
                // For example, [a:0, b:5, c:5] becomes [b, c, a], and b is shown.
                _windowQueue = _windowQueue.OrderByDescending(wq => wq._priority).ToList();
            }

            WindowRequest request = _windowQueue[0];
            _windowQueue.RemoveAt(0);

            LogMessage("Removed request from queue: " + request);
            ShowWindow(request);
        }
    }

    /// <summary>
    /// Removes every queued request with this resource name. Going backwards keeps RemoveAt from
    /// skipping the entry after a removed one.
    /// </summary>
    public void RemoveFromQueue(string key)
    {   
        for (int i = _windowQueue.Count - 1; i >= 0; i--)
        {
            var queuedWindow = _windowQueue[i];
            if (queuedWindow._resourceName == key)
            {
                _windowQueue.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Same backward removal, matching every resource name that starts with "promo_".
    /// </summary>
    public void RemovePromosFromQueue()
    {
        for (int i = _windowQueue.Count - 1; i >= 0; i--)
        {
            var queuedWindow = _windowQueue[i];
            if (queuedWindow._resourceName.StartsWith("promo_"))
            {
                _windowQueue.RemoveAt(i);
            }
        }
    }

    public void BlackLayerClicked()
    {
        TryHideCurrentWindow();
    }

    public bool TryHideAllWindows()
    {
        bool returnVal = true;
        // Returns false if any window refused to hide, but still asks all the others.
        for (int i = _currentWindows.Count - 1; i >= 0; i--) // special iterator in case hiding a window removes one from list instantly
        {
            if (_currentWindows[i].TryHide(false) == false)
            {
                returnVal = false;
            }
        }

        return returnVal;
    }

    public bool TryHideCurrentWindow()
    {
        // Only the topmost window is asked, using TryHide's default argument.
        WindowV2 window = GetCurrentWindow();
        if (window != null)
        {
            return window.TryHide();
        }

        return false;
    }

    public bool IsShowingWindow()
    {
        return _currentWindows.Count > 0;
    }

    public bool IsBlocked()
    {
        // Blocked by any counted block, or by any state other than Ready, including Setup, Loading
        // and WindowShowing.
        return _windowBlock > 0 || _state != State.Ready;
    }

    public WindowV2 GetCurrentWindow()
    {
        int n = _currentWindows.Count;
        if (n > 0)
        {
            return _currentWindows[n - 1];
        }

        return null;
    }

    public bool IsLoadingState()
    {
        return _state == State.Loading;
    }

    public void AddWindowBlock(string reason)
    {
        _windowBlock++;
        // Logging is skipped while the slot machine's gameplay simulator runs, which avoids a
        // message on every block change.
        if(SlotMachine.instance == null || !SlotMachine.instance._gameplaySimulator)
            LogMessage(string.Format("Added window block - reason: {0}, new total: {1}", reason, _windowBlock));

        // Listeners are notified only on the first block, not on nested ones.
        if (_windowBlock == 1)
        {
            if (_onWindowBlockChanged != null)
            {
                _onWindowBlockChanged(true);
            }
        }
    }

    public void RemoveWindowBlock(string reason)
    {
        _windowBlock--;
        if (SlotMachine.instance == null || !SlotMachine.instance._gameplaySimulator)
            LogMessage(string.Format("Removed window block - reason: {0}, new total: {1}", reason, _windowBlock));

        if (_windowBlock < 0)
        {
            LogMessage("Window add/remove block mismatch", true);
        }

        // Called on every removal, but ShowNextInQueue returns while still blocked, so it acts
        // only at zero blocks in Ready. For example, 2→1 does nothing, and 1→0 shows the next
        // window and notifies listeners with false.
        ShowNextInQueue();
        if (_windowBlock == 0)
        {
            if (_onWindowBlockChanged != null)
            {
                _onWindowBlockChanged(false);
            }
        }
    }

    /// <summary>
    /// Close callback passed to each window in AddCurrentWindow. It unregisters the window, raises
    /// the close events, and recomputes the back-click settings across the windows still open.
    /// </summary>
    private void OnWindowHide(WindowV2 window)
    {
        // The request is removed in case the window closed while its request was still queued.
        _windowQueue.Remove(window._request);
        _currentWindows.Remove(window);
        if (_onWindowClose != null)
        {
            _onWindowClose(window);
        }

        UiManager.instance.OnOtherUiClosed();

        if (_windowQueue.Count == 0 && _onWindowCloseAndQueueEmpty != null)
        {
            _onWindowCloseAndQueueEmpty();
        }

        bool blockBackClicks = false;
        bool tryCloseFromBackClick = false;
        // A setting stays on if any remaining window wants it; with none left, both end up false.
        for (int i = 0; i < _currentWindows.Count; i++)
        {
            WindowV2 currentWindow = _currentWindows[i];
            if (currentWindow._blockBackClicks)
            {
                blockBackClicks = true;
            }

            if (currentWindow._tryCloseFromBackClick)
            {
                tryCloseFromBackClick = true;
            }
        }

        _backClickBlock.raycastTarget = blockBackClicks;
        _backClickButton.enabled = tryCloseFromBackClick;

        if (_currentWindows.Count == 0)
        {
            _backClickBlock.gameObject.SetActive(false);
        }

        // One black layer is removed only if this window added one when it opened.
        if (window._blackLayerStyle != UiManager.BlackLayer.Style.None)
        {
            UiManager.instance.RemoveBlackLayer();
        }

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.hide)
        {
            success = true,
            sub3 = window.name,
            val = Time.time,
            val2 = (Time.time - window._windowOpenTime)
        }, true);

        // With other windows still open this is ignored by SetState; after the last one closes, it
        // returns to Ready and shows the next queued window.
        SetState(State.Ready);
    }

    /// <summary>
    /// While WindowShowing with windows open, every change is ignored. Loading and Setup can still
    /// be replaced freely.
    /// </summary>
    private void SetState(State state)
    {
        if (_state == State.WindowShowing && _currentWindows.Count > 0)
        {
            return;
        }

        State prevState = _state;
        _state = state;

        LogMessage(string.Format("Set State: {0}, prevState: {1}", _state, prevState));

        if (_state == State.Ready)
        {
            ShowNextInQueue();
        }
    }

    // start saving new windows in the backup queue until it is restored
    public void SaveAndClearQueue()
    {
        // Moves the whole main queue into the backup. From now on, requests that may not show
        // during the end-of-spin flow collect there too.
        var oldQueueCount = _windowQueue.Count;
        if (oldQueueCount > 0)
        {
            for (var i = 0; i < oldQueueCount; ++i)
            {
                _windowQueueBackup.Add(_windowQueue[i]);
            }
            FC.Debug.Log("WindowManager.SaveAndClearQueue: saved " + oldQueueCount + " items");
            _windowQueue.Clear();
        }

        _usingBackupQueue = true;
    }

    /// <summary>
    /// Appends the backup after the main queue and tries to show the next request, which sorts by
    /// priority again. The backup flag is cleared even when nothing was saved.
    /// </summary>
    public void RestoreQueue()
    {
        var count = _windowQueueBackup.Count;
        if (count > 0)
        {
            for (var i = 0; i < count; ++i)
            {
                _windowQueue.Add(_windowQueueBackup[i]);
            }
            FC.Debug.Log("WindowManager.RestoreQueue: restored " + count + " items. blocked=" + IsBlocked());
            _windowQueueBackup.Clear();
            ShowNextInQueue();
        }

        _usingBackupQueue = false;
    }

    private void LogMessage(string message, bool error = false)
    {
        message = "WindowManager: " + message;
        if (error || _debugLogs)
        {
            FC.Debug.LogError(message);
        }
        else
        {
            FC.Debug.Log(message);
        }
    }
}

#pragma warning disable 0067

/// <summary>
/// Describes one window to show. _resourceName is the key for loading, duplicate checks and
/// removal, and the constructor decides whether ShowWindow instantiates a prefab, reactivates a
/// window or loads by name.
/// </summary>
public class WindowRequest
{
    public WindowRequest(string resourceName, int priority = 0, Action<WindowV2> onCreated = null)
    {
        _prefab = null;
        _resourceName = resourceName;
        _priority = priority;
        _onCreated = onCreated;
    }

    public WindowRequest(GameObject prefab, string windowQueueKey, int priority = 0, Action<WindowV2> onCreated = null)
    {
        _prefab = prefab;
        _resourceName = windowQueueKey;
        _priority = priority;
        _onCreated = onCreated;
    }

    public WindowRequest(WindowV2 instantiatedWindow, string windowQueueKey, int priority = 0, Action<WindowV2> onCreated = null)
    {
        _instantiatedWindow = instantiatedWindow;
        _resourceName = windowQueueKey;
        _priority = priority;
        _onCreated = onCreated;
    }

    public GameObject _prefab { get; private set; }
    public WindowV2 _instantiatedWindow { get; private set; }
    public string _resourceName { get; private set; }
    public int _priority {get; private set;}

    private Action<WindowV2> _onCreated;
    /// <summary>
    /// True by default. Set it to false to hold the request in the backup queue while the
    /// end-of-spin flow is running.
    /// </summary>
    public bool _showDuringEndOfSpinFlow = true;

    /// <summary>
    /// Runs after the window is registered and initialised, so the callback sees a ready window.
    /// </summary>
    public void DoCreatedCallback(WindowV2 window)
    {
        if (_onCreated != null)
        {
            _onCreated(window);
        }
    }

    public override string ToString()
    {
        return string.Format("_resourceName: {0}, _priority: {1}", _resourceName, _priority);
    }
}

/// <summary>
/// Drives a Spine win box through intro, loop and outro on track 0, with an optional effect on a
/// second skeleton.
/// </summary>
public class WinBoxAnimationView : MonoBehaviour
{
    #region Public Variables

    public SkeletonAnimation _winBoxAnimation;
    public string _winIntroAnimationName;
    public string _winLoopAnimationName;
    public string _winOutroAnimationName;
    public string _darkenAnimationName;
    public float _winIntroAnimationLength;
    public SkeletonAnimation _winBoxVfxAnimation;
    public string _winBoxVFXAnimationName;

    #endregion

    #region Private Functions

    /// <summary>
    /// Starts the sequence as a coroutine on this component.
    /// </summary>
    public void PlayWinAnimation(float countUptime, float delay = 0f, Action onCompleteCb = null)
    {
        StartCoroutine(PlayWinAnimationCor(countUptime, delay, onCompleteCb));
    }

    private IEnumerator PlayWinAnimationCor(float countUptime, float delay = 0f, Action onCompleteCb = null)
    {
        // Waits the given delay in scaled game time before anything plays.
        yield return new WaitForSeconds(delay);

        if(_winBoxAnimation != null)
        {
            // The intro replaces whatever plays on track 0. The loop is queued to start
            // _winIntroAnimationLength seconds after the intro starts, and the outro countUptime
            // seconds after the loop starts.
            _winBoxAnimation.state.SetAnimation(0, _winIntroAnimationName, false);
            _winBoxAnimation.state.AddAnimation(0, _winLoopAnimationName, true, _winIntroAnimationLength);
            // For example, with an intro length of 1 and countUptime of 3, the loop starts at 1 s
            // and the outro at 4 s after the intro.
            TrackEntry entry = _winBoxAnimation.state.AddAnimation(0, _winOutroAnimationName, false, countUptime);

            if (onCompleteCb != null)
            {
                // Fires when the outro finishes its first play, since it does not loop.
                entry.Complete += delegate (Spine.AnimationState state, int index, int count)
                {
                    onCompleteCb();
                };
            }
        }
    }

    #endregion

    #region Public Functions
    /// <summary>
    /// SetAnimation clears track 0's queued entries, so a pending loop or outro from
    /// PlayWinAnimation is dropped.
    /// </summary>
    public void DarkenWinBox()
    {
        _winBoxAnimation.state.SetAnimation(0, _darkenAnimationName, false);
    }
    /// <summary>
    /// Plays the outro immediately in place of the current animation, and the optional callback
    /// fires when it completes.
    /// </summary>
    public void ResetWinBox(Action onCompleteCb = null)
    {
        TrackEntry entry = _winBoxAnimation.state.SetAnimation(0, _winOutroAnimationName, false);

        if (onCompleteCb != null)
        {
            entry.Complete += delegate (Spine.AnimationState state, int index, int count)
            {
                onCompleteCb();
            };
        }
    }

    public void PlayWinboxVFX()
    {
        // The effect skeleton is optional and plays its animation once.
        if(_winBoxVfxAnimation != null)
            _winBoxVfxAnimation.state.SetAnimation(0, _winBoxVFXAnimationName, false);
    }

    #endregion
}
