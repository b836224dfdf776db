/*
 * Common base for bonus mini-games shown as windows over the slot machine. Awake registers the
 * instance, copies the coin prize and blocks other windows. Start resets winnings, starts music
 * and scales the window in; it is deferred through DelayedStart while the lobby or UI is still
 * loading. Subclasses finish by running the EndGame coroutine, which sets the coin prize from the
 * winnings, shows the congratulations overlay, pays through HandlePrizes, hides the window and
 * records tracking; HideWindow then scales the window out, and OnScaledDownComplete runs the close
 * callback once and destroys the object. _prizesSynced records which SyncType parts have been
 * paid, so EndGame pays only what is left. Static helpers build winnings calculators for
 * simulation and load server spins.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using URandom;
using CodeStage.AntiCheat.ObscuredTypes;

public class MiniGameBase : MonoBehaviour, iWindow
{
	public static event Action<int> _onBonusGamesPlayedIncremented;
	public event Action _closeCb;
	public static MiniGameBase _instanceBase { get; private set; }

	// Some bonus game experiments require a custom check for current bonus games played.
	// If multiple callbacks have to be added for one activity, as some analytics do, this cannot be done with the event.
	public static void AddOnBonusGamesPlayedCb(Action<int> cb, bool removeCallback = false)
	{
		// Normal event rules apply: adding one delegate twice registers it twice, and each removal
		// drops one registration.
		if(removeCallback)
		{
			_onBonusGamesPlayedIncremented -= cb;
		}
		else
		{
			_onBonusGamesPlayedIncremented += cb;
		}
	}
	
	/// <summary>
	/// Picks a calculator by the first of these components found on the prefab, in the order
	/// checked below, so a prefab carrying several uses the earliest match. Most calculators build
	/// a fresh model from the prefab's tuning and return its total winnings, ignoring the int
	/// argument; only the wheel passes it on. Returns null for pachinko and for prefabs with none
	/// of these components.
	/// </summary>
	public static Func<int, double> GetCalculator(GameObject bonusGamePrefab)
	{
		Func<int, double> resultingCalculator = null;
		
		ProgressivePickGame progressivePick = bonusGamePrefab.GetComponent<ProgressivePickGame>();		
		ClueBonusGame clueBonusGame = bonusGamePrefab.GetComponent<ClueBonusGame>();
		PachinkoGame bonusPachinkoGame = bonusGamePrefab.GetComponent<PachinkoGame>();
		BonusWheelGame bonusWheel = bonusGamePrefab.GetComponent<BonusWheelGame>();
		SonicBonusGame sonicBonusGame = bonusGamePrefab.GetComponent<SonicBonusGame>();
		SuperMonkeyBonus3d smbBonus = bonusGamePrefab.GetComponent<SuperMonkeyBonus3d>();
		MultiStagePickGameView multistagePick = bonusGamePrefab.GetComponent<MultiStagePickGameView>();


		if (progressivePick != null)
		{
			resultingCalculator = delegate(int a)
			{
				ProgressivePickGameModel m = new ProgressivePickGameModel(Brain.instance,
						progressivePick._configWeights.text, 
						progressivePick._chestPositions.Length, 
						progressivePick._livesInitial, 
						progressivePick._forceFirstGoodPick);
				return m._totalWinnings;
			};
		}
		else if (clueBonusGame != null)
		{
			resultingCalculator = delegate(int a)
			{
				ClueBonusGameModel m = new ClueBonusGameModel(clueBonusGame._configWeights.text, clueBonusGame._useCustomBonusFromSymbolsPrizeBase);
				return m._totalWinnings;
			};
		}
		else if (bonusPachinkoGame != null)
		{
			// no callback, this is automatic
			return null;
		}
		else if (bonusWheel != null)
		{
			resultingCalculator = delegate(int minigamePlays)
			{
				return bonusWheel.GetWinnings(minigamePlays);
			};
		}
		else if (sonicBonusGame != null)
		{
			resultingCalculator = delegate(int minigamePlays)
			{
				return sonicBonusGame.GetSimulatorWinnings();
			};
		}
		else if (smbBonus != null)
		{
			resultingCalculator = delegate(int minigamePlays)
			{
				return smbBonus.GetSimulatorWinnings();
			};
		}
		else if (multistagePick != null)
		{
			resultingCalculator = delegate (int a)
			{
				MultiStagePickGame multiStagePickGame = new MultiStagePickGame(Brain.instance,
						multistagePick._prizeListTuningData,
						multistagePick._prizePerLevelTuningData,
						multistagePick._finalLevelWeights);
				
				return multiStagePickGame._totalWin;
			};
		}

		return resultingCalculator;
	}

	public string _name;

	// Audio

	[Header("Music")]
	public FCMusicClip _music;
	public bool _playMusicImmediately = true;
	public bool _forcePlayThemeMusic;

	[Header("Winnings")]
	public CreditBalance _totalCoinsCreditBalance;	
	public TreasurePrize _genericCoinPrize;
	public string _coinFountainSortingLayer = "Default";
	public bool _forceBigWin;
	public bool _addTotalToLastWin = false;
	
	[Header("Show Settings")]
	public bool _autoSetPosition = true;
	public bool _scaleTweenIn = true;
	public bool _scaleTweenOut = true;
	public bool _fadeBackground = true;

	[Header("Congratulations Banner Behaviour")]
	public bool _showCongratsDialog = true;
	public bool _spewAfterCongrats = true;
	public bool _congratsHandlesPrizes = true;
	public bool _spewCoinsForCongrats = true;
	public bool _autoResumeThemeMusic = true;
	

	protected TrackingEventType _miniGameType;
	protected string _trackingName;
	protected double _trackingVal1;
	protected double _trackingVal2;
	protected double _minigameBetSize;

	public ObscuredDouble _totalWinnings { get; set; }
	public bool _showing { get; set; }
	public bool _shown { get; set; }
	public bool _endingGame { get; set; }
	public bool _done { get; set; }
	public Transform _t { get; private set; }

	protected BigWinText _bigWin { get; private set; }		

	/// <summary>
	/// Set while Start is deferred to DelayedStart, and cleared just before the second Start call
	/// so that call goes through.
	/// </summary>
	protected bool _delayedStart = false;
	/// <summary>
	/// Flags for the prize delivery already done; HandlePrizes ORs into it, and EndGame pays its
	/// complement.
	/// </summary>
	SyncType _prizesSynced;
	public static bool _blockMinigame;

	public static event Action _OnMinigameDestroyed;

	protected virtual void Awake()
	{
		ZENLANIX.Debug.Log("MiniGameBase: Awake");

		_instanceBase = this;
		_bigWin = Core.Get<BigWinText>();
		_t = transform;
		_showing = true;
		_shown = false;
		_done = false;
		_delayedStart = false;

		// Works on a child copy of the assigned prize and replaces the field with it, so the
		// quantity and type changes made later don't touch the assigned asset.
		TreasurePrize tp = Instantiate(_genericCoinPrize);
		tp.transform.SetParent(transform);
		_genericCoinPrize = tp;

		_prizesSynced = SyncType.None;
		// Blocks other windows while the bonus game starts.
		WindowManager.instance.AddWindowBlock("Starting Bonus Game");		
	}

	public bool Shown()
	{
		return _shown;
	}

	protected virtual void OnDestroy()
	{
		if (_OnMinigameDestroyed != null)
		{
			_OnMinigameDestroyed();
		}
	}

	protected virtual void Start()
    {
		// This guard lets DelayedStart call Start again with _delayedStart cleared, going straight
		// to the show steps.
		if (!_delayedStart)
        {   
			if (UiManager.instance._state == UiState.Lobby || !UiManager.instance._loaded)
			{
				// in this case, we need to start the theme load early and wait for it to finish so that the bonus game assets
				// don't compete during loading. this is true in cases where bonus game flow is triggered from the lobby simulator,
				// or when a theme is not preloaded in the background

				_delayedStart = true;
				// Start returns here and runs again from DelayedStart once the UI is loaded and
				// the theme load has begun.
				StartCoroutine(DelayedStart());
				return;
			}
        }
		
		ZENLANIX.Debug.Log("MiniGameBase: Start");

		_shown = true;
		_showing = true;
		ResetWinnings();

		StartMusic();
		PlayShowSound();

		if (_autoSetPosition)
		{
			// The y position is centred on the camera height, while x is fixed at 512 rather than
			// taken from the camera.
			_t.position = new Vector3(1024f / 2f, FlexibleUICamera.height / 2f, _t.position.z);
		}

		if (_scaleTweenIn)
		{
			// Opens horizontally from zero width over 0.5 s. AfterShow clears _showing only when
			// the tween completes, or straight away when there is no tween.
			_t.localScale = new Vector3(0.0f, 1.0f, 1f);
			_t.DOScale(new Vector3(1.0f, 1.0f, 1f), 0.5f)
				.OnComplete(AfterShow);
		}
		else
		{
			AfterShow();
		}

        // Restarts frame-rate tracking under the bonus feature; HideWindow switches it back to
        // spin or free spin.
        BrainForPausing.instance.EndFpsTracking();
        BrainForPausing.instance.StartFpsTracking(SlotMachine.instance._themeId, BrainForPausing.MachineFeature.Bonus);

    }

    /// <summary>
    /// Polls each frame until the UI is loaded, begins loading the first configured theme, waits
    /// half a second, then reruns Start.
    /// </summary>
    private IEnumerator DelayedStart()
	{
		while (!UiManager.instance._loaded)
		{ 
			yield return 1;
		}

		// also gotta tell ui manager to wait for theme load to start
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0]);

		yield return new WaitForSeconds(0.5f);

		_delayedStart = false;
		Start();
	}

	protected virtual void AfterShow()
	{
		_showing = false;
	}

	/// <summary>
	/// The base step only dismisses a big-win overlay that is blocking flow, and it always returns
	/// true.
	/// </summary>
	protected virtual bool Advance()
	{
		if (_bigWin != null && _bigWin._isBlockingFlow)
		{
			_bigWin.CustomBigWinOnClick();
		}

		return true;
	}

	/// <summary>
	/// Ignored until Start has shown the game.
	/// </summary>
	public void Hide()
	{
		if (!_shown)
			return;

		Advance();
	}	

	public void HideImmediately()
	{
		Hide();
	}

	/// <summary>
	/// Runs its hide steps once per showing: _shown is cleared here, so a second call only restarts
	/// fps tracking and then returns.
	/// </summary>
	public void HideWindow() // Done by WindowManager
	{
        BrainForPausing.instance.EndFpsTracking();
        // The feature is FreeSpin while special or free spins are running or have been won, and
        // Spin otherwise.
        BrainForPausing.instance.StartFpsTracking(SlotMachine.instance._themeId, (SlotMachine.instance.IsSpecialSpinningOrWonSpecialSpins() || SlotMachine.instance._inFreeSpinModeOrWonFreeSpins) ? BrainForPausing.MachineFeature.FreeSpin : BrainForPausing.MachineFeature.Spin);

        if (!_shown)
			return;

		_shown = false;
		

		// this used to be hide function, but was moved here due to refactoring windows

		var colliders = GetComponentsInChildren<Collider>();
		// Removes every child collider, so nothing in the game can be hit while it scales out.
		foreach (var collider in colliders)
		{
			Destroy(collider);
		}

		WindowManager.instance.RemoveWindowBlock("Bonus Game Hiding");

		PlayHideSound();

		if (_scaleTweenOut)
		{
			// Shrinks the width to 0.01 over 0.25 s before the object is destroyed.
			_t.DOScale(new Vector3(0.01f, 1.0f, 1f), 0.25f)
				.OnComplete(OnScaledDownComplete);
		}
		else
		{
			OnScaledDownComplete();
		}
	}

	/// <summary>
	/// _done makes this run once: the close callback fires and the object is destroyed only on the
	/// first call.
	/// </summary>
	void OnScaledDownComplete()
	{
		ZENLANIX.Debug.Log("MiniGameBase: done hiding. Destroying it now. _done=" + _done);
        
		if (_done)
			return;

		if (_closeCb != null)
		{
            ZENLANIX.Debug.Log("MiniGameBase: running _closeCb");
			_closeCb();
		}

		_done = true;
		Destroy(gameObject);
	}

	public virtual void SetBlackStatus(bool status)
	{
	}

	public bool StillShowTopBar()
	{
		return false;
	}

	public bool CanCloseFromBlackClick()
	{
		return false;
	}

	/// <summary>
	/// Puts the global physics settings back to fixed values and hands control back to UiManager's
	/// own settings; EndGame calls this first.
	/// </summary>
	void ResetPhysics()
	{
		Physics.bounceThreshold = 2f;
		Physics.sleepThreshold = 0.15f;
		Physics.defaultSolverIterations = 6;
		Physics.gravity = new Vector3(0, -9.81f, 0);
		UiManager._needsPhysics = false;
		if (UiManager.instance != null)
		{
			UiManager.instance.SetPhysicsSettings();
		}
	}

	/// <summary>
	/// Coroutine that finishes the game. It returns at once when there is no slot machine or when
	/// the game is already ending. _endingGame is set before the first wait, so a second start
	/// during the delay stops at that guard.
	/// </summary>
	protected IEnumerator EndGame(float delay = 0, bool addCoinsToBank = true, System.Action afterDelayCb = null)
	{
		if (SlotMachine.instance == null)
			yield break;		

		if (_endingGame)
			yield break;

		ResetPhysics();

		_endingGame = true;

		// The paid amount prefers _totalWinnings, then the credit balance: with _totalWinnings at
		// 0 and a balance showing 300, the prize is set to 300.
		double amount = _totalWinnings > 0.0 ? (double)_totalWinnings :
			_totalCoinsCreditBalance != null ? _totalCoinsCreditBalance.GetCredits() : 0.0;
		_genericCoinPrize.SetQuantity(amount, addCoinsToBank);
		
		if (_addTotalToLastWin)
		{
			CreditBalance lastWin = CreditBalance.instanceLastWin;
			// Adds _totalWinnings, not the amount chosen above, so a game that counts only on the
			// credit balance adds 0 here.
			double creditsToAdd = _totalWinnings;
			float animTime = SlotMachine.instance._isAutoSpinning ? 0.5f : 1f;
			lastWin.AddCredits(creditsToAdd, false, false, CreditBalanceModel.Giver.SlotMachineWin, timeOverride : animTime);			
			InformationMessages.instance.ForceLastWinCountUp();
		}
		
		if (delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}

		if (afterDelayCb != null)
		{
			afterDelayCb.Invoke();
		}

		// The bitwise complement gives every SyncType flag not yet handled; on the first run
		// _prizesSynced is None, so every flag is set.
		SyncType syncType = ~_prizesSynced;

		// Outside tournament-points mode, the coin prize starts its spew from the spin button, and
		// its quantity becomes the slot machine's bonus winnings.
		if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
		{
			_genericCoinPrize._type = TreasurePrizeType.CoinVariableAmount;
			if (UiManager.instance != null && UiManager.instance._slotMachineUi != null && UiManager.instance._slotMachineUi._spinButtonCanvas != null)
			{
				_genericCoinPrize.transform.position = UiManager.instance._slotMachineUi._spinButtonCanvas.transform.position;
			}

			SlotMachine.instance._bonusGameWinnings = _genericCoinPrize._quantity;
		}

		SlotMachine.instance.RunOnEndMinigame(this, _genericCoinPrize, _showCongratsDialog);

		if (_showCongratsDialog)
		{			
			SpinResultSummary captionSummary = new SpinResultSummary();
			// The payout is rounded to whole coins before it goes to the overlay and to any direct
			// credit.
			captionSummary._totalPayout = Math.Round(_genericCoinPrize._quantity);

			_bigWin.ShowFreeSpinsSummary(captionSummary, true, false, _coinFountainSortingLayer);

			if (!_congratsHandlesPrizes)
			{
				// this is for bonus minigames that don't use (bankedWinIn == "bonus") payouts
				// we still use bankedWin anytime over $0 now, because otherwise prizes of 0 can't be used to mean no prize

				string bigWinOverride = "";
				int bigWinType = -1;

				if (_forceBigWin)
				{
					bigWinOverride = "big_win";
					// The big-win type comes from payout divided by last bet: 5000 won on a bet of
					// 100 gives a ratio of 50.
					bigWinType = SlotMachine.instance._themeConfig.GetBigWinType((float)captionSummary._totalPayout / (float)(double)SlotMachine.instance._model._lastBetAmount);
				}

				CreditBalance.instanceTotalCredits.AddCredits(captionSummary._totalPayout,
					false, false, CreditBalanceModel.Giver.SlotMachineWin,
					timeOverride : CreditBalance.AnimationTimeForWinAmountSpew(captionSummary._totalPayout, 0.0d, bigWinOverride, bigWinType));
			}

			if (_spewAfterCongrats)
			{	
				//wait for big win to end
				while (_bigWin._isBlockingFlow)
				{
					if (_bigWin._interrupted)
					{
						// The player hit spin during the big win overlay. Stop the coins loop here
						// so the sound plays as short as possible for interrupting the overlay.
						SpewManager.instance.StopCoinsLoop();
					}
					yield return 1;
				}
			}

			// When _spewAfterCongrats is set, prizes are paid only after the wait above ends.
			if (_congratsHandlesPrizes)
			{
				HandlePrizes(syncType);
			}

			HideWindow();
		}
		else
		{
			HideWindow();
		}
		
		// Pays whatever flags HandlePrizes has not yet recorded, unless _prizesSynced is exactly
		// ModelView; this covers the path with no congratulations overlay.
		if (_prizesSynced != SyncType.ModelView)
		{
			HandlePrizes(~_prizesSynced);
		}

		if (_autoResumeThemeMusic)
		{
			// Forcing theme music makes ResumeMusic play the theme rather than the saved track.
			_forcePlayThemeMusic = true;
			ResumeMusic();
		}

		Brain.instance._slotMachineModel.OnBonusGamePlayed();

		if (string.IsNullOrEmpty(_trackingName))
		{
			_trackingName = gameObject.name;
		}

		// Feature wins are tracked only outside free spins. A bet size of zero logs an error and
		// falls back to the last bet.
		if (!Brain.instance._slotMachineModel._isFreeSpinningOrWonFreeSpins)
		{
			if (_minigameBetSize == 0.0)
			{
				ZENLANIX.Debug.LogError("MiniGameBase." + _name + ": bet size not set, plz fix!");
				_minigameBetSize = SlotMachine.instance._model._lastBetAmount;
			}

			// coin_source is 0 in tournament-points mode, and tournament_gems_source is whatever
			// GetTournamentPointsForPayout returns for the payout.
			SlotMachine.instance._spinTracking.AddFeatureWin(
				new TrackingEvent(TrackingEventCategory.play, TrackingEventType.feature_win)
				{
					feature = _trackingName,					
					val = _trackingVal1,
					val2 = _trackingVal2,
					coin_source = TournamentDataManager.instance.GuamStyleTournamentPoints() ? 0 : (ulong)_genericCoinPrize._quantity,
					tournament_gems_source = (ulong)TournamentDataManager.instance.GetTournamentPointsForPayout(_genericCoinPrize._quantity)
				},
				(ulong)_minigameBetSize);
		}

        ZENLANIX.Debug.Log("_genericCoinPrize._quantity = " + _genericCoinPrize._quantity);

        yield return new WaitForSeconds(1.6f); // need this here so quest updates don't happen too early. HIGH RISK AREA FOR REGRESSION!!

        QuestManager.instance.UpdateProgress();
	}

	/// <summary>
	/// Records syncType in _prizesSynced, then pays the coin prize. In normal mode it gives the
	/// prize through GivePrize, and when the Model flag is present it also adds tournament points
	/// if a tournament key is valid or a progressive tournament is active. In tournament-points
	/// mode it spews points instead: to the free-spin balance during free spins, and otherwise to
	/// the default target, adding them to the model only when the Model flag is present.
	/// </summary>
	protected void HandlePrizes(SyncType syncType)
	{
		_prizesSynced |= syncType;

		ZENLANIX.Debug.Log("MiniGameBase.HandlePrizes: handling prize type " + syncType + " for prize " + _genericCoinPrize._quantity);
		if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
		{
			_genericCoinPrize.GivePrize(null, syncType, CreditBalanceModel.Giver.SlotMachineWin, false, _spewCoinsForCongrats, true);
			if ((syncType & SyncType.Model) != 0)
			{
				SpinResultSummary summary = SlotMachine.instance._model._currentSpinResultSummary;

				if (TournamentDataManager.instance.IsTournamentKeyStillValid(summary._tournamentKey) ||
					TournamentDataManager.instance.ProgressiveTournamentActive())
				{
					double amount = _genericCoinPrize._quantity;
					TournamentDataManager.instance.AddPointsToModel(amount);
					summary._tournamentPoints += amount;
				}
			}
		}
		else if (SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins)
		{
			SpewManager.instance.SpewTournamentPoints(_genericCoinPrize._quantity, 0.6f, _genericCoinPrize.transform, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0f, false, "<sprite=0>");
		}
		else
		{
			SpewManager.instance.SpewTournamentPoints(_genericCoinPrize._quantity, 0.6f, _genericCoinPrize.transform, null);
			if ((syncType & SyncType.Model) != 0)
			{
				TournamentDataManager.instance.AddPointsToModel(_genericCoinPrize._quantity);
			}
		}
	}
	
	/// <summary>
	/// Only logs an error; the callback is not stored, and _closeCb is the event that
	/// OnScaledDownComplete runs.
	/// </summary>
	public void AddOnCloseCallback(Action cb)
	{
		ZENLANIX.Debug.LogError("AddOnCloseCallback: not supported");
	}
	
	public bool IsBlackEnabled()
	{
		return true;
	}
	
	public void LostFocus()
	{

	}
	
	public void GainedFocus()
	{

	}
	
	public virtual bool HasCustomPendingSkuMessage()
	{
		return false;
	}

	/// <summary>
	/// Resets the on-screen balance with a 0.1 s update time and sets _totalWinnings to zero.
	/// </summary>
	void ResetWinnings()
	{
		if (_totalCoinsCreditBalance != null)
		{
			_totalCoinsCreditBalance._uiUpdateTime = 0.1f;
			_totalCoinsCreditBalance.Reset();
		}
		_totalWinnings = 0.0;
	}

	void StartMusic()
	{
		if (_playMusicImmediately)
		{
			MusicController.instance.PlayBonusMusic(_music);
		}
	}

	void ResumeMusic()
	{
		if (_forcePlayThemeMusic)
		{			
			MusicController.instance.PlayMusic();
		}
		else
		{
			MusicController.instance.PlaySavedMusic();
		}
	}

	void PlayShowSound()
	{
		FCSoundClip snd = AudioPlayer.instance._globalAudio._menuSlideOpenIn;
		if (snd != null && snd._audioClip != null)
		{
			AudioPlayer.instance.PlaySoundEffect(snd, importance: AudioPlayer.SoundGroup.Important);
		}

	}

	void PlayHideSound()
	{
		FCSoundClip snd = AudioPlayer.instance._globalAudio._menuSlideClosedOut;
		if (snd != null && snd._audioClip != null)
		{
			AudioPlayer.instance.PlaySoundEffect(snd, importance: AudioPlayer.SoundGroup.Important);
		}
	}

	/// <summary>
	/// Server spins are looked up under the theme id with a _Bonus suffix.
	/// </summary>
	public static List<ServerSpin> LoadGames(int numReels)
	{
		return ServerSpinsManager.LoadSpinsForBonusGame(SlotMachine.instance._themeConfig, SlotMachine.instance._themeId + "_Bonus", numReels);
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so the index covers 0 to count - 1 evenly.
	/// </summary>
	public static ServerSpin GetRandomGame(int numReels)
	{
		List<ServerSpin> games = LoadGames(numReels);
		int gameCount = games.Count;
		int spinIndex = UnityEngine.Random.Range(0, gameCount);
		ServerSpin spinResult = games[spinIndex];

		return spinResult;
	}

	/// <summary>
	/// Applies an absolute tolerance of 0.1, and only when the expected ratio is positive: an
	/// expected 2.5 against 2.65 differs by 0.15 and fails, while an expected 0 always passes.
	/// </summary>
	public static bool VerifyWinRatio(double winRatio, double expectedWinRatio)
	{
		if (expectedWinRatio > 0d)
		{
			if (Math.Abs(expectedWinRatio - winRatio) > 0.1d)
			{
				ZENLANIX.Debug.LogError(
					String.Format("ProgressPickGameModel.CalculateResults: win ratio mismatch expected {0} got {1}",
					expectedWinRatio, winRatio));
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Checks if the conditions for using server spins are met
	/// </summary>
	/// <returns>
	/// True if server spins should be used, false otherwise
	/// </returns>
	public static bool UseServerSpins()
	{
		// This term is fixed to false, so the result depends only on play mode and the server
		// spins flag.
		bool isMacroPlaybackEditorMode = false;
		bool useServerSpins = Application.isPlaying // not design time, AND
			&& ServerSpinsManager.UseServerSpins // Server spins flag is set, AND
			&& (!isMacroPlaybackEditorMode); // not in macro playback in editor
		return useServerSpins;
	}
}
