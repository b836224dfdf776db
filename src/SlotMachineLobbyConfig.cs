/// <summary>
/// A theme as the lobby shows it: its id, display name and tag, and how its machine is loaded.
/// </summary>
public class SlotMachineLobbyConfig : ThemeConfig
{
	public string _id;
	public string _name;
	public ThemeSelectorTags.TagType _TagType;

	/// <summary>
	/// Loads the machine prefab of this theme id instead of the theme's own.
	/// </summary>
	public string _overrideThemeId;

	public bool _forceNoJackpot;
	public bool _supportsSuperWidescreen;
}
