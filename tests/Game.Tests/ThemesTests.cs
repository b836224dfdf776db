/*
 * Each theme data row is played end to end: the theme is entered from its lobby card at level 4,
 * one spin with forced stops is queued through the console and played with the spin button, and
 * the test waits until the machine is idle with no feature left. The persisted coins are then
 * checked against the coins before the spin and against the displayed balance. A switch on the
 * theme ends with a check of that mechanic's own state.
 */
using System;
using Example;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Each theme opens from its lobby tile, loads its mechanics and pays a console-forced spin
	/// (stops where its mechanic's symbols land), with what follows it (respins, a hero pick, free spins),
	/// the balance shown agreeing with the model's.
	/// </summary>
	public class ThemesTests : TestEngine
	{
		/// <summary>
		/// Holds the row's theme, spin fields and tap path joined by '|', which is how they reach
		/// the code run inside Fresh.Run.
		/// </summary>
		const string ThemeVariable = "THEMES_TEST_THEME";

		[Theory]
		[InlineData("AlteredBeast", "'_newlyLockedReel':8,'_reelIndexes':[0,0,0,0,0]", "")]
		[InlineData("Sonic", "'_reelIndexes':[0,0,0,0,0]", "")]
		[InlineData("Zeus", "'_reelIndexes':[0,0,0,0,0,0]", "")]
		[InlineData("Cymerio", "'_reelIndexes':[0,0,0,0,0,0]", "")]
		[InlineData("Hospital", "'_reelIndexes':[0,0,0,0,0],'_changedSymbols':[{'_reel':0,'_position':0},{'_reel':0,'_position':1},{'_reel':0,'_position':2},{'_reel':1,'_position':0},{'_reel':1,'_position':1},{'_reel':3,'_position':4}],'_reelShiftNewReelSymbols':[0,1,2],'_allSymbolTypeReplace':3", "")]
		[InlineData("Survivors", "'_reelIndexes':[1,1,9,5,9]", "")]
		[InlineData("Shinobi", "'_reelIndexes':[3,5,8,2,0]", "")]
		[InlineData("DragonsPearl", "'_reelIndexes':[0,0,0,0,0]", "")]
		[InlineData("SMB1", "'_reelIndexes':[0,0,0,5,2]", "smb1 hero select(Clone)/Monkeys/Monkey 2")]
		[InlineData("Buffalo", "'_reelIndexes':[0,0,0,0,0]", "")]
		[InlineData("KingArthur", "'_reelIndexes':[1,3,4]", "")]
		public void ThemeOpensFromItsTileAndPaysItsMechanicsSpin(string theme, string spin, string tap)
		{
			Environment.SetEnvironmentVariable(ThemeVariable, theme + "|" + spin + "|" + tap);
			Fresh.Run(() =>
			{
				// Splitting on '|' means none of the three values may contain '|'; for
				// "Sonic|'_reelIndexes':[0,0,0,0,0]|" the trailing separator gives a third, empty
				// part, so args[2] is "".
				string[] args = Environment.GetEnvironmentVariable(ThemeVariable).Split('|');
				EnterAtLevel4(args[0]);
				SlotMachine machine = SlotMachine.instance;
				// Every listed theme must register some custom mechanics on its model.
				Assert.NotNull(machine._model.GetCustomMechanics<CustomMechanics>());
				GameStart.Wait(2f);

				// A paid spin with win ratio 0, to which the row's own fields are appended; it is
				// queued before the tap so the spin button plays it.
				GameStart.Command("replay spin {'_paidSpin':true,'_winRatio':0," + args[1] + "}");
				GameStart.Wait(1f);
				// Read before the tap, so the bet this spin takes falls inside the comparison
				// below.
				double coins = (double)DataPersister.instance._data.numCoins;
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				// Only rows with a tap path, here SMB1's hero pick, wait for that object and tap
				// it.
				if (args[2] != "")
				{
					Assert.True(GameStart.RunUntil(() => UnityEngine.GameObject.Find(args[2]) != null, 60f));
					GameStart.Wait(1f);
					Assert.True(GameStart.Tap(args[2]));
				}
				// a run of wins (Shinobi's streak) may finish the quest: its reward screens are tapped through;
				// a dealt free-spin chain can retrigger into fifty spins and more
				Assert.True(GameStart.RunUntil(() => (UnityEngine.GameObject.Find("quest-reward-screen(Clone)/Root/Tap To Continue") != null && GameStart.Tap("quest-reward-screen(Clone)/Root/Chest Button") && false)
					|| (UnityEngine.GameObject.Find("quest-overview-screen(Clone)/Root/Overlay Button") != null && GameStart.Tap("quest-overview-screen(Clone)/Root/Overlay Button") && false)
					|| machine._state == SlotMachine.State.Idle && !machine._isHandlingEndOfSpin && machine._model._numSpecialSpins == 0 && !machine._inFreeSpinModeOrWonFreeSpins && !machine.IsCountingUp(), 1800f));
				GameStart.Wait(5f);
				double paid = (double)DataPersister.instance._data.numCoins;
				// With coins 1000 and a bet of 100, the balance must end above 900, so the spin
				// and what followed it must have paid back something once the bet is counted.
				Assert.True(paid > coins - (double)machine._model._lastBetAmount);
				Assert.Equal(paid, CreditBalance.instanceTotalCredits._displayedCredits);
				switch (args[0])
				{
					case "AlteredBeast":
						Assert.NotEmpty(machine._model.GetCustomMechanics<AlteredBeastMechanic>()._swapPositions);
						break;
					case "Sonic":
						Assert.True(machine._model.GetCustomMechanics<CustomSonicSpins>()._triggered);
						break;
					case "Hospital":
						// three of the wilds open as scatters: the free spins ran to their end
						Assert.True(machine._model._freeSpinCnt > 0 && machine._doneFreeSpinning);
						break;
					case "DragonsPearl":
						Assert.NotEmpty(machine._model.GetCustomMechanics<DragonsPearlMechanic>()._respinResults);
						break;
					case "Survivors":
						// the selection shows when asked and its pick releases the machine: Back leaves it, twice
						Assert.True(GameStart.Tap("Root/slot-machine(Clone)/specific ui - survivors(Clone)/Selected Survivor"));
						Assert.True(GameStart.RunUntil(() => UnityEngine.GameObject.Find("survivors select(Clone)") != null, 10f));
						Assert.True(GameStart.Tap("Root/slot-machine(Clone)/survivors select(Clone)/Survivor 2"));
						Assert.True(GameStart.RunUntil(() => UnityEngine.GameObject.Find("survivors select(Clone)") == null && !WindowManager.instance.IsBlocked(), 30f));
						// The first pass leaves Survivors and enters it again from its card; the
						// second pass only leaves, since back == 1 short-circuits the re-entry.
						for (int back = 0; back < 2; back++)
						{
							// The tap is attempted only once the back button is interactable.
							Assert.True(GameStart.RunUntil(() => UnityEngine.GameObject.Find("Root/top-bar(Clone)/Back Button").GetComponent<UnityEngine.UI.Button>().IsInteractable(), 30f));
							Assert.True(GameStart.Tap("Root/top-bar(Clone)/Back Button"));
							Assert.True(GameStart.RunUntil(() => UiManager.instance._state == UiState.Lobby && !WindowManager.instance.IsShowingWindow(), 30f));
							GameStart.Wait(2f);
							Assert.True(back == 1 || GameStart.Tap("lobbycard-Survivors(Clone)") && GameStart.RunUntil(() => MachineReady("Survivors"), 60f));
						}
						break;
					case "SMB1":
						// The hero tapped before the spin must be recorded under this key in the
						// persisted key-value collection.
						Assert.True(DataPersister.instance._data.genericKeyValueCollection.ContainsKey(SuperMonkeyBonusTriggerView.PD_HERO_KEY));
						break;
				}
			});
		}
	}
}
