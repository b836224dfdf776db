using System;
using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The mechanics whose draw the server deals in a spin's extra fields happen in dealt play: the
	/// first dealt paid spin carrying the theme's field, played, shows the feature and pays what the
	/// server expected, the balance shown agreeing with the model's.
	/// </summary>
	public class DealtFieldsTests : TestEngine
	{
		const string FeatureVariable = "DEALT_FIELDS_FEATURE";
		// what a spin may start that waits for a tap: SMB1's hero pick, Survivors' full clip and its wheel
		static readonly string[] Taps = { "smb1 hero select(Clone)/Monkeys/Monkey 2", "Root/slot-machine(Clone)/specific ui - survivors(Clone)/Bonus Dialogue/Start Button", "survivors wheel(Clone)/Spin Button" };

		[Theory]
		[InlineData("Survivors")]
		[InlineData("SMB1")]
		[InlineData("KingArthur")]
		[InlineData("Cymerio")]
		[InlineData("Hospital")]
		[InlineData("Hospital nudge")]
		[InlineData("Buffalo")]
		public void ADealtSpinCarriesItsMechanicsDraw(string feature)
		{
			Environment.SetEnvironmentVariable(FeatureVariable, feature);
			Fresh.Run(() =>
			{
				string feature = Environment.GetEnvironmentVariable(FeatureVariable), id = feature.Split(' ')[0];
				List<string> errors = new List<string>();
				Application.logMessageReceived += (message, stack, type) =>
				{
					if (type == LogType.Exception || message.Contains("ismatch"))
						errors.Add(message);
				};
				EnterAtLevel4(id);
				SlotMachine machine = SlotMachine.instance;
				SlotMachineModel model = machine._model;
				GameStart.Wait(2f);
				errors.Clear();

				// the first dealt paid spin, starting no feature, that carries the mechanic's draw
				int index = 0;
				for (ServerSpin spin; (spin = ServerSpinsManager.GetSpinAtIndex(index)) != null; index++)
					if (spin._specialSpinTag == ServerSpin.SpecialSpinTag.None && spin._paidSpin && (feature == "Hospital nudge" ? spin._clusters != null : id == "Buffalo" ? spin._reelShiftRemovedReel > 0 : id == "Cymerio" ? spin._reelShiftNewReelSymbols != null
						: id == "Survivors" || id == "SMB1" ? spin._allSymbolTypeReplace != SymbolValue.None : spin._changedSymbols != null))
						break;
				Assert.NotNull(ServerSpinsManager.GetSpinAtIndex(index));
				GameStart.Command("sssi " + index);
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				Assert.True(GameStart.RunUntil(() => Array.Exists(Taps, tap => GameObject.Find(tap) != null && GameStart.Tap(tap) && false) || machine._state == SlotMachine.State.Idle
					&& !machine._isHandlingEndOfSpin && model._numSpecialSpins == 0 && !machine._inFreeSpinModeOrWonFreeSpins && !machine.IsCountingUp(), 300f));
				GameStart.Wait(3f);
				switch (feature)
				{
					case "Hospital nudge":
						Assert.True(model.GetCustomMechanics<WildReelNudge>()._doNudge);
						break;
					case "Cymerio":
						Assert.True(model.GetCustomMechanics<CustomReelShift>()._triggered && model.GetCustomMechanics<CustomRandomSymbolsWithConditions>()._triggered);
						break;
					case "Buffalo":
						CustomBuffaloWilds buffalo = model.GetCustomMechanics<CustomBuffaloWilds>();
						Assert.True(buffalo.NumWildReels() + buffalo.NumExtraWilds() > 0);
						break;
					case "KingArthur":
						Assert.True(model.GetCustomMechanics<CustomRandomSymbols>()._triggered);
						break;
					case "Hospital":
						HospitalWildReveal reveal = model.GetCustomMechanics<HospitalWildReveal>();
						Assert.True(reveal._doCreditReveal || reveal._doCollectionReveal);
						break;
					default:
						Assert.NotEmpty(model.GetCustomMechanics<CustomAllSymbolTypeReplace>()._triggeredPositions);
						break;
				}
				Assert.Empty(errors);
				Assert.Equal((double)DataPersister.instance._data.numCoins, CreditBalance.instanceTotalCredits.GetCredits());
			});
		}
	}
}
