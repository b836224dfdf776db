using System;
using UnityEngine;

/// <summary>
/// The player's keys and the machines they unlock. Keys are kept in the saved data; a machine is
/// unlocked by adding its theme id to the saved unlocked machines. Registers itself on the brain
/// when it wakes.
/// </summary>
public class KeyManager : MonoBehaviour
{
	/// <summary>
	/// Raised after each unlock with the number of machines unlocked beyond the starting ones.
	/// </summary>
	public static event Action<int> OnMachineUnlock;

	public int _keys
	{
		get { return DataPersister.instance._data.keys; }
	}

	private void Awake()
	{
		Brain.instance._keyManager = this;
	}

	public void AddKeys(int amount, bool save = false)
	{
		DataPersister.instance._data.keys = Math.Max(0, _keys + amount);
		if (save)
		{
			DataPersister.instance.SaveData(true);
		}
	}

	/// <summary>
	/// Unlocks a machine. Unless it is free (bought, or granted), it costs the keys its theme
	/// settings ask for, and it is refused when the player has too few. onUnlocked runs after a
	/// successful unlock.
	/// </summary>
	public bool UnlockTheme(string themeId, Action onUnlocked, bool free)
	{
		PersistedData pd = DataPersister.instance._data;
		if (pd.unlockedMachines.Contains(themeId))
		{
			return true;
		}

		if (!free)
		{
			int cost = GetUnlockKeys(themeId);
			if (_keys < cost)
			{
				return false;
			}
			pd.keys = _keys - cost;
		}

		Unlock(themeId);
		DataPersister.instance.SaveData(true);

		if (onUnlocked != null)
		{
			onUnlocked();
		}
		return true;
	}

	/// <summary>
	/// Unlocks every machine whose unlock level the player has now reached (also those keys could
	/// have unlocked sooner). newTheme is the last one unlocked, or null when none was.
	/// </summary>
	public void UnlockThemesOnLevelUp(out SlotMachineLobbyConfig newTheme)
	{
		newTheme = null;
		int level = DataPersister.instance._data.xpLevel;
		foreach (ThemeSpecificSettings setting in GameSettings.instance._themeSpecificSettings)
		{
			if (setting == null || setting._theme == null
				|| !setting.RequiresLevel()
				|| setting._unlockLevel > level
				|| setting._theme._TagType == ThemeSelectorTags.TagType.ComingSoon
				|| DataPersister.instance._data.unlockedMachines.Contains(setting._theme._id))
			{
				continue;
			}

			Unlock(setting._theme._id);
			newTheme = setting._theme;
		}
	}

	public int GetUnlockKeys(string themeId)
	{
		foreach (ThemeSpecificSettings setting in GameSettings.instance._themeSpecificSettings)
		{
			if (setting != null && setting._theme != null && setting._theme._id == themeId && setting.RequiresKeys())
			{
				return setting._unlockKeys;
			}
		}
		return 0;
	}

	private void Unlock(string themeId)
	{
		PersistedData pd = DataPersister.instance._data;
		pd.unlockedMachines.Add(themeId);
		if (OnMachineUnlock != null)
		{
			OnMachineUnlock(Math.Max(0, pd.unlockedMachines.Count - GameConsts.INITIAL_THEME_CNT));
		}
	}
}
