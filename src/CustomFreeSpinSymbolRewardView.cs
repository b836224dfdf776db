/*
 * Shows the reward symbol mechanic on screen: when bonus spins begin it shows a bonus bar with the
 * per-symbol reward, updates the bar as each reel stops, and can hold the flow while a bonus prize
 * voice line plays. The reel-stop handlers are attached in OnBonusSpinsDone and detached in
 * OnEndFreeSpins, so they run only between those two events. When free spins end the bar is
 * hidden, optionally after a delay, and music resumes at the AFTER_BIGWIN flow event. Counts come
 * from the CustomFreeSpinSymbolReward model, filled during spin resolution.
 */
using UnityEngine;

public sealed class CustomFreeSpinSymbolRewardView : CustomMechanics
{
    public Sprite _symbolSprite;
    public float _barHideDelay;

    /// <summary>
    /// When set, win area plugins are hidden while the bonus bar shows and are shown again when
    /// free spins end.
    /// </summary>
    [SerializeField]
    private bool _usesSameSlotWithWinArea = false;

    public CustomFreeSpinSymbolReward _mechanics { get; private set; }

    /// <summary>
    /// Set when the last reel holds a reward symbol; OnReelsStopBlocking then waits half a second
    /// before going on, and clears it.
    /// </summary>
    private bool _symbolOnFinalReel;

    private SlotMachine _slotMachine;
    private UiManagerLights _uiLights;
    private AudioPlayer _audio;
    private MusicController _music;
    private ReelSpinManager _reelSpinManager;

    private bool _useNewFlow;

    private InformationMessagesSwitcher _info;
    /// <summary>
    /// True from the end of free spins until the next OnReelsStopBlocking run, so AFTER_BIGWIN
    /// resumes music only after free spins have ended.
    /// </summary>
    private bool _stoppedFS;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _uiLights = UiManagerLights.instance;
        _audio = AudioPlayer.instance;
        _music = MusicController.instance;
        _reelSpinManager = ReelSpinManager.instance;
        
        //get mechanics
        _mechanics = _slotMachine._model.GetCustomMechanics<CustomFreeSpinSymbolReward>();

        // Returning here leaves every event unsubscribed; OnDestroy guards only the mechanics
        // event.
        if (_mechanics == null)
        {
            Debug.LogError("CustomFreeSpinSymbolRewardView: CustomFreeSpinSymbolReward model not found!");
            return;
        }
        
        //subscribe to events
        _mechanics._onBonusSpinsDone += OnBonusSpinsDone;
        _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
        _slotMachine.OnBeforeReelsStopped += OnBeforeReelsStopped;
        _slotMachine.OnCustomFlowEvent += OnCustomFlowEvent;
        _info = _slotMachine._uiManagerSlotMachine.GetComponentInChildren<InformationMessagesSwitcher>();
    }

    void OnDestroy()
    {
        if (_mechanics != null)
        {
            _mechanics._onBonusSpinsDone -= OnBonusSpinsDone;
        }
        _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
        _slotMachine.OnBeforeReelsStopped -= OnBeforeReelsStopped;
        _slotMachine.OnCustomFlowEvent -= OnCustomFlowEvent;
    }

    void OnBonusSpinsDone()
    {
        if (_usesSameSlotWithWinArea)
        {
            SetWinAreaStatus(false);
        }

        if (_uiLights != null)
        {
            _uiLights.SetBonusDataInitial(_mechanics._coinRewardForSymbol, _symbolSprite);
            _uiLights.ShowBonusArea();
        }

        _slotMachine.OnReelStop += OnReelStop;
        _slotMachine.OnReelsStopBlocking.Add(OnReelsStopBlocking);
    }

    void OnReelStop(int reel)
    {
        int num = _mechanics._rewardsSymbolCountPerReel[reel];
        // Reels with no reward symbol leave the bar unchanged.
        if (num == 0) return;

        if (_uiLights != null)
        {
            _uiLights.ShowBonusArea();
            _uiLights.UpdateBonusData(num);
        }

        // Example: with 5 reels, reel index 4 is the final one.
        if ((reel + 1) == _slotMachine._model._reelsConfig._NumReels)
        {
            _symbolOnFinalReel = true;            
        }
    }

    void SetWinAreaStatus(bool status)
    {
        var uiplugins = _slotMachine.GetMechanicsView<CustomUIPlugins>();
        if (uiplugins != null)
        {
            foreach (var item in uiplugins._instances)
            {
                if (item is WinAreaUIPlugin)
                {
                    (item as WinAreaUIPlugin).gameObject.SetActive(status);
                }
            }
        }
        
    }

    System.Collections.IEnumerator OnReelsStopBlocking()
    {
        _stoppedFS = false;

        // _stoppedFS has already been cleared even when this spin has no symbols.
        if (_mechanics._symbolsThisSpin == 0) yield break;

        if (_symbolOnFinalReel)
        {
            yield return new WaitForSeconds(0.5f);
        }

        _symbolOnFinalReel = false;

        if (_audio.hasVO)
        {
            // The clip list is indexed by count minus one, so 3 symbols select the third clip; the
            // count is above zero here.
            FCSoundClip vo = _audio._globalVo._youWonXBonusPrizeVO[_mechanics._symbolsThisSpin - 1];
            _audio.PlaySoundEffect(vo, priority: AudioPlayer.SoundGroup.Important);

            // The flow waits for the whole clip only when no free spins remain or more were won;
            // otherwise spinning goes on while it plays.
            if (_slotMachine._model._numFreeSpins == 0 || _slotMachine.WonMoreFreeSpins())
            {
                yield return new WaitForSeconds(vo._audioClip.length);
            }
        }
    }

    void OnBeforeReelsStopped()
    {
        if (_mechanics._symbolsThisSpin > 0)
        {
            // Suppresses the usual reel stop voice-overs for this spin so they do not overlap the
            // bonus prize line.
            _reelSpinManager._audio._ignoreReelStopVoiceOversThisSpinTrigger = true;
        }
    }

    void OnEndFreeSpins(double payout)
    {
        if (_barHideDelay > 0)
        {
            HelperMethods.CallAfterDelay(() =>
            {
                if (_uiLights != null) _uiLights.HideBonusArea();
            }, _barHideDelay);
        }
        else
        {
            if (_uiLights != null) _uiLights.HideBonusArea();
        }

        if (_usesSameSlotWithWinArea)
        {
            SetWinAreaStatus(true);
        }

        // Pairs with the attach in OnBonusSpinsDone, so a later bonus round can attach the
        // handlers again.
        _slotMachine.OnReelStop -= OnReelStop;
        _slotMachine.OnReelsStopBlocking.Remove(OnReelsStopBlocking);

        _symbolOnFinalReel = false;

        _stoppedFS = true;
    }

    void ResumeMusic()
    {
        // Uses the slot machine's own music when valid, otherwise the in-game ambience track.
        if (FCMusicClip.IsValid(_slotMachine._music))
        {
            _music.PlayMusic();
        }
        else
        {
            _music.Play(_audio._globalAudio._inGameAmbience);
        }
    }

    void OnCustomFlowEvent(EventFlow.Arg flowEvent)
    {
        if (flowEvent._name == "AFTER_BIGWIN" && _stoppedFS)
        {
            ResumeMusic();
        }
    }

}
