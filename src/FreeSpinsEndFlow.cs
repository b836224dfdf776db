/*
 * Closes a free-spins round after the reels stop: it pays the round total into the credit meters,
 * checks that total against the free-spin meter and, with server spins, against the win ratio of
 * the triggering spin, then shows an optional summary banner and returns the machine to normal
 * spin mode. ShouldRun acts as a gate. For respin starts, respin ends and free-spin triggers it
 * only sends tracking and returns false, so the step itself runs only when no free or special
 * spins remain. Init must run first to cache the machine, model, big-win text and the three
 * meters.
 */
using System.Collections;
using UnityEngine;
using Debug = ZENLANIX.Debug;

public class FreeSpinsEndFlow : FlowMechanics, IRequireSlotMachine, IRequireBigWin
{
	[System.Serializable]
	public class Settings
	{
		public float					_delay = 0f;
		public CustomRespinsViewFlow	_respins = null;
        public bool                     _showCountUp = false;
        public bool                     _showBanner = true;
	}

	public override bool _runDuringBankroll { get { return true; } }

	/// <summary>
	/// When set, the summary banner is skipped for one round. ReelsHaveStopped clears the flag
	/// after any round that paid something.
	/// </summary>
	public bool _disableBannerThisSequence { get; set; }

	private CreditBalance _freeSpin;
	private CreditBalance _total;
	private CreditBalance _lastWin;

	[SerializeField]
	private Settings _settings = new Settings();

