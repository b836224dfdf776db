/*
 * Runs the quest-complete reward sequence. ShowQuestReward stores the quest and its chest tier,
 * InitCommon resets the panels, and the intro animator starts; the animator's named events then
 * drive the level panel, the prize reveal and the sounds. ShowPrizesCor opens the tier's chest,
 * credits coins and gems as each prize jumps to its slot, and uploads a tracking event. The
 * full-screen version then waits for a tap, while the popup version detaches and moves on at once.
 * StartNewQuest picks the next quest, sometimes queueing the overview window instead, and hides
 * the window. _state decides what a chest tap does.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/**
 *  On screen display for quest complete and reward.
 **/
public class QuestRewardScreen : WindowV2, IQuestRewardWindow
{
    #region sub classes

    /// <summary>
    /// Transforms animated by AnimateLevelPanel: _root moves and scales in, then _level and
    /// _progressBar slide left and the bar shrinks to zero width.
    /// </summary>
    [System.Serializable]
    public class LevelPanel
    {
        public Transform _root;
        public Transform _level;
        public TextBoxProxy _levelText;
        public Transform _progressBar;
    }

    #endregion

    #region nested data structures and enums

    /// <summary>
    /// Decides how OnChestClicked reacts. Taps are ignored in AnimatingIntro and Idle, go to
    /// TrySkip while Animating, and start the next quest only in WaitingForInput. Idle is the
    /// default value of _state.
    /// </summary>
    enum State
    {
        Idle,
        Animating,
        WaitingForInput,
        AnimatingIntro
    }

    /// <summary>
    /// Picks which per-tier chest object is active; SetChest indexes _closedChests and
    /// _collectingChests by _starIndex.
    /// </summary>
    enum ChestState
    {
        Closed,
        Collecting,
    }
    
    #endregion


    #region public fields

    [SerializeField]
    private GameObject _questComplete;
    [SerializeField]
    private Transform _title;
    [SerializeField]
    private TextBoxProxy _titleText;
    [SerializeField]
    private Transform _description;
    [SerializeField]
    private TextBoxProxy _questDescription;
    [SerializeField]
    private Transform _prizeRoot;          //For legacy prize layout -- positions root
    [SerializeField]
    private Transform _prizeStart;         //For legacy prize layout -- used to position prizes
    [SerializeField]
    private Transform _chestRoot;          //For legacy prize layout -- root of chest
    [SerializeField]
    private QuestPopup _popup;

    [SerializeField]
    private Transform _coinPrize;
    [SerializeField]
    private TextBoxProxy _coinText;

    [SerializeField]
    private Transform _gemPrize;
    [SerializeField]
    private TextBoxProxy _gemText;

    [SerializeField]
    private Transform _pinataPrize;
    [SerializeField]
    private TextBoxProxy _pinataText;

    /// <summary>
    /// These arrays are indexed by _starIndex, so each one needs an entry for every tier a quest
    /// can carry.
    /// </summary>
    [Header("Chest Setup")]
    public GameObject[] _chestRoots;
    public GameObject[] _closedChests;
    public GameObject[] _collectingChests;

    /// <summary>
    /// Badge showing how many prizes are still unrevealed; UpdateBadge collapses it once none
    /// remain.
    /// </summary>
    public GameObject _prizeNotifRoot;
    public TextBoxProxy _prizeText;
    public float _offscreenX;

    [Header("Sounds")]
    [SerializeField]
    private FCSoundClip _meterMoveDownSound;
    [SerializeField]
    private FCSoundClip _questCompleteSound;
    [SerializeField]
    private FCSoundClip _chestOpenSound;
    [SerializeField]
    private FCSoundClip _prizePopSound;
    [SerializeField]
    private FCSoundClip _nextQuestSound;

    [SerializeField]
    private CanvasGroup _unlockTierRoot;
    [SerializeField]
    private TextBoxProxy _unlockTitle;
    [SerializeField]
    private QuestChestInfo.View _fromLevel;
    [SerializeField]
    private QuestChestInfo.View _toLevel;

    [SerializeField]
    private GameObject _tapToContinue;

    [SerializeField]
    private GenericAnimation _animator;

    [SerializeField]
    private GameObject _chestGlow;

    [SerializeField]
    private GameObject _levelCompleteVfx;

    [SerializeField]
    private LevelPanel _levelPanel;


    /// <summary>
    /// Static, so it is shared by all instances. This class only clears it: after hiding, and for
    /// popups after each prize lands.
    /// </summary>
    public static bool _blocking = false;

    #endregion

    #region private and protected fields

