/*
 * Replays the free-spins symbol intro each time the object is enabled, using Spine skeletons when
 * any are assigned and otherwise a two-sprite fade. It also re-shows the effect object after
 * _vfxDelay.
 */
using DG.Tweening;
using UnityEngine;

public class GoldenAxeFreeSpinsSymbolController : MonoBehaviour
{
    public SkeletonAnimation[] _singleAnimationObjects;
    public SkeletonAnimation _consecutiveAnimationObject;

    public string _secondAnimationName;
    
    public float _secondAnimationDelay;

    public SpriteRenderer _freeGamesSprite;
    public SpriteRenderer _pickSprite;

    public GameObject _vfx;
    public float _vfxDelay;
    
    private void OnEnable() 
    {
        if (_singleAnimationObjects != null && _singleAnimationObjects.Length > 0)
        {
            for (int i = 0, length = _singleAnimationObjects.Length; i < length; i++)   
            {
                if (_singleAnimationObjects[i] != null)
                {
                    _singleAnimationObjects[i].Reset();
                }
            }

            _consecutiveAnimationObject.Reset();
            // The looping second animation is queued to start after _secondAnimationDelay.
            _consecutiveAnimationObject.state.AddAnimation(0, _secondAnimationName, true, _secondAnimationDelay);
        }
        else if (_freeGamesSprite != null && _pickSprite != null)
        {
            // Four equal steps fill the delay. With 2 s: wait 0.5, fade free games in, wait 0.5,
            // then fade pick in while free games fades out, ending at 2 s.
            var spriteAnimTime = _secondAnimationDelay/4;
            DOTween.Sequence()
                .AppendInterval(spriteAnimTime)
                .Append(_freeGamesSprite.DOFade(1, spriteAnimTime))
                .AppendInterval(spriteAnimTime)
                .Append(_pickSprite.DOFade(1, spriteAnimTime))
                .Join(_freeGamesSprite.DOFade(0, spriteAnimTime));
        }

        if (_vfx != null)
        {
            _vfx.SetActive(false);
            HelperMethods.CallAfterDelay(()=> _vfx.SetActive(true), _vfxDelay);
        }
    }
}
