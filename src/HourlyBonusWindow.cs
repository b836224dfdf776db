/*
 * Runs the hourly bonus window, which has two parts. One part is a card pick: after a timed wait
 * the player picks one of three random cards and wins its coins, which restarts the wait. The
 * other part is a set of chest slots, one chest active at a time. The window links each slot to a
 * chest, reads the active chest's collect time and gem cost, and replaces an opened chest. It
 * keeps its state in `DataPersister` (start timestamps, active chest ids) so it carries across
 * sessions. `StartTimer` and `_timerReset` tie the countdown to the paths that skip it.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using static CollectableCardOLD;
using static DG.Tweening.DOTween;
using static FCUtils;
using Debug = ZENLANIX.Debug;
using Random = UnityEngine.Random;

public class HourlyBonusWindow : WindowV2
{
    public static event Action OnHourlyBonusPlay;
    public static event Action OnBonusComplete;

    public HourlyBonusCollectionSlot[] _cardSlots;
    public GameObject _pick3Disabled;
    public Button _playNowButton;
    public TextBoxProxy _gemsCountText;

    public GameObject _pick3Enabled;
    public RectTransform[] _pick3CardRoots;
    public GameObject[] _cardPickText;
    public GameObject _pick3HideButton;

    public GameObject _collectionOverlay;
    public Transform _collectionCardRoot;
    
    public TextBoxProxy _cardCollectTimer;
    public ProgressBarSimple _timerProgressBar;
    
    public GameObject[] _debugButtons;
    public HourlyBonusPopup _popup;
    public GameObject _backgroundPickFx;

    [SerializeField]
    private FCSoundClip _pickSound;

    /// <summary>
    /// Stays false until the slots are initialised; `SetActiveChest` does nothing while it is
    /// false.
    /// </summary>
    private bool _setup = false;
    /// <summary>
    /// Chest indices parsed from tuning. Persisted `chestActiveIds` store positions in this array,
    /// not chest indices.
    /// </summary>
    private int[] _chestList;
    /// <summary>
    /// 1-based slot number of the active chest; 0 means no chest is active.
    /// </summary>
    private int _activeChest;
    /// <summary>
    /// Set by the debug reset or the gem purchase so a running countdown coroutine stops early.
    /// </summary>
    private bool _timerReset;

    private CardView[] _pick3Cards;
    private CardPrize[] _cardPrizes;

    private const int GEMS_FOR_TIMER = 500;

    protected override void OnBeforeShow()
    {
        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
        {
            Debug.LogError("HourlyBonusWindow.OnBeforeShow: no tuning! this won't go well");
        }

        _setup = false;
        _collectionOverlay.SetActive(false);
        _pick3Enabled.SetActive(false);

        bool showDebug = OptionsScreenDebugButtons._showAdminUI;
        for (int i = 0; i < _debugButtons.Length; i++)
        {
            _debugButtons[i].SetActive(showDebug);
        }
        
        PersistedData d = DataPersister.instance._data;
        TuningData t = TuningDataManager._data;

        // Each tuning line is tab-split and its second field is turned into a chest index. Lines
        // that give a negative index are dropped, so positions in `_chestList` can differ from
        // line numbers.
        _chestList = t.chl.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => Quest.GetChestIndex(s.Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries)[1]))
            .Where(i => i >= 0).ToArray();
        
        // if no active chests have been saved, this defaults to the normal prize chests
        // and initializes the ids that reference the lootable chests
        if (d.chestActiveIds == null)
        {
            d.chestActiveIds = new[] {0, 1, 2};
            d.chestLastUsedId = 2; // ids 0-2 are used by normal prize chests
        }

        for (int i = 0; i < _cardSlots.Length; i++)
        {
            HourlyBonusCollectionSlot slot = _cardSlots[i];
            slot.Init(this, i + 1);
        }
        
        // Set before `SetActiveChest` so the saved active chest is applied to the slots just
        // initialised.
        _setup = true;
        
        SetActiveChest(d.chestCollectId);
        if (_activeChest > 0)
        {
            _cardSlots[_activeChest - 1].StartTimer();
        }

        ApplyPendingCards();
        
        DateTime startTime = HelperMethods.ConvertFromUnixTimestamp(d.cardCollectStartTime);
        DateTime endTime = startTime.AddSeconds(t.hourlyCollectTime);

        // If the wait has already run out, the pick is offered at once. A start time of 0, as
        // written by the gem and debug paths, always lands here.
        if (DateTime.UtcNow >= endTime)
        {
            ShowPick3();
        }
        else
        {
            StartCoroutine(StartTimer(startTime, endTime));
        }
        
        _playNowButton.onClick.AddListener(CompleteTimerForGems);
        _gemsCountText.text = GEMS_FOR_TIMER.ToString();
    }

    private void ApplyPendingCards()
    {
        var cards = CardManagerOLD.instance.GetAllCards();
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i].ApplyPendingCards();
        }
    }

    /// <summary>
    /// Updates the label and bar each frame until the end time, then shows the pick. Example: a
    /// 3600 s wait with 900 s left gives progress 1 - 900/3600 = 0.75.
    /// </summary>
    private IEnumerator StartTimer(DateTime startTime, DateTime endTime)
    {
        TimeSpan timeLeft = endTime - DateTime.UtcNow;
        double totalSeconds = (endTime - startTime).TotalSeconds;
        
        if (timeLeft.TotalSeconds > 0)
        {
            while (timeLeft.TotalSeconds > 0)
            {
                _cardCollectTimer.text = timeLeft.ToStringMinutesSeconds();
                _timerProgressBar.SetProgress((float)(1 - timeLeft.TotalSeconds / totalSeconds), 0.0f);
                // Yielding a plain value waits one frame before the remaining time is read again.
                yield return 1;
                timeLeft = endTime - DateTime.UtcNow;
                
                // On a reset the loop exits without waiting out the time. The flag is cleared
                // below so the next countdown runs normally.
                if (_timerReset)
                {
                    break;
                }
            }
        }

        _timerReset = false;
        ShowPick3();
    }

    /// <summary>
    /// `chest` is a 1-based slot number or 0. With 0, every slot turns pickable. Otherwise every
    /// other slot is disabled and the active slot keeps its state.
    /// </summary>
    public void SetActiveChest(int chest)
    {
        if (!_setup) return;
        
        _activeChest = chest;
        DataPersister.instance._data.chestCollectId = _activeChest;

        for (int i = 0; i < _cardSlots.Length; i++)
        {
            HourlyBonusCollectionSlot slot = _cardSlots[i];
            if (_activeChest == 0)
            {
                slot.SetPickable();
            }
            else if (i != _activeChest - 1)
            {
                slot.SetDisabled();
            }
        }
    }

    public void DebugResetTimer()
    {
        DataPersister.instance._data.cardCollectStartTime = 0;
        _timerReset = true;
    }

    public bool HasActiveCard()
    {
        return _activeChest > 0;
    }

    public float GetCollectTimeForSlot(int slotId)
    {
        return QuestManager.instance.GetChestInfo(GetChestIdForSlot(slotId))._collectTime;
    }
    
    public float GetActiveCollectTime()
    {
        return GetCollectTimeForSlot(_activeChest);
    }

    /// <summary>
    /// Sets the start time lazily: if none is stored, the current UTC time is saved with the active
    /// chest id. Any caller of `GetActiveEndTime` or `GetActiveGemsCost` can therefore start the
    /// chest's clock.
    /// </summary>
    public DateTime GetActiveStartTime()
    {
        var d = DataPersister.instance._data;
        
        DateTime d1;
        if (d.chestCollectStartTime == 0)
        {
            d1 = DateTime.UtcNow;
            d.chestCollectStartTime = HelperMethods.ConvertToUnixTimestamp(d1);;
            d.chestCollectId = _activeChest;
        }
        else
        {
            d1 = HelperMethods.ConvertFromUnixTimestamp(d.chestCollectStartTime);
        }
        

        return d1;
    }

    public DateTime GetActiveEndTime()
    {
        // The chest's collect time is counted in hours here. The card-pick wait uses seconds
        // instead.
        return GetActiveStartTime().AddHours(GetActiveCollectTime());
    }

    public void CompleteActiveSlotForGems()
    {
        _cardSlots[_activeChest - 1].CompleteTimerForGems();
    }

    /// <summary>
    /// No active chest is reported as Pickable rather than read from a slot, since slot index
    /// `_activeChest - 1` would be -1.
    /// </summary>
    public HourlyBonusCollectionSlot.State GetActiveState()
    {
        if (_activeChest == 0) return HourlyBonusCollectionSlot.State.Pickable;
        return _cardSlots[_activeChest - 1]._currentState;
    }

    /// <summary>
    /// Cost is proportional to the time left, rounded up. Example: a 4-hour chest with 1 hour left
    /// and gem cost 40 gives ceil(0.25 × 40) = 10. Any time left at all costs at least 1 gem when
    /// the gem cost is positive, and a finished chest costs 0.
    /// </summary>
    public int GetActiveGemsCost()
    {
        DateTime endTime = GetActiveEndTime();
        DateTime startTime = GetActiveStartTime();
        TimeSpan timeLeft = endTime - DateTime.UtcNow;
        double totalSeconds = (endTime - startTime).TotalSeconds;
        
        if (timeLeft.TotalSeconds <= 0) return 0;

        QuestChestInfo info = QuestManager.instance.GetChestInfo(GetChestIdForSlot(_activeChest));
        
        float timeLeftPercent = (float) (timeLeft.TotalSeconds / totalSeconds);
        int cost = (int) Mathf.Ceil(timeLeftPercent * info._gemCost);

        return cost;
    }

    /// <summary>
    /// Two lookups: the 1-based slot picks a position in `chestActiveIds`, and that value indexes
    /// `_chestList` to give the chest id.
    /// </summary>
    public int GetChestIdForSlot(int slotId)
    {
        var ids = DataPersister.instance._data.chestActiveIds;
        return _chestList[ids[slotId - 1]];
    }
    public void ShowCollectionOverlay()
    {
        var cards = CardManagerOLD.instance.GetAllCards();
        for (int i = 0; i < cards.Length; i++)
        {
            var card = cards[i].CreateInstance(_collectionCardRoot, true);
            card.FillForCollection();
        }

        _collectionOverlay.SetActive(true);
    }

    public void HideCollectionOverlay()
    {
        _collectionOverlay.gameObject.SetActive(false);
        // Children are destroyed from last to first so the loop can index through them while they
        // are removed.
        for (int i = _collectionCardRoot.childCount - 1; i >= 0; i--)
        {
            Destroy(_collectionCardRoot.GetChild(i).gameObject);
        }
    }

    public void ShowPick3()
    {
        _pick3HideButton.SetActive(false);
        _pick3Cards = new CardView[_pick3CardRoots.Length];
        // Each pick is removed from this copy, so the three cards are distinct. There must be at
        // least as many available cards as pick roots.
        var availableCards = CardManagerOLD.instance.GetAvailableCards().ToList();
        for (int i = 0; i < _pick3CardRoots.Length; i++)
        {
            var card = availableCards[Random.Range(0, availableCards.Count)];
            availableCards.Remove(card);
            var cardView = card.CreateInstance(_pick3CardRoots[i], false);
            _pick3Cards[i] = cardView;
            // The new card view is fitted to its root: centred, with the root's size and unit
            // scale.
            var rt = cardView.GetComponent<RectTransform>();
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = _pick3CardRoots[i].sizeDelta;
            rt.localScale = Vector3.one;
            
            _cardPickText[i].SetActive(true);
        }

        _pick3Enabled.SetActive(true);
        _pick3Disabled.SetActive(false);

        OnHourlyBonusPlay?.Invoke();
    }

    /// <summary>
    /// The chosen card is tinted white and flipped in 1.2 s; the other cards go grey and flip in
    /// 1.5 s. Its winnings go to both credit balances and are tracked. The pick wait then restarts
    /// from the current server time.
    /// </summary>
    public void SelectCard(int index)
    {
        CollectableCardOLD card = _pick3Cards[index].GetCard();
        for (int i = 0; i < _pick3Cards.Length; i++)
        {
            CardView cardView = _pick3Cards[i];
            cardView.SetFrontColor(i == index ? Color.white : Color.grey);
            cardView.Flip(true, i == index ? 1.2f : 1.5f, i != index);
            _cardPickText[i].SetActive(false);
        }

        if (_backgroundPickFx != null)
        {
            _backgroundPickFx.SetActive(true);
        }

        double card_winnings = card.GetWinnings();
        Brain.instance._credits.AddCredits(card_winnings, false, CreditBalanceModel.Giver.Other, 0);
        CreditBalance.instanceTotalCredits.AddCredits(card_winnings, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, 2f, false, false);
        
        Debug.Log($"HourlyBonus.SelectCard: idx={index}, coins={card_winnings:N0}");
        
        TrackingEvent te = new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.hourly_bonus)
        {
            coin_source = (ulong)card_winnings,
            
            sub3 = card._id.ToString(),
            sub4 = card._rarity.ToString(),
            sub5 = card.GetLevel().ToString(),
            sub6 = card._resourceName
        };
        TrackingEngine.UploadEvent(te);

        var data = DataPersister.instance._data;
        // The same timestamp is saved and also drives the new countdown, so the saved wait and the
        // on-screen one stay in line.
        DateTime dt = ServerTimeManager.instance.GetServerTimeUtcNow(false);
        data.cardCollectStartTime = HelperMethods.ConvertToUnixTimestamp(dt);

        _pick3HideButton.SetActive(true);

        if (FCSoundClip.IsValid(_pickSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_pickSound);
        }
        
        Vector3 fxPos = _pick3Cards[index].transform.position;
        CoinPileController pile = SpewManager.instance._pile;
        pile.SetTarget(fxPos);
        pile.Explode(1f, fxPos, "FSW", 106);
        
        StartCoroutine(StartTimer(dt, dt.AddSeconds(TuningDataManager._data.hourlyCollectTime)));
        OnBonusComplete?.Invoke();
    }

    public void HidePick3()
    {
        if (_backgroundPickFx != null)
        {
            _backgroundPickFx.SetActive(false);
        }
        
        _pick3Enabled.SetActive(false);
        _pick3Disabled.SetActive(true);
        for (int i = _pick3Cards.Length - 1; i >= 0; i--)
        {
            Destroy(_pick3Cards[i].gameObject);    
        }
    }

    /// <summary>
    /// Gives the active slot the next chest position, wrapping to 0 at the end of `_chestList`.
    /// Example: with 5 chests and last id 4, the slot gets 0. The window fades out and stops taking
    /// input while the reward screen shows. When that screen hides, pending cards are applied, the
    /// window comes back and every slot is reset.
    /// </summary>
    public void ShowChestPrizes()
    {
        PersistedData d = DataPersister.instance._data;
        var ids = d.chestActiveIds;
        
        int chestId = GetChestIdForSlot(_activeChest);
        
        d.chestLastUsedId++;
        if (d.chestLastUsedId >= _chestList.Length)
        {
            d.chestLastUsedId = 0;
        }
        ids[_activeChest - 1] = d.chestLastUsedId;

        _rootCg.DOFade(0.0f, 0.2f);
        _rootCg.interactable = false;
        _rootCg.blocksRaycasts = false;
        
        WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.questRewardScreen, w =>
        {
            var screen = w.GetComponent<QuestRewardScreen>();
            screen.AddOnHideCallback(w2 =>
            {
                ApplyPendingCards();
                _rootCg.DOFade(1f, 0.2f);
                _rootCg.interactable = true;
                _rootCg.blocksRaycasts = true;
                ResetChests();
            });
        }, BusyBehaviour.ForceShow, 0);
    }

    private void ResetChests()
    {
        _cardPrizes = null;
        for (int i = 0; i < _cardSlots.Length; i++)
        {
            var slot = _cardSlots[i];
            slot.ResetState();
            slot.UpdateChestView();
        }
    }

    /// <summary>
    /// Needs at least 500 gems. Paying clears the saved start time and sets `_timerReset`, so the
    /// running countdown ends and the pick appears. With too few gems the window hides and the gem
    /// purchase screen opens.
    /// </summary>
    private void CompleteTimerForGems()
    {
        double b = CreditBalance.instanceGems._actualCredits;
        if(GEMS_FOR_TIMER <= b)
        {
            Brain.instance._gems.AddCredits(-GEMS_FOR_TIMER, true, CreditBalanceModel.Giver.Other, 0);
            DataPersister.instance._data.cardCollectStartTime = 0;
            _timerReset = true;
            
            TrackingEvent te = new TrackingEvent(TrackingEventCategory.spend, TrackingEventType.hourly_bonus)
            {
                gem_sink = (ulong) GEMS_FOR_TIMER
            };
            TrackingEngine.UploadEvent(te);
        }
        else
        {
            TryHide();
            UiManager.instance.ShowIAPScreen();
            IAPScreenV2._showGems = true;
        }
    }
}