    /// <summary>
    /// Starts at the static prize count from InitCommon and drops by one when the tier has no
    /// pinata points.
    /// </summary>
    private int _numPrizes = 0;
    /// <summary>
    /// The 1-based number of the prize being revealed, so UpdateBadge shows _numPrizes - _numOpened
    /// as the remaining count.
    /// </summary>
    private int _numOpened = 0;

    private int _starIndex = 0;

    /// <summary>
    /// Loop positions in ShowPrizesCor at which each prize type is revealed; ShowQuestReward fixes
    /// them to 0, 1 and 2, so coins come first, then gems, then pinata.
    /// </summary>
    private int _coinPrizeIndex = 0;
    private int _gemPrizeIndex = 0;
    private int _pinataPrizeIndex = 0;

    /// <summary>
    /// Returned by CanHide. InitCommon sets it false and StartNewQuest sets it true, so the window
    /// cannot be hidden during the reward.
    /// </summary>
    private bool _canHide = false;
    private Quest _quest;
    /// <summary>
    /// One empty RectTransform per prize under _prizeRoot, built by CreatePrizeRoots; prize i jumps
    /// to _prizeRoots[i].
    /// </summary>
    private List<Transform> _prizeRoots;
    private State _state;
    /// <summary>
    /// True for the compact variant placed near the quest bar. It adds no black layer or music
    /// filter, and ShowPrizesCor goes straight to the next quest instead of waiting for a tap.
    /// </summary>
    private bool _isPopup = false;

    #endregion


    #region Public Methods

    /// <summary>
    /// _starIndex must be set before InitCommon, because InitCommon picks the chest by it.
    /// ShowPrizes is only called from AnimatorOnEvent, so prizes are revealed only when the
    /// animator raises ShowPrize.
    /// </summary>
    public void ShowQuestReward(Quest quest, bool popup)
    {
        _quest = quest;
        _isPopup = popup;

        if (_questDescription != null) {
            _questDescription.text = quest.GetInstructionsText(false);
        }

        _starIndex = quest._starIndex;
        FC.Debug.Log("QuestRewardScreen: completing quest: " + _quest);

        // Lock-in prizes.
        _coinPrizeIndex = 0;
        _gemPrizeIndex = 1;
        _pinataPrizeIndex = 2;

        // Three static prizes: coins, gems and pinata. ShowPrizesCor may reduce this to two.
        InitCommon(3);

        if(_animator != null)
        {
            _state = State.AnimatingIntro;
            // AnimatorOnEvent maps the animator's named events to the level panel, the prize
            // reveal and the sound effects.
            _animator.OnEvent += AnimatorOnEvent;
            
            QuestBar.instance.PlayLevelCompleteFX();
            _animator.Play();
        }
    }
    
    /// <summary>
    /// The full-screen version dims the background and filters the music. The popup version places
    /// itself at a fixed offset of (-460, -360) from the quest bar. Both hide the three prizes and
    /// the unlock root, show the tier's chest closed and refresh the badge. For example, with 3
    /// prizes and _numOpened at 0 the badge reads 3.
    /// </summary>
    private void InitCommon(int staticPrizes)
    {
        if(!_isPopup)
        { 
            UiManager.instance.AddBlackLayer(UiManager.BlackLayer.Style.Textured, 0.2f, 1.7f, 1f);
            AudioPlayer.instance.FadeMusicWithLowPassFiler();
        }
        else
        {
            transform.position = (QuestBar.instance.transform.position - new Vector3(460, 360, 0));
        }
        

        // Reset here, before ShowPrizesCor can decrement it for a tier with no pinata points.
        _numPrizes = staticPrizes;

        _coinPrize.gameObject.SetActive(false);
        _gemPrize.gameObject.SetActive(false);
        _pinataPrize.gameObject.SetActive(false);

        if(_unlockTierRoot != null)
        {
            _unlockTierRoot.gameObject.SetActive(false);
        }

        // Show the corresponding chest.
        _chestRoots[_starIndex].SetActive(true);
        SetChest(ChestState.Closed);
        
        UpdateBadge();
        _canHide = false;
    }

    /// <summary>
    /// Event names not listed here are ignored.
    /// </summary>
    private void AnimatorOnEvent(string eventName)
    {
        switch(eventName)
        {
            case "LevelBar":
                // Runs as a coroutine on this window, so it stops if the window is disabled.
                StartCoroutine(AnimateLevelPanel());
                
                break;

            case "ShowPrize":
                ShowPrizes(0);
                break;
                
            case "MoveDown":
                AudioPlayer.instance.PlaySoundEffect(_meterMoveDownSound, 0, 1);
                break;
                
            case "QuestComplete":
                AudioPlayer.instance.PlaySoundEffect(_questCompleteSound, 0, 1);
                break;
            
            default:
                break;
        }
    }

