/*
 * Runs the theme's bonus mini-game after the reels stop when the spin earned mini-game plays. In
 * the gameplay simulator, ShouldRun instead settles the bonus at once: it computes and credits a
 * prize, reports the mini-game end and skips the visual run. ReelsHaveStopped locks the UI, shows
 * the bonus paylines and an optional start screen, instantiates the game, waits until the game is
 * gone, then unlocks the UI.
 */
using System.Collections;
using UnityEngine;

public class MiniGameFlow : FlowMechanics, IRequireSlotMachine, IRequireUiManager
{
	[System.Serializable]
	public class Settings
	{
		public bool		_showPaylines		= true;
		public float	_startDelay			= 1.5f;
		public float	_startScreenDelay	= 1f;
	}

	public override bool _runDuringBankroll { get { return true; } }

	public GameSettings _gameSettings { get; set; }
	public SlotMachine _slotMachine { get; set; }
	public UiManager _uiManager { get; set; }
	public SlotMachineModel _model { get; set; }
	public AudioPlayer _audio { get; set; }
	public PaylineController _paylines { get; set; }

	[SerializeField]
	private Settings _settings = new Settings();

	public override void Init(SlotMachineFlow flow)
	{
		base.Init(flow);
		_gameSettings = Core.Get<GameSettings>();
		_slotMachine = _flow._slotMachine;
		_model = _slotMachine._model;
		_uiManager = UiManager.instance;
		_audio = AudioPlayer.instance;
		_paylines = PaylineController.instance;
	}

	public override bool ShouldRun()
	{
		SpinResultSummary resSummary = _model._currentSpinResultSummary;
		// The step is skipped when there are no plays, when the theme has no bonus game, or when a
		// listener refuses the start.
		if (resSummary._minigamePlays == 0 || !_model._themeConfig.HasBonusGame())
			return false;

		if (!_slotMachine.EmitShouldStartMinigame())
			return false;

		if(SlotMachine.instance._gameplaySimulator)
		{
			DebugGameplayTracker.instance._bonusIndex = 0;
			// The default simulated prize is the theme's expected bonus win times the bet. A
			// calculator registered for the bonus prefab replaces it.
			double prize = _slotMachine._themeConfig._expectedWinFromBonus * _model._lastBetAmount;
			System.Func<int, double> calc = MiniGameBase.GetCalculator(_model._themeConfig.GetBonusGamePrefab());
			if (calc != null)
			{
				prize = calc(resSummary._minigamePlays);
				// With _bonus100 set, the calculator runs 100 times in total, at indices 0 to 99,
				// and the average is used. For example, results summing to 50000 give a prize of
				// 500.
				if(DebugGameplayTracker.instance._bonus100)
				{
					for (int i = 1; i < 100; i++)
					{
						DebugGameplayTracker.instance._bonusIndex = i;
						prize += calc(resSummary._minigamePlays);
					}
					prize = prize / 100;
				}
			}

			Brain.instance._credits.AddCredits(prize);
			CreditBalance.instanceTotalCredits.AddCredits(prize, true, giver: CreditBalanceModel.Giver.SlotMachineWin); //to be counted as total win accumulation
			DebugGameplayTracker.instance.AddBonusGameWin(prize);

			// The prize reaches the end handler as a variable coin amount on a TreasurePrize
			// component on this object.
			TreasurePrize tpCash = HelperMethods.GetOrAddComponent<TreasurePrize>(transform);
			tpCash._quantity = prize;
			tpCash._type = TreasurePrizeType.CoinVariableAmount;
			SlotMachine.instance.RunOnEndMinigame(null, tpCash, true);
			DebugGameplayTracker.instance._bonusIndex = -1;
			return false;
		}

		return true;
	}
	
	public override IEnumerator ReelsHaveStopped()
	{
		BrainForPausing.instance.EndFpsTracking();
		_slotMachine.ChangeState(SlotMachine.State.MinigGame);
		
		// Buttons stay locked for the whole mini-game and are unlocked at the end, whether or not
		// the game started.
		_uiManager.SetUiButtonStatus(false);
        _uiManager.SetSlotMachineButtonStatus(false, true);

		if (_settings._showPaylines)
			_paylines.ShowPaylineResults(_model._currentSpinResultSummary._minigamePaylines, false, false, false);

		if (_slotMachine.EmitShouldPlayBonusGameWinAccent())
		{
			FCSoundClip defaultToBonusClip = _audio._globalAudio._defaultToBonusSound;
			if (FCSoundClip.IsValid(defaultToBonusClip))
				_audio.PlaySoundEffect(defaultToBonusClip);
		}

		if (_model._themeConfig._bonusStartScreenPrefab == null)
		{
			// if we decide to skip show the start screen for the first feature in the sequence
			// we need to wait to properly start the bonus game
			float waitStart = Time.unscaledTime;
			while(Time.unscaledTime - waitStart < _settings._startDelay)
			{
				yield return null;
				// A touch ends the wait early, but not in the first 0.3 s. With a 1.5 s start
				// delay, a touch at 0.2 s is ignored and a touch at 0.5 s starts the game.
				if(Time.unscaledTime - waitStart >= 0.3f && UserClicked())
				break;
			}
		}

		if (_model._themeConfig._bonusStartScreenPrefab != null)
		{
			ZENLANIX.Debug.Log("MiniGameFlow: show start screen");
			_audio.PlaySoundEffect(_audio._globalAudio._bonusEntranceBgm);
			yield return new WaitForSeconds(_settings._startScreenDelay);
			// There are two gates. The flow waits here until the start screen shows its
			// description page, while the mini-game itself stays blocked through the static flag
			// until the start page appears.
			bool blockBonusGame = true;
			MiniGameBase._blockMinigame = true;
			StaticFeatureStartScreenLights staticScreen = Instantiate(_model._themeConfig._bonusStartScreenPrefab);
			staticScreen.OnShowDescriptionPage += () =>
			{
				blockBonusGame = false;
			};
			staticScreen.OnShowStartPage += () =>
			{
				MiniGameBase._blockMinigame = false;
			};
			staticScreen.Show(true);
			while(blockBonusGame)
				yield return null;
		}

		ZENLANIX.Debug.LogFormat("MiniGameFlow: trying to start {0}", _model._themeConfig._bonusGameType);
		GameObject gameGO = _model._themeConfig.InstantiateBonusGame();
		if (gameGO != null)
		{
			MiniGameBase miniGame = gameGO.GetComponent<MiniGameBase>();
			if (miniGame != null)
			{
				ZENLANIX.Debug.Log("MiniGameFlow: starting ");
				// The flow stays here until the game object is destroyed, which marks the end of
				// the mini-game.
				while (gameGO != null)
					yield return null;
			}
			else
				ZENLANIX.Debug.LogError("MiniGameFlow: MiniGameBase component not found");
		}
		else
			ZENLANIX.Debug.LogError("MiniGameFlow: not instantiated");

        _uiManager.SetUiButtonStatus(true);
        _uiManager.SetSlotMachineButtonStatus(true, true);
        
        _slotMachine.ChangeState(SlotMachine.State.HandlingResults);
		ZENLANIX.Debug.Log("MiniGameFlow: showing done");
	}

	private bool UserClicked()
	{
		if(Input.touchCount>0)
		return true;

		return false;
	}
}
