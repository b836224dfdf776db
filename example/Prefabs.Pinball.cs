/*
 * Builds the pinball bonus game and offers it from the Treasure bonus game's selector.
 * RegisterPinball passes the prefab from PinballPrefab to SelectorGame. PinballPrefab sets up the
 * PinballGame with its ball, controls, results and score prefabs, then the environment with its
 * cameras and the table from PinballTablePrefab. The table is laid out in the plane z = 0: the
 * ball starts at x = 4 and is pushed up and to the left across gates at x = 2, 0 and -2, with the
 * drain at the bottom left. The ball, the gates and the drain each carry a CustomTag set from a
 * PinballGame or PinballBall constant.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The pinball game, offered by Treasure's selector: the game with its environment (cameras,
	/// reels root, table root) and the table it builds: the ball's start in the plunger lane and
	/// its trigger, the plunger's push up and to the left past three prize gates (coins,
	/// multiplier, free spins) to the drain, and the flippers; the held control buttons and the
	/// results screen.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterPinball(PrefabFootprintConfig footprint)
		{
			// The bonus game is looked up as "bonus game - " plus BonusThemeId and must already
			// carry a MiniGameSelector, because GetComponent returns null when the component is
			// absent.
			SelectorGame(Get("bonus game - " + BonusThemeId).GetComponent<MiniGameSelector>(), "Pinball", PinballPrefab());
		}

		static GameObject PinballPrefab()
		{
			GameObject go = Prefab("bonus game - pinball");
			PinballGame game = go.AddComponent<PinballGame>();
			// The coin prize comes from the existing "bonus-coin-prize" object, so that object
			// must already be registered when this runs.
			game._genericCoinPrize = Get("bonus-coin-prize").GetComponent<TreasurePrize>();
			game._autoSetPosition = false;
			game._scaleTweenIn = false;
			game._power = new FloatRange(10f, 20f);
			Build.Set(game, "_ballPrefab", PinballBallPrefab().transform);
			Build.Set(game, "_uiPrefab", PinballUIPrefab());
			GameObject results = Prefab("pinball-results", true);
			PinballResultsUI resultsUi = results.AddComponent<PinballResultsUI>();
			resultsUi._coinsText = Build.Text(results, "Coins");
			resultsUi._freeSpinsText = Build.Text(results, "Free Spins");
			PersistentCall.Add(UiButton(results, "Close Button"), resultsUi, "Close");
			Build.Set(game, "_resultsUiPrefab", resultsUi);
			GameObject score = Prefab("pinball-score", true);
			score.AddComponent<ScoreAnimator>()._text = Build.Text(score, "Text");
			// The score prefab is passed as its ScoreAnimator, which is read back with
			// GetComponent from the component added on the line above.
			Build.Set(game, "_scorePrefab", score.GetComponent<ScoreAnimator>());

			PinballEnvironment env = Build.Child<PinballEnvironment>(go, "Environment");
			PinballCameraController cams = Build.Child<PinballCameraController>(env.gameObject, "Cameras");
			cams._mainCamera = Build.Child<Camera>(cams.gameObject, "Main Camera");
			cams._camOverlay = Build.Child<Camera>(cams.gameObject, "Overlay Camera");
			cams._reelsCamera = Build.Child<Camera>(cams.gameObject, "Reels Camera");
			cams._closeView = Build.Child(cams.gameObject, "Close View").transform;
			// Both views sit behind the table on negative z. The close view is 10 units back, and
			// the overall view is 25 units back and 4 units to the left, toward the drain side of
			// the table.
			cams._closeView.localPosition = new Vector3(0f, 0f, -10f);
			cams._overallView = Build.Child(cams.gameObject, "Overall View").transform;
			cams._overallView.localPosition = new Vector3(-4f, 0f, -25f);
			Build.Set(env, "_cam", cams);
			Build.Set(env, "_reelsRoot", Build.Child(env.gameObject, "Reels Root").transform);
			Build.Set(env, "_pinballRoot", Build.Child(env.gameObject, "Table Root").transform);
			Build.Set(env, "_pinballPrefab", PinballTablePrefab().transform);
			return go;
		}

		static GameObject PinballBallPrefab()
		{
			GameObject ball = Prefab("pinball ball");
			ball.AddComponent<Rigidbody>();
			// A radius of 0.25 gives the ball a diameter of 0.5, half the 1-unit width of the
			// plunger trigger and the lane floor.
			ball.AddComponent<SphereCollider>().radius = 0.25f;
			ball.AddComponent<CustomTag>()._tag = PinballGame.TAG_BALL;
			ball.AddComponent<PinballBall>();
			return ball;
		}

		/// <summary>The table: the lane's floor under the ball's start, gates the launched ball flies through, the drain below.</summary>
		static GameObject PinballTablePrefab()
		{
			GameObject go = Prefab("pinball table");
			PinballObjects obj = go.AddComponent<PinballObjects>();
			obj._ballStart = Build.Child(go, "Ball Start").transform;
			obj._ballStart.localPosition = new Vector3(4f, 0f, 0f);
			obj._ballForce = Build.Child(go, "Ball Force").transform;
			obj._ballForce.localPosition = obj._ballStart.localPosition;
			// The force point shares the ball's start. It looks along (-0.6, 0.8, 0), which is
			// already a unit vector (0.36 + 0.64 = 1), so its forward axis points up and to the
			// left, about 53 degrees above the negative x axis.
			obj._ballForce.localRotation = Quaternion.LookRotation(new Vector3(-0.6f, 0.8f, 0f));
			obj._plunger = Build.Child<PinballPlunger>(go, "Plunger");
			// The plunger trigger spans x 3.5 to 4.5 and y -1 to 1, so the ball begins inside it
			// at (4, 0, 0). The solid floor below spans y -1.5 to -0.5, which leaves the bottom of
			// the ball (at y -0.25) 0.25 above the floor.
			obj._trigger = Box(go, "Plunger Trigger", new Vector3(4f, 0f, 0f), new Vector3(1f, 2f, 1f), true).gameObject.AddComponent<PinballPlungerTrigger>();
			Box(go, "Lane Floor", new Vector3(4f, -1f, 0f), Vector3.one, false);
			// Each gate is a thin trigger 10 high, centred on y = 1.5, so it covers y -3.5 to 6.5.
			// A ball that travels left within that band crosses the gates in turn: first the coin
			// gate, then the multiplier gate, then the free spins gate.
			PrizeGate(go, "Coin Gate", 2f, TreasurePrizeType.CoinVariableAmount, 2f);
			PrizeGate(go, "Multiplier Gate", 0f, TreasurePrizeType.Multiplier, 1f);
			PrizeGate(go, "Free Spins Gate", -2f, TreasurePrizeType.FreeSpins, 2f);
			// The drain trigger is 30 wide and 2 high, centred on (-8, -6), so it covers x -23 to
			// 7 and y -7 to -5, just below the flippers at y = -4.
			Box(go, "Drain", new Vector3(-8f, -6f, 0f), new Vector3(30f, 2f, 1f), true).gameObject.AddComponent<CustomTag>()._tag = PinballBall.TAG_DRAIN;
			// There is one flipper on each side, at x = -1 and x = 1, both at y = -4.
			obj._leftFlippers = new[] { Flipper(go, "Left Flipper", -1f) };
			obj._rightFlippers = new[] { Flipper(go, "Right Flipper", 1f) };
			// There are no drop targets or prize groups, so both are set to empty collections
			// rather than left null.
			obj._dropTargets = new PinballDropTarget[0];
			obj._groups = new List<PinballObjects.PrizeGroup>();
			return go;
		}

		/// <summary>
		/// Adds a box collider child at the given local position and size. With trigger set, it
		/// reports overlaps without blocking; otherwise it is a solid surface.
		/// </summary>
		static BoxCollider Box(GameObject parent, string name, Vector3 position, Vector3 size, bool trigger)
		{
			BoxCollider box = Build.Child<BoxCollider>(parent, name);
			box.transform.localPosition = position;
			box.size = size;
			box.isTrigger = trigger;
			return box;
		}

		static PinballPrize PrizeGate(GameObject table, string name, float x, TreasurePrizeType type, float value)
		{
			// Gate boxes are 0.5 wide, 10 high and 1 deep, placed at the given x and at y = 1.5.
			PinballPrize prize = Box(table, name, new Vector3(x, 1.5f, 0f), new Vector3(0.5f, 10f, 1f), true).gameObject.AddComponent<PinballPrize>();
			prize._prizeType = type;
			prize._value = value;
			prize.gameObject.AddComponent<CustomTag>()._tag = PinballGame.TAG_PRIZE;
			return prize;
		}

		static PinballFlipper Flipper(GameObject table, string name, float x)
		{
			PinballFlipper flipper = Build.Child<PinballFlipper>(table, name);
			flipper.transform.localPosition = new Vector3(x, -4f, 0f);
			// The HingeJoint is added with Unity's default settings.
			flipper.gameObject.AddComponent<HingeJoint>();
			return flipper;
		}

		/// <summary>The controls: the plunger button and power bar, the flipper buttons (each reports being held), and the counters.</summary>
		static PinballUI PinballUIPrefab()
		{
			GameObject go = Prefab("pinball-ui", true);
			PinballUI ui = go.AddComponent<PinballUI>();
			ui._creditBalance = Balance(go, "Total Win", CreditBalance.CreditBalanceType.Other);
			ui._freeSpinsText = Build.Text(go, "Free Spins");
			ui._multiplierText = Build.Text(go, "Multiplier");
			ui._plungerControls = Build.Child(go, "Plunger Controls");
			// The three control buttons are wired with PressCall, while the results screen's Close
			// Button uses PersistentCall.
			PressCall.Add(UiButton(ui._plungerControls, "Plunger Button"), ui, "SetPlungerPressed");
			ui._powerBar = Build.Child<Image>(ui._plungerControls, "Power Bar");
			ui._flipperControls = Build.Child(go, "Flipper Controls");
			PressCall.Add(UiButton(ui._flipperControls, "Left Button"), ui, "SetLeftPressed");
			PressCall.Add(UiButton(ui._flipperControls, "Right Button"), ui, "SetRightPressed");
			return ui;
		}
	}
}
