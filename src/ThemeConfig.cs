using UnityEngine;

/// <summary>
/// What the game knows about a theme before its machine is loaded.
/// </summary>
public class ThemeConfig : ScriptableObject
{
	/// <summary>
	/// The theme's machine is a downloadable slot, fetched as a bundle before it can be played.
	/// </summary>
	public bool _DlSlot;
}
