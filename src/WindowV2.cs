/*
 * Base class for popup windows. Init prepares a hidden, non-interactable root, runs OnBeforeShow,
 * wires up child WindowButtons, plays the open sound and starts the entry transition. When the
 * transition ends, ShowComplete marks the window shown, drops the setup button block and raises
 * OnAfterShow and the show callbacks. TryHide closes the window only when it is shown, CanHide
 * allows it and no button block is held. Hide then runs the exit transition and the hide
 * callbacks, and either destroys or deactivates the object. Subclasses hook in through the
 * OnBefore/OnAfter methods and CanHide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using DG.Tweening;
using UnityEngine;

public class WindowV2 : MonoBehaviour
{
    public WindowRequest _request { get; private set; }

    /// <summary>
    /// Set true at the end of the show transition and false at the start of Hide, so it is false
    /// during both animations.
    /// </summary>
    public bool _isShown { get; private set; }

    public float _windowOpenTime { get; protected set; }

    public Transform _root;
    public CanvasGroup _rootCg;

    public bool _hideLobbyOnShow;
    public bool _dontDestroyOnHide;

    public FCSoundClip _showSound;
    public FCSoundClip _hideSound;

    public enum TransitionType
    {
        none,
        clash,
        custom,
        fade
    }

    public TransitionType _transitionIn = TransitionType.clash;
    public TransitionType _transitionOut = TransitionType.clash;

    public UiManager.BlackLayer.Style _blackLayerStyle = UiManager.BlackLayer.Style.Textured;
    public float _blackAlpha = 0.88f;

    public bool _blockBackClicks = true;
    public bool _tryCloseFromBackClick = true;

    public bool _needsLetterboxing;

    /// <summary>
    /// Scale factor for non-widescreen screens, applied to x and y only.
    /// </summary>
    public float _tabletSizeAdjustment = 1.0f;

    public bool _debugLogs
    {
        get { return false; }
    }

    /// <summary>
    /// Counter of active blocks; hiding is refused while it is above zero unless the caller ignores
    /// blocks.
    /// </summary>
    private int _buttonBlock;

    /// <summary>
    /// Tweens in this set are killed when the window is destroyed.
    /// </summary>
    protected HashSet<Tween> _tweens = new HashSet<Tween>();

    private event Action<WindowV2> _onShow;

    private event Action<WindowV2> _onHide;

    public void Init(WindowRequest request, Action<WindowV2> onHide)
    {
        _request = request;

        // Each Init call adds onHide again, so a window initialised twice invokes it twice per
        // hide.
        AddOnHideCallback(onHide);

        if (_root == null)
        {
            _root = transform;
        }

        if (_rootCg == null)
        {
            _rootCg = _root.GetOrAddComponent<CanvasGroup>();
        }

        // Starts invisible and unclickable; TransitionIn turns interactivity back on, and every
        // transition type brings alpha to 1.
        _rootCg.alpha = 0f;
        _rootCg.interactable = false;

        if (_needsLetterboxing && LetterboxWidescreen.IsEnabled)
        {
            LetterboxWidescreen._instance.SetLetterboxes(true);
        }

        OnBeforeShow();

        foreach (WindowButton wb in _root.GetComponentsInChildren<WindowButton>(true))
        {
            wb.Init(this);
        }

        // Add a button block while we're animating transitioning in
        AddButtonBlock("Setup");

        if (!FCSoundClip.IsValid(_showSound))
        {
            // Falls back to the global window-open sound when none is set; the field is
            // overwritten, so the fallback stays for later shows.
            _showSound = AudioPlayer.instance._globalAudio._windowOpen;
        }

        if (FCSoundClip.IsValid(_showSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_showSound);
        }

        StartCoroutine(TransitionIn());
    }

    private IEnumerator TransitionIn()
    {
        Vector3 finalSize = Vector3.one;
        if (!Brain._widescreen)
        {
            // For example, an adjustment of 0.9 gives a final scale of (0.9, 0.9, 1) on
            // non-widescreen screens.
            finalSize.x *= _tabletSizeAdjustment;
            finalSize.y *= _tabletSizeAdjustment;
        }
        _rootCg.interactable = true;

        switch (_transitionIn)
        {
            case TransitionType.clash:
                _rootCg.DOFade(1, 0.1f);

                Vector3 upSize = new Vector3(1.02f, 1.02f, 1f);
                Vector3 downSize = new Vector3(0.99f, 0.99f, 1f);
                // The fade runs alongside a 0.25-second scale pop: up to 1.02, down to 0.99, then
                // to the final size.
                yield return DOTween.Sequence()
                    .Append(_root.DOScale(upSize, 0.06667f).SetEase(Ease.Linear))
                    .Append(_root.DOScale(downSize, 0.1f).SetEase(Ease.Linear))
                    .Append(_root.DOScale(finalSize, 0.0833f).SetEase(Ease.Linear))
                    .WaitForCompletion();
                break;
            case TransitionType.custom:
                _rootCg.DOFade(1, 0.1f);
                // The animator found here is kept for the custom exit transition; if the window
                // did not enter with custom, Hide has no animator and skips the animation.
                _customAnimator = GetComponent<FullScreenWindowAnimator>();
                yield return _customAnimator.Show(this);
                break;
            case TransitionType.fade:
                _root.localScale = finalSize;
                yield return _rootCg.DOFade(1, 0.35f).WaitForCompletion();
                break;
            case TransitionType.none:
                _rootCg.alpha = 1;
                _root.localScale = finalSize;
                break;
        }

        ShowComplete();
    }

    private void ShowComplete()
    {
        _windowOpenTime = Time.time;

        _isShown = true;

        // Remove the block for the open animation
        RemoveButtonBlock("Setup Complete");

        OnAfterShow();

        if (_onShow != null)
        {
            _onShow(this);
        }
    }

    /// <summary>
    /// Undoes OnAfterShow by reactivating the lobby, under the same slot-machine check.
    /// </summary>
    protected virtual void OnBeforeHide()
    {
        if (_hideLobbyOnShow && !UiManager.instance.InSlotMachine)
        {
            UILobby.instance.gameObject.SetActive(true);

            if (UILobbyMap.instance != null)
            {
                UILobbyMap.instance.gameObject.SetActive(true);
            }
        }
    }

    protected virtual void OnAfterHide() { }

    protected virtual void OnBeforeShow() { }

    protected virtual void OnAfterShow()
    {
        if (_hideLobbyOnShow && !UiManager.instance.InSlotMachine)
        {
            UILobby.instance.gameObject.SetActive(false);

            if (UILobbyMap.instance != null)
            {
                UILobbyMap.instance.gameObject.SetActive(false);
            }
        }
    }

    protected virtual bool CanHide()
    {
        return true;
    }

    public void CloseButton()
    {
        TryHide();
    }

    public bool TryHide(bool ignoreButtonBlock = false)
    {
        if (!_isShown)
        {
            // A window that is already hidden or hiding counts as success, so repeated calls never
            // start a second Hide.
            return true;
        }

        if (!CanHide() || (!ignoreButtonBlock && IsBlocked()))
        {
            // CanHide and IsBlocked are evaluated again just for the message.
            LogMessage(string.Format("Hide failed - CanHide: {0} IsBlocked: {1}", CanHide(), IsBlocked()));

            return false;
        }

        StartCoroutine(Hide());

        return true;
    }

    private IEnumerator Hide()
    {
        LogMessage("Hiding window");

        _isShown = false;

        OnBeforeHide();

        if (FCSoundClip.IsValid(_hideSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_hideSound);
        }

        switch (_transitionOut)
        {
            case TransitionType.none:
            // Clash only animates on entry; on exit the window disappears without animation.
            case TransitionType.clash:
                break;
            case TransitionType.fade:
                yield return _rootCg.DOFade(0, 0.35f).WaitForCompletion();
                break;
            case TransitionType.custom:
                // Input is blocked while the custom close animation plays and unblocked once it ends.
                AddButtonBlock("Hide animation start");
                if (_customAnimator != null)
                {
                    yield return _customAnimator.Hide(this);
                }
                RemoveButtonBlock("Hide animation complete");
                break;
        }

        OnAfterHide();

        if (_onHide != null)
        {
            _onHide(this);
        }

        // Destroy the window if it's not supposed to be persit on hide
        if (!_dontDestroyOnHide)
        {
            // Destroy takes effect at the end of the frame; asset unloading is requested right
            // after it.
            Destroy(gameObject);
            UiManager.instance.UnloadAssets(0f, true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void AddButtonBlock(string reason)
    {
        ++_buttonBlock;

        LogMessage(string.Format("Added button block - reason: {0}, new total: {1}", reason, _buttonBlock));
    }

    public void RemoveButtonBlock(string reason)
    {
        --_buttonBlock;

        LogMessage(string.Format("Removed button block - reason: {0}, new total: {1}", reason, _buttonBlock));

        // Adds and removes should pair up; going below zero is logged as an error, but the counter
        // is not corrected.
        if (_buttonBlock < 0)
        {
            LogMessage("Button add/remove block mismatch", true);
        }
    }

    public void ResetButtonBlock(string reason)
    {
        // Clears every outstanding block at once, regardless of who added them.
        _buttonBlock = 0;

        LogMessage(string.Format("Reset button block - reason: {0}", reason));
    }

    public bool IsBlocked()
    {
        return _buttonBlock > 0;
    }

    public void AddOnShowCallback(Action<WindowV2> cb, bool callIfShown = false)
    {
        _onShow += cb;

        // Lets late subscribers run immediately when the window is already shown; the callback
        // stays registered either way.
        if (callIfShown && _isShown)
        {
            cb(this);
        }
    }
    public void RemoveOnShowCallback(Action<WindowV2> cb)
    {
        _onShow -= cb;
    }

    public void AddOnHideCallback(Action<WindowV2> cb)
    {
        _onHide += cb;
    }
    public void RemoveOnHideCallback(Action<WindowV2> cb)
    {
        _onHide -= cb;
    }

    public string GetName()
    {
        // Strips the "(Clone)" suffix Unity adds to instantiated objects.
        return gameObject.name.Replace("(Clone)", string.Empty);
    }

    public virtual bool CanCloseForCloudSync()
    {
        return false;
    }

    protected virtual void OnDestroy()
    {
        foreach (Tween t in _tweens)
        {
            if (t != null && t.IsActive())
            {
                // Kill(false) stops tweens without jumping them to their end state.
                t.Kill(false);
            }
        }
    }

    [DebuggerHidden]
    [DebuggerStepThrough]
    protected void LogMessage(string message, bool error = false)
    {
        message = "WindowV2 ( " + GetName() + " ): " + message;

        // _debugLogs always returns false, so only error messages go to LogError.
        if (error || _debugLogs)
        {
            ZENLANIX.Debug.LogError(message);
        }
        else
        {
            ZENLANIX.Debug.Log(message);
        }
    }

    private FullScreenWindowAnimator _customAnimator;
}
