/*
 * Plays free spins audio: a trigger or retrigger sound when a spin result awards free spins, then
 * the free spins music. The music starts either through the start-free-spins callback or after a
 * delay following the trigger sound. Results arrive from the "freespins" custom flow event when
 * SlotMachineFlow exists. Otherwise they come from OnAfterSpinResultCalculation, which is hooked
 * only when the trigger sound is valid. The music is the configured clip, or the global free spins
 * track when that clip's audio is null, and ending free spins goes back to the normal music.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomFreeSpinsSounds : CustomMechanicsView
{
    const string FLOW_EVENT_NAME = "freespins";

    public SlotMachine _slotMachine { get; set; }
    public SlotMachineModel _model { get; set; }

    public FCMusicClip _freeSpinsMusic;
    /// <summary>
    /// Resolved once in Init; Unload checks it again to decide which handlers to remove.
    /// </summary>
    private FCMusicClip _freeSpinsMusicCache;
    public FCSoundClip _toFreeSpins;
    public FCSoundClip _retriggerFreeSpins;
    public bool _noFadeUpOnMusic;

    public bool _musicPlaysImmediatelyAfterTriggerSound;
    public float _musicDelay;
    public float _delay = 0.5f;

    private bool _useNewFlow;

    protected override void Init()
    {
        _slotMachine = SlotMachine.instance;
        _model = _slotMachine._model;

        _freeSpinsMusicCache = _freeSpinsMusic._audioClip == null ? AudioPlayer.instance._globalAudio._freeSpinsBgm : _freeSpinsMusic;

        if (FCMusicClip.IsValid(_freeSpinsMusicCache))
        {
            // When the music follows the trigger sound, PlaySounds starts it itself, so the start
            // callback is left unregistered to keep the music from starting twice.
            if (!_musicPlaysImmediatelyAfterTriggerSound)
            {
                _slotMachine.AddStartFreeSpinsCallback(OnStartFreeSpins);
            }
            _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
        }

        if (Core.Exists<SlotMachineFlow>())
        {
            _useNewFlow = true;
            _slotMachine.OnCustomFlowEvent += OnCustomFlowEvent;
        }
        else if (FCSoundClip.IsValid(_toFreeSpins))
        {
            // In the old flow these handlers are hooked only with a valid trigger sound, and the
            // accent query always answers false.
            _slotMachine.ShouldPlayFreeSpinsWinAccent += ShouldPlayFreeSpinsWinAccent;
            _slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
        }
    }

    protected override void Unload()
    {
        if (FCMusicClip.IsValid(_freeSpinsMusicCache))
        {
            if (!_musicPlaysImmediatelyAfterTriggerSound)
            {
                _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
            }
            _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
        }
        if (_useNewFlow)
        {
            _slotMachine.OnCustomFlowEvent -= OnCustomFlowEvent;
        }
        else if (FCSoundClip.IsValid(_toFreeSpins))
        {
            _slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
            _slotMachine.ShouldPlayFreeSpinsWinAccent -= ShouldPlayFreeSpinsWinAccent;
        }
    }

    private bool ShouldPlayFreeSpinsWinAccent()
    {
        return false;
    }
    
    /// <summary>
    /// The spin count is ignored. The cached clip is set as the free spins track before it is
    /// played.
    /// </summary>
    private void OnStartFreeSpins(int numSpins)
    {
        MusicController.instance.SetFreeSpinsMusic(_freeSpinsMusicCache);
        MusicController.instance.PlayFreeSpinsMusic(0f, _noFadeUpOnMusic);
    }

    private void OnCustomFlowEvent(EventFlow.Arg flowEvent)
    {
        if(flowEvent._name == FLOW_EVENT_NAME)
        {
            PlaySounds(_model._currentSpinResultSummary);
        }
    }

    private void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
    {
        PlaySounds(summary);
    }

    private void PlaySounds(SpinResultSummary summary)
    {
        // Any nonzero award plays something. A retrigger with a valid retrigger sound takes
        // precedence, then the trigger sound, and only with no trigger sound does music start
        // alone.
        if (summary._freeSpins != 0)
        {
            if (_slotMachine.WonMoreFreeSpins() && FCSoundClip.IsValid(_retriggerFreeSpins))
            {
                AudioPlayer.instance.PlaySoundEffect(_retriggerFreeSpins, _delay);
            }
            else if (FCSoundClip.IsValid(_toFreeSpins))
            {
                if (_musicPlaysImmediatelyAfterTriggerSound)
                {
                    // Example: with _delay 0.5 and _musicDelay 2, the current music stops and the
                    // trigger sound plays at 0.5 seconds, and the free spins music starts at 2.5
                    // seconds.
                    HelperMethods.CallAfterDelay(MusicController.instance.StopMusic, _delay);
                    AudioPlayer.instance.PlaySoundEffect(_toFreeSpins, _delay);
                    HelperMethods.CallAfterDelay(() => { OnStartFreeSpins(0); }, _delay + _musicDelay);
                }
                else
                {
                    AudioPlayer.instance.PlaySoundEffect(_toFreeSpins, delay: _delay);
                }
            }
            else if(FCMusicClip.IsValid(_freeSpinsMusicCache))
            {
                // With no trigger sound, the music starts after _musicDelay alone, without the
                // _delay offset.
                HelperMethods.CallAfterDelay(() => { OnStartFreeSpins(0); }, _musicDelay);
            }
        }
    }

    private void OnEndFreeSpins(double freeSpinPayout)
    {
        MusicController.instance.PlayMusic();
    }
}
