/*
 * Runs the bonus wheel sequence once a bonus trigger has fired: a delay, a dialogue the player
 * dismisses, intro sound, music and animation, then a spawned wheel the player spins until the
 * precomputed results run out. Every spin outcome is read from _model._spinResults, indexed by
 * _spinCurrent, so the wheel only animates toward targets the model already decided. The wheel
 * raises SpinStart and SpinComplete, and AwardPrizesRoutine handles each completed spin by
 * awarding its winning slices, loading the next slice set, and either arming the next target or
 * paying out and hiding the wheel. RunView resumes only once _wheel compares equal to null, which
 * Unity's equality also reports for a destroyed object, and then restores the reels, the
 * tournament UI and the music.
 */
using UnityEngine;
using System;
using System.Collections;
using ZENLANIX;
using TMPro;

public class SurvivorsBonusWheelMechanicView : CustomMechanicsView
{
    /// <summary>
    /// Cached in Init together with both models; every later step reads through these three fields.
    /// </summary>
    private SlotMachine _sm;
    private SurvivorsBonusTrigger _bonusTriggerModel;
    /// <summary>
    /// Source of the precomputed spin results, the credits multiplier for prize values, the final
    /// winnings and the player's survivor id.
    /// </summary>
    private SurvivorsBonusWheelMechanic _model;

    [Header("Bonus Intro")]
    [SerializeField] private float _bonusIntroDuration = 1.667f;
    /// <summary>
    /// Also the divisor in FadeDialogueCor; a value of zero or less skips the fade loop and snaps
    /// alpha straight to its end value.
    /// </summary>
    [SerializeField] private float _bonusDialogueFadeTime = 0.25f;
    [SerializeField] private float _bonusDelay = 1f;
    [SerializeField] private GameEvent _playBonusIntroEvent;
    [SerializeField] private GameObject _bonusDialogue;
    [SerializeField] private CanvasGroup _bonusDialogueCG;
    [SerializeField] private GameEvent _resetReelEvent;
    [SerializeField] private GameEvent _wheelJackpotEvent;
    [SerializeField] private FCSoundClip _bonusIntroSFX;

    [Header("Prize Settings")] 
    [SerializeField] private float _delayAfterEachSliceAward = 1f;
    [SerializeField] private float _delayAfterAwardingAllSlices = 0.5f;
    [SerializeField] private float _delayBeforeSettingNewSlices = 0.5f;
    [SerializeField] private float _delayBeforeUnlockingWheel = 0.5f;

    [Header("Audio")] 
    [SerializeField] private FCMusicClip _music;
    [SerializeField] float _musicDelay = 1f;
    [SerializeField] private FCSoundClip _coinAwardSFX;
    [SerializeField] private FCSoundClip _teamUpSFX;
    [SerializeField] private FCSoundClip _jackpotAwardSFX;
    [SerializeField] private FCSoundClip _extraSpinAwardSFX;
    
    /// <summary>
    /// Index of the spin being resolved; SetupSpins resets it to 0 and AwardPrizesRoutine
    /// increments it once per completed spin.
    /// </summary>
    private int _spinCurrent;

    [SerializeField] private SurvivorsBonusWheel _wheelPrefab;
    private SurvivorsBonusWheel _wheel;

    /// <summary>
    /// Caches the slot machine and the two mechanic models that ShouldRun, SetupWheel and the award
    /// routine read.
    /// </summary>
    protected override void Init()
    {
        _sm = SlotMachine.instance;
        _bonusTriggerModel = _sm._model.GetCustomMechanics<SurvivorsBonusTrigger>();
        _model = _sm._model.GetCustomMechanics<SurvivorsBonusWheelMechanic>();
        
        base.Init();
    }

    protected override void Unload()
    {
        base.Unload();
    }

    /// <summary>
    /// The bonus runs only while the trigger model's flag is set.
    /// </summary>
    public override bool ShouldRun()
    {
        return _bonusTriggerModel._bonusTriggered;
    }

