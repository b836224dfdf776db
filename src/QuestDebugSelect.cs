/*
 * Admin debug panel that lists every theme as a button, then the quests of the chosen theme, and
 * starts a picked quest. The toggle button follows the admin UI status, and the panel root starts
 * hidden. Clicks are mapped back through the button's parent and sibling index, so child order
 * must match the GameSettings theme list and _quests.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestDebugSelect : MonoBehaviour
{
	public Button _toggleButton;
	public Button _buttonPrefab;
	public GameObject _root;
	public Transform _themeRoot;
	public Transform _questRoot;
	public TextBoxProxy _questInfo;

	Quest[] _quests;
	Quest _currentQuest;

	private void Awake()
	{
		OptionsScreenDebugButtons.AddAdminUiStatusCallback(SetAdminUiActive);
		_root.SetActive(false);
	}

	private void Start()
	{
		foreach (SlotMachineLobbyConfig config in GameSettings.instance._themes)
		{
			MakeButton(_themeRoot, config._id);
		}
	}

	private void OnDestroy()
	{
		OptionsScreenDebugButtons.RemoveAdminUiStatusCallback(SetAdminUiActive);
	}

	void SetAdminUiActive(bool active)
	{
		_toggleButton.gameObject.SetActive(active);
	}

	void MakeButton(Transform parent, string text)
	{
		Button button = Instantiate(_buttonPrefab);
		button.transform.SetParent(parent);
		button.GetComponent<TextBoxProxy>().text = text;
		// The lambda captures the button, so each click reports which one was pressed.
		button.onClick.AddListener(() => ButtonClicked(button));
		button.gameObject.SetActive(true);
	}

	void ButtonClicked(Button button)
	{
		Transform parent = button.transform.parent;
		if (parent == _themeRoot)
		{
			// The sibling index serves as the theme index, which holds only while the theme
			// buttons are the sole children, in creation order.
			int siblingIndex = button.transform.GetSiblingIndex();

			// The old quest buttons are removed before the new theme's list is built.
			for (int i = _questRoot.childCount - 1; i >= 0; i--)
			{
				Destroy(_questRoot.GetChild(i).gameObject);
			}

			_quests = QuestManager.instance.GetQuestsForTheme(GameSettings.instance._themes[siblingIndex]._id);
			foreach (Quest quest in _quests)
			{
				MakeButton(_questRoot, $"{quest._level}: {quest.GetInstructionsText(true)}");
			}
		}

		if (parent == _questRoot)
		{
			int siblingIndex = button.transform.GetSiblingIndex();
			SelectQuest(_quests[siblingIndex]);
		}
	}

	void SelectQuest(Quest quest)
	{
		_currentQuest = quest;
		_questInfo.text = quest.ToStringNewLine();
	}

	public void StartQuest(bool restart)
	{
		if (_currentQuest != null)
		{
			if (!restart)
			{
				Quest currentQuest = QuestManager.instance.GetCurrentQuest();
				// Without restart, the chosen quest takes over the running quest's progress
				// fraction.
				_currentQuest.DebugDeserializeProgress(currentQuest.GetProgressPercent(false));
			}
			// Levels count from 1 and the index from 0; e.g. level 5 sets index 4.
			QuestManager.instance.SetLevelIndex(_currentQuest._level - 1);
			QuestManager.instance.StartNewQuest(_currentQuest);
		}
	}

	public void ToggleQuestSelect()
	{
		_root.SetActive(!_root.activeSelf);
	}
}
