/*
 * Shows and hides a tooltip by fading a CanvasGroup and switching its button's interactivity and
 * raycast target, with an optional timer that closes it. SetOpen is the single path that changes
 * _isOpen, and ButtonOnClick, Toggle and the auto-hide coroutine all go through it. It returns
 * early when the requested state already holds. Opening with _autoHide set restarts the timer, and
 * closing or destroying the object stops it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class Tooltip : MonoBehaviour {

    [Header("Components")]
    [SerializeField]    private Button _button;
    [SerializeField]    private CanvasGroup _cg;

    [Header("Settings")]
    [SerializeField]    private bool _startOpen;
    [SerializeField]    private bool _autoHide;
    [SerializeField]    private float _autoHideDuration = 10;
    [SerializeField]    private bool _clickingClosesTooltip = true;

    private Coroutine _autoHideCor;
    public bool _isOpen { get; private set; }

    private void Awake()
    {
        // A closed tooltip starts fully transparent and ignores clicks. When _startOpen is set
        // this is skipped and Start opens it instead: _isOpen still defaults to false there, so
        // the call passes SetOpen's guard.
        if (!_startOpen)
        {
            _isOpen = false;
            _button.interactable = false;
            _button.targetGraphic.raycastTarget = false;
            _cg.alpha = 0;
        }
    }

    private void Start()
    {
        if (_startOpen)
        {
            SetOpen(true);
        }
    }

    private void OnDestroy()
    {
        StartAutoHide(false);
    }

    public void ButtonOnClick()
    {
        if (_clickingClosesTooltip && _isOpen)
        {
            SetOpen(false);
        }
    }

    public void SetOpen(bool show)
    {
        if (show && !_isOpen)
        {
            _isOpen = true;

            _button.interactable = true;
            _button.targetGraphic.raycastTarget = true;

            _cg.DOFade(1, 0.5f);

            if (_autoHide)
            {
                StartAutoHide(true);
            }
        }
        else if (!show && _isOpen)
        {
            _isOpen = false;
            _button.interactable = false;
            _button.targetGraphic.raycastTarget = false;

            _cg.DOFade(0, 0.5f);

            StartAutoHide(false);
        }
        else
        {
            // already at desired state
            return;
        }
    }

    public void Toggle()
    {
        SetOpen(!_isOpen);
    }

    public void StartAutoHide(bool start)
    {
        if (start)
        {
            // Stopping the running timer first means reopening restarts the full _autoHideDuration
            // countdown.
            if (_autoHideCor != null)
            {
                StopCoroutine(_autoHideCor);
                _autoHideCor = null;
            }

            _autoHideCor = StartCoroutine(AutoHideCor());
        }
        else
        {
            if (_autoHideCor != null)
            {
                StopCoroutine(_autoHideCor);
                _autoHideCor = null;
            }
        }
    }

    private IEnumerator AutoHideCor()
    {
        yield return new WaitForSeconds(_autoHideDuration);

        if (_isOpen)
        {
            SetOpen(false);
        }
    }
    
}
