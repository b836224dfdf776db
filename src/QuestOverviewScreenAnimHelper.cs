/*
	QuestOverviewScreenAnimHelper
*/

using UnityEngine;

/// <summary>
/// Forwards AnimStarted to the assigned overview screen, which releases that screen's layout wait.
/// </summary>
public class QuestOverviewScreenAnimHelper : MonoBehaviour
{
	public QuestOverviewScreen _overviewScreen;

	public void AnimStarted()
	{
		_overviewScreen.AnimStarted();
	}
}
