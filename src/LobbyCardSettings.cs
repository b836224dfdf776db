/*
 * Serializable pairing of a theme id with the card view style to use.
 */
using System;

[Serializable]
public class LobbyCardSettings
{
	public string _themeId;
	public ThemeSelectorCardViewSwitcher.Style _style;
}
