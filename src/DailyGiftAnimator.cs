/*
 * Watches the DailyGiftController state each frame and reacts only when it changes. On a change to
 * On, it slides the panel into view, starts an endless bob, swaps the static sprite for the
 * looping idle skeleton animation and shows the VFX. On a change to Off, it hides the VFX, plays
 * the hit animation, slides the panel out after a delay, and then raises the static sprite back
 * into place. All panel tweens share the transform as their id, so killing by id also ends the bob
 * loop. Other states only update the stored state.
 */
using UnityEngine;
using DG.Tweening;

public class DailyGiftAnimator : MonoBehaviour
{
    [SerializeField] private RectTransform _animated;
    [SerializeField] private RectTransform _visiblePos;
    [SerializeField] private RectTransform _hiddenPos;

    [SerializeField] private GameObject _vfx;
    [SerializeField] private SkeletonAnimation _anim;
    [SerializeField] private SkeletonAnimation _static;
    [SerializeField] private string _idleAnimationName = "idle";
    [SerializeField] private string _hitAnimationName = "hit";

    private DailyGiftController _gift;
    private DailyGiftController.State _prevState;
    private Vector3 _staticStartPos;

    private void Awake()
    {
        _gift = GetComponent<DailyGiftController>();
        // Seeded from the current state, so whatever state holds at startup plays no transition.
        _prevState = _gift._currentState;
        
        if (_static != null)
        {
            _staticStartPos = _static.transform.localPosition;
            // The static sprite starts 100 units below its rest position and only rises after an
            // Off transition.
            _static.transform.localPosition = _staticStartPos + new Vector3(0f, -100f, 0f);
        } 
    }

    private void Update()
    {
        DailyGiftController.State check = _gift._currentState;

        if (check != _prevState)
        {
            switch (check)
            {
                case DailyGiftController.State.On:
                    DOTween.Kill(_animated);
                    _animated.DOAnchorPos(_visiblePos.anchoredPosition, 0.6f).SetEase(Ease.OutQuad).SetId(_animated).OnComplete(() => {
                        // SetRelative makes the loop rise 27 units from wherever the slide ended
                        // and yo-yo back every 2 seconds, until it is killed by id.
                        _animated.DOLocalMoveY(27.0f, 2.0f).SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad).SetId(_animated);
                        if (_anim != null)
                        {
                            _anim.gameObject.SetActive(true);
                            _anim.Reset();
                            _static.gameObject.SetActive(false);

                            if (_anim.state != null)
                            {
                                _anim.state.ClearTracks();
                                _anim.state.AddAnimation(0, _idleAnimationName, true, 0.0f);
                            }
                        }

                        if (_vfx != null)
                        {
                            _vfx.SetActive(true);
                        }
                    });
                    break;

                case DailyGiftController.State.Off:
                    // Also ends the endless bob loop, because that loop carries the same id.
                    DOTween.Kill(_animated);

                    if (_vfx != null)
                    {
                        _vfx.SetActive(false);
                    }

                    if (_anim != null && _anim.state != null)
                    {
                        _anim.Reset();
                        _anim.state.ClearTracks();
                        _anim.state.AddAnimation(0, _hitAnimationName, false, 0.0f);
                    }

                    // The 0.7 second delay lets the hit animation play in place before the slide
                    // out begins.
                    _animated.DOAnchorPos(_hiddenPos.anchoredPosition, 0.6f).SetDelay(0.7f).SetId(_animated).OnComplete(() => {
                        if (_anim != null)
                        {
                            _anim.gameObject.SetActive(false);
                        }
                    
                        _static.gameObject.SetActive(true);
                        // The static sprite is dropped 100 units and eased up over 0.3 seconds, so
                        // it appears to rise into place.
                        _static.transform.localPosition = _staticStartPos + new Vector3(0f, -100f, 0f);
                        _static.transform.DOLocalMove(_staticStartPos, 0.3f);
                    });

                    
                    break;
            }
        }
        _prevState = check;
    }
}
