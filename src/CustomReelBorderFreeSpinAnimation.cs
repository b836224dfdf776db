/*
 * Drives the Spine border animations around the reels. Free spin start shows them with the free
 * spin skin and respins swap them to the respin skin. Either ending plays each transition-out
 * animation, then hides the borders after _transitionOutDuration seconds. Slot machine and respin
 * view events are subscribed in Start and released in OnDestroy. When respins run inside free
 * spins, the borders first go out and return with the respin skin. After the respins end they go
 * out again and come back with the free spin skin.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Placeholder class, because we can't add Scene to CustomMechanicsBase on asset side.
/// Asset: CustomReelBorderFreeSpinAnimation
/// </summary>
public class CustomReelBorderFreeSpinAnimation : MonoBehaviour
{
    public float _transitionOutDuration = 1.0f;
    public List<BorderAnimation> _freeSpinTriggerAnimations;
    public string _freespinAnimSkin;
    public string _respinAnimSkin;

    private SlotMachine _sm;
    private CustomInstaPayRespinsView _respin;

    private void Start()
    {
        _sm = SlotMachine.instance;
        _sm.OnStartFreeSpins += OnFreeSpinStart;
        _sm.OnEndFreeSpins += OnEndFreeSpins;
        _respin = _sm.GetMechanicsView<CustomInstaPayRespinsView>();
        if (_respin != null)
        {
            _respin.OnRespinsStart += OnRespinStart;
            _respin.OnRespinsEnd += OnRespinEnd;
        }
    }

    private void OnDestroy()
    {
        _sm.OnStartFreeSpins -= OnFreeSpinStart;
        _sm.OnEndFreeSpins -= OnEndFreeSpins;
        if (_respin != null)
        {
            _respin.OnRespinsStart -= OnRespinStart;
            _respin.OnRespinsEnd -= OnRespinEnd;
        }
    }

    private void OnFreeSpinStart(int spins)
    {
        // Does nothing unless free spins are active or won. This lets OnRespinEndCor call it with
        // 0 spins and restore the free spin borders only when still in that mode.
        if (_sm._inFreeSpinModeOrWonFreeSpins)
        {
            for(int i = 0; i < _freeSpinTriggerAnimations.Count; ++i)
            {
                SkeletonAnimation skeleton = _freeSpinTriggerAnimations[i]._animation;
                if (skeleton != null)
                {
                    skeleton.gameObject.SetActive(true);

                    // The skin is set before Reset so the rebuilt skeleton uses it. The
                    // transition-in plays once on track 0, and the loop is queued to follow it
                    // with no delay.
                    skeleton.initialSkinName = _freespinAnimSkin;
                    skeleton.Reset();
                    skeleton.state.SetAnimation(0, _freeSpinTriggerAnimations[i]._transitionInAnimName, false);
                    if(_freeSpinTriggerAnimations[i]._loopAnimName != null)
                    {
                        skeleton.state.AddAnimation(0, _freeSpinTriggerAnimations[i]._loopAnimName, true, 0.0f);
                    }
                }
            }
        }
    }

    private void OnEndFreeSpins(double prize)
    {
        StartCoroutine(PlayTransitionOutCor());
    }

    private void OnRespinStart()
    {
        StartCoroutine(OnRespinStartCor());
    }

    private IEnumerator OnRespinStartCor()
    {
        if (_sm._inFreeSpinModeOrWonFreeSpins)
        {
            // Waits for the free spin borders to finish going out before they restart with the
            // respin skin.
            yield return PlayTransitionOutCor();
        }
        for (int i = 0; i < _freeSpinTriggerAnimations.Count; ++i)
        {
            SkeletonAnimation skeleton = _freeSpinTriggerAnimations[i]._animation;
            if (skeleton != null)
            {
                skeleton.gameObject.SetActive(true);

                skeleton.initialSkinName = _respinAnimSkin;
                skeleton.Reset();
                skeleton.state.SetAnimation(0, _freeSpinTriggerAnimations[i]._transitionInAnimName, false);
                if (_freeSpinTriggerAnimations[i]._loopAnimName != null)
                {
                    skeleton.state.AddAnimation(0, _freeSpinTriggerAnimations[i]._loopAnimName, true, 0.0f);
                }
            }
        }
    }

    private void OnRespinEnd()
    {
        StartCoroutine(OnRespinEndCor());
    }

    private IEnumerator OnRespinEndCor()
    {
        yield return StartCoroutine(PlayTransitionOutCor());

        if (_sm._inFreeSpinModeOrWonFreeSpins)
        {
            OnFreeSpinStart(0);
        }
    }

    /// <summary>
    /// All borders start their transition-out together and are deactivated only after the fixed
    /// wait. A _transitionOutDuration shorter than an out animation hides that border before the
    /// animation ends.
    /// </summary>
    private IEnumerator PlayTransitionOutCor()
    {
        for (int i = 0; i < _freeSpinTriggerAnimations.Count; ++i)
        {
            SkeletonAnimation skeleton = _freeSpinTriggerAnimations[i]._animation;
            if (skeleton != null)
            {
                skeleton.state.SetAnimation(0, _freeSpinTriggerAnimations[i]._transitionOutAnimName, false);
            }
        }

        yield return new WaitForSeconds(_transitionOutDuration);

        for (int i = 0; i < _freeSpinTriggerAnimations.Count; ++i)
        {
            SkeletonAnimation skeleton = _freeSpinTriggerAnimations[i]._animation;
            if (skeleton != null)
            {
                skeleton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Holds the animation names for one border; _loopAnimName may be null to skip the loop.
    /// </summary>
    [Serializable]
    public struct BorderAnimation
    {
        public SkeletonAnimation _animation;
        public string _transitionInAnimName;
        public string _loopAnimName;
        public string _transitionOutAnimName;
    }
}
