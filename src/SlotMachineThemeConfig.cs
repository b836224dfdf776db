/*
 * Holds one slot theme's Unity-serialized settings and turns a win ratio into a win tier index,
 * then turns that index into a threshold amount, sound clip, count-up time or animation timings.
 * The tier tables are cached lazily on first use: the theme's own small and big win arrays are
 * used if non-empty, otherwise the global sound settings, and free-spin tiers always come from the
 * global settings. A parallel legacy path, chosen when _useBigWinScriptableObjects is off, reads
 * fixed big, mega and epic thresholds from the reel spin list. The file also derives display names
 * from theme ids, finds and instantiates the bonus game prefab, and defines a tooltip that scales
 * in and out with DOTween.
 */
using System;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Serializable so Unity stores it inline in the theme config's _paytableInfo field.
/// </summary>
[Serializable]
public class PaytableThemeSpecificInfo
{
    public List<SymbolValue> _highSymbolsOrder;

    public List<SymbolValue> _wholePageSymbolsOrder;
}

/// <summary>
/// Serializable so each element of the theme config's _multiSymbolPages array is stored inline.
/// </summary>
[Serializable]
public class MultiSymbolPaytablePageConfig
{
    public SymbolValue[] _symbolsForMultiSymbolPage;
    public Symbol.PaytableHints _paytableInfoForMultiSymbolPage;
    public bool _addToNormalPages;
    public float _customSymbolSpacingOnMultiSymbolPage;
    public int _customTopPaddingOnMultiSymbolPage;
    public bool _showGroupPayouts;
    public string _groupName;
}

#pragma warning disable 0649, 0414
public class SlotMachineThemeConfig : MonoBehaviour
{
    public AssetBundle             _assetBundle;
    public DownloadRequest         _downloadReq;

    /// <summary>
    /// This serialized choice is not read by _SpinsType, which returns ServerFile on its own.
    /// </summary>
    public ServerSpinsManager.ServerSpinsType _spinsType = ServerSpinsManager.ServerSpinsType.ServerFile;

    public string _name;
    public string _id;
    /// <summary>
    /// Not serialized, so it is empty after every load until runtime code sets it, and
    /// _serverSpinId is then just _id.
    /// </summary>
    [NonSerialized]
    public string _serverSpinSubId = string.Empty;
    public bool _allowClonedSpineDisablers;
    public ReelsConfig.ReelsConfiguration _reelConfigId;

    /// <summary>
    /// Backing cache for _reelsConfig; NonSerialized so it is rebuilt from _reelConfigId after each
    /// load.
    /// </summary>
    [NonSerialized]
    ReelsConfig __reelsConfig;
    public ThemeSelectorTags.TagType   _tagType;

    public GameObject _themeSpecificUIObjectPrefab;
    public GameObject _customMechanicsContainer;
    public Color _tournamentSideBarTextColor = new Color(0.6039216f, 0.3882353f, 0, 1);

    [Header("Symbols")]
    public float _3dSymbolHighlightAlpha = 0.7f;
    public Symbol[] _symbols;
    public Symbol[] _paytableOnlySymbols;
    public Sprite[] _tournamentSymbols;
    public bool _overlappingMasks;
    public SymbolAnimation.UsedCamera _forceOffscreenCamera = SymbolAnimation.UsedCamera.None;

    [Header("Custom Dialogues")]
    // Custom dialogues
    public BigWinAnimator _customDialoguesPrefab;

    [Header("Audio")]
    // SOUNDS
    public AudioPlayerGlobalAudio.VoPack _voPack                = AudioPlayerGlobalAudio.VoPack.Male;
    public FCMusicClip                  _music;
    public FCSoundClip                  _reelStart;
    public FCSoundClip                  _laughingHead;
    public FCSoundClip                  _reelAnimation;
    public FCSoundClip                  _chance;
    public AudioOverride[]              _sfxOverrides;

    [Serializable]
    public class AudioOverride
    {
        public ReelSpinSFX  sfx;
        public FCSoundClip  clip;
        public FCSoundClip[] clipArray;
    }

    [Serializable]
    public class NewConfig
    {
        public Sprite _reelBg;
        public Sprite _reelBgFS;
    }

    public bool _useBigWinCountUpOverrides;
    public float[] _bigWinCountUpOverrides;

    public bool _useFreeSpinCountUpOverride;
    public float _freeSpinCountUpOverride;

