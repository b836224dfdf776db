using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// KingArthur's dealt free-spin trigger: the player picks a scatter, the free spins run on the
	/// reels of the symbol the server dealt with the first free spin.
	/// </summary>
	public class ReelStripPickTests : TestEngine
	{
		[Fact]
		public void ADealtTriggerPicksTheFreeSpinsReels()
		{
			Fresh.Run(() =>
			{
				EnterAtLevel4("KingArthur");
				SlotMachine machine = SlotMachine.instance;
				int index = 0;
				while (ServerSpinsManager.GetSpinAtIndex(index)._specialSpinTag != ServerSpin.SpecialSpinTag.FreeSpins)
					index++;
				Assert.NotEqual(SymbolValue.None, ServerSpinsManager.GetSpinAtIndex(index)._nextSpin._freeSpinsReelStripPickSymbol);
				GameStart.Command("sssi " + index);
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("Canvas/kingarthur pick button(Clone)/Button") != null, 60f));
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("Canvas/kingarthur pick button(Clone)/Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("kingarthur pick results(Clone)/Close Button") != null, 30f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("kingarthur pick results(Clone)/Close Button"));
				// the reels' transition to free spins waits for a touch of the screen, and a free spin that
				// waits (the pick stopped the spins' auto-fire) for the player's tap
				bool freeSpin = false;
				for (int touches = 0; touches < 60 && !freeSpin; touches++)
				{
					GameStart.Touch(new Vector2(480, 270));
					if (machine._state == SlotMachine.State.Idle && !machine._isHandlingEndOfSpin && machine._uiManagerSlotMachine._slotMachineButtonStatus)
						GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button");
					freeSpin = GameStart.RunUntil(() => machine._model._spinType == SlotMachineModel.SpinType.FreeSpin, 1f);
				}
				Assert.True(freeSpin);
				Assert.True(machine._model._symbolCollectionManagerModel._useSpecialReels);
				for (int spins = 0; spins < 100 && !(machine._state == SlotMachine.State.Idle && machine._doneFreeSpinning); spins++)
					if (GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && !machine._isHandlingEndOfSpin && machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine._doneFreeSpinning, 20f))
						GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button");
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle && machine._doneFreeSpinning && !machine.IsCountingUp(), 60f));
				GameStart.Wait(3f);
				Assert.Equal((double)DataPersister.instance._data.numCoins, CreditBalance.instanceTotalCredits.GetCredits());
			});
		}
	}
}
