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
				// a first session's lobby tutorial: its first step counts the coins up, its last opens
				// the first machine, whose tutorial a tap beside it closes
				Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<FtueLobbyTutorial>() != null, 30f));
				FirstSession.LobbyTutorial(0);
				Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<FtueSlotMachineTutorial>() != null, 60f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Canvas/Window Manager/Back Click Block"));
				Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.SlotMachine && !WindowManager.instance.IsShowingWindow(), 30f));

				// two spins as a player taps them: each takes the bet, pays the win the game computes
				// and brings the machine back to Idle
				SlotMachine machine = SlotMachine.instance;
				Assert.True(GameStart.RunUntil(() => machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._introPlaying, 30f));
				double expected = (double)DataPersister.instance._data.numCoins;
				for (int i = 0; i < 2; i++)
				{
					SpinsTests.NextPlainSpin();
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
