/*
 * Defines a ScriptableObject asset, creatable from the Unity Create menu, that holds, under
 * inspector headers, mostly string fields naming the prefabs and resources for the slot machine,
 * lobby, dialogs, tournaments, VIP, pinata and trophy card features. A few fields reference assets
 * directly instead. Nested serializable classes hold per-level VIP sprites and colours, reel
 * configuration paths keyed by configuration type, and per-game overrides stored as name/value
 * string pairs. The class only stores data; consumers read its fields by name.
 */
using UnityEngine;

[CreateAssetMenu()]
public class PrefabFootprintConfig : ScriptableObject
{
	/// <summary>
	/// Serialized inline in the asset, so each element of _vipLevelSettings carries its own full
	/// set of sprites and colours.
	/// </summary>
	[System.Serializable]
	public class VipLevelSettings
	{
		public Sprite _badge; 
		public Sprite _storeBanner; 
		public Sprite _bannerSmall; 
		public Sprite _bannerLarge; 
		public Sprite _unlockedMachineSprite; 

        /// <summary>
        /// The header only groups the following fields in the inspector; it has no effect at
        /// runtime.
        /// </summary>
        [Header("Old")]
        public Color _color;
        public Color _textColor;
        public Sprite _badgeSmall;
        public Sprite _border;
        public Sprite _borderSmall;
        public Sprite _banner;
    }

	/// <summary>
	/// As a const, this is compiled into callers and is not serialized, so it is identical for
	/// every asset instance and cannot be edited in the inspector.
	/// </summary>
	public const string FOOTPRINT_PATH = "Assets/Engine/-prefab config/Footprints";

    //Slot Machine
    [Header("Slot Machine")]
    public string slotMachine;
    public string defaultInformationMessages;
    public Sprite bonusGameSkipButton;
    public string reelsConfigData;

    /// <summary>
    /// Pairs a reel configuration type with a resource path string. Nothing here prevents two
    /// entries with the same configType, so which one is used depends on the code that searches the
    /// array.
    /// </summary>
    [System.Serializable]
	public class CustomReelsConfigs
	{
		public ReelsConfig.ReelsConfiguration configType;
		public string reelsConfigResourcePath;
	}
    public CustomReelsConfigs[] customReelsConfigs;

    public GameObject fxAutoSpin;
    public GameObject fxAutoSpinTablet;
    public GameObject fxAutoSpinEnabled;
    public GameObject fxAutoSpinEnabledTablet;

    public FrameAnimation fxPaylineWinBox;
    public FrameAnimation fxTallSymbolPaylineWinBox;

    public GameObject fxCoin;

    //Lobby
    [Header("Lobby")]
    public string topBar;
    public string topBarTablet;
    public string bottomBar;
    public string bottomBarTablet;
    public string tiledLobby;
    public string lobbyMap;
    public string tiledLobbyGameSpecificObject;
    public string sideBar;
    public string globalSidebar;
    public string downloadingAnimation;
    public string themeLoadingAnimation;
    public string backToLobbyLoadingAnimation;
    public string winnerBonusProgressBar;
    public string winnerBonusProgressBarInGame;
    public string winnerBonusProgressBarInGameTablet;
    public string progressLoadingBar;
    public string tooltip;
    public string locationGate;
	public string removedGlobalSprites;
	public string spinner;
    public string ftuelobbyTutorial;
	public string ftueSlotMachineTutorial;



	//dialogs
	[Header("Dialogs")]
	public string dailyBonus;
	public string cloudSync;
	public string generic;
	public string giftBox;
	public string coinStore;
	public string coinStorePostPurchase;
	public string rewardDialog;
	public string levelUp;
	public string levelUpSlider;
	public string options;
	public string paytable;
	public string vipMain;
	public string vipPopUp;
	public string vipLevelUp;
	public string vipSubscriptionWindow;
	public string vipSubscriptionCoinReward;
	public string vipSubscriptionVipReward;
	public string vipSubscriptionPurchasePopup;	
	public string winNotifications;
	public string downloadingAndError;
	public string rateUs;
	public string hourlyBonusPopup;
	public string deviceGuidConflict;
	public string bigTexts;
	/// <summary>
	/// Unlike most dialog fields, this references an asset object directly, so it loads together
	/// with this config asset instead of being looked up by string.
	/// </summary>
	public BigWinTextSkin genericBigWin;
	public string coinFountain;
	public string coinFountainMega;
	public string coinFountainEpic;
	public string newGameUnlockedScreen;
	public string storeUpgradeScreen;
	public string piggyBankWindow;
	public string mysteryGiftWindow;
	public string mysteryGiftNotif;
	public string winnerBonusWindow;
	public string dailyWheelPostWinPopup;
	public string masteryStarsWindow;
	public string tournamentIsntOverScreen;
	public string dailyStreakReward;
	public string workInProgress;
	public string faq;
	public FaqData faqData;
	public string ageGate;
	public string ageGateRanges;
	public string consentGateScreen;
	public string emailSignupScreen;
	public string about;
	public string questRewardScreen;
	public string questDifficultyWindow;
	public string questOverviewScreen;
	public string timedQuestStartScreen;
	public string levelUpPopup;
	public string freeMaxBetCountUpScreen;
	public string hourlyBonusWindow;
	public string goldPass;
	public string update;
	public string dailyChallengeWindow;
	public string dailyChallengePopup;
	public string collectableCardWindow;
	public string trophyCardGrantWindow;
	public string vipPromoReward;
	public string trophyCardTutorial;
	public string trophyCardRecycleWindow;
	public string dailyCardEventBar;		
	public string dailyCardEventBarHorizontal;
	public string heroChestGrantWindow;
	public string spewManager;

	[Header("Tournament Dialogs")]
	public string betInterstitial;
	public string identityScreen;
	public string rankScreen;
	public string resultsScreen;
	public string lobbyProggressiveCounter;
    public string slotsProgressiveCounter;
    public string progressiveWinDialogTablet;
    public string progressiveWinDialogPhone;
    public string tournamentIcons;
    public string tournamentLobbyBadge;
	public string tournamentLobbyWindow;
    public string tournamentStartPopup;

    [Header("Vip")]
    public Material _vipColorFontMaterial;
    public VipLevelSettings[] _vipLevelSettings;
    public string vipLevelInfoPrefab;

    [Header("Pinata")]
    public Sprite[] _pinataSprites;
    public string[] _pinataNames;

    [Header("Trophy Cards")]
    public string trophyCardTrophyPrefab;
    public string trophyCardExtraSprites;
    public string starChestPrefab;

    [Header("Overrides")]
    public FootprintOverride[] footprintOverrides;

    [System.Serializable]
    public class FootprintOverride
    {
        public string gameId;
        public VariableValuePair[] overrides;

        [System.Serializable]
        public class VariableValuePair
        {
            public string variableName;
            public string overrideValue;
        }
    }
}
