using System.Collections;
using DG.Tweening;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;


public class MapProgressBonusView : CustomMechanicsView
{
	public ReelSpinSequence _respinSequence;
	public MapProgressBonusWheel _wheel;
	public MapProgressBonusMap _map;
	public MapProgressBonusBanner _banner;

	public float _mapShowTime;

	public Action OnMapBonusStepCompleteView; //Called once the overall MapProgress bonus step has finished

	private MapProgressBonus _mechanic;
	private CustomWildMultiplierBigBonus _bigBonus;
	private CustomWildMultiplierBigBonusView _bigBonusView;
	private SingleSymbolReelRespinsBase _respins;

	public bool _showingBigWins { get; private set; } //Set to true while we wait for showing big wins

	SlotMachine _sm;

	FreeSpinsStartFlow _fsStart;
	FreeSpinsEndFlow _fsEnd;
	GenericBigWinSounds _bigWinSounds;

	protected override void Init()
	{
		base.Init();

		_sm = SlotMachine.instance;
		_mechanic = _sm._model.GetCustomMechanics<MapProgressBonus>();
		_bigBonus = _sm._model.GetCustomMechanics<CustomWildMultiplierBigBonus>();
		_respins = _sm._model.GetCustomMechanics<SingleSymbolReelRespinsBase>();

		_sm.OnSpinStart += OnFirstSpin;
	}

	/// <summary>
	/// Resolves flow mechanics and views on the first spin rather than in Init, then unsubscribes
	/// so this runs only once.
	/// </summary>
	private void OnFirstSpin()
	{
		var flow = Core.Get<SlotMachineFlow>();
		_fsStart = flow.GetMechanics<FreeSpinsStartFlow>();
		_fsEnd = flow.GetMechanics<FreeSpinsEndFlow>();
		_bigWinSounds = SlotMachine.instance.GetMechanicsView<GenericBigWinSounds>();
		_bigBonusView = SlotMachine.instance.GetMechanicsView<CustomWildMultiplierBigBonusView>();
		_sm.OnSpinStart -= OnFirstSpin;
	}

	public MapProgressBonusMap ShowMapScreen(bool doReveal = false)
	{
		var mapRoot = FCUtils.InstantiateAsChild(_map.transform, _sm._reelsHolder, true);
		var map = mapRoot.GetComponent<MapProgressBonusMap>();
		// When revealing, the map opens one step back so the reveal can animate up to the current
		// step.
		map.Init(doReveal ? _mechanic.MapStep - 1 : _mechanic.MapStep, doReveal);
		FC.Debug.Log($"MapProgressBonusView: Current map step: {_mechanic.MapStep}");
		return map;
	}

	public override bool ShouldRun()
	{
		return _mechanic._gotStepIncrease;
	}

	MapProgressBonusWheel _wheelInstance;

	double _avgBetAmt;

