/*
 * Runs the quest preview window. Init fills the level strip around the quest's level and starts
 * SetupForVariant, which picks the single-difficulty or multi-difficulty layout but waits until
 * _animStarted is set before activating it. That flag is set either by Init itself, when no
 * level-up animation plays, or through QuestOverviewScreenAnimHelper. The bet buttons both end in
 * OnCloseClick, which may fly the visible description text to the quest bar before hiding. The
 * previewed quest is started in OnAfterHide, once the window is gone, and the slot machine UI
 * stays faded out from OnBeforeShow until then.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class QuestOverviewScreen : WindowV2, IRequireSlotMachine, IRequireUiManager, IRequireQuestManager
{
    /// <summary>
    /// Pairs a level badge's root, which is switched on or off, with the text that shows its
    /// number.
    /// </summary>
    [System.Serializable]
    public class LevelButton
    {
        public Transform _root;
        public TextBoxProxy _level;
    }

    [SerializeField]
    private GenericAnimation _animator;
    [SerializeField]
    private CanvasGroup _levelsAlpha;
    [SerializeField]
    private LevelButton _prevPrevLevel;
    [SerializeField]
    private LevelButton _prevLevel;
    [SerializeField]
    private LevelButton _currLevel;
    [SerializeField]
    private LevelButton _nextLevel;
    [SerializeField]
    private QuestSelect _questSelect;
    [SerializeField]
    private QuestSelectBets _questSelectBets;
    [SerializeField]
    private GameObject _confirmPopupRoot;
    [SerializeField]
    private TextBoxProxy _confirmPopupText;
    [SerializeField]
    private TextBoxProxy _questDescription;
    [SerializeField]
    private GameObject _singleInfo;
    [SerializeField]
    private GameObject _multiRowChests;
    [SerializeField]
    private GameObject _multiRowBonusPercent;
    [SerializeField]
    private TextBoxProxy _questDescriptionMultiRow;

    [Header("Single Difficulty")]

    [SerializeField]
    private TextBoxProxy _title;
    [SerializeField]
    private TextBoxProxy _questDescription2;
    [SerializeField]
    private TextBoxProxy _minBet;
    [SerializeField]
    private GameObject _dividerImage;
    [SerializeField]
    private GameObject _betButtons;
    [SerializeField]
    private GameObject _overlayButton;
    [SerializeField]
    private Image _symbolImage;
    [SerializeField]
    private GameObject _freeMaxBetImage;

    /// <summary>
    /// Quest being previewed; it is handed to QuestManager.StartNewQuest when the window finishes
    /// hiding.
    /// </summary>
    private Quest _nextQuest;
    /// <summary>
    /// True when the window opened on level-up, which makes closing fly the description text first;
    /// KeepBetButton clears it to skip that.
    /// </summary>
    private bool _animated;
    private System.Action _onPopupConfirm;
    /// <summary>
    /// Set by OnCloseClick so that repeated clicks cannot start a second hide.
    /// </summary>
    private bool _closing;
    /// <summary>
    /// Chosen in SetupForVariant; it picks the bonus-percent layout and decides which text
    /// OnCloseClick animates.
    /// </summary>
    private bool _multiRow;
    /// <summary>
    /// Gate that the SetupForVariant coroutine polls each frame before revealing its layout.
    /// </summary>
    private bool _animStarted;

    public SlotMachine _slotMachine { get; set; }
    public QuestManager _questManager { get; set; }
    public UiManager _uiManager { get; set; }

    public void Init(Quest quest, bool onLevelUp)
    {
        _slotMachine = SlotMachine.instance;
        _questManager = QuestManager.instance;
        _uiManager = UiManager.instance;

        // Set boolean so animation controller can show appropriate UI
        _animator._animator.SetBool("SingleDifficulty", _questManager._singleDifficulty);

        _animated = onLevelUp;

        _nextQuest = quest;
        _currLevel._level.text = quest._level.ToString("N0");

        // handle level numbers
        if( quest._level == 1 )
        {
            // At level 1 there are no lower levels, so both lower badges are hidden; their texts
            // are still written below (0 and -1) but stay out of sight.
            FCUtils.SafeSetStatus( _prevLevel._root, false );
            FCUtils.SafeSetStatus( _prevPrevLevel._root, false );
        }

        if( quest._level == 2 )
        {
            FCUtils.SafeSetStatus( _prevPrevLevel._root, false );
        }

        // For quest level 5 this writes 6, 4 and 3; the N0 format adds group separators, so 1000
        // shows as 1,000 in cultures that use commas.
        _nextLevel._level.text = ( quest._level + 1 ).ToString("N0");
        _prevLevel._level.text = ( quest._level - 1 ).ToString("N0");
        _prevPrevLevel._level.text = ( quest._level - 2 ).ToString("N0");

        // Runs alongside the branch below and waits for AnimStarted before activating the chosen
        // layout.
        StartCoroutine(SetupForVariant(onLevelUp));

        if (_animated)
        {
            _animator.Play();
            UiManager.instance.AddBlackLayer(UiManager.BlackLayer.Style.Textured, 0f, 0f, 1f);
        }
        else
        {
            // With no intro animation, the Skip trigger jumps the animator ahead and the
            // neighbouring badges are hidden. AnimStarted is called directly so that
            // SetupForVariant does not wait forever.
            _animator._animator.enabled = true;
            FCUtils.SafeSetStatus(_nextLevel._root, false);
            FCUtils.SafeSetStatus(_prevLevel._root, false);
            FCUtils.SafeSetStatus(_prevPrevLevel._root, false);

            UiManager.instance.AddBlackLayer(UiManager.BlackLayer.Style.Textured, 0.2f, 0f, 1f);
            _animator._animator.SetTrigger("Skip");
            AnimStarted();
            // Fades the window's root canvas group in over 0.3 seconds, because no animation
            // reveals it on this path.
            _rootCg.DOFade(1f, 0.3f);

            if (_questManager._singleDifficulty)
            {
                _title.text = "CURRENT QUEST";
                _title.Size = 72f;
            }
        }        
    }

    /// <summary>
    /// Releases the wait in SetupForVariant. QuestOverviewScreenAnimHelper forwards here, and Init
    /// calls it on the non-animated path.
    /// </summary>
    public void AnimStarted()
    {
        _animStarted = true;
    }
    
    /// <summary>
    /// All three info groups start hidden, so only the group chosen below is shown.
    /// </summary>
    private IEnumerator SetupForVariant(bool onLevelUp)
    {
        _singleInfo.SetActive(false);
        _multiRowBonusPercent.SetActive(false);
        _multiRowChests.SetActive(false);

        if (_questManager._singleDifficulty)
        {
            _questDescription2.text = _nextQuest.GetInstructionsText(false);

            // Scatter flow has no bet requirement line, so both the text and its divider are
            // hidden.
            if (_questManager._scatterFlow)
            {
                _minBet.gameObject.SetActive(false);
                _dividerImage.SetActive(false);
            }
            else
            {
                _minBet.text = string.Format("Requires bets of {0} or higher", _nextQuest.GetMinBet().ConvertToShortNumberNotation(false));
            }

            // The player is under-bet when small bets are off and the current bet is below the
            // quest minimum, for example a bet of 500 against a minimum of 1,000. In that case the
            // increase/keep bet buttons replace the overlay button.
            bool underBet = !BetAmountManager._smallBetsEnabled && SlotMachine.instance._model._currentBetAmount < _nextQuest.GetMinBet();
            _betButtons.SetActive(underBet);
            _overlayButton.SetActive(!underBet);

            Sprite symbol = _nextQuest.GetSymbolSprite();
            // Without a symbol sprite, the symbol image keeps whatever active state it already
            // had.
            if(symbol != null)
            {
                _symbolImage.sprite = symbol;
                _symbolImage.gameObject.SetActive(true);
            }

            if(_nextQuest._type == Quest.Type.FreeMaxBet)
            {
                _freeMaxBetImage.SetActive(true);
            }

            // MaxBet quests always use the multi-row layout. Otherwise, unless bet upsell is off,
            // multi-row is used only when the bonus percent applies, more than one bonus level is
            // available and no bonus progress has been made yet. Outside this branch _multiRow
            // stays false.
            if (_questManager._round5Ian)
            {
                _questSelectBets.Init(_nextQuest, this);

                if( _nextQuest._type == Quest.Type.MaxBet )
                {
                    _multiRow = true;
                }
                else if (!BetAmountManager._noBetUpsell)
                {
                    _multiRow = _nextQuest.ShouldApplyBonusPercent() && _questManager.NumBonusLevelsAvailable(_nextQuest) > 1 && _questManager.GetBonusProgressLevelForQuest(_nextQuest) == 0;
                }

                // Overrides the SingleDifficulty value set in Init, so the animator shows the
                // single layout only when multi-row is not used.
                _animator._animator.SetBool("SingleDifficulty", !_multiRow);

                if( !_multiRow )
                {
                    _questDescription2.text = _nextQuest.GetInstructionsText(false);
                }
            }

            // Yielding a non-null value that is not a yield instruction waits one frame, so this
            // polls until the intro reports that it has started.
            while( !_animStarted )
            {
                yield return 1;
            }

            _singleInfo.SetActive(!_multiRow);
            _multiRowBonusPercent.SetActive(_multiRow);
        }
        else
        {
            while (!_animStarted)
            {
                yield return 1;
            }

            _multiRowChests.SetActive(true);
            _questSelect.Init(_nextQuest, this);
        }
    }

    /// <summary>
    /// Moves the bet to the quest's minimum and closes, keeping the fly-text animation if the
    /// window opened on level-up.
    /// </summary>
    public void IncreaseBetButton()
    {
        SlotMachine.instance.SetBetIndexByAmount(_nextQuest.GetMinBet());
        OnCloseClick();
    }

    public void KeepBetButton()
    {
        // Clearing _animated makes OnCloseClick hide at once without moving the description text.
        _animated = false;
        OnCloseClick();
    }

    /// <summary>
    /// Stores the action to run on confirm; a later call replaces it.
    /// </summary>
    public void ShowConfirmPopup(System.Action onConfirm)
    {
        _onPopupConfirm = onConfirm;
        _confirmPopupText.text = string.Format("You are playing on {0}.\nChanging difficulty resets current progress!", _nextQuest.GetDifficultyText());
        _confirmPopupRoot.SetActive(true);
    }
    public void HideConfirmPopup(bool confirm)
    {
        _confirmPopupRoot.SetActive(false);

        // The callback runs only on confirm and is then dropped. Cancelling leaves it stored until
        // the next ShowConfirmPopup replaces it.
        if (confirm && _onPopupConfirm != null)
        {
            _onPopupConfirm();
            _onPopupConfirm = null;
        }
    }

    #region WindowV2
    protected override void OnBeforeShow()
    {
        _slotMachine = SlotMachine.instance;
        // Hides the slot machine UI instantly (zero alpha over zero duration) while the overview
        // covers it.
        _slotMachine._uiManagerSlotMachine.SetUIAlpha(0f, 0f);
    }

    /// <summary>
    /// Runs after the hide finishes: it removes the black layer, starts the previewed quest and
    /// fades the slot UI back in over 0.5 seconds.
    /// </summary>
    protected override void OnAfterHide()
    {
        UiManager.instance.RemoveBlackLayer(0.4f, 0f);

        // activate quest after we're done
        _questManager.StartNewQuest( _nextQuest );

        _slotMachine._uiManagerSlotMachine.SetUIAlpha(1f, 0.5f);
    }
    #endregion

    public void OnCloseClick()
    {
        // Nothing in this class clears _closing, so each instance can close only once.
        if( _closing )
        {
            return;
        }

        _closing = true;

        if( _animated )
        {
            _closing = true;

            // transform text
            TweenCallback tcb = () =>
            {
                // Runs after the text flight: hides the window, then plays the quest bar's level
                // complete effect.
                TryHide( false );
                QuestBar.instance.PlayLevelCompleteFX();
            };

            Vector3 dest = QuestBar.instance._description.transform.position + new Vector3( 0f, 0f, 0f );
            // Animates the description that is actually visible: in single difficulty, the
            // multi-row text or the single text; otherwise, the chest-layout text.
            TextBoxProxy textProxyToMove = QuestManager.instance._singleDifficulty ? (_multiRow ? _questDescriptionMultiRow : _questDescription2) : _questDescription;
            // Moves the text to the quest bar over 0.5 s while shrinking it to half size with
            // InQuint. It then pops the text to 0.7 in 0.2 s and back to 0.5 in 0.1 s, so the
            // callback fires after 0.8 s in total.
            Sequence s = DOTween.Sequence().Append( textProxyToMove.transform.DOMove( dest, 0.5f ) ).
                    Insert( 0f, textProxyToMove.transform.DOScale( 0.5f, 0.5f ).SetEase( Ease.InQuint ) ).
                    Append( textProxyToMove.transform.DOScale( 0.7f, 0.2f ) ).
                    Append( textProxyToMove.transform.DOScale( 0.5f, 0.1f ) ).
                    OnComplete(tcb);
        }
        else
        {
            // Not animated, so the window hides straight away.
            TryHide( false );
        }
    }
}
