using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The spins the server stand-in deals, played through the start.
	/// </summary>
	public class SpinsTests : TestEngine
	{
		[Fact]
		public void ADealtFreeSpinTriggerRunsToItsSummary()
		{
			Fresh.Run(() =>
			{
				List<string> errors = new List<string>();
				Application.logMessageReceived += (message, stack, type) =>
				{
					if (type == LogType.Exception || message.Contains("ismatch"))
						errors.Add(message);
				};
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)"));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance != null && SlotMachine.instance._themeLoaded, 60f));
				SlotMachine machine = SlotMachine.instance;
				Assert.True(GameStart.RunUntil(() => machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._introPlaying && ServerSpinsManager.HasSpinsForTheme, 30f));
				errors.Clear();

				// the first dealt spin that starts free spins whose retriggers run them past ten, played next
				int index = -1, chained = 0;
				while (chained <= 10)
				{
					chained = 0;
					while (ServerSpinsManager.GetSpinAtIndex(++index)._specialSpinTag != ServerSpin.SpecialSpinTag.FreeSpins)
						;
					for (ServerSpin spin = ServerSpinsManager.GetSpinAtIndex(index)._nextSpin; spin != null; spin = spin._nextSpin)
						chained++;
				}
				GameStart.Command("sssi " + index);
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));

				// it plays its chain of free spins, shows the summary, then takes paid spins again
				bool summary = false;
				Assert.True(GameStart.RunUntil(() =>
				{
					summary |= machine._state == SlotMachine.State.FreeSpinsSummary;
					return machine._state == SlotMachine.State.Idle && machine._doneFreeSpinning;
				}, 600f));
				Assert.Equal(chained, machine._model._freeSpinCnt);
				Assert.Null(ServerSpinsManager.GetCurrentSpin()._nextSpin);
				Assert.True(summary);
				NextPlainSpin(index + 1);
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle, 60f));
				Assert.Equal(SlotMachineModel.SpinType.Paid, machine._model._spinType);
				Assert.Empty(errors);
				Assert.Equal((double)DataPersister.instance._data.numCoins, CreditBalance.instanceTotalCredits.GetCredits());
			});
		}

		/// <summary>
		/// Makes the first dealt spin from index on (from the one after the paid spin played last
		/// by default) that starts no feature and is no big win the one played next, for the tests
		/// of plain spins (about one dealt spin in ten starts free spins).
		/// </summary>
		public static void NextPlainSpin(int index = -1)
		{
			if (index < 0)
				index = ServerSpinsManager.GetCurrentSpin() == null ? 0 : ServerSpinsManager.GetCurrentSpin()._idx + 1;
			while (ServerSpinsManager.GetSpinAtIndex(index)._specialSpinTag != ServerSpin.SpecialSpinTag.None
				|| SlotMachine.instance._themeConfig.GetBigWinType((float)ServerSpinsManager.GetSpinAtIndex(index)._winRatio) >= 0)
				index++;
			ServerSpinsManager.SetIndex(index);
		}
	}
}