    [SerializeField]
    RangedWinVariable[] _smallWins = new RangedWinVariable[0];

    [SerializeField]
    RangedWinVariable[] _bigWins = new RangedWinVariable[0];

    /// <summary>
    /// Lazy caches filled by the Setup methods; an empty cache is what triggers setup, so if both
    /// the theme and global arrays are empty the setup runs again on every lookup.
    /// </summary>
    RangedWinVariable[] _smallWinsCache = new RangedWinVariable[0];
    RangedWinVariable[] _fsSmallWinsCache = new RangedWinVariable[0];
    RangedWinVariable[] _bigWinsCache = new RangedWinVariable[0];

    [Header("Art config")]
    public NewConfig _config;

    [Header("Min bet")]
    // Min bet
    public bool _usePaytableBet;
    public int _paytableBet;

    [Header("Tuning")]
    // Config
    public TextAsset        _tuningConfig;
    public bool             _allowQuickStop             = true;
    // Cool feature flags
    public bool             _use1024Paylines;
    public bool             _useIslandPays;
    public bool             _useTallSymbols;
    public bool             _variableHeightTallSymbols;
    public int              _tallSymbolHeight           = 3;
    public List<SymbolValue> _ignoredTallSymbols        = new List<SymbolValue>();
    public bool             _usesAlternateFreeSpinSymbol;
    public int              _scatterWinCount            = 3;
    public int              _scatterWinCountFreeSpins   = 3;
    public SymbolValue      _extraSuspenseSymbol;

    public List<SymbolValue> _ignoredSubstituteSymbols = new List<SymbolValue>();

    public float            _expectedWinPerFreeSpin;
    public float            _expectedWinPerSpecialSpin;
    public float            _expectedWinFromBonus;

    [Header("Experience")]
    // XP
    public bool             _useCustomExperienceFromBet;
    public double           _customExperienceFromBet    = 0.8d;

    [Header("Tutorial")]
    // Tutorial
    public WindowV2         _tutorialWindow;
    public Transform        _tutorialTooltips;
    public float            _tutorialTooltipsDelay      = 0.0f;
    public bool             showTutorialOnFirstPlay     = true;

    public SymbolValue[]    _helpScreenSymbols;
    public int              _helpScreenPositions        = -1;
    public bool             _showPaytableOnStart;

    [Header("Pay table")]
    // Custom pages
    public Paytable.CustomPageInfo[]    _paytablePages;
    public bool _useMultiSymbolsPageWithDescLayout;
    public MultiSymbolPaytablePageConfig[] _multiSymbolPages;
    public PaytableThemeSpecificInfo    _paytableInfo;

    [Header("Bonus Game")]
    // Mini game
    public SlotMachineBonusGameType     _bonusGameType;

    public GameObject       _genericMiniGamePrefab;
    public bool             _miniGameFromResources;

    public StaticFeatureStartScreenLights _bonusStartScreenPrefab;

    public bool _canOverrideJackpot;
    public bool _bonusAfterPayout;

    [Header("Options")]
    public bool _playCoinHitSound           = true;
    public bool _playExperienceSound        = true;
    public BigWinTextSkin _customBigWinSkin;

    public bool _alwaysSpewCoinsOnWin;
    public bool _disableCoinSpewOnWin;

    // Custom values
    [SerializeField] private bool _useCustomReelPadding;
    [SerializeField] private float _customReelPadding       = 3f;
    [SerializeField] private bool _useCustomIconsSize;
    [SerializeField] private Vector2 _customIconSize;

    public Vector2          _extraReelMask;
    public bool             _useInnerShadow;
    public bool _scaleSymbolsBasedOnDistance;
    [HideInInspector]
    public bool _usePaylines = true;
    public bool _useCustomPaylinesColor;
    public Color _customPaylinesColor       = Color.white;
    public bool _useRainbowPaylinesColor;
    public int[] _firstTimePerReelStripStart;
    public bool _alwaysUseStripStart;
    public bool _reelsHolderAnimates;
    public bool _uiDuringIntroAnim          = true;
    public bool _useHorizontalTrophyCardBarInTablet;
    public bool _skipBoardViewModelMismatchCheck;
    public bool _alwaysInitReelWeights;

    [Header("RSM")]
    public ReelSpinList     _reelSpinList;
    public float            _blurredSymbolSpeed;

