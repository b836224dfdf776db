/*
 * Applies the theme's part settings once, in Start. Each entry of _partsSettings, in list order,
 * picks the first group with the same name and shows or hides that group's parts, optionally
 * tinting them. A missing theme, a missing list or an unknown group name changes nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named groups of slot machine parts that a theme can switch off or tint through its
/// _partsSettings.
/// </summary>
public class CustomSlotMachineParts : MonoBehaviour
{
	[Serializable]
	public class Group
	{
		public string _name;
		public GameObject[] _parts = new GameObject[0];
	}

	[Serializable]
	public class GroupSettings
	{
		public string _groupName;
		public bool _enabled = true;
		public bool _tint;
		public Color _color = Color.white;
	}

	public List<Group> _groups = new List<Group>();

	void Start()
	{
		SlotMachineThemeConfig theme = SlotMachine.instance._themeConfig;
		if (theme == null || theme._partsSettings == null)
		{
			return;
		}
		for (int i = 0; i < theme._partsSettings.Count; i++)
		{
			Apply(theme._partsSettings[i]);
		}
	}

	private void Apply(GroupSettings settings)
	{
		Group group = _groups.Find(g => g._name == settings._groupName);
		if (group == null)
		{
			return;
		}
		for (int i = 0; i < group._parts.Length; i++)
		{
			GameObject part = group._parts[i];
			if (part == null)
			{
				continue;
			}
			// Tinting runs even when the part was just hidden, and a later setting for the same
			// group overrides an earlier one.
			part.SetActive(settings._enabled);
			if (!settings._tint)
			{
				continue;
			}
			// The true argument includes inactive children, so hidden sprites and images are
			// tinted as well.
			foreach (SpriteRenderer sr in part.GetComponentsInChildren<SpriteRenderer>(true))
			{
				sr.color = settings._color;
			}
			foreach (UnityEngine.UI.Image image in part.GetComponentsInChildren<UnityEngine.UI.Image>(true))
			{
				image.color = settings._color;
			}
		}
	}
}
