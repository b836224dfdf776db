/*
 * Runs the on-screen part of a locked wild reel bonus. StartBigBonusCor spins the mechanic's
 * locked reel a set distance, plays a special animation on each visible symbol, hides the symbol
 * and records it. While the mechanic stays active, each spin start replays that animation and the
 * spin loop on the recorded symbols. RunView then switches them to a second animation, fades the
 * loop and plays a landing sound. The first spin start with the mechanic inactive pauses and
 * disables those animations and empties the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CustomWildMultiplierBigBonusView : CustomMechanicsView
{
    [Header("Config")]
    public float _spinAmount;
    public float _spinRate;
    public float _preAnimHold;
    public float _revealTime;
    public FCSoundClip _landSound;
    public FCSoundClip _spinSound;

    CustomWildMultiplierBigBonus _mechanic;
    SlotMachineModel _model;
    List<ReelSymbol2D> _lockedSymbols;
    /// <summary>
    /// Filled by the PlaySoundEffect callback so later calls can test whether the spin loop is
    /// still playing and fade it.
    /// </summary>
    AudioSource _spinSoundSource;

    protected override void Init()
    {
        base.Init();
        _model = SlotMachine.instance._model;
        _mechanic = _model.GetCustomMechanics<CustomWildMultiplierBigBonus>();
        _lockedSymbols = new List<ReelSymbol2D>();
        // Unsubscribed in OnDestroy, so the handler is removed when this view is destroyed.
        SlotMachine.instance.OnSpinStart += OnSpinStart;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        SlotMachine.instance.OnSpinStart -= OnSpinStart;
    }

    public override bool ShouldRun()
    {
        return _mechanic._active;
    }

    public override IEnumerator RunView()
    {
        for (int i = 0, max = _lockedSymbols.Count; i < max; i++)
        {
            ReelSymbol2D symbol = _lockedSymbols[i];
            OffScreenCameras.instance.PauseAnimation(symbol._VisibleSymbolPosition, true);
            OffScreenCameras.instance.PlayAnimation(symbol, OffScreenCameras.AnimationSource.Special2, null, null, true, false, true);
        }

        // The spin loop may never have started if _spinSound was invalid, so the source is
        // null-checked before fading.
        if (_spinSoundSource != null && _spinSoundSource.isPlaying)
        {
            AudioPlayer.instance.FadeAudioSource(_spinSoundSource, 0.1f, 0f);
        }
        if (FCSoundClip.IsValid(_landSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_landSound);
        }

        yield return new WaitForSeconds(_revealTime);
    }

    void OnSpinStart()
    {
        for (int i = 0, max = _lockedSymbols.Count; i < max; i++)
        {
            if (_mechanic._active)
            {
                OffScreenCameras.instance.PlayAnimation(_lockedSymbols[i], OffScreenCameras.AnimationSource.Special);
                _lockedSymbols[i].HideSymbol();

                // Several locked symbols share one loop: a new copy starts only when no captured
                // source is playing.
                if (_spinSoundSource == null || !_spinSoundSource.isPlaying)
                {
                    if (FCSoundClip.IsValid(_spinSound))
                    {
                        AudioPlayer.instance.PlaySoundEffect(_spinSound, 0f, 1f, (source) =>
                        {
                            _spinSoundSource = source;
                        });
                    }
                }
            }
            else
            {
                OffScreenCameras.instance.PauseAnimation(_lockedSymbols[i]._VisibleSymbolPosition, true);
                OffScreenCameras.instance.DisableSpecificAnimation(_lockedSymbols[i]._SymbolValue);
            }
        }

        // The list survives while the mechanic is active so the same symbols are reanimated next
        // spin, and is cleared only once the bonus has ended.
        if (_lockedSymbols.Count > 0 && !_mechanic._active)
        {
            _lockedSymbols.Clear();
        }
    }

    public IEnumerator StartBigBonusCor()
    {
        SlotMachine.instance.ResetSymbolsAndPaylineForSpin();
        int wildReel = _mechanic._lockedReel;
        ReelController reel = ReelManagerView.instance.GetReel(wildReel);
        float spinDistance = 0f;
        // Each frame advances the reel by _spinRate until the total reaches _spinAmount. For
        // example, 3 at 0.5 takes six frames. The 0.001 margin absorbs float rounding in the
        // running sum.
        while (_spinAmount - spinDistance > 0.001f)
        {
            reel.Spin(_spinRate, 0f);
            spinDistance += _spinRate;
            yield return null;
        }
        
        yield return new WaitForSeconds(_preAnimHold);

        int max = reel._symbolsVisible.Length;
        for (int i = 0; i < max; i++)
        {
            ReelSymbol2D symb = reel._symbolsVisible[i] as ReelSymbol2D;
            OffScreenCameras.instance.PlayAnimation(symb, OffScreenCameras.AnimationSource.Special);
            symb.HideSymbol();
            _lockedSymbols.Add(symb);

            // Only the first visible symbol starts the spin sound, giving one loop per reel rather
            // than one per symbol.
            if (i == 0 && FCSoundClip.IsValid(_spinSound))
            {
                AudioPlayer.instance.PlaySoundEffect(_spinSound, 0f, 1f, (source) =>
                {
                    _spinSoundSource = source;
                });
            }
        }

        yield return new WaitForSeconds(_preAnimHold);
        // Tags the current spin result with the SKIP_BOARD_VERIFY mechanic flag once the reel has
        // been redrawn.
        SlotMachine.instance._model._currentSpinResultSummary.SetMechanicData("SKIP_BOARD_VERIFY", true);
    }
}
