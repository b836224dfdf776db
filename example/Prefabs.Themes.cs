using System.Collections.Generic;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The themes that carry the game's custom mechanics: each theme's mechanics container holds
	/// its mechanics and their view flows, and its specific UI object the views they read.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterThemes(PrefabFootprintConfig footprint)
		{
			AlteredBeast();
			Sonic();
			Hospital();
			Survivors();
			Shinobi();
		}

		static SymbolValue[] Symbols(params SymbolValue[] extra)
		{
			List<SymbolValue> values = new List<SymbolValue> { SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3, SymbolValue.Low4, SymbolValue.Mid1, SymbolValue.Mid2, SymbolValue.Hi_Wild, SymbolValue.Hi_Scatter };
			foreach (SymbolValue value in extra)
				if (!values.Contains(value))
					values.Add(value);
			return values.ToArray();
		}

		/// <summary>The theme's specific UI object, where its mechanics views live; its symbols get their (blank) animation art.</summary>
		static GameObject SpecificUi(SlotMachineThemeConfig theme)
		{
			foreach (Symbol symbol in theme._symbols)
				symbol._symbolAnimation = SymbolArt("symbol - " + theme._id.ToLower() + " - " + symbol._value);
			GameObject go = Prefab("specific ui - " + theme._id.ToLower());
			theme._themeSpecificUIObjectPrefab = go;
			return go;
		}

		/// <summary>
		/// A view as its saved prefab holds it: every object or component field it reads that is
		/// not set gets a blank child object of that name (a component of the field's type on it),
		/// each wired the same way, down to depth levels.
		/// </summary>
		static T Wired<T>(T component, int depth = 2) where T : Component
		{
			Build.Serialized(component);
			for (System.Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				{
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(System.NonSerializedAttribute), false) || f.IsInitOnly)
						continue;
					UnityEngine.Object current = f.GetValue(component) as UnityEngine.Object;
					if (current != null)
						continue;
					object value = null;
					if (f.FieldType == typeof(GameObject))
						value = Build.Child(component.gameObject, f.Name);
					else if (f.FieldType == typeof(Transform))
						value = Build.Child(component.gameObject, f.Name).transform;
					else if (f.FieldType == typeof(RectTransform))
					{
						GameObject rect = new GameObject(f.Name, typeof(RectTransform));
						rect.transform.SetParent(component.transform, false);
						value = rect.transform;
					}
					else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
					{
						Component child = Build.Child(component.gameObject, f.Name).AddComponent(f.FieldType);
						if (depth > 1 && child is MonoBehaviour)
							Wired(child, depth - 1);
						value = child;
					}
					else if (typeof(ScriptableObject).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
					{
						ScriptableObject asset = ScriptableObject.CreateInstance(f.FieldType);
						Build.Serialized(asset);
						value = asset;
					}
					if (value != null)
						f.SetValue(component, value);
				}
			}
			return component;
		}

		/// <summary>A symbol's animation art: blank, with the animated objects it switches.</summary>
		static SymbolAnimation SymbolArt(string name)
		{
			return Wired(Prefab(name).AddComponent<SymbolAnimation>(), 1);
		}

		/// <summary>A flow step that runs the named view of the theme's specific UI.</summary>
		static MechanicViewFlow ViewFlow(GameObject container, string view, bool blocking, int order)
		{
			MechanicViewFlow flow = Build.Child<MechanicViewFlow>(container, view);
			flow._mechanicViewName = view;
			flow._blocking = blocking;
			flow.executionOrder = order;
			return flow;
		}

		/// <summary>Altered Beast: the beast symbol turns into one drawn symbol; the game types decide which reels carry it.</summary>
		static void AlteredBeast()
		{
			SlotMachineThemeConfig theme = AddTheme("AlteredBeast", 1, ReelsConfig.ReelsConfiguration.Reels3x5, Symbols(SymbolValue.Hi_Special1), container =>
			{
				CustomGameTypeWeights types = Build.Child<CustomGameTypeWeights>(container, "Game Types");
				types._weights = new[] { new CustomGameTypeWeights.GameTypeWeight { _gameType = 0, _weight = 1 }, new CustomGameTypeWeights.GameTypeWeight { _gameType = 1, _weight = 1 } };
				AlteredBeastMechanic beast = Build.Child<AlteredBeastMechanic>(container, "Altered Beast");
				beast.executionOrder = 1;
				beast._gameTypeCenturionData = "1\n0";
				beast._manTableData = "X\t0\t0\t0\t0\t1\t1\n0\tX\t0\tX\t0\t1\t1";
				beast._swapSymbol = SymbolValue.Hi_Special1;
				beast._swapData = new[] { new AlteredBeastMechanic.SwapData { _symbol = SymbolValue.Mid1, _weight = 1 }, new AlteredBeastMechanic.SwapData { _symbol = SymbolValue.Hi_Wild, _weight = 1 } };
				beast._swapDataFree = beast._swapData;
				ViewFlow(container, "AlteredBeastMechanicView", true, -5);
			});
			SpecificUi(theme).AddComponent<AlteredBeastMechanicView>();
		}
	
		/// <summary>
		/// Sonic: animals landing together fill the capture bar on the reel holder; the 3D cameras
		/// and the reel holder's animator (with the intro's runner) come with the machine.
		/// </summary>
		static void Sonic()
		{
			SlotMachineThemeConfig theme = AddTheme("Sonic", 1, ReelsConfig.ReelsConfiguration.Reels3x5, Symbols(SymbolValue.Mid5, SymbolValue.Mid6, SymbolValue.Mid7), container =>
			{
				CustomSonicSpins sonic = Build.Child<CustomSonicSpins>(container, "Sonic Spins");
				SonicTuning tuning = ScriptableObject.CreateInstance<SonicTuning>();
				tuning._animalSymbols = new[] { SymbolValue.Mid5, SymbolValue.Mid6, SymbolValue.Mid7 };
				tuning._useTigerMechanicForAnimals = true;
				Build.Serialized(tuning);
				sonic._tuning = tuning;
				Build.Child<ReelHolderSonicMachineFlow>(container, "Reel Holder").executionOrder = -5;
			});
			GameObject ui = SpecificUi(theme);
			ReelHolderSonicMachine holder = ui.AddComponent<ReelHolderSonicMachine>();
			holder._animalContainers = new AnimalContainer[10];
			for (int i = 0; i < holder._animalContainers.Length; i++)
			{
				AnimalContainer container = Build.Child<AnimalContainer>(ui, "Animal " + i);
				container._skeleton = container.gameObject.AddComponent<SkeletonAnimation>();
				container._valueText = Build.Text(container.gameObject, "Value");
				holder._animalContainers[i] = container;
			}
			Camera3DController cameras = ui.AddComponent<Camera3DController>();
			cameras._3DSceneBelow = Build.Child<Camera>(ui, "3D Below");
			cameras._3DSceneMid = Build.Child<Camera>(ui, "3D Mid");
			cameras._3DSceneAbove = Build.Child<Camera>(ui, "3D Above");
			cameras._3DSceneOrthographic = Build.Child<Camera>(ui, "3D Orthographic");
			GameObject animator = Prefab("sonic reel animator");
			ReelAnimator reelAnimator = animator.AddComponent<ReelAnimator>();
			reelAnimator._animator = animator.AddComponent<Animator>();
			animator.AddComponent<SonicIntroAnimation>()._runnerRoot = Build.Child(animator, "Runner").transform;
			Build.Set(ui.AddComponent<CustomReelAnimator>(), "_reelAnimatorPrefab", reelAnimator);
		}

		/// <summary>
		/// Hospital: landed wilds open as coin prizes and scatters (free spins) or as points of the
		/// collection meter; wild reels may nudge into view.
		/// </summary>
		static void Hospital()
		{
			SlotMachineThemeConfig theme = AddTheme("Hospital", 1, ReelsConfig.ReelsConfiguration.Reels5x5, Symbols(), container =>
			{
				HospitalWildReveal reveal = Build.Child<HospitalWildReveal>(container, "Wild Reveal");
				reveal._wildRevealTriggerTuning = "5 6 7 8 9\n1 1 1 1 1\n1 1 1 1 1";
				reveal._scatterPrizeTuning = "5,6,7,8,9\n1,1\n1,1\n1,1\n1,1";
				reveal._scatterPrizeTuningFree = reveal._scatterPrizeTuning;
				reveal._creditPrizeTuningBase = "50 100 200\n1 1 1";
				reveal._creditPrizeTuningFree = reveal._creditPrizeTuningBase;
				reveal._collectionRevealPercentage = 50;
				CollectionBonus collection = Build.Child<CollectionBonus>(container, "Collection Bonus");
				collection.SymbolsNeeded = 100;
				collection._progressBarPointsKey = "HOSPITAL_POINTS";
				CustomFreeSpins freeSpins = Build.Child<CustomFreeSpins>(container, "Free Spins");
				freeSpins._on2Amount = 5;
				WildReelNudge nudge = Build.Child<WildReelNudge>(container, "Wild Reel Nudge");
				nudge._baseGameNudgeTuning = "30 30 30 30 30";
				nudge._freeSpinNudgeTuning = "30 30 30 30 30";
				nudge._numNudgeReelsTuning = "1\n1\n1\n1\n1";
				WildReelNudgeFlow nudgeFlow = Build.Child<WildReelNudgeFlow>(container, "Wild Reel Nudge View");
				nudgeFlow._mechanicViewName = "WildReelNudgeView";
				nudgeFlow._blocking = true;
				nudgeFlow.executionOrder = -6;
				ViewFlow(container, "HospitalWildRevealView", true, -5);
			});
			GameObject ui = SpecificUi(theme);
			Wired(ui.AddComponent<WildReelNudgeView>());
			Wired(ui.AddComponent<HospitalWildRevealView>())._trailPowerRange = new[] { new FloatRange(), new FloatRange(), new FloatRange(), new FloatRange(), new FloatRange() };
		}

		/// <summary>
		/// Survivors: bonus-point symbols add to the persisted points that trigger the bonus; the
		/// special symbol locks and respins; the fruit symbols may all turn into one.
		/// </summary>
		static void Survivors()
		{
			SlotMachineThemeConfig theme = AddTheme("Survivors", 1, ReelsConfig.ReelsConfiguration.Reels4x5, Symbols(SymbolValue.Mid3, SymbolValue.Hi_Special1), container =>
			{
				Build.Child<SurvivorsBonusTrigger>(container, "Bonus Trigger");
				CustomRespins respins = Build.Child<CustomRespins>(container, "Respins");
				respins._minSymbolsToTrigger = 3;
				CustomAllSymbolTypeReplace replace = Build.Child<CustomAllSymbolTypeReplace>(container, "All Symbol Type Replace");
				replace._typeToReplace = SymbolType.Low;
				replace._typesToReplaceWith = new[] { SymbolValue.Mid1, SymbolValue.Mid2 };
				Build.Child<CustomRespinsViewFlow>(container, "Respins View").executionOrder = -6;
				Build.Child<SurvivorsBonusTriggerViewFlow>(container, "Bonus Trigger View").executionOrder = -5;
				Build.Child<SurvivorsHordeFlow>(container, "Horde").executionOrder = -4;
			});
			GameObject ui = SpecificUi(theme);
			ui.AddComponent<DarkSymbolsWhenNotInPaylines>();
			Wired(ui.AddComponent<CustomRespinsView>());
			Wired(ui.AddComponent<SurvivorsBonusTriggerView>());
			Wired(ui.AddComponent<SurvivorsHordeView>());
		}

		/// <summary>Shinobi: the wild duel's win streak turns reels wild one at a time while spins keep paying.</summary>
		static void Shinobi()
		{
			SlotMachineThemeConfig theme = AddTheme("Shinobi", 1, ReelsConfig.ReelsConfiguration.Reels3x5, Symbols(), container =>
			{
				Build.Child<CustomWildDuelTuning>(container, "Wild Duel Tuning");
				Build.Child<CustomWildTuning>(container, "Wild Tuning");
				Build.Child<CustomWinStreak>(container, "Win Streak");
				Build.Child<CustomWildStreakViewFlow>(container, "Wild Streak View").executionOrder = -5;
				Build.Child<CustomWildStreakBannerFlow>(container, "Wild Streak Banner").executionOrder = 5;
			});
			CustomWildStreakView view = SpecificUi(theme).AddComponent<CustomWildStreakView>();
			view._anim = Prefab("wild streak banner").AddComponent<InIdleOutSpineAnimation>();
			Build.Set(view._anim, "_inTime", 0.5f);
			Build.Set(view._anim, "_autoDestruct", true);
			Wired(view);
		}
	}
}
