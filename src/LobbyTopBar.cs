using DG.Tweening;
using UnityEngine;

/// <summary>
/// The bar along the top of the lobby and the machines: coin balance, options, store and back
/// buttons, quest and event views. It slides in and out, fades, collapses its machine-only part
/// when a machine closes, and lifts the coin balance (or itself) above windows and the black
/// layer when asked.
/// </summary>
public class LobbyTopBar : MonoBehaviour
{
    public static LobbyTopBar instance;

    // Orders added to the bar's own sorting to lift it above the black layer and windows.
    const int ABOVE_BLACK_ORDER = 50;
    const int KEY_MANAGER_TOP_ORDER = 200;

    public CreditBalance _creditBalance;
    public tk2dFcButtonWrapper[] _buttons;
    public tk2dFcButtonWrapper _backButton;
    public tk2dFcButtonWrapper _payButton;
    public tk2dFcButtonWrapper _optionsButton;
    public GameObject _buyButtonSingleRoot;
    public Transform _timedEventQuestViewRoot;
    public SwappableTopBarSprites _spriteSwapper;

    public RectTransform _panel;
    public float _hiddenOffsetY = 250f;
    public float _slideTime = 0.3f;
    public GameObject _slotMachineOnlyRoot;
    public GameObject[] _debugButtons;
    public Canvas _keyManagerCanvas;
    public NotificationBadge _supportBadge;

    Canvas _canvas;
    CanvasGroup _canvasGroup;
    Canvas _creditsCanvas;
    Vector2 _shownPosition;
    int _originalOrder;
    string _originalCreditsLayer;
    int _originalCreditsOrder;
    bool _originalCreditsOverride;
    int _originalKeyManagerOrder;
    bool _originalKeyManagerOverride;

