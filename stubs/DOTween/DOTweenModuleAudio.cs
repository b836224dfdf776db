// Stand-in for the DOTween tweening library (DG.Tweening): the audio module's DO... shortcut (AudioSource volume).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            if (endValue < 0f) endValue = 0f;
            else if (endValue > 1f) endValue = 1f;
            return TweenValues.FloatTween(() => target.volume, x => target.volume = x, endValue, duration, target);
        }
    }
}
