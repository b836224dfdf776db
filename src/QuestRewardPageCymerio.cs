/*
 * Animates one reward page. Init parks the page one parent width to the right; ShowPage either
 * slides it into place while fading it in, or slides it out to the left while fading it out.
 */
using DG.Tweening;
using UnityEngine;


public class QuestRewardPageCymerio : MonoBehaviour
{
    [SerializeField]
    private RectTransform _rect;
    [SerializeField]
    private CanvasGroup _canvasGroup;
    public Transform _awardContainer;


    [System.NonSerialized]
    public bool _containsCoinAward;


    private RectTransform _parentRect;
    private Vector2 _anchorPosStart;
    private Vector2 _anchorPosRight;
    private Vector2 _anchorPosLeft;
    private float _slideDistance;


    /// <summary>
    /// The page starts invisible, so a page parked by Init stays hidden until ShowPage runs.
    /// </summary>
    private void Awake()
    {
        _canvasGroup.alpha = 0f;
    }

    /// <summary>
    /// Example: a parent width of 600 and a start of (0, 0) give a right position of (600, 0) and a
    /// left position of (-600, 0). Init must run before ShowPage, or every target is zero.
    /// </summary>
    public void Init()
    {
        _parentRect = transform.parent.GetComponent<RectTransform>();
        _slideDistance = _parentRect.sizeDelta.x;

        _anchorPosStart = _rect.anchoredPosition;
        _anchorPosRight = _anchorPosStart + new Vector2(_slideDistance, 0f);
        _anchorPosLeft = _anchorPosStart + new Vector2(-_slideDistance, 0f);
        _rect.anchoredPosition = _anchorPosRight;
    }

    public void ShowPage(bool show, float animDuration)
    {
        // The alpha is forced to its start value first, so a page always fades from fully hidden
        // or from fully shown.
        float alphaStart = show ? 0f : 1f;
        float alphaEnd = show ? 1f : 0f;
        _canvasGroup.alpha = alphaStart;

        _canvasGroup.DOFade(alphaEnd, animDuration);
        _rect.DOAnchorPos(show ? _anchorPosStart : _anchorPosLeft, animDuration);
    }
}
