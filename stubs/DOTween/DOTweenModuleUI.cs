// Stand-in for the DOTween tweening library (DG.Tweening): the UI module's DO... shortcuts (CanvasGroup, Graphic, Image, RectTransform).
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return TweenValues.FloatTween(() => target.alpha, x => target.alpha = x, endValue, duration, target);
        }

        /// <summary>Tweens the alpha only; the colour channels stay as they are set meanwhile.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return TweenValues.FloatTween(() => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, target);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return TweenValues.ColorTween(() => target.color, x => target.color = x, endValue, duration, target);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            if (endValue > 1f) endValue = 1f;
            else if (endValue < 0f) endValue = 0f;
            return TweenValues.FloatTween(() => target.fillAmount, x => target.fillAmount = x, endValue, duration, target);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var t = TweenValues.Vector2Tween(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, target);
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            var t = TweenValues.FloatTween(() => target.anchoredPosition.x, x =>
            {
                Vector2 p = target.anchoredPosition;
                p.x = x;
                target.anchoredPosition = p;
            }, endValue, duration, target);
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            var t = TweenValues.FloatTween(() => target.anchoredPosition.y, y =>
            {
                Vector2 p = target.anchoredPosition;
                p.y = y;
                target.anchoredPosition = p;
            }, endValue, duration, target);
            t.snapping = snapping;
            return t;
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var t = TweenValues.Vector2Tween(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, target);
            t.snapping = snapping;
            return t;
        }
    }
}
