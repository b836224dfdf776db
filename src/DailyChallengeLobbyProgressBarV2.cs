/*
 * Shows the lobby daily-challenge button as a small state machine. It stays in Loading until
 * tuning data has downloaded, then Locked until the player's XP level reaches the unlock level
 * from tuning data. After that it is Progress or Completed, depending on whether the current
 * quest's progress is full. Each state registers enter and exit actions that toggle its icon, and
 * Loading also has a per-frame update that polls for the download. Challenge update, reset and
 * completion events refresh the progress bar fill, which also moves the button between Progress
 * and Completed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyChallengeLobbyProgressBarV2 : MonoBehaviour
{
    /// <summary>
    /// Uninitialized is the default value of _state, so the first switch in StateAwake finds no
    /// exit action to run.
    /// </summary>
    public enum State
    {
        Uninitialized,
        Loading,
        Locked,
        Progress,
        Completed
    }

    #region UI
    [Header("Icon")]
    [SerializeField]
    private GameObject _iconProgress = null;
    [SerializeField]
    private GameObject _iconCompleted = null;

    [Header("Lock")]
    [SerializeField]
    private GameObject _iconLock = null;
    [SerializeField]
    private Transform _lockedTooltipTransform = null;

    [Header("Progressbar")]
    [SerializeField]
    private Image _progressBar = null;
    #endregion

    private Quest _questCurrent;

    private State _state;
    /// <summary>
    /// A state with no entry in one of these dictionaries does nothing at that step. Only Loading
    /// has an update action.
    /// </summary>
    private Dictionary<State, Action> _stateUpdate = new Dictionary<State, Action>();
    private Dictionary<State, Action> _stateEnter = new Dictionary<State, Action>();
    private Dictionary<State, Action> _stateExit = new Dictionary<State, Action>();

    #region MAIN
    private void Awake()
    {
        // Callbacks are hooked before the state machine starts, and entering Loading runs its
        // enter action immediately.
        CallbacksAwake();
        StateAwake();
    }

    private void Update()
    {
        StateUpdate();
    }

    private void OnDestroy()
    {
        CallbacksOnDestroy();
    }
    #endregion

    #region CALLBACKS
    private void CallbacksAwake()
    {
        DailyChallengeManager.AddOnChallengesUpdatedCb(OnChallengesUpdated);
        DailyChallengeManager.OnChallengesReset += OnChallengesReset;
        DailyChallengeManager.OnCheckForComplete += OnCheckForComplete;
    }

    private void CallbacksOnDestroy()
    {
        DailyChallengeManager.RemoveOnChallengesUpdatedCb(OnChallengesUpdated);
        DailyChallengeManager.OnChallengesReset -= OnChallengesReset;
        DailyChallengeManager.OnCheckForComplete -= OnCheckForComplete;
        BrainForPausing.instance.RemoveBackFromPauseCallback(OnChallengesUpdated);
        if (QuestManager.instance != null)
        {
            QuestManager.instance.OnQuestCompleteLevelUp -= OnQuestCompleteLevelUp;
        }
    }
    #endregion

    #region ACTIONS
    private void OnChallengesReset()
    {
        UpdateProgressBar();
    }

    private void OnChallengesUpdated()
    {
        UpdateProgressBar();
    }

    private void OnCheckForComplete()
    {
        UpdateProgressBar();
    }
    #endregion

    #region UI
    public void ButtonClicked()
    {
        // Loading and Locked both show the unlock tooltip instead of opening the window.
        if (IconState == State.Progress || IconState == State.Completed)
        {
            DailyChallengeWindow.TryShowWindow(false);
        }
        else
        {
            ShowDailyChallengesShowTooltip();
        }
    }

    private void ShowDailyChallengesShowTooltip()
    {
        // The tooltip text carries the unlock level from tuning data. The callback re-parents the
        // created object under _lockedTooltipTransform with worldPositionStays false, so it keeps
        // its local layout.
        SmallTooltipBox.SetupAndShow(
            "dc-unlock",
            "UNLOCKS AT\nLEVEL " + TuningDataManager._data._dcul,
            (go) =>
            {
                go.transform.SetParent(_lockedTooltipTransform, false);
            });
    }
    #endregion

    #region STATE
    private State IconState
    {
        get
        {
            return _state;
        }

        // Setting the property runs the full exit and enter sequence, even when the new state
        // equals the current one.
        set
        {
            StateSwitcher(value);
        }
    }

    #region GENERAL
    private void StateAwake()
    {
        StateLoadingAwake();
        StateLockedAwake();
        StateProgressAwake();
        StateCompletedAwake();

        IconState = State.Loading;
    }

    private void StateOnDestroy()
    {
        IconState = State.Uninitialized;
    }

    private void StateUpdate()
    {
        if (_stateUpdate.ContainsKey(IconState))
        {
            _stateUpdate[IconState]();
        }
    }

    /// <summary>
    /// The old state's exit runs before _state changes, and the new state's enter runs after. An
    /// enter action that sets IconState again therefore nests a complete switch inside this one, as
    /// when Locked moves on to Progress through CheckForUnlock.
    /// </summary>
    private void StateSwitcher(State state)
    {
        if (_stateExit.ContainsKey(_state))
        {
            _stateExit[_state]();
        }

        _state = state;
        if (_stateEnter.ContainsKey(_state))
        {
            _stateEnter[_state]();
        }
    }
    #endregion

    #region LOADING
    private void StateLoadingAwake()
    {
        _stateUpdate.Add(State.Loading, StateLoadingUpdate);

        _stateEnter.Add(State.Loading, StateLoadingEnter);
        _stateExit.Add(State.Loading, StateLoadingExit);

        // Each state's Awake hides its own icon, so all icons start off until the first enter
        // action shows one.
        _iconLock.SetActive(false);
    }

    private void StateLoadingUpdate()
    {
        // Polled every frame while in Loading. The null check covers the tuning manager not
        // existing yet.
        if (TuningDataManager.instance != null && TuningDataManager.instance._tuningDataDownloaded)
        {
            IconState = State.Locked;
        }
    }

    private void StateLoadingEnter()
    {
        // Loading shows the same lock icon that Locked uses.
        _iconLock.SetActive(true);
    }

    private void StateLoadingExit()
    {
        _iconLock.SetActive(false);
    }
    #endregion

    #region LOCKED STUFF
    private void StateLockedAwake()
    {
        _stateEnter.Add(State.Locked, StateLockedEnter);
        _stateExit.Add(State.Locked, StateLockedExit);

        _iconLock.SetActive(false);
    }

    private void StateLockedEnter()
    {
        _iconLock.SetActive(true);
        _iconProgress.SetActive(true);
        // The level-up subscription is live only while Locked. The exit action removes it, and
        // CallbacksOnDestroy removes it too if the object is destroyed while still Locked.
        QuestManager.instance.OnQuestCompleteLevelUp += OnQuestCompleteLevelUp;
        // Checks straight away, so a player already at the unlock level passes through Locked
        // directly to Progress.
        CheckForUnlock();
    }

    private void StateLockedExit()
    {
        _iconLock.SetActive(false);
        _iconProgress.SetActive(false);
        QuestManager.instance.OnQuestCompleteLevelUp -= OnQuestCompleteLevelUp;
    }

    private void OnQuestCompleteLevelUp(int level)
    {
        CheckForUnlock();
    }

    private void CheckForUnlock()
    {
        // Unlocks when the level equals or exceeds the threshold, so a threshold of 10 unlocks at
        // level 10.
        if ((int)DataPersister.instance._data.xpLevel >= TuningDataManager._data._dcul)
        {
            IconState = State.Progress;
        }
    }
    #endregion

    #region IN PROGRESS
    private void StateProgressAwake()
    {
        _stateEnter.Add(State.Progress, StateProgressEnter);
        _stateExit.Add(State.Progress, StateProgressExit);

        _iconProgress.SetActive(false);
    }

    private void StateProgressEnter()
    {
        _iconProgress.SetActive(true);
    }

    private void StateProgressExit()
    {
        _iconProgress.SetActive(false);
    }
    #endregion

    #region COMPLETED
    private void StateCompletedAwake()
    {
        _stateEnter.Add(State.Completed, StateCompletedEnter);
        _stateExit.Add(State.Completed, StateCompletedExit);

        _iconCompleted.SetActive(false);
    }

    private void StateCompletedEnter()
    {
        _iconCompleted.SetActive(true);
    }

    private void StateCompletedExit()
    {
        _iconCompleted.SetActive(false);
    }
    #endregion
    #endregion

    private void UpdateProgressBar()
    {
        if (DailyChallengeManager._currentQuest != null && _progressBar != null)
        {
            float pct = (float)DailyChallengeManager._currentQuest.GetProgressPercent(true);
            _progressBar.gameObject.SetActive(true);
            _progressBar.fillAmount = pct;

            // The exact 1.0 comparison moves the button to Completed only on full progress.
            // Loading and Locked are never changed here, so updates that arrive before unlock only
            // set the fill.
            if (IconState == State.Progress && pct == 1.0f)
            {
                IconState = State.Completed;
            }
            else if (IconState == State.Completed && pct < 1.0f)
            {
                IconState = State.Progress;
            }
        }
        else
        {
            // With no current quest, a completed or in-progress button falls back to Progress with
            // an empty fill.
            if ((IconState == State.Completed || IconState == State.Progress) && DailyChallengeManager._currentQuest == null)
            {
                _progressBar.fillAmount = 0.0f;

                IconState = State.Progress;
            }
        }
    }
}
