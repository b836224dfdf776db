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
			DragonsPearl();
			SuperMonkeyBall();
			Cymerio();
			Zeus();
			Buffalo();
			KingArthur();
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
			return theme._themeSpecificUIObjectPrefab;
		}

		/// <summary>
		/// A view as its saved prefab holds it: every object or component field it reads that is
		/// not set gets a blank child object of that name (a component of the field's type on it, a
		/// balance a count-up of its own), each wired the same way, down to depth levels.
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
						if (child is CreditBalance)
							((CreditBalance)child)._type = CreditBalance.CreditBalanceType.Other;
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
				// the weights of 0, 1, 2... scatters per wild count (the first row's counts weigh the first count's):
				// three scatters (free spins) now and then, more of them on nine wilds, retriggering only there
				reveal._scatterPrizeTuning = "9,5,6,7,8\n9,1,0,1\n4,1,0,1\n2,1,0,1\n2,1,0,1";
				reveal._scatterPrizeTuningFree = "9,5,6,7,8\n1,1\n1,1\n1,1\n1,1";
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
			Wired(ui.AddComponent<CollectionBonusProgressBarView>());
			HospitalWildRevealView view = ui.AddComponent<HospitalWildRevealView>();
			view._creditRevealAnim = RevealOverlay("hospital credit reveal");
			view._creditRevealAnim.AddComponent<HospitalWildRevealCreditText>()._textBox = Build.Text(view._creditRevealAnim, "Prize");
			view._scatterRevealAnim = RevealOverlay("hospital scatter reveal");
			view._collectionRevealAnim = RevealOverlay("hospital collection reveal");
			Wired(view)._trailPowerRange = new[] { new FloatRange(), new FloatRange(), new FloatRange(), new FloatRange(), new FloatRange() };
			Footprint.fxPaylineWinBox = Prefab("fx payline win box").AddComponent<FrameAnimation>();
		}

		/// <summary>A reveal's overlay on a symbol, which fades out and goes.</summary>
		static GameObject RevealOverlay(string name)
		{
			GameObject go = Prefab(name);
			go.AddComponent<RevealOverlayAnimation>()._animation = Build.Child(go, "Animation");
			return go;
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
				BonusPoints(container);
				CustomRespins respins = Build.Child<CustomRespins>(container, "Respins");
				respins._minSymbolsToTrigger = 3;
				CustomAllSymbolTypeReplace replace = Build.Child<CustomAllSymbolTypeReplace>(container, "All Symbol Type Replace");
				replace._typeToReplace = SymbolType.Low;
				replace._typesToReplaceWith = new[] { SymbolValue.Mid1, SymbolValue.Mid2 };
				replace._triggerChance = 0.2f;
				Build.Child<CustomRespinsViewFlow>(container, "Respins View").executionOrder = -6;
				Build.Child<SurvivorsBonusTriggerViewFlow>(container, "Bonus Trigger View").executionOrder = -5;
				Build.Child<SurvivorsHordeFlow>(container, "Horde").executionOrder = -4;
			});
			GameObject ui = SpecificUi(theme);
			ui.AddComponent<DarkSymbolsWhenNotInPaylines>();
			Wired(ui.AddComponent<CustomRespinsView>());
			ui.AddComponent<SymbolAnimationSkinOverrides>();
			SurvivorsBonusTriggerView trigger = ui.AddComponent<SurvivorsBonusTriggerView>();
			GameObject selected = Build.Child(ui, "Selected Survivor");
			Build.Set(trigger, "_selectedSurvivorImage", selected.AddComponent<UnityEngine.UI.Image>());
			PersistentCall.Add(selected.AddComponent<UnityEngine.UI.Button>(), trigger, "ShowSelectNewSurvivor");
			Build.Set(trigger, "_selectionPrefab", SurvivorSelect(trigger));
			Wired(trigger);
			Wired(ui.AddComponent<SurvivorsHordeView>());
		}

		/// <summary>
		/// The survivor pick: four survivors, each a button that picks it (the view shows the one
		/// picked by its skin symbol), and the skip button it shows then.
		/// </summary>
		static SurvivorsIntro SurvivorSelect(SurvivorsBonusTriggerView trigger)
		{
			GameObject go = Prefab("survivors select", true);
			SurvivorsIntro select = go.AddComponent<SurvivorsIntro>();
			SpriteRenderer[] sprites = new SpriteRenderer[4];
			SkeletonAnimationPlayer[] players = new SkeletonAnimationPlayer[4];
			SurvivorsBonusTriggerView.Survivor[] survivors = new SurvivorsBonusTriggerView.Survivor[4];
			for (int i = 0; i < 4; i++)
			{
				survivors[i] = new SurvivorsBonusTriggerView.Survivor { _symbolValue = SymbolValue.Mid7 - i, _name = "Survivor " + (i + 1) };
				GameObject survivor = Build.Child(go, "Survivor " + (i + 1));
				sprites[i] = survivor.AddComponent<SpriteRenderer>();
				players[i] = survivor.AddComponent<SkeletonAnimationPlayer>();
				survivor.AddComponent<UnityEngine.UI.Image>();
				PersistentCall.Add(survivor.AddComponent<UnityEngine.UI.Button>(), select, "OnSelect", i);
			}
			Build.Set(select, "_survivorDeselectedSprites", sprites);
			Build.Set(select, "_survivorAnimationPlayers", players);
			Build.Set(trigger, "_survivors", survivors);
			GameObject skip = Build.Child(go, "Skip Button");
			skip.AddComponent<UnityEngine.UI.Image>();
			PersistentCall.Add(skip.AddComponent<UnityEngine.UI.Button>(), select, "SkipAnimation");
			skip.SetActive(false);
			Build.Set(select, "_skipButton", skip);
			return select;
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
	
		/// <summary>
		/// Dragon's Pearl: six pearls (jackpot symbols) start the hold-and-spin whose pearls carry
		/// prizes and multipliers; the scatter jackpots pay on the same symbol.
		/// </summary>
		static void DragonsPearl()
		{
			SlotMachineThemeConfig theme = AddTheme("DragonsPearl", 1, ReelsConfig.ReelsConfiguration.Reels3x5, Symbols(SymbolValue.Jackpot_Symbol), container =>
			{
				DragonsPearlMechanic pearl = Build.Child<DragonsPearlMechanic>(container, "Dragons Pearl");
				pearl._triggerCount = 6;
				pearl._prizes = new[] { new CustomSingleSymbolReelJackpotRespins.PrizeWeight { _multiplier = 1 }, new CustomSingleSymbolReelJackpotRespins.PrizeWeight { _prizeType = CustomSingleSymbolReelJackpotRespins.JpSymbolPrizeType.Mini, _multiplier = 5 } };
				pearl._fullBoardMultiplier = 100;
				pearl._multiplierChance = 0.5f;
				CustomScatterJackpots jackpots = Build.Child<CustomScatterJackpots>(container, "Scatter Jackpots");
				jackpots._triggerCount = 7;
				jackpots._jackpotMultipliers = new double[] { 20, 50 };
				jackpots._minBetUnlock = new[] { 0, 100 };
				Build.Child<CustomAnimationsBoardState>(container, "Animations Board State");
				Build.Child<DebugSpinsAvgs>(container, "Debug Spins Averages")._logOnEndOfSpin = true;
				Build.Child<DragonsPearlRespinFlow>(container, "Respins").executionOrder = -5;
			});
			GameObject ui = SpecificUi(theme);
			ui.AddComponent<DarkSymbolsWhenNotInPaylines>();
			DragonsPearlMechanicView view = ui.AddComponent<DragonsPearlMechanicView>();
			view._trailPowerRange = new FloatRange[5];
			view._numSymbolsToSpin = 10;
			view._numMultiplierSymbolsToSpin = 10;
			view._spinTime = 1f;
			view._reelConfig = SingleSymbolReels(theme);
			view._symbolPrefab = Prefab("single symbol").AddComponent<ReelSymbol2D>();
			view._jackpotSymbolVfx = Prefab("jackpot land vfx").AddComponent<RespinJpLandVfx>();
			view._multiplierVfx = Prefab("jackpot multiplier vfx").AddComponent<DragonsPearlJpMultiplierVfx>();
			view._trailStartVfx = Prefab("trail start vfx");
			view._trailVfx = Prefab("trail vfx");
			view._messageBarVfxPrefab = Prefab("message bar vfx");
			view._messageBarImage = Prefab("message bar", true).AddComponent<UnityEngine.UI.Image>();
			view._grandJackpot = Prefab("grand jackpot banner").AddComponent<CustomSingleSymbolReelJackpotBanner>();
			Wired(view);
			foreach (Symbol symbol in theme._symbols)
				if (symbol._value == SymbolValue.Jackpot_Symbol)
					Wired(symbol._symbolAnimation.gameObject.AddComponent<DragonsPearlJackpotSymbol>())._faceColors = new[] { Color.white };
		}

		/// <summary>The one-symbol reels a respin view spins on each cell.</summary>
		static ReelsConfigAsset SingleSymbolReels(SlotMachineThemeConfig theme)
		{
			ReelsConfigAsset reels = ScriptableObject.CreateInstance<ReelsConfigAsset>();
			reels._reelsConfig = new ReelsConfig();
			reels._reelsConfig._Reels = new[] { new ReelsConfig.Reel { _NumSymbolsVisible = 1 } };
			reels._reelsConfig._ReelPrefab = Prefab("single symbol reel - " + theme._id.ToLower()).AddComponent<ReelControllerSingleSymbol>();
			return reels;
		}

		/// <summary>The bananas (Mid3): credits on the lines and points anywhere, as many as the bonus trigger still takes.</summary>
		static void BonusPoints(GameObject container)
		{
			CustomBonusPoints points = Build.Child<CustomBonusPoints>(container, "Bonus Points");
			points._bonusCreditSymbols = new List<SymbolValue> { SymbolValue.Mid3 };
			points._bonusPointsSymbols = new List<SymbolValue> { SymbolValue.Mid3 };
			points._pointsPerSymbol = new List<float> { 1f, 1f, 1f, 1f, 1f };
		}

		/// <summary>
		/// Super Monkey Ball: bananas on the lines pay bonus credits and points, the insta-pay
		/// respins pay their jackpots at once, and the fruit falls, bonus trigger and hero
		/// selection views run after the reels stop.
		/// </summary>
		static void SuperMonkeyBall()
		{
			SlotMachineThemeConfig theme = AddTheme("SMB1", 1, ReelsConfig.ReelsConfiguration.Reels3x5, Symbols(SymbolValue.Mid3, SymbolValue.Hi_Special1, SymbolValue.Jackpot_Symbol, SymbolValue.Mid7), container =>
			{
				BonusPoints(container);
				SurvivorsBonusTrigger trigger = Build.Child<SurvivorsBonusTrigger>(container, "Bonus Trigger");
				trigger.TOTAL_BETS_KEY = "SMB_TOTAL_BETS";
				trigger.TOTAL_BET_KEY = "SMB_TOTAL_BET";
				trigger.BONUS_POINTS_KEY = "SMB_TRIGGER_POINTS";
				trigger.HAS_PLAYED_KEY = "SMB_HASPLAYED";
				CustomInstaPayRespins respins = Build.Child<CustomInstaPayRespins>(container, "Insta Pay Respins");
				respins._jackpots = new[] { new CustomInstaPayRespins.JackpotInfo { _multiplier = 10 } };
				respins._triggerCount = 5;
				CustomAllSymbolTypeReplace fruitFall = Build.Child<CustomAllSymbolTypeReplace>(container, "Fruit Fall");
				fruitFall._typeToReplace = SymbolType.Low;
				fruitFall._typesToReplaceWith = new[] { SymbolValue.Mid1 };
				fruitFall._triggerChance = 0.2f;
				// the hero pick keeps the respins on Mid7, the hero the mechanics pay on
				Build.Child<CustomRespins>(container, "Respins")._symbol = SymbolValue.Mid7;
				Build.Child<CustomInstaPayRespinsFlow>(container, "Insta Pay Respins View").executionOrder = -7;
				Build.Child<SuperMonkeyBallFruitFallFlow>(container, "Fruit Fall View").executionOrder = -6;
				Build.Child<SuperMonkeyBonusTriggerViewFlow>(container, "Bonus Trigger View").executionOrder = -5;
				Build.Child<SuperMonkeyHeroSelectionFlow>(container, "Hero Selection").executionOrder = 5;
			});
			GameObject ui = SpecificUi(theme);
			ui.AddComponent<DarkSymbolsWhenNotInPaylines>();
			ui.AddComponent<SymbolAnimationSkinOverrides>();
			CustomInstaPayRespinsView respinsView = ui.AddComponent<CustomInstaPayRespinsView>();
			respinsView._reelConfig = SingleSymbolReels(theme);
			respinsView._symbolPrefab = Get("single symbol").GetComponent<ReelSymbol2D>();
			respinsView._borderVfx = Prefab("respin border").AddComponent<RespinBorder>().gameObject;
			respinsView._borderVfxFullReel = Prefab("respin border full reel").AddComponent<RespinBorder>().gameObject;
			respinsView._numSymbolsToSpin = 10;
			respinsView._spinTime = 1f;
			respinsView._vfxPowerRange = new FloatRange[5];
			respinsView._firstReelAnim = SymbolArt("smb1 full reel");
			Wired(respinsView);
			Wired(ui.AddComponent<SuperMonkeyBallFruitFall>());
			SuperMonkeyBonusTriggerView trigger = ui.AddComponent<SuperMonkeyBonusTriggerView>();
			trigger._heroSelectPrefab = HeroSelect();
			Wired(trigger);
		}

		/// <summary>The hero pick: four monkeys, each a button that picks it, and the skip button.</summary>
		static RespinSymbolSelection HeroSelect()
		{
			GameObject go = Prefab("smb1 hero select", true);
			RespinSymbolSelection select = go.AddComponent<RespinSymbolSelection>();
			select._intro = new RespinSymbolSelection.IntroObjects { _panel = Build.Child<SkeletonAnimation>(go, "Intro Panel") };
			select._panel = Build.Child(go, "Panel").transform;
			select._monkeysRoot = Build.Child(go, "Monkeys").transform;
			select._monkeys = new SkeletonAnimation[4];
			select._animPrefix = new string[4];
			select._heroSelectVoiceOvers = new FCSoundClip[4];
			select._winVoiceOversPerSymbol = new RespinSymbolSelection.HeroWinVoiceOvers[4];
			for (int i = 0; i < 4; i++)
			{
				GameObject monkey = Build.Child(select._monkeysRoot.gameObject, "Monkey " + (i + 1));
				select._monkeys[i] = monkey.AddComponent<SkeletonAnimation>();
				monkey.AddComponent<UnityEngine.UI.Image>();
				PersistentCall.Add(monkey.AddComponent<UnityEngine.UI.Button>(), select, "OnSelect", i);
				select._winVoiceOversPerSymbol[i] = new RespinSymbolSelection.HeroWinVoiceOvers { _winVoiceOvers = new FCSoundClip[0] };
			}
			select._skipButton = Build.Child(go, "Skip Button");
			select._skipButton.AddComponent<UnityEngine.UI.Image>();
			PersistentCall.Add(select._skipButton.AddComponent<UnityEngine.UI.Button>(), select, "SkipAnimation");
			return select;
		}

		/// <summary>
		/// Cymerio (six reels): sized symbols grow over the board, a whole reel may shift to
		/// wilds, and the spinning reels read their own strips.
		/// </summary>
		static void Cymerio()
		{
			SlotMachineThemeConfig theme = AddTheme("Cymerio", 1, ReelsConfig.ReelsConfiguration.Reels3x6, Symbols(), container =>
			{
				CustomReelShift shift = Build.Child<CustomReelShift>(container, "Reel Shift");
				shift._percentChance = 0.1f;
				// the shift takes out reel 4 (the new wild reel comes in first), the one it shifts on six reels
				shift._eachReelWeight = new[] { 0, 0, 0, 0, 1, 0 };
				shift._reelReplacementType = CustomReelShiftReplacementType.Wilds;
				Build.Child<CustomSpinningReels>(container, "Spinning Reels")._spinningReels = SlotMachineSpinResolverModel.NamedReelsType.special_reel;
				CustomRandomSymbolsWithConditions random = Build.Child<CustomRandomSymbolsWithConditions>(container, "Random Symbols");
				// a whole wild reel (the reel shift's) scatters more wilds
				Build.Set(random, "_triggerSymbols", new CustomRandomSymbolsWithConditions.TriggeringSymbols { _symbols = { SymbolValue.Hi_Wild } });
				Build.Set(random, "_triggerSymbolsFS", new CustomRandomSymbolsWithConditions.TriggeringSymbols { _symbols = { SymbolValue.Hi_Wild } });
				Build.Child<CustomSizedSymbolsFlow>(container, "Sized Symbols").executionOrder = -6;
				Build.Child<CymerioCustomSizedSymbolsViewFlow>(container, "Cymerio Sized Symbols").executionOrder = -5;
			});
			GameObject ui = SpecificUi(theme);
			Build.Set(ui.AddComponent<CustomSizedSymbols>(), "_patterns", new List<CustomSizedSymbols.Pattern> { new CustomSizedSymbols.Pattern { _name = "2x2", _symbol = SymbolValue.Mid1, _width = 2, _height = 2 } });
			Wired(ui.AddComponent<CustomSizedSymbolsView>());
			Wired(ui.AddComponent<CymerioCustomSizedSymbolsView>());
		}

		/// <summary>
		/// Mighty Zeus (4x6): wilds multiply the wins they make, more so in free spins and in the
		/// big bonus, with the reveal animation.
		/// </summary>
		static void Zeus()
		{
			SlotMachineThemeConfig theme = AddTheme("Zeus", 2, ReelsConfig.ReelsConfiguration.Reels4x6, Symbols(), container =>
			{
				WildsMultiplier wilds = Build.Child<WildsMultiplier>(container, "Wilds Multiplier");
				wilds._multiplierLogic = WildsMultiplier.MultiplierLogic.ConstantMultiplier;
				wilds._constantMulitplier = 2;
				Build.Child<FreeSpinsMultipliers>(container, "Free Spins Multipliers");
				CustomWildMultiplierBigBonus bigBonus = Build.Child<CustomWildMultiplierBigBonus>(container, "Big Bonus");
				bigBonus._winRanges = new[] { 0f, 10f };
				bigBonus._weightsPerWinRangeRaw = new[] { "1\n1", "1\n1" };
				bigBonus._multiplierValuesRaw = "2,3";
				bigBonus._namedReel = SlotMachineSpinResolverModel.NamedReelsType.special_reel;
				bigBonus._freeSpinsAmount = 5;
				Build.Child<WildMultiplierRevealAnimationFlow>(container, "Wild Multiplier Reveal").executionOrder = -5;
			});
			Wired(SpecificUi(theme).AddComponent<WildMultiplierRevealAnimation>());
		}

		/// <summary>
		/// Buffalo Charge (4x5 ways): the server's wild reels and wilds, scatter pays, free spins
		/// by scatter count, combination pays, coin rewards, and free spins whose count sets the wild multiplier.
		/// </summary>
		static void Buffalo()
		{
			SlotMachineThemeConfig theme = AddTheme("Buffalo", 1, ReelsConfig.ReelsConfiguration.Reels4x5, Symbols(SymbolValue.Hi_Special1), container =>
			{
				Build.Child<CustomBuffaloWilds>(container, "Buffalo Wilds");
				Build.Child<CustomScatterPayout>(container, "Scatter Payout");
				CustomFreeSpinsSimple freeSpins = Build.Child<CustomFreeSpinsSimple>(container, "Free Spins");
				freeSpins._baseGame = new[] { new CustomFreeSpinsSimple.FreeSpinConfig { _scatterCount = 3, _freeSpins = 8 }, new CustomFreeSpinsSimple.FreeSpinConfig { _scatterCount = 4, _freeSpins = 15 } };
				freeSpins._freeGame = freeSpins._baseGame;
				CustomCombinationPayouts combinations = Build.Child<CustomCombinationPayouts>(container, "Combinations");
				CustomCombinationPayouts.Combination mixed = new CustomCombinationPayouts.Combination();
				mixed._name = "any mid";
				mixed._payouts = new CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble[] { 0, 0, 10, 20, 40 };
				mixed._symbols = new List<CustomCombinationPayouts.Combination.SymbolGroup> { new CustomCombinationPayouts.Combination.SymbolGroup { _s = new List<SymbolValue> { SymbolValue.Mid1, SymbolValue.Mid2 } } };
				combinations._combinations.Add(mixed);
				Build.Child<CustomCoinRewards>(container, "Coin Rewards")._coinsPerSymbol = 1;
				WildsMultiplier wilds = Build.Child<WildsMultiplier>(container, "Wilds Multiplier");
				wilds._multiplierLogic = WildsMultiplier.MultiplierLogic.DependsOnNumberOfFreeSpins;
				Build.Child<FreeSpinsWithMultipliers>(container, "Free Spins With Multipliers");
			});
			theme._use1024Paylines = true;
		}

		/// <summary>
		/// Secrets of Camelot (3x3): random wilds, the free spins' reel set picked by symbol, the
		/// free spins' reward symbols and bonus bar, reel reposition, collectible bonus symbols,
		/// and the general flow steps (delay, event, mux, review, symbol land, stop and partial
		/// animations, locked reels, transitions, expanding symbols); the review popup flow is
		/// Showdown's.
		/// </summary>
		static void KingArthur()
		{
			SlotMachineThemeConfig theme = AddTheme("KingArthur", 3, ReelsConfig.ReelsConfiguration.Reels3x3, Symbols(SymbolValue.Mid4, SymbolValue.Mid5, SymbolValue.Hi_Special1), container =>
			{
				Build.Child<CustomRandomSymbols>(container, "Random Wilds")._triggerChance = 0.2f;
				CustomFreeSpinsReelStripPick pick = Build.Child<CustomFreeSpinsReelStripPick>(container, "Reel Strip Pick");
				pick._symbolWeights = new[] { new SymbolValueWeightPair { _symbolValue = SymbolValue.Mid4 }, new SymbolValueWeightPair { _symbolValue = SymbolValue.Mid5 } };
				CustomFreeSpinSymbolReward reward = Build.Child<CustomFreeSpinSymbolReward>(container, "Free Spin Symbol Reward");
				reward._rewardSymbol = SymbolValue.Hi_Special1;
				reward._coinRewardForSymbol = 50;
				reward._rewardsSymbolCountPerReel = new[] { 1, 1, 1 };
				CustomReelReposition reposition = Build.Child<CustomReelReposition>(container, "Reel Reposition");
				reposition._replaceValue = SymbolValue.Hi_Special1;
				CustomBonusFromSymbols bonus = Build.Child<CustomBonusFromSymbols>(container, "Bonus From Symbols");
				bonus._collectibleSymbol = SymbolValue.Low1;
				bonus._pointsForTrigger = 100;
				bonus._pointsKey = "CAMELOT_POINTS";
				bonus._bonusAmountKey = "CAMELOT_BONUS";
				Build.Child<CustomFreeSpinsReelStripPickViewFlow>(container, "Reel Strip Pick View").executionOrder = -9;
				Build.Child<BonusBarFlow>(container, "Bonus Bar").executionOrder = -8;
				Build.Child<CustomBonusFromSymbolsViewFlow>(container, "Bonus From Symbols View").executionOrder = -7;
				Build.Child<ExpandingSymbolsViewFlow>(container, "Expanding Symbols").executionOrder = -6;
				Build.Child<ExpandingSymbolsExtraDelayFlow>(container, "Expanding Symbols Delay").executionOrder = -6;
				Build.Child<SymbolLandAnimationFlow>(container, "Symbol Land").executionOrder = -5;
				Build.Child<CustomSymbolStopAnimationFlow>(container, "Symbol Stop Animation").executionOrder = -5;
				Build.Child<CustomPartialAnimationsFlow>(container, "Partial Animations").executionOrder = -5;
				Build.Child<CustomLockedReelSymbolSwapViewFlow>(container, "Locked Reel Symbol Swap").executionOrder = -4;
				Build.Child<CustomSymbolsLockingReelsViewFlow>(container, "Symbols Locking Reels").executionOrder = -4;
				Build.Child<CustomFreeSpinsTransitionAnimationFlow>(container, "Free Spins Transition").executionOrder = -4;
				DelayFlow delay = Build.Child<DelayFlow>(container, "Delay");
				delay.executionOrder = -3;
				EventFlow events = Build.Child<EventFlow>(container, "Event");
				events.executionOrder = -3;
				MuxFlow mux = Build.Child<MuxFlow>(container, "Mux");
				mux.executionOrder = -2;
				mux._settings._mechanics.Add(Build.Child<DelayFlow>(mux.gameObject, "Mux Delay"));
			});
			GameObject ui = SpecificUi(theme);
			ui.AddComponent<DarkSymbolsWhenNotInPaylines>();
			// the scatters that win free spins turn into buttons: the player picks one (the free spins' reels)
			CustomFreeSpinsReelStripPickView pickView = ui.AddComponent<CustomFreeSpinsReelStripPickView>();
			CustomFreeSpinsReelStripPickButton pickButton = Prefab("kingarthur pick button", true).AddComponent<CustomFreeSpinsReelStripPickButton>();
			pickButton._button = UiButton(pickButton.gameObject, "Button");
			PersistentCall.Add(pickButton._button, pickButton, "OnClick");
			pickView._buttonPrefab = pickButton;
			CustomFreeSpinsPickResultsWindow pickResults = Prefab("kingarthur pick results", true).AddComponent<CustomFreeSpinsPickResultsWindow>();
			Build.Set(pickResults, "_closeButton", UiButton(pickResults.gameObject, "Close Button"));
			Wired(pickResults);
			pickView._window = pickResults;
			pickView._notPickedSymbols = new[] { SymbolValue.Mid4, SymbolValue.Mid5, SymbolValue.Mid1, SymbolValue.Mid2 };
			Wired(pickView);
			ui.AddComponent<CustomSizedSymbols>();
			Wired(ui.AddComponent<CustomSizedSymbolsView>());
			Wired(ui.AddComponent<CustomBackgroundChanger>());
			Wired(ui.AddComponent<CustomUIPlugins>());
			Wired(ui.AddComponent<CustomFreeSpinSymbolRewardView>());
			FillBar bar = ui.AddComponent<FillBar>();
			bar._fxProgressBar = Build.Child<FxProgressBar>(ui, "Fx Progress Bar");
			bar._fxProgressBar._SpriteOutlineMaskGameObject = new GameObject("Outline Mask", typeof(RectTransform));
			bar._fxProgressBar._SpriteOutlineMaskGameObject.AddComponent<UnityEngine.UI.Image>();
			bar._fxProgressBar._SpriteOutlineMaskGameObject.transform.SetParent(bar._fxProgressBar.transform, false);
			Wired(bar._fxProgressBar);
			Wired(bar);
			bar._progress = Build.Child<ProgressBar>(ui, "Progress");
			bar._progress.GetComponent<ProgressBar>()._barT = bar._progress.transform;
			Wired(ui.AddComponent<BonusPanel>());
			Wired(ui.AddComponent<CustomSpineBackgroundWrapper>());
			CustomBonusFromSymbolsView bonusView = ui.AddComponent<CustomBonusFromSymbolsView>();
			GameObject flying = Prefab("kingarthur bonus symbol");
			CustomBonusFromSymbolsAnimator animator = flying.AddComponent<CustomBonusFromSymbolsAnimator>();
			Build.Set(animator, "_text", Build.Text(flying, "Bonus"));
			Build.Set(animator, "_flyingObject", Build.Child(flying, "Flying"));
			Build.Set(animator, "_nonFlyingObjects", Build.Child(flying, "Non Flying"));
			Build.Set(bonusView, "_symbolPrefab", flying.transform);
			Wired(bonusView);
			Wired(ui.AddComponent<ExpandingSymbolsView>());
			Wired(ui.AddComponent<CustomSymbolStopAnimation>());
			Wired(ui.AddComponent<CustomPartialSymbolAnimationManager>());
			Wired(ui.AddComponent<CustomLockedReelSymbolSwapView>());
			Wired(ui.AddComponent<CustomSymbolsLockingReelsView>());
			Wired(ui.AddComponent<CustomFreeSpinsTransitionAnimation>());
			Wired(Build.Child<SymbolLandAnimation>(ui, "Symbol Land Animation"));
		}
	}
}