    #endregion


    #region Protected Methods

    /// <summary>
    /// False until StartNewQuest runs, so hide requests during the reveal are refused.
    /// </summary>
    protected override bool CanHide()
    {
        return _canHide;
    }

    /// <summary>
    /// The full-screen black layer added by InitCommon is removed 0.25 s after the hide.
    /// </summary>
    protected override void OnAfterHide()
    {
        _blocking = false;
        
        if(!_isPopup)
            HelperMethods.CallAfterDelay(() => UiManager.instance.RemoveBlackLayer(0.4f, 0.0f), 0.25f, false);
    }

    #endregion


    #region Private Methods


    /// <summary>
    /// Tap handler on the chest; what it does depends on _state.
    /// </summary>
    public void OnChestClicked(Button button)
    {
        switch (_state)
        {
            case State.AnimatingIntro:
                //> Ignore user interaction
                break;
                
            case State.Animating:
                // TrySkip always returns false, so taps during the reveal have no effect.
                TrySkip();
                break;
            
            case State.Idle:
                break;
                
            case State.WaitingForInput:
                // Only the full-screen path sets WaitingForInput, at the end of ShowPrizesCor.
                StartNewQuest();
                break;
        }
    }

    private void ShowPrizes(float delay)
    {
        StartCoroutine(ShowPrizesCor(delay));
    }

    /// <summary>
    /// Sets Animating for the whole reveal, so chest taps go to TrySkip until it ends. Button
    /// blocks cover the setup delay and the reveal.
    /// </summary>
    private IEnumerator ShowPrizesCor(float delay)
    {
        _state = State.Animating;
        AddButtonBlock("Quest Reward Setup");

        yield return new WaitForSeconds(delay);
        HideTitles();

        RemoveButtonBlock("Setup Complete");
        AddButtonBlock("Opening Prize");

        // Split the credits up between the remaining prizes.
        var pinataPoints = QuestManager.instance.GetChestInfo(_starIndex)._pinataPoints;

        //> Check for pinataPoint == 0 skip the animation
        if (pinataPoints <= 0)
        {
            // With no pinata points, the last prize is dropped before the slots are built and the
            // layout is narrowed by 270 units. For example, 3 becomes 2, so the loop reaches only
            // index 0 (coins) and index 1 (gems).
            _numPrizes--;
            var prizeRectTransform = _prizeRoot.GetComponent<RectTransform>();
            prizeRectTransform.sizeDelta -= new Vector2(270.0f, 0.0f);
        }

        // Must run after the possible decrement so that the slot count matches _numPrizes.
        CreatePrizeRoots();
        SetChest(ChestState.Collecting);
        
        yield return new WaitForSeconds(0.5f);
        AudioPlayer.instance.PlaySoundEffect(_chestOpenSound, 0, 1);

        double coinSource = 0.0;
        double gemSource = 0.0;

        for(var i = 0; i < _numPrizes; i++)
        {
            // Set before the jump starts, so UpdateBadge, run OnStart, already excludes this
            // prize. With 3 prizes, i = 0 shows 2, and the last prize shows 0 and hides the badge.
            _numOpened = i + 1;
            
            Transform prizeT = null;

            // Show the coin prize.
            if(i == _coinPrizeIndex)
            {
                coinSource = _quest.GetCoinWinnings();

                _coinText.text = coinSource.ToString("N0");
                _coinPrize.gameObject.SetActive(true);
                // Coins are credited as soon as the prize is revealed, not on a later tap.
                CreditBalance.instanceTotalCredits.AddCredits(coinSource, false, false, 
                    CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0);
                prizeT = _coinPrize;
            }

            // Show the gem prize.
            else if(i == _gemPrizeIndex)
            {
                gemSource = QuestManager.instance.GetChestInfo(_starIndex)._gemReward;

                _gemText.text = gemSource.ToString("N0");
                _gemPrize.gameObject.SetActive(true);
                CreditBalance.instanceGems.AddCredits(gemSource, false, false, 
                    CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0);
                prizeT = _gemPrize;
            }

            // Show the pinata prize.
            else if(i == _pinataPrizeIndex)
            {
                // Tier 0 never shows the pinata, even when the chest has points. The continue
                // skips both the jump and the per-prize wait for this index.
                bool giveCandy = _quest._starIndex > 0;
                if(giveCandy)
                {
                    _pinataText.text = pinataPoints.ToString("N0");
                    _pinataPrize.gameObject.SetActive(true);
                    prizeT = _pinataPrize;
                }
                else
                {
                    continue;
                }
            }

            // Each prize starts at _prizeStart, jumps once (height 50, 0.5 s) to its slot, then
            // pulses to 1.1 scale and back.
            prizeT.position = _prizeStart.transform.position;
            var tween = prizeT
                        .DOJump(_prizeRoots[i].position, 50, 1, 0.5f)
                        .OnStart(UpdateBadge)
                        .OnComplete(() => { _tweens.Add(prizeT.DOScale(1.1f, 0.1f).SetLoops(2, LoopType.Yoyo)); });

            _tweens.Add(tween);
            AudioPlayer.instance.PlaySoundEffect(_prizePopSound, 0, 1);

            // Delay between prizes if there are more. Otherwise wait for the last one to finish animating.
            if(i != _numPrizes - 1)
            {
                yield return new WaitForSeconds(0.2f);
            }
            else
            {
                yield return tween.WaitForCompletion();
            }
            // For popups, _blocking is cleared after each prize.
            if(_isPopup)
                _blocking = false;
        }

        // coinSource and gemSource stay 0 if their prize index was not reached; the ulong cast
        // drops any fraction.
        TrackingEvent evt = new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.level_up)
        {
            level = _quest._level,
            coin_source = (ulong)coinSource,
            gem_source = (ulong)gemSource,

            sub3 = _quest.GetDifficultyText(),
            sub4 = _quest._type.ToString(),
            sub5 = _quest._displayName
        };

