/*
 * Covers two more features reached from boot: Showdown's dice event, whose rolls move a player
 * token along a board to a dig bonus, and Zeus's map progress, whose wheel pays a bet-scaled
 * prize. Each test seeds saved state directly (bar progress, dice rolls, map points), forces plain
 * spins, and drives the interface by tapping scene paths. It then checks that the saved coins and
 * the credit display agree with a balance it works out itself.
 */
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The bonus features left over: reached from the start, played by taps, paid into model and view.</summary>
	public class Bonus4Tests : TestEngine
	{
		const string Spin = "Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button";

		static SlotMachine Enter(string theme)
		{
			Assert.True(BootPastGates());
			FirstSession.ToLobby();
			Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)/Art/lobbycard-" + theme + "(Clone)"));
			Assert.True(GameStart.RunUntil(() => MachineReady(theme), 60f));
			return SlotMachine.instance;
		}

		[Fact]
		public void TheDiceEventsBarGivesRollsThatMoveThePlayerToTheDigBonusWhichPays()
		{
			Fresh.Run(() =>
			{
				// the lobby's dice tile sets the event up; the machine shows its side bar once its bundle is in,
				// here one that comes in after the player has left the first machine for the lobby
				bool downloaded = false;
				// The handler is attached before boot so an early completion message is not
				// missed. The compound |= keeps the flag true once any matching message has been
				// logged.
				Application.logMessageReceived += (message, stack, type) => downloaded |= message.StartsWith("DiceGameManager.IngameDownloadComplete");
				Assert.True(BootPastGates());
				GameStart.Command("download pause");
				FirstSession.ToLobby();
				GameStart.Command("download pause");
				Assert.True(GameStart.RunUntil(() => downloaded, 60f));
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)/Art/lobbycard-Showdown(Clone)"));
				Assert.True(GameStart.RunUntil(() => MachineReady("Showdown"), 60f));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("DiceGameSideBar-PiratesBooty(Clone)") != null, 120f));
				DiceGameManager.DiceGameSave save = DiceGameManager.GetSave();
				// The bar starts from zero so that after one spin it must equal exactly that
				// spin's bet.
				save._barBetProgress = 0;
				SpinsTests.NextPlainSpin();
				Assert.True(GameStart.Tap(Spin));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance._state == SlotMachine.State.Idle && SlotMachine.instance._uiManagerSlotMachine._slotMachineButtonStatus, 60f));
				Assert.Equal((double)SlotMachine.instance._model._currentBetAmount, (double)save._barBetProgress);
				// The bar is raised to 9900 so the next spin's bet completes it, and the test then
				// expects exactly one roll to be granted.
				save._barBetProgress = 9900;
				SpinsTests.NextPlainSpin();
				Assert.True(GameStart.Tap(Spin));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("DiceGameDiceWindow-PiratesBooty(Clone)/Root/Launch Button") != null, 60f));
				Assert.Equal(1, (int)save._numDiceRolls);
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("DiceGameDiceWindow-PiratesBooty(Clone)/Root/Launch Button"));
				const string board = "DiceGameWindow-PiratesBooty(Clone)/Root/Board Root/DiceGameBoard-PiratesBooty(Clone)/";
				Assert.True(GameStart.RunUntil(() => GameObject.Find(board + "Roll Button") != null, 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap(board + "Roll Button"));
				// Board nodes are named one higher than the saved zero-based index, so index 3
				// means "Node 4". The token has finished moving when its position matches that
				// node.
				Assert.True(GameStart.RunUntil(() => GameObject.Find(board + "Player").transform.position == GameObject.Find(board + "Node " + (save._nodeIndex + 1)).transform.position, 20f));
				Assert.Equal(0, (int)save._numDiceRolls);
				// more rolls take the player to the last space, whose dig bonus pays three mounds
				save._numDiceRolls = 10;
				const string bonus = "Board Root/DiceGameBonus-PiratesBooty(Clone)/";
				for (int rolls = 0; GameObject.Find(bonus + "Mound 1") == null; rolls++)
				{
					Assert.True(rolls < 20, "the player does not reach the dig bonus in 20 rolls");
					// The Roll tap sits inside the condition, so a roll is made as soon as the
					// token rests on its node. The loop fails if 20 rolls pass without the dig
					// bonus appearing.
					Assert.True(GameStart.RunUntil(() => GameObject.Find(bonus + "Mound 1") != null || (GameObject.Find(board + "Player").transform.position == GameObject.Find(board + "Node " + (save._nodeIndex + 1)).transform.position && GameStart.Tap(board + "Roll Button")), 20f));
					GameStart.Wait(3f);
				}
				// The balance is taken before the mounds are dug, and no bet is involved, so the
				// collected amount alone must be added to it.
				double coins = (double)DataPersister.instance._data.numCoins;
				for (int i = 1; i <= 3; i++)
				{
					Assert.True(GameStart.Tap(bonus + "Mound " + i + "/dice-game-bonus-node(Clone)/Button"));
					GameStart.Wait(3f);
				}
				Assert.True(GameStart.RunUntil(() => GameObject.Find(bonus + "Jackpot/Collect Button") != null || GameObject.Find(bonus + "Complete/Collect Button") != null, 20f));
				// Which result screen appeared is decided by which Collect button exists.
				string screen = GameObject.Find(bonus + "Jackpot/Collect Button") != null ? "Jackpot/" : "Complete/";
				// The amount text has its sprite tag and thousands separators stripped before
				// parsing, e.g. "<sprite=0>12,500" becomes 12500.
				double won = double.Parse(GameObject.Find(bonus + screen + "Amount").GetComponent<TextBoxProxy>().text.Replace("<sprite=0>", "").Replace(",", ""));
				Assert.Equal(coins + won, (double)DataPersister.instance._data.numCoins);
				Assert.True(GameStart.RunUntil(() => CreditBalance.instanceTotalCredits._displayedCredits == coins + won, 40f));
				Assert.True(GameStart.Tap(bonus + screen + "Collect Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find(bonus + "Mound 1") == null, 10f));
			});
		}

		[Fact]
		public void AFullMapStepInZeusRevealsTheJailMapAndItsWheelPaysTheStepsAverageBet()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				GameStart.Command("set level 2");
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)/Art/lobbycard-Zeus(Clone)"));
				Assert.True(GameStart.RunUntil(() => MachineReady("Zeus"), 60f));
				SlotMachine machine = SlotMachine.instance;
				MapProgressBonus map = machine._model.GetCustomMechanics<MapProgressBonus>();
				// Map points are seeded just before the plain spin, and the map's appearance below
				// depends on them.
				DataPersister.instance._data.genericKeyValueCollection.SafeSet("ZEUS_MAP_POINTS", 40);
				double coins = (double)DataPersister.instance._data.numCoins;
				SpinsTests.NextPlainSpin();
				Assert.True(GameStart.Tap(Spin));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("map progress map - zeus(Clone)") != null, 30f));
				const string spin = "map progress wheel - zeus(Clone)/Spin Button";
				Assert.True(GameStart.RunUntil(() => GameObject.Find(spin) != null && GameObject.Find(spin).GetComponent<Button>().interactable, 30f));
				Assert.True(GameStart.Tap(spin));
				// The prize is only read after the wheel is gone and the machine is idle and
				// spinnable again.
				Assert.True(GameStart.RunUntil(() => GameObject.Find("map progress wheel - zeus(Clone)") == null && machine._state == SlotMachine.State.Idle && machine._uiManagerSlotMachine._slotMachineButtonStatus, 60f));
				double bet = (double)machine._model._lastBetAmount;
				// The argument passed to the prize is the bet divided by the payout base value,
				// e.g. a bet of 1000 over a base of 100 passes 10.
				double prize = map._currentBonusWheelPrize.Value.GetCoinTotal(bet / PaylineResult.GetPayoutBaseValue());
				Assert.True(prize > 0);
				// Expected balance is coins - bet + the spin's payout + the wheel prize, and the
				// exact double must match both the saved data and the display.
				double expected = coins - bet + machine._model._currentSpinResultSummary._totalPayout + prize;
				Assert.Equal(expected, (double)DataPersister.instance._data.numCoins);
				Assert.True(GameStart.RunUntil(() => CreditBalance.instanceTotalCredits._displayedCredits == expected, 40f));
			});
		}
	}
}
