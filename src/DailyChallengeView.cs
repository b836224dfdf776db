/*
 * Shows one daily-challenge entry as locked, unlocked or completed, with its progress bar, counts,
 * reward text and collect button. Init takes a quest, or keeps the previous one when given null,
 * and prepares it. It then shows or hides the entry according to whether persisted progress has a
 * key for the quest type, and refreshes the state and the progress. Pressing collect raises
 * OnCollect with the quest, clears the event, disables the button and switches the entry to its
 * completed look.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single challenge entry UI. Can display a locked, unlocked, or completed challenge.
/// </summary>
public class DailyChallengeView : MonoBehaviour
{
    public Quest.Type _questType;
    public GameObject _locked;
    public GameObject _unlocked;
    public GameObject _completed;
    public RectTransform _progressBarFill;
    public TextBoxProxy _descriptionText;
    public TextBoxProxy _progressBarText;
    public TextBoxProxy _percentText;
    public TextBoxProxy _progressBarTextCollected;
    public TextBoxProxy _rewardText;
    public GameObject _rewardCollected;
    public Button _collectButton;
    public TextBoxProxy _buttonText;
    public Transform _spewStartT;
    public Image _icon;
    public float _minBarWidth;

    private Quest _quest;
    private float _progressBarFillWidth;
    private bool _progressBarFillWidthRead;

    public event Action<Quest> OnCollect;

    public void Init(Quest quest)
    {
        // A null argument keeps the quest from an earlier Init, so the view can be refreshed
        // without passing the quest again.
        if(quest != null)
        {
            _quest = quest;
        }

        _questType = _quest._type;

        _quest.InitQuestForDailyChallenge();

        // The entry is shown only if the persisted daily-challenge progress has a key equal to the
        // quest type's enum name.
        if(DataPersister.instance._data._dailyChallengeProgress.ContainsKey(_questType.ToString()))
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }

        UpdateState();
        _descriptionText.text = GetDescriptionText();

        if(_progressBarFill != null && !_progressBarFillWidthRead)
        {
            // The authored fill width is read once, before UpdateProgress first resizes the bar,
            // and is used as the full-bar width.
            _progressBarFillWidth = _progressBarFill.sizeDelta.x;
            _progressBarFillWidthRead = true;
        }

        UpdateProgress();

        if (_collectButton != null)
        {
            // Removing before adding keeps exactly one listener, even though Init runs again on
            // each reset or update from the owning window.
            _collectButton.onClick.RemoveListener(OnCollectPressed);
            _collectButton.onClick.AddListener(OnCollectPressed);
        }
    }

    private void OnCollectPressed()
    {
        if(OnCollect != null)
        {
            OnCollect(_quest);
            // Clearing the event after raising it means one subscription handles one collect. The
            // owning window subscribes again in its reset handler.
            OnCollect = null;
        }

        if (_buttonText != null)
        {
            _buttonText.text = "Complete";
        }

        if (_collectButton != null)
        {
            _collectButton.interactable = false;
        }

        FCUtils.SafeSetStatus(_percentText, false);
        UpdateState(true);
    }

    public void UpdateProgress()
    {
        // N0 formats the winnings as a whole number with group separators, for example 12500
        // becomes "12,500" in an English culture.
        _rewardText.text = _quest.GetCoinWinnings().ToString("N0");

        if(_progressBarText != null)
        {
            _progressBarText.text = string.Format("{0}/{1}", _quest._progress, _quest._quantity);
        }

        if (_percentText != null)
        {
            _percentText.text = (_quest._progress / _quest._quantity).ToString("P0");
        }

        if(_progressBarFill != null)
        {
            // The width runs from _minBarWidth at zero progress up to the authored full width at
            // full progress. With a minimum of 20, a full width of 300 and progress 0.5, the width
            // is 20 + 280 × 0.5 = 160.
            _progressBarFill.sizeDelta = new Vector2(_minBarWidth + ((_progressBarFillWidth - _minBarWidth) * (float)_quest.GetProgressPercent(false)), _progressBarFill.sizeDelta.y);

            // At zero progress the bar is hidden, so the minimum-width stub does not read as
            // partial progress.
            _progressBarFill.gameObject.SetActive(_quest._progress > 0);
        }

        bool isQuestComplete = _quest.IsComplete();
        if(isQuestComplete)
        {
            // A complete quest that has already been collected shows a disabled "Complete" button.
            // A complete quest not yet collected shows the active collect button.
            if (DailyChallengeManager.IsCollected(_quest))
            {
                if (_buttonText != null)
                {
                    _buttonText.text = "Complete";
                }

                if (_collectButton != null)
                {
                    _collectButton.interactable = false;
                }

                FCUtils.SafeSetStatus(_percentText, false);
            }
            else
            {
                FCUtils.SafeSetStatus(_collectButton, true);
            }
        }
        else
        {
            if(_collectButton != null)
            {
                _collectButton.gameObject.SetActive(false);
            }

            FCUtils.SafeSetStatus(_rewardCollected, false);
        }
    }

    private void UpdateState(bool collected = false)
    {
        bool isQuestComplete = _quest.IsComplete();
        // An entry counts as unlocked when its quest is complete or is the manager's current
        // quest. A complete quest that is no longer current gets the completed look, and so does a
        // call from OnCollectPressed with collected set.
        bool isQuestCompleteAndNotCurrent = isQuestComplete && DailyChallengeManager._currentQuest != _quest;
        bool isQuestCompleteOrCurrent = isQuestComplete || DailyChallengeManager._currentQuest == _quest;

        if (_locked != null)
        {
            _locked.SetActive(!isQuestCompleteOrCurrent);
        }

        if(_unlocked != null)
        {
            _unlocked.SetActive(isQuestCompleteOrCurrent);
        }

        if(_completed != null && isQuestCompleteAndNotCurrent || collected)
        {
            _unlocked.SetActive(false);
            _completed.SetActive(true);
        }
    }

    public string GetDescriptionText()
    {
        return _quest._displayName;
    }

    public static void TryShowWindow()
    {
        WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.dailyChallengeWindow, null, BusyBehaviour.Queue, 0);
    }
}