        TrackingEngine.UploadEvent(evt, true);
            
        // Tells the exp model the persisted xp level once the prizes are granted.
        ExpManager.instance._model.OnLevelIncreased((int)DataPersister.instance._data.xpLevel);

        RemoveButtonBlock("Opening Prize");
        _tapToContinue.SetActive(true);

        if(UILobbyMap.instance != null)
        {
            UILobbyMap.instance.UpdatePosition();
        }
        
        // The popup path stops the animator, detaches _root while keeping its world position,
        // makes the popup destroy itself after 10 s, and starts the next quest without waiting for
        // input.
        if(_isPopup)
        {
            //>Stop Animation after quest end
            if(_animator != null)
                _animator.Stop();

            //>Detach Window to show quest begin immediately
            //Window will destroy itself by timeout
            Vector3 newPosition = _root.position;
            _root.SetParent(null, true);
            _root.position = newPosition;
            if (_popup != null)
            {
                _popup.gameObject.SetActive(true);
                _popup.SetAutoDestroy(10.0f);
            }
            StartNewQuest();
        }
        else
        {
            _state = State.WaitingForInput;
        }
    }

    /// <summary>
    /// Returns false in every case, and OnChestClicked ignores the result.
    /// </summary>
    private bool TrySkip()
    {
        //It's too dangerous to skip screen, when rewards in the prize boxes
        //We have no rollback for coins and gems, so skipping is disabled.
        bool skip = false;

        return skip;
    }

    /// <summary>
    /// Swaps the current tier between its closed and collecting objects. The glow is only switched
    /// on here.
    /// </summary>
    private void SetChest(ChestState chestState)
    {
        switch(chestState)
        {
            case ChestState.Closed:
                _collectingChests[_starIndex].SetActive(false);
                _closedChests[_starIndex].SetActive(true);
                break;
            case ChestState.Collecting:
                _collectingChests[_starIndex].SetActive(true);
                _closedChests[_starIndex].SetActive(false);
                _chestGlow.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// For example, _numPrizes 2 and _numOpened 2 give 0, and the badge collapses vertically over
    /// 0.3 s. A negative count also collapses it.
    /// </summary>
    private void UpdateBadge()
    {
        int prizesLeft = _numPrizes - _numOpened;

        _prizeText.text = prizesLeft.ToString();
        
        if(0 >= prizesLeft)
        {
            //Hide prize notify badge
            _tweens.Add(_prizeNotifRoot.transform.DOScaleY(0.0f, 0.3f));
        }
    }

    public void HideUnlockPopup(bool changeLevel)
    {
        _unlockTierRoot.gameObject.SetActive(false);
    }

    /**
     *Play sequence of animations, when level reward panel appeared
     **/
    private IEnumerator AnimateLevelPanel()
    {
        // The root moves to the fixed world point (512, 362) while scaling in with overshoot.
        // After a 0.5 s pause, the level and the bar slide to x = 503 and the bar shrinks to zero
        // width, then the level VFX is enabled.
        _levelPanel._levelText.text = _quest._level.ToString();
        FCUtils.SafeSetStatus(_levelPanel._root, true);

        //> Move LevelText from center to the right
        _tweens.Add(_levelPanel._root.DOMove(new Vector3(512.0f, 362.0f, 0), 0.6f)
            .SetEase(Ease.InQuad));
        
        // From() makes the tween start at 0.3 scale and end at the current scale.
        var tween = _levelPanel._root.DOScale(0.3f, 0.6f)
                    .From()
                    .SetEase(Ease.OutBack);
        _tweens.Add(tween);

        //> Play first sequence
        yield return tween.WaitForCompletion();
        // Only the awaited tweens are removed from _tweens; the move tweens stay listed.
        _tweens.Remove(tween);

        //> Wait for a while
        yield return new WaitForSeconds(0.5f);

        //> Move LevelText and xp bar to the left
        _tweens.Add(_levelPanel._progressBar.DOMoveX(503.0f, 0.3f));
        _tweens.Add(_levelPanel._level.DOMoveX(503.0f, 0.3f));

        AudioPlayer.instance.PlaySoundEffect(_questCompleteSound, 0, 1);
        
        //> Sweep bar out of screen
        var scaleTween = _levelPanel._progressBar.DOScaleX(0.0f, 0.3f)
                         .SetEase(Ease.Linear);
        _tweens.Add(scaleTween);
        
        yield return scaleTween.WaitForCompletion();
        _tweens.Remove(scaleTween);

        if (_levelCompleteVfx != null)
        {
            _levelCompleteVfx.SetActive(true);
        }
    }

    /// <summary>
    /// When scatter flow is active or no quest is set, the next-quest step is skipped, but the
    /// window is still made hideable and hidden. The popup path starts the next quest directly.
    /// </summary>
    public void StartNewQuest()
    {
        if (!QuestManager.instance._scatterFlow && _quest != null)
        {
            var qm = QuestManager.instance;
            var machineId = SlotMachine.instance._themeId;
            var oldLevel = _quest._level;
            var oldUp = false;
            // The next quest is looked up by the machine's theme id and the finished quest's
            // level.
            var nextQuest = qm.GetQuest(machineId, oldLevel);
            FC.Debug.Log("QuestRewardScreen - next quest: " + (nextQuest._type == Quest.Type.None ? "None" : nextQuest.ToString()));

            // Applies only to the full-screen version when a real next quest exists: not None and
            // not FreeMaxBet.
            if (!_isPopup && nextQuest._type != Quest.Type.None && nextQuest._type != Quest.Type.FreeMaxBet)
            {
                AudioPlayer.instance.PlaySoundEffect(_nextQuestSound, 0, 1);
                var footprint = GameSettings.instance._footprint;
                _questComplete.gameObject.SetActive(false);
                
                if (qm.ShouldShowOverviewScreen(nextQuest))
                {
                    // When the overview is queued, the quest is passed to its Init and is not
                    // started here.
                    oldUp = true;
                    WindowManager.instance
                        .TryShowWindow(footprint.questOverviewScreen, w =>
                        {
                            var overviewScreen = w as QuestOverviewScreen;
                            overviewScreen.Init(nextQuest, true);
                        }, BusyBehaviour.Queue);
                }
            }

            if (!oldUp)
            {
                qm.StartNewQuest(nextQuest);
            }
        }

        _transitionOut = TransitionType.none;
        // Set before TryHide so that the CanHide check passes.
        _canHide = true;
        
        if(!_isPopup)
            AudioPlayer.instance.RemoveMusicLowPassFilter();

        TryHide(true);
    }

    /// <summary>
    /// Builds a fresh list each time. The empty objects named prize0, prize1 and so on are parented
    /// under _prizeRoot without keeping world position, so they take its layout.
    /// </summary>
    void CreatePrizeRoots()
    {
        _prizeRoots = new List<Transform>();
        for(int i = 0; i < _numPrizes; i++)
        {
            GameObject go = new GameObject("prize" + i, typeof(RectTransform));
            go.transform.SetParent(_prizeRoot, false);
            _prizeRoots.Add(go.transform);
        }
    }

    /// <summary>
    /// Collapses the title and description vertically over 0.15 s when the reveal starts.
    /// </summary>
    private void HideTitles()
    {
        _tweens.Add(_title.DOScaleY(0.0f, 0.15f));
        _tweens.Add(_description.DOScaleY(0.0f, 0.15f));
    }
    
    #endregion
}
