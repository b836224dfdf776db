/*
 * Drives the main screen of the hero-collection feature: hero views for the current season, chest
 * buttons with counts, a free-chest countdown, fuel and season displays, and launchers for chest,
 * supply-run and info windows. It keeps one live instance in a static field. Opening chests
 * removes them from persisted data, applies each card's exp or converts it to extras-chest exp or
 * bonus coins, then passes pre-grant model copies to a collect window whose close handler rebuilds
 * the hero views. The debug region edits persisted data directly and only shows for admins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class HeroMainWindow : WindowV2
{
    [Header("UI")]
    public RawImage _bgImage;
    public RawImage _logoImage;
    public Transform _heroRoot;
    public ChestButton[] _chestButtons;
    [Serializable] public class ChestButton
    {
        public Transform _rootTf;
        public Image _bgImage;
        public TextBoxProxy _chestCountText;
        public GameObject _countNode;
        /// <summary>
        /// Its integer value doubles as this button's index in _chestButtons, because
        /// ChestButtonClicked casts the index back to ChestType.
        /// </summary>
        public ChestType _chestType;
        public int ChestCount { get; set; }
        public TextBoxProxy _typeText;
        public GameObject _vfxAvailable;
    }
    public TextBoxProxy _seasonRewardAmount;
    public TextBoxProxy _seasonTimer;
    public TextBoxProxy _freeChestTimer;
    public GameObject _freeChestCollectText;
    public Transform _fuelCountRoot;
    public CreditBalance _fuelCountCredits;
    public GameObject _supplyRunTimerObj;
    public TextBoxProxy _supplyRunTimer;
    public GameObject _supplyRunButton;
    public Transform _supplyRunButtonRoot;
    public TextBoxProxy _supplyRunButtonText;
    public Transform _freeChestButtonTf;
    public Image _freeChestBgImage;
    public GameObject _freeChestAvailableVfx;
    public SupplyRunUiView _supplyRunUi;   

    [Header("Data")]
    public HeroCollectTuning _tuning;
    public HeroCollectPersistedData _pd;
    [Header("Prefabs")]
    public HeroView _heroViewPrefab;
    public HeroCollectChestWindow _chestWindow;
    public HeroExtrasChestView _extrasChestView;
    public WindowV2 _supplyRunWindow;
    public WindowV2 _featureInfoWindow;
    public HeroCollectTutorial _heroTutorial;
    public Sprite _unavailableChestBgSprite, _availableChestBgSprite;
    [Header("Debug")]
    public GameObject _debugButtonRoot;
    public GameObject _showDebugBtn;
    public bool _dlUiFromServer;

    /// <summary>
    /// While true, CanHide refuses to close the window and OpenChests takes contents from chest
    /// type value 4 whatever button was pressed.
    /// </summary>
    [HideInInspector] public bool _inTutorial;

    /// <summary>
    /// Created in OnBeforeShow; CreateHeroViews needs it to be non-null.
    /// </summary>
    private HashSet<int> _instantiatedHeroIds;
    /// <summary>
    /// Every created HeroView subscribes its UpdateProgress here; OnHeroUpdate raises it with true.
    /// </summary>
    private Action<bool> OnHerosUpdated;
    private FCQuadSpriteDownload _bgImageDownload;
    private FCQuadSpriteDownload _logoImageDownload;
    public static HeroMainWindow instance;
    [Header("Settings")]
    public float _fuelCountUpTime = 1.0f;
    bool _canClose = true;

    void Awake()
    {
        // A second instance destroys its own object and the first stays the static instance.
        if (instance != null) { Destroy(gameObject); }
        else { instance = this; }
        // Debug controls are removed for every non-admin player, so the debug methods can only be
        // reached through them by admins.
        if (!DataPersister.IsAdmin)
        {
            Destroy(_debugButtonRoot);
            Destroy(_showDebugBtn);
        }
        // temp functionality until UI is ported to server
        if (_dlUiFromServer)
        {
            SetUpUI();
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The check keeps a destroyed duplicate from clearing the live instance.
        if (instance == this) { instance = null; }
    }

    /// <summary>
    /// Runs every frame only while the free chest is unavailable.
    /// </summary>
    void Update()
    {
        if (!_pd._freeChestModel._isFreeChestAvailable)
        {
            if (_pd._freeChestModel._timeUntilAvailable.TotalSeconds > 0.1f)
            {
                // Each field is padded to two digits, so 1 h 5 m 9 s shows as "01:05:09";
                // TimeSpan.Hours is the 0–23 component, so whole days are not part of the text.
                _freeChestTimer.text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                    _pd._freeChestModel._timeUntilAvailable.Hours,
                    _pd._freeChestModel._timeUntilAvailable.Minutes,
                    _pd._freeChestModel._timeUntilAvailable.Seconds);
            }
            else
            {
                // At 0.1 s or less remaining the countdown is swapped for the collect prompt.
                _freeChestTimer.gameObject.SetActive(false);
                _freeChestCollectText.SetActive(true);
            }
        }
    }
    
    protected override void OnBeforeShow()
    {
        // Paired with the removal in OnAfterHide so each show leaves exactly one subscription.
        _pd.OnFreeChestBecameAvailable += SetUpChestDisplay;
        // The id set is kept across shows, so CreateHeroViews only adds views for heroes not yet
        // shown.
        if (_instantiatedHeroIds == null) { _instantiatedHeroIds = new HashSet<int>(); }
        CreateHeroViews();
        SetUpChestDisplay();
        // Seeds the fuel counter with the persisted amount; later changes are animated through
        // ModFuelCredits.
        _fuelCountCredits.AddStartCredits(_pd._currentFuel);
        _freeChestTimer.gameObject.SetActive(!_pd._freeChestModel._isFreeChestAvailable);
        _freeChestCollectText.SetActive(_pd._freeChestModel._isFreeChestAvailable);
        _seasonRewardAmount.text = "<sprite=0> " + _tuning._seasonData[_tuning.CurrentSeason-1]._coinReward.ToString("N0");
        // Only set when the window is shown, not refreshed per frame.
        UpdateSeasonTimer();
    }

    protected override void OnAfterHide()
    {
        _pd.OnFreeChestBecameAvailable -= SetUpChestDisplay;
    }

    /// <summary>
    /// Called when the collect window closes and after debug edits: adds any missing hero views,
    /// then tells every view to refresh its progress.
    /// </summary>
    void OnHeroUpdate()
    {
        CreateHeroViews();
        if (OnHerosUpdated != null) { OnHerosUpdated(true); }
    }

    /// <summary>
    /// Only used when _dlUiFromServer is set: reuses or adds a download component on the background
    /// and logo images, then starts their downloads.
    /// </summary>
    void SetUpUI()
    {
        _bgImageDownload = _bgImage.GetComponent<FCQuadSpriteDownload>();
        if (_bgImageDownload == null)
        {
            _bgImageDownload = _bgImage.gameObject.AddComponent<FCQuadSpriteDownload>();
            _bgImageDownload._image = _bgImage;
            _bgImageDownload._preserveAspectRatio = true;
        }
        _logoImageDownload = _logoImage.GetComponent<FCQuadSpriteDownload>();
        if (_logoImageDownload == null)
        {
            _logoImageDownload = _logoImage.gameObject.AddComponent<FCQuadSpriteDownload>();
            _logoImageDownload._image = _logoImage;
            _logoImageDownload._preserveAspectRatio = true;
        }
        GetUiImages();
    }

    /// <summary>
    /// Walks all hero tuning entries but only builds views for those in the current season whose id
    /// is not yet in the set, so repeated calls add only new heroes.
    /// </summary>
    void CreateHeroViews()
    {
        var tuning = _tuning._tuningPerHero;
        for (int i = 0, c = tuning.Count; i < c; ++i)
        {
            if (tuning[i]._season != _tuning.CurrentSeason) { continue; }
            int id = tuning[i]._id;
            if (!_instantiatedHeroIds.Contains(id))
            {
                var newInstance = FCUtils.InstantiateAsChild(_heroViewPrefab.transform, _heroRoot, true);
                var view = newInstance.GetComponent<HeroView>();
                view.Init(id);
                _instantiatedHeroIds.Add(id);
                OnHerosUpdated += view.UpdateProgress;
            }
        }
    }

    /// <summary>
    /// Rereads every chest count from persisted data and restyles the buttons; it also runs
    /// whenever the free chest becomes available while the window is shown.
    /// </summary>
    public void SetUpChestDisplay()
    {
        for (int i = 0, c = _chestButtons.Length; i < c; i++)
        {
            _chestButtons[i].ChestCount = _pd.GetChestCount(_chestButtons[i]._chestType);
            var countNonZero = _chestButtons[i].ChestCount > 0;
            _chestButtons[i]._countNode.SetActive(countNonZero);
            _chestButtons[i]._vfxAvailable.SetActive(countNonZero);
            _chestButtons[i]._bgImage.sprite = countNonZero ? _availableChestBgSprite : _unavailableChestBgSprite;
            _chestButtons[i]._chestCountText.text = _chestButtons[i].ChestCount.ToString();
            // A count above one shows "Open All"; zero or one shows the chest type name, e.g. 3
            // chests give "Open All".
            _chestButtons[i]._typeText.text = (_chestButtons[i].ChestCount > 1) ? "Open All" : _chestButtons[i]._chestType.ToString();
        }
        _freeChestAvailableVfx.SetActive(_pd._freeChestModel.IsFreeChestAvailable());
        _freeChestBgImage.sprite = _pd._freeChestModel.IsFreeChestAvailable() ? _availableChestBgSprite : _unavailableChestBgSprite;
    }

    /// <summary>
    /// Refreshes both this window's supply-run buttons and the lobby bottom bar's copy, so the two
    /// stay in step.
    /// </summary>
    public void UpdateSupplyRunUI()
    {
        _supplyRunUi.SetupSupplyRunButtons(0);
        LobbyBottomBar.instance._supplyRunUi.SetupSupplyRunButtons(0);
    }

    /// <summary>
    /// Only animates the on-screen counter over _fuelCountUpTime; persisted fuel must be changed
    /// separately, as DebugGiveFuel does.
    /// </summary>
    public void ModFuelCredits(double amt, bool immediate = false)
    {
        _fuelCountCredits.AddCredits(amt, immediate, false, CreditBalanceModel.Giver.Other, string.Empty, 0d, _fuelCountUpTime, false, false);
    }

    /// <summary>
    /// type is both the button index and the ChestType value. With no chests the window tries to
    /// hide and opens the credits screen instead.
    /// </summary>
    public void ChestButtonClicked(int type)
    {
        if (_chestButtons[type].ChestCount <= 0)
        {
            GetChestsButton();
            return;
        }
        var chestType = (ChestType)type;
        var chestCount = _chestButtons[type].ChestCount;
        // All chests of this type are removed at once and opened together, e.g. a count of 3
        // removes 3 and shows one collect window for all 3.
        _pd.RemoveChest(chestType, chestCount);
        _chestButtons[type].ChestCount = 0;
        SetUpChestDisplay();
        OpenChests(type, chestCount);
    }

    public void RedeemExtrasChest()
    {
        // Returns null when nothing can be redeemed; then nothing happens.
        var chests = _pd.RedeemExtrasChest();
        // only proceed if valid. if we fail, something erronius happened, and we can't do much
        if (chests != null)
        {
            StartCoroutine(RedeemExtrasCor(chests));
        }
    }

    /// <summary>
    /// Waits for the grant window, then, once no extras redemptions remain, restarts the extras
    /// view from a copy with zero xp and animates the real earned xp, so the bar fills from empty
    /// to the current value.
    /// </summary>
    public IEnumerator RedeemExtrasCor(List<ChestType> chests)
    {
        yield return RedeemChestCor(chests);
        if (_pd._extrasChestModel._readyToRedeem <= 0)
        {
            _extrasChestView.ToggleCollectExtrasOverlay(false);
            var extrasModCopy = new ExtrasChestModel(_pd._extrasChestModel);
            extrasModCopy._xpEarned = 0.0f;
            _extrasChestView.InitForChestAnim(extrasModCopy);
            _extrasChestView.AddExtrasExp(_pd._extrasChestModel._xpEarned, null);
        }
    }

    public void RedeemFreeChest()
    {
        // false marks the normal redemption; RedeemTutorialFreeChest passes true. On success the
        // collect prompt gives way to the countdown again.
        var chests = _pd.RedeemFreeChest(false);
        if (chests != null)
        {
            StartCoroutine(RedeemChestCor(chests));
            _freeChestCollectText.SetActive(false);
            _freeChestTimer.gameObject.SetActive(true);
        } 
    }

    public void RedeemTutorialFreeChest()
    {
        var chests = _pd.RedeemFreeChest(true);
        if (chests != null)
        {
            StartCoroutine(RedeemChestCor(chests));
            _freeChestCollectText.SetActive(false);
            _freeChestTimer.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Needs a non-empty list: the grant animation starts at the button of the first chest's type.
    /// The coroutine then polls the window each frame until it stops receiving chests.
    /// </summary>
    IEnumerator RedeemChestCor(List<ChestType> chests)
    {
        var chestwindow = UiManager.instance.ShowHeroChestGrantWindow(chests, BusyBehaviour.ForceShow, true, _chestButtons[(int)chests[0]]._rootTf.position, this, null);
        while (chestwindow._receivingChests) { yield return null; }
    }

    /// <summary>
    /// Applies every card of every opened chest to persisted data while collecting pre-grant hero
    /// copies and totals for the collect window.
    /// </summary>
    void OpenChests(int type, int amount)
    {
        // copy these dictionaries so the CollectChestWindow can display all the unlocks in one go
        var heroModelCopiesAndExp = new Dictionary<HeroModel, float>();
        var extrasModelCopy = new ExtrasChestModel(_pd._extrasChestModel);
        int fuelAdded = 0;
        double maxedHeroesBonusCoins = 0.0;
        bool gotSeasonComplete = false;
        for (int j = 0; j < amount; j++)
        {
            var chestType = (_inTutorial ? 4 : type);
            List<ChestContents> contents = _tuning.GetChestContents((ChestType)chestType) ;
            // Read once per chest, before its cards are applied, so a season completed by this
            // chest's cards does not change how the rest of them are handled.
            bool prevSeasonDone = _pd.PreviouslyCompletedCurrentSeason();
            for (int i = 0, c = contents.Count; i < c; i++)
            {
                fuelAdded += contents[i]._baseFuel;
                int heroId = contents[i]._heroAndExp.Key;
                float exp = contents[i]._heroAndExp.Value;

                if(_pd._ownedHeroes == null) { _pd._ownedHeroes = new Dictionary<int, HeroModel>(); }
                HeroModel m, mCopy;
                if (_pd._ownedHeroes.TryGetValue(heroId, out m)) { mCopy = new HeroModel(m); }
                else { mCopy = new HeroModel(heroId, 0.0f, 0); }
                bool modelConsolidated = false;
                // The dictionary is keyed by model copies, so a hero already present is found by a
                // linear search on _id; two cards of one hero with 10 and 15 exp become one entry
                // with 25.
                foreach (var id2Model in heroModelCopiesAndExp)
                {
                    if (id2Model.Key._id == heroId)
                    { 
                        modelConsolidated = true;
                        mCopy = id2Model.Key;
                        break;
                    }
                }
                if (modelConsolidated)
                {
                    heroModelCopiesAndExp[mCopy] += exp;
                }
                else
                {
                    heroModelCopiesAndExp.Add(mCopy, exp);
                }
                bool seasonComplete = false;
                // The max-level check uses the copy, which holds the state before this batch was
                // applied.
                if (!_tuning.IsHeroAtMaxLevel(mCopy))
                { 
                    // this call updates the heromodel levels and exps, so the CollectChestWindow will need a copy to stay sync'd with the visual
                    _pd.AddExpForHero(heroId, exp, out seasonComplete);
                }
                else if (!prevSeasonDone)
                {
                    // a maxed hero's exp goes towards the extras chest
                    float extrasXp = _tuning.GetExtrasChestExpGain(exp, mCopy, _pd._extrasChestModel);
                    // When this returns true the chest buttons are refreshed to show the new
                    // counts.
                    if (_pd.AddExpForExtrasChest(extrasXp))
                    {
                        SetUpChestDisplay();
                    }
                }
                else
                {
                    // let the window know how many maxed heroes we have, for the bonus anim
                    var heroRarity = _tuning._tuningPerHero[heroId]._rarity;
                    // The coin bonus depends on the hero's rarity and the card's exp and is summed
                    // over all such cards.
                    maxedHeroesBonusCoins += _tuning.GetMaxedHeroesCoinReward(heroRarity, exp);
                }
                 
                gotSeasonComplete = gotSeasonComplete || seasonComplete;
            }
        }
        // Persisted fuel is changed once with the total; the collect window gets fuelAdded to
        // animate the counter.
        _pd.ModFuel(fuelAdded);
        var reuestParams = new WindowRequest(_chestWindow.gameObject, "collect-chest-window", 0, (window) =>{
            HeroCollectChestWindow chestWindow = window.GetComponent<HeroCollectChestWindow>();
            chestWindow.Init((ChestType)type, amount, heroModelCopiesAndExp, _extrasChestView, extrasModelCopy, _fuelCountCredits, _fuelCountUpTime, fuelAdded, gotSeasonComplete, maxedHeroesBonusCoins);
            // Closing the collect window triggers OnHeroUpdate, which rebuilds and refreshes the
            // hero views.
            chestWindow._onClose += OnHeroUpdate;
        });
        WindowManager.instance.TryShowWindow(reuestParams, BusyBehaviour.ForceShow);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.trophy_cards){ action = "chest_opened", sub4 = ((ChestType)type).ToString(), cnt = amount}, true);

    }

    void UpdateSeasonTimer()
    {
        string unit, timestamp;
        HelperMethods.GetTimerText(_tuning.GetTimeRemainingInSeason(), out unit, out timestamp);
        _seasonTimer.text = unit + " " + timestamp;
    }

    /// <summary>
    /// Returns early without a DownloadManager, leaving the images as they were. Otherwise each
    /// image stays hidden until its own download reports loaded.
    /// </summary>
    void GetUiImages()
    {
        if(DownloadManager.instance == null) { return; }
        var season = _tuning._currentSeasonData;
        _bgImage.gameObject.SetActive(false);
        _logoImage.gameObject.SetActive(false);
        _bgImageDownload.OnLoad += () => {
            _bgImage.gameObject.SetActive(true);
        };
        _bgImageDownload.DownloadAndReplaceInternalTextureCacheToDisk(season.GetFullFileName(season._bgFileName), DownloadRequestSource.CollectibleCards, null);

        _logoImageDownload.OnLoad += () => {
            _logoImage.gameObject.SetActive(true);
        };
        _logoImageDownload.DownloadAndReplaceInternalTextureCacheToDisk(season.GetFullFileName(season._logoFileName), DownloadRequestSource.CollectibleCards, null);
    }

    public void ShowSupplyRunWindow(int modelIndex)
    {
        var reuestParams = new WindowRequest(_supplyRunWindow.gameObject, "supply-run-window", 0, (window) =>{
            SupplyRunWindow srWindow = window.GetComponent<SupplyRunWindow>();
            srWindow.Init(this, modelIndex);
        });
        WindowManager.instance.TryShowWindow(reuestParams, BusyBehaviour.ForceShow);
    }

    public void ShowFeatureInfoWindow()
    {
        var reuestParams = new WindowRequest(_featureInfoWindow.gameObject, "heroes-feature-info-window", 0, (window) =>{
            HeroFeatureInfoWindow infoWindow = window.GetComponent<HeroFeatureInfoWindow>();
            infoWindow.Init(_tuning);
        });
        WindowManager.instance.TryShowWindow(reuestParams, BusyBehaviour.ForceShow);
    }

    public void GetChestsButton()
    {
        // The credits screen opens only if the window actually hid, which CanHide blocks during
        // the tutorial.
        if(TryHide(false))
        {
            UiManager.instance.AddCreditsButton();
        }
    }

    protected override bool CanHide()
    {
        return _canClose && !_inTutorial;
    }

    #region Debug
    public void DebugAddRandomChests()
    {
        // Adds three random chests to persisted data and plays the grant animation from the first
        // chest's button.
        var chests = _tuning.GetRandomChests(3, "even");
        for (int i = 0, c = chests.Count; i < c; i++)
        {
            _pd.AddChest(chests[i]);
        }
        UiManager.instance.ShowHeroChestGrantWindow(chests, BusyBehaviour.ForceShow, true, _chestButtons[(int)chests[0]]._rootTf.position, this, null);
    }

    public void DebugUnlockedHeroesToMaxLvl()
    {
        var ownedHeroes = _pd._ownedHeroes;
        foreach(var id2Model in ownedHeroes)
        {
            var model = id2Model.Value;
            var tuning = _tuning._tuningPerHero[model._id];
            var xpPerLvl = _tuning._xpPerLevelForRarity[_tuning.CurrentSeason-1][tuning._rarity];
            // Sets the level to the number of xp entries, the same value HeroInfoWindow shows as
            // the level cap.
            model._level = xpPerLvl.Length;
        }
        OnHeroUpdate();
    }

    public void DebugGiveFuel()
    {
        _pd.ModFuel(25);
        // Changes persisted fuel and the displayed counter by the same 25.
        ModFuelCredits(25.0f);
    }

    public void DebugAlmostFinishRun()
    {
        for (int i = 0; i < _pd._supplyRunModels.Count; i++)
        {
            if(_pd._supplyRunModels[i]._data._activeSupplyRun)
            {
                // Moves each active run's end to 3 s after the current server time.
                _pd._supplyRunModels[i]._data._timeRunEnd = ServerTimeManager.instance.GetServerTimeUtcNow(false) + TimeSpan.FromSeconds(3.0);
            }
        }
    }

    public void DebugReadyFreeChest()
    {
        if(!_pd._freeChestModel.IsFreeChestAvailable())
        {
            _pd._freeChestModel._timeNextAvailable = ServerTimeManager.instance.GetServerTimeUtcNow(false) + TimeSpan.FromSeconds(3.0);
        }
    }

    // Dev debug helper that should never be used in production
    public void AlmostCompleteSeason()
    {
        for(int i = 0; i < _tuning._tuningPerHero.Count; i++)
        {
            var tuning = _tuning._tuningPerHero[i];
            var heroId = tuning._id;
            // Looked up for every hero before the season filter, so every hero's rarity needs a
            // table in the current season.
            var xpPerLvl = _tuning._xpPerLevelForRarity[_tuning.CurrentSeason-1][tuning._rarity];
            if (tuning._season == _tuning.CurrentSeason)
            {
                if (!_pd._ownedHeroes.ContainsKey(heroId)) 
                {
                    // Unowned heroes are added one below the last level with exp one below the
                    // last table value, and also appended to the persisted hero list; a table
                    // [100, 200, 300] gives level 2 and exp 299.
                    _pd._ownedHeroes.Add(heroId, new HeroModel(tuning._id, xpPerLvl[xpPerLvl.Length-1]-1.0f, xpPerLvl.Length-1)); 
                    _pd._pd.heroCollectData.Add(_pd._ownedHeroes[heroId]);
                }
                else
                { 
                    _pd._ownedHeroes[heroId]._exp = xpPerLvl[xpPerLvl.Length-1]-1.0f;
                }
            }
        }
        OnHeroUpdate();
    }

    public void DebugShowTutorial()
    {
        
        var reuestParams = new WindowRequest(_heroTutorial.gameObject, "heroes_tutorial", 0, null);
        WindowManager.instance.TryShowWindow(reuestParams, BusyBehaviour.ForceShow);
    }

    public void ShowDebugButtons()
    {
        _debugButtonRoot.SetActive(!_debugButtonRoot.activeInHierarchy);
    }
    #endregion
}
