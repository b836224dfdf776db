/*
 * Results window for a free-spins pick: it shows the count, flies the picked icon to its slot, and
 * raises OnClose before hiding and destroying itself. On screens that are not widescreen the
 * background moves to _tabletYPos and the animator gets its Tablet flag.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CustomFreeSpinsPickResultsWindow : AnimatedBehaviour {
    [SerializeField] private TextBoxProxy _freeSpinsCount;
    [SerializeField] private Button _closeButton;
    [SerializeField] private Transform _iconRoot;
    [SerializeField] private Animator _animator;
    
    [SerializeField] private RectTransform bg;
    [SerializeField] private float _tabletYPos;

    private Transform _icon;

    public event Action OnClose;

    protected override void Awake() {
        base.Awake();

        if (!Brain._widescreen) {
            bg.anchoredPosition = new Vector2(bg.anchoredPosition.x, _tabletYPos);
            _animator.SetBool("Tablet", true);
        }
    }

    public void AddClickCallback() {
        // Clicks do nothing until this is called, and CloseOnClick removes the listener so the
        // close runs once.
        _closeButton.onClick.AddListener(CloseOnClick);
    }

    public void Fill(int fsCount, Transform icon) {
        _icon = icon;
        _freeSpinsCount.text = fsCount.ToString();

        if (icon != null && _iconRoot != null) {
            icon.DOMove(_iconRoot.position, 0.2f).SetEase(Ease.OutCirc);
            icon.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
        }
    }

    private void CloseOnClick() {
        _closeButton.onClick.RemoveListener(CloseOnClick);

        if (OnClose != null) {
            OnClose();
        }
        Hide(() => {
            Destroy(gameObject);
        });

        if (_icon != null) {
            SymbolAnimation anim = _icon.GetComponent<SymbolAnimation>();
            if (anim != null) {
                // An icon with a SymbolAnimation fades its static sprite out; other icons are
                // squashed to zero height.
                anim._staticAnimationSR.DOColor(new Color(1, 1, 1, 0), 0.2f);
            } else {
                _icon.DOScaleY(0, 0.3f);
            }
        }
    }
}
