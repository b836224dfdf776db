/*
 * Shows the big win panel by stretching it horizontally from zero width to full size over 0.2
 * seconds, and hides it by shrinking it back and deactivating it at the end. The listed objects
 * toggle at once.
 */
using DG.Tweening;
using UnityEngine;

public class GoldenAxeBigWinAnimator : CustomAnimator
{
    [SerializeField] private Transform _panel;
    [SerializeField] private GameObject[] _objects;

    private Tween _tween;
    private readonly Vector3 _scale = new Vector3(0, 1, 1);
    private readonly float _animTime = 0.2f;

    void Awake()
    {
        _panel.localScale = _scale;
    }

    public override void Show(AnimatedBehaviour ui, System.Action completeCb, params object[] data)
    {
        if (_tween != null)
        {
            // Completing the previous tween first runs any pending hide callback, so the panel is
            // reactivated after that deactivation instead of being hidden mid-show.
            _tween.Complete();
        }
        _panel.gameObject.SetActive(true);
        _panel.localScale = _scale;
        _tween = _panel.DOScale(1f, _animTime);
        foreach (var o in _objects)
        {
            o.SetActive(true);
        }
    }

    public override void Hide(AnimatedBehaviour ui, System.Action completeCb, params object[] data)
    {
        if (_tween != null)
        {
            _tween.Complete();
        }

        _tween = _panel.DOScale(_scale, _animTime).OnComplete(() => _panel.gameObject.SetActive(false));
        foreach (var o in _objects)
        {
            o.SetActive(false);
        }
    }
}
