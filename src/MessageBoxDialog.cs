/*
 * A confirm box that animates its panel open when SetData is called and closed when a button is
 * pressed. SetData stores the callback and starts the scale tween, plus a move tween from
 * _expandFromPosition when that was set beforehand. Close reports "ok" or "cancel" once, reverses
 * the animation and destroys the dialog.
 */
using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A small confirm box instantiated on top of the UI: it grows out of _expandFromPosition (when
/// set), and a button press hands "ok" or "cancel" to the callback and closes it.
/// </summary>
public class MessageBoxDialog : MonoBehaviour
{
    public const string RESULT_OK = "ok";
    public const string RESULT_CANCEL = "cancel";

    public TextBoxProxy _title;
    public TextBoxProxy _message;
    public Transform _panel;
    public float _animTime = 0.25f;

    [NonSerialized] public Transform _expandFromPosition;

    Action<string> _callback;
    Vector3 _panelPosition;
    bool _closing;

    public void SetData(string title, string message, Action<string> callback)
    {
        _callback = callback;
        if (_title != null)
        {
            _title.text = title;
            _title.gameObject.SetActive(!string.IsNullOrEmpty(title));
        }
        if (_message != null)
        {
            _message.text = message;
        }

        Transform panel = _panel != null ? _panel : transform;
        // The panel's laid-out position is captured before it is moved to the start point, so the
        // tween can return it there.
        _panelPosition = panel.position;
        if (_expandFromPosition != null)
        {
            panel.position = _expandFromPosition.position;
            panel.DOMove(_panelPosition, _animTime).SetEase(Ease.OutBack);
        }
        // The current scale is kept as the tween target so the panel grows back to its prefab
        // scale, not to one.
        Vector3 scale = panel.localScale;
        panel.localScale = Vector3.zero;
        panel.DOScale(scale, _animTime).SetEase(Ease.OutBack);
    }

    public void OkPressed()
    {
        Close(RESULT_OK);
    }

    public void CancelPressed()
    {
        Close(RESULT_CANCEL);
    }

    void Close(string result)
    {
        // Guards against a second press during the close animation, so the callback runs only
        // once.
        if (_closing)
        {
            return;
        }
        _closing = true;
        if (_callback != null)
        {
            // The callback runs before the closing animation starts, so callers get the result
            // without waiting for it.
            _callback(result);
        }

        Transform panel = _panel != null ? _panel : transform;
        Sequence close = DOTween.Sequence();
        // Join at the start of an empty sequence makes the shrink and the move back to the origin
        // run at the same time.
        close.Join(panel.DOScale(Vector3.zero, _animTime).SetEase(Ease.InBack));
        if (_expandFromPosition != null)
        {
            close.Join(panel.DOMove(_expandFromPosition.position, _animTime));
        }
        close.OnComplete(() =>
        {
            // The Unity null check skips the destroy if the dialog was already destroyed while the
            // tween was running.
            if (this != null)
            {
                Destroy(gameObject);
            }
        });
    }
}
