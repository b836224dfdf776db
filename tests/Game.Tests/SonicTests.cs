using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Sonic's bonus game: forced spins fill the animal bar, the bonus game plays its server-dealt
	/// boards as capsules are tapped, and pays its winnings into the balance. A dealt game may pay 0
	/// (strikes take the lives before any animal), so the test keeps the first dealt game that pays.
	/// </summary>
	public class SonicTests : TestEngine
	{
		[Fact]
		public void AnimalBarStartsTheBonusGameWhichPaysIntoTheBalance()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				Assert.True(GameStart.Tap("lobbycard-Sonic(Clone)"));
				Assert.True(GameStart.RunUntil(() => MachineReady("Sonic"), 60f));
				SlotMachine machine = SlotMachine.instance;
				GameStart.Wait(2f);
				List<ServerSpin> games = MiniGameBase.LoadGames(3);
				ServerSpin game = games.Find(g => g.GetRoundedWinRatioForSequence() > 0);
				games.Clear();
				games.Add(game);
				double coins = 0;
				for (int spin = 0; spin < 3 && SonicBonusGame.instance == null; spin++)
				{
					coins = (double)DataPersister.instance._data.numCoins;
					GameStart.Command("replay spin {'_paidSpin':true,'_winRatio':0,'_reelIndexes':[0,0,0,0,0]}");
					GameStart.Wait(1f);
					Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
					Assert.True(GameStart.RunUntil(() => SonicBonusGame.instance != null || (machine._state == SlotMachine.State.Idle && !machine._isHandlingEndOfSpin && !machine.IsCountingUp()), 60f));
					GameStart.Wait(1f);
				}
				Assert.True(GameStart.RunUntil(() => SonicBonusGame.instance != null, 30f));
				double spinWin = machine._model._currentSpinResultSummary._totalPayout - (double)machine._model._lastBetAmount;
				double winnings = SonicBonusGame.instance._totalWinnings;
				string board = "bonus game - Sonic(Clone)/_boardRoot/Current Board/Capsule ";
				for (int taps = 0; SonicBonusGame.instance != null && taps < 200; taps++)
				{
					GameStart.Tap("sonic-bonus-tooltip(Clone)/Root/Close Button");
					for (int i = 1; i <= 3; i++)
						GameStart.Tap(board + i);
					GameStart.Tap("bonus game - Sonic(Clone)/Advance Button");
					GameStart.Wait(1f);
				}
				Assert.Null(SonicBonusGame.instance);
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && !machine._isHandlingEndOfSpin && !machine.IsCountingUp(), 60f));
				GameStart.Wait(5f);
				double paid = (double)DataPersister.instance._data.numCoins;
				Assert.True(winnings > 0);
				Assert.Equal(coins + spinWin + winnings, paid);
				Assert.Equal(paid, CreditBalance.instanceTotalCredits._displayedCredits);
			});
		}
	}
}
