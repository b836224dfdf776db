/*
 * Shows the big-win or five-of-a-kind banner after the reels stop and holds the spin flow until it
 * finishes. Init caches the game settings, slot machine, model, banner text, sound view and win
 * box, and subscribes StopBigWinSound to the banner's stop-sound event until Unload removes it.
 * ShouldShowBanner decides from settings and free-spin state whether the step runs.
 * ReelsHaveStopped then gets a deferred show action from DoShow, blocks window popups, runs the
 * action after a delay, and waits for the banner and any open windows before it resets the win
 * box.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class BigWinFlow : FlowMechanics, IRequireGameSettings, IRequireSlotMachine, IRequireBigWin
{
	/// <summary>
	/// Inspector-tuned options; both the minimum delay and the wait before the banner are scaled by
	/// _delayMult.
	/// </summary>
	[System.Serializable]
	public class Settings
	{
		public bool _showInFreeSpins = false;
		public float _minDelay = 0f;
		public bool _showOnWonFreeSpins = true;
		public bool _showOnFreeSpinsRetriggers = true;
		public float _delayMult = 0.5f;
	};

	#region Public Members


	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	public SlotMachineModel _model { get; set; }
	public BigWinText _bigWin { get; set; }
	#endregion
	#region Private Members
	
	[SerializeField]
	private Settings _settings = new Settings();
	private GenericBigWinSounds _bigWinSounds;
	private WinBoxAnimationView _winBoxAnimation;
	/// <summary>
	/// Audio source of the current big-win clip, captured when the audio player creates it;
	/// StopBigWinSound fades it out and clears it.
	/// </summary>
	private AudioSource _bigWinSound;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_model = _slotMachine._model;
		_bigWin = Core.Get<BigWinText>();
		_bigWin.OnStopBigWinSound += StopBigWinSound;
		_bigWinSounds = _slotMachine.GetMechanicsView<GenericBigWinSounds>();
		_winBoxAnimation = _slotMachine._uiManagerSlotMachine._winBoxAnimation;
	}

	public override void Unload()
	{
		base.Unload();
		_bigWin.OnStopBigWinSound -= StopBigWinSound;
	}

	public override bool ShouldRun()
	{
		return ShouldShowBanner();
	}

	public override IEnumerator ReelsHaveStopped()
	{
		// Waits on unscaled time until _minDelay*_delayMult seconds have passed since the flow
		// started: with _minDelay 2 and the default multiplier of 0.5 that is 1 second, and with
		// _minDelay 0 the loop exits at once.
		while (Time.unscaledTime - _flow._flowStartTime < (_settings._minDelay*_settings._delayMult))
		{
			yield return null;
		}

		System.Action bigWinAction;
		if (DoShow(out bigWinAction))
		{
			// The "big-win" block stays in place while the banner plays and is removed under the
			// same key once the banner stops blocking.
			WindowManager.instance.AddWindowBlock("big-win");
			// With _paylineAnimTime 2 and _delayMult 0.5 this waits 0.5 seconds of scaled time.
			yield return new WaitForSeconds(SlotMachine._paylineAnimTime / 2.0f * _settings._delayMult);

			bigWinAction?.Invoke();

			if (_model._gotBigWin && WinNotification.instance != null)
			{
				// A positive carry-over replaces the spin payout, and the amount divided by the
				// last bet picks the tier, so a payout of 500 on a bet of 10 looks up the tier at
				// 50.
				double winNotifAmount = _model._currentSpinResultSummary._freeSpinCarryOver > 0 ? _model._currentSpinResultSummary._freeSpinCarryOver : _model._currentSpinResultSummary._totalPayout;
				int bigWinType = _slotMachine._themeConfig.GetBigWinType((float)(winNotifAmount / _slotMachine._model._lastBetAmount));
				// Tier 2 queues an Epic notification after the banner; any other tier hides a
				// notification that is already showing.
				if (bigWinType == 2)
				{
					WinNotification.instance.ShowWinNotifAfterBigWin((ulong)winNotifAmount, _slotMachine._themeConfig._id, WinNotification.NotifType.Epic);
				}
				else if (WinNotification.instance._isShowing)
				{
					WinNotification.instance.CancelDelayAndHide();
				}
			}
			
			// Polls each frame until the banner stops blocking, and stops the coin loop on each
			// pass while the banner is interrupted.
			while (_bigWin._isBlockingFlow)
			{
				if (_bigWin._interrupted)
				{
					SpewManager.instance.StopCoinsLoop();
				}

				yield return null;
			}

			WindowManager.instance.RemoveWindowBlock("big-win");
			// Waits for any window queued during the block to close before the win box is reset.
			while (WindowManager.instance.IsShowingWindow())
			{
				yield return null;
			}
			_winBoxAnimation.ResetWinBox();
		}
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Returns false when banners are off, the feature is disabled, or a free-spin setting excludes
	/// this spin. Otherwise it returns true for a big win, or for five of a kind without a big win
	/// when the custom skin supports it.
	/// </summary>
	private bool ShouldShowBanner()
	{
		if (!_gameSettings._animationSettings._hasBigWinBanners || GameGenieHelper.IsFeatureDisabled(GameGenieHelper.Feature.BigWins))
		{
			return false;
		}
		if(!_settings._showInFreeSpins && _slotMachine._isFreeSpinningOrWonFreeSpins)
		{
			return false;
		}
		if (!_settings._showOnWonFreeSpins && _slotMachine.WonFreeSpins())
		{
			return false;
		}
		if (!_settings._showOnFreeSpinsRetriggers && _slotMachine.WonMoreFreeSpins())
		{
			return false;
		}

		if (_bigWin._customBigWinSkin != null && _bigWin._customBigWinSkin._containsFiveOfAKind && !_model._gotBigWin	&& _model._got5OAK)
		{
			return true;
		}
		if (_model._gotBigWin)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Builds the action without running it, so ReelsHaveStopped can delay it. The five-of-a-kind
	/// branch applies only when there is no big win. A null skin logs an error and skips the banner
	/// even though ShouldShowBanner passed.
	/// </summary>
	private bool DoShow(out System.Action bigWinAction)
	{
		if (_bigWin._customBigWinSkin == null)
		{
			FC.Debug.LogError("[BigWinFlow] Custom big win skin is null.");
			bigWinAction = null;
			return false;
		}

		if (_bigWin._customBigWinSkin._containsFiveOfAKind && !_model._gotBigWin && _model._got5OAK)
		{
			bigWinAction = () =>
			{
				_bigWin.Show5InARow(_model._currentSpinResultSummary);
				_bigWinSounds.Play5OAKSound(_model._currentSpinResultSummary._totalPayout);
			};
			return true;
		}
		if (_model._gotBigWin)
		{
			bigWinAction = () =>
			{
				_bigWin.ShowBigWin(_model._currentSpinResultSummary);

				double amount = _model._currentSpinResultSummary._freeSpinCarryOver > 0 ? _model._currentSpinResultSummary._freeSpinCarryOver : _model._currentSpinResultSummary._totalPayout;
				double betMult = amount / SlotMachine.instance._model._lastBetAmount;
				int bigWinType = _slotMachine._themeConfig.GetBigWinType((float)betMult);
				// The tier's clip plays only when valid; its AudioSource arrives through the
				// callback and is kept for StopBigWinSound.
				FCSoundClip bigWinSC = _slotMachine._themeConfig.GetBigWinSoundClip(bigWinType);
				if (FCSoundClip.IsValid(bigWinSC))
				{
					AudioPlayer.instance.PlaySoundEffect(bigWinSC, onCreatedAudioSource: (AudioSource aSrc) => 
					{
						_bigWinSound = aSrc;
					});
				}
				
				// Voice-overs start as a separate coroutine only when the sound view exists and
				// holds at least one clip.
				if (_bigWinSounds != null && _bigWinSounds._bigWinVos != null && _bigWinSounds._bigWinVos.Length > 0)
				{
					StartCoroutine(PlayBigWinVoiceOvers(bigWinType));
				}
			};

			return true;
		}

		bigWinAction = null;
		return false;
	}

	/// <summary>
	/// Picks as many clips as the entry _numSoundPerBigWinType[2] gives, redrawing while a pick is
	/// already in the list. After 50 draws a repeat is accepted, so a short clip array still fills
	/// every slot. The clips then play in order, spaced by _timeInBigWinToPlaySpecialWinSound.
	/// </summary>
	private IEnumerator PlayBigWinVoiceOvers(int bigWinType)
	{
		List<FCSoundClip> randomVoiceOvers = new List<FCSoundClip>();
		int voiceOverNum = _bigWinSounds._numSoundPerBigWinType[2];
		for (int i = 0; i < voiceOverNum; i++)
		{
			FCSoundClip vo;
			int maxFailsafe = 0;
			do
			{
				vo = _bigWinSounds._bigWinVos[Random.Range(0, _bigWinSounds._bigWinVos.Length)];
				maxFailsafe++;
			} while (randomVoiceOvers.Contains(vo) && maxFailsafe < 50);
			randomVoiceOvers.Add(vo);
		}

		for (int i = 0, n = randomVoiceOvers.Count; i < n; i++)
		{
			AudioPlayer.instance.PlaySoundEffect(randomVoiceOvers[i]);
			yield return new WaitForSeconds(_bigWinSounds._timeInBigWinToPlaySpecialWinSound);
		}
	}
	/// <summary>
	/// Fades the captured source over 0.5 seconds and destroys it; clearing the field makes a
	/// repeat call do nothing.
	/// </summary>
	private void StopBigWinSound()
	{
		if (_bigWinSound != null && _bigWinSound.isPlaying)
		{
			AudioPlayer.instance.FadeAudioSource(_bigWinSound, 0.5f, _destroy: true);
			_bigWinSound = null;
		}
	}
	#endregion
}
