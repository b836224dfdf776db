/*
 * Plays the Treasure bonus's pinball end to end from a forced spin: a replayed spin with every
 * reel index at 0 opens the Treasure selector, the pinball is launched by holding the plunger and
 * nudged with a flipper, and its result is checked against the bet. The scenario then plays the
 * free spins that the pinball leaves, one tap and one plain dealt spin each, checks that they cost
 * no paid spin, and ends with one paid spin to show the machine back in paid mode.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The pinball from Treasure's selector: launched by the held plunger, its prizes paid into model and view.</summary>
	public class PinballTests : TestEngine
	{
		[Fact]
		public void ThePlungedBallPassesThePrizeGatesIntoTheDrainAndThePinballPaysItsCoins()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)/Art/lobbycard-" + Prefabs.BonusThemeId + "(Clone)"));
				Assert.True(GameStart.RunUntil(() => MachineReady(Prefabs.BonusThemeId), 60f));
				// The reels' parent and the coin count are captured before the bonus, to check
				// afterwards that the reels went back to the same place and that the balance adds
				// up.
				SlotMachine machine = SlotMachine.instance;
				Transform reels = machine._reelsHolder.parent;
				double coins = (double)DataPersister.instance._data.numCoins;
				GameStart.Command("replay spin {'_paidSpin':true,'_reelIndexes':[0,0,0,0,0],'_winRatio':0}");
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("bonus game - Treasure(Clone)/Panel/Pinball") != null, 30f));
				// The spin's own payout is read as the Treasure panel appears, before the pinball
				// adds anything to the balance.
				double payout = machine._model._currentSpinResultSummary._totalPayout;
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("bonus game - Treasure(Clone)/Panel/Pinball"));
				const string ui = "bonus game - pinball(Clone)/pinball-ui(Clone)/";
				Assert.True(GameStart.RunUntil(() => GameObject.Find(ui + "Plunger Controls/Plunger Button") != null, 20f));
				// The flipper controls appear only after the plunger has been held for 1; the wait
				// for them is what shows the launch happened.
				Assert.True(GameStart.Hold(ui + "Plunger Controls/Plunger Button", 1f));
				Assert.True(GameStart.RunUntil(() => GameObject.Find(ui + "Flipper Controls/Left Button") != null, 5f));
				Assert.True(GameStart.Hold(ui + "Flipper Controls/Left Button", 0.2f));
				const string close = "bonus game - pinball(Clone)/pinball-results(Clone)/Close Button";
				Assert.True(GameStart.RunUntil(() => GameObject.Find(close) != null, 10f));
				PinballGame game = Object.FindObjectOfType<PinballGame>();
				double bet = (double)machine._model._lastBetAmount;
				// The pinball pays twice the last bet at a multiplier of 2: with a bet of 1000 the
				// result holds 2000 coins.
				Assert.Equal(2 * bet, (double)game.result._coins);
				Assert.Equal(2.0, (double)game.result._multiplier);
				Assert.True(GameStart.Tap(close));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("bonus game - Treasure(Clone)") == null && machine._state == SlotMachine.State.Idle && machine._uiManagerSlotMachine._slotMachineButtonStatus, 120f));
				// the reels are back in the machine, alive, which holds the base free spins plus the gate's 2 times the multiplier's 2
				Assert.Equal(reels, machine._reelsHolder.parent);
				Assert.True(machine._reelsHolder.gameObject.activeInHierarchy);
				// The 9 expected here is the same count that _freeSpinCnt must reach once the free
				// spins end.
				Assert.Equal(5 + 2 * 2, machine._model._numFreeSpins);
				// Start minus the paid bet plus the spin's payout plus the pinball's two bets:
				// 1,000,000 − 1000 + 500 + 2000 = 1,001,500.
				double expected = coins - bet + payout + 2 * bet;
				Assert.Equal(expected, (double)DataPersister.instance._data.numCoins);
				// the free spins play free, then the machine takes paid spins again
				int paidSpins = DataPersister.instance._data.numSpins;
				// each free spin waits for its tap, so that each plays the plain dealt spin picked for it
				OptionsScreen._nonAutoFreeSpin = true;
				// At most 30 tries; a try whose wait times out taps nothing and the loop goes on,
				// so the wait after the loop is the one that fails if the free spins never finish.
				for (int spins = 0; spins < 30 && !machine._doneFreeSpinning; spins++)
					if (GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && !machine._isHandlingEndOfSpin && machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._doneFreeSpinning, 20f))
					{
						SpinsTests.NextPlainSpin();
						GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button");
						GameStart.Wait(1f);
					}
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && machine._doneFreeSpinning && !machine.IsCountingUp(), 60f));
				Assert.Equal(9, machine._model._freeSpinCnt);
				// Nine free spins must have run while the persisted spin count stayed where it was
				// before them.
				Assert.Equal(paidSpins, DataPersister.instance._data.numSpins);
				GameStart.Wait(3f);
				// After three seconds the displayed credits must have caught up with the persisted
				// coins.
				Assert.Equal((double)DataPersister.instance._data.numCoins, CreditBalance.instanceTotalCredits.GetCredits());
				SpinsTests.NextPlainSpin();
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				// The wait ends only when the spin count rises by one, so the spin type read next
				// belongs to that counted spin.
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && DataPersister.instance._data.numSpins == paidSpins + 1, 60f));
				Assert.Equal(SlotMachineModel.SpinType.Paid, machine._model._spinType);
			});
		}
	}
}
