/*
 * Drives a strip under the lobby top bar for the daily card quest. Quest updates from the
 * challenge manager set the reward total and progress, and slide the bar in from an offset
 * position. Slot machine events hide it while free spins run and show it again afterwards if a
 * quest is still set. A tournament start clears the quest and hides the bar at once, and unloading
 * the slot machine UI destroys it. A toggleable tooltip scales up, shows the reset countdown and
 * spins left, refreshes every frame, and hides itself after a set wait.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class DailyCardEventBar : MonoBehaviour
{
    /// <summary>
    /// This placeholder in _spinsLeftText is replaced with the computed spin count.
    /// </summary>
    private const string SPINS_LEFT = "%NUMSPINS%";

    [Header("UI")]
    public TextBoxProxy _statusText;
    public TextBoxProxy _rewardText;
    /// <summary>
    /// Added to the resting position to give the off-screen point the bar slides from and back to.
    /// </summary>
    public Vector2 _offScreenPosOffset;
    public ProgressBarControl _progressBar;

    [Header("Tool tip")]
    public Transform _toolTipRoot;
    public TextBoxProxy _timerText;
    public TextBoxProxy _spinsLeft;
    public string _spinsLeftText;
    public float _toolTipShowTime;
    public float _toolTipWaitTime;

    private Quest _quest;
    private bool _showing = false;
    private RectTransform _rt;
    private Vector2 _originalPos;
    private bool _toolTipShowing;
    private float _toolTipHideTime;

    /// <summary>
    /// Assigned in Awake to the instance that woke most recently.
    /// </summary>
    public static DailyCardEventBar instance;

    private void Awake()
    {
        instance = this;
        // The bar starts inactive, and its resting anchored position is captured before it is
        // moved under the lobby top bar.
        this.gameObject.SetActive(false);
        _rt = GetComponent<RectTransform>();
        _originalPos = _rt.anchoredPosition;
        _rt.SetParent(LobbyTopBar.instance.transform);
        // Uses a near-zero scale rather than zero, the same scale HideToolTip shrinks back to, so
        // the first DOScale grows the tooltip from a point.
        _toolTipRoot.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        _toolTipRoot.gameObject.SetActive(false);

        // Each subscription here is removed again in OnDestroy.
        DailyChallengeManager.OnDailyCardQuestUpdated += OnDailyCardQuestUpdated;
        SlotMachine.instance.OnUnloadUi += OnUnloadSlotMachineUi;
        SlotMachine.instance.OnStartFreeSpins += OnFreeSpinStart;
        SlotMachine.instance.OnAfterFreeSpinsSummary += OnFreeSpinEnd;
        TournamentDataManager.instance.TournamentStarted += DisableBar;
    }

    private void OnDestroy()
    {
        DailyChallengeManager.OnDailyCardQuestUpdated -= OnDailyCardQuestUpdated;
        SlotMachine.instance.OnUnloadUi -= OnUnloadSlotMachineUi;
        SlotMachine.instance.OnStartFreeSpins -= OnFreeSpinStart;
        SlotMachine.instance.OnAfterFreeSpinsSummary -= OnFreeSpinEnd;
        TournamentDataManager.instance.TournamentStarted -= DisableBar;
    }

    private void Update()
    {
        if(_toolTipShowing)
        {
            UpdateToolTipText();
            if (Time.time > _toolTipHideTime)
                HideToolTip();
        }
    }

    private void OnFreeSpinStart(int freeSpins)
    {
        Hide(false);
    }

    private void OnFreeSpinEnd(double winnings)
    {
        if (_quest != null)
            Show();
    }

    private void DisableBar(Tournament tournament)
    {
        _quest = null;
        Hide(true);
    }

    private void OnUnloadSlotMachineUi(UiManagerSlotMachine ui)
    {
        Destroy(this.gameObject);
    }

    public void Show()
    {
        _showing = true;
        // Snaps to the off-screen position first, then tweens back to the resting position over
        // half a second.
        _rt.anchoredPosition = _originalPos + _offScreenPosOffset;

        _rt.DOAnchorPos(_originalPos, 0.5f);
        this.gameObject.SetActive(true);
    }

    private void Hide(bool immediate = false)
    {
        _showing = false;
        // Immediate hiding skips both the slide-out and the tooltip hide. Otherwise the object is
        // deactivated only when the slide finishes.
        if (immediate)
            this.gameObject.SetActive(false);
        else
        {
            HideToolTip();
            _rt.DOAnchorPos(_originalPos + _offScreenPosOffset, 0.5f).OnComplete(() =>
            {
                this.gameObject.SetActive(false);
            });
        }
    }

    private void OnDailyCardQuestUpdated(Quest quest)
    {
        // Updates during free spins are dropped, and OnFreeSpinEnd reshows the bar afterwards if a
        // quest is still set.
        if (SlotMachine.instance._inFreeSpinModeOrWonFreeSpins)
            return;

        if(_quest != quest)
        {
            _quest = quest;

            if (_quest == null)
            {
                Hide();
                return;
            }

            // _extraData is split into tiers on '|', and each tier is split on '-'. The reward
            // shown is the sum of the leading numbers, so "2-x|3-y" gives 2 + 3 = 5. A leading
            // part that is not an integer makes int.Parse throw.
            var tiers = _quest._extraData.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
            int multSum = 0;
            foreach (var tier in tiers)
            {
                var strvals = tier.Split('-');
                multSum += int.Parse(strvals[0]);
            }

            _rewardText.text = multSum.ToString();
        }
        else
        {
            // For the same quest only the progress is refreshed, and nothing happens when no quest
            // is set.
            if (_quest == null)
                return;
        }

        if (!_showing)
            Show();

        _progressBar.SetValue((float)_quest.GetProgressPercent(false));
        UpdateStatusText();
    }

    private void UpdateStatusText()
    {
        // GetProgressPercent returns a fraction, which is scaled here to a percentage with one
        // decimal, so 0.256 shows as "25.6%".
        _statusText.text = string.Format("{0:N1}%", _quest.GetProgressPercent(false) * 100);
    }

    #region Tool tip
    public void ShowToolTip()
    {
        // Works as a toggle: pressing again while the tooltip is showing hides it instead.
        if (_toolTipShowing)
        {
            HideToolTip();
            return;
        }
        
        UpdateToolTipText();

        _toolTipRoot.gameObject.SetActive(true);

        _toolTipRoot.DOScale(Vector3.one, _toolTipShowTime);
        _toolTipShowing = true;
        // Update hides the tooltip once Time.time passes this point.
        _toolTipHideTime = Time.time + _toolTipWaitTime;
    }

    public void HideToolTip()
    {
        if (!_toolTipShowing)
            return;

        _toolTipRoot.DOScale(new Vector3(0.001f, 0.001f, 0.001f), _toolTipShowTime).OnComplete(() =>
        {
            _toolTipRoot.gameObject.SetActive(false);
        });
        _toolTipShowing = false;
    }

    private void UpdateToolTipText()
    {
        //Left
        TimeSpan timeLeft = DailyChallengeManager.GetResetTimeLeft();
        // Hours and Minutes are components of the TimeSpan, so a reset 26 hours away shows "2h
        // 0m". A single space is shown once no time is left.
        _timerText.text = timeLeft.TotalSeconds > 0 ? string.Format("{0}h {1}m", timeLeft.Hours, timeLeft.Minutes) : " ";

        //Spins
        var spinsLeft = Math.Ceiling( (_quest._quantity - _quest._progress) / SlotMachine.instance._model._currentBetAmount);
        _spinsLeft.text = _spinsLeftText.Replace(SPINS_LEFT, spinsLeft.ToString("N0"));
    }
    #endregion
}
