using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar drawn as a filled image over its track: the fill amount follows the value's place in
/// the range, eased over _easeTime (after _delay) unless set at once.
/// </summary>
public class ProgressBarControl : TweenProgressBarControl
{
    public Image _fill;
    public RectTransform _track;

    protected override void UpdateViewInstant(float percent)
    {
        if (_fill != null)
        {
            _fill.fillAmount = Mathf.Clamp01(percent);
        }
    }

    protected override void UpdateViewAnimated(float percent, float overrideDelay)
    {
        if (_fill == null)
        {
            return;
        }
        float delay = overrideDelay > 0f ? overrideDelay : _delay;
        _tween = DOTween.To(() => _fill.fillAmount, x => _fill.fillAmount = x, Mathf.Clamp01(percent), _easeTime)
            .SetEase(_easeType)
            .SetDelay(delay)
            .SetTarget(this);
    }
}
