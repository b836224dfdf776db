using DG.Tweening;
using UnityEngine;

/// <summary>
/// Base of the progress bars: a value shown within a range, set at once or animated.
/// </summary>
public abstract class ProgressBarControlBase : MonoBehaviour
{
    public abstract void SetValueRange(float minVal, float maxVal);

    public abstract void SetValue(float value, bool immediate = false, float overrideDelay = 0f);

    /// <summary>
    /// Called after the bar was moved to another parent: an animation still running (tweens
    /// target the bar) jumps to its end.
    /// </summary>
    public virtual void OnReParent()
    {
        DOTween.Complete(this);
    }
}
