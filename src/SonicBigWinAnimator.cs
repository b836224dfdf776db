/*
 * Drives the in, idle, skip and out phases of a big-win presentation. In shows or hides the win
 * amount depending on the five-in-a-row flag and scales the holder by _tabletSizeAdjustment off
 * widescreen. It then either pops the holder in with a scale tween when the title's Spine object
 * is inactive, or queues up to three intro animations and starts particle effects. Idle only
 * records whether the player clicked, which Out uses to pick the title's hide mode. OnSkip jumps
 * the title to its last queued intro, and Out mirrors In by squashing the holder or hiding the
 * title and stopping effects.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class SonicBigWinAnimator : BigWinAnimator
{
    [SerializeField] BigWinTextTitle _title;
    [SerializeField] float _tabletSizeAdjustment = 1.0f;
    [SerializeField] SpineAnimation _animation;
    [SerializeField] string _inAnimation;
    [SerializeField] string _in2Animation;
    [SerializeField] float _anim2StartTime = 3.0f;
    [SerializeField] string _in3Animation;
    [SerializeField] float _anim3StartTime = 6.0f;
    [SerializeField] string _outAnimation;
    [SerializeField] GameObject _winAmount;

    [SerializeField] ParticleSystem[] _fx;

    [SerializeField]
    float _anim1StartTime;

    /// <summary>
    /// Set by Idle and read by Out to choose the hide mode: 0 when clicked, -1 otherwise.
    /// </summary>
    bool _clicked = false;
    SlotMachine _slotMachine;

    WinAreaAnimator _winAreaAnimator;

    Vector3 _startPos;
    float _betAreaAlpha;

    public override IEnumerator In( BigWinText.CustomBigWin.Message msg, Transform bigWinT )
    {
        _slotMachine = SlotMachine.instance;

        if( !msg._fiveInARow )
        {
            FCUtils.SafeSetStatus( _winAmount, true );
            WinAreaAnimator animator = _slotMachine._uiManagerSlotMachine.GetComponentInChildren<WinAreaAnimator>();
            if( animator != null )
            {
                animator.StopInstant();
            }
        }
        else
        {
            FCUtils.SafeSetStatus( _winAmount, false );
        }

        if( !Brain._widescreen )
        {
            // The pop-in tween below reads the scale after this line, so it grows to the adjusted
            // size; e.g. 1 × 0.8 = 0.8.
            bigWinT.localScale = bigWinT.localScale * _tabletSizeAdjustment;
        }

        // An inactive title Spine object selects the plain scale pop-in; otherwise the Spine intro
        // path runs.
        if( _title._spineAnimation != null &&
            !_title._spineAnimation.gameObject.activeSelf )
        {
            Vector3 targetScale = bigWinT.localScale;
            bigWinT.localScale = new Vector3( 0.1f, 0.1f, 1.0f );
            Tweener tweener = bigWinT.DOScale( targetScale, 0.15f ).SetEase( Ease.OutBack ).SetDelay( 0.1f );

            yield return tweener.WaitForCompletion();
        }
        else
        {
            if( _title._spineAnimation != null )
            {
                if( _title._spineAnimation.state != null )
                {
                    // Clear any existing animations
                    _title._spineAnimation.state.ClearTracks();

                    if( !string.IsNullOrEmpty( _inAnimation ) )
                    {
                        _title._spineAnimation.state.AddAnimation( 0, _inAnimation, false, _anim1StartTime );
                    }

                    if( !string.IsNullOrEmpty( _in2Animation ) )
                    {
                        _title._spineAnimation.state.AddAnimation( 0, _in2Animation, false, _anim2StartTime );
                    }

                    if( !string.IsNullOrEmpty( _in3Animation ) )
                    {
                        _title._spineAnimation.state.AddAnimation( 0, _in3Animation, false, _anim3StartTime );
                    }
                }
                else
                {
                    // With no animation state yet, only the name is set, so only the first intro
                    // is used.
                    _title._spineAnimation.AnimationName = _inAnimation;
                }
            }

            ShowFX();

            // The coroutine returns after the title's configured intro time, not when the queued
            // Spine animations finish.
            yield return new WaitForSeconds( _title._animationInTime );
        }
    }

    public override IEnumerator Idle( BigWinText.CustomBigWin.Message msg, Transform bigWinT, bool clicked )
    {
        _clicked = clicked;
        yield break;
    }

    public override void OnSkip()
    {
        if( _title._spineAnimation != null )
        {
            // Show last animation
            var lastTrackAnimationName = _inAnimation;
            if( _in3Animation.IsNotEmpty() )
            {
                lastTrackAnimationName = _in3Animation;
            }
            else
            if( _in2Animation.IsNotEmpty() )
            {
                lastTrackAnimationName = _in2Animation;
            }

            // Only restarts when track 0 is playing something other than that final animation, so
            // a skip during it does not restart it.
            if( _title._spineAnimation.state != null &&
                _title._spineAnimation.state.GetCurrent( 0 ) != null &&
                _title._spineAnimation.state.GetCurrent( 0 ).animation.name != lastTrackAnimationName )
            {
                _title._spineAnimation.state.ClearTracks();
                _title._spineAnimation.state.SetAnimation( 0, lastTrackAnimationName, false );
            }
        }
    }

    public override IEnumerator Out( BigWinText.CustomBigWin.Message msg, Transform bigWinT, float animTime )
    {
        if( _title._spineAnimation != null &&
            !_title._spineAnimation.gameObject.activeSelf )
        {
            Vector3 targetScale = bigWinT.localScale;
            // Collapsing only y squashes the holder flat over animTime.
            targetScale.y = 0.0f;
            Tweener tweener = bigWinT.DOScale( targetScale, animTime ).SetEase( Ease.InBack );
            yield return tweener.WaitForCompletion();
        }
        else
        {
            /*      
             * this is an exception from other animations as the animation is already played with
             * things like setting title color etc based on set track so we don't need to manually set anything here
             * except for hide animation
             */
            _title.Hide( _clicked ? 0 : -1, false );
            HideFX();

            yield return new WaitForSeconds( _title._animationOutTime );
        }
    }

    private WinAreaAnimator GetWinAreaAnimator()
    {
        CustomUIPlugins uiPlugins = _slotMachine.GetMechanicsView<CustomUIPlugins>();
        if( uiPlugins != null )
        {
            foreach( UIPlugin plugin in uiPlugins._instances )
            {
                if( plugin is WinAreaUIPlugin )
                {
                    WinAreaUIPlugin winArea = plugin as WinAreaUIPlugin;
                    return winArea.GetComponent<WinAreaAnimator>();
                }
            }
        }

        return null;
    }

    private void ShowFX()
    {
        if( _fx == null )
        {
            return;
        }

        foreach( ParticleSystem particle in _fx )
        {
            particle.gameObject.SetActive( true );
            // GetComponentsInChildren includes the root system itself, so its emission is toggled
            // along with every child's.
            ParticleSystem[] particles = particle.GetComponentsInChildren<ParticleSystem>();
            foreach( ParticleSystem child in particles )
            {
                child.enableEmission = true;
            }
        }
    }

    private void HideFX()
    {
        if( _fx == null )
        {
            return;
        }

        foreach( ParticleSystem particle in _fx )
        {
            // Objects stay active when hidden and only emission stops, so live particles can
            // finish.
            ParticleSystem[] particles = particle.GetComponentsInChildren<ParticleSystem>();
            foreach( ParticleSystem child in particles )
            {
                child.enableEmission = false;
            }
        }
    }
}
