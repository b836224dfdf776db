/*
 * Shows the current quest's progress bar and a sliding banner whose text comes from the bet bonus
 * or a double-XP buff. Start hides the bar and waits in WaitForLoaded for tuning data, measures
 * the bar's full width, then registers for quest start, lobby show, buff updates and slot machine
 * load. OnQuestStart adds the per-quest handlers for update, end and bet change, and OnQuestEnd
 * removes them again. UpdateProgress tweens the fill between _minFillWidth and _maxFill, and
 * _maxFill is re-read whenever layout may change. SetSliderVisible and HandleDoubleXp share
 * _sliderShowing and _doubleXpActive, and the banner cannot be hidden through SetSliderVisible
 * while double XP is on.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class QuestBar : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it is unset until this component has started.
    /// </summary>
    public static QuestBar instance;

    public GameObject _root;
    public RectTransform _normalBg;
    public RectTransform _progressBarFill;
    public RectTransform _progressBarFillSizeRef;
    public ParticleSystem _progressBarFillFX;
    public ParticleSystem _progressBarFillFXTip;
    public Transform _progressBarFillFxScale;
    public TextBoxProxy _description;
    public GameObject _disabledOverlay;
    public TextBoxProxy _disabledDescription;
    public TextBoxProxy _levelText;
    /// <summary>
    /// Fill width at zero progress; the bar never shrinks below it.
    /// </summary>
    public float _minFillWidth;
    public TextBoxProxy _debugText;
    [SerializeField]
    private Transform _levelCompletePrefab;
    [SerializeField]
    private Transform _betUpVfxPrefab;
    [SerializeField]
    private Transform _betUpVfxBigPrefab;
    [SerializeField]
    private Transform _betDownVfxPrefab;
    [SerializeField]
    private Transform _betDownVfxBigPrefab;

    public RectTransform _bonusPercentRoot;
    public TextBoxProxy _bonusPercentText;
    public RectTransform _doubleXpRoot;

    /// <summary>
    /// Fill width at full progress, read from the reference rect each time layout may have changed.
    /// </summary>
    private float _maxFill;
    private Quest _currentQuest;

    /// <summary>
    /// Banner Y position when hidden; 0 is the shown position.
    /// </summary>
    private float _bonusSlideStartY;
    /// <summary>
    /// Bonus progress level index last seen, compared by the bet effects to pick the big variant.
    /// </summary>
    private int _previousBonusLevel;
    /// <summary>
    /// Last spawned bet-up effect; only while this is null does a new one get activated by hand.
    /// </summary>
    private Transform _betUpVfx;
    private double _bonusPercent;
    /// <summary>
    /// Set on disable so the next enable forces a canvas layout pass first.
    /// </summary>
    private bool _wasDisabled;
    private bool _sliderShowing;

    /// <summary>
    /// Pending auto-hide timer; at most one runs, because each show or hide stops the old one.
    /// </summary>
    private Coroutine _autoHideCor;
    private bool _doubleXpActive;

    /// <summary>
    /// Spawns a copy of the template as its sibling, at the template's local position, and leaves
    /// the template itself untouched.
    /// </summary>
    public void PlayLevelCompleteFX()
    {
        var go = Instantiate(_levelCompletePrefab);
        go.gameObject.SetActive(true);
        go.SetParent(_levelCompletePrefab.parent, true);
        go.localPosition = _levelCompletePrefab.localPosition;

        // the prefab may be a different size, so match the sizes
        var fromRect = _levelCompletePrefab as RectTransform;
        if(fromRect != null)
        {
            var toRect = go as RectTransform;
            if(toRect != null)
            {
                toRect.sizeDelta = fromRect.sizeDelta;
            }
        }
    }

    void OnDisable()
    {
        _wasDisabled = true;
        // Only subscribes when letterboxing is enabled, matching the unsubscribe in OnDisable.
        if (LetterboxWidescreen.IsEnabled)
        {
            LetterboxWidescreen._instance._afterChangeState -= OnLetterboxEnable;
        }
    }
    void OnEnable()
    {
        if (_wasDisabled)
        {
            Canvas.ForceUpdateCanvases();
        }

        if (LetterboxWidescreen.IsEnabled)
        {
            LetterboxWidescreen._instance._afterChangeState += OnLetterboxEnable;
        }
    }

    void OnLetterboxEnable(bool state)
    {
        // Toggling letterboxing changes the reference width, so it is re-measured before the bar
        // is redrawn.
        _maxFill = _progressBarFillSizeRef.rect.width;
        if (_currentQuest != null)
        {
            UpdateProgress(_currentQuest);
        }
    }

    /// <summary>
    /// Skipped when the round9 flag is set, the banner is hidden, or there is no real quest.
    /// </summary>
    public void PlayBetUpFx()
    {
        if (QuestManager.instance._round9)
            return;

        if (!_sliderShowing)
            return;

        if (_currentQuest == null || _currentQuest._type == Quest.Type.None)
            return;

        // The big variant plays when the bonus level index rose since the last record; e.g.
        // previous 1 and now 2 gives the big effect, while 2 and 2 gives the small one.
        var prefab = QuestManager.instance._bonusProgressLevelIndex > _previousBonusLevel ? _betUpVfxBigPrefab
            : _betUpVfxPrefab;

        _previousBonusLevel = QuestManager.instance._bonusProgressLevelIndex;

        // Spawned at the template's world pose, then reparented keeping that world position, with
        // the template's local scale copied over.
        var go = Instantiate(prefab, prefab.position, prefab.rotation);
        go.gameObject.SetActive(true);
        go.SetParent(prefab.parent, true);
        go.localScale = prefab.localScale;

        // sometimes the vfx doesn't play
        if (_betUpVfx == null)
        {
            // Only done when no earlier effect exists or it has been destroyed, since Unity
            // compares destroyed objects equal to null.
            var auto = go.GetComponent<DelayedActivation>();
            if (auto != null)
            {
                auto.Activate();
            }
        }
        _betUpVfx = go;
    }
    public void PlayBetDownFx()
    {
        if (QuestManager.instance._round9)
            return;

        if (!_sliderShowing)
            return;

        if (_currentQuest == null || _currentQuest._type == Quest.Type.None)
            return;

        // Mirrors PlayBetUpFx: the big variant plays when the bonus level index dropped since the
        // last record.
        var prefab = QuestManager.instance._bonusProgressLevelIndex < _previousBonusLevel ? _betDownVfxBigPrefab
            : _betDownVfxPrefab;

        _previousBonusLevel = QuestManager.instance._bonusProgressLevelIndex;

        var go = Instantiate(prefab, prefab.position, prefab.rotation);
        go.gameObject.SetActive(true);
        go.SetParent(prefab.parent, true);
        go.localScale = prefab.localScale;
    }

    // Use this for initialization
    void Start()
    {
        instance = this;
        // The bar stays hidden until OnQuestStart decides whether to show it.
        _root.SetActive(false);
        StartCoroutine(WaitForLoaded());
    }

    IEnumerator WaitForLoaded()
    {
        while (TuningDataManager._data == null)
            yield return null;

        // The extra frame lets layout run before the reference width is read below.
        yield return null;

        _maxFill = _progressBarFillSizeRef.rect.width;
        // The banner starts parked at its hidden position.
        _bonusSlideStartY = 60f;
        _bonusPercentRoot.anchoredPosition = new Vector2(_bonusPercentRoot.anchoredPosition.x, _bonusSlideStartY);

        _previousBonusLevel = -1;
        // Only quest start is hooked here; the other quest events are hooked per quest in
        // OnQuestStart.
        QuestManager.instance.AddStartCallback(OnQuestStart);

        OptionsScreenDebugButtons.AddAdminUiStatusCallback(SetAdminUiActive);
        UiManager.instance._onLobbyShow += OnLobbyShow;

        PromoAction.OnPassiveActionsUpdated += HandleDoubleXp;

        SlotMachine.instance.OnLoad += OnSlotMachineLoad;
    }

    /// <summary>
    /// Per-quest handlers may already be gone after OnQuestEnd; removing an absent delegate does
    /// nothing.
    /// </summary>
    private void OnDestroy()
    {
        QuestManager.instance.OnQuestStart -= OnQuestStart;
        QuestManager.instance.OnQuestUpdate -= UpdateProgress;
        QuestManager.instance.OnQuestEnd -= OnQuestEnd;
        SlotMachine.instance.OnBetAmountChange -= OnBetAmountChange;
        OptionsScreenDebugButtons.RemoveAdminUiStatusCallback(SetAdminUiActive);
        UiManager.instance._onLobbyShow -= OnLobbyShow;
        PromoAction.OnPassiveActionsUpdated -= HandleDoubleXp;
        SlotMachine.instance.OnLoad -= OnSlotMachineLoad;
    }

    void OnQuestEnd(Quest quest)
    {
        // Dropping the handlers here keeps the next OnQuestStart from subscribing them twice.
        _currentQuest = null;

        QuestManager.instance.OnQuestUpdate -= UpdateProgress;
        QuestManager.instance.OnQuestEnd -= OnQuestEnd;
        SlotMachine.instance.OnBetAmountChange -= OnBetAmountChange;

        if (!_doubleXpActive)
            _bonusPercentRoot.DOAnchorPosY(_bonusSlideStartY, 0.5f);
    }

    void OnQuestStart(Quest quest)
    {
        // A None-type quest means there is nothing to track, so the whole bar is hidden.
        if (quest._type == Quest.Type.None)
        {
            _root.SetActive(false);
            return;
        }

        // Outside the slot machine the bar shows only when no scatter flow is running.
        _root.SetActive(UiManager.instance.InSlotMachine || !QuestManager.instance._scatterFlow);
        _currentQuest = quest;


        _disabledDescription.text = $"Bet {HelperMethods.ConvertToShortNumberNotation(_currentQuest.GetBetAmount(), true)} or higher to continue";
        _levelText.text = _currentQuest._level.ToString("N0");

        _previousBonusLevel = QuestManager.instance._bonusProgressLevelIndex;

        QuestManager.instance.OnQuestUpdate += UpdateProgress;
        QuestManager.instance.OnQuestEnd += OnQuestEnd;
        SlotMachine.instance.OnBetAmountChange += OnBetAmountChange;

        UpdateProgress(_currentQuest);
        HandleDoubleXp();

        // Applies the current bet at once, so the enabled look and banner are right before any bet
        // change.
        OnBetAmountChange(SlotMachine.instance._model._currentBetAmount);
        if (!SlotMachine.instance.isActiveAndEnabled)
        {
            // Outside an active slot machine the normal look is forced, whatever the bet check
            // gave.
            SetEnabled(true);
        }
    }

    void OnLobbyShow()
    {
        // The scatter flow hides the bar in the lobby, mirroring the check in OnQuestStart.
        if (QuestManager.instance._scatterFlow)
        {
            _root.SetActive(false);
        }

        HandleDoubleXp();

        _maxFill = _progressBarFillSizeRef.rect.width;
        if (_currentQuest != null)
        {
            UpdateProgress(_currentQuest);
        }
    }

    void OnSlotMachineLoad(SlotMachineThemeConfig config)
    {
        // A newly loaded machine may resize the bar, so the width is re-measured and the bar
        // redrawn.
        _maxFill = _progressBarFillSizeRef.rect.width;
        if (_currentQuest != null)
        {
            UpdateProgress(_currentQuest);
        }
    }

    void SetAdminUiActive(bool active)
    {
    }

    public void OpenOverviewWindow()
    {
        if (!UiManager.instance.InSlotMachine)
        {
            return;
        }

        if(SlotMachine.instance.IsSpinningOrEndOfSpin)
        {
            // A running spin is handed to SpinReels(true) before the overview is considered.
            SlotMachine.instance.SpinReels(true);
        }

        // The method passes itself; when UiManager returns true the click counts as cached and
        // nothing more happens now.
        if (UiManager.instance.CacheSlotMachineButtonClick(OpenOverviewWindow))
        {
            FC.Debug.Log("Cached button click, quest overview window");
            return;
        }

        Quest quest = QuestManager.instance.GetCurrentQuest();
        // The overview opens only for a real quest that is not yet complete.
        if (quest._type != Quest.Type.None && !quest.IsComplete())
        {
            QuestManager.instance.ShowQuestOverview();
        }
    }

    private void UpdateProgress(Quest quest)
    {
        // current progress
        float progress = (float)quest.GetProgressPercent(true);
        // Linear map from progress to width; e.g. _minFillWidth 20, _maxFill 220 and progress 0.5
        // give 20 + 0.5 × 200 = 120.
        float newFill = _minFillWidth + (progress * (_maxFill - _minFillWidth));

        // update progress bar
        Vector2 newProgress = new Vector2(newFill, _progressBarFill.sizeDelta.y);
        // Particles play only when the bar grows, not when it shrinks or stays about the same.
        bool animateFX = !Mathf.Approximately(newProgress.x, _progressBarFill.sizeDelta.x) && newProgress.x > _progressBarFill.sizeDelta.x;

        _progressBarFill.DOSizeDelta(newProgress, 0.25f)
            .OnStart(() =>
            {
                if (_progressBarFillFxScale != null)
                {
                    // Stretches the effect along x by the progress fraction so it spans the filled
                    // part.
                    _progressBarFillFxScale.localScale = new Vector3(progress, 1, 1);
                }

                if (animateFX)
                {
                    if (_progressBarFillFX != null)
                    {
                        _progressBarFillFX.Play(true);
                    }

                    if (_progressBarFillFXTip != null)
                    {
                        _progressBarFillFXTip.Play(true);
                    }
                }
            })
            .OnComplete(() =>
            {
                if (animateFX)
                {
                    if (_progressBarFillFX != null)
                    {
                        _progressBarFillFX.Stop(true);
                    }
                    if (_progressBarFillFXTip != null)
                    {
                        _progressBarFillFXTip.Stop(true);
                    }
                }
            })
            .SetEase(Ease.InOutQuad);

        // current progress
        string newDescription = string.Empty;
        // The text uses GetProgressPercent(false) as a fraction; e.g. 0.4567 becomes "45.67%".
        double progressPercent = quest.GetProgressPercent(false);

        newDescription = $"{progressPercent * 100:N2}%";

        _description.text = newDescription;

        // Outside the slot machine the banner slides away unless double XP keeps it up.
        if (!_doubleXpActive && !UiManager.instance.InSlotMachine)
        {
            _bonusPercentRoot.DOAnchorPosY(_bonusSlideStartY, 0.5f);
        }

        if (OptionsScreenDebugButtons._showAdminUI)
        {
            _debugText.text = quest.GetDebugText();
        }
    }

    void OnBetAmountChange(double d)
    {
        if (_currentQuest != null)
        {
            bool valid = _currentQuest.IsValidBet(d);
            SetEnabled(valid);

            if (UiManager.instance.InSlotMachine)
            {
                // The bonus is read as a multiplier; e.g. 1.25 gives 25 and the text "+25% Quest
                // Progress!".
                _bonusPercent = (QuestManager.instance.GetBonusPercent() - 1) * 100;
                // The banner shows only when the bet qualifies and there is a positive bonus.
                SetSliderVisible(valid && _bonusPercent > 0);

                if (valid)
                {
                    _bonusPercentText.text = $"+{_bonusPercent:N0}% Quest Progress!";

                    double progressPercent = _currentQuest.GetProgressPercent(false);
                    _description.text = $"{progressPercent * 100:N2}%";
                }

                // Runs last so the double-XP text can replace the bonus text when it applies.
                HandleDoubleXp();
            }
        }
    }

    void HandleDoubleXp()
    {
        // Double XP counts as active when the QuestExp buff modifier is above 1.
        bool doubleXp = PromoAction.GetPassiveBuffMod(PromoAction.GiftType.QuestExp) > 1;
        if (doubleXp != _doubleXpActive)
        {
            _doubleXpActive = doubleXp;
            if (_currentQuest != null)
            {
                UpdateProgress(_currentQuest);
            }
            // Runs after _doubleXpActive is updated, so turning double XP off is allowed to hide
            // the banner.
            SetSliderVisible(_doubleXpActive);
        }
        else if (!_doubleXpActive)
        {
            // Nothing to do when double XP is off and unchanged; a switch to off still falls
            // through to hide the double-XP root.
            return;
        }

        _doubleXpRoot.gameObject.SetActive(_doubleXpActive);
        // The double-XP line replaces the bet text only when there is no bet bonus or the player
        // is outside the slot machine.
        if (_bonusPercent == 0 || !UiManager.instance.InSlotMachine)
            _bonusPercentText.text = $"Double XP Active!";
    }

    IEnumerator AutoHideCor(float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);

        // Cleared before hiding so SetSliderVisible does not stop the coroutine that is running
        // it.
        _autoHideCor = null;
        SetSliderVisible(false);
    }

    /// <summary>
    /// Each show restarts a 10-second auto-hide timer; a hide cancels it.
    /// </summary>
    void SetSliderVisible(bool show)
    {
        if (!show && _doubleXpActive)
        {
            return;
        }

        _sliderShowing = show;
        _bonusPercentRoot.DOAnchorPosY(_sliderShowing ? 0 : _bonusSlideStartY, 0.5f);

        if (_autoHideCor != null)
        {
            StopCoroutine(_autoHideCor);
            _autoHideCor = null;
        }

        if (_sliderShowing)
        {
            _autoHideCor = StartCoroutine(AutoHideCor(10));
        }
    }

    void SetEnabled(bool enable)
    {
        // The normal description and background and the disabled overlay are always shown opposite
        // to each other.
        _description.gameObject.SetActive(enable);
        _normalBg.gameObject.SetActive(enable);
        _disabledOverlay.SetActive(!enable);
    }

    [ContextMenu("Show Slider")]
    void ShowSlider()
    {
        _bonusPercentRoot.DOAnchorPosY(_sliderShowing ? 0 : _bonusSlideStartY, 0.5f);

        _bonusPercentText.text = "test";
        _description.text = "test";
    }
}
