/// <summary>
/// The views a lobby card can be shown in; LobbyCardSettings picks one per theme.
/// </summary>
public class ThemeSelectorCardViewSwitcher
{
	public enum Style
	{
		Standard,
		Large,
	}
}
