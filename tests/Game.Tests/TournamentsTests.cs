/*
 * Plays the server's shipped tournaments from a fresh boot: entering from the lobby popup or the
 * side bar, spinning through the machine UI, and reading TournamentDataManager's model. TapWhenUp
 * and Spins wrap the waits each tap needs. Spins also clears any quest reward screen a spin brings
 * up, so the next spin can start. The first test checks leaderboard order, the UI rows and the
 * prize paid at the end, and the second checks the progressive pool.
 */
using System.Linq;
using Example;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Tournaments through the start: the server's shipped tournaments, entered as a player does.
	/// </summary>
	public class TournamentsTests : TestEngine
	{
		const string Spin = "Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button";

		/// <summary>Taps a button once its window is up and taking taps.</summary>
		static void TapWhenUp(string path)
		{
			// Waits for the path to exist, then two more seconds so an opening window takes the
			// tap.
			Assert.True(GameStart.RunUntil(() => UnityEngine.GameObject.Find(path) != null, 30f));
			GameStart.Wait(2f);
			Assert.True(GameStart.Tap(path));
		}

		static void Spins(int count)
		{
			SlotMachine machine = SlotMachine.instance;
			for (int i = 0; i < count; i++)
			{
				// A spin is tapped only when the spin button is enabled and the machine is idle.
				Assert.True(GameStart.RunUntil(() => machine._uiManagerSlotMachine._slotMachineButtonStatus && machine._state == SlotMachine.State.Idle, 60f));
				SpinsTests.NextPlainSpin();
				Assert.True(GameStart.Tap(Spin));
				// A spin ends either at idle or on the quest reward screen. That screen is closed
				// through its chest button and then the overview screen.
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle || UnityEngine.GameObject.Find("quest-reward-screen(Clone)") != null, 60f));
				// spins at max bet end bet quests: the reward screen closes before the next spin
				if (UnityEngine.GameObject.Find("quest-reward-screen(Clone)") != null)
				{
					Assert.True(GameStart.RunUntil(() => UnityEngine.GameObject.Find("quest-reward-screen(Clone)/Root/Tap To Continue") != null, 30f));
					Assert.True(GameStart.Tap("quest-reward-screen(Clone)/Root/Chest Button"));
					TapWhenUp("quest-overview-screen(Clone)/Root/Overlay Button");
				}
			}
		}

		[Fact]
		public void TheOfferedTournamentRanksPostedScoresAndOnceOverPaysByRank()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				TapWhenUp("Root/top-bar(Clone)/tournament-start-popup(Clone)/Enter Button");
				Assert.True(GameStart.RunUntil(() => TournamentDataManager._data != null && MachineReady(Prefabs.ThemeId), 60f));
				Assert.Equal("showdown-timed", TournamentDataManager._data.key);
				TapWhenUp("identity-screen(Clone)/Root/Guest Button");

				// at max bet the player's wins soon pass a rival: the rows change ranks
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Max Bet"));
				Assert.Equal(SlotMachine.instance._model._maxBetAmount, SlotMachine.instance._model.GetBetAmount());
				TournamentDataManager manager = TournamentDataManager.instance;
				System.Func<bool> passedARival = () => manager._model._leaderboardRanks != null && manager._model._leaderboardRanks.Any(r => r.IsCurrentPlayer() && r.r < 4);
				// At least 4 spins, then more, up to 20, until the player's rank r is below 4.
				for (int i = 0; i < 4 || i < 20 && !passedARival(); i++)
					Spins(1);
				GameStart.Wait(12f);
				Assert.True(passedARival());
				LeaderboardRank mine = manager._model._leaderboardRanks.Single(r => r.IsCurrentPlayer());
				Assert.Equal(manager._model._lastSentScore, mine.s);
				// The ranks in list order must match the order of scores from highest down, so
				// rank follows score.
				Assert.Equal(manager._model._leaderboardRanks.OrderByDescending(r => r.s).Select(r => r.r), manager._model._leaderboardRanks.Select(r => r.r));
				Assert.Contains(TournamentGameUiFCE.instance._slots, s => s.Data() == mine && s._rankText.text == "#" + mine.r);
				Assert.All(TournamentGameUiFCE.instance._slots, s => Assert.Equal(s.Data().s.ToString("N0"), s._coinsText.text));

				GameStart.Command("change client time 1");
				Assert.True(GameStart.RunUntil(() => manager._finalUserScore != null && TournamentResultsScreenFCE.instance != null, 60f));
				TournamentUserScore result = manager._finalUserScore;
				// The final rank is one less than the row's r, so it counts from 0 where the row
				// counts from 1.
				Assert.Equal(mine.r - 1, result.rank);
				Assert.True(result.coinPrize > 0);
				double coins = (double)DataPersister.instance._data.numCoins;
				TapWhenUp("results-screen(Clone)/Root/Loaded/Claim Button");
				Assert.Equal(coins + result.coinPrize, (double)DataPersister.instance._data.numCoins);
			});
		}

		[Fact]
		public void SpinsInTheProgressiveMachineRaiseItsSharedPool()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				TapWhenUp("side-bar(Clone)/Entries/tournament-entry(Clone)/Enter Button");
				Assert.True(GameStart.RunUntil(() => TournamentDataManager._data != null && MachineReady("GoldRush"), 60f));
				Assert.True(TournamentDataManager.instance.ProgressiveTournamentActive());
				Assert.Equal(TournamentDataManager._data.key, SlotMachine.instance._model.GetCustomMechanics<ProgressiveLite>()._tourneyKey);

				double seed = TournamentDataManager.instance.GetProgressiveLitePrizePool("goldrush-progressive");
				Spins(2);
				GameStart.Wait(12f);
				// Two spins leave the shared pool exactly 200 above its value before them.
				Assert.Equal(seed + 200, TournamentDataManager.instance.GetProgressiveLitePrizePool("goldrush-progressive"));
			});
		}
	}
}
