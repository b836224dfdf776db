/*
 * Serializable override giving a theme name a primary and a secondary selector tag; the
 * constructor sets all three fields.
 */
using System;

[Serializable]
public class ThemeTagOverride
{
	public string _theme;
	public ThemeSelectorTags.TagType _primaryTag;
	public ThemeSelectorTags.TagType _secondaryTag;

	public ThemeTagOverride(string theme, ThemeSelectorTags.TagType primaryTag, ThemeSelectorTags.TagType secondaryTag)
	{
		_theme = theme;
		_primaryTag = primaryTag;
		_secondaryTag = secondaryTag;
	}
}
