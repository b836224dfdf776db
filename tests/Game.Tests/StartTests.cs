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
		public void BootReachesTheLobbyWhereConsoleCoinsAndATileTapWork()
		{
			try
			{
				Assert.True(GameStart.Boot());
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
			}
			finally
			{
				GameStart.Shutdown();
			}
		}
	}
}
