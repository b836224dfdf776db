/*
 * Polls the sibling Bonus component every frame and acts only when its ready flag changes, sliding
 * a panel between two anchor positions and swapping the on and off objects. Each tween is tagged
 * with the animated transform as its id, so a new transition can kill the one still running.
 */
using UnityEngine;
using DG.Tweening;

public class BonusAnimator : MonoBehaviour
{
    [SerializeField] private RectTransform _animated;
    [SerializeField] private RectTransform _visiblePos;
    [SerializeField] private RectTransform _hiddenPos;

    [SerializeField] private GameObject _onObject;
    [SerializeField] private GameObject _offObject;

    [SerializeField] private bool _animatePosition;

    private Bonus _bonus;

    /// <summary>
    /// Starts false, so a bonus that is already ready on the first frame still plays the show
    /// transition, while one that is not ready plays nothing.
    /// </summary>
    private bool _wasOn;

    private void Awake()
    {
        _bonus = GetComponent<Bonus>();
        _wasOn = false;
    }

    private void Update()
    {
        bool onNow = _bonus._IsBonusReady;

        if (onNow != _wasOn)
        {
            if (!onNow)
            {
                if (_animatePosition)
                {
                    // Killing by id stops a show tween that is still running, so two moves never
                    // drive the same anchor at once.
                    DOTween.Kill(_animated);
                    _animated.DOAnchorPos(_hiddenPos.anchoredPosition, 0.6f).SetId(_animated);
                }
                if (_onObject != null)
                    _onObject.SetActive(false);

                if (_offObject != null)
                    _offObject.SetActive(true);
            }
            else if (onNow == true)
            {
                if (_animatePosition)
                {
                    DOTween.Kill(_animated);

                    _animated.DOAnchorPos(_visiblePos.anchoredPosition, 0.6f)
                        .SetEase(Ease.OutQuad).SetId(_animated);
                }
                if (_onObject != null)
                    _onObject.SetActive(true);
    
                if (_offObject != null)
                    _offObject.SetActive(false);
            }
        }

        _wasOn = onNow;
    }
}