    public override IEnumerator RunView()
    {
        // wait for tension
        yield return new WaitForSeconds(_bonusDelay);
        
        // show dialogue
        StartCoroutine(ShowDialogueCor(true));
        // This wait ends only when DialogueStartBonusOnClicked fades the dialogue out and
        // deactivates it, so the player's click gates the rest of the bonus.
        while (_bonusDialogue.activeInHierarchy)
        {
            yield return null;
        }
        
        // play intro sfx
        if (FCSoundClip.IsValid(_bonusIntroSFX))
        {
            AudioPlayer.instance.PlaySoundEffect(_bonusIntroSFX);
        }

        // play bonus music
        if (_music._audioClip != null)
        {
            MusicController.instance.PlayBonusMusic(_music, _musicDelay);
        }

        // set intro animation
        if (_playBonusIntroEvent != null)
        {
            _playBonusIntroEvent.Raise();
        }

        // The tournament UI is hidden for the bonus and shown again after the wheel is gone.
        if (TournamentDataManager.instance.TournamentActive())
        {
            TournamentGameUiFCE.instance.gameObject.SetActive(false);
        }

        // wait for intro duration
        yield return new WaitForSeconds(_bonusIntroDuration);
        
        // SetupWheel subscribes the spin handlers and SetupSpins zeroes the result index, both
        // before any spin can start.
        SetupWheel();
        SetupSpins();

        while (_wheel != null)
        {
            yield return null;
        }
        
        // revert animations
        if (_resetReelEvent != null)
        {
            _resetReelEvent.Raise();
        }

        if (TournamentDataManager.instance.TournamentActive())
        {
            TournamentGameUiFCE.instance.gameObject.SetActive(true);
        }

        // revert music
        if (_music._audioClip != null)
        {
            MusicController.instance.PlayMusic();
        }

        // Fixed half-second pad before the flow continues.
        yield return new WaitForSeconds(0.5f);
    }
    
    /// <summary>
    /// Hides the dialogue, which releases the wait loop in RunView.
    /// </summary>
    public void DialogueStartBonusOnClicked()
    {
        StartCoroutine(ShowDialogueCor(false));
    }

    /// <summary>
    /// On show the object is activated first and the fade is started without waiting; on hide the
    /// fade is awaited so the object is deactivated only after it reaches alpha 0.
    /// </summary>
    private IEnumerator ShowDialogueCor(bool show)
    {
        if (show)
        {
            _bonusDialogue.SetActive(true);
            StartCoroutine(FadeDialogueCor(show));

        }
        else
        {
            yield return StartCoroutine(FadeDialogueCor(show));
            _bonusDialogue.SetActive(false);
        }
    }

    /// <summary>
    /// Alpha follows elapsed time over _bonusDialogueFadeTime; with 0.25 s, fading in at 0.1 s
    /// gives alpha 0.4. The loop exits before reaching the exact end value, so the final line snaps
    /// alpha to it.
    /// </summary>
    private IEnumerator FadeDialogueCor(bool fadeIn)
    {
        float startValue = fadeIn ? 0f : 1f;
        float endValue = fadeIn ? 1f : 0f;

        _bonusDialogueCG.alpha = startValue;

        float time = 0f;
        
        while (time < _bonusDialogueFadeTime)
        {
            _bonusDialogueCG.alpha = Mathf.Lerp(startValue, endValue, time / _bonusDialogueFadeTime);
            
            time += Time.deltaTime;
            
            yield return null;
        }

        _bonusDialogueCG.alpha = endValue;
    }

    #region Spins

    private void SetupSpins()
    {
        _spinCurrent = 0;
    }

    /// <summary>
    /// Blocks further spins until the award routine re-arms the wheel, and takes one spin off the
    /// counter display.
    /// </summary>
    private void OnSpinStart()
    {
        _wheel.CanSpin = false;
        UpdateSpinsView(-1);
    }

    private void OnSpinComplete()
    {
        StartCoroutine(AwardPrizesRoutine());
    }

