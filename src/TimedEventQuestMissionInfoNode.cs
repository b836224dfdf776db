/*
 * Fills one mission row with the quest's instructions, writes the number only for incomplete
 * missions, and lets complete pick which of the two roots shows.
 */
using UnityEngine;

public class TimedEventQuestMissionInfoNode : MonoBehaviour {
    [Header("UI")] public TextBoxProxy _missionText;
    public TextBoxProxy _missionNumber;
    public GameObject _completedRoot;
    public GameObject _activeRoot;

    public void Init(Quest quest, bool complete, int number) {
        _missionText.text = quest.GetInstructionsText(true);
        if (!complete) {
            _missionNumber.text = number.ToString();
        }
        _completedRoot.gameObject.SetActive(complete);
        _activeRoot.gameObject.SetActive(!complete);
    }
}
