/*
 * Keeps a panel in step with the current quest. OnEnable fills it at once and subscribes to
 * OnQuestStart, and OnDisable unsubscribes, so it updates only while enabled. UpdateQuestInfo
 * hides the root when there is no quest or its type is None. Otherwise it shows the tier's chest
 * and any difficulty and minimum bet text that is assigned.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestStarSelect : MonoBehaviour
{
    #region public fields

    public GameObject[] _chests;
    public TextBoxProxy _difficultyText;
    public TextBoxProxy _betText;
    public GameObject _root;

    #endregion

    void OnEnable()
    {
        UpdateQuestInfo(QuestManager.instance.GetCurrentQuest());
        QuestManager.instance.OnQuestStart += UpdateQuestInfo;
    }

    void OnDisable()
    {
        QuestManager.instance.OnQuestStart -= UpdateQuestInfo;
    }

    public void UpdateQuestInfo(Quest quest)
    {
        bool shouldShow = (quest != null && quest._type != Quest.Type.None);
        _root.SetActive(shouldShow);

        if (shouldShow)
        {
            if (_chests != null)
            {
                for (int i = 0, n = _chests.Length; i < n; i++)
                {
                    // Only the chest at the quest's star index stays active.
                    _chests[i].SetActive(i == quest._starIndex);
                }
            }

            if(_difficultyText != null)
            {
                _difficultyText.text = string.Format("You're going for {0} Tier rewards!", quest.GetDifficultyText());
            }

            if(_betText != null)
            {
                _betText.text = string.Format("Requires bets of {0:N0} or higher", quest.GetMinBet());
            }
        }
    }

    public void ShowDifficultyWindow()
    {
        // Opens with ForceShow rather than waiting in a queue.
        WindowManager.instance
            .TryShowWindow(GameSettings.instance._footprint.questDifficultyWindow, null, BusyBehaviour.ForceShow);
    }
}
