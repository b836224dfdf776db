/*
 * Plays a UI highlight in one of two modes. It either swaps a static object for an animated one
 * or, when _useScaleTween is set, punch-scales a transform and shows an optional vfx object. Play
 * starts the highlight and Stop reverts it. With _autoStop set, Update calls Stop once _duration
 * seconds have passed since the last Play.
 */
using DG.Tweening;
using UnityEngine;

public class CustomUIAnimation : MonoBehaviour
{
    public GameObject _static;
    public GameObject _animated;
    public float _duration = 1; 
    public bool _autoStop = false;
    public bool _rewindOnPlay;
    public bool _useScaleTween;
    public Transform _transformToScale;
    public float _additionalScale;
    public int _scaleLoops;
    public GameObject _vfx;
    private float _timePlaying = 0; 
    private bool _animating = false;

    void Awake()
    {
        // In swap mode the static object starts visible; scale mode leaves both objects as they
        // are.
        if (_useScaleTween == false)
        {
            if (_static != null)
            {
                _static.SetActive(true);
            }

            if (_animated != null)
            {
                _animated.SetActive(false);
            }

        }        
    }

    void Update()
    {
        if(_autoStop && _animating)
        {
            // Counted only while _autoStop and _animating both hold; each Play restarts it at 0.
            _timePlaying += Time.deltaTime;
            if(_timePlaying > _duration)
            {
                Stop();
            }
        }
    }

    public void Play()
    {
        _animating = true;
        _timePlaying = 0; 

        if (_useScaleTween == false)
        {
            if(_static != null )
            {
                _static.SetActive(false);
            }

            if(_animated != null)
            {
                _animated.SetActive(true);
            }

            if (_rewindOnPlay)
            {
                // Rewinding restarts particles and skeleton animations from their first frame
                // instead of resuming where they stopped.
                FCUtils.RewindParticleSystems(_animated);
                FCUtils.RewindSkeletonAnimations(_animated);
            }
        }
        else
        {
            if(_vfx != null)
            {
                _vfx.SetActive(true);
            }
            
            Transform t = _transformToScale;
            if(t == null)
            {
                t = transform;
            }
            // Each punch lasts _duration/_scaleLoops, so 1 second with 4 loops gives four 0.25
            // second punches. Vibrato and elasticity are both 0.
            t.DOPunchScale(new Vector3(_additionalScale, _additionalScale, _additionalScale), (_duration/_scaleLoops), 0, 0f).SetLoops(_scaleLoops);
        }        
    }

    public void Stop()
    {
        _animating = false;

        if (_useScaleTween == false)
        {
            if( _static != null )
            {
                _static.SetActive(true);
            }

            if(_animated != null)
            {
                _animated.SetActive(false);
            }
        }
        // The vfx is switched off in both modes.
        if (_vfx != null)
        {
            _vfx.SetActive(false);
        }
    }
}
