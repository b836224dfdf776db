/*
 * Starts or extends a free-spins round after the reels stop. A first trigger may show paylines,
 * turns on free-spin visuals, greys the bet controls, plays sounds and creates the effect; a
 * retrigger plays an accent sound and voice-over and signals listeners. Either case may show a
 * banner and wait for the big-win text. A first trigger then enters the start-screen state. The
 * triggering server spin is kept as static state for FreeSpinsEndFlow's payout check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FreeSpinsStartFlow : FlowMechanics, IRequireSlotMachine, IRequireUiManager, IRequireBigWin
{
	/// <summary>
	/// Set on each first trigger when server spins are used. This class never clears it, so it
	/// holds the most recent triggering spin.
	/// </summary>
	public static ServerSpin _freeSpinTriggerSpin;

	[System.Serializable]
	public class Settings
	{
		public bool		_hideInformationMessagesInFreeSpins = false;
		public bool		_playFreeGamesStartVO = false;
		public bool		_showOnStartFreeSpins = true;
		public bool		_showOnRetriggerFreeSpins = true;
		public bool		_useFreeSpinButton = true;
		public float	_delay = 0;
		public bool		_animatePaylines = false;
		public bool		_loopAnimatedPaylines = false;
		public bool		_forceShowPaylines = false;
	}

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	public SlotMachineModel _model { get; set; }
	public UiManager _uiManager { get; set; }
	public BigWinText _bigWin { get; set; }
	public AudioPlayer _audio { get; set; }

	public Settings _settings = new Settings();

	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);

		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_uiManager = UiManager.instance;
		_model = _slotMachine._model;
		_audio = AudioPlayer.instance;
		_bigWin = Core.Get<BigWinText>();
	}

	public override bool ShouldRun()
	{
		return _model._currentSpinResultSummary.WonFreeSpins() && !GameGenieHelper.IsFeatureDisabled(GameGenieHelper.Feature.FreeSpins);
	}
	
	public override IEnumerator ReelsHaveStopped()
	{
		bool showBanner = false;

		if (_slotMachine.WonFreeSpins())
		{
			_slotMachine._uiManagerSlotMachine._useFreeSpinAreas = _settings._useFreeSpinButton;

			if (ServerSpinsManager.UseServerSpins)
				_freeSpinTriggerSpin = ServerSpinsManager.GetCurrentSpin();

			if (_settings._forceShowPaylines)
			{
				List<PaylineResult> fsPaylines = _slotMachine._lastPaylineResults;
				if (_settings._animatePaylines)
					PaylineController.instance.ShowPaylineResults(fsPaylines, false, _settings._loopAnimatedPaylines, false);

				// The delay is skipped when no paylines were won, so an empty list adds no wait.
				if (_settings._delay > 0.0f && fsPaylines.Count > 0)
					yield return new WaitForSeconds(_settings._delay);
			}

			showBanner = true;

			_slotMachine._inFreeSpinModeVfx = true;

			// wait for animations to finish
			yield return new WaitForSeconds(SlotMachine._paylineAnimTime / 2.0f);

			// Listeners receive the number of free spins won. UpdateUi then greys the bet controls
			// while any spins remain.
			_slotMachine.EmitOnStartFreeSpins(_model._numFreeSpins);
            UpdateUi();

			TryPlaySound(_audio._globalAudio._defaultToScatterSound);

			if (_settings._playFreeGamesStartVO)
				PlayFreeGamesStartVO();

			TryCreateFreeSpinsEffect();
		}
		else if (_slotMachine.WonMoreFreeSpins())
		{
			showBanner = true;

			yield return new WaitForSeconds(SlotMachine._paylineAnimTime / 2.0f);

            bool shouldPlaySound = true;
            // A machine can supply a callback that suppresses the accent sound and retrigger
            // voice-over. Without a callback, both play.
            if (_slotMachine.ShouldPlayFreeSpinsWinAccent != null)
            {
                shouldPlaySound = _slotMachine.ShouldPlayFreeSpinsWinAccent();
            }

            if (shouldPlaySound)
            {
                TryPlaySound(_audio._globalAudio._defaultToScatterSound);
                PlayRetriggerVO();
            }

            _slotMachine.EmitOnRetriggerFreeSpins();
		}

		// A retrigger follows _showOnRetriggerFreeSpins, and every other case follows
		// _showOnStartFreeSpins. When neither branch above ran, showBanner is already false.
		if (_slotMachine.WonMoreFreeSpins())
		{
			if (!_settings._showOnRetriggerFreeSpins)
				showBanner = false;
		}
		else
		{
			if (!_settings._showOnStartFreeSpins)
				showBanner = false;
		}

		if (showBanner)
		{
			CustomFreeSpinsBanner banner = _slotMachine.GetMechanicsView<CustomFreeSpinsBanner>();
			// With no banner view, no banner is shown.
			if (banner != null)
				banner.ShowBanner(_model._currentSpinResultSummary._freeSpins, _slotMachine.WonMoreFreeSpins());
			// Even with no banner view, the flow still waits here while the big-win text blocks.
			while (_bigWin._isBlockingFlow)
				yield return null;
		}

		// Only a first trigger enters the start-screen state and waits for the blocking start
		// listeners, passing them the number of free spins won.
		if (_slotMachine.WonFreeSpins())
		{
			_slotMachine.ChangeState(SlotMachine.State.FreeSpinsStartScreen);
			yield return StartCoroutine(_slotMachine.EmitOnStartFreeSpinsBlocking(_model._numFreeSpins));
			_slotMachine.ChangeState(SlotMachine.State.FreeSpinsStartScreen);
		}
	}

	private void PlayRetriggerVO()
	{
		// The retrigger clip from the reel spin audio takes priority: the first entry plays if it
		// is valid. The generic voice-over below is used only when that entry is missing or
		// invalid, and only if voice-over is enabled.
		if (ReelSpinManager.instance != null && ReelSpinManager.instance._audio != null && ReelSpinManager.instance._audio._sfxDict != null
             && ReelSpinManager.instance._audio._sfxDict.ContainsKey(ReelSpinSFX.VORetrigger) && ReelSpinManager.instance._audio._sfxDict[ReelSpinSFX.VORetrigger] != null
             && ReelSpinManager.instance._audio._sfxDict[ReelSpinSFX.VORetrigger].Count > 0)
		{
			FCSoundClip clip = ReelSpinManager.instance._audio._sfxDict[ReelSpinSFX.VORetrigger][0];
			if (FCSoundClip.IsValid(clip))
			{
				AudioPlayer.instance.PlaySoundEffect(clip);
				return;
			}
		}

		if (!_audio.hasVO)
			return;

		TryPlaySound(_audio._globalVo._lights_VO_Retrigger);
	}

	private void PlayFreeGamesStartVO()
	{
		if (!_audio.hasVO)
			return;
		TryPlaySound(_audio._globalVo._freeGamesStartVO);
	}

	private void TryPlaySound(FCSoundClip clip)
	{
		if (FCSoundClip.IsValid(clip))
		{
			_audio.PlaySoundEffect(clip);
		}
	}

	private void TryCreateFreeSpinsEffect()
	{
		// A machine callback may decline the default effect. With no callback, the default effect
		// is created.
		bool defaultEffect = true;
		if (_slotMachine.ShouldUseDefaultFreeSpinsEffect != null)
			defaultEffect = _slotMachine.ShouldUseDefaultFreeSpinsEffect();

		if (defaultEffect)
			_slotMachine.TryCreateFreeSpinsEffect();
	}

	private void UpdateUi()
	{
		if (_settings._hideInformationMessagesInFreeSpins)
			_slotMachine._uiManagerSlotMachine.SetInformationMessagesAlpha(0f);

		// The three bet controls are greyed while free spins remain. With zero left, the normal
		// bet buttons are restored.
		if (_model._numFreeSpins > 0)
		{
			_uiManager.SetBetMinusGrey(true);
			_uiManager.SetBetPlusGrey(true);
			_uiManager.SetMaxBetGrey(true);
		}
		else
		{
			_slotMachine.SetBetButtonsNormal();
		}
	}
}