    [Header("FX")]
    // FX
    public GameObject       _fxPaylinePrefab;
    public GameObject       _fxExpandPrefab;
    public GameObject       _fxBonusSymbolPrefab;
    public SymbolValue      _cometSymbol                = SymbolValue.Hi_Bonus;
    public List<SymbolValue> _flyBySymbols              = new List<SymbolValue>{ SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter };
    public bool             _handleFrameOnSymbol;
    public bool             _symbolFrameOnWinningPosOnly;
    public bool             _highlightScatterPaylines   = true;
    public bool             _disablePileCoinsAnimation;
    public bool             _disablePileCoinsOn5OAK;

    [Header("Lights Vfx")]
    public Color            _vfxColorNormalReels;
    public Color            _vfxColorNormalSymbols;
    public Color            _vfxColorSecondaryReels;
    public Color            _vfxColorSecondarySymbols;

    [Header("Slot Machine Parts Custom Settings")]
    public List<CustomSlotMachineParts.GroupSettings> _partsSettings = new List<CustomSlotMachineParts.GroupSettings>();

    public ForcedWinOverride[] _forcedWinOverrides;

    // Serializing as a string since unity refuses to serialize a list from an interface
    [HideInInspector]
    public string[] _customMechanicsSerialized;

    [HideInInspector]
    public string[] _customMechanicsTypes;

    public bool             _useServerSpins             { get { return _SpinsType == ServerSpinsManager.ServerSpinsType.ServerFile || _spinsType == ServerSpinsManager.ServerSpinsType.LocalFile; } }

    public ServerSpinsManager.ServerSpinsType _SpinsType
    {
        get
        {
            return ServerSpinsManager.ServerSpinsType.ServerFile;
        }
    }
    /// <summary>
    /// Plain concatenation: _id "abc" with sub id "2" gives "abc2".
    /// </summary>
    public string           _serverSpinId               { get { return _id + _serverSpinSubId; } }

    public bool _useNewFlow { get; set; }

    /// <summary>
    /// The first read calls GetConfig and keeps the result; later changes to _reelConfigId are not
    /// picked up, and a null result is requested again on the next read because of the ?? test.
    /// </summary>
    public ReelsConfig      _reelsConfig                { get { return __reelsConfig ?? (__reelsConfig = ReelsConfigData.instance.GetConfig(_reelConfigId)); } }

    /// <summary>
    /// Without paytable symbols, or when that array is null or empty, this returns the _symbols
    /// array itself, so writes to it change the config; otherwise Concat builds a new array with
    /// paytable-only symbols after the regular ones.
    /// </summary>
    public Symbol[] GetSymbols(bool includePaytableSymbols = false)
    {
        return includePaytableSymbols && _paytableOnlySymbols != null && _paytableOnlySymbols.Length != 0 ?
            _symbols.Concat(_paytableOnlySymbols).ToArray() :
            _symbols;
    }

    /// <summary>
    /// Writes into the same array GetSymbols hands out in its default case, so earlier callers
    /// holding that array see the change.
    /// </summary>
    public void SetSymbol(int index, Symbol value)
    {
        _symbols[index] = value;
    }

    void SetupSmallWinsCache()
    {
        _smallWinsCache = _smallWins.Length > 0 ? _smallWins : GameSettings.instance._soundSettings._smallWins;
    }

    void SetupFSSmallWinsCache()
    {
        _fsSmallWinsCache = GameSettings.instance._soundSettings._fsSmallWins;
    }

    void SetupBigWinsCache()
    {
        _bigWinsCache = _bigWins.Length > 0 ? _bigWins : GameSettings.instance._soundSettings._bigWins;
    }

    /// <summary>
    /// Scans every tier without breaking and keeps the last index whose threshold is at most ratio;
    /// with thresholds 1, 5, 10 a ratio of 7 gives 1, and a ratio of 0.5 gives -1 meaning no small
    /// win.
    /// </summary>
    public int GetSmallWinType(float ratio)
    {
        int smallWinType = -1;
        if (_smallWinsCache.Length < 1)
            SetupSmallWinsCache();
        for (int i = 0, l = _smallWinsCache.Length; i < l; i++)
        {
            if (ratio >= _smallWinsCache[i]._range.Value)
                smallWinType = i;
        }

        return smallWinType;
    }

