using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The prefabs the boot loads: those it finds by the names in GameSettings' footprint (and the
	/// fixed names "game-settings" and "AudioPlayer"), and those the scene refers to. Each is built
	/// with the game's own components and the references the game reads; art is left blank.
	/// </summary>
	public static partial class Prefabs
	{
		public const string GameSettingsName = "game-settings";
		public const string AudioPlayerName = "AudioPlayer";

		/// <summary>The theme the lobby shows.</summary>
		public const string ThemeId = "Showdown";

		static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

		public static PrefabFootprintConfig Footprint { get; private set; }
		public static global::GameSettings Settings { get; private set; }
		public static GameObject ImportantStuff { get; private set; }
		public static ReelSpinManager ReelSpinManager { get; private set; }
		public static GameObject UiManager { get; private set; }
		public static tk2dCamera OffScreenCamera { get; private set; }

		/// <summary>The registered prefab of that name, or null.</summary>
		public static GameObject Get(string name)
		{
			GameObject go;
			return name != null && _prefabs.TryGetValue(name, out go) ? go : null;
		}

		public static void Register(PrefabFootprintConfig footprint)
		{
			_prefabs.Clear();
			Footprint = footprint;

			GameSettings(footprint);
			AudioPlayer();
			ImportantStuff = Important();
			ReelSpinManager = Prefab("reel-spin-manager").AddComponent<ReelSpinManager>();
			ReelSpinManager.gameObject.AddComponent<ReelSpinAudioAssistant>();
			UiManager = UiManagerPrefab();
			GameObject offScreenCamera = Prefab("off-screen-camera");
			offScreenCamera.AddComponent<Camera>();
			OffScreenCamera = offScreenCamera.AddComponent<tk2dCamera>();

			TopBar(footprint.topBar);
			BottomBar(footprint.bottomBar);
			TiledLobby(footprint.tiledLobby);
			SpewManager(footprint.spewManager);
			BigTexts(footprint.bigTexts);
			SlotMachine(footprint.slotMachine);
			RewardDialog(footprint.rewardDialog);
			ReelsConfigData(footprint.reelsConfigData);
			RegisterStore(footprint);
			AddTheme(ThemeId, 1, ReelsConfig.ReelsConfiguration.Reels3x5, new[] { SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3, SymbolValue.Low4, SymbolValue.Mid1, SymbolValue.Hi_Wild, SymbolValue.Hi_Scatter }, container => Build.Child<ReviewPopupFlow>(container, "Review Popup"));
			RegisterControls(footprint);
			RegisterTournaments(footprint);
			RegisterVip(footprint);
			RegisterDialogs(footprint);
			RegisterSaves(footprint);
			RegisterBonus(footprint);
			RegisterThemes(footprint);
			RegisterGifts(footprint);
			RegisterThemeBonuses(footprint);
			RegisterFeatureGames(footprint);
			RegisterPinball(footprint);
			RegisterDiceAndMap(footprint);
			RegisterSonic(footprint);
			RegisterCards(footprint);
			RegisterHeroes(footprint);
			RegisterMastery(footprint);
			RegisterProgression(footprint);
			RegisterLights(footprint);
			ConfirmMaxBet(footprint);

			foreach (GameObject prefab in _prefabs.Values)
				Build.Serialized(prefab);
		}

		static GameObject Prefab(string name, bool rect = false)
		{
			GameObject go = Build.Prefab(name, rect);
			_prefabs[name] = go;
			return go;
		}

		static void GameSettings(PrefabFootprintConfig footprint)
		{
			global::GameSettings settings = Prefab(GameSettingsName).AddComponent<global::GameSettings>();
			footprint.genericBigWin = GenericBigWin();
			Build.Serialized(footprint);
			GameObject globalAudio = Build.Child(settings.gameObject, "Global Audio");
			settings._globalAudio = globalAudio.AddComponent<AudioPlayerGlobalAudio>();
			// one big win sound a win type (big, mega, epic), blank
			settings._globalAudio._rangedBigWinSounds = new[] { new GenericBigWinSounds.RangedSound(), new GenericBigWinSounds.RangedSound(), new GenericBigWinSounds.RangedSound() };
			settings._footprint = footprint;
			settings._useServerSpins = true;
			settings._asset._themes._value = new SlotMachineLobbyConfig[0];
			settings._themeSpecificSettings = new ThemeSpecificSettings[0];
			Settings = settings;
		}

		/// <summary>
		/// A theme as the game has it: its entry in the lobby's themes with the level that unlocks
		/// it, its lobby card, and its machine with the symbols and its mechanics (the common flow
		/// steps, then what mechanics adds to the container), and its specific UI object with the
		/// win sounds (GenericBigWinSounds, the global blank ones).
		/// </summary>
		public static SlotMachineThemeConfig AddTheme(string themeId, int unlockLevel, ReelsConfig.ReelsConfiguration layout, SymbolValue[] symbols, System.Action<GameObject> mechanics)
		{
			SlotMachineLobbyConfig lobby = ScriptableObject.CreateInstance<SlotMachineLobbyConfig>();
			lobby.name = themeId;
			lobby._id = themeId;
			lobby._name = themeId;
			Build.Serialized(lobby);
			List<SlotMachineLobbyConfig> themes = new List<SlotMachineLobbyConfig>(Settings._asset._themes._value);
			themes.Add(lobby);
			Settings._asset._themes._value = themes.ToArray();
			ThemeSpecificSettings lobbyTheme = new ThemeSpecificSettings();
			lobbyTheme._theme = lobby;
			lobbyTheme._unlockCondition = UnlockCondition.Level;
			lobbyTheme._unlockLevel = unlockLevel;
			List<ThemeSpecificSettings> specific = new List<ThemeSpecificSettings>(Settings._themeSpecificSettings);
			specific.Add(lobbyTheme);
			Settings._themeSpecificSettings = specific.ToArray();
			LobbyCard(themeId);
			return Theme(themeId, layout, symbols, mechanics);
		}

		static void AudioPlayer()
		{
			GameObject go = Prefab(AudioPlayerName);
			global::AudioPlayer player = go.AddComponent<global::AudioPlayer>();
			player._musicAudioSource = go.AddComponent<AudioSource>();
			go.AddComponent<MusicController>();
		}

		static GameObject Important()
		{
			GameObject go = Prefab("important-stuff");
			go.AddComponent<TuningDataManager>();
			go.AddComponent<FreeGiftManager>();
			go.AddComponent<KeyManager>();
			return go;
		}

		static GameObject UiManagerPrefab()
		{
			GameObject go = Prefab("ui-manager", true);
			Canvas canvas = Build.Child<Canvas>(go, "Canvas");
			GameObject backToLobby = Build.Child(canvas.gameObject, "Back To Lobby Loading");
			CanvasGroup backToLobbyBg = backToLobby.AddComponent<CanvasGroup>();
			TextBoxProxy backToLobbyText = Build.Text(backToLobby, "Text");
			TextMeshProUGUI debugText = Build.Child<TextMeshProUGUI>(canvas.gameObject, "Debug Text");

			global::UiManager ui = go.AddComponent<global::UiManager>();
			ui._canvas = canvas;
			ui._backToLobbyLoadingScreen = backToLobby;
			ui._backToLobbyLoadingBg = backToLobbyBg;
			ui._backToLobbyLoadingText = backToLobbyText;
			ui._debugText = debugText;
			ui._blackLayers = new global::UiManager.BlackLayer[0];
			ui._hintManager = go.AddComponent<LoadingScreenHintManager>();
			return go;
		}

		static void TopBar(string name)
		{
			GameObject go = Prefab(name, true);
			go.AddComponent<Canvas>();
			CreditBalance coins = Balance(go, "Coins", CreditBalance.CreditBalanceType.TotalCredits);
			Balance(go, "Gems", CreditBalance.CreditBalanceType.Gems);
			tk2dFcButtonWrapper options = Button(go, "Options Button");
			tk2dFcButtonWrapper buy = Button(go, "Buy Button");
			tk2dFcButtonWrapper back = Button(go, "Back Button");
			tk2dFcButtonWrapper pay = Button(go, "Paytable Button");
			GameObject machineOnly = Build.Child(go, "Slot Machine Only");
			GameObject keys = Build.Child(go, "Keys");
			KeyManagerUI keyUi = keys.AddComponent<KeyManagerUI>();
			keyUi._keyLocator = keys.transform;
			keyUi._keyCountText = Build.Text(keys, "Key Count");

			LobbyTopBar bar = go.AddComponent<LobbyTopBar>();
			bar._creditBalance = coins;
			bar._optionsButton = options;
			bar._buyButtonSingleRoot = buy.gameObject;
			bar._backButton = back;
			bar._payButton = pay;
			bar._buttons = new[] { options, buy, back, pay };
			bar._slotMachineOnlyRoot = machineOnly;
			bar._timedEventQuestViewRoot = Build.Child(go, "Timed Event Quest View").transform;
			ExperienceBar(go);
		}

		/// <summary>The level and experience bar (ExpManager), which keeps the player's experience model.</summary>
		static void ExperienceBar(GameObject parent)
		{
			GameObject go = Build.Child(parent, "Experience");
			GameObject fill = Build.Child(go, "Bar");
			ProgressBar bar = go.AddComponent<ProgressBar>();
			bar._barT = fill.transform;
			bar._maxSize = 1f;
			GameObject star = Build.Child(go, "Star");
			ExpManager exp = go.AddComponent<ExpManager>();
			exp._progressBar = bar;
			exp._expBar = fill;
			exp._levelText = Build.Text(go, "Level");
			exp._levelStarText = Build.Text(star, "Level");
			exp._expText = Build.Text(go, "Experience");
			exp._star = star.transform;
			exp._starT = star.transform;
			exp._starRootT = star.transform;
			exp._starSpewOrigin = star.transform;
		}

		static void BottomBar(string name)
		{
			GameObject go = Prefab(name, true);
			GameObject chests = Build.Child(go, "Available Chests");
			Build.Text(chests, "Count");
			LobbyBottomBar bar = go.AddComponent<LobbyBottomBar>();
			bar._heroCollectData = HeroCollectData();
			bar._availableChestsIcon = chests;
			bar._vipButton = Button(go, "VIP Button");
			bar._buyButton = Button(go, "Buy Button");
			bar._buttons = new[] { bar._vipButton, bar._buyButton };
			bar._uiSlots = new Transform[0];
			bar._fuelAmountText = Build.Text(go, "Fuel");
			Build.Set(bar, "_facebookRoot", Build.Child(go, "Facebook"));
			Build.Set(bar, "_comingSoonRoot", Build.Child(go, "Coming Soon"));
		}

		/// <summary>The hero collection's data keeper, with its tuning and saved-progress objects.</summary>
		static GameObject HeroCollectData()
		{
			GameObject go = Prefab("hero-collect-data");
			HeroCollectDataCollector collector = go.AddComponent<HeroCollectDataCollector>();
			collector._tuningObject = ScriptableObject.CreateInstance<HeroCollectTuning>();
			collector._pdObject = ScriptableObject.CreateInstance<HeroCollectPersistedData>();
			Build.Serialized(collector._tuningObject);
			Build.Serialized(collector._pdObject);
			return go;
		}

		static void TiledLobby(string name)
		{
			GameObject go = Prefab(name, true);
			GameObject scroll = Build.Child(go, "Scroll");
			UILobby lobby = go.AddComponent<UILobby>();
			lobby._scrollRectTransform = (RectTransform)scroll.transform;
			lobby._tileRoot = scroll.transform;
			lobby._tilePrefab = Tile("lobby-tile");
			lobby._promoTilePrefab = Tile("lobby-promo-tile");
		}

		/// <summary>A lobby tile: its art root and the download status it shows.</summary>
		static UITileNew Tile(string name)
		{
			GameObject go = Prefab(name, true);
			GameObject art = Build.Child(go, "Art");
			GameObject status = Build.Child(go, "Status");
			TextBoxProxy statusText = Build.Text(status, "Text");
			status.SetActive(false);
			UITileNew tile = go.AddComponent<UITileNew>();
			tile._artRoot = art.transform;
			tile._statusRoot = status;
			tile._statusText = statusText;
			return tile;
		}

		/// <summary>A theme's lobby card art ("lobbycard-&lt;id&gt;"), blank.</summary>
		static void LobbyCard(string themeId)
		{
			GameObject go = Prefab(new global::GameSettings.LobbySettings().GetLobbyCardResourceName(themeId, null), true);
			go.AddComponent<Image>();
			go.AddComponent<ThemeSelectorCard>();
		}

		/// <summary>The big win banner and coin shower, drawn by the big-text camera.</summary>
		static void BigTexts(string name)
		{
			GameObject go = Prefab(name);
			GameObject banner = Build.Child(go, "Custom Big Win");
			GameObject collectCanvas = Build.Child(go, "Click Capture Canvas");
			collectCanvas.AddComponent<Canvas>();
			GameObject collect = new GameObject("Collect Button", typeof(RectTransform));
			collect.transform.SetParent(collectCanvas.transform, false);
			CanvasGroup collectGroup = collect.AddComponent<CanvasGroup>();
			BigWinText text = go.AddComponent<BigWinText>();
			text._coinsRoot = Build.Child(go, "Coins").transform;
			text._clickCaptureCanvas = collectCanvas;
			text._collectButton = collectGroup;
			text._customBigWin = new BigWinText.CustomBigWin();
			text._customBigWin._t = banner.transform;
			text._customBigWin._text = Build.Text(banner, "Amount");
			text._customBigWin._messageBox = Build.Text(banner, "Message");
			text._customBigWin._extraText = Build.Text(banner, "Extra");
			text._customBigWin._fxRays = new ParticleSystem[0];
			text._customBigWin._fader = Build.Child<SpriteRenderer>(go, "Fader");
		}

		/// <summary>The coin reward window: the amount won, a collect button and a close button.</summary>
		static void RewardDialog(string name)
		{
			GameObject go = Prefab(name, true);
			GameObject root = Build.Child(go, "Root");
			root.AddComponent<Canvas>();
			CanvasGroup rootGroup = root.AddComponent<CanvasGroup>();
			PostPurchaseDialog dialog = go.AddComponent<PostPurchaseDialog>();
			dialog._root = root.transform;
			dialog._rootCg = rootGroup;
			dialog._title = Build.Text(root, "Title");
			dialog._coinAmount = Build.Text(root, "Coins");
			GameObject collect = Build.Child(root, "Collect Button");
			collect.AddComponent<Image>();
			PersistentCall.Add(collect.AddComponent<WindowButton>(), dialog, "OnButtonClicked");
			dialog._buttonLabel = Build.Text(collect, "Label");
			GameObject close = Build.Child(root, "Close Button");
			close.AddComponent<Image>();
			PersistentCall.Add(close.AddComponent<WindowButton>(), dialog, "CloseButton");
			dialog._closeButton = close;
		}

		/// <summary>
		/// The shared big win skin: the banner's amount and message, and its animator's timings
		/// (the free spins' start banner closes after its delay, the auto-spin's free-spins summary after its
		/// congratulations delay).
		/// </summary>
		static BigWinTextSkin GenericBigWin()
		{
			GameObject go = Prefab("generic-big-win");
			go.AddComponent<BigWinAnimator>()._autoClose = true;
			BigWinTextSkin skin = go.AddComponent<BigWinTextSkin>();
			skin._generic = true;
			skin._creditText = Build.Text(go, "Amount");
			skin._messageBox = Build.Text(go, "Message");
			skin._specificLabel = new BigWinTextSkin.RangedLabel { _instantiatedObjectPrefab = Inactive(go, "Label").transform };
			return skin;
		}

		/// <summary>
		/// The slot machine, which makes itself the game's machine when it wakes (before its own
		/// machine UI); a theme fills it.
		/// </summary>
		static void SlotMachine(string name)
		{
			GameObject go = Prefab(name, true);
			GameObject reels = Build.Child(go, "Reels Holder");
			global::SlotMachine machine = go.AddComponent<global::SlotMachine>();
			machine._reelsHolder = reels.transform;
			machine._symbolCollectionManagerPrefab = Prefab("symbol-collection-manager").AddComponent<SymbolCollectionManager>();
			UiManagerSlotMachine ui = go.GetComponent<UiManagerSlotMachine>();
			Build.MoveToEnd(ui);
			SlotMachineUi(ui);
		}

		/// <summary>
		/// The reels layouts; the 3x5 one brings the machine UI along as its extra, which the
		/// machine puts up for a theme.
		/// </summary>
		static void ReelsConfigData(string name)
		{
			GameObject ui = Prefab("slot-machine-ui", true);
			SlotMachineUi(ui.AddComponent<UiManagerSlotMachine>());
			ReelsConfig reels = new ReelsConfig();
			reels._configuration = ReelsConfig.ReelsConfiguration.Reels3x5;
			reels._Reels = new ReelsConfig.Reel[5];
			for (int i = 0; i < reels._Reels.Length; i++)
				reels._Reels[i] = new ReelsConfig.Reel();
			reels._SlotMachineExtras._objects = new[] { ui };
			global::ReelsConfigData data = Prefab(name).AddComponent<global::ReelsConfigData>();
			data._configs = new[] { reels, Layout(ReelsConfig.ReelsConfiguration.Reels4x5, 4, 5, ui), Layout(ReelsConfig.ReelsConfiguration.Reels3x3, 3, 3, ui),
				Layout(ReelsConfig.ReelsConfiguration.Reels5x5, 5, 5, ui), Layout(ReelsConfig.ReelsConfiguration.Reels3x6, 3, 6, ui), Layout(ReelsConfig.ReelsConfiguration.Reels4x6, 4, 6, ui) };
		}

		/// <summary>A layout of rows by reels, with the machine UI as its extra.</summary>
		static ReelsConfig Layout(ReelsConfig.ReelsConfiguration configuration, int rows, int numReels, GameObject ui)
		{
			ReelsConfig reels = new ReelsConfig();
			reels._configuration = configuration;
			reels._Reels = new ReelsConfig.Reel[numReels];
			for (int i = 0; i < numReels; i++)
				reels._Reels[i] = new ReelsConfig.Reel { _NumSymbolsVisible = rows };
			reels._SlotMachineExtras._objects = new[] { ui };
			return reels;
		}

		/// <summary>
		/// A theme's machine ("slot machine - &lt;id&gt;"): its symbols and the tuning the project
		/// ships for it (Resources/themes/&lt;id&gt;: paylines, payouts, reel strips).
		/// </summary>
		static SlotMachineThemeConfig Theme(string themeId, ReelsConfig.ReelsConfiguration layout, SymbolValue[] values, System.Action<GameObject> mechanics)
		{
			GameObject go = Prefab("slot machine - " + themeId.ToLower());
			SlotMachineThemeConfig theme = go.AddComponent<SlotMachineThemeConfig>();
			theme._id = themeId;
			theme._name = themeId;
			theme._reelConfigId = layout;
			theme._tuningConfig = Resources.Load<TextAsset>("themes/" + themeId.ToLower());
			theme._config = new SlotMachineThemeConfig.NewConfig();
			List<Symbol> symbols = new List<Symbol>();
			foreach (SymbolValue value in values)
			{
				Symbol symbol = new Symbol();
				symbol._value = value;
				symbol._name = value.ToString();
				symbols.Add(symbol);
			}
			theme._symbols = symbols.ToArray();
			theme._paytableOnlySymbols = new Symbol[0];
			theme._customMechanicsContainer = Mechanics(themeId);
			theme._themeSpecificUIObjectPrefab = Prefab("specific ui - " + themeId.ToLower());
			theme._themeSpecificUIObjectPrefab.AddComponent<GenericBigWinSounds>();
			theme._themeSpecificUIObjectPrefab.AddComponent<CustomFreeSpinsBanner>();
			if (mechanics != null)
				mechanics(theme._customMechanicsContainer);
			return theme;
		}

		/// <summary>
		/// A theme's mechanics: the spin flow and the steps it runs once the reels stop (credits,
		/// paylines, small and big wins, quests, tournament points), with the free spins start
		/// ordered first (it resets the free spin win that the trigger's credits then go to) and
		/// the free spins end last (it takes the last free spin's credits into the total).
		/// </summary>
		static GameObject Mechanics(string themeId)
		{
			GameObject go = Prefab("mechanics - " + themeId.ToLower());
			go.AddComponent<SlotMachineFlow>();
			Build.Child<CreditsFlow>(go, "Credits");
			Build.Child<PaylinesFlow>(go, "Paylines");
			Build.Child<SmallWinFlow>(go, "Small Win");
			Build.Child<BigWinFlow>(go, "Big Win");
			Build.Child<QuestsFlow>(go, "Quests");
			Build.Child<TournamentPointsFlow>(go, "Tournament Points");
			Build.Child<TrophyCardsFlow>(go, "Trophy Cards");
			Build.Child<HeroChestFlow>(go, "Hero Chests");
			Build.Child<FreeSpinsStartFlow>(go, "Free Spins Start").executionOrder = -1;
			Build.Child<FreeSpinsEndFlow>(go, "Free Spins End").executionOrder = 1;
			return go;
		}

		/// <summary>A machine's UI: spin button, bet and free spin areas, tournament views.</summary>
		static void SlotMachineUi(UiManagerSlotMachine ui)
		{
			GameObject go = ui.gameObject;
			ui._anchors = new tk2dCameraAnchor[0];
			ui._spinButton = Button(go, "Spin Button");
			PersistentCall.Add(ui._spinButton.GetComponent<UnityEngine.UI.Button>(), ui, "Handle_spinButtonButtonDownEvent");
			ui._spinButtonText = Build.Text(ui._spinButton.gameObject, "Text");
			ui._spinButtonArt = ui._spinButton.GetComponent<Image>();
			ui._betPlus = Button(go, "Bet Plus");
			ui._betMinus = Button(go, "Bet Minus");
			ui._maxBet = Button(go, "Max Bet");
			ui._payTable = Button(go, "Paytable");
			ui._buyCreditsNormalVersion = Button(go, "Buy Credits");
			ui._buyCredits = ui._buyCreditsNormalVersion;
			ui._slotMachineButtons = new[] { ui._spinButton, ui._betPlus, ui._betMinus, ui._maxBet, ui._payTable, ui._buyCreditsNormalVersion };
			ui._reelBgButtons = new tk2dButton[0];
			ui._blackLayers = Build.Child<CanvasGroup>(go, "Black Layers");
			Build.Set(ui, "_betArea", Build.Child<CanvasGroup>(go, "Bet Area"));
			Build.Set(ui, "_freeSpinArea", Build.Child<CanvasGroup>(go, "Free Spin Area"));
			Build.Set(ui, "_featureActiveArea", Build.Child<CanvasGroup>(go, "Feature Active Area"));
			ui._normalSpinAreas = new CanvasGroup[0];
			ui._freeSpinAreas = new CanvasGroup[0];
			ui._phoneTournamentView = Build.Child(go, "Phone Tournament View");
			ui._tabletTournamentView = Build.Child(go, "Tablet Tournament View");
			ui._uiSlots = new Transform[0];
			ui._reelCanvas = Build.Child(go, "Reel Canvas").transform;
			ui._messageBarTopTarget = Build.Child(go, "Message Bar Top").transform;
			ui._messageBarLeftBg = (RectTransform)Build.Child(go, "Message Bar Left").transform;
			ui._messageBarRightBg = (RectTransform)Build.Child(go, "Message Bar Right").transform;
			GameObject winBox = Build.Child(go, "Win Box");
			WinBoxAnimationView winBoxView = winBox.AddComponent<WinBoxAnimationView>();
			winBoxView._winBoxAnimation = winBox.AddComponent<SkeletonAnimation>();
			winBoxView._winIntroAnimationName = "intro";
			winBoxView._winLoopAnimationName = "loop";
			winBoxView._winOutroAnimationName = "outro";
			winBoxView._darkenAnimationName = "darken";
			ui._winBoxAnimation = winBoxView;
			ui._xPaysY = Build.Text(go, "X Pays Y");
			Balance(go, "Last Win", CreditBalance.CreditBalanceType.LastWin);
			Balance(go, "Bet", CreditBalance.CreditBalanceType.BetAmount);
			Balance(go, "Free Spins", CreditBalance.CreditBalanceType.FreeSpin);
		}

		static CreditBalance Balance(GameObject parent, string name, CreditBalance.CreditBalanceType type)
		{
			GameObject go = Build.Child(parent, name);
			TextBoxProxy text = Build.Text(go, "Text");
			CreditBalance balance = go.AddComponent<CreditBalance>();
			balance._type = type;
			balance._textBox = text;
			balance._coinTarget = go.transform;
			return balance;
		}

		/// <summary>
		/// A window as the game's windows are saved: the component on the prefab and a root with
		/// its canvas and canvas group, which the window shows and hides.
		/// </summary>
		static T Window<T>(string name) where T : WindowV2
		{
			GameObject go = Prefab(name, true);
			GameObject root = Build.Child(go, "Root");
			root.AddComponent<Canvas>();
			CanvasGroup group = root.AddComponent<CanvasGroup>();
			T window = go.AddComponent<T>();
			window._root = root.transform;
			window._rootCg = group;
			return window;
		}

		/// <summary>A button as the game wraps it: a UI button under the game's wrapper.</summary>
		static tk2dFcButtonWrapper Button(GameObject parent, string name)
		{
			GameObject go = Build.Child(parent, name);
			go.AddComponent<Image>();
			go.AddComponent<UnityEngine.UI.Button>();
			return go.AddComponent<tk2dFcButtonWrapper>();
		}

		static void SpewManager(string name)
		{
			GameObject go = Prefab(name);
			go.AddComponent<global::SpewManager>();
		}
	}
}
