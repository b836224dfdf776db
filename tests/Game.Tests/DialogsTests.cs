/*
 * Boots the game, mostly past its gates to the lobby, and exercises the windows and services
 * around play. These are options that survive a restart, an optional update prompt, scheduled
 * local notifications, a spin's analytics events, and the review flow from a big win and from the
 * lobby. They also include the consent and age gates, e-mail sign-up with its Facebook button, and
 * the server clock against promo end times. Several tests listen on Application.logMessageReceived
 * for lines the game logs. The options test spans two Fresh.Run calls joined by an environment
 * variable.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Options, a dialog, local notifications, tracking, the review, the first start's gates and
	/// the e-mail sign-up with its Facebook button, the server clock, through the start.
	/// </summary>
	public class DialogsTests : TestEngine
	{
		[Fact]
		public void OptionsTogglesTurnSoundAndMusicOffAndTheSaveKeepsIt()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("top-bar(Clone)/Options Button"));
				Assert.True(GameStart.RunUntil(() => OptionsScreen.instance != null, 5f));
				// Each toggle takes effect at once: sound off clears the saved sounds flag, and
				// music off disables the Music group.
				Assert.True(GameStart.Tap("options(Clone)/Root/Sound Toggle"));
				Assert.True(GameStart.Tap("options(Clone)/Root/Music Toggle"));
				Assert.False(DataPersister.instance._data.sounds);
				Assert.False(AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music));
				GameStart.Wait(1f);
				// Copies this run's data path into GAME_TEST_DEVICE so that the next run can boot
				// on the same save.
				System.Environment.SetEnvironmentVariable("GAME_TEST_DEVICE", System.Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH"));
			});
			Fresh.Run(() =>
			{
				// Takes the saved path back as its own and clears the carrier variable, so the
				// boot below loads the first run's settings.
				System.Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", System.Environment.GetEnvironmentVariable("GAME_TEST_DEVICE"));
				System.Environment.SetEnvironmentVariable("GAME_TEST_DEVICE", null);
				Assert.True(BootPastGates());
				Assert.False(DataPersister.instance._data.music);
				// With sound off, the Important group is disabled as well after the reload.
				Assert.False(AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Important));
				// the window shows the saved settings: a tap turns sound back on
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("top-bar(Clone)/Options Button"));
				Assert.True(GameStart.RunUntil(() => OptionsScreen.instance != null && OptionsScreen.instance._isShown, 5f));
				// The music toggle shows off, and a tap on the sound toggle sets the saved sounds
				// flag back to true.
				Assert.False(OptionsScreen.instance._musicToggle.isOn);
				Assert.True(GameStart.Tap("options(Clone)/Root/Sound Toggle"));
				Assert.True(DataPersister.instance._data.sounds);
			});
		}

		[Fact]
		public void AnOptionalUpdateOpensTheStorePageOrWaitsForLater()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				GameStart.Wait(2f);
				GameStart.Command("optional update");
				GameStart.Wait(1f);
				Assert.True(GameStart.RunUntil(() => UpdateDialog.instance != null && UpdateDialog.instance._isShown, 5f));
				string opened = null;
				// Keeps the last log line that starts with Application.OpenURL; the Update tap
				// must write one carrying the store address built from the application identifier.
				Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("Application.OpenURL")) opened = text; };
				Assert.True(GameStart.Tap("update(Clone)/Root/Update Button"));
				Assert.Equal("Application.OpenURL: market://details?id=" + Application.identifier, opened);
				Assert.True(GameStart.Tap("update(Clone)/Root/Later Button"));
				Assert.True(GameStart.RunUntil(() => UpdateDialog.instance == null, 5f));
				// Later closes the dialog and records the tuning's value as the version the dialog
				// next waits for.
				Assert.Equal(TuningDataManager._data._uo, DataPersister.instance._log.nextOptionalVersionForDialog);
			});
		}

		[Fact]
		public void LocalNotifsScheduleFromTheTuningAndAWaitDeliversOne()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				GameStart.Wait(2f);
				// Registers for push, schedules the local notifications, moves the client clock by
				// -1 and saves; after the save at least one notification must be scheduled.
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
				// A wait just over a minute must see a delivery logged whose text mentions a
				// chest.
				GameStart.Wait(61f);
				Assert.Contains("chest", delivered);
			});
		}

		[Fact]
		public void ASpinSendsItsAdjustAndDeltaDnaEvents()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)"));
				Assert.True(GameStart.RunUntil(() => MachineReady(Prefabs.ThemeId), 60f));
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				// Both events are checked right after the tap, with no wait, so they must be
				// recorded as the spin starts.
				Assert.Contains(com.adjust.sdk.Adjust.TrackedEvents, e => e.eventToken == "ADJUST_TOKEN_SPIN1");
				Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "spin1");
			});
		}

		[Fact]
		public void ABigWinInShowdownAsksForAReviewAndFiveStarsPayTheGift()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				GameStart.Command("set level 5");
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)"));
				// Waits for a loaded machine with its buttons on and no intro, so that the next
				// Spin tap takes the replayed spin.
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance != null && SlotMachine.instance._themeLoaded && SlotMachine.instance._uiManagerSlotMachine._slotMachineButtonStatus && !SlotMachine.instance._introPlaying, 60f));
				// five wilds on the top line
				GameStart.Command("replay spin {'_paidSpin':true,'_winRatio':202,'_reelIndexes':[5,8,4,7,8]}");
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				// The big win brings up the review questionnaire as the current window; Yes closes
				// it and shows the star rating.
				Assert.True(GameStart.RunUntil(() => WindowManager.instance.GetCurrentWindow() is ReviewQuestionnaireScreen && WindowManager.instance.GetCurrentWindow()._isShown, 60f));
				Assert.True(GameStart.Tap("rate-us(Clone)/Root/Yes Button"));
				GameStart.Wait(1f);
				Assert.False(ReviewQuestionnaireScreen._showing);
				Assert.True(ReviewScreen.instance.Shown());
				double coins = (double)DataPersister.instance._data.numCoins;
				Assert.True(GameStart.Tap("rate-us(Clone)/Star Rating/Star 5"));
				Assert.True(GameStart.Tap("rate-us(Clone)/Star Rating/Submit Button"));
				// Five stars and Submit pay incentReviewCoinAmount from the tuning and record
				// score 5 along with the build date.
				Assert.Equal(coins + TuningDataManager._data.incentReviewCoinAmount, (double)DataPersister.instance._data.numCoins);
				Assert.Equal(5, DataPersister.instance._data.lastReviewScore);
				Assert.Equal(AppVersion.buildDateInt, DataPersister.instance._data.lastReviewAppVersion);
				Assert.True(GameStart.Tap("rate-us(Clone)/App Store Review/Review Button"));
				Assert.True(GameStart.Tap("rate-us(Clone)/App Store Review/Later Button"));
				// Review and Later in the store panel both take taps, and the screen is gone
				// within five seconds.
				Assert.True(GameStart.RunUntil(() => ReviewScreen.instance == null, 5f));
			});
		}

		[Fact]
		public void TheLobbysRatingScreenHasNoQuestionsAThrowingTapIsLoggedAndTheRewardIsShown()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Review Button"));
				Assert.True(GameStart.RunUntil(() => ReviewScreen.instance != null && ReviewScreen.instance.Shown(), 10f));
				// Opened from the lobby, the rating screen shows no Yes button.
				Assert.Null(GameObject.Find("rate-us(Clone)/Root/Yes Button"));
				// a tap whose handler throws (the questions' button outside its window) is logged and the run goes on
				string logged = null;
				Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) logged = text; };
				ReviewScreen.instance.GetComponent<ReviewQuestionnaireScreen>()._root.gameObject.SetActive(true);
				Assert.True(GameStart.Tap("rate-us(Clone)/Root/No Button"));
				// The exception's log text starts with its type name, and Tap still reports true.
				Assert.StartsWith("NullReferenceException", logged);
				Assert.True(GameStart.Tap("rate-us(Clone)/Star Rating/Star 5"));
				Assert.True(GameStart.Tap("rate-us(Clone)/Star Rating/Submit Button"));
				// The reward has shown once the displayed credits reach the saved coins.
				Assert.True(GameStart.RunUntil(() => CreditBalance.instanceTotalCredits._displayedCredits == (double)DataPersister.instance._data.numCoins, 5f));
			});
		}

		[Fact]
		public void TheFirstStartsGatesRefuseNoConsentNoAgeAndAnUnderAgeAnswer()
		{
			Fresh.Run(() =>
			{
				Assert.True(GameStart.Boot());
				// Boot succeeds, but the game is not loaded while the gates are up.
				Assert.False(GameStart.Loaded);
				Assert.True(GameStart.Tap("consent-gate-screen(Clone)/Root/Accept Button"));
				Assert.True(GameStart.Tap("consent-gate-screen(Clone)/Root/Accept Toggle"));
				Assert.True(GameStart.Tap("consent-gate-screen(Clone)/Root/Accept Button"));
				// The consent date is recorded once Accept is tapped with the toggle set.
				Assert.True(DataPersister.instance._log._dateStore.ContainsKey(ConsentGateScreen.DATE_STORE_KEY));
				Assert.True(GameStart.RunUntil(() => AgeGateScreen.instance != null && AgeGateScreen.instance._isShown, 5f));
				const string gate = "age-gate(Clone)/Root/";
				// OK with no digits shows the enter-your-age error; 8 shows the too-young error
				// and leaves seenAgeGateScreen false.
				Assert.True(GameStart.Tap(gate + "OK Button"));
				Assert.Equal("Please enter your age.", GameObject.Find(gate + "Error/Text").GetComponent<TextBoxProxy>().text);
				Assert.True(GameStart.Tap(gate + "Digit 8"));
				Assert.True(GameStart.Tap(gate + "OK Button"));
				Assert.Equal("Sorry, you are too young to play.", GameObject.Find(gate + "Error/Text").GetComponent<TextBoxProxy>().text);
				Assert.False(DataPersister.instance._log.seenAgeGateScreen);
				// Digits 2 and 5 then pass the gate and let the game load.
				Assert.True(GameStart.Tap(gate + "Digit 2"));
				Assert.True(GameStart.Tap(gate + "Digit 5"));
				Assert.True(GameStart.Tap(gate + "OK Button"));
				Assert.True(GameStart.RunUntil(() => GameStart.Loaded, 30f));
				Assert.True(DataPersister.instance._log.seenAgeGateScreen);
				// the gate keeps the first under-age answer
				Assert.Equal(8, DataPersister.instance._data.age);
			});
		}

		[Fact]
		public void EmailSignUpRefusesAnInvalidAddressAndPaysForAValidOne()
		{
			Fresh.Run(() =>
			{
				OpenEmailSignup();
				double coins = (double)DataPersister.instance._data.numCoins;
				// The first address leaves the tooltip open and no subscription; typing the second
				// over it subscribes and pays coins.
				Assert.True(GameStart.Type(screen + "Email Input", "player@example"));
				Assert.True(GameStart.Tap(screen + "Agree Toggle"));
				Assert.True(GameStart.Tap(screen + "Subscribe Button"));
				Assert.True(GameObject.Find(screen + "Email Tooltip").GetComponent<Tooltip>()._isOpen);
				Assert.False(UserTrackingData._instance.subscribedToEmail);
				Assert.True(GameStart.Type(screen + "Email Input", "player@example.com"));
				Assert.True(GameStart.Tap(screen + "Subscribe Button"));
				Assert.True(UserTrackingData._instance.subscribedToEmail);
				Assert.True((double)DataPersister.instance._data.numCoins > coins);
			});
		}

		const string screen = "email-signup-screen(Clone)/Root/";

		static void OpenEmailSignup()
		{
			Assert.True(BootPastGates());
			FirstSession.ToLobby();
			GameStart.Wait(2f);
			Assert.True(GameStart.Tap("top-bar(Clone)/Menu Button"));
			Assert.True(GameStart.RunUntil(() => Sidebar.instance != null && Sidebar.instance._isShown, 5f));
			Assert.True(GameStart.Tap("global-sidebar(Clone)/Root/Email Button"));
			Assert.True(GameStart.Tap("global-sidebar(Clone)/Root/Close Button"));
			Assert.True(GameStart.RunUntil(() => WindowManager.instance.GetCurrentWindow() is EmailSignupScreen && WindowManager.instance.GetCurrentWindow()._isShown, 5f));
		}

		[Fact]
		public void TheEmailScreensFacebookButtonReachesTheSignInWhichAnswersCancelled()
		{
			Fresh.Run(() =>
			{
				OpenEmailSignup();
				string failed = null;
				bool blocked = false;
				Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("Facebook: OnLoginFailed")) failed = text; };
				// The callback records each block change, so blocked is true right after the tap
				// and false again once the sign-in fails.
				WindowManager.instance.AddWindowBlockChangedCallback(b => blocked = b);
				Assert.True(GameStart.Tap(screen + "Facebook Button"));
				Assert.True(blocked);
				// The sign-in's failure is seen through its log line, and the player stays logged
				// out.
				Assert.True(GameStart.RunUntil(() => failed != null && !blocked, 5f));
				Assert.False(SocialNetworkFacebook._loggedIn);
			});
		}

		[Fact]
		public void ChangeServerTimeMovesTheGameClockAndThePromosTimesUntilResetTimes()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				// Both are in hours: the server clock's lead over the real UTC clock, and the time
				// left on the promo whose id is sale.
				System.Func<double> serverHours = () => (ServerTimeManager.instance.GetServerTimeUtcNow() - System.DateTime.UtcNow).TotalHours;
				System.Func<double> saleHoursLeft = () => (System.Array.Find(PromoManager.GetAllPromos(), p => p._id == "sale")._endDateUTC - ServerTimeManager.instance.GetServerTimeUtcNow()).TotalHours;
				Assert.True(GameStart.RunUntil(() => PromoManager.GetAllPromos() != null, 30f));
				GameStart.Command("change server time 2");
				// Worked numbers: the sale ends 46 hours after the real clock, so a 2-hour lead
				// leaves 44; reset times takes the lead back to zero and the time left back to 46.
				// The 0.01-hour tolerance is 36 seconds.
				Assert.True(GameStart.RunUntil(() => System.Math.Abs(serverHours() - 2) < 0.01 && System.Math.Abs(saleHoursLeft() - 44) < 0.01, 30f));
				GameStart.Command("reset times");
				Assert.True(GameStart.RunUntil(() => System.Math.Abs(serverHours()) < 0.01 && System.Math.Abs(saleHoursLeft() - 46) < 0.01, 30f));
			});
		}
	}
}