    /// <summary>
    /// Same last-match scan as GetSmallWinType, over the global free-spin tiers.
    /// </summary>
    public int GetFSSmallWinType(float ratio)
    {
        int fsSmallWinType = -1;
        if (_fsSmallWinsCache.Length < 1)
            SetupFSSmallWinsCache();
        for (int i = 0, l = _fsSmallWinsCache.Length; i < l; i++)
        {
            if (ratio >= _fsSmallWinsCache[i]._range.Value)
                fsSmallWinType = i;
        }

        return fsSmallWinType;
    }

    /// <summary>
    /// Returns -1 when no tier is reached. In the legacy branch each later check overwrites the
    /// earlier one, so with big 10, mega 25 and epic 50 a ratio of 30 gives 1.
    /// </summary>
    public int GetBigWinType(float ratio)
    {
        int iBigWin = -1;
        if (GameSettings.instance._soundSettings._useBigWinScriptableObjects)
        {
            if (_bigWinsCache.Length < 1)
                SetupBigWinsCache();

            // Iterate the win types
            for (int i = 0, l = _bigWinsCache.Length; i < l; i++)
            {
                if (ratio >= _bigWinsCache[i]._range.Value)
                    iBigWin = i;
            }
        }
        else
        {
            // if bigwin show bigwin
            if (ratio >= ReelSpinManager.instance._reelSpinList._bigWinAmount)
                iBigWin = 0;

            // If mega show that too
            if (ratio >= ReelSpinManager.instance._reelSpinList._megaWinAmount)
                iBigWin = 1;

            // if epic win show it too
            if (ratio >= ReelSpinManager.instance._reelSpinList._epicWinAmount)
                iBigWin = 2;
        }

        return iBigWin;
    }

    /// <summary>
    /// Returns 0 only when no tiers exist at all; otherwise smallWinType must be a valid index, as
    /// it is not range-checked.
    /// </summary>
    public float GetSmallWinAmount(int smallWinType)
    {
        if (_smallWinsCache.Length < 1)
            SetupSmallWinsCache();
        return _smallWinsCache.Length > 0 ? _smallWinsCache[smallWinType]._range.Value : 0f;
    }

    /// <summary>
    /// Legacy tiers map 0, 1 and 2 to the big, mega and epic thresholds; any other index falls
    /// through to 0.
    /// </summary>
    public float GetBigWinAmount(int bigWinType)
    {
        if (GameSettings.instance._soundSettings._useBigWinScriptableObjects)
        {
            // Will most likely always be called in win resolve sequence but just to be safe
            if (_bigWinsCache.Length < 1)
                SetupBigWinsCache();
            
            return _bigWinsCache[bigWinType]._range.Value;
        }
        else
        {
            if (bigWinType == 0)
                return ReelSpinManager.instance._reelSpinList._bigWinAmount;
            else if (bigWinType == 1)
                return ReelSpinManager.instance._reelSpinList._megaWinAmount;
            else if (bigWinType == 2)
                return ReelSpinManager.instance._reelSpinList._epicWinAmount;
        }

        return 0f;
    }

    /// <summary>
    /// Index -1 means no small win and returns null before any lookup.
    /// </summary>
    public FCSoundClip GetSmallWinSoundClip(int smallWinType)
    {
        if (smallWinType == -1)
        {
            return null;
        }

        // Fetched up front but only consulted in the legacy branches below.
        GenericBigWinSounds sounds = SlotMachine.instance.GetMechanicsView<GenericBigWinSounds>();

        AudioPlayerGlobalAudio globalAudio = AudioPlayer.instance._globalAudio;
        // In random mode the tier index is ignored and a uniformly random clip is picked;
        // Random.Range with ints excludes its upper bound, so every index is in range as long as
        // the source array is non-empty.
        if (GameSettings.instance._soundSettings._smallWinTunesPlayedRandomly)
        {
            if (GameSettings.instance._soundSettings._useBigWinScriptableObjects)
            {
                if (_smallWinsCache.Length < 1)
                    SetupSmallWinsCache();
                int ranRange = UnityEngine.Random.Range(0, _smallWinsCache.Length);
                return _smallWinsCache[ranRange]._clip.Value;
            }
            else
            {
                
                if (sounds != null)
                {
                    int ranRange = UnityEngine.Random.Range(0, sounds._smallWinSounds.Length);
                    return sounds._smallWinSounds[ranRange]._clip;
                }
                else
                {
                    int ranRange = UnityEngine.Random.Range(0, globalAudio._rangedWinSounds.Length);
                    return globalAudio._rangedWinSounds[ranRange]._clip;
                }
            }
        }
        else
        {
            if (GameSettings.instance._soundSettings._useBigWinScriptableObjects)
            {
                if (_smallWinsCache.Length < 1)
                    SetupSmallWinsCache();
                return _smallWinsCache[smallWinType]._clip.Value;
            }
            else if (sounds != null)
            {
                return sounds._smallWinSounds[smallWinType]._clip;
            }
            else
            {
                return AudioPlayer.instance._globalAudio._rangedWinSounds[smallWinType]._clip;
            }
        }
    }

