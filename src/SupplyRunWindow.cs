/*
 * Runs the window for sending heroes on supply runs and collecting their coin rewards.
 * OnBeforeShow builds or reuses a grid of hero buttons, one group per rarity, and marks each
 * button locked, busy or ready from the persisted data. Init binds the window to one persisted run
 * slot and opens the wheel window if that run is complete. A ready button leads through
 * SupplyRunButtonClicked, which checks the slot, the unlock and the fuel, then to the confirmation
 * dialog and ConfirmSupplyRun. Collecting plays a coin pile into the top bar's credit balance.
 * CollectRewardButton or CanHide then restores the bar's canvas sorting.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SupplyRunWindow : WindowV2
{
    public Transform _choiceRoot;
    public Transform _rewardRoot;

    public SupplyRunWheel _wheel;

    [Header("Picks Screen")]
    public SupplyRunButtons[] _supplyRunButtons;
    public TextBoxProxy _currentFuelText;
    public SupplyRunButtonGroup[] _buttonGroups;
    public HeroSupplyRunButton _heroSupplyRunButtonPrefab;
    public Transform _fuelToolTip;

    [Header("Reward Screen")]
    public GameObject _collectButton;
    public TextBoxProxy _rewardAmountText;

    public Sprite[] _truckSpritesByRunType;
    public Image _truckImg;
    public RawImage _heroRewardImage;
    public GameObject _spinner;
    public TextBoxProxy _heroReturnText;

    public float _rewardScreenScaleTime;

    [Header("ConfirmationDialogue")]
    public Transform _confirmationRoot;
    public Image _cardImage;
    public TextBoxProxy _costText;
    public TextBoxProxy _durationText;
    public Button _confirmButton;

    [Header("Settings")]
    public float _hideDelay;
    public Vector3 _toolTipOffset;
    public float _toolTipShowTime;

    [Header("Coin Pile Settings")]
    public float _spewDelay;
    public string _sortingLayer;
    public int _orderInLayer;
    public float _coinPileTravelTime = 1f;
    public float _coinCountUpTime = 1f;
    public FCSoundClip _coinPileSfx;

    [Header("Data")]
    public HeroCollectTuning _tuning;
    public HeroCollectPersistedData _pd;

    /// <summary>
    /// Hero ids of every persisted run model. It is rebuilt on each SetUpChoiceButtons.
    /// </summary>
    private List<int> _busyHeroes;
    private SupplyRunModel _model;
    private HeroMainWindow _heroWindow;
    private Canvas _canvas;
    private CoinPileController _coinPile;
    private bool _didCollect;
    private FCQuadSpriteDownload _heroImageDownload;
    private bool _buttonsCreated;
    /// <summary>
    /// Indexed [rarity][position in that rarity's tuning list]. It is kept across setups, so
    /// buttons are created once and then reused.
    /// </summary>
    private List<List<HeroSupplyRunButton>> _heroButtons;

    /// <summary>
    /// Set from the bound run model in Init and again in ShowReward.
    /// </summary>
    public int _activeHeroId { get; private set; }
    public int _viewedModelIndex { get; private set; }

    /// <summary>
    /// Gates both Close and CanHide. While false, the window refuses to hide.
    /// </summary>
    [HideInInspector]
    public bool _canClose = true;

    public static SupplyRunWindow instance;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }

        _heroImageDownload = GetComponentInChildren<FCQuadSpriteDownload>();
        if (_heroImageDownload == null)
        {
            _heroImageDownload = gameObject.AddComponent<FCQuadSpriteDownload>();
            _heroImageDownload._image = _heroRewardImage;
            _heroImageDownload._preserveAspectRatio = false;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        instance = null;
    }

    /// <summary>
    /// _buttonGroups is indexed by the same rarity r as _tuning._heroTuningsByRarity, so it needs
    /// at least as many entries as there are rarities.
    /// </summary>
    private void SetUpChoiceButtons()
    {
        _busyHeroes = new List<int>();
        for (int i = 0; i < _pd._supplyRunModels.Count; i++)
        {
            _busyHeroes.Add(_pd._supplyRunModels[i]._data._heroId);
        }

        // On later calls the existing lists are kept, and only missing rows and buttons are added.
        if (_buttonsCreated == false)
        {
            _heroButtons = new List<List<HeroSupplyRunButton>>();
        }

        for(int r = 0; r < _tuning._heroTuningsByRarity.Count; r++)
        {
            if(_heroButtons.Count <= r)
            {
                _heroButtons.Add(new List<HeroSupplyRunButton>());
            }

            // runIndex is declared inside the loop, so each click handler captures its own group's
            // run type.
            int runIndex = (int)_buttonGroups[r]._runType;
            _buttonGroups[r]._runCost = _tuning._supplyRunCosts[(int)_buttonGroups[r]._runType];
            _buttonGroups[r]._maxRewardText.text = _tuning._supplyRunCosts[runIndex]._jackpotAmount.ToString("N0");
            for (int i = 0; i < _tuning._heroTuningsByRarity[r].Count; ++i)
            {
                HeroSupplyRunButton heroBtn;

                var heroTuning = _tuning._heroTuningsByRarity[r][i];
                if(_heroButtons[r].Count <= i)
                {
                    var g = FCUtils.InstantiateAsChild(_heroSupplyRunButtonPrefab.transform, _buttonGroups[r]._rootTf);
                    heroBtn = g.GetComponent<HeroSupplyRunButton>();
                    _heroButtons[r].Add(heroBtn);
                }
                else
                {
                    heroBtn = _heroButtons[r][i];
                }

                int level = 0;
                HeroModel heroModel;
                if(_pd._ownedHeroes.TryGetValue(heroTuning._id, out heroModel))
                {
                    level = heroModel._level;
                }

                heroBtn._tempHeroCard.sprite = _tuning._heroCardsById[heroTuning._id];
                // Clearing first stops a reused button from firing old handlers on top of the new
                // one. Only Ready buttons get a handler again.
                heroBtn._button.onClick.RemoveAllListeners();

                // The lock check comes before the busy check. For example, a level 1 hero in
                // rarity 1 shows Locked even while on a run, and rarity 0 heroes are never locked.
                if (r > 0 && level < 2)
                {
                    heroBtn.SetButtonState(HeroSupplyRunButton.ButtonState.Locked, _buttonGroups[r]._runCost._fuelCost);
                }
                else if (_busyHeroes.Contains(heroTuning._id))
                { 
                    heroBtn.SetButtonState(HeroSupplyRunButton.ButtonState.Busy, _buttonGroups[r]._runCost._fuelCost);
                }
                else
                {
                    heroBtn.SetButtonState(HeroSupplyRunButton.ButtonState.Ready, _buttonGroups[r]._runCost._fuelCost);
                    // heroBtn and heroTuning are declared inside the loop body, so each handler
                    // refers to its own button and hero.
                    heroBtn._button.onClick.AddListener(() => { SupplyRunButtonClicked(runIndex, heroBtn._button.transform, heroTuning._id); });
                }
            }
        }
        _buttonsCreated = true;
    }

    protected override void OnBeforeShow()
    {
        _canvas = GetComponent<Canvas>();
        SetUpChoiceButtons();
        _rewardRoot.gameObject.SetActive(false);
    }

    /// <summary>
    /// modelIndex picks the persisted run slot this window acts on. Later clicks and the wheel read
    /// that slot through _model and _viewedModelIndex.
    /// </summary>
    public void Init(HeroMainWindow heroWindow, int modelIndex)
    {
        _viewedModelIndex = modelIndex;
        _model = _pd._supplyRunModels[_viewedModelIndex];
        _activeHeroId = _model._data._heroId;

        _heroWindow = heroWindow;
        _currentFuelText.text = _pd._currentFuel.ToString("N0");

        // A finished run goes straight to the wheel window. The wheel is given the run's type and
        // this window.
        if (_pd._supplyRunModels[modelIndex].SupplyRunComplete())
        {
            WindowManager.instance.TryShowWindow(
                new WindowRequest(_wheel.gameObject,
                "supply-run-wheel",
                0,
                (v2) => {
                    SupplyRunWheel win = v2.GetComponent<SupplyRunWheel>();
                    win.Init(_pd._supplyRunModels[_viewedModelIndex]._data._activeRunType, this);
                }), BusyBehaviour.ForceShow);
        }
    }

    private void ShowReward(int heroId, double coinReward)
    {
        var heroTuning = _tuning._tuningPerHero[heroId];

        _heroReturnText.text = heroTuning._heroName + " Returned from a Supply Run!";
        _rewardAmountText.text = "<sprite=0>" + coinReward.ToString("N0");

        _activeHeroId = _model._data._heroId;

        // Starts from zero scale so the panel grows to full size over _rewardScreenScaleTime.
        _rewardRoot.localScale = Vector3.zero;
        _rewardRoot.gameObject.SetActive(true);
        _rewardRoot.DOScale(Vector3.one, _rewardScreenScaleTime);
    }

    /// <summary>
    /// Does nothing while the bound slot already has an active run. Fuel must be at least the cost,
    /// so 100 fuel is enough for a run that costs 100. When fuel is short, a tooltip is shown at
    /// toolTipTf instead of the dialog.
    /// </summary>
    public void SupplyRunButtonClicked(int runType, Transform toolTipTf, int heroId = 0)
    {
        if (!_model._data._activeSupplyRun)
        {
            if (_pd.IsSupplyRunUnlocked((SupplyRunType)runType))
            {
                int cost = _tuning._supplyRunCosts[runType]._fuelCost;
                if (_pd._currentFuel >= cost)
                {
                    ShowConfirmDialogue(runType, heroId);
                }
                else
                {
                    ShowToolTip(toolTipTf);
                    FC.Debug.Log($"Not enough fuel for Supply Run Type { (SupplyRunType)runType}. Current Fuel = {_pd._currentFuel} Cost = {cost}");
                }
            }
            else { FC.Debug.Log($"Supply Run Type " + (SupplyRunType)runType + "is not unlocked."); }
        }
    }

    void ShowConfirmDialogue(int runType, int heroId)
    {
        _cardImage.sprite = _tuning._heroCardsById[heroId];
        string name = _tuning._tuningPerHero[heroId]._heroName;

        var cost = _tuning._supplyRunCosts[runType];
        int fuel = cost._fuelCost;
        double duration = cost._duration;
        _costText.text = "Send <color=yellow>" + name.ToUpper() + "</color> on a supply run for <color=yellow>" + fuel + "</color> fuel?";
        _durationText.text = "This supply run takes <color=yellow>" + duration + "</color> hours.";

        // Adds one more listener on each show. HideConfirmDialogue removes them all, so the show
        // and hide calls need to alternate to leave a single handler.
        _confirmButton.onClick.AddListener(() => { ConfirmSupplyRun(runType, heroId, fuel); });

        _confirmationRoot.localScale = Vector3.zero;
        _confirmationRoot.gameObject.SetActive(true);
        _confirmationRoot.DOScale(Vector3.one, 0.3f);
    }

    /// <summary>
    /// The run is started in persisted data before the buttons are rebuilt, so the rebuild sees
    /// this hero in _busyHeroes. The fuel label is then read back from the hero window's credits
    /// after its deduction.
    /// </summary>
    public void ConfirmSupplyRun(int runType, int heroId, int cost)
    {
        _pd.StartSupplyRun((SupplyRunType)runType, heroId, _viewedModelIndex);
        SetUpChoiceButtons();
        _heroWindow.UpdateSupplyRunUI();
        _heroWindow.ModFuelCredits(-cost, true);
        _currentFuelText.text = _heroWindow._fuelCountCredits.GetCredits().ToString("N0");
        HideConfirmDialogue();
    }

    public void HideConfirmDialogue()
    {
        _confirmButton.onClick.RemoveAllListeners();
        _confirmationRoot.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
        {
            _confirmationRoot.gameObject.SetActive(false);
        });
    }
    
    // Called by UI button
    public void CollectRunReward(double reward)
    {
        _didCollect = true;
        StartCoroutine(CollectRunCor(reward));
    }

    /// <summary>
    /// The top bar's sorting is changed here and put back either in CollectRewardButton's hide
    /// callback or in CanHide when _didCollect is set.
    /// </summary>
    private IEnumerator CollectRunCor(double coins)
    {
        // Make sure the bar (and coins) sit above our window so that the user can see where the coins are going
        LobbyTopBar.instance.SetCreditsCanvasSorting(_canvas, 0);

        // This list starts empty, so the hero chest grant callback below is only registered when
        // it holds chests.
        List<ChestType> chests = new List<ChestType> { };
        if (chests != null && chests.Count > 0)
        {
            AddOnHideCallback((w2) =>
            {
                UiManager.instance.ShowHeroChestGrantWindow(chests, BusyBehaviour.ForceShow, true, _heroWindow._chestButtons[(int)chests[0]]._rootTf.position, _heroWindow, null);
            });
        }

        ShowReward(_activeHeroId, coins);
        // The reward panel appears first, and coins start flying after _spewDelay.
        yield return new WaitForSeconds(_spewDelay);
        yield return CoinPileRoutine(coins);

        _heroWindow.UpdateSupplyRunUI();
    }

    private IEnumerator CoinPileRoutine(double amount)
    {
        // Coin Pile
        _coinPile = SpewManager.instance._pile;
        Vector3 target = LobbyTopBar.instance._creditBalance._coinTarget.position;
        // Z is zeroed so the pile's target lies in the plane z = 0.
        target.z = 0;
        _coinPile.SetTarget(target);

        if (FCSoundClip.IsValid(_coinPileSfx))
        {
            AudioPlayer.instance.PlaySoundEffect(_coinPileSfx);
        }

        // Coins burst from the reward amount label. Credits are added only after
        // _coinPileTravelTime and count up over _coinCountUpTime.
        _coinPile.Explode(0f, _rewardAmountText.transform.position, _sortingLayer, _orderInLayer);
        yield return new WaitForSeconds(_coinPileTravelTime);

        CreditBalance.instanceTotalCredits.AddCredits(amount, false, false, CreditBalanceModel.Giver.Other, string.Empty, 0, _coinCountUpTime);
    }

    private void ShowToolTip(Transform parent)
    {
        // If a tooltip is still showing, it is hidden and its tweens are killed so the new one
        // restarts cleanly.
        if (_fuelToolTip.gameObject.activeInHierarchy)
        {
            _fuelToolTip.gameObject.SetActive(false);
            _fuelToolTip.DOKill();
        }
        // Parented without keeping the world position and zeroed locally, so it sits on the
        // clicked button before the world-space offset is added.
        _fuelToolTip.SetParent(parent, false);
        _fuelToolTip.localScale = Vector3.zero;
        _fuelToolTip.localPosition = Vector3.zero;
        _fuelToolTip.gameObject.SetActive(true);
        _fuelToolTip.position += _toolTipOffset;
        // Grows in 0.3 s, stays for _toolTipShowTime, then shrinks in 0.3 s and hides.
        _fuelToolTip.DOScale(1, 0.3f).OnComplete(() =>
        {
            _fuelToolTip.DOScale(0, 0.3f).SetDelay(_toolTipShowTime).OnComplete(() =>
            {
                _fuelToolTip.gameObject.SetActive(false);
            });
        });
    }

    /// <summary>
    /// Canvas sorting is restored only once the shrink tween finishes. The buttons are rebuilt
    /// right away from the current persisted data.
    /// </summary>
    public void CollectRewardButton()
    {
        _rewardRoot.DOScale(Vector3.zero, 0.2f).OnComplete(() =>
        {
            _rewardRoot.gameObject.SetActive(false);
            // Scale is set back to one after hiding, though ShowReward sets it to zero again
            // before its next show.
            _rewardRoot.localScale = Vector3.one;
            LobbyTopBar.instance.ResetCreditsCanvasSorting();
        });

        SetUpChoiceButtons();
        CreditBalance.instanceTotalCredits.OnReParent();
        _didCollect = false;
    }

    public void Close()
    {
        if (_canClose)
        {
            _rewardRoot.gameObject.SetActive(false);
            CloseButton();
        }
    }

    private IEnumerator CloseCor()
    {
        yield return new WaitForSeconds(_hideDelay);
        CloseButton();
    }

    /// <summary>
    /// Moves the active run's end to server time now plus 5 seconds.
    /// </summary>
    public void DebugAlmostFinishRun()
    {
        if(_model._data._activeSupplyRun)
        {
            _model._data._timeRunEnd = ServerTimeManager.instance.GetServerTimeUtcNow(false) + TimeSpan.FromSeconds(5);
        }
    }

    public void ShowWheel()
    {
        WindowManager.instance.TryShowWindow(
                new WindowRequest(_wheel.gameObject,
                "supply-run-wheel",
                0,
                (v2) => {
                    SupplyRunWheel win = v2.GetComponent<SupplyRunWheel>();
                    win.Init(_model._data._activeRunType, this);
                }), BusyBehaviour.ForceShow);
    }

    /// <summary>
    /// Shows the spinner until the download's OnLoad fires, then shows the image. A level of zero
    /// or below is requested as level 1.
    /// </summary>
    private void GetHeroImage(HeroTuning heroTuning, int level)
    {
        if (DownloadManager.instance == null)
        {
            return;
        }

        _heroRewardImage.gameObject.SetActive(false);

        FCUtils.SafeSetStatus(_spinner, true);
        _heroImageDownload.OnLoad += () =>
        {
            FCUtils.SafeSetStatus(_spinner, false);
            _heroRewardImage.gameObject.SetActive(true);
        };

        if (level <= 0)
        {
            level = 1;
        }

        _heroImageDownload.DownloadAndReplaceInternalTextureCacheToDisk(heroTuning.GetFullFileName(level), DownloadRequestSource.CollectibleCards);
    }

    /// <summary>
    /// Only when the window may hide does it restore the top bar's canvas sorting, and then only if
    /// a collect has happened since the last CollectRewardButton.
    /// </summary>
    protected override bool CanHide()
    {
        if(_canClose)
        {
            if (_didCollect)
            {
                LobbyTopBar.instance.ResetCreditsCanvasSorting();
            }

            return true;
        }
        return false;
    }

    [Serializable]
    public class SupplyRunButtons
    {
        public Transform _rootTf;
        public SupplyRunType _runType;
        public SupplyRunCost _runCost;
        public TextBoxProxy _fuelCostText;
        public TextBoxProxy _durationText;
        public TextBoxProxy _maxRewardText;
        public Button _btn;
        public bool _lock;
        public Transform _lockedTag;
    }

    /// <summary>
    /// Inspector data for one rarity's group of hero buttons. _runCost is overwritten in
    /// SetUpChoiceButtons from tuning by _runType, and _rootTf is the parent for the group's hero
    /// buttons.
    /// </summary>
    [Serializable]
    public class SupplyRunButtonGroup
    {
        public Transform _rootTf;
        public SupplyRunType _runType;
        public SupplyRunCost _runCost;
        public TextBoxProxy _maxRewardText;
    }
}
