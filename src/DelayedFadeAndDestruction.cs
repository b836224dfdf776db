/*
 * Replaces the immediate self-destruction with a fade: the sprite's alpha is tweened to 0 over
 * _fadeTime, and the GameObject is destroyed only when the tween completes.
 */
using DG.Tweening;
using UnityEngine;

public class DelayedFadeAndDestruction : DelayedDestruction
{
    public float _fadeTime;
    public SpriteRenderer _imageToFade;

    protected override void DoDestroy()
    {
        _imageToFade.DOFade(0, _fadeTime).OnComplete(() => { Destroy(gameObject); });
    }
}
