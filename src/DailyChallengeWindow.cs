/*
 * Lists the day's challenges in the _views entries, shows the reset countdown and the weekly
 * progress, and plays the reward sequence when an entry is collected. OnBeforeShow fills the views
 * and subscribes to the manager's reset, update and timer events, and OnBeforeHide removes those
 * same subscriptions. Collecting starts a coroutine that grants the reward through the manager and
 * slides in the coin and weekly-point texts, waiting at each for a tap or ten seconds. It then
 * spews coins and adds the weekly progress. If the window hides before the coin spew,
 * AwardCoinsIfClosingEarly credits the coins directly.
 */
using UnityEngine;

using System;
using System.Collections;
using DG.Tweening;
using TMPro;

/// <summary>
/// Shows the user's current challenge and each one's progress.
/// </summary>
public class DailyChallengeWindow : WindowV2
{
    public DailyChallengeView[] _views;
    public WeeklyChallengeView _weekly;

    public TextBoxProxy _timerText;
    public TextBoxProxy _timerStaticText;

    public GameObject _collectAllPrizeButton;
    public GameObject _closedChest;
    public GameObject _openedChest;
    public GameObject[] _claimedPrizeImages;

    public CanvasGroup _rewardArea;
    public RectTransform _rewardTitle;
    public TextBoxProxy _rewardCoins;
    public TextBoxProxy _rewardPts;

    public FCSoundClip _soundCollectRewardStart;
    public FCSoundClip _soundRewardSlide;
    public FCSoundClip _soundCoinSpew;

    private RectTransform _rt;

    private bool _busy;
    private bool _giveAward;
    /// <summary>
    /// _giveAward records whether the manager granted the reward. _hasGivenAward turns true once
    /// the coin spew starts. Together they decide whether closing early must still credit coins.
    /// </summary>
    private double _coinWinAmount;
    private bool _hasGivenAward;
    /// <summary>
    /// Set by OnRewardAreaTapped and reset before each wait loop, so a tap cuts a ten-second wait
    /// short.
    /// </summary>
    private bool _rewardAreaTapped;

    protected override void OnBeforeShow()
    {
        _rt = GetComponent<RectTransform>();
        _rewardArea.gameObject.SetActive(false);

        // Called directly once so the views are filled now, because the subscription below only
        // fires on later resets.
        OnChallengesReset();
        DailyChallengeManager.OnChallengesReset += OnChallengesReset;
        DailyChallengeManager.AddOnChallengesUpdatedCb(OnChallengesUpdated);
        DailyChallengeManager.OnTimerTick += OnTimerTick;
        LobbyTopBar.instance.SetCreditsCanvasSorting(GetComponent<Canvas>(), 0);

        // Fills the timer text right away instead of waiting for the first tick.
        OnTimerTick(DailyChallengeManager._timeLeft);
        _weekly.Init();

        if(DailyChallengeManager._currentQuest == null)
        {
            _timerStaticText.text = "More in:";
        }

        // Cleared on each show, so AwardCoinsIfClosingEarly acts only on a collection made during
        // this showing.
        _giveAward = false;
        _coinWinAmount = 0;
        _hasGivenAward = false;
    }

    private void OnTimerTick(TimeSpan ts)
    {
        // Math.Floor of TotalHours lets the hours go past 23. For example, 1 day 2:05:09 prints as
        // 26:05:09.
        _timerText.text = string.Format("{0:00}:{1:00}:{2:00}", Math.Floor(ts.TotalHours), ts.Minutes, ts.Seconds);
        _weekly.OnTimerTick(false);
    }

    private void OnChallengesUpdated()
    {
        Quest currentQuest = DailyChallengeManager._currentQuest;
        if(currentQuest == null)
        {
            return;
        }

        // Only the view whose quest type matches the current quest is refreshed, and the loop
        // stops at the first match.
        for(int i = 0, length = _views.Length; i < length; i++)
        {
            DailyChallengeView view = _views[i];
            if(currentQuest._type == view._questType)
            {
                view.Init(currentQuest);
                break;
            }
        }
    }

    private void OnRewardCollect(Quest q)
    {
        StartCoroutine(OnRewardCollectCor(q));
    }

