/*
 * Window contract that displays a quest's reward, optionally as a popup.
 */
using UnityEngine;

public interface IQuestRewardWindow
{
	void ShowQuestReward(Quest quest, bool popup);
}
