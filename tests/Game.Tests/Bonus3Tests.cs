/*
 * Plays three themed bonus features from a fresh boot: Survivors' wheel, Hospital's multi-level
 * pick game and the bonus theme's pachinko. Each test enters a machine from its lobby card, forces
 * the triggering spin with a replay command, plays the feature by tapping buttons or touching the
 * screen, and checks the payout. Enter, SpinOn and AssertPaid are used in that order: SpinOn hands
 * back the balance from before the spin, and AssertPaid adds the spin's result and the feature's
 * winnings to it.
 */
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The last bonus games through the start: triggered in their theme, played by taps, paid into model and view.</summary>
	public class Bonus3Tests : TestEngine
	{
		const string Spin = "Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button";

		/// <summary>
		/// A machine counts as usable only once its theme is loaded, its spin button is enabled and
		/// its intro has stopped. The lobby must be showing with no window open before the card is
		/// tapped.
		/// </summary>
		static SlotMachine Enter(string theme)
		{
			Assert.True(BootPastGates());
			Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !WindowManager.instance.IsShowingWindow(), 30f));
			Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)/Art/lobbycard-" + theme + "(Clone)"));
			Assert.True(GameStart.RunUntil(() => SlotMachine.instance != null && SlotMachine.instance._themeLoaded, 60f));
			SlotMachine machine = SlotMachine.instance;
			Assert.True(GameStart.RunUntil(() => machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._introPlaying, 30f));
			return machine;
		}

		/// <summary>
		/// Returns the saved balance read before the replay is armed, so the bet is not yet taken
		/// from it. The stops argument is spliced into the command as five reel indexes, e.g.
		/// "[1,1,8,2,6]".
		/// </summary>
		static double SpinOn(SlotMachine machine, string stops)
		{
			Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && machine._uiManagerSlotMachine._slotMachineButtonStatus, 60f));
			double coins = (double)DataPersister.instance._data.numCoins;
			GameStart.Command("replay spin {'_paidSpin':true,'_reelIndexes':" + stops + ",'_winRatio':0}");
			GameStart.Wait(1f);
			Assert.True(GameStart.Tap(Spin));
			return coins;
		}

		/// <summary>
		/// Allows 120 seconds for the feature to end and requires a positive bonus. Saved coins
		/// must then equal coins - last bet + spin payout + bonus exactly, e.g. 10000 - 100 + 0 +
		/// 2500 = 12400, and the credit display must reach that same value.
		/// </summary>
		static void AssertPaid(SlotMachine machine, double coins, double bonus)
		{
			Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && machine._uiManagerSlotMachine._slotMachineButtonStatus, 120f));
			Assert.True(bonus > 0);
			double expected = coins - (double)machine._model._lastBetAmount + machine._model._currentSpinResultSummary._totalPayout + bonus;
			Assert.Equal(expected, (double)DataPersister.instance._data.numCoins);
			Assert.True(GameStart.RunUntil(() => CreditBalance.instanceTotalCredits._displayedCredits == expected, 40f));
		}

		/// <summary>
		/// An absent object counts as not interactable, so callers can probe paths that only exist
		/// on some screens.
		/// </summary>
		static bool Interactable(string path)
		{
			GameObject go = GameObject.Find(path);
			return go != null && go.GetComponent<Button>().interactable;
		}

		[Fact]
		public void AFullBulletClipStartsTheSurvivorsWheelWhoseSpinsPayTheMechanicsWin()
		{
			Fresh.Run(() =>
			{
				SlotMachine machine = Enter("Survivors");
				// The first spin's balance is discarded; only the second spin on the same stops is
				// paid against, since the feature follows that one.
				SpinOn(machine, "[1,1,8,2,6]");
				double coins = SpinOn(machine, "[1,1,8,2,6]");
				Assert.True(GameStart.RunUntil(() => GameObject.Find("Root/slot-machine(Clone)/specific ui - survivors(Clone)/Bonus Dialogue/Start Button") != null, 30f));
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/specific ui - survivors(Clone)/Bonus Dialogue/Start Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("survivors wheel(Clone)") != null, 20f));
				SurvivorsBonusWheel wheel = GameObject.Find("survivors wheel(Clone)").GetComponent<SurvivorsBonusWheel>();
				// The loop keeps tapping Spin while the wheel can spin, and it stops once the
				// wheel component is gone. If the 30-second wait runs out, the loop also ends, and
				// it is AssertPaid that fails then.
				while (GameStart.RunUntil(() => wheel == null || wheel.CanSpin, 30f) && wheel != null)
					Assert.True(GameStart.Tap("survivors wheel(Clone)/Spin Button"));
				AssertPaid(machine, coins, machine._model.GetCustomMechanics<SurvivorsBonusWheelMechanic>()._winnings);
			});
		}

		/// <summary>A pick the player can take now on the level showing, or null.</summary>
		static PickItem NextPick(MultiStagePickGameView game)
		{
			PickGameLevel level = game.PicksEnabled ? game._pickLevels.Find(l => l.gameObject.activeInHierarchy) : null;
			return level != null ? level._pickItems.Find(p => p.GetComponent<Button>().interactable) : null;
		}

		[Fact]
		public void AFullCollectionMeterStartsHospitalsPickGamePlayedLevelByLevel()
		{
			Fresh.Run(() =>
			{
				SlotMachine machine = Enter("Hospital");
				// The saved meter value is set to 100 just before the spin, and the pick game's
				// appearance below relies on that.
				DataPersister.instance._data.genericKeyValueCollection.SafeSet("HOSPITAL_POINTS", 100);
				double coins = SpinOn(machine, "[3,2,0,5,0]");
				Assert.True(GameStart.RunUntil(() => MultiStagePickGameView._instance != null, 30f));
				MultiStagePickGameView game = MultiStagePickGameView._instance;
				const string root = "bonus game - Hospital(Clone)/";
				// Each pass handles one step, in priority order: first the advance screen, then
				// the multiplier's collect button, then a pick. The loop ends when the game object
				// is gone or nothing becomes tappable within 30 seconds.
				while (GameStart.RunUntil(() => game == null || Interactable(root + "Advance Screen") || Interactable(root + "Multiplier/Collect Button") || NextPick(game) != null, 30f) && game != null)
				{
					if (Interactable(root + "Advance Screen"))
						Assert.True(GameStart.Tap(root + "Advance Screen"));
					else if (Interactable(root + "Multiplier/Collect Button"))
						Assert.True(GameStart.Tap(root + "Multiplier/Collect Button"));
					else
						Assert.True(GameStart.Tap(root + "Root/" + NextPick(game).transform.parent.name + "/" + NextPick(game).name));
					GameStart.Wait(1f);
				}
				AssertPaid(machine, coins, (double)MiniGameBase._instanceBase._totalWinnings);
			});
		}

		[Fact]
		public void PachinkoBallsDropWhereTheScreenIsTouchedAndPayTheirBuckets()
		{
			Fresh.Run(() =>
			{
				SlotMachine machine = Enter(Prefabs.BonusThemeId);
				double coins = SpinOn(machine, "[0,0,0,0,0]");
				Assert.True(GameStart.RunUntil(() => GameObject.Find("bonus game - Treasure(Clone)/Panel/Pachinko") != null, 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("bonus game - Treasure(Clone)/Panel/Pachinko"));
				Assert.True(GameStart.RunUntil(() => PachinkoGame.instance != null && PachinkoGame.instance._allowDrop && !PachinkoGame.instance._showing, 20f));
				PachinkoGame game = PachinkoGame.instance;
				for (int i = 0; i < 5; i++)
				{
					GameStart.Touch(new Vector2(480f, 270f));
					GameStart.Wait(2f);
				}
				// the middle bucket (5 bets) under the screen's middle caught every ball
				Assert.Equal(5 * 5 * (double)machine._model._lastBetAmount, (double)game._totalWinnings);
				AssertPaid(machine, coins, (double)game._totalWinnings);
			});
		}
	}
}