    IEnumerator OnRewardCollectCor(Quest q)
    {        
        _giveAward = DailyChallengeManager.GiveRewardForQuest(q);
        if (_giveAward)
        {
            _coinWinAmount = q.GetCoinWinnings();           
            _hasGivenAward = false;
        }

        AudioPlayer.instance.PlaySoundEffect(new AudioPlayer.PlayParams(_soundCollectRewardStart));

        float waitTime = 0;
        _busy = true;
        _rewardArea.gameObject.SetActive(true);
        _rewardArea.alpha = 0;
        // The title and both texts start one window-width to the right and fully transparent, then
        // slide to x = 0 in turn.
        _rewardTitle.anchoredPosition = new Vector2(_rt.sizeDelta.x, _rewardTitle.anchoredPosition.y);
        _rewardCoins.gameObject.SetActive(true);
        _rewardCoins.FadeColor(0, 0);
        _rewardCoins.GetComponent<RectTransform>().anchoredPosition = new Vector2(_rt.sizeDelta.x, _rewardCoins.GetComponent<RectTransform>().anchoredPosition.y);
        _rewardPts.gameObject.SetActive(true);
        _rewardPts.FadeColor(0, 0);
        _rewardPts.GetComponent<RectTransform>().anchoredPosition = new Vector2(_rt.sizeDelta.x, _rewardPts.GetComponent<RectTransform>().anchoredPosition.y); 

        yield return _rewardArea.DOFade(1, 0.25f).WaitForCompletion();
        AudioPlayer.instance.PlaySoundEffect(new AudioPlayer.PlayParams(_soundRewardSlide));
        yield return new WaitForSeconds(0.1f);
        yield return _rewardTitle.DOAnchorPosX(0, 0.5f).SetEase(Ease.OutCubic).WaitForCompletion();

        if (_giveAward)
        {
            _rewardCoins.text = "You win: <sprite=0>" + _coinWinAmount.ToString("N0");
            AudioPlayer.instance.PlaySoundEffect(new AudioPlayer.PlayParams(_soundRewardSlide));
            yield return new WaitForSeconds(0.1f);
            _rewardCoins.FadeColor(1, 0.2f);
            yield return _rewardCoins.GetComponent<RectTransform>().DOAnchorPosX(0, 0.5f).SetEase(Ease.OutCubic).WaitForCompletion();
           
            _rewardAreaTapped = false;
            waitTime = 0;
            // Waits for up to 10 seconds of accumulated frame time, or until OnRewardAreaTapped
            // sets the flag.
            while (waitTime < 10 && !_rewardAreaTapped) 
            {
                waitTime += Time.deltaTime;
                yield return null;
            }

            AudioPlayer.instance.PlaySoundEffect(new AudioPlayer.PlayParams(_soundCoinSpew));

            SpewManager.instance.SpewCoinsLoop(0.5f, _rewardCoins.transform, new Vector3(0, -50, 0), CreditBalance.instanceTotalCredits, Vector3.zero, _coinWinAmount, false, true, string.Empty, false);
            // Set right after the spew starts, so from this point on, closing the window no longer
            // credits the coins directly.
            _hasGivenAward = true;
            yield return new WaitForSeconds(0.75f);
            yield return _rewardCoins.DOFade(0, 0.25f).WaitForCompletion();
        }
        
        _rewardPts.text = "You win: " + q._dcPtsReward.ToString("N0") + " Weekly Points!";
        AudioPlayer.instance.PlaySoundEffect(new AudioPlayer.PlayParams(_soundRewardSlide).WithDelay(0.1f));
        yield return new WaitForSeconds(0.2f);
        _rewardPts.FadeColor(1, 0.2f);
        yield return _rewardPts.GetComponent<RectTransform>().DOAnchorPosX(0, 0.5f).SetEase(Ease.OutCubic).WaitForCompletion();

        _rewardAreaTapped = false;
        waitTime = 0;
        while (waitTime < 10 && !_rewardAreaTapped)
        {
            waitTime += Time.deltaTime;
            yield return null;
        }

        // The weekly points are rounded to an int before they are added. Mathf.RoundToInt sends
        // halves to the even number, so 12.5 becomes 12.
        yield return _weekly.AddProgress(Mathf.RoundToInt((float)q._dcPtsReward));

        yield return _rewardPts.DOFade(0, 0.25f).WaitForCompletion();
        yield return _rewardArea.DOFade(0, 0.1f).WaitForCompletion();
        _rewardArea.gameObject.SetActive(false);
        _busy = false;
    }

    public void OnRewardAreaTapped()
    {
        _rewardAreaTapped = true;
    }

    void AwardCoinsIfClosingEarly()
    {
        if(_giveAward && !_hasGivenAward)
        {
            // Credits the coins in a single call when the spew has not run yet, so closing
            // mid-sequence still grants the reward.
            CreditBalance.instanceTotalCredits.AddCredits(_coinWinAmount, true, false, CreditBalanceModel.Giver.SlotMachineWin, String.Empty, 0, 0f, false, false);
        }
    }

    protected override void OnBeforeHide()
    {
        DailyChallengeManager.OnChallengesReset -= OnChallengesReset;
        DailyChallengeManager.RemoveOnChallengesUpdatedCb(OnChallengesUpdated);
        DailyChallengeManager.OnTimerTick -= OnTimerTick;
        LobbyTopBar.instance.ResetCreditsCanvasSorting();

        AwardCoinsIfClosingEarly();
    }

    private void OnChallengesReset()
    {
        Quest[] quests = DailyChallengeManager._questDictList;
        if(quests == null)
        {
            return;
        }

        // Views are matched to quests by index, so _views needs at least as many entries as the
        // manager's quest array.
        for(int i = 0, length = quests.Length; i < length; i++)
        {
            Quest quest = quests[i];
            DailyChallengeView view = _views[i];
            view.Init(quest);

            // Unsubscribing before subscribing keeps one handler per view. Resubscribing is also
            // needed because a view clears OnCollect after raising it.
            view.OnCollect -= OnRewardCollect;
            view.OnCollect += OnRewardCollect;
        }
    }

    public static void TryShowWindow(bool fromSlider)
    {
        // Nothing is shown until the tuning data has been downloaded.
        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
        {
            return;
        }

        WindowRequest windowRequest = new WindowRequest(GameSettings.instance._footprint.dailyChallengeWindow, 0, null);
        // Flags the request so it is not shown during the end-of-spin flow.
        windowRequest._showDuringEndOfSpinFlow = false;
        WindowManager.instance.TryShowWindow(windowRequest, BusyBehaviour.Queue);
    }
    
    protected override bool CanHide()
    {
        return true;
    }
}
