/*
 * Window contract set up from a theme id, with optional main text and lobby card.
 */
using UnityEngine;

public interface INewMachineUnlockWindow
{
	void Set(string themeId, bool removeButtons, string mainText = "", bool showLobbyCard = false);
}