    /// <summary>
    /// Does not fill _fsSmallWinsCache itself, so GetFSSmallWinType or GetFSSMallWinCountUpTime
    /// must have run first for the index to hit a populated cache.
    /// </summary>
    public FCSoundClip GetFSSmallWinSoundClip(int fsSmallWinType)
    {
        if (fsSmallWinType == -1)
        {
            return null;
        }

        return (FCSoundClip)_fsSmallWinsCache[fsSmallWinType]._clip;
    }

    /// <summary>
    /// isCongratulations only matters in the scriptable-object branch; the legacy branch always
    /// returns the tier's clip.
    /// </summary>
    public FCSoundClip GetBigWinSoundClip(int bigWinType, bool isCongratulations = false)
    {
        if (GameSettings.instance._soundSettings._useBigWinScriptableObjects)
        {
            if (_bigWinsCache.Length < 1)
                SetupBigWinsCache();

            if (isCongratulations)
                return GameSettings.instance._soundSettings._congratulations._clip.Value;
            else
                return _bigWinsCache[bigWinType]._clip.Value;
        }
        else
        {
            // A GenericBigWinSounds mechanic on the current machine overrides the global ranged
            // big win sounds.
            GenericBigWinSounds sounds = SlotMachine.instance.GetMechanicsView<GenericBigWinSounds>();

            if (sounds != null)
                return sounds._bigWinSounds[bigWinType]._clip;

            return AudioPlayer.instance._globalAudio._rangedBigWinSounds[bigWinType]._clip;
        }
    }

    /// <summary>
    /// Reads the tier cache regardless of _useBigWinScriptableObjects, so it needs big win tiers to
    /// exist even when the legacy path chooses the tier.
    /// </summary>
    public FCSoundClip GetBigWinHitClip(int bigWinType)
    {
        if (_bigWinsCache.Length < 1)
            SetupBigWinsCache();

        return _bigWinsCache[bigWinType]._hitClip.Value;
    }

    /// <summary>
    /// Defaults to half of SlotMachine._paylineAnimTime (2 seconds gives 1) when the index is -1,
    /// out of range or no tiers exist.
    /// </summary>
    public float GetSmallWinCountUpTime(int smallWinType)
    {
        float countUpTime = SlotMachine._paylineAnimTime / 2;
        if (_smallWinsCache.Length < 1)
            SetupSmallWinsCache();
        if (_smallWinsCache.Length > 0 && smallWinType >= 0 && smallWinType <= _smallWinsCache.Length - 1)
        {
            countUpTime = _smallWinsCache[smallWinType]._countUpTime.Value;
        }

        return countUpTime;
    }

    public float GetFSSMallWinCountUpTime(int fsSmallWinType)
    {
        // Same half-payline default as the small win version, with an explicit range check on the
        // free-spin cache.
        float countUpTime = SlotMachine._paylineAnimTime / 2;
        if (_fsSmallWinsCache.Length < 1)
            SetupFSSmallWinsCache();
        if (fsSmallWinType >= 0 && fsSmallWinType <= _fsSmallWinsCache.Length - 1)
        {
            countUpTime = _fsSmallWinsCache[fsSmallWinType]._countUpTime.Value;
        }

        return countUpTime;
    }

