using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Gives each test a fresh engine stand-in and its own persistent-data folder.
	/// </summary>
	public abstract class TestEngine : IDisposable
	{
		protected readonly string _dataPath;

		protected TestEngine()
		{
			_dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_dataPath);
			Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", _dataPath);
			EngineLoop.Reset();
			// Requests go to a closed port on this machine, never to an address the code names.
			RemoteSaves._server = RemoteSaves.ServerType.Local;
			RemoteSaves._localServerCounter = 0;
			RemoteSaves._localIp = "http://127.0.0.1:9";
		}

		/// <summary>
		/// Boots through the start and, on a new player's first start, passes the consent and age
		/// gates as the player would (ticks and accepts, types 25); true once the game is loaded.
		/// </summary>
		protected static bool BootPastGates()
		{
			GameStart.Boot();
			if (!GameStart.Loaded && UnityEngine.Object.FindObjectOfType<ConsentGateScreen>() != null)
			{
				GameStart.Tap("consent-gate-screen(Clone)/Root/Accept Toggle");
				GameStart.Tap("consent-gate-screen(Clone)/Root/Accept Button");
				GameStart.RunUntil(() => AgeGateScreen.instance != null && AgeGateScreen.instance._isShown, 10f);
				GameStart.Tap("age-gate(Clone)/Root/Digit 2");
				GameStart.Tap("age-gate(Clone)/Root/Digit 5");
				GameStart.Tap("age-gate(Clone)/Root/OK Button");
			}
			return GameStart.RunUntil(() => GameStart.Loaded, 300f);
		}

		/// <summary>
		/// The machine entered from the lobby is ready as a player sees it: its theme loaded, the
		/// loading cover gone, its server spins in (a console spin goes in front of them) and the
		/// spin button on.
		/// </summary>
		protected static bool MachineReady(string themeId)
		{
			SlotMachine machine = SlotMachine.instance;
			return machine != null && machine._themeId == themeId && machine._themeLoaded && !UiManager.instance.IsShowingBackToLobbyLoading()
				&& ServerSpinsManager.HasSpinsForTheme && machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._introPlaying;
		}

		/// <summary>
		/// Boots to the lobby, goes up to level 4 (where the themes' tiles open), collects that level's
		/// mystery gift and enters the theme from its tile, until its machine is ready.
		/// </summary>
		protected static void EnterAtLevel4(string themeId)
		{
			Assert.True(BootPastGates());
			FirstSession.ToLobby();
			GameStart.Command("set level 4");
			GameStart.Wait(2f);
			Assert.True(GameStart.RunUntil(() => GameObject.Find("mystery-gift-window(Clone)/Collect/Collect Button") != null, 10f));
			GameStart.Wait(1f);
			Assert.True(GameStart.Tap("mystery-gift-window(Clone)/Collect/Collect Button"));
			Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !WindowManager.instance.IsShowingWindow(), 30f));
			Assert.True(GameStart.Tap("lobbycard-" + themeId + "(Clone)"));
			Assert.True(GameStart.RunUntil(() => MachineReady(themeId), 60f));
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			try { Directory.Delete(_dataPath, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// Every boot of a test is a player's first session, which shows the lobby tutorial and, on
	/// entering a machine before a first spin, the machine's tutorial.
	/// </summary>
	public static class FirstSession
	{
		const string Lobby = "ftuelobby-tutorial(Clone)/Root/";

		/// <summary>
		/// Goes through both tutorials as a player does, back to the lobby with no window up: the
		/// lobby tutorial's steps (the coins, the hourly bonus collected, its timer, the first
		/// machine's card, which opens it), the machine tutorial's spin and the top bar's back button.
		/// </summary>
		public static void ToLobby()
		{
			Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<FtueLobbyTutorial>() != null && Object.FindObjectOfType<FtueLobbyTutorial>()._isShown, 30f));
			LobbyTutorial(0);
			Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<FtueSlotMachineTutorial>() != null && Object.FindObjectOfType<FtueSlotMachineTutorial>()._isShown, 60f));
			GameStart.Wait(1.5f);
			SpinsTests.NextPlainSpin();
			Assert.True(GameStart.Tap("ftue-slot-machine-tutorial(Clone)/Root/Reveal Area/Button"));
			Assert.True(GameStart.RunUntil(() => DataPersister.instance._data.numSpins == 1 && SlotMachine.instance._state == SlotMachine.State.Idle && !SlotMachine.instance.IsCountingUp() && !WindowManager.instance.IsShowingWindow(), 60f));
			Assert.True(GameStart.Tap("Root/top-bar(Clone)/Back Button"));
			Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !UiManager.instance._inStateTransition && !WindowManager.instance.IsShowingWindow(), 30f));
		}

		/// <summary>The lobby tutorial's steps from step on (a tap beside it does not close it); the last opens the first machine.</summary>
		public static void LobbyTutorial(int step)
		{
			string[] buttons = { "Overlay Button", "Side Flip Root/Okay Button", "Overlay Button", "Reveal Area/Button" };
			for (int i = step; i < buttons.Length; i++)
			{
				GameStart.Wait(1.5f);
				Assert.True(GameStart.Tap(Lobby + buttons[i]), buttons[i]);
			}
		}
	}
}
