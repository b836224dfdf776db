using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The themes that carry the game's bonus games: their trigger symbols (Hi_Bonus) in the
	/// strips and paytable, MiniGameFlow (or the feature's own flow) in their mechanics, and the
	/// bonus game prefabs with the components, children, buttons and pick items the games read.
	/// </summary>
	public static partial class Prefabs
	{
		/// <summary>The theme whose bonus game (a MiniGameSelector) offers the pick, wheel, clue and pachinko games.</summary>
		public const string BonusThemeId = "Treasure";

		/// <summary>The theme whose AlternatingBonusGame picks the bonus game by the symbol beside two bonus wilds.</summary>
		public const string AlternatingThemeId = "Alternate";

		/// <summary>The theme whose CustomUpgradeWheel spins an upgrade wheel on three wheel scatters.</summary>
		public const string UpgradeThemeId = "Upgrade";

		static readonly SymbolValue[] BonusSymbols = { SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3, SymbolValue.Low4, SymbolValue.Mid1, SymbolValue.Hi_Wild, SymbolValue.Hi_Bonus };

		static void RegisterBonus(PrefabFootprintConfig footprint)
		{
			SlotMachineThemeConfig theme = AddTheme(BonusThemeId, 1, ReelsConfig.ReelsConfiguration.Reels3x5, BonusSymbols, container => Build.Child<MiniGameFlow>(container, "Mini Game").executionOrder = -2);
			theme._miniGameFromResources = true;
			// the congratulations banner a bonus game ends with counts its win up for 2 s
			RangedWinVariable congratulations = ScriptableObject.CreateInstance<RangedWinVariable>();
			Build.Serialized(congratulations);
			congratulations._countUpTime._useConstant = true;
			congratulations._countUpTime._constantValue = 2f;
			Settings._soundSettings._congratulations = congratulations;
			TreasurePrize coinPrize = Prefab("bonus-coin-prize").AddComponent<TreasurePrize>();
			coinPrize._type = TreasurePrizeType.CoinVariableAmount;

			GameObject go = Prefab("bonus game - " + BonusThemeId, true);
			MiniGameSelector selector = go.AddComponent<MiniGameSelector>();
			selector._genericCoinPrize = coinPrize;
			selector._mainPanel = Build.Child(go, "Panel");
			selector._minigames = new List<MiniGameSelector.MinigameEntry>();
			selector._buttons = new List<MiniGameSelectorButton>();
			SelectorGame(selector, "Pick", ProgressivePickGamePrefab(coinPrize));
			SelectorGame(selector, "Wheel", WheelGamePrefab(coinPrize));
			SelectorGame(selector, "Clue", ClueGamePrefab(coinPrize));

			// two bonus wilds on reels 1-3 with Hi_Special2 on reel 4 start the wheel, with
			// Hi_Special3 on reel 5 the pick game, with Hi_Special1 on reel 3 free spins
			AddTheme(AlternatingThemeId, 1, ReelsConfig.ReelsConfiguration.Reels3x5, new[] { SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3, SymbolValue.Low4, SymbolValue.Mid1, SymbolValue.Hi_Wild, SymbolValue.Hi_Bonus, SymbolValue.Hi_Special1, SymbolValue.Hi_Special2, SymbolValue.Hi_Special3 }, container =>
			{
				AlternatingBonusGame alternating = Build.Child<AlternatingBonusGame>(container, "Alternating Bonus");
				alternating._lastWildBonusReel = 2;
				alternating._scatterReel = 2;
				alternating._bonus1Reel = 3;
				alternating._bonus2Reel = 4;
				alternating._bonus1Prefab = Get("bonus game - wheel");
				alternating._bonus1Type = SlotMachineBonusGameType.Wheel;
				alternating._bonus2Prefab = Get("bonus game - progressive pick");
				alternating._bonus2Type = SlotMachineBonusGameType.ProgressivePick;
				Build.Child<MiniGameFlow>(container, "Mini Game");
			});

			// exactly three Hi_Special1 spin the upgrade wheel; its rounds' picks come with the spin
			SlotMachineThemeConfig upgrade = AddTheme(UpgradeThemeId, 1, ReelsConfig.ReelsConfiguration.Reels3x5, new[] { SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3, SymbolValue.Low4, SymbolValue.Mid1, SymbolValue.Hi_Wild, SymbolValue.Hi_Special1 }, container =>
			{
				CustomUpgradeWheel wheel = Build.Child<CustomUpgradeWheel>(container, "Upgrade Wheel");
				wheel._wheelSymbolValue = SymbolValue.Hi_Special1;
				wheel._triggerCount = 3;
				wheel._wheelData = new[] { new CustomUpgradeWheel.WheelInfo { _multipliers = new double[] { 2, 5, 10 } }, new CustomUpgradeWheel.WheelInfo { _multipliers = new double[] { 20, 50 } } };
				wheel._jackpotMultiplier = 100;
				MechanicViewFlow view = Build.Child<MechanicViewFlow>(container, "Upgrade Wheel View");
				view._mechanicViewName = typeof(CustomUpgradeWheelView).Name;
				view._blocking = true;
				view.executionOrder = -1;
			});
			upgrade._themeSpecificUIObjectPrefab.AddComponent<CustomUpgradeWheelView>()._wheelPrefab = UpgradeWheelPrefab();
		}

		/// <summary>A game the selector offers, and its button on the selector's panel.</summary>
		static void SelectorGame(MiniGameSelector selector, string name, GameObject game)
		{
			MiniGameSelector.MinigameEntry entry = new MiniGameSelector.MinigameEntry();
			entry._name = name;
			entry._game = game;
			selector._minigames.Add(entry);
			GameObject button = Build.Child(selector._mainPanel, name);
			button.AddComponent<Image>();
			MiniGameSelectorButton selectorButton = button.AddComponent<MiniGameSelectorButton>();
			selectorButton._gameName = name;
			PersistentCall.Add(button.AddComponent<Button>(), selectorButton, "OnClickEvent");
			selector._buttons.Add(selectorButton);
		}

		static Button UiButton(GameObject parent, string name)
		{
			GameObject go = Build.Child(parent, name);
			go.AddComponent<Image>();
			return go.AddComponent<Button>();
		}

		static TextAsset BonusData(string name)
		{
			return Resources.Load<TextAsset>("themes/" + name);
		}

		/// <summary>The progressive pick game: chests on six spots, three lives, the prize reveal.</summary>
		static GameObject ProgressivePickGamePrefab(TreasurePrize coinPrize)
		{
			GameObject go = Prefab("bonus game - progressive pick", true);
			ProgressivePickGame game = go.AddComponent<ProgressivePickGame>();
			game._genericCoinPrize = coinPrize;
			game._configWeights = BonusData("treasure-pick");
			GameObject chests = Build.Child(go, "Chests");
			game._chestPositions = new Transform[6];
			for (int i = 0; i < game._chestPositions.Length; i++)
				game._chestPositions[i] = Build.Child(chests, "Chest " + (i + 1)).transform;
			GameObject lives = Build.Child(go, "Lives");
			game._lifeIcons = new[] { Build.Child(lives, "Life 1"), Build.Child(lives, "Life 2"), Build.Child(lives, "Life 3") };
			game._winningsText = Build.Text(go, "Winnings");

			GameObject chest = Prefab("progressive-pick-chest", true);
			ProgressivePickChest chestView = chest.AddComponent<ProgressivePickChest>();
			chestView._t = chest.transform;
			chestView._uGUIButton = chest.AddComponent<Button>();
			chest.AddComponent<Image>();
			chestView._canvasGroup = chest.AddComponent<CanvasGroup>();
			game._chestPrefab = chestView;

			GameObject prize = Prefab("progressive-pick-prize", true);
			ProgressivePickPrize prizeView = prize.AddComponent<ProgressivePickPrize>();
			List<ProgressivePickPrize.PrizeVisual> visuals = new List<ProgressivePickPrize.PrizeVisual>();
			foreach (ProgressivePick.PrizeType type in new[] { ProgressivePick.PrizeType.Coins, ProgressivePick.PrizeType.Multiplier, ProgressivePick.PrizeType.Skull, ProgressivePick.PrizeType.Grail })
			{
				ProgressivePickPrize.PrizeVisual visual = new ProgressivePickPrize.PrizeVisual();
				visual._tag = type.ToString();
				visual._root = Build.Child<Image>(prize, type.ToString()).gameObject;
				visuals.Add(visual);
			}
			prizeView._visuals = visuals.ToArray();
			prizeView._amountText = Build.Text(prize, "Amount");
			prizeView._countText = Build.Text(prize, "Count");
			game._prizePrefab = prizeView;
			return go;
		}
	
		/// <summary>
		/// The wheel game and its wheel: twelve slices on a body the code turns, each with a
		/// trigger at its rim that the pointer's peg feels passing, the spin button and the win
		/// shown until collected.
		/// </summary>
		static GameObject WheelGamePrefab(TreasurePrize coinPrize)
		{
			const float rim = 200f;
			GameObject go = Prefab("bonus game - wheel", true);
			BonusWheelGame game = go.AddComponent<BonusWheelGame>();
			game._genericCoinPrize = coinPrize;
			game._configWeights = BonusData("treasure-wheel");

			GameObject wheelGo = Prefab("bonus wheel", true);
			game._bonusWheelPrefab = wheelGo;
			BonusWheel wheel = wheelGo.AddComponent<BonusWheel>();
			wheel._cameraTransform = Build.Child(wheelGo, "Camera").transform;
			wheel._offscreenY = -800f;
			wheel._showTime = 0.5f;
			wheel._spinButtonY = 100f;
			wheel._showSpinButtonImmediately = true;
			wheel._preSpinVFX = Build.Child(wheelGo, "Pre Spin");
			wheel._duringSpinVFX = Build.Child(wheelGo, "During Spin");
			wheel._postSpinVFX = Build.Child(wheelGo, "Post Spin");
			wheel._lastVisibleSliceClockwise = 9;
			wheel._lastVisibleSliceCounterClockwise = 3;
			wheel._spinRoot = Build.Child<Rigidbody2D>(wheelGo, "Wheel");
			wheel._spinRoot.gravityScale = 0f;
			wheel._spinRoot.angularDrag = 0f;
			BoxCollider2D peg = Build.Child<BoxCollider2D>(wheelGo, "Peg");
			peg.transform.localPosition = new Vector3(0f, rim, 0f);
			peg.size = new Vector2(10f, 10f);
			peg.isTrigger = true;
			wheel._spinSpeed = 300f;
			wheel._spinUp = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			wheel._spinDown = new[] { AnimationCurve.Linear(0f, 1f, 1f, 0f) };
			wheel._stopOffsetMin = 3;
			wheel._stopOffsetMax = 5;
			wheel._spinHoldTime = 1f;
			Button spin = UiButton(wheelGo, "Spin Button");
			wheel._spinButton = (RectTransform)spin.transform;
			PersistentCall.Add(spin, wheel, "Spin", spin);

			GameObject slice = Prefab("bonus wheel slice", true);
			BonusWheelSlice sliceView = slice.AddComponent<BonusWheelSlice>();
			sliceView._slice = slice.AddComponent<Image>();
			sliceView._amountTextNormal = Build.Text(slice, "Amount");
			sliceView._amountTextSpecial = Build.Text(slice, "Special Amount");
			sliceView._amountTextJackpot = Build.Text(slice, "Jackpot Amount");
			sliceView._freeSpinsImage = Build.Child(slice, "Free Spins");
			sliceView._respinImage = Build.Child(slice, "Respin");
			// at the slice's leading edge, half a slice off its middle: it leaves the pointer's peg as
			// the slice comes under the pointer, which the stop (from _lastPass) counts on
			BoxCollider2D edge = slice.AddComponent<BoxCollider2D>();
			edge.offset = new Vector2(rim * Mathf.Sin(15f * Mathf.Deg2Rad), rim * Mathf.Cos(15f * Mathf.Deg2Rad));
			edge.size = new Vector2(10f, 20f);
			wheel._slicePrefab = sliceView;

			BonusWheelGameController controller = wheelGo.AddComponent<BonusWheelGameController>();
			controller._winRoot = Build.Child(wheelGo, "Win");
			controller._winText = Build.Text(controller._winRoot, "Amount");
			controller._showTime = 15f;
			PersistentCall.Add(UiButton(controller._winRoot, "Collect Button"), controller, "Collect");
			return go;
		}
	
		/// <summary>
		/// The clue game: three prize panels with their clue slots, twelve chests on pick buttons,
		/// the bump marker and the end screen with its collect button.
		/// </summary>
		static GameObject ClueGamePrefab(TreasurePrize coinPrize)
		{
			const int prizes = 3, chests = 12;
			GameObject go = Prefab("bonus game - clue", true);
			ClueBonusGame game = go.AddComponent<ClueBonusGame>();
			game._genericCoinPrize = coinPrize;
			game._configWeights = BonusData("treasure-clue");
			game._uiRoot = (RectTransform)go.transform;
			game._gameAreaRoot = Build.Child(go, "Game Area").transform;
			game._introRoot = Build.Child(go, "Intro").transform;
			game._panelsRoot = Build.Child(game._gameAreaRoot.gameObject, "Panels").transform;
			game._panelsSprite = new Sprite[prizes];
			game._panelsColors = new[] { Color.red, Color.green, Color.blue };
			game._pickSVX = new FCSoundClip[5];
			game._trailVFX = new ParticleSystem[prizes];
			game._landVFX = new ParticleSystem[prizes];
			game._winVFX = new ParticleSystem[prizes];
			game._bumpSprite = Build.Child(game._gameAreaRoot.gameObject, "Bump").transform;
			game._prizeViewsRoot = Build.Child(game._gameAreaRoot.gameObject, "Prizes").transform;
			GameObject board = Build.Child(game._gameAreaRoot.gameObject, "Board");
			game._pickButtons = new PickGameButton[chests];
			for (int i = 0; i < chests; i++)
			{
				Button pick = UiButton(board, "Pick " + (i + 1));
				game._pickButtons[i] = pick.gameObject.AddComponent<PickGameButton>();
				game._pickButtons[i]._button = pick;
			}

			GameObject panel = Prefab("clue panel", true);
			ClueBonusGamePanel panelView = panel.AddComponent<ClueBonusGamePanel>();
			panelView._text = Build.Text(panel, "Amount");
			panelView._bumpPos = Build.Child(panel, "Bump Position").transform;
			panelView._background = panel.AddComponent<Image>();
			panelView._clueSlotsRoot = Build.Child(panel, "Clues").transform;
			panelView._clueSlotPrefab = Prefab("clue slot", true).AddComponent<Image>();
			game._panelPrefab = panelView;

			GameObject chest = Prefab("clue chest", true);
			ProgressivePickChest chestView = chest.AddComponent<ProgressivePickChest>();
			chestView._canvasGroup = chest.AddComponent<CanvasGroup>();
			game._chestPrefab = chestView;
			GameObject prize = Prefab("clue prize", true);
			ProgressivePickPrize prizeView = prize.AddComponent<ProgressivePickPrize>();
			List<ProgressivePickPrize.PrizeVisual> visuals = new List<ProgressivePickPrize.PrizeVisual>();
			foreach (ClueBonusGameModel.Prize type in new[] { ClueBonusGameModel.Prize.FirstPrize, ClueBonusGameModel.Prize.SecondPrize, ClueBonusGameModel.Prize.ThirdPrize, ClueBonusGameModel.Prize.Wild, ClueBonusGameModel.Prize.Bump })
			{
				ProgressivePickPrize.PrizeVisual visual = new ProgressivePickPrize.PrizeVisual();
				visual._tag = type.ToString();
				visual._root = Build.Child<Image>(prize, type.ToString()).gameObject;
				visuals.Add(visual);
			}
			prizeView._visuals = visuals.ToArray();
			game._prizePrefab = prizeView;

			GameObject end = Build.Child(go, "End Screen");
			end.SetActive(false);
			game._endScreenRoot = end.transform;
			game._endScreenCoins = Build.Text(end, "Coins");
			Button collect = UiButton(end, "Collect Button");
			PersistentCall.Add(collect, game, "CollectButtonPressed");
			game._endScreenButton = collect.gameObject;
			return go;
		}
	
		/// <summary>A wheel's body that the code spins up, turns and slows onto its slice.</summary>
		static void SpinBody(BonusWheelBaseV2 wheel, GameObject go)
		{
			wheel._spinRoot = Build.Child<Rigidbody2D>(go, "Wheel");
			wheel._spinRoot.gravityScale = 0f;
			wheel._spinUpTime = new FloatRange(0.5f, 1f);
			wheel._speed = 360f;
			wheel._minSpinTime = 2f;
			wheel._spinUp = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			wheel._spinDown = AnimationCurve.Linear(0f, 1f, 2f, 0f);
			wheel._spinDownOffset = 2f;
		}

		/// <summary>The upgrade wheel: a body the code turns to each round's slice, its slices made from the wheel slice prefab.</summary>
		static BonusUpgradeWheel UpgradeWheelPrefab()
		{
			GameObject go = Prefab("upgrade wheel", true);
			BonusUpgradeWheel wheel = go.AddComponent<BonusUpgradeWheel>();
			wheel._slicePrefab = Get("bonus wheel slice").GetComponent<BonusWheelSlice>();
			SpinBody(wheel, go);
			return wheel;
		}
	}
}