	public GameSettings	_gameSettings { get; set; }
	public SlotMachine	_slotMachine { get; set; }
	public SlotMachineModel	_model { get; set; }
	public BigWinText	_bigWin { get; set; }

	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_bigWin = Core.Get<BigWinText>();
		_model = _slotMachine._model;
		_freeSpin = CreditBalance.instanceFreeSpin;
		_total = CreditBalance.instanceTotalCredits;
		_lastWin = CreditBalance.instanceLastWin;
	}

	public override bool ShouldRun()
	{
		if (_slotMachine._gameplaySimulator)
		{
			_slotMachine.CheckFreeSpinningDone();
			return false;
		}

		// Order matters: respin end and respin start are tested before a free-spin win, and each
		// of these cases skips the step after sending its tracking.
		if (_settings._respins != null && _settings._respins.EndedRespins())
		{
			_slotMachine._spinTracking.SendAndReset(null, TrackingEventType.special_spins);
			return false;
		}

		if (_settings._respins != null && _settings._respins.StartedRespins())
		{
			_slotMachine._spinTracking.SendAndReset("respins start", TrackingEventType.spin);
			return false;
		}

		// A new free-spin trigger restarts frame-rate tracking under the free-spin feature. The
		// summary step itself runs only on a later spin.
		if (_slotMachine.WonFreeSpins())
		{
			BrainForPausing.instance.EndFpsTracking();
			BrainForPausing.instance.StartFpsTracking(_slotMachine._themeId, BrainForPausing.MachineFeature.FreeSpin, 0f);
			_slotMachine._spinTracking.SendAndReset("free spins start", TrackingEventType.spin);
			return false;
		}

		return DoneFreeSpins();
	}

	public override IEnumerator ReelsHaveStopped()
	{
		SlotMachine.instance._spinTracking.SendAndReset(null, TrackingEventType.free_spins);
		_slotMachine.TrackFreeSpinResults();

		double fsPayout = _model._freeSpinPayout;
		_slotMachine.EmitOnBeforeFreeSpinsSummary(fsPayout);

		if (fsPayout > 0)
		{
			// The pause before the summary is the configured delay, cut to zero when the final
			// spin paid nothing or was a big win. For example, with _delay 1.5 and a final-spin
			// payout of 0, the summary starts at once.
			float fsDelay = _settings._delay;
			if (_model._currentSpinResultSummary._totalPayout == 0)
				fsDelay = 0;

			if (_model._gotBigWin)
				fsDelay = 0;

			yield return new WaitForSeconds(fsDelay);
			_slotMachine.ChangeState(SlotMachine.State.FreeSpinsSummary);

			// The big-win tier comes from the payout-to-bet ratio. A payout of 500 at a bet of 10
			// gives a ratio of 50, which the theme config maps to a tier and then to a count-up
			// time.
			int bigType = _slotMachine._themeConfig.GetBigWinType((float)fsPayout / (float)_model._lastBetAmount);
			float timeBigWin = _slotMachine._themeConfig.GetBigWinCountUpTime(bigType, false);

			// once the count-up ends the machine takes its next spin if its rules want one (auto-spin)
			_total.AddCredits(fsPayout, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, timeBigWin, false, true);

			_slotMachine.EmitOnBeforeFreeSpinsCountUp();
			// The free-spin meter is reset and counted up from zero only when the count-up is
			// shown. Otherwise it keeps its current value, and the check below compares that
			// value.
			if (_settings._showCountUp)
			{
				_freeSpin.Reset();
				_freeSpin.AddCredits(fsPayout, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, timeBigWin);
			}

            // The view meter and the model may differ by up to 1 credit before an error is logged.
            double diffCredits = _freeSpin.GetCredits() - fsPayout;
            // For example, a meter showing 1000.5 against a payout of 1000 passes, while 1002
            // against 1000 logs the mismatch and sends a log dump.
            if (diffCredits < -1.0 || diffCredits > 1.0)
            {
                Debug.LogErrorFormat("FreeSpinEndFlow: free spin payout model view mismatch! view={0} model={1} diff={2} lastWin={3} ignore={4}", _freeSpin.GetCredits().ToString("N0"), fsPayout.ToString("N0"), diffCredits.ToString("N0"), _slotMachine._lastSpinResultSummary._totalPayout.ToString("N0"), _model._freeSpinPayoutIgnoreVerify);
                if (ServerSpinsManager.UseServerSpins)
                    Debug.Log("SpinJson= " + ServerSpinsManager.GetSpinAtIndex(ServerSpinsManager.GetCurrentSpinIdx()).GetJsonDump());
                ConsoleLog.instance.SendLogDump(false, RemoteSaves.LogDumpType.GenericError);
            }

            if (ServerSpinsManager.UseServerSpins && FreeSpinsStartFlow._freeSpinTriggerSpin != null)
            {
                // Compares against the win ratio stored on the spin that triggered free spins,
                // which FreeSpinsStartFlow sets (a round restored from the save has none). It allows
                // 1%: at a ratio of 20 and a bet of 10, the expected 200 accepts from 198 to 202.
                double winRatio = FreeSpinsStartFlow._freeSpinTriggerSpin.GetRoundedWinRatioForSequence();
                double expectedWin = winRatio * (double)_model._lastBetAmount;

                diffCredits = expectedWin - fsPayout + _model._freeSpinPayoutIgnoreVerify;
				double percent = diffCredits / expectedWin;
                if (percent < -0.01 || percent > 0.01)
                {
                    Debug.LogErrorFormat("FreeSpinEndFlow: free spin payout win ratio mismatch! expected={0} actual={1} diff={2} lastWin={3} ignore={4}", expectedWin.ToString("N0"), fsPayout.ToString("N0"), diffCredits.ToString("N0"), _slotMachine._lastSpinResultSummary._totalPayout.ToString("N0"), _model._freeSpinPayoutIgnoreVerify);
                    Debug.Log("SpinJson= " + ServerSpinsManager.GetSpinAtIndex(ServerSpinsManager.GetCurrentSpinIdx()).GetJsonDump());
                    ConsoleLog.instance.SendLogDump(false, RemoteSaves.LogDumpType.GenericError);
                }
                else
                    Debug.Log("FreeSpinEndFlow: expected win = " + expectedWin.ToString("N0"));
            }

			_slotMachine.EmitOnEndFreeSpins(fsPayout);

			// The banner blocks the flow until the big-win text finishes. The one-shot disable
			// flag is then cleared so the next round shows the banner again.
			if (_settings._showBanner && !_disableBannerThisSequence)
			{
                yield return StartCoroutine(ShowBanner(fsPayout));
            }
            _disableBannerThisSequence = false;
		}
		else
		{
			_slotMachine.EmitOnEndFreeSpins(fsPayout);
		}

		BrainForPausing.instance.EndFpsTracking();
		BrainForPausing.instance.StartFpsTracking(_slotMachine._themeId, BrainForPausing.MachineFeature.Spin, 0);

		_slotMachine._doneFreeSpinning = true;
		_slotMachine._inFreeSpinModeOrWonFreeSpins = false;
		_slotMachine._inFreeSpinModeVfx = false;
		_slotMachine.TryDestroyFreeSpinsEffect();
		// The classic, Dorbetor and Cymerio themes hide the free spin UI at once instead of
		// animating it.
		bool immediate = _gameSettings._isClassic || _gameSettings._isDorbetorOrCymerio;
		_slotMachine._uiManagerSlotMachine.SetFreeSpinUiEnabled(false, immediate);
		_slotMachine.SetBetButtonsNormal();
		_slotMachine.EmitOnAfterFreeSpinsSummary(fsPayout);
		if (!_slotMachine._simulatorRunning)
			Brain.instance.SaveSoon();
	}

	private IEnumerator ShowBanner(double fsPayout)
	{
		// The summary needs both a custom big-win skin and a theme with a free-spin summary
		// banner. Without either, nothing is shown and the coroutine ends at once.
		if (_bigWin._customBigWinSkin != null && _gameSettings._animationSettings._hasFreeSpinSummaryBanner)
		{
			SpinResultSummary spinResultSummary = new SpinResultSummary(fsPayout);
			_bigWin.ShowFreeSpinsSummary(spinResultSummary);

			// Polls once per frame until the big-win text stops blocking. If the player
			// interrupted it, the coin spew loop is stopped while waiting.
			while (_bigWin._isBlockingFlow)
			{
				if (_bigWin._interrupted)
					SpewManager.instance.StopCoinsLoop();

				yield return null;
			}
		}
	}

	private bool DoneFreeSpins()
	{
		// The round is done only in free-spin mode with no free or special spins left. For
		// example, 0 free spins and 1 special spin keep the round going.
		if (_model._isFreeSpinningOrWonFreeSpins)
		{
			if (_model._numFreeSpins + _model._numSpecialSpins <= 0)
			{
				return true;
			}
		}

		return false;
	}
}
