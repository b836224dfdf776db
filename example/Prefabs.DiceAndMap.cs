/*
 * Builds the dice board event's prefabs and the zeus machine's map progress bonus in code.
 * RegisterDiceAndMap makes the launcher tile, two side-bar variants, the dice window and the board
 * window, then calls DiceBoard, DiceBonus and MapProgress in turn. The board and the bonus each
 * create their smaller node prefabs first and store them on the parent component. MapProgress
 * attaches a mechanic to the existing zeus mechanics container, sets its tables and keys, and
 * builds the jail map, wheel, banner and bar that the view points to. Animator-driven steps are
 * wired through ClipEvents, which pairs method names with times.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The dice board event (PiratesBooty): its lobby tile (the promo's tile), the machine's side bar
	/// and dice window (the in-game bundle), the board window with its board and dig bonus (the
	/// board bundle); the board's animator clips call the roll and the bonus at their times.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterDiceAndMap(PrefabFootprintConfig footprint)
		{
			UITileNew tile = Tile("tile-dice-game");
			DiceGameLauncher launcher = tile.gameObject.AddComponent<DiceGameLauncher>();
			launcher._cardImage = tile._artRoot.gameObject.AddComponent<Image>();
			// The art is loaded from Resources under the tile's own name. Resources.Load returns
			// null when no such sprite exists, which leaves the image without a sprite.
			launcher._cardImage.sprite = Resources.Load<Sprite>("tile-dice-game");

			// Both side-bar names get the same build, so a field added in this loop reaches both.
			foreach (string name in new[] { "DiceGameSideBar-PiratesBooty", "DiceGameSideBarTablet-PiratesBooty" })
			{
				DiceGameSideBar bar = Prefab(name, true).AddComponent<DiceGameSideBar>();
				bar._root = (RectTransform)bar.transform;
				bar._progressBar = StarBar(Build.Child(bar.gameObject, "Progress"));
				bar._progressText = Build.Text(bar.gameObject, "Progress Text");
				bar._tooltipRoot = (RectTransform)Build.Child(bar.gameObject, "Tooltip").transform;
				// The View and Info buttons go to ViewButtonClicked and ToggleTooltip on the bar
				// itself.
				PersistentCall.Add(UiButton(bar.gameObject, "View Button"), bar, "ViewButtonClicked");
				PersistentCall.Add(UiButton(bar.gameObject, "Info Button"), bar, "ToggleTooltip");
			}

			DiceGameDiceWindow dice = Window<DiceGameDiceWindow>("DiceGameDiceWindow-PiratesBooty");
			dice._diceText = Build.Text(dice._root.gameObject, "Rolls");
			Press(dice._root.gameObject, "Launch Button", dice, "Launch");

			DiceGameWindow w = Window<DiceGameWindow>("DiceGameWindow-PiratesBooty");
			GameObject root = w._root.gameObject;
			// The event name matches the -PiratesBooty suffix of the prefab names built in this
			// file.
			w._eventName = "PiratesBooty";
			w._boardGameCg = Build.Child<CanvasGroup>(root, "Board Root");
			w._boardGameRoot = w._boardGameCg.transform;
			w._mapClickBlock = Build.Child<Image>(root, "Click Block");
			w._windowRoot = Build.Child(root, "Map");
			w._mapRoot = (RectTransform)w._windowRoot.transform;
			// The three card arrays are created with the same length and filled in one loop, so
			// index i in each belongs to Card i + 1.
			w._cardText = new TextBoxProxy[3];
			w._cardImages = new Image[3];
			w._cardRewards = new TextBoxProxy[3];
			for (int i = 0; i < 3; i++)
			{
				GameObject card = Build.Child(w._windowRoot, "Card " + (i + 1));
				w._cardImages[i] = card.AddComponent<Image>();
				// Each card's call carries its loop index i as an extra argument, so Card 1 passes
				// 0 and Card 3 passes 2.
				PersistentCall.Add(card.AddComponent<WindowButton>(), w, "CardClicked", i);
				w._cardText[i] = Build.Text(card, "Status");
				w._cardRewards[i] = Build.Text(card, "Reward");
			}
			w._finalRewardText = Build.Text(w._windowRoot, "Final Reward");
			Press(w._windowRoot, "Close Button", w, "HideMap");
			// Debug holds two buttons, one for AddRolls and one for ResetSaveData.
			w._debugButtonRoot = Build.Child(root, "Debug");
			Press(w._debugButtonRoot, "Add Rolls", w, "AddRolls");
			Press(w._debugButtonRoot, "Reset", w, "ResetSaveData");
			// The board, the bonus and the map progress are built after the window, and the window
			// does not refer to them here.
			DiceBoard();
			DiceBonus();
			MapProgress();
		}

		/// <summary>Ten spaces (a warp on the sixth), the player's token, the die's faces, roll and close buttons.</summary>
		static void DiceBoard()
		{
			GameObject go = Prefab("DiceGameBoard-PiratesBooty", true);
			DiceGameBoard board = go.AddComponent<DiceGameBoard>();
			go.AddComponent<Animator>();
			// Four node prefabs are made before the layout: plain, prize, warp and final. The
			// final one reuses the plain DiceGameBoardNode type.
			board._nodePrefab = Prefab("dice-game-node").AddComponent<DiceGameBoardNode>();
			board._nodePrizePrefab = Prefab("dice-game-node-prize").AddComponent<DiceGameBoardNodePrize>();
			board._nodeFastForwardPrefab = Prefab("dice-game-node-warp").AddComponent<DiceGameBoardNodeFastForward>();
			board._nodeFinalPrefab = Prefab("dice-game-node-final").AddComponent<DiceGameBoardNode>();
			// Two shared config assets: every ordinary space uses hop and the sixth uses warp.
			// Both hop at power 40 over 0.3. Warp adds a longer jump at twice both values, 80 over
			// 0.6, and has _fastForwardIndex 8.
			DiceGameBoardNodeConfig hop = ScriptableObject.CreateInstance<DiceGameBoardNodeConfig>();
			hop._jumpPower = 40f;
			hop._jumpTime = 0.3f;
			DiceGameBoardNodeFastForwardConfig warp = ScriptableObject.CreateInstance<DiceGameBoardNodeFastForwardConfig>();
			warp._jumpPower = 40f;
			warp._jumpTime = 0.3f;
			warp._fastForwardIndex = 8;
			warp._fastForwardJumpPower = 80f;
			warp._fastForwardJumpTime = 0.6f;
			// Ten spaces are set 80 apart on x: Node 1 at 0, Node 6 at 400 and Node 10 at 720. The
			// i == 5 test gives the warp config to index 5, which is Node 6.
			board._nodeConfig = new DiceGameBoard.NodePrefabConfig[10];
			for (int i = 0; i < board._nodeConfig.Length; i++)
			{
				Transform spot = Build.Child(go, "Node " + (i + 1)).transform;
				spot.localPosition = new Vector3(i * 80f, 0f, 0f);
				board._nodeConfig[i] = new DiceGameBoard.NodePrefabConfig { _nodePosition = spot, _config = i == 5 ? warp : hop };
			}
			// This index, 6, is set separately from the warp config's _fastForwardIndex of 8.
			board._finalNodeFastForwardIndex = 6;
			board._player = Build.Child<DiceGameBoardPlayer>(go, "Player");
			board._chestRewardText = Build.Text(go, "Chest Reward");
			board._topBarRewardText = Build.Text(go, "Top Bar Reward");
			board._rollsRemaining = Build.Text(go, "Rolls Remaining");
			board._coinRewardtext = Build.Text(go, "Coin Reward");
			board._noRollsTip = Build.Child(go, "No Rolls Tip");
			// Six die faces: index 0 to 5 holds Die 1 to Die 6.
			board._diceNumbers = new GameObject[6];
			for (int i = 0; i < 6; i++)
				board._diceNumbers[i] = Build.Child(go, "Die " + (i + 1));
			board._showDiceDelay = 0.3f;
			PersistentCall.Add(UiButton(go, "Roll Button"), board, "RollButtonClicked");
			PersistentCall.Add(UiButton(go, "Map Button"), board, "HideBoardGame");
			PersistentCall.Add(UiButton(go, "Close Button"), board, "CloseWindow");
			PersistentCall.Add(UiButton(go, "Tutorial Exit Button"), board, "TutorialExitButtonClicked");
			// The DiceExit clip lists ShowRandomDieSide and PlayDieRollSound both at 0.1,
			// ShowRealDieSide at 0.5 and RollDice at 0.6, so the real face is shown before
			// RollDice is called. The ToBonus clip calls StartBonusGame at 0.5. Both are marked
			// _triggerOnly.
			ClipEvents.Add(go, board, "DiceExit", "ShowRandomDieSide", 0.1f, "PlayDieRollSound", 0.1f, "ShowRealDieSide", 0.5f, "RollDice", 0.6f)._triggerOnly = true;
			ClipEvents.Add(go, board, "ToBonus", "StartBonusGame", 0.5f)._triggerOnly = true;
		}

		/// <summary>Eight mounds to dig (three digs a round), the shovel, and the two summary screens.</summary>
		static void DiceBonus()
		{
			// The mound prefab is built first because DiceGameBonus stores it as _nodePrefab.
			GameObject node = Prefab("dice-game-bonus-node", true);
			DiceGameBonusNode mound = node.AddComponent<DiceGameBonusNode>();
			mound._moundImage = Build.Child<Image>(node, "Mound");
			mound._holeImage = Build.Child<Image>(node, "Hole");
			mound._prizeCg = Build.Child<CanvasGroup>(node, "Prize");
			mound._coinImage = Build.Child<Image>(mound._prizeCg.gameObject, "Coin");
			mound._coinRewardText = Build.Text(mound._prizeCg.gameObject, "Amount");
			// Under each mound, the prize group with its coin and amount starts hidden.
			mound._prizeCg.gameObject.SetActive(false);
			PersistentCall.Add(UiButton(node, "Button"), mound, "OnClick");

			GameObject go = Prefab("DiceGameBonus-PiratesBooty", true);
			DiceGameBonus bonus = go.AddComponent<DiceGameBonus>();
			bonus._nodePrefab = mound;
			// There are eight mound positions and three shovel images; in each array, index i
			// holds child i + 1.
			bonus._nodePositions = new Transform[8];
			for (int i = 0; i < bonus._nodePositions.Length; i++)
				bonus._nodePositions[i] = Build.Child(go, "Mound " + (i + 1)).transform;
			bonus._shovelsRemaining = new Image[3];
			for (int i = 0; i < 3; i++)
				bonus._shovelsRemaining[i] = Build.Child<Image>(go, "Shovel " + (i + 1));
			bonus._chestRewardText = Build.Text(go, "Chest Reward");
			bonus._digsRemainingText = Build.Text(go, "Digs Remaining");
			bonus._shovelRoot = Build.Child(go, "Shovel").transform;
			bonus._shovelAnimator = bonus._shovelRoot.gameObject.AddComponent<Animator>();
			bonus._bonusAnimator = go.AddComponent<Animator>();
			bonus._shovelRevealDelay = 0.3f;
			// The chest sprite is loaded from Resources by name and is null if no such sprite
			// exists.
			bonus._chestPrizeSprite = Resources.Load<Sprite>("dice-game-chest");
			// The jackpot and no-jackpot screens both start hidden. Their Collect buttons call
			// HideJackpotScreen and CloseBonus respectively.
			bonus._jackpotRoot = Build.Child<CanvasGroup>(go, "Jackpot");
			bonus._jackpotText = Build.Text(bonus._jackpotRoot.gameObject, "Amount");
			PersistentCall.Add(UiButton(bonus._jackpotRoot.gameObject, "Collect Button"), bonus, "HideJackpotScreen");
			bonus._jackpotRoot.gameObject.SetActive(false);
			bonus._completeNoJackpotCg = Build.Child<CanvasGroup>(go, "Complete");
			bonus._completeNoJackpotText = Build.Text(bonus._completeNoJackpotCg.gameObject, "Amount");
			bonus._nodesRemaining = Build.Text(bonus._completeNoJackpotCg.gameObject, "Mounds Left");
			PersistentCall.Add(UiButton(bonus._completeNoJackpotCg.gameObject, "Collect Button"), bonus, "CloseBonus");
			bonus._completeNoJackpotCg.gameObject.SetActive(false);
		}
		/// <summary>
		/// Zeus' map progress: the Mid2 symbols fill the bar, each full step opens the jail map (its
		/// reveal), then the step's wheel (spun by its button) pays coins on the step's average bet;
		/// the wheel's and the banner's clips call their show and close events.
		/// </summary>
		static void MapProgress()
		{
			GameObject container = Get("mechanics - zeus");
			// The map progress mechanic is a child of the zeus mechanics object returned by Get.
			MapProgressBonus mechanic = Build.Child<MapProgressBonus>(container, "Map Progress");
			mechanic._progressBarSymbol = SymbolValue.Mid2;
			// These tables are tab- and newline-separated text. The symbol table and the feature
			// table each have four rows, as many as the four steps JailMap builds. The wheel table
			// has six rows of three columns.
			mechanic._progressBarSymbolsForMapStepRaw = "40\t60\n40\t60\n40\t60\n40\t60";
			mechanic._featurePerMapStepRaw = "0\n0\n0\n0";
			mechanic._wheelWeightsRaw = "0\t5\t1\n0\t10\t2\n0\t20\t1\n0\t8\t2\n0\t50\t1\n0\t15\t2";
			mechanic._progressBarPointsKey = "ZEUS_MAP_POINTS";
			mechanic._mapStepKey = "ZEUS_MAP_STEP";
			mechanic._allMapBetsKey = "ZEUS_MAP_BETS";
			mechanic._allMapBetsCountKey = "ZEUS_MAP_BET_COUNT";
			mechanic._prevStepBetsKey = "ZEUS_STEP_BETS";
			mechanic._prevStepBetsCountKey = "ZEUS_STEP_BET_COUNT";
			ViewFlow(container, "MapProgressBonusView", true, -4);

			GameObject ui = Get("specific ui - zeus");
			// The view goes on the existing zeus UI object, and its map, wheel and banner are
			// filled in below.
			MapProgressBonusView view = ui.AddComponent<MapProgressBonusView>();
			view._mapShowTime = 2f;
			view._map = JailMap();

			GameObject go = Prefab("map progress wheel - zeus", true);
			MapProgressBonusWheel wheel = go.AddComponent<MapProgressBonusWheel>();
			// The wheel's slice prefab is taken from an existing bonus wheel slice object.
			wheel._slicePrefab = Get("bonus wheel slice").GetComponent<BonusWheelSlice>();
			SpinBody(wheel, go);
			wheel._tapToSpinText = Build.Child<CanvasGroup>(go, "Tap To Spin");
			wheel._spinButton = UiButton(go, "Spin Button");
			PersistentCall.Add(wheel._spinButton, wheel, "SpinButtonPressed");
			wheel._animator = go.AddComponent<Animator>();
			// ShowComplete is listed at 0.5 with no event name. DestroyAfterHide follows the Hide
			// name at 0.5 and is trigger-only.
			ClipEvents.Add(go, wheel, null, "ShowComplete", 0.5f);
			ClipEvents.Add(go, wheel, "Hide", "DestroyAfterHide", 0.5f)._triggerOnly = true;
			view._wheel = wheel;

			GameObject bannerGo = Prefab("map progress banner - zeus", true);
			// Wired runs before _bigBonusTextsRoot is read on the lines below. This method never
			// assigns that field, so the x2 text's parent comes from whatever the banner already
			// holds.
			MapProgressBonusBanner banner = Wired(bannerGo.AddComponent<MapProgressBonusBanner>(), 1);
			banner._animator = bannerGo.AddComponent<Animator>();
			banner._bigBonusMultiplierTexts = new[] { Build.Child(banner._bigBonusTextsRoot, "x2") };
			PersistentCall.Add(UiButton(bannerGo, "Button"), banner, "Hide");
			ClipEvents.Add(bannerGo, banner, "Close", "OnAnimComplete", 0.5f)._triggerOnly = true;
			view._banner = banner;

			MapProgressBonusBar bar = Build.Child<MapProgressBonusBar>(ui, "Map Bar");
			// Flying symbols come from their own prefab, aim at the bar's own transform and take
			// 0.5.
			bar._flySymbol = Prefab("map progress fly symbol - zeus").transform;
			bar._flyTarget = bar.transform;
			bar._flyTime = 0.5f;
			// Six FloatRange entries are created, and none is assigned here, so each keeps its
			// default.
			bar._flyPowerRange = new FloatRange[6];
			bar._progressBar = StarBar(Build.Child(bar.gameObject, "Progress"));
			PersistentCall.Add(UiButton(bar.gameObject, "Button"), bar, "OnClick");
		}

		/// <summary>The jail map: four steps (the last a key step) with their barricades, zombies and walk points, one survivor, the fog.</summary>
		static JailMapProgressBonusMap JailMap()
		{
			GameObject go = Prefab("map progress map - zeus", true);
			JailMapProgressBonusMap map = go.AddComponent<JailMapProgressBonusMap>();
			map._fogAnimator = go.AddComponent<Animator>();
			map._fogObjects = new[] { Build.Child(go, "Fog") };
			// The fourth step, index 3, is marked as a key step twice: here in _keySteps and by
			// the i == 3 test below. Changing one without the other leaves them disagreeing.
			map._keySteps = new[] { 3 };
			map._overlayButton = Build.Child(go, "Overlay Button");
			JailMapProgressBonusCharacter survivor = Build.Child<JailMapProgressBonusCharacter>(go, "Survivor");
			// The survivor and each zombie get a SkeletonAnimation, stored in _anim.
			survivor._anim = survivor.gameObject.AddComponent<SkeletonAnimation>();
			map._playerChars = new[] { survivor };
			map._steps = new JailMapProgressBonusStep[4];
			for (int i = 0; i < map._steps.Length; i++)
			{
				JailMapProgressBonusStep step = Build.Child<JailMapProgressBonusStep>(go, "Step " + (i + 1));
				step._keyStep = i == 3;
				step._overlayRoot = Build.Child(step.gameObject, "Overlay");
				step._overlayRoot.AddComponent<Image>();
				JailMapProgressBonusCharacter zombie = Build.Child<JailMapProgressBonusCharacter>(step.gameObject, "Zombie");
				zombie._anim = zombie.gameObject.AddComponent<SkeletonAnimation>();
				step._zombies = new[] { zombie };
				GameObject walk = Build.Child(step.gameObject, "Walk");
				// Each step's single walk point sits 100 further along x than the last: Step 1 at
				// 100, Step 4 at 400.
				Build.Child(walk, "Point").transform.localPosition = new Vector3(100f * (i + 1), 0f, 0f);
				step._walkPointsRoot = new[] { walk };
				// The step goes through Wired after its fields are set, and the map stores the
				// value Wired returns.
				map._steps[i] = Wired(step, 1);
			}
			return map;
		}
	}
}
