using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the full-screen windows that are instantiated straight from a prefab. The window
/// registers with UiManager when it wakes and shows once it has started (DoneLoading); it then
/// runs BeforeShow, the open animation (a FullScreenWindowAnimator on the object, if any) and
/// AfterShow. Hide runs BeforeClose and the close animation, then destroys the object; OnDestroy
/// hands the UI back. The back key first asks Advance, which returns true to keep the window
/// open.
/// </summary>
public class FullScreenWindow : MonoBehaviour, iWindow
{
    public static event Action<iWindow> _onOtherWindowOpening;
    public static event Action _onOtherWindowClosing;

    static readonly List<FullScreenWindow> _openWindows = new List<FullScreenWindow>();
    static Action _lastWindowHidingCallbacks;
    static bool _listeningToWindowManager;

    public GameObject _blackBackground;
    public bool _showTopBar;
    public bool _closeFromBlackClick = true;

    protected bool _shown;
    protected bool _closing;
    protected bool _inStateTransition;
    protected float _windowOpenTime;

    bool _loadingDone;
    bool _closed;
    readonly List<BasePanel> _panels = new List<BasePanel>();
    FullScreenWindowAnimator _animator;

    Action _onOpen;
    Action _onClose;
    Action _onBeforeOpen;
    Action _onBeforeClose;

    #region Lifetime

    public virtual void Awake()
    {
        _animator = GetComponent<FullScreenWindowAnimator>();
        _inStateTransition = true;
        _openWindows.Add(this);

        if (UiManager.instance != null)
        {
            UiManager.instance.OnOtherUiOpen();
            UiManager.instance._currentFullScreenWindow = this;
            UiManager.instance.UpdateUIButtonStatusToWindow(this);
        }
        if (_onOtherWindowOpening != null)
        {
            _onOtherWindowOpening(this);
        }
    }

    public virtual void Start()
    {
        DoneLoading();
    }

    /// <summary>
    /// Called by the subclass once its content is ready; starts showing the window.
    /// </summary>
    protected void DoneLoading()
    {
        if (_loadingDone)
        {
            return;
        }
        _loadingDone = true;
        StartCoroutine(ShowCor());
    }

    IEnumerator ShowCor()
    {
        BeforeShow();
        if (_onBeforeOpen != null)
        {
            _onBeforeOpen();
        }
        if (_animator != null)
        {
            yield return _animator.Show(this);
        }

        _shown = true;
        _inStateTransition = false;
        _windowOpenTime = Time.time;
        if (UiManager.instance != null)
        {
            UiManager.instance._inStateTransition = false;
        }
        AfterShow();
        if (_onOpen != null)
        {
            _onOpen();
        }
    }

    public virtual void Hide()
    {
        if (_closing || _closed)
        {
            return;
        }
        _closing = true;
        _inStateTransition = true;
        StartCoroutine(HideCor());
    }

    IEnumerator HideCor()
    {
        BeforeClose();
        if (_onBeforeClose != null)
        {
            _onBeforeClose();
        }
        if (_animator != null)
        {
            yield return _animator.Hide(this);
        }
        FinishClose();
    }

    /// <summary>
    /// Closes at once, without the close animation.
    /// </summary>
    public void HideImmediately()
    {
        if (_closed)
        {
            return;
        }
        StopAllCoroutines();
        if (!_closing)
        {
            _closing = true;
            BeforeClose();
            if (_onBeforeClose != null)
            {
                _onBeforeClose();
            }
        }
        FinishClose();
    }

    void FinishClose()
    {
        _closed = true;
        _shown = false;
        if (_onClose != null)
        {
            Action cb = _onClose;
            _onClose = null;
            cb();
        }
        Destroy(gameObject);
    }

    public virtual void OnDestroy()
    {
        if (!_openWindows.Remove(this))
        {
            return;
        }

        if (UiManager.instance != null)
        {
            if (UiManager.instance._currentFullScreenWindow == (iWindow)this)
            {
                UiManager.instance._currentFullScreenWindow = _openWindows.Count > 0 ? _openWindows[_openWindows.Count - 1] : null;
            }
            if (_inStateTransition && !_closing)
            {
                UiManager.instance._inStateTransition = false;
            }
            if (_openWindows.Count == 0)
            {
                UiManager.instance.OnOtherUiClosed();
            }
        }
        if (_onOtherWindowClosing != null)
        {
            _onOtherWindowClosing();
        }
        TryRunLastWindowHidingCallbacks();
    }

