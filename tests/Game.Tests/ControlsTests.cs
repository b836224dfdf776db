/*
 * Plays a first session into the first machine and then taps its controls as a player would,
 * checking model and view after each. IntoMachine and CloseMachineTutorial bring every test to an
 * idle machine. Spin deals a plain spin and waits until both the spin and its count-up are over,
 * so coin checks read settled values. The tests cover a forced big win, bet steps and the
 * paytable, a max-bet confirmation, auto-spin and a round trip to the lobby.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The machine's controls as a player taps them from the start: the tutorials of a first
	/// session, bet, max bet, paytable, auto-spin, back to the lobby and the big win banner.
	/// </summary>
	public class ControlsTests : TestEngine
	{
		const string Ui = "Root/slot-machine(Clone)/slot-machine-ui(Clone)/";
		/// <summary>
		/// The window manager's click blocker: a tap on it closes the machine tutorial, while the
		/// lobby tutorial ignores it.
		/// </summary>
		const string BackClick = "Canvas/Window Manager/Back Click Block";

		/// <summary>
		/// True only when a window of type T exists and reports itself shown; a window still
		/// opening counts as not shown.
		/// </summary>
		static bool Shown<T>() where T : WindowV2
		{
			T window = Object.FindObjectOfType<T>();
			return window != null && window._isShown;
		}

		/// <summary>
		/// The saved coins, which the tests compare against what the credit view shows.
		/// </summary>
		static double Coins
		{
			get { return (double)DataPersister.instance._data.numCoins; }
		}

		/// <summary>
		/// A first session up to the first machine: the reward collected, the lobby tutorial, which
		/// a tap beside it does not close (its first step counts the coins shown up), through its
		/// steps to the first machine, whose tutorial then shows.
		/// </summary>
		static SlotMachine IntoMachine()
		{
			Assert.True(BootPastGates());
			// The granted coins arrive through a reward dialog, whose Collect button must be
			// tapped before the lobby tutorial appears.
			GameStart.Command("grant coins 500");
			GameStart.Wait(1f);
			Assert.True(GameStart.Tap("reward-dialog(Clone)/Root/Collect Button"));
			Assert.True(GameStart.RunUntil(() => Shown<FtueLobbyTutorial>(), 30f));
			Assert.Equal(0, CreditBalance.instanceTotalCredits._displayedCredits);
			GameStart.Wait(1f);
			Assert.False(GameStart.Tap(BackClick));
			Assert.True(GameStart.Tap("ftuelobby-tutorial(Clone)/Root/Overlay Button"));
			// Until the overlay tap the view still shows 0; the tap counts it up to the saved
			// coins.
			Assert.True(GameStart.RunUntil(() => CreditBalance.instanceTotalCredits._displayedCredits == Coins, 10f));
			FirstSession.LobbyTutorial(1);
			Assert.True(GameStart.RunUntil(() => Shown<FtueSlotMachineTutorial>(), 60f));
			Assert.Null(Object.FindObjectOfType<FtueLobbyTutorial>());
			Assert.True(SlotMachine.instance._themeLoaded);
			return SlotMachine.instance;
		}

		static void CloseMachineTutorial(SlotMachine machine)
		{
			Assert.True(GameStart.Tap(BackClick));
			// Waits until no window shows, the machine's buttons are on and its intro is over, the
			// state every later tap starts from.
			Assert.True(GameStart.RunUntil(() => !WindowManager.instance.IsShowingWindow() && machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._introPlaying, 30f));
		}

		/// <summary>A plain spin (a dealt one that starts no feature) tapped and played out.</summary>
		static void Spin(SlotMachine machine)
		{
			SpinsTests.NextPlainSpin();
			Assert.True(GameStart.Tap(Ui + "Spin Button"));
			// Waiting for the count-up as well as the idle state keeps Coins and the view in step
			// for the checks that follow.
			Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && !machine.IsCountingUp(), 60f));
		}

		[Fact]
		public void TutorialsCloseOnATapAndAForcedBigWinsBannerTapEndsItsCountUp()
		{
			Fresh.Run(() =>
			{
				SlotMachine machine = IntoMachine();
				// the first action on the machine: the next spin is a big win, at the bet it takes
				GameStart.Command("forcedwin nextspin");
				GameStart.Wait(1.5f);
				double before = Coins;
				// The tutorial's reveal button starts the spin itself: the forced win plays on
				// this tap, and the tutorial is gone once spinning.
				Assert.True(GameStart.Tap("ftue-slot-machine-tutorial(Clone)/Root/Reveal Area/Button"));
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Spinning && Object.FindObjectOfType<FtueSlotMachineTutorial>() == null, 5f));

				BigWinText banner = Object.FindObjectOfType<BigWinText>();
				Assert.True(GameStart.RunUntil(() => banner._isWaitingForInput && CreditBalance.instanceTotalCredits._uiIsUpdating, 30f));
				Assert.True(machine._model._gotBigWin);
				// Example: 500 before, a bet of 50 and a payout of 2000 give 2450 saved at once,
				// while the view still counts up toward it.
				double paid = before - (double)machine._model._lastBetAmount + machine._model._currentSpinResultSummary._totalPayout;
				Assert.Equal(paid, Coins);
				Assert.True(CreditBalance.instanceTotalCredits._displayedCredits < paid);
				Assert.True(GameStart.Tap("big-texts(Clone)/Click Capture Canvas"));
				// The first tap interrupts the count-up, which jumps the view straight to the paid
				// sum.
				Assert.True(GameStart.RunUntil(() => banner._interrupted && !CreditBalance.instanceTotalCredits._uiIsUpdating, 2f));
				Assert.Equal(paid, CreditBalance.instanceTotalCredits._displayedCredits);
				// a second tap closes the banner
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("big-texts(Clone)/Click Capture Canvas"));
				Assert.True(GameStart.RunUntil(() => !banner._isBlockingFlow && machine._state == SlotMachine.State.Idle, 30f));
				Assert.Equal(paid, Coins);
			});
		}

		[Fact]
		public void BetButtonsChangeTheBetTheSpinTakesAndThePaytableOpensAndCloses()
		{
			Fresh.Run(() =>
			{
				SlotMachine machine = IntoMachine();
				CloseMachineTutorial(machine);
				SlotMachineModel model = machine._model;
				Assert.True(GameStart.Tap(Ui + "Bet Minus"));
				// Bet Minus from the starting bet reaches the minimum; two Bet Plus taps then land
				// on index 2's amount.
				Assert.Equal(model._minBetAmount, model.GetBetAmount());
				Assert.True(GameStart.Tap(Ui + "Bet Plus"));
				Assert.True(GameStart.Tap(Ui + "Bet Plus"));
				Assert.Equal(model.GetBetAmountForIndex(2), model.GetBetAmount());
				double before = Coins;
				Spin(machine);
				Assert.Equal(model.GetBetAmountForIndex(2), (double)model._lastBetAmount);
				// Coins after the spin equal the coins before, minus the index-2 bet, plus the
				// spin's payout.
				Assert.Equal(before - model.GetBetAmountForIndex(2) + model._currentSpinResultSummary._totalPayout, Coins);
				Assert.True(GameStart.Tap(Ui + "Bet Minus"));
				Assert.Equal(model.GetBetAmountForIndex(1), model.GetBetAmount());
				Assert.True(GameStart.Tap(Ui + "Max Bet"));
				// Bet Plus at the maximum leaves the bet at the maximum.
				Assert.True(GameStart.Tap(Ui + "Bet Plus"));
				Assert.Equal(model._maxBetAmount, model.GetBetAmount());
				Spin(machine);
				Assert.Equal(model._maxBetAmount, (double)model._lastBetAmount);

				Assert.True(GameStart.Tap(Ui + "Paytable"));
				Assert.True(GameStart.RunUntil(() => Shown<Paytable>(), 10f));
				PaytableSymbol symbol = Object.FindObjectOfType<PaytableSymbol>();
				Assert.NotEqual("", symbol._payouts.text);
				Assert.True(GameStart.Tap("paytable(Clone)/Root/Next Button"));
				Assert.StartsWith("2/", Object.FindObjectOfType<Paytable>()._pageNumber.text);
				Assert.True(GameStart.Tap("paytable(Clone)/Root/Close Button"));
				Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<Paytable>() == null, 10f));
			});
		}

		[Fact]
		public void CymeriosMaxBetAsksFirstCancelLeavesTheBetAndOkSpinsAtTheTopBet()
		{
			Fresh.Run(() =>
			{
				EnterAtLevel4("Cymerio");
				SlotMachineModel model = SlotMachine.instance._model;
				double bet = model.GetBetAmount();
				// On this theme Max Bet opens a confirmation; Cancel leaves the bet as it was,
				// while OK starts a spin at once at the maximum.
				Assert.True(GameStart.Tap(Ui + "Max Bet"));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("confirm-max-bet(Clone)/Panel/Cancel Button"));
				GameStart.Wait(1f);
				Assert.Equal(bet, model.GetBetAmount());
				Assert.True(GameStart.Tap(Ui + "Max Bet"));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("confirm-max-bet(Clone)/Panel/OK Button"));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance._state == SlotMachine.State.Spinning, 5f));
				Assert.Equal(model._maxBetAmount, (double)model._lastBetAmount);
			});
		}

		[Fact]
		public void AutoSpinGoesOnThroughWinsUntilSpinIsTapped()
		{
			Fresh.Run(() =>
			{
				SlotMachine machine = IntoMachine();
				CloseMachineTutorial(machine);
				// the first spin of the auto-spin wins big; it goes on through it and the wins after it
				GameStart.Command("forcedwin nextspin");
				GameStart.Wait(1f);
				double before = Coins;
				int spins = DataPersister.instance._data.numSpins;
				Assert.True(GameStart.Tap(Ui + "Auto Spin Button"));
				Assert.True(machine._isAutoSpinning);
				// Auto-spin is on right after the tap, and the forced big win does not stop it:
				// ten more spins must be counted within 240 seconds.
				Assert.True(GameStart.RunUntil(() => machine._model._gotBigWin, 10f));
				Assert.True(Coins > before);
				Assert.True(GameStart.RunUntil(() => DataPersister.instance._data.numSpins >= spins + 10, 240f));
				// Tapping Spin while auto-spinning turns it off at once; the spin in play still
				// runs to idle.
				Assert.True(GameStart.Tap(Ui + "Spin Button"));
				Assert.False(machine._isAutoSpinning);
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle, 60f));
				spins = DataPersister.instance._data.numSpins;
				// Fifteen seconds with no new spin counted shows that nothing started afterwards.
				GameStart.Wait(15f);
				Assert.Equal(spins, DataPersister.instance._data.numSpins);
			});
		}

		[Fact]
		public void BackGoesToTheLobbyAndATileReopensTheMachineTwice()
		{
			Fresh.Run(() =>
			{
				SlotMachine machine = IntoMachine();
				CloseMachineTutorial(machine);
				Spin(machine);
				// Twice over: back to the lobby until its transition ends, then the tile back into
				// a loaded machine; the loop index tags which leg failed.
				for (int i = 0; i < 2; i++)
				{
					Assert.True(GameStart.Tap("Root/top-bar(Clone)/Back Button"));
					Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !UiManager.instance._inStateTransition, 30f), "lobby " + i);
					Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)"));
					Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._themeLoaded && !UiManager.instance._inStateTransition, 60f), "machine " + i);
				}
				Assert.True(GameStart.RunUntil(() => machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._introPlaying, 30f));
				Spin(machine);
			});
		}
	}
}
