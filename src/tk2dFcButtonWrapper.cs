using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A game button over a tk2d button or a UI button: Enabled switches whether it takes presses,
/// Interactable also greys it out, SetStatus hides or shows it and Show brings it back with a
/// short pop.
/// </summary>
public class tk2dFcButtonWrapper : MonoBehaviour
{
    const float SHOW_TIME = 0.2f;

    public tk2dButton _tk2dButton;
    public Button _button;
    public Collider _collider;
    public Graphic[] _greyOut;
    public Color _greyColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    bool _enabled = true;
    bool _interactable = true;
    Vector3 _baseScale = Vector3.one;

    void Awake()
    {
        _baseScale = transform.localScale;
        if (_tk2dButton == null) { _tk2dButton = GetComponent<tk2dButton>(); }
        if (_button == null) { _button = GetComponent<Button>(); }
        if (_collider == null) { _collider = GetComponent<Collider>(); }
    }

    /// <summary>
    /// Whether the button takes presses; its look does not change.
    /// </summary>
    public bool Enabled
    {
        get { return _enabled; }
        set
        {
            _enabled = value;
            Apply();
        }
    }

    /// <summary>
    /// Whether the button can be used; when not, it is also drawn greyed out.
    /// </summary>
    public bool Interactable
    {
        get { return _interactable; }
        set
        {
            _interactable = value;
            Apply();
            if (_greyOut != null)
            {
                for (int i = 0; i < _greyOut.Length; i++)
                {
                    if (_greyOut[i] != null)
                    {
                        _greyOut[i].color = value ? Color.white : _greyColor;
                    }
                }
            }
        }
    }

    void Apply()
    {
        bool on = _enabled && _interactable;
        if (_tk2dButton != null) { _tk2dButton.enabled = on; }
        if (_button != null) { _button.interactable = on; }
        if (_collider != null) { _collider.enabled = on; }
    }

    /// <summary>
    /// Shows (true) or hides (false) the button.
    /// </summary>
    public void SetStatus(bool status)
    {
        gameObject.SetActive(status);
    }

    /// <summary>
    /// Shows the button, popping it up from a slightly smaller size.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        Transform t = transform;
        DOTween.Kill(t);
        t.localScale = _baseScale * 0.8f;
        t.DOScale(_baseScale, SHOW_TIME).SetEase(Ease.OutBack).SetTarget(t);
    }
}