    /// <summary>
    /// Resolves the current spin's result: highlights and awards each winning slice in order,
    /// clears the highlights, loads the result's slice set, and then either prepares the next spin
    /// or pays out.
    /// </summary>
    private IEnumerator AwardPrizesRoutine()
    {
        // proccessing prize data
        SurvivorsBonusWheelMechanic.SpinResult spinResult = _model._spinResults[_spinCurrent];

        for (int i = 0, n = spinResult.winningSlices.Length; i < n; i++)
        {
            SurvivorsBonusWheelMechanic.WinningSliceData sliceData = spinResult.winningSlices[i];
            
            int sliceNum = sliceData.sliceNum;
            BonusWheelSlice slice = _wheel._slices[sliceNum];
            slice.PlayNormalLandVFX(true);
            
            _wheel.PlaySurvivorPortraitVFX(sliceData.survivorId);

            switch (sliceData.type)
            {
                case BonusWheelPrizeType.CoinValue:
                    // Slice values are multiples of the model's credits; a value of 5 with credits
                    // of 100 adds 500 to the wheel's winnings display.
                    _wheel.UpdateWinnings(sliceData.value * _model._credits);
                    
                    if (FCSoundClip.IsValid(_coinAwardSFX))
                    {
                        AudioPlayer.instance.PlaySoundEffect(_coinAwardSFX);
                    }
                    break;
                case BonusWheelPrizeType.Jackpot:
                    // Same scaling as a coin slice; the extra true argument marks the award as a
                    // jackpot for UpdateWinnings.
                    _wheel.UpdateWinnings(sliceData.value * _model._credits, true);

                    if (_wheelJackpotEvent != null)
                    {
                        _wheelJackpotEvent.Raise();
                    }
                    
                    if (FCSoundClip.IsValid(_jackpotAwardSFX))
                    {
                        AudioPlayer.instance.PlaySoundEffect(_jackpotAwardSFX);
                    }
                    break;
                case BonusWheelPrizeType.TeamUp:
                    // survivorsUnlocked is indexed by slice number, not by the loop index.
                    int survivorUnlocked = spinResult.survivorsUnlocked[sliceNum];
                    TeamUpSurvivor(survivorUnlocked);
                    // A team-up also adds one spin to the counter.
                    UpdateSpinsView(1);

                    if (FCSoundClip.IsValid(_teamUpSFX))
                    {
                        AudioPlayer.instance.PlaySoundEffect(_teamUpSFX);
                    }
                    
                    _wheel.PlaySurvivorPortraitVFX(_model._playerSurvivorId);
                    _wheel.PlaySurvivorPortraitVFX(survivorUnlocked);

                    // Team-ups pause an extra second on top of the usual per-slice delay.
                    yield return new WaitForSeconds(1f);
                    break;
                case BonusWheelPrizeType.ExtraWheelSpins:
                    // The slice value is truncated to a whole number of spins.
                    UpdateSpinsView((int)sliceData.value);

                    if (FCSoundClip.IsValid(_extraSpinAwardSFX))
                    {
                        AudioPlayer.instance.PlaySoundEffect(_extraSpinAwardSFX);
                    }
                    break;
                default:
                    // An unrecognised prize type throws, which ends this coroutine before the
                    // wheel is re-armed or paid out.
                    throw new ArgumentOutOfRangeException();
            }
            
            // delay between slices
            yield return new WaitForSeconds(_delayAfterEachSliceAward);

        }
        
        yield return new WaitForSeconds(_delayAfterAwardingAllSlices);
        
        // Second pass over the same slices turns off the highlights that the first pass switched
        // on.
        for (int i = 0, n = spinResult.winningSlices.Length; i < n; i++)
        {
            int sliceNum = spinResult.winningSlices[i].sliceNum;
            BonusWheelSlice slice = _wheel._slices[sliceNum];
            slice.PlayNormalLandVFX(false);
        }

        yield return new WaitForSeconds(_delayBeforeSettingNewSlices);

        // SetNewSliceSet reports whether the set changed; the extra unlock delay applies only
        // then.
        bool isDifferent =_wheel.SetNewSliceSet(spinResult.sliceSet);
        
        // Incremented after the current result has been used and before checking whether more
        // spins remain.
        _spinCurrent++;

        if (isDifferent)
        {
            yield return new WaitForSeconds(_delayBeforeUnlockingWheel);
        }

        // With 3 results, after the third spin _spinCurrent is 3, so 3 > 3 fails and the payout
        // branch runs.
        if (_model._spinResults.Count > _spinCurrent)
        {
            _wheel.SetTargetSlice(_model._spinResults[_spinCurrent].targetSlice);
            _wheel.CanSpin = true;
        }
        else
        {
            // The payout adds the model's _winnings total to the credit balance, not values summed
            // from the display.
            CreditBalance.instanceTotalCredits.AddCredits(_model._winnings);

            BigWinText bigWin = Core.Get<BigWinText>();
            
            bigWin.ShowFreeSpinsSummary(new SpinResultSummary(_model._winnings));

            // The wheel is hidden only after the summary stops blocking flow.
            while (bigWin._isBlockingFlow)
            {
                yield return null;
            }
            
            _wheel.Hide();
        }
    }

    #endregion

    #region Wheel

    /// <summary>
    /// Spawns the wheel, enables the player's survivor and aims the first spin at result 0, so the
    /// model must hold at least one spin result before this runs.
    /// </summary>
    private void SetupWheel()
    {
        _wheel = Instantiate(_wheelPrefab);
        _wheel.Init();
        _wheel.SetSurvivorEnabled(_model._playerSurvivorId, true);

        _wheel.SetTargetSlice(_model._spinResults[0].targetSlice);

        _wheel.SpinStart += OnSpinStart;
        _wheel.SpinComplete += OnSpinComplete;
    }
    
    /// <summary>
    /// Passes a delta, not a total: -1 when a spin starts, +1 for a team-up, and the slice value
    /// for extra spins.
    /// </summary>
    private void UpdateSpinsView(int spins)
    {
        _wheel.UpdateSpins(spins);
    }
    
    /// <summary>
    /// Unlike the player's survivor in SetupWheel, team-up survivors are enabled with the third
    /// argument set to true.
    /// </summary>
    private void TeamUpSurvivor(int survivorId)
    {
        _wheel.SetSurvivorEnabled(survivorId, true, true);
    }

    #endregion

}
