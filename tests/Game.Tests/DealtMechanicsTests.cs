using System;
using System.Collections.Generic;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Dealt spins of the themes whose mechanics change the board or draw a round (Shinobi's win
	/// streak, DragonsPearl's jackpot respins, SMB1's insta-pay respins) play as the server dealt
	/// them: no win ratio mismatch, model and view coins agreeing.
	/// </summary>
	public class DealtMechanicsTests : TestEngine
	{
		const string ThemeVariable = "DEALT_MECHANICS_THEME";
		const int Around = 4;
		static readonly FieldInfo LightsModel = typeof(LightsWheelSelection).GetField("_model", BindingFlags.Instance | BindingFlags.NonPublic);
		static LightsWheelSelection _lightsTapped;
		static readonly string[] Taps =
		{
			"smb1 hero select(Clone)/Monkeys/Monkey 2|smb1 hero select(Clone)/Monkeys/Monkey 2",
			"quest-reward-screen(Clone)/Root/Tap To Continue|quest-reward-screen(Clone)/Root/Chest Button",
			"quest-overview-screen(Clone)/Root/Overlay Button|quest-overview-screen(Clone)/Root/Overlay Button",
			"mystery-gift-window(Clone)/Collect/Collect Button|mystery-gift-window(Clone)/Collect/Collect Button",
		};

		/// <summary>A paid spin that starts the theme's mechanic (the streak's respins, a drawn round's seed) and no other feature.</summary>
		static bool Starts(string theme, ServerSpin spin)
		{
			return spin._paidSpin && (theme == "Shinobi" ? spin._specialSpinTag == ServerSpin.SpecialSpinTag.Respins
				: spin._newlyLockedReel != 0 && spin._specialSpinTag != ServerSpin.SpecialSpinTag.FreeSpins && spin._specialSpinTag != ServerSpin.SpecialSpinTag.Bonus);
		}

		static bool Started(string theme, SlotMachineModel model)
		{
			return theme == "Shinobi" ? model.GetCustomMechanics<CustomWinStreak>()._freebie
				: theme == "DragonsPearl" ? model.GetCustomMechanics<DragonsPearlMechanic>()._triggered : model.GetCustomMechanics<CustomInstaPayRespins>()._triggered;
		}

		/// <summary>Between spins, ready for the next tap; the windows a long run of spins opens are tapped through.</summary>
		static bool Ready(SlotMachine machine)
		{
			foreach (string tap in Taps)
				if (GameObject.Find(tap.Split('|')[0]) != null)
					GameStart.Tap(tap.Split('|')[1]);
			// the lights wheel selection that starts Shinobi's free spins, once it has drawn its picks
			LightsWheelSelection lights = UnityEngine.Object.FindObjectOfType<LightsWheelSelection>();
			if (lights != null && lights != _lightsTapped && LightsModel.GetValue(lights) != null && GameStart.Tap("lights wheel selection(Clone)/Click Through Button"))
				_lightsTapped = lights;
			return machine._state == SlotMachine.State.Idle && !machine._isHandlingEndOfSpin && machine._uiManagerSlotMachine._slotMachineButtonStatus && !machine.IsCountingUp();
		}

		[Theory]
		[InlineData("Shinobi")]
		[InlineData("DragonsPearl")]
		[InlineData("SMB1")]
		public void DealtSpinsAroundTheMechanicPlayAsDealt(string theme)
		{
			Environment.SetEnvironmentVariable(ThemeVariable, theme);
			Fresh.Run(() =>
			{
				string id = Environment.GetEnvironmentVariable(ThemeVariable);
				List<string> errors = new List<string>();
				Application.logMessageReceived += (message, stack, type) =>
				{
					if (type == LogType.Exception || message.Contains("ismatch"))
						errors.Add(message);
				};
				EnterAtLevel4(id);
				SlotMachine machine = SlotMachine.instance;
				GameStart.Command("debug credit balance");

				// a few ordinary dealt spins (no feature), the one that starts the mechanic, a few more
				// (a block without one is played out from its last ordinary spin, and the next one dealt)
				int trigger = 0, blocks = 0;
				while (!Starts(id, ServerSpinsManager.GetSpinAtIndex(trigger)))
					if (ServerSpinsManager.GetSpinAtIndex(++trigger) == null)
					{
						Assert.True(++blocks <= 20, "no block of dealt spins starts the mechanic");
						while (ServerSpinsManager.GetSpinAtIndex(--trigger)._specialSpinTag != ServerSpin.SpecialSpinTag.None)
							;
						ServerSpinsManager.SetIndex(trigger);
						Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
						Assert.True(GameStart.RunUntil(() => Ready(machine) && ServerSpinsManager.HasMoreSpins(), 600f));
						trigger = 0;
					}
				// what counts is from the spins around the one that starts the mechanic
				errors.Clear();
				bool started = false;
				for (int next = Math.Max(0, trigger - Around); next <= trigger + Around; next++)
				{
					Assert.True(GameStart.RunUntil(() =>
					{
						started |= Started(id, machine._model);
						return Ready(machine);
					}, 600f));
					if (ServerSpinsManager.InSpinSequence())
						next--;
					else
					{
						while (next != trigger && ServerSpinsManager.GetSpinAtIndex(next) != null && ServerSpinsManager.GetSpinAtIndex(next)._specialSpinTag != ServerSpin.SpecialSpinTag.None)
							next++;
						if (ServerSpinsManager.GetSpinAtIndex(next) == null)
							break;
						ServerSpinsManager.SetIndex(next);
					}
					Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				}
				Assert.True(GameStart.RunUntil(() => Ready(machine) && !ServerSpinsManager.InSpinSequence(), 600f));
				if (id == "SMB1")
				{
					// three scatters start 5 free spins, the last lands three Mid7 that lock and respin, and the
					// first respin's scatters win 5 more: a retrigger, the meter keeping the round's win once
					string plain = "[9,4,6,6,7],'_winRatio':0", chain = "";
					string[] boards = { "[7,6,3,0,0],'_winRatio':1", plain, plain, plain, plain, "[14,14,14,3,0],'_winRatio':2", "[7,6,2,0,0],'_winRatio':1", plain, plain, plain, plain, plain, plain, plain };
					for (int i = boards.Length - 1; i >= 0; i--)
						chain = "{'_reelIndexes':" + boards[i] + (chain.Length > 0 ? ",'_nextSpin':" + chain : "") + "}";
					GameStart.Command("replay spin " + chain.Insert(1, "'_paidSpin':true,"));
					GameStart.Wait(1f);
					Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
					bool retrigger = false;
					Assert.True(GameStart.RunUntil(() =>
					{
						retrigger |= machine._model._retriggerOnFinalFreeSpin && machine._model._specialSpinCount > 0;
						return Ready(machine) && machine._doneFreeSpinning;
					}, 600f));
					Assert.True(retrigger);
				}
				GameStart.Wait(3f);
				Assert.True(started);
				Assert.Empty(errors);
				Assert.Equal((double)DataPersister.instance._data.numCoins, CreditBalance.instanceTotalCredits.GetCredits());
			});
		}

		/// <summary>DragonsPearl's dealt free spins trigger answered with Respins: the one respin on the bonus reels plays as dealt (its alternative ratio), and so do the free spins its board wins.</summary>
		[Fact]
		public void ADealtDragonsPearlTriggerAnsweredWithRespinsPlaysAsDealt()
		{
			Fresh.Run(() =>
			{
				List<string> errors = new List<string>();
				Application.logMessageReceived += (message, stack, type) =>
				{
					if (type == LogType.Exception || message.Contains("ismatch"))
						errors.Add(message);
				};
				EnterAtLevel4("DragonsPearl");
				SlotMachine machine = SlotMachine.instance;
				DragonsPearlMechanic respins = machine._model.GetCustomMechanics<DragonsPearlMechanic>();
				int index = 0;
				while (ServerSpinsManager.GetSpinAtIndex(index)._specialSpinTag != ServerSpin.SpecialSpinTag.FreeSpins)
					index++;
				GameStart.Command("sssi " + index);
				GameStart.Wait(1f);
				errors.Clear();
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("bonus choice(Clone)/Respins Button") != null, 60f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("bonus choice(Clone)/Respins Button"));
				Assert.True(GameStart.RunUntil(() => respins._usedBonusReels, 60f));
				Assert.True(GameStart.RunUntil(() => Ready(machine) && !machine._inFreeSpinModeOrWonFreeSpins, 600f));
				GameStart.Wait(3f);
				Assert.Empty(errors);
				Assert.Equal((double)DataPersister.instance._data.numCoins, CreditBalance.instanceTotalCredits.GetCredits());
			});
		}
	}
}
