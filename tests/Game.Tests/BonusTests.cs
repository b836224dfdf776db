/*
 * Boots past the gates, enters the bonus theme from its lobby card and, twice over, deals a fixed
 * spin that starts the bonus game, plays its wheel and collects the prize. Each round checks two
 * things. The saved coins must equal the start, minus the bet, plus the spin's payout, plus the
 * wheel's winnings. The shown balance must count up to that same sum.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The bonus games through the start: a theme's trigger starts its bonus game, the player's
	/// taps play it, its win goes into the balance and the machine takes spins again.
	/// </summary>
	public class BonusTests : TestEngine
	{
		const string SpinButton = "Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button";

		[Fact]
		public void ThreeBonusSymbolsStartTheWheelTwiceItStopsOnItsPrizeAndPaysModelAndView()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !WindowManager.instance.IsShowingWindow(), 30f));
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)/Art/lobbycard-Treasure(Clone)"));
				Assert.True(GameStart.RunUntil(() => MachineReady(Prefabs.BonusThemeId), 60f));
				SlotMachine machine = SlotMachine.instance;

				// Each round reads the coins afresh, so the second round starts from the balance
				// the first round paid out.
				for (int round = 0; round < 2; round++)
				{
					double coins = (double)DataPersister.instance._data.numCoins;
					GameStart.Command("replay spin {'_paidSpin':true,'_reelIndexes':[0,0,0,0,0],'_winRatio':1}");
					GameStart.Wait(1f);
					Assert.True(GameStart.Tap(SpinButton));
					Assert.True(GameStart.RunUntil(() => GameObject.Find("bonus game - Treasure(Clone)/Panel/Wheel") != null, 30f));
					// The triggering spin counts exactly one minigame play.
					Assert.Equal(1, machine._model._currentSpinResultSummary._minigamePlays);
					GameStart.Wait(1f);
					Assert.True(GameStart.Tap("bonus game - Treasure(Clone)/Panel/Wheel"));
					Assert.True(GameStart.RunUntil(() => BonusWheelBase.instance != null && ((BonusWheel)BonusWheelBase.instance)._spinButtonShown, 10f));
					BonusWheelBase wheel = BonusWheelBase.instance;
					Assert.True(GameStart.Tap("bonus wheel(Clone)/Spin Button"));
					Assert.True(GameStart.RunUntil(() => wheel._spinRoot.angularVelocity != 0f, 5f));
					// The first wait sees the wheel move and the second sees it stop; waiting only
					// for zero would pass before the spin begins.
					Assert.True(GameStart.RunUntil(() => wheel._spinRoot.angularVelocity == 0f, 30f));
					// the pointer stands over the slice the game drew
					int under = Mathf.RoundToInt(-wheel._spinRoot.rotation / 30f) % 12;
					Assert.Equal(wheel._targetSlice[0], under);
					Assert.True(GameStart.Tap("bonus wheel(Clone)/Win/Collect Button"));
					Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && machine._uiManagerSlotMachine._slotMachineButtonStatus, 60f));

					double bonus = (double)MiniGameBase._instanceBase._totalWinnings;
					Assert.True(bonus > 0);
					// Example: 1000 coins, a bet of 100, no line payout and a wheel prize of 250
					// give 1000 - 100 + 0 + 250 = 1150.
					double expected = coins - (double)machine._model._lastBetAmount + machine._model._currentSpinResultSummary._totalPayout + bonus;
					Assert.Equal(expected, (double)DataPersister.instance._data.numCoins);
					Assert.True(GameStart.RunUntil(() => CreditBalance.instanceTotalCredits._displayedCredits == expected, 30f));
				}
			});
		}
	}
}
