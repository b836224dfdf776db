/*
 * Builds the progression UI: the quest bar, the quest, level-up and timed-quest windows, the key
 * manager window for locked lobby tiles, the next-reward sliders, a locked theme, the daily and
 * weekly challenge views, and one timed event's prefabs. RegisterProgression calls the builders in
 * turn. Each builder adds components to a footprint object or to a new prefab and wires buttons to
 * methods by name through ButtonTo and PersistentCall. Many fields are set through Build.Set with
 * string names, which the compiler cannot check against the classes. Animated windows get a
 * disabled Animator and a KeyedAnimationEvents that sends named events on a timer once the
 * animator is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Quests, levels and unlocks, daily challenges and timed event quests: the quest bar in the top
	/// bar, the quest windows, the machine's next-reward slider and its manager, the key manager
	/// window of a locked tile, a theme that unlocks at level 3 (or with keys), the daily challenge
	/// icon in the bottom bar and its popup and window.
	/// </summary>
	public static partial class Prefabs
	{
		/// <summary>The timed event whose promo the server sends (its quests are the tuning's _teq rows).</summary>
		public const string TimedEventId = "gold-rush";

		/// <summary>The theme that unlocks at level 3, or sooner with keys.</summary>
		public const string LockedThemeId = "Frontier";

		static void RegisterProgression(PrefabFootprintConfig footprint)
		{
			// The quest bar is built inside the footprint's top bar object, which must already be
			// registered.
			QuestBar(Get(footprint.topBar));
			QuestRewardScreen(footprint.questRewardScreen);
			// The level-up popup uses the same builder as the quest reward window, so both get the
			// same layout and wiring under their own footprint names.
			QuestRewardScreen(footprint.levelUpPopup);
			QuestOverviewScreen(footprint.questOverviewScreen);
			QuestDifficultyWindow(footprint.questDifficultyWindow);
			NewGameUnlockedScreen(footprint.newGameUnlockedScreen);
			FreeMaxBetCountUpScreen(footprint.freeMaxBetCountUpScreen);
			TimedQuestStartScreen(footprint.timedQuestStartScreen);
			// The key manager window is set on the lobby's tile prefab rather than on one tile, so
			// every tile built from that prefab refers to the same window prefab.
			Get(footprint.tiledLobby).GetComponent<UILobby>()._tilePrefab._keyManagerWindowPrefab = KeyManagerWindow();
			Get(footprint.slotMachine).AddComponent<NextRewardSliderManager>();
			// Each UiManagerSlotMachine, the one on the slot machine footprint and the one on
			// slot-machine-ui, gets its own slider in _nextRewardSlider.
			NextRewardSlider(Get(footprint.slotMachine).GetComponent<UiManagerSlotMachine>());
			NextRewardSlider(Get("slot-machine-ui").GetComponent<UiManagerSlotMachine>());

			// The locked theme uses a 3x5 reel layout with four low symbols, one mid symbol, a
			// wild and a scatter, and 3 as its level.
			AddTheme(LockedThemeId, 3, ReelsConfig.ReelsConfiguration.Reels3x5, new[] { SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3, SymbolValue.Low4, SymbolValue.Mid1, SymbolValue.Hi_Wild, SymbolValue.Hi_Scatter }, null);
			// The settings are read from the last entry of _themeSpecificSettings, which is taken
			// to be the entry AddTheme just added. No other theme may be added between these two
			// lines.
			ThemeSpecificSettings locked = Settings._themeSpecificSettings[Settings._themeSpecificSettings.Length - 1];
			// The two flags are combined into one value, so the theme carries both the level
			// condition and the key count condition.
			locked._unlockCondition = UnlockCondition.Level | UnlockCondition.KeyCount;
			locked._unlockKeys = 2;

			DailyChallengeIcon(Get(footprint.bottomBar));
			DailyChallengePopup(footprint.dailyChallengePopup);
			DailyChallengeWindow(footprint.dailyChallengeWindow);

			// The timed event prefabs are built last, with TimedEventId in every prefab name.
			TimedEventQuestPrefabs(TimedEventId);
		}

		/// <summary>A button whose click calls target's method (public, no arguments).</summary>
		static Button ButtonTo(GameObject parent, string name, Component target, string method)
		{
			Button button = Build.Child<Button>(parent, name);
			// The Image gives the button a graphic for UI raycasts to hit; without one, clicks on
			// it would not register.
			button.gameObject.AddComponent<Image>();
			PersistentCall.Add(button, target, method);
			return button;
		}

		static GameObject Inactive(GameObject parent, string name)
		{
			GameObject go = Build.Child(parent, name);
			// Objects made here start inactive, so they and their children stay hidden until code
			// activates them.
			go.SetActive(false);
			return go;
		}

		/// <summary>
		/// An animator with its clip's keyed events: each name is sent at its time once the animator
		/// is enabled (Play), to an AnimationEventsListener on the object or by name.
		/// </summary>
		static GenericAnimation Animation(GameObject parent, string[] names, float[] times)
		{
			GameObject go = Build.Child(parent, "Animation");
			GenericAnimation animation = go.AddComponent<GenericAnimation>();
			animation._animator = go.AddComponent<Animator>();
			// The animator starts disabled, and KeyedAnimationEvents only counts time while it is
			// enabled, so no event is sent until something turns the animator on.
			animation._animator.enabled = false;
			KeyedAnimationEvents events = go.AddComponent<KeyedAnimationEvents>();
			events._animator = animation._animator;
			// Names and times are paired by index, and the times must not decrease: events go out
			// in array order, so a name waits until every earlier one has been sent.
			events._names = names;
			events._times = times;
			return animation;
		}

		/// <summary>The machine's quest bar (in the top bar): progress, level, overview and difficulty buttons.</summary>
		static void QuestBar(GameObject topBar)
		{
			GameObject go = Build.Child(topBar, "Quest Bar");
			// The global prefix is needed because Prefabs has builder methods with the same names
			// as these types, so a plain QuestBar here would mean the method.
			global::QuestBar bar = go.AddComponent<global::QuestBar>();
			GameObject root = Build.Child(go, "Root");
			bar._root = root;
			bar._normalBg = (RectTransform)Build.Child(root, "Background").transform;
			bar._progressBarFillSizeRef = (RectTransform)Build.Child(root, "Fill Size").transform;
			// Only the size reference gets a fixed size, 400 by 40; the fill keeps its default
			// size.
			bar._progressBarFillSizeRef.sizeDelta = new Vector2(400f, 40f);
			bar._progressBarFill = (RectTransform)Build.Child(root, "Fill").transform;
			bar._description = Build.Text(root, "Description");
			// The disabled overlay starts hidden, along with the description inside it.
			bar._disabledOverlay = Inactive(root, "Disabled");
			bar._disabledDescription = Build.Text(bar._disabledOverlay, "Description");
			bar._levelText = Build.Text(root, "Level");
			bar._debugText = Build.Text(root, "Debug");
			// The level-complete and bet up and down effects are inactive children of the bar's
			// root, passed to the bar as transforms.
			Build.Set(bar, "_levelCompletePrefab", Inactive(root, "Level Complete").transform);
			Build.Set(bar, "_betUpVfxPrefab", Inactive(root, "Bet Up").transform);
			Build.Set(bar, "_betUpVfxBigPrefab", Inactive(root, "Bet Up Big").transform);
			Build.Set(bar, "_betDownVfxPrefab", Inactive(root, "Bet Down").transform);
			Build.Set(bar, "_betDownVfxBigPrefab", Inactive(root, "Bet Down Big").transform);
			bar._bonusPercentRoot = (RectTransform)Build.Child(root, "Bonus Percent").transform;
			bar._bonusPercentText = Build.Text(bar._bonusPercentRoot.gameObject, "Text");
			bar._doubleXpRoot = (RectTransform)Inactive(root, "Double XP").transform;
			ButtonTo(root, "Overview Button", bar, "OpenOverviewWindow");

			QuestStarSelect difficulty = Build.Child<QuestStarSelect>(root, "Difficulty");
			difficulty._root = Build.Child(difficulty.gameObject, "Info");
			difficulty._difficultyText = Build.Text(difficulty._root, "Difficulty");
			difficulty._betText = Build.Text(difficulty._root, "Bet");
			ButtonTo(difficulty._root, "Difficulty Button", difficulty, "ShowDifficultyWindow");
		}

		/// <summary>The machine's slider that shows the next reward a level brings.</summary>
		static void NextRewardSlider(UiManagerSlotMachine ui)
		{
			// The slider object starts inactive, and its own transform is cast to RectTransform as
			// the panel; the cast throws if the transform is not a RectTransform.
			global::NextRewardSlider slider = Inactive(ui.gameObject, "Next Reward Slider").AddComponent<global::NextRewardSlider>();
			slider._panel = (RectTransform)slider.transform;
			slider._levelText = Build.Text(slider.gameObject, "Level");
			slider._rewardText = Build.Text(slider.gameObject, "Reward");
			ui._nextRewardSlider = slider;
		}

		/// <summary>
		/// The quest reward window (and the level-up popup, the same window shown as a popup): the
		/// chest, the coin, gem and pinata prizes, the level panel, and the chest button that goes on
		/// to the next quest once the prizes are paid.
		/// </summary>
		static void QuestRewardScreen(string name)
		{
			// Every part below is parented under the window's _root.
			global::QuestRewardScreen screen = Window<global::QuestRewardScreen>(name);
			GameObject root = screen._root.gameObject;
			Build.Set(screen, "_questComplete", Build.Child(root, "Quest Complete"));
			Build.Set(screen, "_title", Build.Child(root, "Title").transform);
			Build.Set(screen, "_titleText", Build.Text(root, "Title Text"));
			Build.Set(screen, "_description", Build.Child(root, "Description").transform);
			Build.Set(screen, "_questDescription", Build.Text(root, "Quest Description"));
			GameObject prizes = Build.Child(root, "Prizes");
			Build.Set(screen, "_prizeRoot", prizes.transform);
			Build.Set(screen, "_prizeStart", Build.Child(root, "Prize Start").transform);
			Build.Set(screen, "_chestRoot", Build.Child(root, "Chest").transform);
			// Field names are built from the prize names: "Coin" gives _coinPrize and _coinText,
			// and "Pinata" gives _pinataPrize and _pinataText. Each prize object starts inactive
			// and holds its Amount text.
			foreach (string prize in new[] { "Coin", "Gem", "Pinata" })
			{
				GameObject prizeGo = Inactive(root, prize + " Prize");
				Build.Set(screen, "_" + prize.ToLower() + "Prize", prizeGo.transform);
				Build.Set(screen, "_" + prize.ToLower() + "Text", Build.Text(prizeGo, "Amount"));
			}
			// There is one chest root, holding inactive closed and collecting states. Each array
			// has a single entry, so index 0 of the three arrays belongs together.
			screen._chestRoots = new[] { Inactive(root, "Chest Root") };
			screen._closedChests = new[] { Inactive(screen._chestRoots[0], "Closed") };
			screen._collectingChests = new[] { Inactive(screen._chestRoots[0], "Collecting") };
			screen._prizeNotifRoot = Build.Child(root, "Prizes Left");
			screen._prizeText = Build.Text(screen._prizeNotifRoot, "Count");
			Build.Set(screen, "_tapToContinue", Inactive(root, "Tap To Continue"));
			Build.Set(screen, "_chestGlow", Inactive(root, "Chest Glow"));
			Build.Set(screen, "_levelCompleteVfx", Inactive(root, "Level Complete"));
			// The level panel is a plain object made with new; it is filled first and then handed
			// to the screen through Build.Set.
			global::QuestRewardScreen.LevelPanel level = new global::QuestRewardScreen.LevelPanel();
			level._root = Inactive(root, "Level Panel").transform;
			level._level = Build.Child(level._root.gameObject, "Level").transform;
			level._levelText = Build.Text(level._level.gameObject, "Text");
			level._progressBar = Build.Child(level._root.gameObject, "Progress").transform;
			Build.Set(screen, "_levelPanel", level);
			// The events go out 0.2, 0.4, 1.2 and 1.5 seconds after the animator is enabled. A
			// frame that moves the elapsed time from 0.3 to 1.3 sends LevelBar and MoveDown
			// together, in that order.
			GenericAnimation animation = Animation(root, new[] { "QuestComplete", "LevelBar", "MoveDown", "ShowPrize" }, new[] { 0.2f, 0.4f, 1.2f, 1.5f });
			// The listener sits on the same object as KeyedAnimationEvents, so each event name is
			// passed to its RegisterEvent instead of being sent as a message.
			animation._eventListener = animation.gameObject.AddComponent<AnimationEventsListener>();
			Build.Set(screen, "_animator", animation);
			Button chest = Build.Child<Button>(root, "Chest Button");
			chest.gameObject.AddComponent<Image>();
			// The button passes itself as the argument to OnChestClicked.
			PersistentCall.Add(chest, screen, "OnChestClicked", chest);
		}

		/// <summary>
		/// The next quest's overview: its level, what it asks and its minimum bet, with the buttons
		/// that raise the bet or keep it (the whole screen when the bet already qualifies).
		/// </summary>
		static void QuestOverviewScreen(string name)
		{
			global::QuestOverviewScreen screen = Window<global::QuestOverviewScreen>(name);
			GameObject root = screen._root.gameObject;
			GenericAnimation animation = Animation(root, new[] { "AnimStarted" }, new[] { 0.3f });
			// No AnimationEventsListener is added here, so AnimStarted at 0.3 seconds goes out
			// through SendMessage on the animation object, which is where this helper sits.
			animation.gameObject.AddComponent<QuestOverviewScreenAnimHelper>()._overviewScreen = screen;
			Build.Set(screen, "_animator", animation);
			Build.Set(screen, "_levelsAlpha", Build.Child<CanvasGroup>(root, "Levels"));
			foreach (string level in new[] { "Prev Prev", "Prev", "Curr", "Next" })
			{
				global::QuestOverviewScreen.LevelButton button = new global::QuestOverviewScreen.LevelButton();
				button._root = Build.Child(root, level + " Level").transform;
				button._level = Build.Text(button._root.gameObject, "Level");
				// The field name is built from the label: the first letter is lowered, spaces are
				// removed and "Level" is appended. "Prev Prev" gives _prevPrevLevel, "Curr" gives
				// _currLevel and "Next" gives _nextLevel.
				Build.Set(screen, "_" + char.ToLower(level[0]) + level.Substring(1).Replace(" ", "") + "Level", button);
			}
			QuestSelectBets bets = Build.Child<QuestSelectBets>(root, "Quest Select Bets");
			bets._questLevel = Build.Text(bets.gameObject, "Level");
			bets._questTitle = Build.Text(bets.gameObject, "Title");
			Build.Set(screen, "_questSelectBets", bets);
			Build.Set(screen, "_questSelect", Build.Child<QuestSelect>(root, "Quest Select"));
			GameObject confirm = Inactive(root, "Confirm Popup");
			Build.Set(screen, "_confirmPopupRoot", confirm);
			Build.Set(screen, "_confirmPopupText", Build.Text(confirm, "Text"));
			Build.Set(screen, "_questDescription", Build.Text(root, "Quest Description"));
			Build.Set(screen, "_singleInfo", Build.Child(root, "Single Info"));
			Build.Set(screen, "_multiRowChests", Build.Child(root, "Multi Row Chests"));
			Build.Set(screen, "_multiRowBonusPercent", Build.Child(root, "Multi Row Bonus Percent"));
			Build.Set(screen, "_questDescriptionMultiRow", Build.Text(root, "Quest Description Multi Row"));
			Build.Set(screen, "_title", Build.Text(root, "Title"));
			Build.Set(screen, "_questDescription2", Build.Text(root, "Quest Description 2"));
			Build.Set(screen, "_minBet", Build.Text(root, "Min Bet"));
			Build.Set(screen, "_dividerImage", Build.Child(root, "Divider"));
			GameObject betButtons = Build.Child(root, "Bet Buttons");
			ButtonTo(betButtons, "Increase Bet Button", screen, "IncreaseBetButton");
			ButtonTo(betButtons, "Keep Bet Button", screen, "KeepBetButton");
			Build.Set(screen, "_betButtons", betButtons);
			// The overlay button calls OnCloseClick, and its object, not the Button, is stored.
			Build.Set(screen, "_overlayButton", ButtonTo(root, "Overlay Button", screen, "OnCloseClick").gameObject);
			Build.Set(screen, "_symbolImage", Build.Child<Image>(root, "Symbol"));
			Build.Set(screen, "_freeMaxBetImage", Inactive(root, "Free Max Bet"));
		}

		/// <summary>The quest difficulty tiers: each tier's bet, the chest rewards and the confirm popup.</summary>
		static void QuestDifficultyWindow(string name)
		{
			global::QuestDifficultyWindow window = Window<global::QuestDifficultyWindow>(name);
			GameObject root = window._root.gameObject;
			// The three tiers are built in order, so _questInfo[0] holds the parts under "Tier 1".
			window._questInfo = new global::QuestDifficultyWindow.QuestInfo[3];
			for (int i = 0; i < 3; i++)
			{
				GameObject tier = Build.Child(root, "Tier " + (i + 1));
				global::QuestDifficultyWindow.QuestInfo info = new global::QuestDifficultyWindow.QuestInfo();
				info._diffictultyText = Build.Text(tier, "Difficulty");
				info._betText = Build.Text(tier, "Bet");
				info._selectable = Build.Child(tier, "Selectable");
				info._selected = Build.Child(tier, "Selected");
				info._locked = Build.Child(tier, "Locked");
				window._questInfo[i] = info;
			}
			window._confirmPopup = Build.Child(root, "Confirm Popup");
			// The confirm popup is active from the start, and its button calls
			// ConfirmDifficultyChange.
			ButtonTo(window._confirmPopup, "Confirm Button", window, "ConfirmDifficultyChange");
			window._rewardPopup = Build.Child(root, "Reward Popup");
			window._rewardTitle = Build.Text(window._rewardPopup, "Title");
			// The reward info is a plain QuestChestInfo.View made with new, holding only the coins
			// and gems texts of the reward popup.
			window._rewardInfo = new QuestChestInfo.View();
			window._rewardInfo._coins = Build.Text(window._rewardPopup, "Coins");
			window._rewardInfo._gems = Build.Text(window._rewardPopup, "Gems");
			window._unlock2 = Build.Text(root, "Unlock 2");
			window._unlock3 = Build.Text(root, "Unlock 3");
			ButtonTo(root, "Close Button", window, "CloseButton");
		}

		/// <summary>What a level-up opened (a machine, a free max bet...), with play-now and close buttons.</summary>
		static void NewGameUnlockedScreen(string name)
		{
			global::NewGameUnlockedScreen screen = Window<global::NewGameUnlockedScreen>(name);
			GameObject root = screen._root.gameObject;
			screen._titleText = Build.Text(root, "Title");
			screen._messageText = Build.Text(root, "Message");
			screen._themeImage = Build.Child<Image>(root, "Theme");
			screen._playNowButton = ButtonTo(root, "Play Now Button", screen, "PlayNowClicked").gameObject;
			// Only the close button goes into _buttons; the play-now button is kept separately in
			// _playNowButton.
			screen._buttons = new[] { ButtonTo(root, "Close Button", screen, "CloseClicked").gameObject };
		}

		/// <summary>The coins won during a free max bet quest, counted up; a tap on the screen closes it.</summary>
		static void FreeMaxBetCountUpScreen(string name)
		{
			global::FreeMaxBetCountUpScreen screen = Window<global::FreeMaxBetCountUpScreen>(name);
			GameObject root = screen._root.gameObject;
			screen._congratsTexts = Build.Child<CanvasGroup>(root, "Congratulations");
			screen._countUp = Balance(root, "Count Up", CreditBalance.CreditBalanceType.Other);
			GameObject button = Build.Child(root, "Screen Button");
			button.AddComponent<Image>();
			// The tap target here is a WindowButton rather than a Button, wired the same way to
			// ScreenClicked, and it has an Image so taps can reach it.
			screen._screenButton = button.AddComponent<WindowButton>();
			PersistentCall.Add(screen._screenButton, screen, "ScreenClicked");
		}

		/// <summary>The countdown before a free max bet quest's timer runs.</summary>
		static void TimedQuestStartScreen(string name)
		{
			global::TimedQuestStartScreen screen = Window<global::TimedQuestStartScreen>(name);
			GameObject root = screen._root.gameObject;
			screen._startTexts = Build.Child<CanvasGroup>(root, "Start Texts");
			screen._secondsText = Build.Text(root, "Seconds");
			screen._threeText = Build.Text(root, "Three");
			screen._twoText = Build.Text(root, "Two");
			screen._oneText = Build.Text(root, "One");
			screen._spinText = Build.Text(root, "Spin");
			// The continue button calls StartCountdown. The Three, Two, One and Spin texts are
			// separate objects under the root.
			screen._continueButton = ButtonTo(root, "Continue Button", screen, "StartCountdown").gameObject;
		}

		/// <summary>
		/// The unlock window of a locked machine: the unlocked panel (unlock with keys), the locked
		/// panel (the purchase that unlocks it) and a close button.
		/// </summary>
		static global::KeyManagerWindow KeyManagerWindow()
		{
			GameObject go = Prefab("key-manager-window", true);
			global::KeyManagerWindow window = go.AddComponent<global::KeyManagerWindow>();
			// The window gets its own Canvas on its top object.
			window._canvas = go.AddComponent<Canvas>();
			window._panelMain = (RectTransform)Build.Child(go, "Panel").transform;
			GameObject panel = window._panelMain.gameObject;
			window._themeIconRoot = Build.Child(panel, "Theme Icon").transform;
			// The unlocked and locked panels both start inactive.
			GameObject unlocked = Inactive(panel, "Unlocked");
			window._unlockedPanel = unlocked.transform;
			window._keyCountText = Build.Text(unlocked, "Key Count");
			window._unlockButton = ButtonTo(unlocked, "Unlock Button", window, "BuyOnClick").gameObject;
			GameObject locked = Inactive(panel, "Locked");
			window._lockedPanel = locked.transform;
			window._lockedTitle = Build.Text(locked, "Title");
			window._descriptionText = Build.Text(locked, "Description");
			Button buy = Build.Child<Button>(locked, "Buy Button");
			buy.gameObject.AddComponent<Image>();
			// The buy button in the locked panel passes itself to UnlockButtonPressed, while the
			// unlock button in the unlocked panel calls BuyOnClick. The buy button's label becomes
			// _unlockButtonText.
			PersistentCall.Add(buy, window, "UnlockButtonPressed", buy);
			window._unlockButtonText = Build.Text(buy.gameObject, "Label");
			window._spinner = Inactive(panel, "Spinner");
			window._smallKeyT = Build.Child(panel, "Key").transform;
			ButtonTo(panel, "Close Button", window, "CloseButtonOnClick");
			return window;
		}

		/// <summary>
		/// A timed event's prefabs, which its two bundles (timedeventquest_&lt;id&gt; and
		/// timedeventquestingame_&lt;id&gt;, served by the server) name: the enter promo with the event
		/// map (one map, a node and a treasure a level), the mission dialog, the map-complete
		/// window, and the machine's progress bars.
		/// </summary>
		static void TimedEventQuestPrefabs(string eventId)
		{
			// The one theme sprite is loaded from Resources by "timed-event-" plus the lowercased
			// ThemeId; Resources.Load returns null when no such sprite exists. The same array is
			// given to the promo and the dialog, and the map-complete window reuses its image as
			// its reward sprite.
			TimedEventQuestEnterPromo.ThemeSprite[] sprites = { new TimedEventQuestEnterPromo.ThemeSprite { _themeId = ThemeId, _image = Resources.Load<Sprite>("timed-event-" + ThemeId.ToLower()) } };

			GameObject nodeGo = Prefab("timed-event-quest-node", true);
			TimedEventQuestMapNode node = nodeGo.AddComponent<TimedEventQuestMapNode>();
			node._themeImage = Build.Child<Image>(nodeGo, "Theme");
			node._activeRoot = Build.Child(nodeGo, "Active");
			node._activeLevelText = Build.Text(node._activeRoot, "Level");
			node._completedRoot = Build.Child(nodeGo, "Completed");
			node._lockedRoot = Build.Child(nodeGo, "Locked");
			node._lockedLevelText = Build.Text(node._lockedRoot, "Level");
			node._button = ButtonTo(nodeGo, "Button", node, "OnClick");
			// The spin button field refers to the same object as the node's button.
			node._spinButton = node._button.gameObject;
			node._downloadRoot = Inactive(nodeGo, "Download");
			node._progressBar = Build.Child<ProgressBarControl>(node._downloadRoot, "Progress");
			node._progressText = Build.Text(node._downloadRoot, "Text");

			GameObject treasureGo = Prefab("timed-event-quest-treasure", true);
			TimedEventQuestTreasureNode treasure = treasureGo.AddComponent<TimedEventQuestTreasureNode>();
			treasure._anim = Build.Child<SkeletonAnimation>(treasureGo, "Chest");
			treasure._openStatic = Inactive(treasureGo, "Open");
			treasure._button = ButtonTo(treasureGo, "Button", treasure, "OnClick");
			treasure._toolTipRoot = Build.Child(treasureGo, "Tooltip");
			treasure._rewardTextCoins = Build.Text(treasure._toolTipRoot, "Coins");
			treasure._rewardTextCards = Build.Text(treasure._toolTipRoot, "Cards");
			treasure._openAnimName = "open";

			TimedEventQuestEnterPromo promo = Window<TimedEventQuestEnterPromo>("TimedEventQuestEnterPromo-" + eventId);
			GameObject root = promo._root.gameObject;
			promo._eventId = eventId;
			promo._mapNamePrefix = "Map";
			promo._spritesForEvent = sprites;
			promo._nodePrefab = node;
			promo._treasurePrefabs = new[] { treasure };
			promo._promoRoot = Build.Child(root, "Promo");
			promo._mainPromoTimer = Build.Text(promo._promoRoot, "Timer");
			promo._mainPromoTimerNumber = Build.Text(promo._promoRoot, "Timer Number");
			promo._incompleteObjects = Build.Child<CanvasGroup>(promo._promoRoot, "Incomplete");
			promo._completeObjects = Build.Child<CanvasGroup>(promo._promoRoot, "Complete");
			promo._completeObjects.gameObject.SetActive(false);
			Button enter = Build.Child<Button>(promo._incompleteObjects.gameObject, "Enter Button");
			enter.gameObject.AddComponent<Image>();
			// The enter button calls ShowMap with -1 as its argument.
			PersistentCall.Add(enter, promo, "ShowMap", -1);
			promo._enterButtonCanvasGroup = enter.gameObject.AddComponent<CanvasGroup>();
			// The enter and close buttons each get a CanvasGroup, stored on the promo.
			promo._closeButtonCanvasGroup = ButtonTo(promo._promoRoot, "Close Button", promo, "CloseButton").gameObject.AddComponent<CanvasGroup>();
			promo._mapRoot = Inactive(root, "Map Root");
			promo._mapNameText = Build.Text(promo._mapRoot, "Map Name");
			promo._mapTimer = Build.Text(promo._mapRoot, "Timer");
			ButtonTo(promo._mapRoot, "Back Button", promo, "BackButton");
			// The map starts inactive inside the inactive map root, and its own RectTransform
			// serves as _scrollRect.
			GameObject mapGo = Inactive(promo._mapRoot, "Map 1");
			TimedEventQuestMap map = mapGo.AddComponent<TimedEventQuestMap>();
			map._scrollRect = (RectTransform)mapGo.transform;
			map._background = (RectTransform)Build.Child(mapGo, "Background").transform;
			map._nodePositions = new Transform[3];
			map._treasurePositions = new Transform[3];
			// Node and treasure positions are paired by index, so index 0 holds "Node 1" and
			// "Treasure 1".
			for (int i = 0; i < 3; i++)
			{
				map._nodePositions[i] = Build.Child(map._background.gameObject, "Node " + (i + 1)).transform;
				map._treasurePositions[i] = Build.Child(map._background.gameObject, "Treasure " + (i + 1)).transform;
			}
			map._gemRoot = Build.Child(mapGo, "Gem").transform;
			// A _maxNodeIndex of 2 is the last index of the three node positions built above, so
			// the two must change together.
			promo._maps = new[] { new TimedEventQuestEnterPromo.MapInfo { _maxNodeIndex = 2, _map = map, _islandAnimationPrefix = "" } };

			GameObject missionGo = Prefab("timed-event-quest-mission", true);
			TimedEventQuestMissionInfoNode mission = missionGo.AddComponent<TimedEventQuestMissionInfoNode>();
			mission._missionText = Build.Text(missionGo, "Mission");
			mission._missionNumber = Build.Text(missionGo, "Number");
			mission._completedRoot = Build.Child(missionGo, "Completed");
			mission._activeRoot = Build.Child(missionGo, "Active");

			TimedEventQuestDialog dialog = Window<TimedEventQuestDialog>("TimedEventQuestDialog-" + eventId);
			// The root variable is reused for the dialog's root, and again for the map-complete
			// window below.
			root = dialog._root.gameObject;
			dialog._themeImage = Build.Child<Image>(root, "Theme");
			dialog._questNumber = Build.Text(root, "Number");
			dialog._completeRoot = Build.Child(root, "Complete");
			dialog._activeRoot = Build.Child(root, "Active");
			dialog._missionRoot = Build.Child(root, "Missions").transform;
			dialog._minBetText = Build.Text(dialog._activeRoot, "Min Bet");
			dialog._sprites = sprites;
			dialog._missionPrefab = mission;
			ButtonTo(root, "Button", dialog, "ButtonClicked");

			TimedEventQuestMapComplete complete = Window<TimedEventQuestMapComplete>("TimedEventQuestMapComplete-" + eventId);
			root = complete._root.gameObject;
			complete._rewardSprites = new[] { sprites[0]._image };
			complete._rewardImage = Build.Child<Image>(root, "Reward");
			complete._textCanvasGroup = Build.Child<CanvasGroup>(root, "Texts");
			complete._completeText = Build.Text(complete._textCanvasGroup.gameObject, "Complete");
			complete._rewardTexts = new[] { "MAP COMPLETE!" };
			complete._hideDelay = 0.5f;
			// This is the same setup as Animation but on the window's own object rather than an
			// "Animation" child. Its one event, StartRewardAnimation, goes out 1 second after the
			// animator is enabled, through SendMessage unless an AnimationEventsListener is
			// present on that object.
			complete._animator = complete.gameObject.AddComponent<GenericAnimation>();
			complete._animator._animator = complete.gameObject.AddComponent<Animator>();
			complete._animator._animator.enabled = false;
			KeyedAnimationEvents events = complete.gameObject.AddComponent<KeyedAnimationEvents>();
			events._animator = complete._animator._animator;
			events._names = new[] { "StartRewardAnimation" };
			events._times = new[] { 1f };

			// The phone and tablet progress bars are built the same way, each named by its prefix
			// plus eventId.
			foreach (string name in new[] { "TimedEventQuestProgressBar-", "TimedEventQuestProgressBarTablet-" })
			{
				GameObject barGo = Prefab(name + eventId, true);
				TimedEventQuestProgressBar bar = barGo.AddComponent<TimedEventQuestProgressBar>();
				bar._progressBar = Build.Child<ProgressBarControl>(barGo, "Progress");
				bar._progressBar._fill = Build.Child<Image>(bar._progressBar.gameObject, "Fill");
				// The filled image and the progress bar's fill are the same Image.
				bar._filledImage = bar._progressBar._fill;
				bar._completedProgressBar = Inactive(barGo, "Completed").AddComponent<Image>();
				bar._progressText = Build.Text(barGo, "Progress Text");
				bar._descRoot = Build.Child(barGo, "Description").transform;
				bar._descText = Build.Text(bar._descRoot.gameObject, "Text");
			}
			// The tablet root prefab holds only a Bars transform as its _progressBarRoot.
			GameObject tabletRoot = Prefab("TimedEventQuestTabletProgressBarRoot-" + eventId, true);
			TimedEventQuestProgressBarRoot barRoot = tabletRoot.AddComponent<TimedEventQuestProgressBarRoot>();
			barRoot._progressBarRoot = Build.Child(tabletRoot, "Bars").transform;
		}

		/// <summary>A daily challenge's entry: its progress, reward and collect button.</summary>
		static DailyChallengeView DailyChallengeEntry(GameObject parent, string name)
		{
			GameObject go = Build.Child(parent, name);
			DailyChallengeView view = go.AddComponent<DailyChallengeView>();
			view._locked = Build.Child(go, "Locked");
			view._unlocked = Build.Child(go, "Unlocked");
			// The completed and reward-collected states start inactive, while the locked and
			// unlocked objects start active.
			view._completed = Inactive(go, "Completed");
			view._progressBarFill = (RectTransform)Build.Child(go, "Fill").transform;
			view._progressBarFill.sizeDelta = new Vector2(300f, 30f);
			view._descriptionText = Build.Text(go, "Description");
			view._progressBarText = Build.Text(go, "Progress");
			view._percentText = Build.Text(go, "Percent");
			view._rewardText = Build.Text(go, "Reward");
			view._rewardCollected = Inactive(go, "Reward Collected");
			view._collectButton = Build.Child<Button>(go, "Collect Button");
			view._collectButton.gameObject.AddComponent<Image>();
			view._buttonText = Build.Text(view._collectButton.gameObject, "Label");
			// The collect button's transform is used as the start point for _spewStartT.
			view._spewStartT = view._collectButton.transform;
			view._icon = Build.Child<Image>(go, "Icon");
			return view;
		}

		/// <summary>The lobby's daily challenge icon (bottom bar): the current challenge's progress; a tap opens the challenges.</summary>
		static void DailyChallengeIcon(GameObject bottomBar)
		{
			GameObject go = Build.Child(bottomBar, "Daily Challenges");
			DailyChallengeLobbyProgressBarV2 bar = go.AddComponent<DailyChallengeLobbyProgressBarV2>();
			// These fields are set by name through Build.Set, so each string must match a field of
			// DailyChallengeLobbyProgressBarV2.
			Build.Set(bar, "_iconProgress", Build.Child(go, "Progress"));
			Build.Set(bar, "_iconCompleted", Build.Child(go, "Completed"));
			Build.Set(bar, "_iconLock", Build.Child(go, "Lock"));
			Build.Set(bar, "_lockedTooltipTransform", Build.Child(go, "Tooltip").transform);
			Build.Set(bar, "_progressBar", Build.Child<Image>(go, "Progress Bar"));
			ButtonTo(go, "Button", bar, "ButtonClicked");
		}

		/// <summary>The popup of a finished challenge; its button opens the challenge window.</summary>
		static void DailyChallengePopup(string name)
		{
			GameObject go = Prefab(name, true);
			DailyChallengePopupWindow popup = go.AddComponent<DailyChallengePopupWindow>();
			popup._root = (RectTransform)Build.Child(go, "Root").transform;
			// The popup reuses DailyChallengeEntry for its single challenge view, and its root
			// doubles as the coin emit point.
			popup._view = DailyChallengeEntry(popup._root.gameObject, "Challenge");
			// The hide offset is 200 units straight up, with a 0.3-second animation time and 8
			// seconds set for the auto-close.
			popup._hideOffset = new Vector2(0f, 200f);
			popup._animTime = 0.3f;
			popup._autoCloseSeconds = 8f;
			popup._coinEmit = popup._root;
			popup._progressText = Build.Text(popup._root.gameObject, "Progress");
			popup._progressCompleteText = Build.Text(popup._root.gameObject, "Complete");
			ButtonTo(popup._root.gameObject, "Open Button", popup, "ShowDailyChallengeWindow");
		}

		/// <summary>
		/// The challenge window: today's three challenges with their collect buttons, the reward
		/// area (a tap goes on) and the weekly points bar with its collect button.
		/// </summary>
		static void DailyChallengeWindow(string name)
		{
			global::DailyChallengeWindow window = Window<global::DailyChallengeWindow>(name);
			window.gameObject.AddComponent<Canvas>();
			GameObject root = window._root.gameObject;
			// The three challenge views are kept in order, so _views[0] is "Challenge 1".
			window._views = new[] { DailyChallengeEntry(root, "Challenge 1"), DailyChallengeEntry(root, "Challenge 2"), DailyChallengeEntry(root, "Challenge 3") };
			window._timerText = Build.Text(root, "Timer");
			window._timerStaticText = Build.Text(root, "Timer Label");
			window._rewardArea = Build.Child<CanvasGroup>(root, "Reward Area");
			window._rewardTitle = (RectTransform)Build.Child(window._rewardArea.gameObject, "Title").transform;
			window._rewardCoins = Build.Text(window._rewardArea.gameObject, "Coins");
			window._rewardPts = Build.Text(window._rewardArea.gameObject, "Points");
			// A tap anywhere on the reward area's button calls OnRewardAreaTapped.
			ButtonTo(window._rewardArea.gameObject, "Tap Area", window, "OnRewardAreaTapped");

			GameObject weekly = Build.Child(root, "Weekly");
			WeeklyChallengeView view = weekly.AddComponent<WeeklyChallengeView>();
			view._textTimeLeft = Build.Text(weekly, "Time Left");
			view._textProgress = Build.Text(weekly, "Progress");
			view._progressBarFill = (RectTransform)Build.Child(weekly, "Fill").transform;
			view._progressBarFill.sizeDelta = new Vector2(400f, 30f);
			view._middlePrizeImage = (RectTransform)Build.Child(weekly, "Minor Prize").transform;
			view._collectButton = ButtonTo(weekly, "Collect Button", view, "CollectReward").gameObject;
			// The weekly collect button starts hidden, while the complete and incomplete objects
			// both start active.
			view._collectButton.SetActive(false);
			view._complete = Build.Child(weekly, "Complete");
			view._incomplete = Build.Child(weekly, "Incomplete");
			window._weekly = view;
			ButtonTo(root, "Close Button", window, "CloseButton");
		}
	}

	/// <summary>
	/// An animation clip's keyed events, sent while the clip plays: from the moment the animator
	/// is enabled each name goes out at its time, to an AnimationEventsListener on the object
	/// (the clip's RegisterEvent events) or else as a message by that name.
	/// </summary>
	public class KeyedAnimationEvents : MonoBehaviour
	{
		/// <summary>
		/// Must be set before the first Update, because Update reads its enabled flag every frame
		/// and throws when it is null.
		/// </summary>
		public Animator _animator;
		/// <summary>
		/// Names and times are paired by index: _times needs at least as many entries as _names,
		/// and its values must not decrease.
		/// </summary>
		public string[] _names;
		public float[] _times;

		/// <summary>
		/// Time counted since the animator was last enabled, and the index of the next event to
		/// send.
		/// </summary>
		float _elapsed;
		int _next;

		void Update()
		{
			if (!_animator.enabled)
			{
				// Both counters reset while the animator is disabled, so disabling and re-enabling
				// it sends every event again from the start.
				_elapsed = 0f;
				_next = 0;
				return;
			}
			_elapsed += Time.deltaTime;
			// One frame can send several events. With times 0.2 and 0.4 and a first frame of 0.5
			// seconds, both go out in that frame, in order. Once _next reaches the end, nothing
			// more is sent until the next reset.
			while (_next < _names.Length && _elapsed >= _times[_next])
			{
				string name = _names[_next++];
				// The listener is looked up for each event. Without one, SendMessage calls the
				// method of that name on every MonoBehaviour of the object and, by default, logs
				// an error when none has it.
				AnimationEventsListener listener = GetComponent<AnimationEventsListener>();
				if (listener != null)
					listener.RegisterEvent(name);
				else
					SendMessage(name);
			}
		}
	}
}