    void Awake()
    {
        instance = this;
        _canvas = GetComponent<Canvas>();
        _canvasGroup = GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
        {
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        if (_panel == null)
        {
            _panel = transform as RectTransform;
        }
        if (_panel != null)
        {
            _shownPosition = _panel.anchoredPosition;
        }
        if (_canvas != null)
        {
            _originalOrder = _canvas.sortingOrder;
        }
        if (_creditBalance != null)
        {
            _creditsCanvas = _creditBalance.GetComponent<Canvas>();
            if (_creditsCanvas == null)
            {
                _creditsCanvas = _creditBalance.gameObject.AddComponent<Canvas>();
            }
            _originalCreditsLayer = _creditsCanvas.sortingLayerName;
            _originalCreditsOrder = _creditsCanvas.sortingOrder;
            _originalCreditsOverride = _creditsCanvas.overrideSorting;
        }
        if (_keyManagerCanvas != null)
        {
            _originalKeyManagerOrder = _keyManagerCanvas.sortingOrder;
            _originalKeyManagerOverride = _keyManagerCanvas.overrideSorting;
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    #region Showing

    public void Show(bool immediately)
    {
        gameObject.SetActive(true);
        MovePanel(_shownPosition, immediately);
    }

    public void Hide(bool immediately)
    {
        MovePanel(_shownPosition + new Vector2(0f, _hiddenOffsetY), immediately);
    }

    void MovePanel(Vector2 position, bool immediately)
    {
        if (_panel == null)
        {
            return;
        }
        DOTween.Kill(_panel);
        if (immediately || _slideTime <= 0f)
        {
            _panel.anchoredPosition = position;
        }
        else
        {
            RectTransform panel = _panel;
            DOTween.To(() => panel.anchoredPosition, p => panel.anchoredPosition = p, position, _slideTime).SetEase(Ease.OutCubic).SetTarget(panel);
        }
    }

    /// <summary>
    /// Fades the whole bar to alpha over time seconds (at once for 0).
    /// </summary>
    public void SetUIAlpha(float alpha, float time)
    {
        DOTween.Kill(_canvasGroup);
        if (time <= 0f)
        {
            _canvasGroup.alpha = alpha;
        }
        else
        {
            CanvasGroup cg = _canvasGroup;
            DOTween.To(() => cg.alpha, a => cg.alpha = a, alpha, time).SetTarget(cg);
        }
        _canvasGroup.blocksRaycasts = alpha > 0f;
    }

    /// <summary>
    /// The lobby layout: machine-only buttons away, bar shown.
    /// </summary>
    public void SetupForLobby(bool immediately)
    {
        if (_backButton != null) { _backButton.gameObject.SetActive(false); }
        if (_payButton != null) { _payButton.gameObject.SetActive(false); }
        if (_slotMachineOnlyRoot != null) { _slotMachineOnlyRoot.SetActive(false); }
        Show(immediately);
    }

    /// <summary>
    /// The machine layout: back and paytable buttons and the machine-only part shown.
    /// </summary>
    public void SetupForSlots(bool immediately)
    {
        if (_backButton != null) { _backButton.gameObject.SetActive(true); }
        if (_payButton != null) { _payButton.gameObject.SetActive(true); }
        if (_slotMachineOnlyRoot != null)
        {
            _slotMachineOnlyRoot.SetActive(true);
            _slotMachineOnlyRoot.transform.localScale = Vector3.one;
        }
        Show(immediately);
    }

    /// <summary>
    /// Folds the machine-only part of the bar away over time seconds as a machine closes.
    /// </summary>
    public void RunCollapseAnimation(float time)
    {
        if (_slotMachineOnlyRoot == null || !_slotMachineOnlyRoot.activeSelf)
        {
            return;
        }
        Transform t = _slotMachineOnlyRoot.transform;
        GameObject root = _slotMachineOnlyRoot;
        DOTween.Kill(t);
        if (time <= 0f)
        {
            root.SetActive(false);
            t.localScale = Vector3.one;
            return;
        }
        t.DOScaleY(0f, time).SetEase(Ease.InCubic).SetTarget(t).OnComplete(() =>
        {
            root.SetActive(false);
            t.localScale = Vector3.one;
        });
    }

    /// <summary>
    /// Admin debug buttons are shown in the lobby only, and only for admins.
    /// </summary>
    public void EnableDebugButtons(bool status)
    {
        if (_debugButtons == null)
        {
            return;
        }
        bool show = status && DataPersister.IsAdmin && OptionsScreenDebugButtons._showAdminUI;
        for (int i = 0; i < _debugButtons.Length; i++)
        {
            if (_debugButtons[i] != null)
            {
                _debugButtons[i].SetActive(show);
            }
        }
    }

    /// <summary>
    /// The support badge on the options button counts the purchases still owed to the player.
    /// </summary>
    public void UpdateCustomerSupportBadgeCount()
    {
        if (_supportBadge == null)
        {
            return;
        }
        int count = 0;
        if (DataPersister.instance != null && DataPersister.instance._data != null && DataPersister.instance._data.owedSkus != null)
        {
            count = DataPersister.instance._data.owedSkus.Count;
        }
        _supportBadge.SetBadgeNumber(count);
    }

    /// <summary>
    /// Follows the loaded machine: the buttons are locked while it spins.
    /// </summary>
    public void AddSlotMachineCallbacks()
    {
        SlotMachine sm = SlotMachine.instance;
        if (sm == null)
        {
            return;
        }
        sm.OnSpinStart -= OnSpinStart;
        sm.OnSpinStart += OnSpinStart;
        sm.OnEndOfSpinSequenceDone -= OnSpinEnd;
        sm.OnEndOfSpinSequenceDone += OnSpinEnd;
    }

    void OnSpinStart()
    {
        if (_backButton != null)
        {
            _backButton.Interactable = false;
        }
    }

    void OnSpinEnd()
    {
        if (_backButton != null)
        {
            _backButton.Interactable = true;
        }
    }

    #endregion

    #region Sorting

    /// <summary>
    /// Draws the coin balance just above the given canvas (offset orders higher), so a window
    /// can show coins arriving in it.
    /// </summary>
    public void SetCreditsCanvasSorting(Canvas above, int orderOffset = 1)
    {
        if (_creditsCanvas == null || above == null)
        {
            return;
        }
        _creditsCanvas.overrideSorting = true;
        _creditsCanvas.sortingLayerName = above.sortingLayerName;
        _creditsCanvas.sortingOrder = above.sortingOrder + orderOffset;
    }

    public void ResetCreditsCanvasSorting()
    {
        if (_creditsCanvas == null)
        {
            return;
        }
        _creditsCanvas.sortingLayerName = _originalCreditsLayer;
        _creditsCanvas.sortingOrder = _originalCreditsOrder;
        _creditsCanvas.overrideSorting = _originalCreditsOverride;
    }

    /// <summary>
    /// Lifts the bar above the black layer (or puts it back); withCredits lifts the coin balance
    /// along.
    /// </summary>
    public void MoveAboveBlack(bool above, bool withCredits)
    {
        if (_canvas != null)
        {
            _canvas.sortingOrder = above ? _originalOrder + ABOVE_BLACK_ORDER : _originalOrder;
        }
        if (withCredits)
        {
            if (above && _canvas != null)
            {
                SetCreditsCanvasSorting(_canvas, 1);
            }
            else
            {
                ResetCreditsCanvasSorting();
            }
        }
    }

    /// <summary>
    /// Draws the key counter above the key window while it is open.
    /// </summary>
    public void MoveKeyManagerToTop()
    {
        if (_keyManagerCanvas == null)
        {
            return;
        }
        _keyManagerCanvas.overrideSorting = true;
        _keyManagerCanvas.sortingOrder = _originalOrder + KEY_MANAGER_TOP_ORDER;
    }

    public void RestoreKeyManager()
    {
        if (_keyManagerCanvas == null)
        {
            return;
        }
        _keyManagerCanvas.sortingOrder = _originalKeyManagerOrder;
        _keyManagerCanvas.overrideSorting = _originalKeyManagerOverride;
    }

    #endregion
}
