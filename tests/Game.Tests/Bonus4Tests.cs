using Example;
using UnityEngine;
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
		public void TheDiceEventsBarFilledByBetsGivesARollThatMovesThePlayerOnTheBoard()
		{
			Fresh.Run(() =>
			{
				// the lobby's dice tile sets the event up; the machine shows its side bar once its bundle is in
				Enter("Showdown");
				Assert.True(GameStart.RunUntil(() => GameObject.Find("DiceGameSideBar-PiratesBooty(Clone)") != null, 120f));
				DiceGameManager.DiceGameSave save = DiceGameManager.GetSave();
				save._barBetProgress = 9900;
				Assert.True(GameStart.Tap(Spin));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("DiceGameDiceWindow-PiratesBooty(Clone)/Root/Launch Button") != null, 60f));
				Assert.Equal(1, (int)save._numDiceRolls);
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("DiceGameDiceWindow-PiratesBooty(Clone)/Root/Launch Button"));
				const string board = "DiceGameWindow-PiratesBooty(Clone)/Root/Board Root/DiceGameBoard-PiratesBooty(Clone)/";
				Assert.True(GameStart.RunUntil(() => GameObject.Find(board + "Roll Button") != null, 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap(board + "Roll Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find(board + "Player").transform.position == GameObject.Find(board + "Node " + (save._nodeIndex + 1)).transform.position, 20f));
				Assert.Equal(0, (int)save._numDiceRolls);
			});
		}
	}
}