    /// <summary>
    /// Order matters: congratulations wins over everything, then a negative tier returns 0 before
    /// any array is indexed.
    /// </summary>
    public float GetBigWinCountUpTime(int bigWinType, bool isCongratulations = false)
    {
        if (isCongratulations)
            return GameSettings.instance._soundSettings._congratulations._countUpTime.Value;

        if (bigWinType < 0)
            return 0f;

        if (GameSettings.instance._soundSettings._useBigWinScriptableObjects)
        {
            if (_bigWinsCache.Length < 1)
                SetupBigWinsCache();

            return _bigWinsCache[bigWinType]._countUpTime.Value;
        }
        else
        {
            // When enabled, the override array is indexed by tier, so it needs at least bigWinType
            // + 1 entries.
            if (_useBigWinCountUpOverrides)
                return _bigWinCountUpOverrides[bigWinType];

            if (bigWinType == 0)
                return GameSettings.instance._animationSettings._bigWinAnimationTime;
            else if (bigWinType == 1)
                return GameSettings.instance._animationSettings._megaWinAnimationTime;
            else if (bigWinType == 2)
                return GameSettings.instance._animationSettings._epicWinAnimationTime;
            return 0f;
        }
    }

    /// <summary>
    /// Returns null for no win or in legacy mode, so callers must handle a missing timings array.
    /// </summary>
    public float[] GetBigWinAnimationTimings(int bigWinType)
    {
        if(bigWinType == -1 || !GameSettings.instance._soundSettings._useBigWinScriptableObjects)
        {
            return null;
        }
        if (_bigWinsCache.Length < 1)
            SetupBigWinsCache();
        return _bigWinsCache[bigWinType]._animationTimings.Value;
    }

    /// <summary>
    /// Both values stay at their defaults (zero) until Init runs.
    /// </summary>
    public float _ReelPadding { get; private set; }

    public Vector2 _SymbolSize { get; private set; } 

    /// <summary>
    /// Returns the component itself.
    /// </summary>
    public SlotMachineThemeConfig _themeConfig { get { return this; } }
    public SlotMachineThemeConfig _themeConfigNew { get { return null; } }

    /// <summary>
    /// Must run before _SymbolSize or _ReelPadding are read. Reading _reelsConfig here also
    /// triggers its lazy load even when both custom values are used.
    /// </summary>
    public void Init()
    {
        _SymbolSize = _useCustomIconsSize ? _customIconSize : new Vector2(_reelsConfig._SymbolWidth, _reelsConfig._SymbolHeight);

        if (GameLoadingManager._tabletSlotMachine && GameSettings.instance._isLights)
        {
            // Applied after the custom or reel-config size is chosen, so it shrinks custom sizes
            // too.
            _SymbolSize += new Vector2(-0.105f, -3.5f);
        }

        _ReelPadding = _useCustomReelPadding ? _customReelPadding : _reelsConfig._ReelPadding;
    }

    /// <summary>
    /// Maps theme ids whose names don't follow the camel-case rule in GetThemeNameFromId to their
    /// display names. Lookup is case-sensitive, so lowercase keys match only through the lowered
    /// id.
    /// </summary>
    static Dictionary<string, string> _themeIdExceptions = new Dictionary<string, string>
    {
        { "Buffalo", "Buffalo Charge" },
        { "Dracula", "Dracula's Bride" },
        { "KingArthur", "Secrets of Camelot" },
        { "PeterPan", "Flight to Neverland" },
        { "Zeus", "Mighty Zeus" },
        { "piratescove", "Pirate Cove" },
        { "vegaslights", "Vegas Lights" },
        { "heartoftheocean", "Heart of the Ocean" },
        { "BeautyBeast", "Beauty and Beast" },
        { "jewelofthenile", "Jewel of the Nile" },
        { "gorillariches", "Gorilla Riches" },
        { "rhinocharge", "Rhino Charge" },
        { "diamonddoublerev", "Diamond Double" },
        { "double7rev", "Double 7" },
        { "fivexpayrev", "5x Times Pay" },
        { "fivexstarsrev", "5x Stars" },
        { "libertybellrev", "Liberty Bell" },
        { "luckycloverrev", "Lucky Clover" },
        { "redwildsevensrev", "Red Wild Sevens" },
        { "wildtriplecherryrev", "Wild Triple Cherry" }
    };