	public override IEnumerator RunView()
	{
		// Lets the current payline animation finish before the map covers the reels.
		PaylineController.instance.StopAfterNextAnimFinishes();
		yield return new WaitForSeconds(SlotMachine._paylineAnimTime);

		OffScreenCameras.instance.ResetForSpin();

		var map = ShowMapScreen(true);
		yield return new WaitForSeconds(_mapShowTime);
		map.Hide();

		var sliceNum = 0;
		var prizeType = string.Empty;
		double totalCoins = 0;

		if (_mechanic._currentMapStepPrize == MapProgressBonus.MapProgressBonusType.Wheel)
		{
			var wheel = UnityEngine.Object.Instantiate(_wheel);
			_wheelInstance = wheel.GetComponent<MapProgressBonusWheel>();
			// Slice prizes are scaled by the wheel bet divided by the payout base value.
			_wheelInstance.SetSlicePrizes(_mechanic._wheelSlices, _mechanic.GetBetAmountForWheel() / PaylineResult.GetPayoutBaseValue());
			_wheelInstance.SetTargetSlice(_mechanic._currentBonusWheelPrize.Key);
			sliceNum = _mechanic._currentBonusWheelPrize.Key;
			prizeType = _mechanic._currentBonusWheelPrize.Value._type.ToString();

			// Polls each frame until the wheel reports its spin has landed; with no wheel prize
			// this loop is skipped.
			while (!_wheelInstance._spinComplete)
				yield return null;
		}

		// Stays true until the end of RunView so other code can wait while the prize and big wins
		// are being shown.
		_showingBigWins = true;

		if (_mechanic.GotReelFeaturePrize())
		{
			//Hide the bonus wheel if we are going right into another feature (eg. we rolled a FS prize)
			if (_wheelInstance != null)
			{
				_wheelInstance.Hide();
				_wheelInstance = null;

				yield return new WaitForSeconds(1f);
			}

			// Cleared again in ResetSpins, which is the only place that restores server spins and
			// resets bet counts for a reel feature prize.
			_mechanic._reelFeatureActive = true;

			if (ServerSpinsManager.UseServerSpins)
			{
				_mechanic._wasUsingServerSpins = true;
				// Server spins are switched off for the feature; the previous state is stored so
				// ResetSpins can restore it.
				ServerSpinsManager._useServerSpinsOverride = false;
			}

			// Unsubscribed inside ResetSpins only once the feature is over, so it may run for
			// several spin sequences.
			SlotMachine.instance.OnEndOfSpinSequenceDone += ResetSpins;

			// A wheel prize gives its slice value as the free spin count; any other map step prize
			// uses the big bonus free spin amount.
			_sm._model._numFreeSpins = _mechanic._currentMapStepPrize == MapProgressBonus.MapProgressBonusType.Wheel ? (int)_mechanic._currentBonusWheelPrize.Value._value : _bigBonus._freeSpinsAmount;
			_sm._model.EnableFreeSpinMode(true);
			_sm.ActivateFreeSpinMode();

			MapProgressBonusBanner banner = null;
			bool useFsButton = false;
			if (_mechanic._currentMapStepPrize == MapProgressBonus.MapProgressBonusType.Wheel && _mechanic._currentBonusWheelPrize.Value._type == BonusWheelPrizeType.FreeSpins)
			{
				var bigBonusBanner = _sm.GetMechanicsView<CustomFreeSpinsBanner>();
				bigBonusBanner.ShowBanner(_sm._model._numFreeSpins, false);
				useFsButton = true;
			}
			else
			{
				var bannerObject = UnityEngine.Object.Instantiate(_banner);
				banner = bannerObject.GetComponent<MapProgressBonusBanner>();
				// END_ENUM is passed when the prize did not come from the wheel.
				banner.Init(_mechanic._currentMapStepPrize, _mechanic._currentMapStepPrize == MapProgressBonus.MapProgressBonusType.Wheel ?
					_mechanic._currentBonusWheelPrize.Value._type : BonusWheelPrizeType.END_ENUM);
			}

			//Show the feature itself, only once the banner is hidden
			var fsButtonCache = _fsStart._settings._useFreeSpinButton;
			// The free spin button setting is overridden only for this call and restored straight
			// after.
			_fsStart._settings._useFreeSpinButton = useFsButton;
			yield return StartCoroutine(_fsStart.ReelsHaveStopped());
			_fsStart._settings._useFreeSpinButton = fsButtonCache;

			// The banner reference becomes null once the banner object is destroyed, which is what
			// ends this wait.
			while (banner != null)
				yield return null;

			while (Core.Get<BigWinText>()._isBlockingFlow)
				yield return null;

			// Skipped when the step prize did not come from the wheel, since then there is no
			// wheel prize value.
			if (_mechanic._currentBonusWheelPrize.Value != null)
            {
				if (_mechanic._currentBonusWheelPrize.Value._type == BonusWheelPrizeType.Respin)
                {
                    _respins._useBonusRespinReels = true;

					//Force a slightly slower spin for the double swipe-in
					CustomSlotMachineButtonSound._skipStartSoundOnce = true;
					ReelSpinManager.instance._forcedReelSpinSequence = _respinSequence;

					if (_fsEnd != null)
						_fsEnd._disableBannerThisSequence = true;

					//We need to play a slightly different end of spin sound this sequence too
					if (_bigWinSounds != null)
						_bigWinSounds._disableFreeSpinSoundThisSequence = true;
				}
			}

			// -1 means no big bonus is attached to this prize.
			var bigBonus = _mechanic.GetBigBonusIndex();
			if (bigBonus != -1)
			{
				_sm._uiManagerSlotMachine._useFreeSpinAreas = true; //To show the wheel without freeSpin counters in the FS mode
				_sm._uiManagerSlotMachine.SetFreeSpinUiEnabled(true, false);

				_bigBonus.StartBigBonus(bigBonus);

				//Wait for the big bonus to finish in-case this is an FS prize - previous bets need to already have been logged by the time we put up our FS banner, so hold off until the feature has started and is ongoing
				_avgBetAmt = _mechanic.GetBetAmountForBigBonus(-1);
				// The last bet amount is replaced with the average bet so the feature pays out on
				// it rather than on the current bet.
				_sm._model._lastBetAmount = (ObscuredDouble)_avgBetAmt;

				yield return StartCoroutine(_bigBonusView.StartBigBonusCor());
			}
			else
			{
                _avgBetAmt = _mechanic.GetBetAmountForWheel();
				_sm._model._lastBetAmount = (ObscuredDouble)_avgBetAmt;
			}


			if (_mechanic._currentBonusWheelPrize.Value != null)
			{
				if (_mechanic._currentBonusWheelPrize.Value._type == BonusWheelPrizeType.FreeSpins)
				{
					_mechanic._wheelFreeSpinActive = true;
				}
			}
		}
		else if (_mechanic._currentBonusWheelPrize.Value != null)
		{
			//Give the map win and show a summary popup
			if (_mechanic._currentBonusWheelPrize.Value._type == BonusWheelPrizeType.CoinValue)
			{
				_avgBetAmt = _mechanic.GetBetAmountForWheel();
				// Coin total is scaled the same way as the wheel slices, by average bet over the
				// payout base value.
				double total = _mechanic._currentBonusWheelPrize.Value.GetCoinTotal(_avgBetAmt / PaylineResult.GetPayoutBaseValue());
				Brain.instance._credits._view.AddCredits(total, false, false, CreditBalanceModel.Giver.SlotMachineWin);

				yield return new WaitForSeconds(1f);

				Core.Get<BigWinText>().ShowFreeSpinsSummary(new SpinResultSummary(total), true, false, "Popup", 0, "Pachinko");

				//Play some audio with the banner
				var bigWinSounds = _sm.GetMechanicsView<GenericBigWinSounds>();
				if (bigWinSounds != null)
					bigWinSounds.PlayBigWinSound(total);

				totalCoins = total;

				//Immediately add the prize to the running bonus tally (as it's hard to detect right now if the bonus prize gets shown via the spin summary in MapProgressBonus.cs) and won't be shown until the NEXT spin if we wait for that!
				CreditBalance.instanceLastWin.AddCredits(total, false, false, CreditBalanceModel.Giver.SlotMachineWin);

				while (Core.Get<BigWinText>()._isBlockingFlow) //If we have a big win from the mini bonuses, we need to wait before resting bets and counts up, as we sync here with the "running total" from all the win from the final map step
					yield return null;

				//Call this event so that we can fix results on MapProgressBonus.cs stuff - added for when we win mini bonuses before a winning coin wheel reward
				if (OnMapBonusStepCompleteView != null)
					OnMapBonusStepCompleteView();

				if (_wheelInstance != null)
				{
					_wheelInstance.Hide();
					_wheelInstance = null;
				}

				_mechanic.ResetBetCounts();
			}
		}

		if(_mechanic._currentMapStepPrize == MapProgressBonus.MapProgressBonusType.Wheel)
		{
			// Only coin and jackpot prizes report coins and tournament points; other prize types
			// report 0.
			bool bigWin = prizeType == BonusWheelPrizeType.CoinValue.ToString() || prizeType == BonusWheelPrizeType.Jackpot.ToString();

			_sm._spinTracking.AddFeatureWin(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.feature_win) {
				feature = "MapProgressBonusWheel - " + _sm._themeId,
				val = sliceNum,
				sub3 = prizeType,
				coin_source = bigWin && !TournamentDataManager.instance.GuamStyleTournamentPoints() ? (ulong)totalCoins : 0,
				tournament_gems_source = bigWin ? (ulong)TournamentDataManager.instance.GetTournamentPointsForPayout(totalCoins) : 0
			}, (ulong)_avgBetAmt);
		}

		// Waits one frame before clearing _showingBigWins.
		yield return null;

		_showingBigWins = false;
	}

	private void ResetSpins()
	{
		// While free spin mode visuals are still active the feature is ongoing, so nothing is
		// reset and the handler stays subscribed.
		if (_mechanic._reelFeatureActive && !SlotMachine.instance._inFreeSpinModeVfx)
		{
			ServerSpinsManager._useServerSpinsOverride = _mechanic._wasUsingServerSpins;
			_mechanic._wasUsingServerSpins = false;

			SlotMachine.instance.OnEndOfSpinSequenceDone -= ResetSpins;

			//Call this event so that we can fix results on MapProgressBonus.cs stuff - added for when we win mini bonuses before a winning coin wheel reward
			if (OnMapBonusStepCompleteView != null)
				OnMapBonusStepCompleteView();

			_mechanic._reelFeatureActive = false;

			_mechanic.ResetBetCounts();
		}
	}
}
