/*
 * Credits the spin's winnings after the reels stop, updating the last-win display, the win box and
 * either the free-spin or the total balance, with coin spew and timing chosen per win. Init
 * subscribes to spin start and the after-free-spins summary, and Unload removes both. The summary
 * handler sets _exitingFreeSpins, which the next OnSpinStart consumes once to force the last-win
 * count-up. OnSpinStart also cancels a pending delayed count-up by killing tweens keyed on the
 * last-win instance id.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class CreditsFlow : FlowMechanics, IRequireSlotMachine
{
	#region Public Members
	/// <summary>
	/// The count-up delay applies only when _delayLastWinCountUpFor5OAK is set and the spin got
	/// five of a kind; _delayBigWinFreeSpins delays crediting only for big wins in free spins that
	/// have no coin spew.
	/// </summary>
	[System.Serializable]
	public class Settings
	{
		public bool _delayLastWinCountUpFor5OAK = false;
		public float _delayBigWinFreeSpins = 0f;
		public float _lastWinCountUpFor5OAKDelay = 1f;
	}
	
	public override bool _runDuringBankroll { get { return true; } }
	public Settings _settings = new Settings();
	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	public SlotMachineModel _model { get; set; }
	#endregion

	#region Private Members
	CreditBalance _lastWin;
	CreditBalance _freeSpin;
	CreditBalance _total;
	WinBoxAnimationView _winBoxAnimation;
	bool _exitingFreeSpins;
	#endregion

	#region FlowMechanics overrides
	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);

		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_slotMachine.OnSpinStart += OnSpinStart;
		_slotMachine.OnAfterFreeSpinsSummary += OnAfterFreeSpinsPayout;
		_model = _slotMachine._model;
		_total = CreditBalance.instanceTotalCredits;
		_lastWin = CreditBalance.instanceLastWin;
		_freeSpin = CreditBalance.instanceFreeSpin;
		_winBoxAnimation = _slotMachine._uiManagerSlotMachine._winBoxAnimation;

	}

	public override void Unload()
	{
		_slotMachine.OnSpinStart -= OnSpinStart;
		_slotMachine.OnAfterFreeSpinsSummary -= OnAfterFreeSpinsPayout;
	}

	private void OnAfterFreeSpinsPayout(double payout)
	{
		_exitingFreeSpins = true;
	}

	private void OnSpinStart()
	{
		// If a count-up is still running, the win box is reset with the same completion callback
		// used after a normal win animation.
		if (_lastWin._uiIsUpdating)
		{
			_lastWin.OnReParent();
			_winBoxAnimation.ResetWinBox(OnWinboxAnimComplete);
		}
		// Kills the delayed five-of-a-kind count-up, which carries this id, so it cannot land
		// during the new spin.
		DOTween.Kill(_lastWin.GetInstanceID());

		if (_exitingFreeSpins)
		{
			InformationMessages.instance.ForceLastWinCountUp(true);
			_exitingFreeSpins = false;
		}
	}

	public override IEnumerator ReelsHaveStopped()
	{
		_slotMachine.EmitOnBeforeCreditsAssign();
		_slotMachine.EmitOnPayout();

		// Clears tweens with id "dr" and resets the last-win display before the new amount is
		// shown; OnWinboxAnimComplete does the same.
		DOTween.Kill("dr");
		_lastWin.Reset();

		SlotMachine.instance._spinTracking.AddSpinResult((float)_model._lastBetAmount, _model._currentSpinResultSummary);

		double payout = _model._currentSpinResultSummary._totalPayout;
		
		// On the spin that triggers free spins, the free-spin payout is added to the amount
		// credited (not on a retrigger by a respin after the last free spin).
		if(!_model._retriggerOnFinalFreeSpin && _slotMachine._prevNumFreeSpins == 0 && _model._currentSpinResultSummary._freeSpins > 0)
		{
			// Example: a payout of 100 with a free-spin payout of 400 credits 500.
			payout += _model._freeSpinPayout;
		}

		payout = TournamentDataManager.instance.CheckPointsToCoinsGuam(payout);

		float betMult = (float)(payout / _model._lastBetAmount);
		int bigWinType = _slotMachine._themeConfig.GetBigWinType(betMult);
		// A positive carry-over is shown as the last win; otherwise the payout plus bonus game
		// winnings is shown, so 500 plus 50 shows 550, while only the payout goes to a balance.
		double totalLastWin = _model._currentSpinResultSummary._freeSpinCarryOver > 0 ? _model._currentSpinResultSummary._freeSpinCarryOver : payout + (_slotMachine._bonusGameWinnings);
		
		if (totalLastWin > 0)
		{
			// In the simulator the payout goes straight to the total balance, with no display and
			// no spew.
			if (_slotMachine._gameplaySimulator)
			{
				_total.AddCredits(payout, _slotMachine._gameplaySimulator, giver: CreditBalanceModel.Giver.SlotMachineWin);
			}
			else
			{
				float animationTime = CreditBalance.AnimationTimeForWinAmountSpew(payout, 0, _model._gotBigWin ? "big_win" : "small_win", bigWinType);

				// A zero payout with a positive last win comes from carry-over or bonus winnings;
				// the count-up is forced, and the animation time is halved during auto-spin.
				if (payout == 0)
				{
					InformationMessages.instance.ForceLastWinCountUp(false);
					if (_slotMachine._isAutoSpinning)
					{
						animationTime /= 2;
					}
				}

				if (!_slotMachine._inFreeSpinModeVfx)
				{
					//delay count-up for games with 5 OAK skin
					if (_settings._delayLastWinCountUpFor5OAK && _model._got5OAK)
					{
						WinAreaAnimator spinWinAreaAnimator = _slotMachine._uiManagerSlotMachine.GetComponentInChildren<WinAreaAnimator>();
						if (spinWinAreaAnimator != null)
						{
							spinWinAreaAnimator.StopInstant();
						}

						// Runs on unscaled time after the set delay and carries the last-win
						// instance id, so OnSpinStart can cancel it.
						DOVirtual.DelayedCall(_settings._lastWinCountUpFor5OAKDelay, () =>
						{
							_lastWin.AddCredits(totalLastWin, false, giver: CreditBalanceModel.Giver.SlotMachineWin, timeOverride: animationTime);
							if (!_model._gotBigWin)
							{
								_winBoxAnimation.PlayWinAnimation(animationTime, onCompleteCb: OnWinboxAnimComplete);
							}
							else
							{
								_winBoxAnimation.DarkenWinBox();
							}

						}).SetId(_lastWin.GetInstanceID()).SetUpdate(true);
					}
					else
					{
						// Big wins darken the win box; other wins play its animation, which resets
						// the display when it completes.
						if (!_model._gotBigWin)
						{
							_winBoxAnimation.PlayWinAnimation(animationTime, onCompleteCb: OnWinboxAnimComplete);
						}
						else
						{
							_winBoxAnimation.DarkenWinBox();
						}

						_lastWin.AddCredits(totalLastWin, false, giver: CreditBalanceModel.Giver.SlotMachineWin, timeOverride: animationTime);
					}
				}

				// During free spins the payout goes to the free-spin balance, otherwise to the
				// total.
				CreditBalance credits = _model._isFreeSpinningOrWonFreeSpins ? _freeSpin : _total;
				float freeSpinsSpewDelay = (_model._isFreeSpinningOrWonFreeSpins && _model._gotBigWin) ? _settings._delayBigWinFreeSpins : 0.0f;
				bool spewEnabled = false;
				// Spew is skipped when the theme disables it, or when the free-spin summary banner
				// applies after free spins end. When spew runs, the balance and payout are passed
				// to SpewCoinsLoop and are not added here.
				if (!_model._themeConfig._disableCoinSpewOnWin && !(_gameSettings._animationSettings._hasFreeSpinSummaryBanner && _slotMachine._doneFreeSpinning))
				{
					SpewManager.instance.SpewCoinsLoop(animationTime, _slotMachine._spewCoinsTransform, Vector3.zero, credits, Vector3.zero, payout, false, true);
					spewEnabled = true;
				}
				if (!spewEnabled)
				{
					// A positive delay only occurs in free spins with a big win.
					if (freeSpinsSpewDelay > 0)
					{
						HelperMethods.CallAfterDelay(() =>
						{
							credits.AddCredits(payout, _slotMachine._gameplaySimulator, timeOverride: animationTime);
						}, freeSpinsSpewDelay);
					}
					else
					{
						credits.AddCredits(payout, _slotMachine._gameplaySimulator, timeOverride: animationTime);
					}
				}
			}
		}
		// Finishes in the same frame; the count-ups, tweens and delayed calls run on their own.
		yield break;
		
	}
	
	private void OnWinboxAnimComplete()
	{
		DOTween.Kill("dr");
		_lastWin.Reset();
	}
	#endregion
}
