/*
 * Window for picking the current quest's difficulty (star index), with one QuestInfo row per star.
 * Start fills each row's text and bet and locks rows beyond the level's maximum stars. A pick is
 * stored in _selectedStarIndex and only applied in OnBeforeHide, which restarts the quest when it
 * differs from the quest's star index. Switching away from a quest with progress goes through the
 * confirm popup, which runs the pending _onConfirm.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestDifficultyWindow : WindowV2
{
    [System.Serializable]
    public class QuestInfo
    {
        public TextBoxProxy _diffictultyText;
        public TextBoxProxy _betText;
        public GameObject _selectable;
        public GameObject _selected;
        public GameObject _locked;

        private State _state;

        public enum State
        {
            Selectable,
            Selected,
            Locked,
        }

        /// <summary>
        /// Once Locked, a row ignores every later call, so selection changes never unlock it.
        /// </summary>
        public void SetState(State state)
        {
            if (_state == State.Locked)
                return;

            _selectable.SetActive(state == State.Selectable);
            _selected.SetActive(state == State.Selected);
            _locked.SetActive(state == State.Locked);

            _state = state;
        }
    }

    public QuestInfo[] _questInfo;

    public GameObject _confirmPopup;
    public GameObject _rewardPopup;

    public TextBoxProxy _rewardTitle;
    public QuestChestInfo.View _rewardInfo;

    public TextBoxProxy _unlock2;
    public TextBoxProxy _unlock3;

    System.Action _onConfirm;
    int _selectedStarIndex;

    void Start()
    {
        _confirmPopup.SetActive(false);
        _rewardPopup.SetActive(false);

        Quest quest = QuestManager.instance.GetCurrentQuest();
        int maxStars = QuestManager.instance.GetMaxStarsForLevel(quest._level);

        for (int i = 0; i < _questInfo.Length; i++)
        {
            var info = _questInfo[i];

            info._diffictultyText.text = Quest.GetDifficultyText(i);
            info._betText.text = quest.GetBetAmount(i).ToString("N0");
            // Row i needs i + 1 stars; e.g. maxStars 2 leaves rows 0 and 1 open and locks row 2.
            info.SetState(i + 1 > maxStars ? QuestInfo.State.Locked
                : quest._starIndex == i ? QuestInfo.State.Selected
                : QuestInfo.State.Selectable);
        }

        string format = "Unlock at Level {0:N0}";
        _unlock2.text = string.Format(format, QuestManager.instance._unlockLevel2);
        _unlock3.text = string.Format(format, QuestManager.instance._unlockLevel3);
    }

    protected override void OnBeforeHide()
    {
        Quest quest = QuestManager.instance.GetCurrentQuest();
        if (quest._starIndex != _selectedStarIndex)
        {
            // The new star index is set first so the quest then restarted is the one at that
            // difficulty.
            QuestManager.instance.SetStarIndex(_selectedStarIndex, true);
            QuestManager.instance.StartNewQuest(QuestManager.instance.GetCurrentQuest());
        }
    }

    public void SetQuestDifficulty(int starIndex)
    {
        _onConfirm = () =>
        {
            // Clears itself so a second confirm does nothing.
            _onConfirm = null;

            for (int i = 0; i < _questInfo.Length; i++)
                _questInfo[i].SetState(starIndex == i ? QuestInfo.State.Selected : QuestInfo.State.Selectable);

            _selectedStarIndex = starIndex;
        };

        Quest quest = QuestManager.instance.GetCurrentQuest();
        if (quest._starIndex != starIndex)
        {
            // Leaving a quest that already has progress asks for confirmation first; with none the
            // change applies at once.
            if (quest._progress > 0)
            {
                SetConfirmPopupActive(true);
            }
            else
            {
                _onConfirm();
            }
        }
        else if (_selectedStarIndex != starIndex)
        {
            // Going back to the quest's own difficulty needs no confirmation.
            _onConfirm();
        }
    }

    public void SetConfirmPopupActive(bool active)
    {
        _confirmPopup.SetActive(active);
    }

    public void ShowRewardPopup(int starIndex)
    {
        QuestChestInfo info = QuestManager.instance.GetChestInfo(starIndex);
        _rewardTitle.text = info._name + " Reward Chest";
        _rewardInfo.Fill(info);

        _rewardPopup.SetActive(true);
    }

    public void ConfirmDifficultyChange()
    {
        // With no pending change this only closes the popup.
        _onConfirm?.Invoke();
        SetConfirmPopupActive(false);
    }
}
