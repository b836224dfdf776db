using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Options, a dialog, local notifications and tracking, through the start.</summary>
	public class DialogsTests : TestEngine
	{
		[Fact]
		public void OptionsTogglesTurnSoundAndMusicOffAndTheSaveKeepsIt()
		{
			Fresh.Run(() =>
			{
				Assert.True(GameStart.Boot());
				FirstSession.ToLobby();
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("top-bar(Clone)/Options Button"));
				Assert.True(GameStart.RunUntil(() => OptionsScreen.instance != null, 5f));
				Assert.True(GameStart.Tap("options(Clone)/Root/Sound Toggle"));
				Assert.True(GameStart.Tap("options(Clone)/Root/Music Toggle"));
				Assert.False(DataPersister.instance._data.sounds);
				Assert.False(AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music));
				GameStart.Wait(1f);
				System.Environment.SetEnvironmentVariable("GAME_TEST_DEVICE", System.Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH"));
			});
			Fresh.Run(() =>
			{
				System.Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", System.Environment.GetEnvironmentVariable("GAME_TEST_DEVICE"));
				Assert.True(GameStart.Boot());
				Assert.False(DataPersister.instance._data.music);
				Assert.False(AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Important));
			});
		}

		[Fact]
		public void AnOptionalUpdateOpensTheStorePageOrWaitsForLater()
		{
			Fresh.Run(() =>
			{
				Assert.True(GameStart.Boot());
				FirstSession.ToLobby();
				GameStart.Wait(2f);
				GameStart.Command("optional update");
				GameStart.Wait(1f);
				Assert.True(GameStart.RunUntil(() => UpdateDialog.instance != null && UpdateDialog.instance._isShown, 5f));
				string opened = null;
				Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("Application.OpenURL")) opened = text; };
				Assert.True(GameStart.Tap("update(Clone)/Root/Update Button"));
				Assert.Equal("Application.OpenURL: market://details?id=" + Application.identifier, opened);
				Assert.True(GameStart.Tap("update(Clone)/Root/Later Button"));
				Assert.True(GameStart.RunUntil(() => UpdateDialog.instance == null, 5f));
				Assert.Equal(TuningDataManager._data._uo, DataPersister.instance._log.nextOptionalVersionForDialog);
			});
		}

		[Fact]
		public void LocalNotifsScheduleFromTheTuningAndAWaitDeliversOne()
		{
			Fresh.Run(() =>
			{
				Assert.True(GameStart.Boot());
				GameStart.Wait(2f);
				GameStart.Command("push register");
				GameStart.Wait(1f);
				GameStart.Command("local notifs");
				GameStart.Wait(1f);
				GameStart.Command("change client time -1");
				GameStart.Wait(1f);
				GameStart.Command("force save");
				GameStart.Wait(1f);
				Assert.NotEmpty(UTNotifications.Manager.Instance.ScheduledNotifications);
				string delivered = null;
				Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("DeviceNotifs.OnNotificationsReceived")) delivered = text; };
				GameStart.Wait(61f);
				Assert.Contains("chest", delivered);
			});
		}

		[Fact]
		public void ASpinSendsItsAdjustAndDeltaDnaEvents()
		{
			Fresh.Run(() =>
			{
				Assert.True(GameStart.Boot());
				FirstSession.ToLobby();
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)"));
				Assert.True(GameStart.RunUntil(() => MachineReady(Prefabs.ThemeId), 60f));
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				Assert.Contains(com.adjust.sdk.Adjust.TrackedEvents, e => e.eventToken == "ADJUST_TOKEN_SPIN1");
				Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "spin1");
			});
		}
	}
}
