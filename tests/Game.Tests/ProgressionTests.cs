/*
 * Walks the player's progression through the lobby and the first machines: quests completed by
 * spinning and the levels they grant, locked machine tiles with and without keys, the free max bet
 * quest, daily and weekly challenges, and a timed event quest map. PastTutorials brings each
 * scenario past the first session's tutorials, while ReadyToSpin, NextSmallWin,
 * SpinsTests.NextPlainSpin and SpinOnce choose the dealt spin and wait between taps so each payout
 * can be summed in advance. Balances are checked against the persisted data with bet, payout and
 * reward added by hand. One scenario runs Fresh.Run twice, handing its saved data to the second
 * run through environment variables and a directory move.
 */
using Example;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Quests, levels and machine unlocks, daily challenges and timed event quests, through the start.
	/// </summary>
	public class ProgressionTests : TestEngine
	{
		const string Spin = "Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button";
		const string FrontierCard = "Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)/Art/lobbycard-Frontier(Clone)";

		/// <summary>
		/// GameObject.Find finds only active objects, so a hidden window or button counts as absent
		/// here.
		/// </summary>
		static bool Active(string path)
		{
			return GameObject.Find(path) != null;
		}

		/// <summary>Boots past a first session's tutorials as the boot test does: into the first machine, or back in the lobby.</summary>
		static void PastTutorials(bool toLobby)
		{
			Assert.True(BootPastGates());
			Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<FtueLobbyTutorial>() != null, 30f));
			// The lobby tutorial is played until the machine tutorial appears; the tap on the back
			// click block then dismisses that tutorial's window.
			FirstSession.LobbyTutorial(0);
			Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<FtueSlotMachineTutorial>() != null, 60f));
			GameStart.Wait(1f);
			Assert.True(GameStart.Tap("Canvas/Window Manager/Back Click Block"));
			Assert.True(GameStart.RunUntil(() => SlotMachine.instance._themeLoaded && !WindowManager.instance.IsShowingWindow(), 30f));
			// Callers that want the machine stop here, with the theme loaded but not necessarily
			// ready to spin.
			if (!toLobby)
				return;
			// The back button is tapped only once the machine accepts input; the lobby counts as
			// reached when the state is Lobby, no transition runs and no window shows.
			Assert.True(GameStart.RunUntil(() => ReadyToSpin(SlotMachine.instance), 30f));
			Assert.True(GameStart.Tap("Root/top-bar(Clone)/Back Button"));
			Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !UiManager.instance._inStateTransition && !WindowManager.instance.IsShowingWindow(), 30f));
		}

		/// <summary>
		/// Polled inside RunUntil, so each poll may also close the dice game window; it returns
		/// true once the spin button is enabled, no intro plays and the back-to-lobby loading is
		/// not showing.
		/// </summary>
		static bool ReadyToSpin(SlotMachine machine)
		{
			// paid bets of 10,000 win a roll of the dice game, whose window a player closes
			if (Active("DiceGameDiceWindow-PiratesBooty(Clone)") && WindowManager.instance.GetCurrentWindow() is DiceGameDiceWindow && WindowManager.instance.GetCurrentWindow()._isShown)
				GameStart.Tap("Canvas/Window Manager/Back Click Block");
			return machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._introPlaying && !UiManager.instance.IsShowingBackToLobbyLoading();
		}

		/// <summary>Taps the top bar's Options and Menu buttons: each opens its window, which its close button closes.</summary>
		static void OptionsAndMenuOpen()
		{
			// Each pair holds a top bar button's name and the close button path of the window it
			// opens; the name also labels the assertion if that window never appears.
			foreach (string[] button in new[] { new[] { "Options Button", "options(Clone)/Root/Close Button" }, new[] { "Menu Button", "global-sidebar(Clone)/Root/Close Button" } })
			{
				Assert.True(GameStart.Tap("Root/top-bar(Clone)/" + button[0]));
				Assert.True(GameStart.RunUntil(() => Active(button[1]), 10f), button[0]);
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap(button[1]));
				Assert.True(GameStart.RunUntil(() => !WindowManager.instance.IsShowingWindow(), 10f));
			}
		}

		[Fact]
		public void SpinsCompleteTwoQuestsWhoseRewardWindowPaysAndStartsTheNext()
		{
			Fresh.Run(() =>
			{
				// Both variables point at a sibling of the data path ending in -device; the second
				// run reads GAME_TEST_DEVICE back to find that directory.
				System.Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", _dataPath + "-device");
				System.Environment.SetEnvironmentVariable("GAME_TEST_DEVICE", _dataPath + "-device");
				PastTutorials(false);
				SlotMachine machine = SlotMachine.instance;
				PersistedData pd = DataPersister.instance._data;
				Assert.True(GameStart.RunUntil(() => ReadyToSpin(machine), 30f));
				// Max Bet is set once before the loop, so every spin stakes the same and quest
				// progress grows by the last bet.
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Max Bet"));
				for (int level = 1; level <= 2; level++)
				{
					Quest quest = QuestManager.instance.GetCurrentQuest();
					Assert.Equal(level, quest._level);
					double expected = 0;
					double gems = (double)pd.numGems;
					// Spins go on until the reward screen appears, at most 50; expected is reset
					// before each spin, so after the loop it holds the balance from before the
					// spin that finished the quest.
					for (int spins = 0; !Active("quest-reward-screen(Clone)"); spins++)
					{
						Assert.True(spins < 50, "the quest is not done after 50 spins");
						Assert.True(GameStart.RunUntil(() => ReadyToSpin(machine), 30f));
						double progress = quest._progress;
						expected = (double)pd.numCoins;
						SpinsTests.NextPlainSpin();
						Assert.True(GameStart.Tap(Spin));
						Assert.Equal(SlotMachine.State.Spinning, machine._state);
						Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle || Active("quest-reward-screen(Clone)"), 60f));
						// Progress rises by the bet and is capped at the quantity: progress 900 of
						// 1000 with a bet of 250 must read 1000.
						Assert.Equal(System.Math.Min(progress + (double)machine._model._lastBetAmount, quest._quantity), quest._progress);
					}
					// The finishing spin's payout minus its bet plus the quest's coin winnings:
					// 50,000 + 0 − 250 + 5000 = 54,750.
					expected += machine._model._currentSpinResultSummary._totalPayout - (double)machine._model._lastBetAmount + quest.GetCoinWinnings();
					Assert.True(GameStart.RunUntil(() => Active("quest-reward-screen(Clone)/Root/Tap To Continue"), 30f));
					Assert.Equal(expected, (double)pd.numCoins);
					Assert.Equal(gems + quest.GetGemWinnings(), (double)pd.numGems);
					// levels come from quests alone: spins add no experience
					Assert.Equal(level + 1, (int)pd.xpLevel);
					Assert.Equal(0, (double)pd.xpAmount);

					// The chest leads to the quest overview, whose overlay closes it; the next
					// quest's level and an idle machine mark the hand-over before the quest bar's
					// text is checked.
					Assert.True(GameStart.Tap("quest-reward-screen(Clone)/Root/Chest Button"));
					Assert.True(GameStart.RunUntil(() => Active("quest-overview-screen(Clone)/Root/Overlay Button"), 30f));
					Assert.True(GameStart.Tap("quest-overview-screen(Clone)/Root/Overlay Button"));
					Assert.True(GameStart.RunUntil(() => QuestManager.instance.GetCurrentQuest()._level == level + 1 && machine._state == SlotMachine.State.Idle, 30f));
					Assert.Equal((level + 1).ToString(), QuestBar.instance._levelText.text);
				}
				Assert.True(GameStart.RunUntil(() => ReadyToSpin(machine) && !WindowManager.instance.IsShowingWindow(), 30f));
				// Options and Menu are checked once in the machine and again after the return to
				// the lobby.
				OptionsAndMenuOpen();
				Assert.True(GameStart.Tap("Root/top-bar(Clone)/Back Button"));
				// the quests' VIP points show the lobby's VIP pop-up first
				Assert.True(GameStart.RunUntil(() => Active("vip-pop-up(Clone)/Close Button"), 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("vip-pop-up(Clone)/Close Button"));
				Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !UiManager.instance._inStateTransition && !WindowManager.instance.IsShowingWindow(), 30f));
				OptionsAndMenuOpen();
				// Two quests started at level 1 end at level 3.
				Assert.Equal(3, (int)pd.xpLevel);
			});
			// Second run on the data the first one saved: the -device directory is moved under
			// _dataPath as device, and the persistent data path is pointed at it before boot.
			Fresh.Run(() =>
			{
				string device = System.Environment.GetEnvironmentVariable("GAME_TEST_DEVICE");
				System.IO.Directory.Move(device, System.IO.Path.Combine(_dataPath, "device"));
				System.Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", System.IO.Path.Combine(_dataPath, "device"));
				Assert.True(BootPastGates());
				PersistedData pd = DataPersister.instance._data;
				Assert.Equal(3, (int)pd.xpLevel);
				Assert.True((double)pd.numGems > 0);
				// The gem text must show the persisted gems formatted with N0 in the current
				// culture, e.g. 12345 as 12,345 with comma separators.
				Assert.True(GameStart.RunUntil(() => GameObject.Find("Root/top-bar(Clone)/Gems/Text").GetComponent<TextBoxProxy>().text == ((double)pd.numGems).ToString("N0"), 10f));
			});
		}

		[Fact]
		public void ALockedTileOffersTheUnlockAndALevelUpUnlocksItsMachine()
		{
			Fresh.Run(() =>
			{
				PastTutorials(true);
				PersistedData pd = DataPersister.instance._data;
				GameStart.Command("set level abc");
				GameStart.Wait(1f);
				// A non-numeric level argument must leave the level at 1.
				Assert.Equal(1, (int)pd.xpLevel);

				// Two keys are written straight into the persisted data, so the tile opens the key
				// window on its Unlocked panel with a count of 2.
				pd.keys = 2;
				Assert.True(GameStart.Tap(FrontierCard));
				Assert.True(GameStart.RunUntil(() => Active("key-manager-window(Clone)/Panel/Unlocked/Unlock Button"), 10f));
				Assert.Equal("2", KeyManagerWindow.instance._keyCountText.text);
				Assert.True(GameStart.Tap("key-manager-window(Clone)/Panel/Close Button"));
				Assert.True(GameStart.RunUntil(() => KeyManagerWindow.instance == null, 10f));
				// Closing the window without unlocking must keep the machine out of
				// unlockedMachines.
				Assert.DoesNotContain(Prefabs.LockedThemeId, pd.unlockedMachines);

				// Reaching level 3 by command unlocks the machine on its own, moves the current
				// quest to level 3 and leaves xpAmount at 0.
				GameStart.Command("set level 3");
				GameStart.Wait(1f);
				Assert.Equal(3, (int)pd.xpLevel);
				Assert.Equal(0, (double)pd.xpAmount);
				Assert.Contains(Prefabs.LockedThemeId, pd.unlockedMachines);
				Assert.Equal(3, QuestManager.instance.GetCurrentQuest()._level);

				Assert.True(GameStart.Tap(FrontierCard));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance._themeLoaded && SlotMachine.instance._themeId == Prefabs.LockedThemeId, 60f));
				// Entering the machine after the level-up leaves both keys in place.
				Assert.Equal(2, pd.keys);
			});
		}

		[Fact]
		public void ALockedTileWithoutKeysOffersTheUnlockPurchase()
		{
			Fresh.Run(() =>
			{
				PastTutorials(true);
				PersistedData pd = DataPersister.instance._data;
				// With no keys the tile opens the Locked panel, whose buy button shows the price
				// text and whose tap must turn the window's spinner on.
				pd.keys = 0;
				Assert.True(GameStart.Tap(FrontierCard));
				Assert.True(GameStart.RunUntil(() => Active("key-manager-window(Clone)/Panel/Locked/Buy Button"), 10f));
				KeyManagerWindow window = KeyManagerWindow.instance;
				Assert.Equal("Unlock for $1.99", window._unlockButtonText.text);
				Assert.True(GameStart.Tap("key-manager-window(Clone)/Panel/Locked/Buy Button"));
				Assert.True(window._spinner.activeSelf);
			});
		}

		[Fact]
		public void TheLevel7FreeMaxBetSpinsFreeAtMaxBetCountsItsWinsUpAndTheMachineGoesOn()
		{
			Fresh.Run(() =>
			{
				PastTutorials(true);
				PersistedData pd = DataPersister.instance._data;
				GameStart.Command("set level 7");
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)/Art/lobbycard-" + Prefabs.ThemeId + "(Clone)"));
				Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<FtueSlotMachineTutorial>() != null, 60f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Canvas/Window Manager/Back Click Block"));
				// At level 7 the machine's tutorial is followed by the timed quest start screen,
				// whose Continue button starts the free max bet quest checked below.
				Assert.True(GameStart.RunUntil(() => WindowManager.instance.GetCurrentWindow() is TimedQuestStartScreen && WindowManager.instance.GetCurrentWindow()._isShown, 30f));
				Assert.True(GameStart.Tap("timed-quest-start-screen(Clone)/Root/Continue Button"));
				SlotMachine machine = SlotMachine.instance;
				Quest quest = QuestManager.instance.GetCurrentQuest();
				Assert.Equal(Quest.Type.FreeMaxBet, quest._type);
				double coins = (double)pd.numCoins;
				for (int spins = 0; !Active("free-max-bet-count-up-screen(Clone)"); spins++)
				{
					Assert.True(spins < 50, "the free max bet quest is not done after 50 spins");
					// The wait also ends on the count-up screen; if that screen took over, the
					// machine is not ready and the loop breaks instead of tapping.
					Assert.True(GameStart.RunUntil(() => ReadyToSpin(machine) || Active("free-max-bet-count-up-screen(Clone)"), 30f));
					if (!ReadyToSpin(machine))
						break;
					// A small win keeps every spin free of features, so the balance after the
					// quest is the start plus the wins and the reward.
					NextSmallWin();
					Assert.True(GameStart.Tap(Spin));
					// Every spin in this quest plays at the last entry of _betAmounts, whatever
					// bet was set before.
					Assert.Equal(machine._model._betAmounts[machine._model._betAmounts.Length - 1], (double)machine._model._lastBetAmount);
					Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle || Active("free-max-bet-count-up-screen(Clone)"), 60f));
				}
				Assert.True(GameStart.RunUntil(() => Active("free-max-bet-count-up-screen(Clone)/Root/Screen Button"), 30f));
				Assert.True(quest._coinsWonDuringQuest > 0);
				// The spins cost nothing: 100,000 + 3000 won during the quest + 10,000 of quest
				// winnings = 113,000.
				Assert.Equal(coins + quest._coinsWonDuringQuest + quest.GetCoinWinnings(), (double)pd.numCoins);
				FreeMaxBetCountUpScreen countUp = Object.FindObjectOfType<FreeMaxBetCountUpScreen>();
				// Tapping the screen skips the count-up, which must then show the whole quest
				// winnings within 0.1.
				Assert.True(GameStart.Tap("free-max-bet-count-up-screen(Clone)/Root/Screen Button"));
				GameStart.Wait(0.1f);
				Assert.Equal(quest._coinsWonDuringQuest, countUp._countUp._displayedCredits);

				Assert.True(GameStart.RunUntil(() => Active("quest-reward-screen(Clone)/Root/Tap To Continue"), 30f));
				Assert.Equal(8, (int)pd.xpLevel);
				Assert.True(GameStart.Tap("quest-reward-screen(Clone)/Root/Chest Button"));
				// level 8 holds a mystery gift, offered as the level is reached
				Assert.True(GameStart.RunUntil(() => Active("mystery-gift-window(Clone)/Collect/Collect Button"), 30f));
				GameStart.Wait(1f);
				coins = (double)pd.numCoins;
				Assert.True(GameStart.Tap("mystery-gift-window(Clone)/Collect/Collect Button"));
				// The gift's coins reach the balance at the tap itself, with no wait in between.
				Assert.Equal(coins + (double)MysteryGiftModel._currentGift.coins, (double)pd.numCoins);
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && !WindowManager.instance.IsShowingWindow() && ReadyToSpin(machine), 30f));
				coins = (double)pd.numCoins;
				NextSmallWin();
				Assert.True(GameStart.Tap(Spin));
				Assert.Equal(SlotMachine.State.Spinning, machine._state);
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle, 60f));
				// Back at a normal bet, each spin again takes its stake and adds its payout.
				Assert.Equal(coins - (double)machine._model._lastBetAmount + machine._model._currentSpinResultSummary._totalPayout, (double)pd.numCoins);
			});
		}

		/// <summary>Makes the next dealt spin that starts no feature and wins under five times the bet the one played next.</summary>
		static void NextSmallWin()
		{
			// The search starts after the current dealt spin, or at 0 when none is current, and
			// skips tagged spins and those whose win ratio is not strictly between 0 and 5: from
			// index 7, with 8 tagged and 9 at ratio 2, index 9 is set.
			ServerSpin current = ServerSpinsManager.GetCurrentSpin();
			int index = current == null ? 0 : current._idx + 1;
			while (ServerSpinsManager.GetSpinAtIndex(index)._specialSpinTag != ServerSpin.SpecialSpinTag.None || !(ServerSpinsManager.GetSpinAtIndex(index)._winRatio > 0 && ServerSpinsManager.GetSpinAtIndex(index)._winRatio < 5))
				index++;
			ServerSpinsManager.SetIndex(index);
		}

		/// <summary>Taps spin; the level's quest reward is collected and its next quest started on the way.</summary>
		static void SpinOnce(SlotMachine machine)
		{
			Assert.True(GameStart.RunUntil(() => ReadyToSpin(machine), 30f));
			SpinsTests.NextPlainSpin();
			Assert.True(GameStart.Tap(Spin));
			Assert.Equal(SlotMachine.State.Spinning, machine._state);
			// The wait ends on idle or on the reward screen; at idle the spin is done, otherwise
			// the chest and the overview are tapped through so the next spin again finds the
			// machine idle.
			Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle || Active("quest-reward-screen(Clone)/Root/Tap To Continue"), 60f));
			if (machine._state == SlotMachine.State.Idle)
				return;
			Assert.True(GameStart.Tap("quest-reward-screen(Clone)/Root/Chest Button"));
			Assert.True(GameStart.RunUntil(() => Active("quest-overview-screen(Clone)/Root/Overlay Button"), 30f));
			Assert.True(GameStart.Tap("quest-overview-screen(Clone)/Root/Overlay Button"));
			Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle, 30f));
		}

		[Fact]
		public void SpinsFinishADailyChallengeThatTheWindowPaysAndWeeklyPointsPayTheWeeklyReward()
		{
			Fresh.Run(() =>
			{
				PastTutorials(false);
				PersistedData pd = DataPersister.instance._data;
				Quest challenge = DailyChallengeManager._currentQuest;
				Assert.Equal(Quest.Type.SpinX, challenge._type);
				// SpinOnce repeats until the challenge pop-up shows in the top bar, at most 50
				// times, closing any quest reward screens met on the way.
				for (int spins = 0; !Active("top-bar(Clone)/daily-challenge-popup(Clone)"); spins++)
				{
					Assert.True(spins < 50, "the daily challenge is not done after 50 spins");
					SpinOnce(SlotMachine.instance);
				}
				Assert.Equal(challenge._quantity, pd._dailyChallengeProgress["SpinX"]);

				Assert.True(GameStart.Tap("top-bar(Clone)/daily-challenge-popup(Clone)/Root/Open Button"));
				Assert.True(GameStart.RunUntil(() => Active("daily-challenge-window(Clone)/Root/Challenge 1/Collect Button"), 10f));
				double coins = (double)pd.numCoins;
				Assert.True(GameStart.Tap("daily-challenge-window(Clone)/Root/Challenge 1/Collect Button"));
				// Collecting pays the challenge's coin reward, sets the weekly points to its
				// points reward and makes BetX the next challenge.
				Assert.Equal(coins + challenge._dcCoinReward, (double)pd.numCoins);
				Assert.Equal((int)challenge._dcPtsReward, (int)pd.wcp);
				Assert.Equal(Quest.Type.BetX, DailyChallengeManager._currentQuest._type);

				// With the weekly points set to 300, the weekly collect adds WeeklyMinorReward's
				// coins on top of the daily reward and leaves wcpc at 300.
				GameStart.Command("set weekly challenge points 300 0");
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("daily-challenge-window(Clone)/Root/Weekly/Collect Button"));
				Assert.Equal(coins + challenge._dcCoinReward + DailyChallengeManager._questDict[Quest.Type.WeeklyMinorReward]._dcCoinReward, (double)pd.numCoins);
				Assert.Equal(300, (int)pd.wcpc);
			});
		}

		[Fact]
		public void ATimedEventQuestStartsFromItsPromoAndItsMapPaysTheFinishedLevel()
		{
			Fresh.Run(() =>
			{
				// Prefix of the gold-rush promo's first map; the nodes and treasures tapped below
				// hang under its background.
				const string Map = "TimedEventQuestEnterPromo-gold-rush(Clone)/Root/Map Root/Map 1/Background/";
				PastTutorials(true);
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-promo-tile(Clone)"));
				Assert.True(GameStart.RunUntil(() => Active("TimedEventQuestEnterPromo-gold-rush(Clone)/Root/Promo/Incomplete/Enter Button"), 60f));
				Assert.True(GameStart.Tap("TimedEventQuestEnterPromo-gold-rush(Clone)/Root/Promo/Incomplete/Enter Button"));
				Assert.True(GameStart.Tap(Map + "Node 1/timed-event-quest-node(Clone)/Button"));
				Assert.True(GameStart.RunUntil(() => Active("TimedEventQuestDialog-gold-rush(Clone)/Root/Button"), 10f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("TimedEventQuestDialog-gold-rush(Clone)/Root/Button"));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance._themeLoaded && SlotMachine.instance._themeId == Prefabs.ThemeId, 60f));
				Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<FtueSlotMachineTutorial>() != null, 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Canvas/Window Manager/Back Click Block"));
				Assert.True(GameStart.RunUntil(() => !WindowManager.instance.IsShowingWindow(), 30f));
				TimedEventQuestsManager manager = TimedEventQuestsManager.instance;
				// Entering through the node starts two quests; the first counts spins, as one
				// SpinOnce brings its progress to 1.
				Assert.Equal(2, manager._currentQuests.Count);

				Quest spins = manager._currentQuests[0];
				SpinOnce(SlotMachine.instance);
				Assert.Equal(1, spins._progress);
				// Both quests are completed by command, so the next spin ends the level and shows
				// the dialog.
				GameStart.Command("complete tq 0");
				GameStart.Command("complete tq 1");
				GameStart.Wait(1f);
				Assert.True(manager.AreCurrentQuestsComplete());
				PersistedData pd = DataPersister.instance._data;
				Assert.True(GameStart.RunUntil(() => ReadyToSpin(SlotMachine.instance), 30f));
				double coins = (double)pd.numCoins;
				SpinsTests.NextPlainSpin();
				Assert.True(GameStart.Tap(Spin));
				Assert.Equal(SlotMachine.State.Spinning, SlotMachine.instance._state);
				Assert.True(GameStart.RunUntil(() => Active("TimedEventQuestDialog-gold-rush(Clone)/Root/Button"), 60f));
				// The spin's payout minus its bet is folded into the baseline, and the first
				// quest's reward is read before the dialog closes; the treasure tap must then add
				// exactly that reward.
				coins += SlotMachine.instance._model._currentSpinResultSummary._totalPayout - (double)SlotMachine.instance._model._lastBetAmount;
				double reward = spins._timedEventCoinReward;
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("TimedEventQuestDialog-gold-rush(Clone)/Root/Button"));

				Assert.True(GameStart.RunUntil(() => Active(Map + "Treasure 1/timed-event-quest-treasure(Clone)/Button"), 60f));
				GameStart.Wait(3f);
				Assert.True(GameStart.Tap(Map + "Treasure 1/timed-event-quest-treasure(Clone)/Button"));
				Assert.Equal(coins + reward, (double)pd.numCoins);
				// Collecting the treasure sets the event level to 1 and starts a new first quest
				// of type WinTimes.
				Assert.Equal(1, pd.timedEventQuestLevel[Prefabs.TimedEventId]);
				Assert.Equal(Quest.Type.WinTimes, manager._currentQuests[0]._type);
			});
		}
	}
}
