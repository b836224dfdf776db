// Stand-in for the DOTween tweening library (DG.Tweening): DOVirtual, tweens with no target (a float handed to a callback, a delayed call).

namespace DG.Tweening
{
    public static class DOVirtual
    {
        /// <summary>Tweens a float from from to to and hands each new value to onVirtualUpdate.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            return DOTween.To(() => value, x => value = x, to, duration).OnUpdate(() => onVirtualUpdate(value));
        }

        /// <summary>Calls callback after delay seconds (unscaled time unless ignoreTimeScale is false).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = DOTween.Sequence().AppendInterval(delay).SetUpdate(ignoreTimeScale);
            s.onStepComplete = callback;
            return s;
        }
    }
}
