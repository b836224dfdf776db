/*
 * Chooses and plays win jingles and voice-overs for a slot machine, driven by SlotMachine and
 * BigWinText events. Awake subscribes to those events and picks the ranged sound tables, using the
 * machine-specific arrays when they are non-empty and the global audio tables otherwise. Win
 * handlers and the public Play methods all go through TryPlayRangedSound. It turns the win into a
 * multiple of the last bet, picks a clip by that ratio, may start voice-overs, and records the
 * started AudioSources in _playingSources. A spin reset or a user click fades those sources and
 * stops the voice-over coroutine, and OnDestroy removes every subscription.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;






public class GenericBigWinSounds : MonoBehaviour
{
	//Big Win Sounds start here
	[System.Serializable]
	public class RangedSound
	{
		public FCSoundClip _clip;
		/// <summary>
		/// Upper bound, exclusive, on the win/bet ratio used for small-win lookup; -1 marks the
		/// open-ended last band.
		/// </summary>
		public float _end = -1f;
	}
	public RangedSound[] _machineSpecialSmallWinSounds;
	public RangedSound[] _machineSpecialBigWinSounds;
	public RangedSound[] _machineSpecialRanged5OAKSounds;

	//Big Win VOs
	public FCSoundClip[] _bigWinVos;
	public FCSoundClip _wildWinSound;

	public FCSoundClip[] _randomExclamations;

	public FCSoundClip _freeSpinEndSound;

	/// <summary>
	/// Suppresses voice-overs for only the next TryPlayRangedSound call, which always sets it back
	/// to false.
	/// </summary>
	public bool _noVoThisSpin = false;

	/// <summary>
	/// Wait in seconds after each big-win voice-over before the next one starts.
	/// </summary>
	public float _timeInBigWinToPlaySpecialWinSound;
	/// <summary>
	/// PlayBigWinVoiceOvers reads element 2 as the number of voice-overs to play.
	/// </summary>
	public int[] _numSoundPerBigWinType;

	public bool _playSoundOnFreeSpinsAvailable = false;
	public bool _playFiveOfAKindSound = false;
    public bool _playSoundOnBonusSpin = false;
    /// <summary>
    /// One-shot flag: it skips the end-of-free-spins sound once, and OnEndFreeSpins clears it.
    /// </summary>
    public bool _disableFreeSpinSoundThisSequence = false;
	

	private SlotMachine _slotMachine;
	private BigWinText _bigWin;

	private AudioSource _bigWinMusicSource;
	private AudioSource _normalWinMusicSource;

	/// <summary>
	/// Sources started by this component, faded out and cleared on reset, click or disable.
	/// </summary>
	private List<AudioSource> _playingSources = new List<AudioSource>();

	public RangedSound[] _smallWinSounds;
	public RangedSound[] _bigWinSounds;
	/// <summary>
	/// Stays null while _playFiveOfAKindSound is false; Play5OAKSound checks the same flag before
	/// using it.
	/// </summary>
	private RangedSound[] _ranged5OAKSounds;

	private Coroutine _bigWinSpecialSoundsCor = null;

    void Awake()
    {
    	_slotMachine = SlotMachine.instance;
		_bigWin = Core.Get<BigWinText>();
		
    	_slotMachine.OnBeforeDisable += OnBeforeDisable;
    	_slotMachine.OnResetForSpin += OnResetForSpin;
    	_slotMachine.OnBeforeCreditsAssign += OnBeforeCreditsAssign;
    	_slotMachine.OnEndFreeSpins += OnEndFreeSpins;
		_slotMachine.OnEndMinigame += OnEndMinigame;

        _bigWin.OnStopScoreAnimation += BigWinOnStopScoreAnimation;
        _bigWin.OnUserClicked += BigWinOnUserClicked;

		// A machine array overrides the global table only when it has at least one entry.
		if(_machineSpecialBigWinSounds.Length > 0)
		{
			_bigWinSounds = _machineSpecialBigWinSounds;
		}
		else
		{
			_bigWinSounds = AudioPlayer.instance._globalAudio._rangedBigWinSounds;
		}

		if(_machineSpecialSmallWinSounds.Length > 0)
		{
			_smallWinSounds = _machineSpecialSmallWinSounds;
		}
		else
		{
			_smallWinSounds = AudioPlayer.instance._globalAudio._rangedWinSounds;
		}

		if(_playFiveOfAKindSound)
		{
			if(_machineSpecialRanged5OAKSounds.Length > 0)
			{
				_ranged5OAKSounds = _machineSpecialRanged5OAKSounds;
			}
			else
			{
				_ranged5OAKSounds = AudioPlayer.instance._globalAudio._ranged5OAKSounds;
			}
		}
    }

    void OnDestroy()
    {
		_slotMachine.OnBeforeDisable -= OnBeforeDisable;
		_slotMachine.OnResetForSpin -= OnResetForSpin;
		_slotMachine.OnBeforeCreditsAssign -= OnBeforeCreditsAssign;
		_slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
		_slotMachine.OnEndMinigame -= OnEndMinigame;

		_bigWin.OnStopScoreAnimation -= BigWinOnStopScoreAnimation;
        _bigWin.OnUserClicked -= BigWinOnUserClicked;
    }

    private void OnBeforeDisable()
    {
		if(_bigWinMusicSource != null)
		{
			AudioPlayer.instance.FadeAudioSource(_bigWinMusicSource, 1f, 0f, 0, false, true);
			_bigWinMusicSource = null;
		}
		if(_normalWinMusicSource != null)
		{
			AudioPlayer.instance.FadeAudioSource(_normalWinMusicSource, 1f, 0f, 0, false, true);
			_normalWinMusicSource = null;
		}

		// The null check skips Unity sources that are already destroyed, and the clip check skips
		// sources that have no clip.
		for (int i = 0, imax = _playingSources.Count; i < imax; ++i)
		{
			AudioSource source = _playingSources[i];

			if (source != null && source.clip != null)
			{
				AudioPlayer.instance.FadeAudioSource(source, 1f, 0f, 0, false, true);
			}
		}
		_playingSources.Clear();
    }

    private void OnResetForSpin()
    {
		for (int i = 0, imax = _playingSources.Count; i < imax; ++i)
		{
			AudioSource source = _playingSources[i];

			if (source != null && source.clip != null)
			{
				AudioPlayer.instance.FadeAudioSource(source, 1f, 0f, 0, false, true);
			}
		}
		_playingSources.Clear();

		// Stopping the coroutine keeps queued big-win voice-overs from playing into the next spin.
		if (_bigWinSpecialSoundsCor != null)
        {
			StopCoroutine(_bigWinSpecialSoundsCor);
			_bigWinSpecialSoundsCor = null;
		}
    }

    private void OnBeforeCreditsAssign()
    {
		SpinResultSummary summary = _slotMachine._model._currentSpinResultSummary;

        //Only play these sounds at the appropriate times
        if ((_playSoundOnFreeSpinsAvailable || summary._freeSpins == 0) &&
            (_playSoundOnBonusSpin || summary._minigamePlays == 0))
        {
            double currentCreditsGained = TournamentDataManager.instance.CheckPointsToCoinsGuam(summary._totalPayout);

            // A payout that converts to zero or less plays nothing.
            if (currentCreditsGained > 0)
            {
                // The voice-over is dropped when the model reports a big win, or a five of a kind
                // whose custom big-win skin sets _containsFiveOfAKind. The jingle still plays.
                bool playVO = true;
                if (_slotMachine._model._gotBigWin)
                {
                    playVO = false;
                }
                else if (_slotMachine._model._got5OAK &&
                         _bigWin._customBigWinSkin != null &&
                         _bigWin._customBigWinSkin._containsFiveOfAKind)
                {
                    playVO = false;
                }

                // A wild win sound takes priority; when it plays, the ranged small-win sound and
                // its VO are skipped.
                bool wildPlayed = TryPlayWildWinSound(_slotMachine._model._currentPaylineResults);
                if (!wildPlayed)
                {
                    TryPlayRangedSound(_smallWinSounds, currentCreditsGained, false, false, playVO);
                }
            }
        }
    }

    private void OnEndFreeSpins(double winAmount)
    {
		if(!_disableFreeSpinSoundThisSequence)
		{
			PlayEndFreeSpinsSound(winAmount);
		}

		_disableFreeSpinSoundThisSequence = false;
    }

	public void StopAllSounds()
    {
		OnResetForSpin();
    }

	public void PlayEndFreeSpinsSound(double winAmount)
    {
		// A dedicated free-spin end clip is preferred; without one, the big-win table is used,
		// indexed by the win/bet ratio.
		if(winAmount > 0)
        {
			if(FCSoundClip.IsValid(_freeSpinEndSound))
            {
				AudioPlayer.instance.PlaySoundEffect(_freeSpinEndSound, 0f, 1f, (source) => {
					_playingSources.Add(source);
				});
			}
            else
            {
				TryPlayRangedSound(_bigWinSounds, winAmount, true);
			}
			
		}
	}

	public void PlayBigWinSound(double winAmount)
    {
		TryPlayRangedSound(_bigWinSounds, winAmount, true);
    }

	public void Play5OAKSound(double winAmount)
    {
		if (_playFiveOfAKindSound)
		{
			TryPlayRangedSound(_ranged5OAKSounds, winAmount, false, true);
		}
    }

	private void OnEndMinigame(MiniGameBase game, TreasurePrize prize, bool showCongrats)
    {
		// Nothing plays without a prize or when the congratulations are not shown.
		if(prize == null || !showCongrats)
        {
			return;
        }

		TryPlayRangedSound(_bigWinSounds, prize._quantity, true);
	}

    private void BigWinOnStopScoreAnimation()
    {
	}

    private void BigWinOnUserClicked()
    {
		OnResetForSpin();
    }

	private bool PlaySmallWinVO()
    {
		if (_randomExclamations != null && _randomExclamations.Length > 0)
		{
			AudioPlayer.instance.PlayRandomSoundEffect(_randomExclamations);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns true only when a ranged clip was found and started; the voice-overs are decided
	/// separately and do not affect the result.
	/// </summary>
	private bool TryPlayRangedSound(RangedSound[] sounds, double winAmount, bool bigWin, bool fiveOfAKind = false, bool playVO = true)
    {
		int bigWinType = -1;
		// Example: a win of 500 on a last bet of 50 gives a ratio of 10. A zero bet gives an
		// infinite ratio, which only an open-ended (-1) small-win band matches.
		double ratio = (winAmount / (double)SlotMachine.instance._model._lastBetAmount);
		RangedSound winSound = bigWin ? GetBigWinSound(sounds, (float)ratio, out bigWinType) : GetSmallWinSound(sounds, (float)ratio);

		if (!_noVoThisSpin)
		{
			if (bigWin && _bigWinVos != null && _bigWinVos.Length > 0)
			{
				_bigWinSpecialSoundsCor = StartCoroutine(PlayBigWinVoiceOvers(bigWinType));
            }
            else if (!bigWin && _randomExclamations != null && _randomExclamations.Length > 0 && playVO)
            {
                // Small-win exclamations need a five of a kind or a ratio above the reel-spin
                // threshold. For example, with a threshold of 5, a ratio of 10 plays one.
                if (fiveOfAKind || ratio > ReelSpinManager.instance._reelSpinList._randomExclamationAmount)
                {
                    PlaySmallWinVO();
                }
            }
        }
        _noVoThisSpin = false;

		if (winSound != null && winSound._clip != null && winSound._clip._audioClip != null)
        {	
            // BigWinText is told the clip length only when sounds are enabled in the persisted
            // data.
            if (DataPersister.instance._data.sounds)
			{
				_bigWin.NotifyBigWinSoundStarted(winSound._clip._audioClip.length);
			}

            if (winSound._clip._audioClip != null)
			{
				// On start, the source is tracked, coin-hit volume drops to 0.4, and the
				// free-spins banner is delayed by the clip length. On finish, the volume goes back
				// to 1 and the source is untracked.
				AudioPlayer.instance.PlaySoundEffect(winSound._clip, 0f, 1f, (source) => { 
					_playingSources.Add(source);
					_normalWinMusicSource = source;
					SpewManager.instance._coinHitVolume = .4f;
					SlotMachine.instance._freeSpinsBannerShowDelay = source.clip.length;
				}, (source) => {
					_bigWin.NotifyBigWinSoundFinished();
					SpewManager.instance._coinHitVolume = 1f;
					_normalWinMusicSource = null;
					_playingSources.Remove(source);
				});
			}
			else
			{
                FC.Debug.LogError("Sound is null");
			}

			return true;
		}

		return false;
	}

    /// <summary>
    /// Scans each payline's original symbols and plays the wild sound at most once, at the first
    /// Hi_Wild found.
    /// </summary>
    private bool TryPlayWildWinSound(List<PaylineResult> paylines)
    {
        bool wildSoundPlayed = false;

        if (FCSoundClip.IsValid(_wildWinSound))
        {
            //we should only play one of these sounds at a time.
            for (int i = 0, imax = paylines.Count; i < imax; ++i)
            {
                for (int j = 0, jMax = paylines[i]._processPaylineData._originalSymbols.Length; j < jMax; ++j)
                {
                    SymbolValue symbol = paylines[i]._processPaylineData._originalSymbols[j];

                    if (symbol == SymbolValue.Hi_Wild)
                    {
                        AudioPlayer.instance.PlaySoundEffect(_wildWinSound);
                        wildSoundPlayed = true;
                        break;
                    }
                }
                if (wildSoundPlayed)
                {
                    break;
                }
            }
        }

        return wildSoundPlayed;
    }

	private RangedSound GetBigWinSound(RangedSound[] sounds, float ratio, out int bigWinType)
    {
		// A type outside the table's range returns no clip, but bigWinType is still passed on to
		// the voice-over coroutine.
		bigWinType = _slotMachine._themeConfig.GetBigWinType(ratio);
		if(bigWinType >= 0 && bigWinType < sounds.Length)
        {
			return sounds[bigWinType];
		}
		return null;
    }

	/// <summary>
	/// Random mode ignores the ratio. Ordered mode returns the first band whose _end exceeds the
	/// ratio, so bands must be in ascending order. For example, ends [2, 5, -1] with ratio 3 pick
	/// the second band.
	/// </summary>
	private RangedSound GetSmallWinSound(RangedSound[] sounds, float ratio)
    {
		if (GameSettings.instance._soundSettings._smallWinTunesPlayedRandomly)
		{
			return sounds[Random.Range(0, sounds.Length)];
		}
		else
		{
			foreach (RangedSound sound in sounds)
			{
				if (ratio < sound._end || sound._end == -1)
				{
					return sound;
				}
			}
		}
		return null;
    }

	/// <summary>
	/// Each pick gets up to 50 draws to avoid repeats. With 2 clips and a count of 3, the third
	/// pick must be a duplicate after its 50 tries.
	/// </summary>
	private IEnumerator PlayBigWinVoiceOvers(int bigWinType)
    {
        List<FCSoundClip> randomVoiceOvers = new List<FCSoundClip>();
		int voiceOverNum = _numSoundPerBigWinType[2];

		for (int i = 0; i < voiceOverNum; ++i)
        {
			FCSoundClip voiceOver;
			int giveUp = 0;
			do
			{
				voiceOver = _bigWinVos[Random.Range(0, _bigWinVos.Length)];
				++giveUp;
			} while (randomVoiceOvers.Contains(voiceOver) && giveUp < 50);
			randomVoiceOvers.Add(voiceOver);
		}

		for(int i = 0, n = randomVoiceOvers.Count; i < n; ++i)
        {
			AudioPlayer.instance.PlaySoundEffect(randomVoiceOvers[i]);
			yield return new WaitForSeconds(_timeInBigWinToPlaySpecialWinSound);
		}

		// Clearing the reference means a later reset has no coroutine left to stop.
		_bigWinSpecialSoundsCor = null;
	}
}
