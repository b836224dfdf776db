// Stand-in for the DOTween tweening library (DG.Tweening): the sprite module's DO... shortcuts (SpriteRenderer).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleSprite
    {
        /// <summary>Tweens the alpha only; the colour channels stay as they are set meanwhile.</summary>
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return TweenValues.FloatTween(() => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, target);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return TweenValues.ColorTween(() => target.color, x => target.color = x, endValue, duration, target);
        }
    }
}
