using System;
using System.Collections.Generic;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Clear save, cloud sync, a round kept in the save and a theme download, through the start.</summary>
	public class SavesTests : TestEngine
	{
		[Fact]
		public void ClearSaveGivesANewPlayerWhoseSavesReachTheServer()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				string oldGuid = DataPersister.instance._data.guid;
				GameStart.Command("grant coins 500");
				GameStart.Wait(1f);
				GameStart.Command("clear save");
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("reward-dialog(Clone)/Root/Collect Button"));
				Assert.True(GameStart.RunUntil(() => DataPersister.instance._data.guid.IsNotEmpty() && DataPersister.instance._data.guid != oldGuid, 30f));

				string guid = DataPersister.instance._data.guid;
				Assert.NotEqual(oldGuid, guid);
				Assert.Equal(1000000d, (double)DataPersister.instance._data.numCoins);
				Assert.NotNull(GameStart.Server.GetSaveJson(guid));
			});
		}

		/// <summary>Syncs with the server, which holds a newer save, and takes the cloud's.</summary>
		static void TakeTheCloudSave()
		{
			GameStart.Command("force cloud sync");
			GameStart.Wait(1f);
			Assert.True(GameStart.RunUntil(() => CloudSyncDialog.instance != null, 10f));
			Assert.True(GameStart.Tap("cloud-sync(Clone)/Root/Cloud Button"));
			Assert.True(GameStart.RunUntil(() => !UiManager.instance._getNewestSave, 30f));
		}

		[Fact]
		public void ForceCloudSyncOffersTheNewerCloudSaveAndLoadsIt()
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_SAVES_PATH", Path.Combine(_dataPath, "server"));
			try
			{
				Fresh.Run(() =>
				{
					Assert.True(BootPastGates());
					FirstSession.ToLobby();
					// the server keeps a save that carries the guid it gave
					GameStart.Command("force save");
					GameStart.Wait(2f);
					string cloud = GameStart.Server.GetSaveJson(DataPersister.instance._data.guid);
					// this device's copy falls behind the cloud's, with coins of its own
					DataPersister.instance._data.versionNumber -= 2;
					DataPersister.instance._data.numCoins += 12345;
					TakeTheCloudSave();
					Assert.Equal(JsonFx.Json.JsonReader.Deserialize<PersistedData>(cloud).numCoins, DataPersister.instance._data.numCoins);
				});
				// a second start on a new device folder finds the save the server kept, offers it and loads it
				Fresh.Run(() =>
				{
					Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH"), "new-device"));
					// the loading waits for the player's answer
					Assert.True(GameStart.Boot(20f));
					Assert.False(GameStart.Loaded);
					Assert.NotNull(DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad));
					Assert.True(GameStart.Tap("downloading-and-error(Clone)/Root/Buttons/One Button/Button"));
					Assert.True(GameStart.RunUntil(() => GameStart.Loaded, 30f));
					Assert.NotNull(GameStart.Server.GetSaveJson(DataPersister.instance._data.guid));
				});
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_SERVER_SAVES_PATH", null);
			}
		}

		[Fact]
		public void ACloudSaveThatFailsToLoadKeepsTheLocalProgress()
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_SAVES_PATH", Path.Combine(_dataPath, "server"));
			try
			{
				Fresh.Run(() =>
				{
					Assert.True(BootPastGates());
					FirstSession.ToLobby();
					GameStart.Command("force save");
					GameStart.Wait(2f);
					string guid = DataPersister.instance._data.guid;
					// the server's copy is damaged: its checksum no longer matches its JSON
					string file = Path.Combine(GameStart.Server.SavesFolder, "saves.json");
					File.WriteAllText(file, File.ReadAllText(file).Replace(GameStart.Server.GetSaveJson(guid).GetValidatingMessageHash(), "000000000000"));
					GameStart.Server.SavesFolder = GameStart.Server.SavesFolder;
					// this device falls behind the cloud, with coins of its own
					DataPersister.instance._data.versionNumber -= 2;
					DataPersister.instance._data.numCoins += 12345;
					double coins = DataPersister.instance._data.numCoins;
					TakeTheCloudSave();
					Assert.Equal(guid, DataPersister.instance._data.guid);
					Assert.Equal(coins, (double)DataPersister.instance._data.numCoins);
				});
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_SERVER_SAVES_PATH", null);
			}
		}

		const string SavedRoundPath = "SAVED_ROUND_PATH";

		[Fact]
		public void FreeSpinsKeptInTheSavePlayTheirRoundInTheNextStartWithNoNewBet()
		{
			Environment.SetEnvironmentVariable(SavedRoundPath, _dataPath);
			Environment.SetEnvironmentVariable("GAME_SERVER_SAVES_PATH", Path.Combine(_dataPath, "server"));
			try
			{
				// the program stops while a dealt trigger's free spins wait
				Fresh.Run(() =>
				{
					Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Environment.GetEnvironmentVariable(SavedRoundPath));
					Assert.True(BootPastGates());
					FirstSession.ToLobby();
					Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)"));
					Assert.True(GameStart.RunUntil(() => MachineReady(Prefabs.ThemeId), 60f));
					int index = -1;
					while (ServerSpinsManager.GetSpinAtIndex(++index)._specialSpinTag != ServerSpin.SpecialSpinTag.FreeSpins)
						;
					// set directly: the console's sssi would also raise numSpins to the index, which
					// lets the sale promo cover the lobby in the next start
					ServerSpinsManager.SetIndex(index);
					GameStart.Wait(1f);
					Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
					Assert.True(GameStart.RunUntil(() => SlotMachine.instance._model._numFreeSpins > 0, 30f));
					GameStart.Command("force save");
					GameStart.Wait(1f);
				});
				// the next start plays them on entering the machine, with the bet set and a dealt win
				Fresh.Run(() =>
				{
					Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Environment.GetEnvironmentVariable(SavedRoundPath));
					List<string> errors = new List<string>();
					Application.logMessageReceived += (message, stack, type) =>
					{
						if (type == LogType.Exception || message.Contains("ismatch") || message.StartsWith("SpinReels: Paid"))
							errors.Add(message);
					};
					Assert.True(BootPastGates());
					GameStart.Wait(5f);
					double coins = DataPersister.instance._data.numCoins;
					Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)"));
					Assert.True(GameStart.RunUntil(() => SlotMachine.instance != null && SlotMachine.instance._themeLoaded && ServerSpinsManager.HasSpinsForTheme, 60f));
					SlotMachine machine = SlotMachine.instance;
					int win = 0;
					while (ServerSpinsManager.GetSpinAtIndex(win)._winRatio <= 0 || ServerSpinsManager.GetSpinAtIndex(win)._nextSpin != null)
						win++;
					ServerSpinsManager.SetIndex(win);
					double paid = -1;
					machine.OnEndFreeSpins += payout => paid = payout;
					Assert.True(GameStart.RunUntil(() => paid >= 0 && machine._state == SlotMachine.State.Idle && !machine.IsCountingUp(), 300f));
					Assert.True(paid > 0);
					Assert.Empty(errors);
					Assert.Equal(coins + paid, (double)DataPersister.instance._data.numCoins);
					Assert.Equal((double)DataPersister.instance._data.numCoins, CreditBalance.instanceTotalCredits.GetCredits());
					Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
					Assert.True(GameStart.RunUntil(() => errors.Count > 0, 10f));
					Assert.StartsWith("SpinReels: Paid", errors[0]);
				});
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_SERVER_SAVES_PATH", null);
			}
		}

		[Fact]
		public void ADownloadableThemeOpensFromItsPackage()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				Assert.True(GameStart.RunUntil(() => DownloadManager.instance.IsThemeDownloaded(Prefabs.ThemeId), 90f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)/Art/lobbycard-" + Prefabs.DownloadThemeId + "(Clone)"));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance != null && SlotMachine.instance._themeLoaded, 60f));
				Assert.Equal(Prefabs.DownloadThemeId, SlotMachine.instance._themeConfig._id);
				Assert.NotNull(SlotMachine.instance._themeConfig._assetBundle);
			});
		}
	}
}
