/*
 * Refreshes a lobby daily-challenge widget from manager events. On challenge updates or resets it
 * counts the remaining challenges, shows the timer and badge while any remain, and swaps to a
 * completed icon once none do. Timer ticks rewrite the countdown text, and completion checks
 * refresh just the progress bar fill from the current quest. The timer, badge and completed-icon
 * references are null-checked, so a prefab may leave them unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyChallengeLobbyProgressBar : MonoBehaviour
{
    [Header("Timer")]
    public TextBoxProxy _timerText;
    public GameObject _timerRoot;

    [Header("Badge")]
    public GameObject _badgeRoot;
    public TextBoxProxy _badgeText;

    [Header("Icon")]
    public RectTransform _icon;
    public GameObject _completedIcon;

    [Header("Progressbar")]
    public Image _progressBar;

    private Quest _questCurrent;

    private void Awake()
    {
        // Each subscription here has a matching removal in OnDestroy below.
        DailyChallengeManager.AddOnChallengesUpdatedCb(OnDailyChallengeDataLoaded);
        DailyChallengeManager.OnChallengesReset += OnDailyChallengeDataLoaded;
        DailyChallengeManager.OnTimerTick += OnTimerTick;
        DailyChallengeManager.OnCheckForComplete += OnCheckForComplete;
    }

 
    void OnTimerTick(System.TimeSpan ts)
    {
        if (_timerText != null)
            _timerText.text = ts.ToStringMinutesSeconds();
    }

    private void OnDestroy()
    {
        DailyChallengeManager.RemoveOnChallengesUpdatedCb(OnDailyChallengeDataLoaded);
        DailyChallengeManager.OnChallengesReset -= OnDailyChallengeDataLoaded;
        DailyChallengeManager.OnTimerTick -= OnTimerTick;
        BrainForPausing.instance.RemoveBackFromPauseCallback(OnDailyChallengeDataLoaded);
        DailyChallengeManager.OnCheckForComplete -= OnCheckForComplete;
    }

    void OnDailyChallengeDataLoaded()
    {
        int completed = 0;
        int total = 0;

        DailyChallengeManager.GetCompleteOthersProgress(out total, out completed);
        // The widget stays active while any challenge remains. For example, 2 of 3 completed gives
        // active with a badge of 1, and 3 of 3 gives inactive.
        bool activeState = completed < total;
        ZENLANIX.Debug.Log("DailyChallengeLobbyProgressBar.Init: time left = " + DailyChallengeManager._timeLeft + ", challenges left = " + (total - completed));

        UpdateProgressBar();

        if (_timerRoot != null)
            _timerRoot.SetActive(activeState);

        if(_badgeRoot != null && _badgeText != null)
        {
            _badgeText.text = (total-completed).ToString();
            _badgeRoot.SetActive(activeState);
        }

        if (_completedIcon != null)
        {
            _completedIcon.SetActive(!activeState);
            // The main icon sits at y 45 while active and drops to 25.26 once all challenges are
            // completed. This move runs only when a completed icon is assigned.
            _icon.anchoredPosition = new Vector2(_icon.anchoredPosition.x, activeState ? 45f : 25.26f);
        }
    }

    void OnCheckForComplete()
    {
        UpdateProgressBar();
    }

    void UpdateProgressBar()
    {
        // With no current quest the bar is left as it was, since nothing here hides it.
        if(DailyChallengeManager._currentQuest != null && _progressBar != null)
        {
            _progressBar.gameObject.SetActive(true);
            _progressBar.fillAmount = (float)DailyChallengeManager._currentQuest.GetProgressPercent(true);
        }
    }
}
