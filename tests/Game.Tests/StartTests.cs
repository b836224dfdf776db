using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Goes through the start program's boot: the game's own loading against the server stand-in.
	/// </summary>
	public class StartTests : TestEngine
	{
		[Fact]
		public void BootReachesTheLobbyWhereConsoleCoinsATileTapAndSpinsWork()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				Assert.NotNull(UiManager.instance);

				double coins = (double)DataPersister.instance._data.numCoins;
				GameStart.Command("grant coins 500");
				GameStart.Wait(1f);
				Assert.Equal(coins + 500, (double)DataPersister.instance._data.numCoins);

				Assert.True(GameStart.Tap("reward-dialog(Clone)/Root/Collect Button"));
				Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !WindowManager.instance.IsShowingWindow(), 30f));

				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)"));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance != null && SlotMachine.instance._themeLoaded, 60f));
				Assert.Equal(UiState.SlotMachine, UiManager.instance._state);

				// two spins as a player taps them: each takes the bet, pays the win the game computes
				// and brings the machine back to Idle
				SlotMachine machine = SlotMachine.instance;
				Assert.True(GameStart.RunUntil(() => machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._introPlaying, 30f));
				double expected = (double)DataPersister.instance._data.numCoins;
				for (int i = 0; i < 2; i++)
				{
					Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
					Assert.Equal(SlotMachine.State.Spinning, machine._state);
					Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle, 60f));
					expected += machine._model._currentSpinResultSummary._totalPayout - (double)machine._model._lastBetAmount;
					Assert.Equal(expected, (double)DataPersister.instance._data.numCoins);
				}
			});
		}
	}
}