    /// <summary>
    /// Null or empty ids give an empty string; otherwise exceptions are tried first, then camel
    /// case is split.
    /// </summary>
    public static string GetThemeNameFromId(string id)
    {
        if (string.IsNullOrEmpty(id))
            return string.Empty;

        // HACK: Here are a bunch of checks to handle the cases where folder
        // names don't conform to the convention of taking the theme name and
        // swapping the White space and symbols for underscores e.g. "Tut_WorldTour"
        // vs "Tut World Tour"
        string lower = id.ToLower();
        // Exact match first, so mixed-case keys like "Buffalo" hit here; "PiratesCove" misses here
        // but matches "piratescove" below.
        if (_themeIdExceptions.ContainsKey(id))
            return _themeIdExceptions[id];
        if (_themeIdExceptions.ContainsKey(lower))
            return _themeIdExceptions[lower];

        // For any other themes just make pretty text from the "camel case" of the id
        System.Text.StringBuilder sb = new System.Text.StringBuilder(id.Length * 2);
        // The first character is upper-cased; the rest keep their case, so "vegasNights" becomes
        // "Vegas Nights".
        sb.Append(id[0].ToString().ToUpper()); // First letter always upper case
        for (int i = 1; i < id.Length; i++)
        {
            // A space goes before every capital not already after a space, so "MightyZeus" becomes
            // "Mighty Zeus" and runs of capitals like "ABC" become "A B C".
            if (Char.IsUpper(id[i]) && id[i - 1] != ' ')
            {
                sb.Append(' ');
            }
            sb.Append(id[i]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// The comet symbol counts as fly-by even when missing from _flyBySymbols; a null list leaves
    /// only the comet symbol.
    /// </summary>
    public bool IsFlyBySymbol(SymbolValue sv)
    {
        if (_cometSymbol == sv)
            return true;

        if (_flyBySymbols != null)
        {
            if (_flyBySymbols.Contains(sv))
                return true;
            return false;
        }

        return false;
    }

    /// <summary>
    /// Ways-to-pay modes report the running machine's way count, read from the machine model rather
    /// than this config's _reelsConfig; otherwise the resolver's payline count.
    /// </summary>
    internal int GetNumPaylines()
    {
        if (_use1024Paylines || _useIslandPays)
            return SlotMachine.instance._model._reelsConfig._WaysToPayLineCount;
        else
            return SlotMachine.instance._spinResolver._payLines.Count;
    }

    /// <summary>
    /// True on the resources flag alone, even if loading by name would later find nothing.
    /// </summary>
    public bool HasBonusGame()
    {
        return _genericMiniGamePrefab != null || _miniGameFromResources;
    }

    /// <summary>
    /// A directly assigned prefab takes priority; otherwise the prefab is loaded by the name "bonus
    /// game - " plus _id, from the asset bundle when one is set or from Resources when not.
    /// </summary>
    public GameObject GetBonusGamePrefab()
    {
        if (_genericMiniGamePrefab != null)
        {
            return _genericMiniGamePrefab;
        }

        if (_miniGameFromResources)
        {
            string prefabPath = "bonus game - " + _id;
            if (_assetBundle != null)
            {
                return _assetBundle.LoadAsset(prefabPath) as GameObject;
            }
            else
            {
                return Resources.Load(prefabPath) as GameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Creates a new instance on every call; returns null when no prefab is found.
    /// </summary>
    public GameObject InstantiateBonusGame()
    {
        GameObject bonusGamePrefab = GetBonusGamePrefab();
        return bonusGamePrefab != null ? Instantiate(bonusGamePrefab) : null;
    }
}

/// <summary>
/// Pops a transform in and out by scale, with _Shown making repeated Show or Hide calls no-ops.
/// </summary>
public class SlotMachineToolTip : MonoBehaviour
{
    public Transform _t;
    public TextBoxProxy _text;

    public bool _Shown { get; private set; }

    void Awake()
    {
        // Starts at zero scale so the first Show grows from nothing.
        _t.localScale = Vector3.zero;
    }

    /// <summary>
    /// Activates the object before tweening, so it is visible for the whole 0.3 second grow; the
    /// text is only set when a text proxy is assigned.
    /// </summary>
    public void Show(string value = "")
    {
        if (_Shown)
            return;

        gameObject.SetActive(true);
        if (_text != null)
            _text.text = value;
        _t.DOScale(Vector3.one, 0.3f);

        _Shown = true;
    }

    public void Hide()
    {
        if (!_Shown)
            return;

        // The flag clears at once rather than when the shrink ends; the object is only deactivated
        // in the tween's completion callback.
        _Shown = false;
        _t.DOScale(Vector3.zero, 0.3f).OnComplete(()=>
        {
            gameObject.SetActive(false);
        });
    }
}
#pragma warning restore 0649
