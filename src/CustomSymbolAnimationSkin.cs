using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named looks of a symbol animation: each look is a spine skin with an effect object. ApplySkin
/// switches to a look (its effect shows, moved under _vfxParent when one is set), HideVfx hides a
/// look's effect and ReparentVfx puts it back under its own parent.
/// </summary>
public class CustomSymbolAnimationSkin : MonoBehaviour
{
	[Serializable]
	public class Look
	{
		public string _name;
		public string _spineSkin;
		public GameObject _vfx;
		public Transform _vfxParent;

		[NonSerialized]
		public Transform _originalParent;
	}

	public List<Look> _looks = new List<Look>();

	private Look Find(string name)
	{
		return _looks.Find(l => l._name == name);
	}

	public void ApplySkin(string name)
	{
		Look look = Find(name);
		if (look == null)
		{
			return;
		}
		string skin = string.IsNullOrEmpty(look._spineSkin) ? look._name : look._spineSkin;
		foreach (SkeletonAnimation anim in GetComponentsInChildren<SkeletonAnimation>(true))
		{
			anim.initialSkinName = skin;
			anim.Reset();
		}
		if (look._vfx != null)
		{
			if (look._vfxParent != null)
			{
				if (look._originalParent == null)
				{
					look._originalParent = look._vfx.transform.parent;
				}
				look._vfx.transform.SetParent(look._vfxParent, true);
			}
			look._vfx.SetActive(true);
		}
	}

	public void HideVfx(string name)
	{
		Look look = Find(name);
		if (look != null && look._vfx != null)
		{
			look._vfx.SetActive(false);
		}
	}

	public void ReparentVfx(string name)
	{
		Look look = Find(name);
		if (look != null && look._vfx != null && look._originalParent != null)
		{
			look._vfx.transform.SetParent(look._originalParent, true);
		}
	}
}
