using System;
using Example;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Each theme opens from its lobby tile, loads its mechanics and pays a console-forced spin
	/// (stops at the head of its strips, where its mechanic's symbols land) as the model computes it.
	/// </summary>
	public class ThemesTests : TestEngine
	{
		const string ThemeVariable = "THEMES_TEST_THEME";

		[Theory]
		[InlineData("AlteredBeast", "'_newlyLockedReel':8,'_reelIndexes':[0,0,0,0,0]")]
		[InlineData("Sonic", "'_reelIndexes':[0,0,0,0,0]")]
		[InlineData("Zeus", "'_reelIndexes':[0,0,0,0,0,0]")]
		[InlineData("Cymerio", "'_reelIndexes':[0,0,0,0,0,0]")]
		public void ThemeOpensFromItsTileAndPaysItsMechanicsSpin(string theme, string spin)
		{
			Environment.SetEnvironmentVariable(ThemeVariable, theme + "|" + spin);
			Fresh.Run(() =>
			{
				string[] args = Environment.GetEnvironmentVariable(ThemeVariable).Split('|');
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				GameStart.Command("set level 5");
				GameStart.Wait(2f);
				Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !WindowManager.instance.IsShowingWindow(), 30f));
				Assert.True(GameStart.Tap("lobbycard-" + args[0] + "(Clone)"));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance != null && SlotMachine.instance._themeLoaded && SlotMachine.instance._themeId == args[0], 60f));
				SlotMachine machine = SlotMachine.instance;
				Assert.NotNull(machine._model.GetCustomMechanics<CustomMechanics>());
				Assert.True(GameStart.RunUntil(() => machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._introPlaying, 60f));
				GameStart.Wait(2f);

				GameStart.Command("replay spin {'_paidSpin':true,'_winRatio':0," + args[1] + "}");
				GameStart.Wait(1f);
				double coins = (double)DataPersister.instance._data.numCoins;
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle, 60f));
				double payout = machine._model._currentSpinResultSummary._totalPayout;
				Assert.True(payout > 0);
				Assert.Equal(coins - (double)machine._model._lastBetAmount + payout, (double)DataPersister.instance._data.numCoins);
				switch (args[0])
				{
					case "AlteredBeast":
						Assert.NotEmpty(machine._model.GetCustomMechanics<AlteredBeastMechanic>()._swapPositions);
						break;
					case "Sonic":
						Assert.True(machine._model.GetCustomMechanics<CustomSonicSpins>()._triggered);
						break;
				}
			});
		}
	}
}
