/*
 * Plays each listed symbol's second special animation as its reel lands. Each animation runs for
 * _animTime seconds, or until a new spin clears _animating when _resetOnSpinStart is set, and is
 * then paused and frozen when _pauseOnAnimComplete is set. Landing on a quick stop can be skipped,
 * and so can symbols the model does not report as important landings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomSpineLandSymbolAnimation : MonoBehaviour
{
    public float _animTime = 1f;
    public SymbolValue[] _symbolsToAnimate;
    public bool _pauseOnAnimComplete = true;
    public bool _ignoreOnQuickStop;
    public bool _dontPlayWhenNoWin;
    public bool _resetOnSpinStart;

    private List<SymbolAnimation> _animatingSymbols;
    private List<SymbolValue> _symbolsWithLandingAnimations;
    /// <summary>
    /// Cleared only by OnSpinStart, which is subscribed only when _resetOnSpinStart is set. Without
    /// it, every wait runs its full _animTime.
    /// </summary>
    private bool _animating;
    private SlotMachine _slotMachine;

    private void Awake()
    {
        _animatingSymbols = new List<SymbolAnimation>();
        _symbolsWithLandingAnimations = new List<SymbolValue>(_symbolsToAnimate);

        _slotMachine = SlotMachine.instance;
        _slotMachine.OnReelStop += OnReelStop;
        if (_resetOnSpinStart)
        {
            _slotMachine.OnSpinStart += OnSpinStart;
        }

    }

    private void OnDestroy()
    {
        _slotMachine.OnReelStop -= OnReelStop;
        if (_resetOnSpinStart)
        {
            _slotMachine.OnSpinStart -= OnSpinStart;
        }
        StopAllCoroutines();
    }

    private void OnSpinStart()
    {
        _animating = false;
    }

    private void OnReelStop(int reelId)
    {
        if (_ignoreOnQuickStop && _slotMachine._didQuickStop)
        {
            return;
        }

        _animating = true;

        ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(reelId);

        for (int i = 0, length = symbols.Length; i < length; i++)
        {
            if (_symbolsWithLandingAnimations.Contains(symbols[i]._SymbolValue))
            {
                // With _dontPlayWhenNoWin set, the model must report the symbol as an important
                // landing on this reel before it plays.
                if (_dontPlayWhenNoWin && !_slotMachine._model.HasImportantLandingSymbol(reelId, symbols[i]._SymbolValue))
                {
                    continue;
                }

                // The cast requires every listed symbol's view to be a ReelSymbol2D. Any other
                // type throws InvalidCastException.
                SymbolAnimation symbolAnimation = ((ReelSymbol2D)symbols[i])._symbolAnimation;
                if (symbolAnimation._specialAnimatedGameObject2 != null)
                {
                    symbolAnimation.PlaySpecialAnimation2(null, null, reelId);
                    StartCoroutine(WaitForAnimCor(symbolAnimation, _animTime));
                }
                else
                {
                    FC.Debug.LogError("No special 2 animation found");
                }
            }
        }
    }

    private IEnumerator WaitForAnimCor(SymbolAnimation anim, float time)
    {
        float endTime = Time.time + time;

        // Yielding a plain value waits one frame, so this polls each frame until the time runs out
        // or a new spin starts.
        while (Time.time < endTime && _animating)
        {
            yield return 1;
        }

        // Freezes the symbol on its current frame and rewinds its non-looping Spine children, so
        // the next landing plays from the start.
        if (anim != null && _pauseOnAnimComplete)
        {
            anim.Pause();
            anim.MakeStatic();
            if (anim._special2AnimatedChildren != null)
            {
                anim._special2AnimatedChildren.RewindNonLoopingSpineAnimations();
            }
        }
    }
}
