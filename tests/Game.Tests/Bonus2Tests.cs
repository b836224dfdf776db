/*
 * Drives a progressive-pool win through the game from boot. The test enters GoldRush by the side
 * bar's tournament-entry button and makes several plain spins with long waits. It then replays a
 * scripted paid spin, taps through the bonus wheel it opens, and reads the pool from the win
 * dialog. Finally it checks that the saved coins and the credit display both match a balance
 * worked out from the bet, the payouts and that pool.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The rest of the bonus games through the start.</summary>
	public class Bonus2Tests : TestEngine
	{
		const string Spin = "Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button";

		/// <summary>
		/// Each step must hold within 60 seconds or the test fails. The machine must be Idle with
		/// its spin button enabled before a plain spin is armed and Spin is tapped, and it must
		/// return to Idle afterwards, so calls can be chained back to back.
		/// </summary>
		static void SpinOnce(SlotMachine machine)
		{
			Assert.True(GameStart.RunUntil(() => machine._uiManagerSlotMachine._slotMachineButtonStatus && machine._state == SlotMachine.State.Idle, 60f));
			SpinsTests.NextPlainSpin();
			Assert.True(GameStart.Tap(Spin));
			Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle, 60f));
		}

		[Fact]
		public void AProgressivePoolWonByTheServerIsPaidByTheBonusWheelIntoModelAndView()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				Assert.True(GameStart.RunUntil(() => GameObject.Find("side-bar(Clone)/Entries/tournament-entry(Clone)/Enter Button") != null, 30f));
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("side-bar(Clone)/Entries/tournament-entry(Clone)/Enter Button"));
				Assert.True(GameStart.RunUntil(() => MachineReady("GoldRush"), 60f));
				SlotMachine machine = SlotMachine.instance;
				for (int i = 0; i < 6; i++)
				{
					SpinOnce(machine);
					GameStart.Wait(5f);
				}
				// the gifts come with a save once the gift check is due again
				GameStart.Wait(600f);
				SpinOnce(machine);
				GameStart.Wait(5f);
				// The balance is read only after the gift wait and the extra spin, so coins
				// credited before this point never enter the expected sum below.
				double coins = (double)DataPersister.instance._data.numCoins;
				// The replay command fixes the next paid spin's reel stops at all zeros with a win
				// ratio of 1; the bonus-wheel wait that follows depends on these stops opening the
				// wheel.
				GameStart.Command("replay spin {'_paidSpin':true,'_reelIndexes':[0,0,0,0,0],'_winRatio':1}");
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap(Spin));
				Assert.True(GameStart.RunUntil(() => BonusWheelBase.instance != null && ((BonusWheel)BonusWheelBase.instance)._spinButtonShown, 30f));
				Assert.True(GameStart.Tap("bonus wheel(Clone)/Spin Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("progressive-win-dialog-phone(Clone)/Close Button") != null, 60f));
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && MiniGameBase._instanceBase == null, 60f));
				// the pool won: its must-hit amount, or more when two bets came in one post
				double pool = double.Parse(GameObject.Find("progressive-win-dialog-phone(Clone)/Amount").GetComponent<TextBoxProxy>().text.Replace(",", ""));
				Assert.True(pool >= 50500);
				Assert.True(GameStart.Tap("progressive-win-dialog-phone(Clone)/Close Button"));

				// Expected balance is the coins before the replay, less that spin's bet, plus its
				// payout, the mini game's winnings and the pool, e.g. 100000 - 500 + 0 + 0 + 50500
				// = 150000.
				double expected = coins - (double)machine._model._lastBetAmount + machine._model._currentSpinResultSummary._totalPayout + (double)MiniGameBase._instanceBase._totalWinnings + pool;
				Assert.Equal(expected, (double)DataPersister.instance._data.numCoins);
				// Doubles are compared exactly, so the display must settle on precisely the saved
				// value, not merely near it.
				Assert.True(GameStart.RunUntil(() => CreditBalance.instanceTotalCredits._displayedCredits == expected, 40f));
			});
		}
	}
}
