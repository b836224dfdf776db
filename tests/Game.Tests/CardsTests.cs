/*
 * Drives the game from boot to level 10, where cards and chests unlock, and checks the card and
 * hero systems end to end. Trophy cards arrive from console commands and from the first spin, and
 * a completed trophy pays into both the saved coins and the balance view. Hero chests come from a
 * forced spin chest, the free chest and a finished quest, and are opened from the heroes window. A
 * chest-funded supply run is timed forward, and its wheel pays out. A forced big win earns a
 * mastery star that the machine's panel and the stars window show.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Trophy cards and hero chests through the start.
	/// </summary>
	public class CardsTests : TestEngine
	{
		const string Spin = "Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button";

		/// <summary>
		/// Boot, first session to the lobby, level 10, then the first lobby tile; the level is set
		/// while in the lobby, where SetLevel10 waits for no window to show.
		/// </summary>
		static void EnterMachineAtLevel10()
		{
			Assert.True(BootPastGates());
			FirstSession.ToLobby();
			SetLevel10();
			EnterMachine();
		}

		/// <summary>The level that unlocks cards and chests (no mystery gift at it).</summary>
		static void SetLevel10()
		{
			GameStart.Command("set level 10");
			GameStart.Wait(2f);
			// The lobby with no window showing must be back before the level is read and before
			// any later tap lands.
			Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !WindowManager.instance.IsShowingWindow(), 30f));
			Assert.Equal(10, (int)DataPersister.instance._data.xpLevel);
		}

		static void EnterMachine()
		{
			// Taps the first lobby tile and waits until the machine for Prefabs.ThemeId is ready,
			// which every spin below needs.
			Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)"));
			Assert.True(GameStart.RunUntil(() => MachineReady(Prefabs.ThemeId), 60f));
		}

		[Fact]
		public void TheConsoleAndASpinGiveCardsAndACompletedTrophyPaysIntoTheBalance()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				SetLevel10();
				// every card of trophy 1 but card 1, then card 1: the window shows the cards, then the trophy
				GameStart.Command("give partial trophies 1");
				Assert.True(GameStart.RunUntil(() => GameObject.Find("trophy-card-grant-window(Clone)/Root/Card Panel/Buttons/Continue Button") != null, 30f));
				Assert.Equal(2, GameObject.Find("trophy-card-grant-window(Clone)/Root/Card Panel/Cards").GetComponentsInChildren<CollectableCardPrefab>().Length);
				GameStart.Wait(3f);
				Assert.True(GameStart.Tap("trophy-card-grant-window(Clone)/Root/Card Panel/Buttons/Continue Button"));
				Assert.True(GameStart.RunUntil(() => !WindowManager.instance.IsShowingWindow(), 30f));
				// Coins are read only once the first grant window is gone, so the trophy's payout
				// is the only change measured below.
				double coins = (double)DataPersister.instance._data.numCoins;
				GameStart.Command("give cards 1");
				Assert.True(GameStart.RunUntil(() => GameObject.Find("trophy-card-grant-window(Clone)") != null, 30f));
				GameStart.Wait(3f);
				Assert.True(GameStart.Tap("trophy-card-grant-window(Clone)/Root/Card Panel/Buttons/Continue Button"));
				GameStart.Wait(2f);
				// The second Continue moves the same window from its card panel to its trophy
				// panel, which names the completed trophy.
				Assert.Equal("Lawman", GameObject.Find("trophy-card-grant-window(Clone)/Root/Trophy Panel/Name").GetComponent<TextBoxProxy>().text);
				Assert.True(GameStart.Tap("trophy-card-grant-window(Clone)/Root/Trophy Panel/Continue Button"));
				// Waiting for the balance to stop updating as well as for the window to close lets
				// the count-up finish before both sums are compared.
				Assert.True(GameStart.RunUntil(() => !WindowManager.instance.IsShowingWindow() && !CreditBalance.instanceTotalCredits._uiIsUpdating, 30f));
				// The completed trophy adds exactly 50000 coins, and the balance's actual credits
				// must then match the saved coins.
				Assert.Equal(coins + 50000, (double)DataPersister.instance._data.numCoins);
				Assert.Equal((double)DataPersister.instance._data.numCoins, (double)CreditBalance.instanceTotalCredits._actualCredits);

				// the first spin past the unlock level gives the tutorial cards
				EnterMachine();
				Assert.True(GameStart.Tap(Spin));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("trophy-card-tutorial(Clone)/Root/Close Button") != null, 60f));
				// The count is taken once the tutorial's close button exists and includes the
				// trophy-1 cards given above, hence at least six.
				Assert.True(DataPersister.instance._data._collectedCards.Count >= 6);
			});
		}

		[Fact]
		public void ASpinEarnsAChestThatTheHeroWindowOpensIntoAHero()
		{
			Fresh.Run(() =>
			{
				EnterMachineAtLevel10();
				// what the debug button "Force Random Spin Chest" sets
				HeroCollectDataCollector.instance._tuningObject._forceRandomSpinChest = true;
				SpinsTests.NextPlainSpin();
				Assert.True(GameStart.Tap(Spin));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("trophy-card-tutorial(Clone)/Root/Close Button") != null, 60f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("trophy-card-tutorial(Clone)/Root/Close Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("hero-chest-grant-window(Clone)/Root/Continue Button") != null, 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("hero-chest-grant-window(Clone)/Root/Continue Button"));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance._state == SlotMachine.State.Idle && !WindowManager.instance.IsShowingWindow(), 60f));
				int chests;
				HeroCollectPersistedData pd = HeroCollectDataCollector.instance._pdObject;
				// HasChestsAvailable must be true here, which lets the loop below stop at the
				// first chest type, from Silver upward, with a nonzero count.
				Assert.True(pd.HasChestsAvailable(out chests, false, false));
				ChestType type = ChestType.Silver;
				while (pd.GetChestCount(type) == 0)
					type++;

				Assert.True(GameStart.Tap("bottom-bar(Clone)/Heroes Button"));
				// The chest's button in the heroes window is named after the enum value, so its
				// path is built from type.
				Assert.True(GameStart.RunUntil(() => GameObject.Find("collectable-card-window(Clone)/Root/Chests/" + type) != null, 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("collectable-card-window(Clone)/Root/Chests/" + type));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("collect-chest-window(Clone)/Root/Close Button") != null, 30f));
				// Opening the chest takes its count to zero and leaves at least one hero in the
				// saved data.
				Assert.Equal(0, pd.GetChestCount(type));
				Assert.NotEmpty(DataPersister.instance._data.heroCollectData);
				Assert.True(GameStart.Tap("collect-chest-window(Clone)/Root/Close Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("collect-chest-window(Clone)") == null, 30f));
			});
		}
	

		[Fact]
		public void ASupplyRunPaysItsWheelIntoTheBalance()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				SetLevel10();
				// the free chest's fuel pays for a small run
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Heroes Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("collectable-card-window(Clone)/Root/Free Chest") != null, 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("collectable-card-window(Clone)/Root/Free Chest"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("hero-chest-grant-window(Clone)/Root/Continue Button") != null, 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("hero-chest-grant-window(Clone)/Root/Continue Button"));
				GameStart.Wait(2f);
				// Finds the first chest type, from Silver upward, that the free chest added.
				ChestType type = ChestType.Silver;
				while (HeroCollectDataCollector.instance._pdObject.GetChestCount(type) == 0)
					type++;
				Assert.True(GameStart.Tap("collectable-card-window(Clone)/Root/Chests/" + type));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("collect-chest-window(Clone)/Root/Close Button") != null, 30f));
				Assert.True(GameStart.Tap("collect-chest-window(Clone)/Root/Close Button"));
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("collectable-card-window(Clone)/Root/Supply Run/Slot 1"));
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("supply-run-window(Clone)/Root/Small/hero-supply-run-button(Clone)"));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("supply-run-window(Clone)/Root/Confirmation/Confirm Button"));
				// Confirming marks the first supply-run entry active at once, before any wait.
				Assert.True(DataPersister.instance._data._supplyRunDataList[0]._activeSupplyRun);
				Assert.True(GameStart.Tap("supply-run-window(Clone)/Root/Close Button"));
				GameStart.Wait(2f);

				// the run's hour passes; its slot opens the wheel
				double coins = (double)DataPersister.instance._data.numCoins;
				GameStart.Command("change client time 2");
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("collectable-card-window(Clone)/Root/Supply Run/Slot 1"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("supply-run-wheel(Clone)/Root/Spin Button") != null, 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("supply-run-wheel(Clone)/Root/Spin Button"));
				// By the time the reward's Collect button exists, the saved coins have gone up and
				// the run is no longer active; the balance view catches up afterwards.
				Assert.True(GameStart.RunUntil(() => GameObject.Find("supply-run-window(Clone)/Root/Reward/Collect Button") != null, 60f));
				Assert.True(DataPersister.instance._data.numCoins > coins);
				Assert.False(DataPersister.instance._data._supplyRunDataList[0]._activeSupplyRun);
				// the coins fly to the balance, which then shows what the model holds
				Assert.True(GameStart.RunUntil(() => (double)DataPersister.instance._data.numCoins == (double)CreditBalance.instanceTotalCredits._actualCredits, 10f));
				Assert.True(GameStart.Tap("supply-run-window(Clone)/Root/Reward/Collect Button"));
			});
		}
	

		[Fact]
		public void ABigWinEarnsAMasteryStarThatTheStarsWindowShows()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				EnterMachine();
				// The forced win both earns a star for this theme and shows the big win banner,
				// whose wait for input is checked before the star count.
				GameStart.Command("forcedwin nextspin");
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap(Spin));
				Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<BigWinText>()._isWaitingForInput, 60f));
				Assert.True(MasteryStarsModel.GetStarsInLevelForTheme(Prefabs.ThemeId) > 0);
				// the big win banner's taps end its count-up and close it; then the star shows
				for (int i = 0; i < 2; i++)
				{
					GameStart.Wait(3f);
					GameStart.Tap("big-texts(Clone)/Click Capture Canvas");
				}
				// The panel's slider text may read either word; the pattern accepts both.
				Assert.True(GameStart.RunUntil(() => System.Text.RegularExpressions.Regex.IsMatch(GameObject.Find("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Mastery Stars/Root/Slider/Text").GetComponent<TMPro.TextMeshProUGUI>().text, "Unlocked|Completed"), 60f));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance._state == SlotMachine.State.Idle && !WindowManager.instance.IsShowingWindow(), 60f));
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Mastery Stars/Root/Button"));
				// The stars window's path is built from the prefab name held in Prefabs.Footprint;
				// its win-record text shows that it opened.
				Assert.True(GameStart.RunUntil(() => GameObject.Find(Prefabs.Footprint.masteryStarsWindow + "(Clone)/Root/Win Record/Text") != null, 30f));
			});
		}
	

		[Fact]
		public void AFinishedQuestDropsAHeroChest()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				EnterMachine();
				int chests;
				// There is no chest before the quest, so the single chest asserted at the end
				// comes from it.
				Assert.False(HeroCollectDataCollector.instance._pdObject.HasChestsAvailable(out chests, false, false));
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Max Bet"));
				// Each pass waits for an idle machine with no window, deals a plain spin and taps;
				// the loop ends when the quest reward screen exists and fails after 50 spins.
				for (int spins = 0; GameObject.Find("quest-reward-screen(Clone)") == null; spins++)
				{
					Assert.True(spins < 50, "the quest is not done after 50 spins");
					Assert.True(GameStart.RunUntil(() => SlotMachine.instance._state == SlotMachine.State.Idle && !WindowManager.instance.IsShowingWindow(), 60f));
					SpinsTests.NextPlainSpin();
					Assert.True(GameStart.Tap(Spin));
					// Stops waiting at whichever comes first, idle or the reward screen, so the
					// loop check sees the screen as soon as it exists.
					Assert.True(GameStart.RunUntil(() => SlotMachine.instance._state == SlotMachine.State.Idle || GameObject.Find("quest-reward-screen(Clone)") != null, 60f));
				}
				Assert.True(HeroCollectDataCollector.instance._pdObject.HasChestsAvailable(out chests, false, false));
				Assert.Equal(1, chests);
			});
		}
	}
}
