/*
 * Shows one saved game snapshot in the save game window and asks that window to load its slot when
 * chosen; SaveData holds the shown values as ready-formatted strings.
 */
using System;
using TMPro;
using UnityEngine;

public class SaveGameNode : MonoBehaviour
{
	public class SaveData
	{
		public string guid;

		public string timestamp;

		public string credits;

		public string level;

		public int slot;

		/// <summary>
		/// Fills every field but slot from the current persisted data, so the caller must set slot.
		/// The timestamp uses local time, and credits get group separators: 1234567 becomes
		/// 1,234,567 under an English culture.
		/// </summary>
		public void SetData()
		{
			PersistedData saveData = DataPersister.instance._data;
			guid = saveData.guid;
			timestamp = DateTime.Now.ToString();
			credits = saveData.numCoins.ToString("N0");
			level = saveData.xpLevel.ToString();
		}
	}

	public TextMeshProUGUI _guid;

	public TextMeshProUGUI _timestamp;

	public TextMeshProUGUI _credits;

	public TextMeshProUGUI _level;

	public TextMeshProUGUI _slot;

	private SaveData _data;

	public void Init(SaveData data)
	{
		_data = data;
		_guid.text = string.Format("GUID: {0}", _data.guid);
		_timestamp.text = string.Format("Timestamp: {0}", _data.timestamp);
		_credits.text = string.Format("Credits: {0}", _data.credits);
		_level.text = string.Format("Level: {0}", _data.level);
		_slot.text = string.Format("Slot {0}", _data.slot);
	}

	public void LoadGame()
	{
		SaveGameWindow.instance.LoadGame(_data.slot);
	}
}
