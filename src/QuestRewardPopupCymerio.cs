/*
 * Shows the quest level-up reward popup. ShowQuestReward clears the previous unlock data, starts
 * the next quest and runs PopupFlowCor. PopupFlowCor queues one entry per reward, sizes the
 * background, starts the auto-close countdown and the follow-up window check, and animates the
 * level badge. It then deals the entries onto pages and shows the pages one after another with
 * page bullets and a coin burst. Set supplies theme unlock data that ShowAdditionalWindows passes
 * on. The popup closes through Close, either when the countdown ends or from CloseClicked once the
 * first page has been shown.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;


public class QuestRewardPopupCymerio : MonoBehaviour, IQuestRewardWindow, INewMachineUnlockWindow
{
    [Header("Window")]
    [SerializeField]
    private CanvasGroup _cg;
    [SerializeField]
    private TextBoxProxy _badgeLevelText;
    /// <summary>
    /// With the default timings (a 1.2 s wait, a 0.5 s badge fill and a 0.5 s pause), the first
    /// page appears about 2.2 s after the flow starts.
    /// </summary>
    [SerializeField]
    private float _delayBeforeStartingSequence = 1.2f;
    [SerializeField]
    private float _delayBeforeAwardingPrizes = 0.5f;
    [SerializeField]
    private FCSoundClip _levelUpSfx;
    [SerializeField]
    private float _prizeHeightDefault = 50f;
    [SerializeField]
    private float _prizeHeightText = 70f;
    [SerializeField]
    private RectTransform _backgroundRect;
    [SerializeField]
    private Image _progressCircle;
    [SerializeField]
    private float _badgeCircleAnimDuration = 0.5f;
    /// <summary>
    /// Caps how many rows the background grows for; further awards go onto extra pages instead.
    /// </summary>
    [SerializeField]
    private int _maxAwardsToScaleWindowFor = 3;
    [SerializeField]
    private float _windowPaddingForPageBullets = 10f;
    [SerializeField]
    private float _delayBeforeShowingAdditionalWindows = 0.5f;

    /// <summary>
    /// Background height captured in WindowAwake; SetBackgroundSize adds to this base.
    /// </summary>
    private float _backgroundRectHeightStart;
    private float _awardHeight;
    private bool _doingDestroy;
    /// <summary>
    /// Seconds until Close; AutoDestroyCor counts down only while no other window is shown.
    /// </summary>
    [SerializeField]
    private float _autoDestroyTime = 10f;
    /// <summary>
    /// Set after the first page has been visible for _pageShowTime; until then CloseClicked is
    /// ignored.
    /// </summary>
    private bool _canClose;

    [Header("Coin Reward")]
    [SerializeField]
    private QuestTuningReward _coinReward;
    [SerializeField]
    private Transform _coinPileTransform;
    private FCQuadSpriteDownload _themeImageDownload;

    [Header("Other Rewards")]
    [SerializeField]
    private QuestTuningReward _vipReward;
    [SerializeField]
    private QuestTuningReward _fuelReward;
    [SerializeField]
    private QuestTuningReward _chestReward;
    [SerializeField]
    private QuestTuningReward _textRewardPrefab;

    /// <summary>
    /// Filled by QueueAwards in display order and emptied by PopupFlowCor as entries are parented
    /// to pages.
    /// </summary>
    private Queue<QuestTuningReward> _awardQueue;

    [Header("Max bet Reward")]
    [SerializeField]
    private string _newMaxBetTitle = "NEW BET SIZE!";

    /// <summary>
    /// A level prize whose name equals this string exactly marks a store upgrade.
    /// </summary>
    [SerializeField]
    private string _storeUpgradeKey = "Coin Store Improved!";

    [Header("Pages")]
    [SerializeField]
    private GameObject _pageContainer;
    [SerializeField]
    private QuestRewardPageCymerio _pageDefaultPrefab;
    [SerializeField]
    private QuestRewardPageCymerio _pageNewMachine;
    /// <summary>
    /// Number of entries per page; SetBackgroundSize also uses it to decide whether bullet padding
    /// is added.
    /// </summary>
    [SerializeField]
    private int _prizesPerPage = 3;
    [SerializeField]
    private float _pageShowTime = 1.5f;
    [SerializeField]
    private float _pageAnimDuration = 0.2f;

    [Header("Bullets")]
    [SerializeField]
    private GameObject _pageBulletContainer;
    [SerializeField]
    private GameObject _pageBulletPrefab;
    [SerializeField]
    private Color _pageBulletActiveColor = Color.white;
    [SerializeField]
    private Color _pageBulletInactiveColor = Color.white;
    private Image[] _pageBullets;
    private List<QuestRewardPageCymerio> _pages = new List<QuestRewardPageCymerio>();

    [Header("Coin Pile")]
    [SerializeField]
    private CoinPileController _coinPile;
    [SerializeField]
    private float _coinPileWindForce;
    [SerializeField]
    private float _coinPileRadius = 2500f;
    [SerializeField]
    private string _coinPileSortingLayer;
    /// <summary>
    /// Wind settings saved by PlayCoinPile and restored by CleanupCoinPile once the spew ends.
    /// </summary>
    private float _coinPileMainCache;
    private float _coinPileRadiusCache;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy and at the start of Close.
    /// </summary>
    public static QuestRewardPopupCymerio _instance;

    /// <summary>
    /// True when UpdateBetAmounts reported a new maximum bet during QueueAwards.
    /// </summary>
    public bool _newMaxBet { get; private set; }

    private Quest _quest;
    private string _themeId = string.Empty;
    private bool _themeUnlocked;
    private bool _removeButtons;
    private string _mainText = string.Empty;
    private bool _showLobbyCard;
    private bool _storeUpgraded;
    private string _storeUpgradeValue;

    public event Action OnShowRewardComplete;

    private void Awake()
    {
        _instance = this;
        WindowAwake();
        CoinPileAwake();
        // HeroCollectDataCollector is notified when the last page has been shown.
        OnShowRewardComplete += HeroCollectDataCollector.instance.OnShowRewardComplete;
    }

    protected void OnDestroy()
    {
        _instance = null;
    }

    public void ShowQuestReward(Quest quest, bool popup)
    {
        ResetMachineUnlock();

        _quest = quest;
        // Empties the badge circle so that PopupFlowCor can fill it from zero.
        _progressCircle.fillAmount = 0f;
        QuestBar.instance.PlayLevelCompleteFX();
        // The next quest starts right away, before any reward is shown.
        StartNewQuest();
        StartCoroutine(PopupFlowCor());
    }

    public void StartNewQuest()
    {
        // Skipped in scatter flow or when there is no quest. The quest fetched is the one for the
        // current theme at the completed quest's _level value. The blocking flag below is cleared
        // in every case.
        if (!QuestManager.instance._scatterFlow && _quest != null)
        {
            QuestManager.instance.StartNewQuest(QuestManager.instance.GetQuest(SlotMachine.instance._themeId, _quest._level));
        }

        QuestRewardScreen._blocking = false;
    }

    private void ResetMachineUnlock()
    {
        _themeUnlocked = false;
        _themeId = string.Empty;
        _removeButtons = false;
        _mainText = string.Empty;
        _showLobbyCard = false;
    }

    /// <summary>
    /// Called from outside after ShowQuestReward (UiManager.ShowQuestRewardScreen), whose
    /// ResetMachineUnlock clears the previous reward's unlock; a Set made before it is cleared.
    /// </summary>
    public void Set(string themeId, bool removeButtons, string mainText = "", bool showLobbyCard = false)
    {
        // _themeUnlocked is what makes ShowAdditionalWindows open the unlock window; the other
        // values are passed on unchanged.
        _themeUnlocked = true;
        _themeId = themeId;
        _removeButtons = removeButtons;
        _mainText = mainText;
        _showLobbyCard = showLobbyCard;
    }

    private void ShowThemeUnlockedWindow()
    {
        // If the shown window has no INewMachineUnlockWindow component, nothing is passed to it.
        WindowManager.instance.TryShowWindow(UiManager.instance._footprint.newGameUnlockedScreen, (window) =>
        {
            INewMachineUnlockWindow w = window.GetComponent<INewMachineUnlockWindow>();
            if (w != null)
            {
                w.Set(_themeId, _removeButtons, _mainText, _showLobbyCard);
            }
        });
    }

    private void ShowStoreUpgradeWindow()
    {
        WindowManager.instance.TryShowWindow(UiManager.instance._footprint.storeUpgradeScreen, (window) =>
        {
            IStoreUpgradeWindow w = window.GetComponent<IStoreUpgradeWindow>();
            if (w != null)
            {
                w.ShowStoreUpgrade(_storeUpgradeValue);
            }
        });
    }

    private void WindowAwake()
    {
        if (_backgroundRect != null)
        {
            // Without a background rect, the base height stays 0 and SetBackgroundSize does
            // nothing.
            _backgroundRectHeightStart = _backgroundRect.rect.height;
        }
    }

    private IEnumerator PopupFlowCor()
    {
        int startLevel = _quest._level;
        _badgeLevelText.text = startLevel.ToString("N0");

        // assign prizes to queue, determines window size and how many pages we're going to have
        QueueAwards(startLevel);
        // Sized from the full queue before any page is built.
        SetBackgroundSize(_awardQueue.Count);

        if (FCSoundClip.IsValid(_levelUpSfx))
        {
            AudioPlayer.instance.PlaySoundEffect(_levelUpSfx, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f, false);
        }

        // The countdown and the follow-up window check run in parallel with the sequence below.
        SetAutoDestroy(_autoDestroyTime);
        StartCoroutine(ShowAdditionalWindows());

        // wait for animations and stuff
        yield return new WaitForSeconds(_delayBeforeStartingSequence);
        _progressCircle.DOFillAmount(1f, _badgeCircleAnimDuration);
        yield return new WaitForSeconds(_badgeCircleAnimDuration);
        // The badge now shows the level just reached.
        _badgeLevelText.text = (startLevel + 1).ToString("N0");
        yield return new WaitForSeconds(_delayBeforeAwardingPrizes);

        // dole out the awards and cycle through pages
        int pageCurrent = 0;
        int prizeOnPage = 0;

        // Deals entries in queue order. A new page is created whenever the current one is empty,
        // and pageCurrent advances once the page holds _prizesPerPage entries. For example, 5
        // entries at 3 per page give pages of 3 and 2. With _prizesPerPage at 1 or less, every
        // entry gets its own page.
        for (int i = 0, iMax = _awardQueue.Count; i < iMax; i++)
        {
            if (prizeOnPage == 0)
                {
                // new page needed
                var page = Instantiate(_pageDefaultPrefab);
                page.transform.SetParent(_pageContainer.transform, false);
                page.Init();
                _pages.Add(page);
            }

            // add to current page
            var award = _awardQueue.Dequeue();
            award.transform.SetParent(_pages[pageCurrent]._awardContainer, false);
            // Marks the page so that showing it triggers the coin pile; the coin entry is queued
            // first, so it lands on page 0.
            if(award._rewardType == QuestTuningReward.QuestRewardType.Coin)
            {
                _pages[pageCurrent]._containsCoinAward = true;
            }
            prizeOnPage++;

            if(prizeOnPage >= _prizesPerPage)
            {
                // on to next page
                pageCurrent++;
                prizeOnPage = 0;
            }
        }

        // An empty queue builds no pages, so the loop below is skipped and only the completion
        // event fires.
        SetupPageBullets(_pages.Count);

        // Each page shows for _pageShowTime. Every page except the last then fades out to the left
        // for _pageAnimDuration before the next one appears; the last page stays on screen.
        for (int i = 0, iMax = _pages.Count; i < iMax; i++)
            {
            // show this page
            _pages[i].ShowPage(true, _pageAnimDuration);
            SetPageBulletActive(i);
            if (_pages[i]._containsCoinAward)
            {
                StartCoroutine(PlayCoinPile(0f, true, _coinPileWindForce));
            }

            // wait for it
            yield return new WaitForSeconds(_pageShowTime);
            // Closing becomes possible only after the first page has been on screen for its full
            // show time.
            if( i == 0 )
            {
                _canClose = true;
            }

            // hide this page, except for the last
            if ( i < iMax - 1)
            {
                _pages[i].ShowPage(false, _pageAnimDuration);
                yield return new WaitForSeconds(_pageAnimDuration);
            }
        }

        // all done
        if (OnShowRewardComplete != null)
        {
            // Raised after the last page has been shown and all waits are over.
            OnShowRewardComplete();
        }
    }

    
    /// <summary>
    /// Height is the base plus the clamped count times _prizeHeightText, plus bullet padding when
    /// pages are needed. For example, a base of 300 with 5 prizes, a cap of 3, 3 per page, 70 per
    /// row and padding of 10 gives 300 + 210 + 10 = 520. Zero prizes still count as one row, and
    /// the width is kept at the current rect width.
    /// </summary>
    private void SetBackgroundSize(int prizeCount)
    {
        if (_backgroundRect != null)
        {
            int prizeCountClamped = Mathf.Clamp(prizeCount, 1, _maxAwardsToScaleWindowFor);
            bool needPages = prizeCount > _prizesPerPage;

            float prizeHeight = prizeCountClamped * _prizeHeightText;
            float windowPadding = needPages ? _windowPaddingForPageBullets : 0f;

            float newHeight = _backgroundRectHeightStart + prizeHeight + windowPadding;
            _backgroundRect.sizeDelta = new Vector2(_backgroundRect.rect.width, newHeight);
        }
    }

    public RectTransform GetBackgroundRt()
    {
        return _backgroundRect;
    }

    /// <summary>
    /// Negative values, including the default, start no countdown.
    /// </summary>
    public void SetAutoDestroy(float autoDestroy = -1f)
    {
        if (autoDestroy >= 0)
        {
            StartCoroutine(AutoDestroyCor(autoDestroy));
        }
    }

    private IEnumerator AutoDestroyCor(float autoDestroy)
    {
        // Time runs down only on frames when WindowManager shows no window, so the unlock or
        // upgrade windows pause it.
        while (autoDestroy > 0)
        {
            if (!WindowManager.instance.IsShowingWindow())
            {
                autoDestroy -= Time.deltaTime;
            }
            yield return null;
        }

        Close();
    }

    private void Close()
    {
        // Prevents a second close when both the timer and CloseClicked reach here.
        if (_doingDestroy)
        {
            return;
        }

        _doingDestroy = true;

        // Cleared before the tween, so code that reads _instance stops finding this popup while it
        // animates away.
        _instance = null;

        _cg.DOFade(0f, 0.3f);
        // Fades out and moves up 300 units over 0.3 s, then destroys the canvas group's object.
        _cg.transform.DOMoveY(_cg.transform.position.y + 300f, 0.3f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            Destroy(_cg.gameObject);
        });
    }

    private IEnumerator ShowAdditionalWindows()
    {
        yield return new WaitForSeconds(_delayBeforeShowingAdditionalWindows);

        // Auto-spin is turned off before either follow-up window appears.
        if(_themeUnlocked || _storeUpgraded)
        {
            SlotMachine.instance.SetAutoSpin(false);
        }

        if (_themeUnlocked)
        {
            ShowThemeUnlockedWindow();
        }

        if(_storeUpgraded)
        {
            ShowStoreUpgradeWindow();
        }
    }

    public void CloseClicked()
    {
        if (_canClose)
        {
            Close();
        }
    }

    /// <summary>
    /// The queue order sets the page layout: coin, VIP, chest, fuel, new max bet, then level
    /// prizes.
    /// </summary>
    private void QueueAwards(int startLevel)
    {
        _awardQueue = new Queue<QuestTuningReward>();

        // get coin value
        double coin = _quest.GetCoinWinnings();
        if (coin > 0d)
        {
            _coinReward._rewardType = QuestTuningReward.QuestRewardType.Coin;
            _coinReward._value.text = coin.ToString("N0");
            _awardQueue.Enqueue(_coinReward);
        }

        // get vip value
        int vip = _quest.GetVipReward();
        if (vip > 0)
        {
            _vipReward._value.text = vip.ToString("N0");
            _vipReward._rewardType = QuestTuningReward.QuestRewardType.VIP;
            _awardQueue.Enqueue(_vipReward);
        }

        // get chest value
        List<ChestType> chestList = _quest.GetChestRewards();
        // Only one chest entry is shown: its sprite comes from the first chest type, and its value
        // is the number of chests.
        if (chestList != null && chestList.Count > 0)
        {
            _chestReward.SetPrizeSprite((int)chestList[0]);
            _chestReward._value.text = chestList.Count.ToString("N0");
            _chestReward._rewardType = QuestTuningReward.QuestRewardType.Chest;
            _awardQueue.Enqueue(_chestReward);
        }

        // get fuel reward
        int fuel = _quest.GetFuelRewards();
        if (fuel > 0)
        {
            _fuelReward._value.text = fuel.ToString("N0");
            _fuelReward._rewardType = QuestTuningReward.QuestRewardType.Fuel;
            _awardQueue.Enqueue(_fuelReward);
        }

        // get new max bet amount
        _newMaxBet = SlotMachine.instance._model.UpdateBetAmounts(false, false);
        // UpdateBetAmounts is called above for its result; a new max bet adds a text entry that
        // shows the new maximum.
        if (_newMaxBet)
        {
            QuestTuningReward newMaxBetInfo = Instantiate(_textRewardPrefab);
            newMaxBetInfo._rewardType = QuestTuningReward.QuestRewardType.Text;
            newMaxBetInfo._title.text = _newMaxBetTitle;
            newMaxBetInfo._value.text = SlotMachine.instance._model._maxBetAmount.ToString("N0");
            _awardQueue.Enqueue(newMaxBetInfo);
        }

        // get leveltuning prizes
        LevelTuningPrize[] prizes = LevelTuningManager.GetPrizesForLevel(startLevel + 1);

        // The prizes were looked up for startLevel + 1, the level just reached.
        foreach (LevelTuningPrize prize in prizes)
        {
            QuestTuningReward prizeInfo = Instantiate(_textRewardPrefab);
            prizeInfo._rewardType = QuestTuningReward.QuestRewardType.Text;
            prizeInfo._title.text = prize._prizeName;
            prizeInfo._value.text = prize._prizeValue;
            _awardQueue.Enqueue(prizeInfo);

            // A store upgrade prize also makes ShowAdditionalWindows open the upgrade window with
            // this value.
            if (prize._prizeName == _storeUpgradeKey)
            {
                _storeUpgraded = true;
                _storeUpgradeValue = prize._prizeValue;
            }
        }
    }

    private void SetupPageBullets(int pageCount)
    {
        // A single page, or none, gets no bullets; _pageBullets is then left unassigned, so
        // SetPageBulletActive returns early.
        if (pageCount < 2)
        {
            return;
        }

        _pageBullets = new Image[pageCount];

        for (int i = 0, iMax = pageCount; i < iMax; i++)
        {
            GameObject bullet = Instantiate(_pageBulletPrefab);
            bullet.transform.SetParent(_pageBulletContainer.transform, false);
            _pageBullets[i] = bullet.GetComponent<Image>();
            _pageBullets[i].color = _pageBulletInactiveColor;
        }
    }

    private void SetPageBulletActive(int pageNum)
    {
        // Out-of-range page numbers are ignored; otherwise exactly one bullet gets the active
        // colour.
        if (_pageBullets == null || _pageBullets.Length < 1 || pageNum > _pageBullets.Length - 1)
        {
            return;
        }

        for (int i = 0, iMax = _pageBullets.Length; i < iMax; i++)
        {
            if (i == pageNum)
            {
                _pageBullets[i].color = _pageBulletActiveColor;
            }
            else
            {
                _pageBullets[i].color = _pageBulletInactiveColor;
            }
        }
    }

    private void CoinPileAwake()
    {
        // Replaces any serialized pile with the shared one from SpewManager.
        _coinPile = SpewManager.instance._pile;
    }
    /// <summary>
    /// PopupFlowCor calls this with zero delay and crediting enabled, so the coins are added as the
    /// burst starts.
    /// </summary>
    private IEnumerator PlayCoinPile(float delay, bool addCoinsToBalance, float windForce)
    {
        /// cache stuff to reset
        _coinPileMainCache = _coinPile._windZone.windMain;
        _coinPileRadiusCache = _coinPile._windZone.radius;

        /// set new target
        Vector3 target = LobbyTopBar.instance._creditBalance._coinTarget.position;
        _coinPile.SetTarget(target);

        /// set new origin
        Vector3 origin = _coinPileTransform.position;
        // keep it at the target depth so the bursting animation doesn't move it
        origin.z = target.z; 

        // Overrides the wind for this burst only; CleanupCoinPile puts the cached values back.
        _coinPile._windZone.windMain = windForce;
        _coinPile._windZone.radius = _coinPileRadius;

        /// explode
        _coinPile.Explode(0f, origin, _coinPileSortingLayer, int.MaxValue, false);
        StartCoroutine(CleanupCoinPile());

        /// wait for delay
        yield return new WaitForSeconds(delay);

        /// add coins to balance
        if (addCoinsToBalance)
        {
            // Credits the quest's full coin winnings and passes the same delay on to AddCredits.
            CreditBalance.instanceTotalCredits.AddCredits(_quest.GetCoinWinnings(), false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0d, delay, false, false);
        }
    }

    /// <summary>
    /// Polls every frame until the pile reports no active spew, then restores the wind zone.
    /// </summary>
    private IEnumerator CleanupCoinPile()
    {
        /// wait for coin pile to finish
        while (_coinPile._hasActiveSpew)
        {
            yield return null;
        }

        /// reset to cached values
        _coinPile._windZone.windMain = _coinPileMainCache;
        _coinPile._windZone.radius = _coinPileRadiusCache;
    }
}
