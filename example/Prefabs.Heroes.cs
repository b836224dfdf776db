/*
 * Wires the hero collect feature into the lobby. RegisterHeroes gets the collector on
 * "hero-collect-data", links its tuning into its persisted data and sizes two of the tuning's
 * sprite arrays. It then adds the heroes, cards and recycle buttons and the supply run slots to
 * the bottom bar, and builds the chest grant window, the hero card prefab with its info window,
 * and the hero main window. HeroCard must run before HeroMain, because the main window and its
 * chest collect window both take the returned view. The same tuning and persisted data objects are
 * passed to every view that needs them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Hero collect: the hero window (the collectable card window) with its chests, heroes, extras
	/// chest and supply run slots, the chest grant and chest collect windows, the hero info and
	/// feature info windows, and the bottom bar's heroes and cards buttons that open it and its
	/// recycle button that opens the trophy cards' recycle screen.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterHeroes(PrefabFootprintConfig footprint)
		{
			// Persisted data and tuning are taken from the collector and linked through
			// pd._tuning.
			HeroCollectDataCollector collector = Get("hero-collect-data").GetComponent<HeroCollectDataCollector>();
			HeroCollectTuning tuning = collector._tuningObject;
			HeroCollectPersistedData pd = collector._pdObject;
			pd._tuning = tuning;
			// There is one chest sprite slot per ChestType value below END_ENUM and three hero
			// card slots, all left null here.
			tuning._chestSprites = new Sprite[(int)ChestType.END_ENUM];
			tuning._heroCardsById = new Sprite[3];

			LobbyBottomBar bar = Get(footprint.bottomBar).GetComponent<LobbyBottomBar>();
			// The heroes button comes from the Button helper as a tk2dFcButtonWrapper, and its
			// Button component calls the bar's ShowHeroCollectWindow. The lock icon and the
			// tooltip parent are children of that button.
			tk2dFcButtonWrapper heroes = Button(bar.gameObject, "Heroes Button");
			PersistentCall.Add(heroes.GetComponent<Button>(), bar, "ShowHeroCollectWindow");
			bar._heroesButton = heroes.transform;
			Build.Set(bar, "_cardCollectionLockIcon", Build.Child(heroes.gameObject, "Lock").transform);
			Build.Set(bar, "_cardCollectionTooltipParent", Build.Child(heroes.gameObject, "Tooltip").transform);
			PersistentCall.Add(Button(bar.gameObject, "Cards Button").GetComponent<Button>(), bar, "ShowCollectableCardWindow");
			// Recycle binds to a method on a type rather than an instance. global:: selects the
			// UiManager in the global namespace over any UiManager inside Example.
			PersistentCall.Add(Button(bar.gameObject, "Recycle Button").GetComponent<Button>(), typeof(global::UiManager), "ShowTrophyCardRecycleWindow");
			// The bar and the hero main window each get their own supply run slots from separate
			// SupplyRunSlots calls.
			bar._supplyRunUi = SupplyRunSlots(bar.gameObject);

			ChestGrant(footprint.heroChestGrantWindow, tuning);
			HeroView view = HeroCard(tuning, pd);
			HeroMain(footprint.collectableCardWindow, tuning, pd, view);
		}

		/// <summary>The chest grant window: the chest shown, its name, and continue.</summary>
		static void ChestGrant(string name, HeroCollectTuning tuning)
		{
			// The chest art is an Image on the "Chest" child, and the Animator goes on the window
			// root. The Continue button is the one stored as _closeButton.
			ChestGrantWindow w = Window<ChestGrantWindow>(name);
			GameObject root = w._root.gameObject;
			GameObject chest = Build.Child(root, "Chest");
			Build.Set(w, "_chestRoot", chest.transform);
			Build.Set(w, "_chestImage", chest.AddComponent<Image>());
			Build.Set(w, "_congratulationsText", Build.Text(root, "Congratulations"));
			Build.Set(w, "_chestName", Build.Text(root, "Chest Name"));
			Build.Set(w, "_animator", root.AddComponent<Animator>());
			Build.Set(w, "_tuning", tuning);
			w._closeButton = Press(root, "Continue Button", w, "ContinueButtonClicked").GetComponent<Button>();
		}

		/// <summary>A hero's card: art, level, progress bar by rarity, rewards and the info button.</summary>
		static HeroView HeroCard(HeroCollectTuning tuning, HeroCollectPersistedData pd)
		{
			// The card content sits under "Root", which is stored as _root.
			GameObject go = Prefab("hero-view", true);
			HeroView view = go.AddComponent<HeroView>();
			view._root = Build.Child(go, "Root").transform;
			GameObject root = view._root.gameObject;
			view._heroImage = Build.Child<RawImage>(root, "Art");
			view._levelText = Build.Text(root, "Level");
			// The fill image is taken from the bar StarBar builds, so the view and the bar share
			// one Image.
			view._progressBar = StarBar(Build.Child(root, "Progress"));
			view._progressBarFillImage = view._progressBar._fill;
			view._xpText = Build.Text(root, "Xp");
			view._maxLevelText = Build.Text(root, "Max Level");
			view._xpCounter = Balance(root, "Xp Counter", CreditBalance.CreditBalanceType.Other);
			view._spinner = Build.Child(root, "Spinner");
			view._rewardText = Build.Text(root, "Reward");
			view._levelUpRewardText = Build.Text(root, "Level Up Reward");
			view._levelBgImages = new[] { Build.Child<Image>(root, "Level Background") };
			// There are three rarity bars (common, rare, epic), and the two three-slot sprite
			// arrays are left null. One progress VFX prefab is reused for all three rarities.
			view._progBarByRarities = new[] { Build.Child(root, "Common Bar"), Build.Child(root, "Rare Bar"), Build.Child(root, "Epic Bar") };
			view._levelBgByRarity = new Sprite[3];
			view._fillTexByRarity = new Sprite[3];
			GameObject progressVfx = Prefab("hero-progress-vfx");
			view._progressVfxByRarity = new[] { progressVfx, progressVfx, progressVfx };
			// The ambient VFX start level is set to 99, and both fill times are 0.3.
			view._ambientVfxStartLevel = 99;
			view._ambientVfxRoot = Build.Child(root, "Ambient Vfx").transform;
			view._progressVfxRoot = Build.Child(root, "Progress Vfx").transform;
			view._level0FillTime = 0.3f;
			view._fillTime = 0.3f;
			view._tuning = tuning;
			view._pd = pd;
			view._heroInfoButton = Press(root, "Info Button", view, "ShowHeroInfoWindow").GetComponent<Button>();

			// The info window is built here and attached to the card. Its contents root is its own
			// root, and it has three level reward rows named "Level 1" to "Level 3".
			HeroInfoWindow info = Window<HeroInfoWindow>("hero-info-window");
			GameObject infoRoot = info._root.gameObject;
			info._contentsRoot = infoRoot.transform;
			info._heroNameText = Build.Text(infoRoot, "Name");
			info._levelText = Build.Text(infoRoot, "Level");
			info._xpText = Build.Text(infoRoot, "Xp");
			info._unlockText = Build.Text(infoRoot, "Unlock");
			info._rewardsArea = Build.Child(infoRoot, "Rewards").transform;
			info._levelRewardInfos = new HeroInfoWindow.LevelRewardInfo[3];
			for (int i = 0; i < info._levelRewardInfos.Length; i++)
			{
				GameObject row = Build.Child(info._rewardsArea.gameObject, "Level " + (i + 1));
				info._levelRewardInfos[i] = new HeroInfoWindow.LevelRewardInfo();
				info._levelRewardInfos[i]._levelText = Build.Text(row, "Level");
				info._levelRewardInfos[i]._rewardText = Build.Text(row, "Reward");
			}
			Press(infoRoot, "Close Button", info, "CloseButton");
			view._heroInfoWindow = info;
			return view;
		}

		/// <summary>
		/// The hero window: a chest button per chest type, the free chest, the extras chest, the
		/// season's reward and time, fuel, the supply run slots, and the windows it opens.
		/// </summary>
		static void HeroMain(string name, HeroCollectTuning tuning, HeroCollectPersistedData pd, HeroView view)
		{
			HeroMainWindow w = Window<HeroMainWindow>(name);
			GameObject root = w._root.gameObject;
			w._tuning = tuning;
			w._pd = pd;
			w._heroViewPrefab = view;
			w._bgImage = Build.Child<RawImage>(root, "Background");
			w._logoImage = Build.Child<RawImage>(root, "Logo");
			w._heroRoot = Build.Child(root, "Heroes").transform;
			GameObject chests = Build.Child(root, "Chests");
			// There is one chest button per ChestType value from 0 to END_ENUM - 1, each named by
			// its enum name. Button i passes i to ChestButtonClicked and stores (ChestType)i, so
			// the value 1 gives the object named for that value, which calls ChestButtonClicked
			// with 1. This relies on the enum values running from 0 without gaps. The WindowButton
			// is added directly here rather than through Press.
			w._chestButtons = new HeroMainWindow.ChestButton[(int)ChestType.END_ENUM];
			for (int i = 0; i < w._chestButtons.Length; i++)
			{
				GameObject button = Build.Child(chests, ((ChestType)i).ToString());
				HeroMainWindow.ChestButton chest = new HeroMainWindow.ChestButton();
				chest._rootTf = button.transform;
				chest._bgImage = button.AddComponent<Image>();
				PersistentCall.Add(button.AddComponent<WindowButton>(), w, "ChestButtonClicked", i);
				chest._countNode = Build.Child(button, "Count");
				chest._chestCountText = Build.Text(chest._countNode, "Text");
				chest._typeText = Build.Text(button, "Type");
				chest._vfxAvailable = Build.Child(button, "Available Vfx");
				chest._chestType = (ChestType)i;
				w._chestButtons[i] = chest;
			}
			// The free chest's Image is read back from the object Press returns, which is expected
			// to carry one.
			GameObject free = Press(root, "Free Chest", w, "RedeemFreeChest");
			w._freeChestButtonTf = free.transform;
			w._freeChestBgImage = free.GetComponent<Image>();
			w._freeChestTimer = Build.Text(free, "Timer");
			w._freeChestCollectText = Build.Child(free, "Collect");
			w._freeChestAvailableVfx = Build.Child(free, "Available Vfx");
			w._seasonRewardAmount = Build.Text(root, "Season Reward");
			w._seasonTimer = Build.Text(root, "Season Timer");
			w._fuelCountRoot = Build.Child(root, "Fuel").transform;
			w._fuelCountCredits = Balance(w._fuelCountRoot.gameObject, "Amount", CreditBalance.CreditBalanceType.Other);
			w._supplyRunTimerObj = Build.Child(root, "Supply Run Timer");
			w._supplyRunTimer = Build.Text(w._supplyRunTimerObj, "Text");
			// The supply run slots object doubles as the supply run button, with its Text child
			// under it.
			w._supplyRunUi = SupplyRunSlots(root);
			w._supplyRunButton = w._supplyRunUi.gameObject;
			w._supplyRunButtonRoot = w._supplyRunButton.transform;
			w._supplyRunButtonText = Build.Text(w._supplyRunButton, "Text");
			w._debugButtonRoot = Build.Child(root, "Debug");
			w._showDebugBtn = Build.Child(root, "Show Debug");
			Press(root, "Info Button", w, "ShowFeatureInfoWindow");
			Press(root, "Close Button", w, "CloseButton");

			// The extras chest view receives the shared tuning and persisted data. Its collect
			// button calls the main window's RedeemExtrasChest, not the view.
			GameObject extras = Build.Child(root, "Extras Chest");
			HeroExtrasChestView extrasView = extras.AddComponent<HeroExtrasChestView>();
			extrasView._progressBar = StarBar(Build.Child(extras, "Progress"));
			extrasView._extrasRootTf = extras.transform;
			extrasView._collectOverlay = Build.Child(extras, "Collect");
			Press(extrasView._collectOverlay, "Collect Button", w, "RedeemExtrasChest");
			extrasView._tuning = tuning;
			extrasView._pd = pd;
			w._extrasChestView = extrasView;

			// The three child windows are built last and stored on the main window.
			w._chestWindow = ChestCollect(tuning, view);
			w._featureInfoWindow = FeatureInfo();
			w._supplyRunWindow = SupplyRunPrefab(tuning, pd);
		}

		/// <summary>The chest collect window: the chest opening, each hero's experience, fuel gained.</summary>
		static HeroCollectChestWindow ChestCollect(HeroCollectTuning tuning, HeroView view)
		{
			// This window receives the hero card's transform as its hero template, with the view
			// scale fixed at one. _rootCanvasGroup is copied from the window's own _rootCg.
			HeroCollectChestWindow w = Window<HeroCollectChestWindow>("collect-chest-window");
			GameObject root = w._root.gameObject;
			w._tuning = tuning;
			w._heroViewPrefab = view.transform;
			w._rootCanvasGroup = w._rootCg;
			w._heroRoot = Build.Child(root, "Hero").transform;
			w._heroViewScale = Vector3.one;
			w._chestRoot = Build.Child(root, "Chest").transform;
			w._chestImage = Build.Child<Image>(w._chestRoot.gameObject, "Art");
			w._chestCount = Build.Child(w._chestRoot.gameObject, "Count").transform;
			w._chestCountText = Build.Text(w._chestCount.gameObject, "Text");
			w._chestTypeText = Build.Text(w._chestRoot.gameObject, "Type");
			w._contentsText = Build.Text(root, "Contents");
			w._closeButton = Press(root, "Close Button", w, "Close");
			w._skipButton = Press(root, "Skip Button", w, "SkipHero");
			w._seasonCompleteRoot = Build.Child(root, "Season Complete");
			// Season Complete gets its own Canvas and CanvasGroup, and its Continue button calls
			// HideSeasonComplete.
			w._seasonCompleteRoot.AddComponent<Canvas>();
			w._seasonCompleteCg = w._seasonCompleteRoot.AddComponent<CanvasGroup>();
			w._seasonCompleteReward = Build.Text(w._seasonCompleteRoot, "Reward");
			w._seasonCompleteNumber = Build.Text(w._seasonCompleteRoot, "Season");
			Press(w._seasonCompleteRoot, "Continue Button", w, "HideSeasonComplete");
			w._openingVfx = new[] { Build.Child(root, "Opening Vfx") };
			w._levelUpVfx = new[] { Build.Child(root, "Level Up Vfx") };
			w._levelUpRewardsRoot = Build.Child(root, "Level Up Rewards").transform;
			GameObject rewards = w._levelUpRewardsRoot.gameObject;
			// Level-up coins start from the rewards group's own transform.
			w._levelUpCoinOrigin = rewards.transform;
			w._rankUpCoinsImg = Build.Child(rewards, "Coins").transform;
			w._rankUpFuelImg = Build.Child(rewards, "Fuel").transform;
			w._totalCoinsFromRankUpText = Build.Text(rewards, "Coins Amount");
			w._totalFuelFromRankUpText = Build.Text(rewards, "Fuel Amount");
			w._fuelIcon = Build.Child(root, "Fuel Icon").transform;
			w._fuelIconImg = Build.Child(w._fuelIcon.gameObject, "Art").transform;
			w._fuelGainText = Build.Text(w._fuelIcon.gameObject, "Amount");
			w._fuelMoveTarget = Build.Child(root, "Fuel Target").transform;
			w._extrasMoveTarget = Build.Child(root, "Extras Target").transform;
			w._flyVfxRoot = Build.Child(root, "Fly Vfx").transform;
			w._flyVfxPrefab = Prefab("hero-fly-vfx");
			w._flyLandVfxPrefab = Prefab("hero-fly-land-vfx");
			w._maxedHeroesBonusRoot = Build.Child(root, "Maxed Heroes Bonus").transform;
			w._maxedHeroesCoinImg = Build.Child(w._maxedHeroesBonusRoot.gameObject, "Coins").transform;
			w._maxedHeroesCoinText = Build.Text(w._maxedHeroesBonusRoot.gameObject, "Amount");
			w._fadeCg = root.AddComponent<CanvasGroup>();
			w._debugButtonRoot = Build.Child(root, "Debug");
			// Every animation timing is fixed here: 0.5 for showing heroes and rewards, 0.2 for
			// the chest, shake, contents and extras steps, and 0.3 for fly and coin pile travel.
			w._heroShowTime = 0.5f;
			w._rewardShowTime = 0.5f;
			w._chestMoveTime = 0.2f;
			w._shakeDuration = 0.2f;
			w._contentsAnimTime = 0.2f;
			w._extrasMoveTime = 0.2f;
			w._extrasFlyDelay = 0.2f;
			w._flyDuration = 0.3f;
			w._coinPileTravelTime = 0.3f;
			return w;
		}

		/// <summary>The feature info window: its pages, the hero art and the pager's arrows.</summary>
		static HeroFeatureInfoWindow FeatureInfo()
		{
			HeroFeatureInfoWindow w = Window<HeroFeatureInfoWindow>("heroes-feature-info-window");
			GameObject root = w._root.gameObject;
			// There are three pages named "Page 1" to "Page 3". The pager's bullet template is a
			// Toggle on the separate "pager-bullet" prefab.
			w._pageRoots = new[] { Build.Child(root, "Page 1").transform, Build.Child(root, "Page 2").transform, Build.Child(root, "Page 3").transform };
			w._heroImage = Build.Child<RawImage>(root, "Hero Art");
			w._spinner = Build.Child(root, "Spinner");
			w._pager = Build.Child<Pager>(root, "Pager");
			w._pager._bulletPrefab = Prefab("pager-bullet", true).AddComponent<Toggle>();
			w._nextButton = Press(root, "Next Button", w, "NextPage").GetComponent<Button>();
			w._prevButton = Press(root, "Prev Button", w, "PrevPage").GetComponent<Button>();
			Press(root, "Close Button", w, "CloseButton");
			return w;
		}
	}
}
