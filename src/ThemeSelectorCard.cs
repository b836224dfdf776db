using UnityEngine;

/// <summary>
/// A theme's card in the lobby.
/// </summary>
public class ThemeSelectorCard : MonoBehaviour
{
	/// <summary>
	/// The icon shown when the theme is unlocked; without it the "lobbycard-&lt;themeId&gt;-unlock"
	/// resource is used.
	/// </summary>
	public GameObject _unlockPrefab;
}
