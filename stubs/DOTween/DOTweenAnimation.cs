// Stand-in for the DOTween tweening library (DG.Tweening): DOTweenAnimation, the component that holds one tween set up on it (move, scale, rotate, fade, colour).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        /// <summary>
        /// Only these types exist here; DOTween's component also offers others, such as local
        /// rotation, punch, shake and text.
        /// </summary>
        public enum AnimationType
        {
            None,
            Move,
            LocalMove,
            Rotate,
            Scale,
            Color,
            Fade
        }

        public AnimationType animationType;
        public float delay;
        public float duration = 1f;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public bool isFrom;
        public bool isRelative;
        public bool autoPlay = true;
        public bool autoKill = true;
        public float endValueFloat;
        public Vector3 endValueV3;
        public Color endValueColor = new Color(1f, 1f, 1f, 1f);

        private Tween _tween;

        private void Awake()
        {
            CreateTween();
        }

        /// <summary>
        /// Plays only this component's own tween, while DOTween's component plays every tween that
        /// has this GameObject as id or target.
        /// </summary>
        public void DOPlay()
        {
            if (Ready()) _tween.Play();
        }

        public void DOPlayBackwards()
        {
            if (!Ready()) return;
            _tween.isBackwards = true;
            _tween.Play();
        }

        public void DORestart()
        {
            if (Ready()) _tween.Restart();
        }

        /// <summary>Back to the start values, paused.</summary>
        public void DORewind()
        {
            if (!Ready()) return;
            _tween.DoRewind(true);
            _tween.isPlaying = false;
        }

        // The tween is made on the first call if Awake could not make it, and takes the duration set since.
        private bool Ready()
        {
            if (_tween == null) CreateTween();
            if (_tween == null || !_tween.active) return false;
            // Re-reads duration on every call, unlike DOTween, where changing the field after the
            // tween exists leaves the tween unchanged.
            _tween.duration = duration < 0f ? 0f : duration;
            return true;
        }

        private void CreateTween()
        {
            Tweener t = null;
            switch (animationType)
            {
                case AnimationType.Move:
                    t = transform.DOMove(endValueV3, duration);
                    break;
                case AnimationType.LocalMove:
                    t = transform.DOLocalMove(endValueV3, duration);
                    break;
                case AnimationType.Rotate:
                    t = transform.DORotate(endValueV3, duration);
                    break;
                case AnimationType.Scale:
                    t = transform.DOScale(endValueV3, duration);
                    break;
                case AnimationType.Color:
                    Graphic colorGraphic = GetComponent<Graphic>();
                    SpriteRenderer colorSprite = GetComponent<SpriteRenderer>();
                    if (colorGraphic != null) t = colorGraphic.DOColor(endValueColor, duration);
                    else if (colorSprite != null) t = colorSprite.DOColor(endValueColor, duration);
                    break;
                case AnimationType.Fade:
                    CanvasGroup group = GetComponent<CanvasGroup>();
                    Graphic fadeGraphic = GetComponent<Graphic>();
                    SpriteRenderer fadeSprite = GetComponent<SpriteRenderer>();
                    if (group != null) t = group.DOFade(endValueFloat, duration);
                    else if (fadeGraphic != null) t = fadeGraphic.DOFade(endValueFloat, duration);
                    else if (fadeSprite != null) t = fadeSprite.DOFade(endValueFloat, duration);
                    break;
            }
            if (t == null) return;
            t.SetDelay(delay).SetEase(easeType).SetLoops(loops, loopType);
            t.autoKill = autoKill;
            if (isRelative) t.SetRelative();
            if (isFrom) t.From(isRelative);
            if (!autoPlay) t.Pause();
            _tween = t;
        }
    }
}
