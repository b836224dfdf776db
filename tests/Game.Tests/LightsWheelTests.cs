using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Shinobi's dealt free-spin trigger starts the lights wheel selection: the prizes the server
	/// dealt are paid into the balance, model and view agreeing, and the free spins start.
	/// </summary>
	public class LightsWheelTests : TestEngine
	{
		static readonly FieldInfo Model = typeof(LightsWheelSelection).GetField("_model", BindingFlags.Instance | BindingFlags.NonPublic);

		[Fact]
		public void ADealtTriggerPaysTheLightsSelectionAndStartsFreeSpins()
		{
			Fresh.Run(() =>
			{
				List<string> errors = new List<string>();
				Application.logMessageReceived += (message, stack, type) =>
				{
					if (type == LogType.Exception || message.Contains("ismatch"))
						errors.Add(message);
				};
				EnterAtLevel4("Shinobi");
				SlotMachine machine = SlotMachine.instance;
				int index = 0;
				while (ServerSpinsManager.GetSpinAtIndex(index)._specialSpinTag != ServerSpin.SpecialSpinTag.FreeSpins)
					index++;
				byte[] dealt = ServerSpinsManager.GetSpinAtIndex(index)._nextSpin._bonusWheelSelections;
				Assert.NotEmpty(dealt);
				GameStart.Command("sssi " + index);
				GameStart.Wait(1f);
				errors.Clear();
				double coins = (double)DataPersister.instance._data.numCoins;
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));

				// the selection draws the dealt picks; its total is in the bank beside the trigger's own win
				LightsWheelSelection view = null;
				Assert.True(GameStart.RunUntil(() => (view = Object.FindObjectOfType<LightsWheelSelection>()) != null && Model.GetValue(view) != null, 60f));
				LightsWheelSelectionModel selection = (LightsWheelSelectionModel)Model.GetValue(view);
				Assert.Equal(dealt.Select(b => (int)b), selection._winningSelections);
				Assert.True(selection._totalWinnings > 0);
				Assert.Equal(coins - machine._model._lastBetAmount + machine._model._freeSpinPayout + selection._totalWinnings, (double)DataPersister.instance._data.numCoins, 3);
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("lights wheel selection(Clone)/Click Through Button"));
				Assert.True(GameStart.RunUntil(() => !view.Shown() && machine._model._spinType == SlotMachineModel.SpinType.FreeSpin, 120f));
				// the prizes are in no spin's ratio: the trigger's was checked before the selection, the free spins' payout leaves them out
				Assert.Empty(errors);
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && machine._doneFreeSpinning && !machine.IsCountingUp(), 600f));
				GameStart.Wait(3f);
				Assert.Equal((double)DataPersister.instance._data.numCoins, CreditBalance.instanceTotalCredits.GetCredits());
			});
		}
	}
}
