using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The last bonus games and features: each carried by the theme the start builds for it,
	/// with the game's prefab, children, buttons and pick items as the game reads them.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterFeatureGames(PrefabFootprintConfig footprint)
		{
			InformationBar();
			SurvivorsWheel();
			HospitalPickGame();
			SelectorGame(Get("bonus game - " + BonusThemeId).GetComponent<MiniGameSelector>(), "Pachinko", PachinkoPrefab());
		}

		/// <summary>
		/// The pachinko game: a touch on the board drops a ball at its x, the ball falls into the
		/// bucket below and pays its coins; the intro lets drops start and the outro ends the game.
		/// </summary>
		static GameObject PachinkoPrefab()
		{
			GameObject go = Prefab("bonus game - pachinko", true);
			PachinkoGame game = go.AddComponent<PachinkoGame>();
			game._genericCoinPrize = Get("bonus-coin-prize").GetComponent<TreasurePrize>();
			game._use3DPhysics = false;
			game._ballTotal = 5;
			game._endGameManually = true;
			game._introBannerAnimTime = 0.5f;
			game._totalCoinsCreditBalance = Balance(go, "Total Win", CreditBalance.CreditBalanceType.Other);
			game._ballsRemainingText = Build.Text(go, "Balls");
			game._tapTextImage = Build.Child<Image>(go, "Tap Text");
			game._tapTextImage.gameObject.SetActive(false);
			game._ballRoot = Build.Child(go, "Balls Root").transform;
			game._pegPositons = new GameObject[0];
			GameObject buckets = Build.Child(go, "Buckets");
			double[] values = { 1, 2, 5, 2, 1 };
			game._buckets = new PachinkoBucket[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				PachinkoBucket bucket = Build.Child<PachinkoBucket>(buckets, "Bucket " + (i + 1));
				bucket.transform.localPosition = new Vector3((i - 2) * 200f, -300f, 0f);
				bucket._coinValue = values[i];
				bucket._bucketValue = values[i] == 5 ? PachinkoBucket.BucketValue.HIGH : PachinkoBucket.BucketValue.LOW;
				bucket._valueText = Build.Text(bucket.gameObject, "Value");
				BoxCollider2D catcher = bucket.gameObject.AddComponent<BoxCollider2D>();
				catcher.size = new Vector2(200f, 100f);
				catcher.isTrigger = true;
				PachinkoTarget target = bucket.gameObject.AddComponent<PachinkoTarget>();
				target._giveCoins = true;
				target._bucket = bucket;
				game._buckets[i] = bucket;
			}
			PachinkoGameIntroOutro introOutro = go.AddComponent<PachinkoGameIntroOutro>();
			Build.Set(introOutro, "_root", buckets);
			Build.Set(introOutro, "_introAnimTime", 0.5f);
			Build.Set(introOutro, "_disableMainBG", false);

			GameObject ball = Prefab("pachinko ball", true);
			game._ballPrefab = ball.AddComponent<PachinkoBall>();
			game._ballPrefab._t = ball.transform;
			game._ballPrefab._rb2D = ball.AddComponent<Rigidbody2D>();
			game._ballPrefab._rb2D.gravityScale = 100f;
			ball.AddComponent<BoxCollider2D>().size = new Vector2(20f, 20f);
			return go;
		}

		/// <summary>
		/// Hospital's collection bonus: a full meter awards a mini-game play, which MiniGameFlow
		/// starts as the multi-stage pick game ("bonus game - Hospital"): its three levels of six
		/// picks, the advance screen between levels, the multiplier's collect button, and the
		/// reels' transition and the background that the game moves.
		/// </summary>
		static void HospitalPickGame()
		{
			SlotMachineThemeConfig theme = Get("slot machine - hospital").GetComponent<SlotMachineThemeConfig>();
			theme._miniGameFromResources = true;
			Build.Child<MiniGameFlow>(theme._customMechanicsContainer, "Mini Game");
			GameObject ui = Get("specific ui - hospital");
			Wired(ui.AddComponent<CustomFreeSpinsTransitionAnimation>())._waitForInput = false;
			Wired(ui.AddComponent<CustomSpineBackgroundWrapper>());
			Wired(ui.AddComponent<CollectionBonusProgressBarView>());

			GameObject go = Prefab("bonus game - Hospital", true);
			MultiStagePickGameView game = go.AddComponent<MultiStagePickGameView>();
			game._genericCoinPrize = Get("bonus-coin-prize").GetComponent<TreasurePrize>();
			game._prizeListTuningData = "20,40,60,80,100,150\n40,80,120,160,200,300\n100,200,300,400,2,3";
			game._prizePerLevelTuningData = "0,1,1,1\n0,1,1,1\n0,1,1";
			game._finalLevelWeights = "1,1,1,1,1,1";
			game._pickSounds = new List<FCSoundClip> { new FCSoundClip() };
			game._splashScreenRoot = Build.Child(go, "Splash Screen");
			game._splashScreenAnimation = new DG.Tweening.DOTweenAnimation[0];
			game._fadeImage = Build.Child<DG.Tweening.DOTweenAnimation>(go, "Fade");
			GameObject root = Build.Child(go, "Root");
			root.SetActive(false);
			game._root = (RectTransform)root.transform;
			game._totalCoinsCreditBalance = Balance(root, "Total Win", CreditBalance.CreditBalanceType.Other);
			game._coinPileTarget = game._totalCoinsCreditBalance.transform;
			game._pickLevels = new List<PickGameLevel>();
			for (int level = 0; level < 3; level++)
			{
				PickGameLevel pickLevel = Build.Child<PickGameLevel>(root, "Level " + (level + 1));
				pickLevel.gameObject.SetActive(false);
				for (int i = 0; i < 6; i++)
					pickLevel._pickItems.Add(PickItemOf(pickLevel.gameObject, "Pick " + (i + 1)));
				game._pickLevels.Add(pickLevel);
			}
			game._advanceScreen = Build.Child(go, "Advance Screen");
			game._advanceScreen.SetActive(false);
			PersistentCall.Add(game._advanceScreen.AddComponent<Button>(), game, "EndCurrentLevel");
			game._tapToImage = (RectTransform)Build.Child(game._advanceScreen, "Tap To").transform;
			game._finalPick = Build.Child<DG.Tweening.DOTweenAnimation>(go, "Final Pick");
			game._finalPick.gameObject.SetActive(false);
			game._prizesIncreasedRoot = Build.Child<DG.Tweening.DOTweenAnimation>(go, "Prizes Increased").gameObject;
			game._prizesIncreasedRoot.SetActive(false);
			game._multiplerDisplay = Build.Child(go, "Multiplier");
			game._multiplerDisplay.SetActive(false);
			game._currentWinFinalPos = Build.Child(game._multiplerDisplay, "Win Position").transform;
			game._finalWinText = Balance(game._multiplerDisplay, "Final Win", CreditBalance.CreditBalanceType.Other);
			game._multiplierCollectButton = UiButton(game._multiplerDisplay, "Collect Button");
			PersistentCall.Add(game._multiplierCollectButton, game, "PickGameComplete");
		}

		/// <summary>A pick of the multi-stage pick game: its button, prize texts, multiplier, advance and collect-all badges, and pick animation.</summary>
		static PickItem PickItemOf(GameObject level, string name)
		{
			Button button = UiButton(level, name);
			PickItem item = button.gameObject.AddComponent<PickItem>();
			PersistentCall.Add(button, item, "OnClick");
			item._buttonImage = button.GetComponent<Image>();
			item._prizeText = Build.Text(item.gameObject, "Prize");
			item._nonCollectedPrizeText = Build.Text(item.gameObject, "Not Collected");
			item._creditsText = Build.Text(item.gameObject, "Credits");
			item._multiplierObject = Build.Child<Image>(item.gameObject, "Multiplier").gameObject;
			item._multiplierObject.AddComponent<Canvas>();
			item._multiplierObject.SetActive(false);
			item._multiplierText = Build.Text(item._multiplierObject, "Text");
			item._advanceSprite = Build.Child<Image>(item.gameObject, "Advance").gameObject;
			item._advanceSprite.SetActive(false);
			item._collectAllSprite = Build.Child<Image>(item.gameObject, "Collect All").gameObject;
			item._collectAllSprite.SetActive(false);
			item._pickAnim = Build.Child<SkeletonAnimation>(item.gameObject, "Anim");
			item._pulseVfx = Build.Child(item.gameObject, "Pulse");
			item._pickVfx = Build.Child(item.gameObject, "Pick VFX");
			return item;
		}

		/// <summary>
		/// Survivors' bonus: once the bullets fill the clip, the mechanic plays the wheel's spins
		/// out and pays them; the view shows the dialogue (its start button), then the wheel, whose
		/// spin button plays each spin back and which pays the total once the last one is shown.
		/// </summary>
		static void SurvivorsWheel()
		{
			SurvivorsBonusWheelMechanic mechanic = Build.Child<SurvivorsBonusWheelMechanic>(Get("mechanics - survivors"), "Bonus Wheel");
			Build.Set(mechanic, "_tuningData", BonusData("survivors-wheel").text);
			Build.Set(mechanic, "_numberOfSlices", 8);
			Build.Set(mechanic, "_survivorSliceOffsets", new[] { 0, 2, 4, 6 });
			ViewFlow(Get("mechanics - survivors"), "SurvivorsBonusWheelMechanicView", true, -3);

			GameObject go = Prefab("survivors wheel", true);
			SurvivorsBonusWheel wheel = go.AddComponent<SurvivorsBonusWheel>();
			SpinBody(wheel, go);
			BonusWheelSlice slice = Get("bonus wheel slice").GetComponent<BonusWheelSlice>();
			Build.Set(wheel, "_amountSlicePrefabs", new[] { slice });
			Build.Set(wheel, "_extraWheelSpinsSlicePrefab", slice);
			Build.Set(wheel, "_teamUpSlicePrefab", slice);
			Build.Set(wheel, "_jackpotSlicePrefab", slice);
			Build.Set(wheel, "_amountSliceColors", new[] { Color.white });
			Build.Set(wheel, "_winningsText", Build.Text(go, "Winnings"));
			Build.Set(wheel, "_spinsText", Build.Text(go, "Spins"));
			Build.Set(wheel, "_bonusCreditsText", Build.Text(go, "Bonus Credits"));
			GameObject portraits = Build.Child(go, "Survivors");
			wheel._survivorSettings = new SurvivorsBonusWheel.SurvivorSettings[4];
			for (int i = 0; i < wheel._survivorSettings.Length; i++)
			{
				GameObject survivor = Build.Child(portraits, "Survivor " + (i + 1));
				wheel._survivorSettings[i].portraitBackplateImage = Build.Child<Image>(survivor, "Backplate");
				wheel._survivorSettings[i].portraitImage = Build.Child<Image>(survivor, "Portrait");
				wheel._survivorSettings[i].arrowImage = Build.Child<Image>(survivor, "Arrow");
				wheel._survivorSettings[i].heroTextObj = Build.Child(survivor, "Hero");
				wheel._survivorSettings[i].walkieObj = Build.Child(survivor, "Walkie");
				wheel._survivorSettings[i].teamUpParticlePlayer = Build.Child<ParticlePlayer>(survivor, "Team Up");
				wheel._survivorSettings[i].portraitVFXPlayer = Build.Child<VFXPlayer>(survivor, "Portrait VFX");
			}
			Wired(wheel, 1);
			Button spin = UiButton(go, "Spin Button");
			PersistentCall.Add(spin, wheel, "Spin", spin);

			SurvivorsBonusWheelMechanicView view = Get("specific ui - survivors").AddComponent<SurvivorsBonusWheelMechanicView>();
			Build.Set(view, "_wheelPrefab", wheel);
			GameObject dialogue = Build.Child(view.gameObject, "Bonus Dialogue");
			dialogue.SetActive(false);
			Build.Set(view, "_bonusDialogue", dialogue);
			Build.Set(view, "_bonusDialogueCG", dialogue.AddComponent<CanvasGroup>());
			PersistentCall.Add(UiButton(dialogue, "Start Button"), view, "DialogueStartBonusOnClicked");
		}

		/// <summary>
		/// The machine's message bar: the game settings switch the information messages on (the
		/// machine adds them), and the machine UI carries the bar they write to.
		/// </summary>
		static void InformationBar()
		{
			Settings._useInformationMessages = true;
			GameObject bar = Build.Child(Get("slot-machine-ui"), "Message Bar");
			InformationMessagesSwitcher switcher = bar.AddComponent<InformationMessagesSwitcher>();
			switcher._messageRoot = Build.Child(bar, "Message");
			switcher._messageText = Build.Text(switcher._messageRoot, "Text");
			switcher._lastWinRoot = Build.Child(bar, "Last Win");
		}
	}
}