    protected virtual void Update()
    {
        if (_shown && !_closing && Input.GetKeyDown(KeyCode.Escape) && _openWindows.Count > 0 && _openWindows[_openWindows.Count - 1] == this)
        {
            if (!Advance())
            {
                Hide();
            }
        }
    }

    #endregion

    #region Overridables

    protected virtual void BeforeShow()
    {
    }

    protected virtual void AfterShow()
    {
    }

    protected virtual void BeforeClose()
    {
    }

    /// <summary>
    /// The back action: returns true when the window handled it and stays open; the base has
    /// nothing to advance, so the window closes.
    /// </summary>
    protected virtual bool Advance()
    {
        return false;
    }

    public virtual void CloseButtonOnClick()
    {
        Hide();
    }

    /// <summary>
    /// True for a window that reports pending purchases itself.
    /// </summary>
    public virtual bool HasCustomPendingSkuMessage()
    {
        return false;
    }

    #endregion

    #region Callbacks

    public void AddOnOpenCallback(Action cb) { _onOpen += cb; }
    public void RemoveOnOpenCallback(Action cb) { _onOpen -= cb; }
    public void AddOnCloseCallback(Action cb) { _onClose += cb; }
    public void RemoveOnCloseCallback(Action cb) { _onClose -= cb; }
    public void AddOnBeforeOpenCallback(Action cb) { _onBeforeOpen += cb; }
    public void RemoveOnBeforeOpenCallback(Action cb) { _onBeforeOpen -= cb; }
    public void AddOnBeforeCloseCallback(Action cb) { _onBeforeClose += cb; }
    public void RemoveOnBeforeCloseCallback(Action cb) { _onBeforeClose -= cb; }

    /// <summary>
    /// Runs cb once no window is open any more: after the last full-screen window and the last
    /// managed window have closed (at once when none is open).
    /// </summary>
    public static void AddLastWindowHidingCallback(Action cb)
    {
        _lastWindowHidingCallbacks += cb;
        if (!_listeningToWindowManager && WindowManager.instance != null)
        {
            _listeningToWindowManager = true;
            WindowManager.instance._onWindowCloseAndQueueEmpty += TryRunLastWindowHidingCallbacks;
        }
        TryRunLastWindowHidingCallbacks();
    }

    static void TryRunLastWindowHidingCallbacks()
    {
        if (_lastWindowHidingCallbacks == null || _openWindows.Count > 0)
        {
            return;
        }
        if (WindowManager.instance != null && WindowManager.instance.IsShowingWindow())
        {
            return;
        }
        Action callbacks = _lastWindowHidingCallbacks;
        _lastWindowHidingCallbacks = null;
        callbacks();
    }

    #endregion

    #region Panels

    protected void AddPanel(BasePanel panel)
    {
        if (panel != null && !_panels.Contains(panel))
        {
            _panels.Add(panel);
        }
    }

    /// <summary>
    /// Sets every panel to active, except the given one, which gets the opposite.
    /// </summary>
    protected void SetActiveAllExcept(bool active, BasePanel except)
    {
        for (int i = 0; i < _panels.Count; i++)
        {
            _panels[i].SetActive(_panels[i] == except ? !active : active);
        }
    }

    #endregion

    #region iWindow

    public void SetBlackStatus(bool status)
    {
        if (_blackBackground != null)
        {
            _blackBackground.SetActive(status);
        }
    }

    public bool StillShowTopBar()
    {
        return _showTopBar;
    }

    public bool CanCloseFromBlackClick()
    {
        return _closeFromBlackClick;
    }

    public bool Shown()
    {
        return _shown;
    }

    public bool IsBlackEnabled()
    {
        return _blackBackground != null && _blackBackground.activeSelf;
    }

    public void LostFocus()
    {
        SetInteractable(false);
    }

    public void GainedFocus()
    {
        SetInteractable(true);
    }

    void SetInteractable(bool interactable)
    {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        if (cg != null)
        {
            cg.interactable = interactable;
            cg.blocksRaycasts = interactable;
        }
    }

    #endregion
}
