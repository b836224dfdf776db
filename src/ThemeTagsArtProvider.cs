using UnityEngine;

/// <summary>
/// Shared art for theme tiles, such as the tag shown in the middle of a locked tile.
/// </summary>
public class ThemeTagsArtProvider : MonoBehaviour
{
	public static ThemeTagsArtProvider instance;

	public GameObject _middleLocked;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
