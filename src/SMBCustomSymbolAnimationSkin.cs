using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skin of a symbol animation whose art changes with the chosen character: the spine skin and
/// the static sprite named by the symbol's skin override. OnPaytableCreate applies it for a
/// given symbol (paytable and tutorial copies); SetDirty re-applies it on the next frame.
/// </summary>
public class SMBCustomSymbolAnimationSkin : MonoBehaviour
{
	[Serializable]
	public class NamedSprite
	{
		public string _name;
		public Sprite _sprite;
	}

	public List<NamedSprite> _sprites = new List<NamedSprite>();

	private SymbolAnimation _animation;
	private bool _dirty = true;

	void Awake()
	{
		_animation = GetComponent<SymbolAnimation>();
		if (_animation != null)
		{
			_animation.OnAttach += OnAttach;
		}
	}

	void OnDestroy()
	{
		if (_animation != null)
		{
			_animation.OnAttach -= OnAttach;
		}
	}

	private void OnAttach(SymbolAnimation anim, ReelSymbol symbol)
	{
		Apply(anim, symbol._SymbolValue);
		_dirty = false;
	}

	public void SetDirty()
	{
		_dirty = true;
	}

	public void OnPaytableCreate(SymbolAnimation anim, SymbolValue symbol)
	{
		Apply(anim, symbol);
	}

	void LateUpdate()
	{
		if (_dirty && _animation != null)
		{
			_dirty = false;
			Apply(_animation, _animation._symbolValue);
		}
	}

	private void Apply(SymbolAnimation anim, SymbolValue symbol)
	{
		if (anim == null || SymbolAnimationSkinOverrides.instance == null)
		{
			return;
		}
		SymbolAnimationSkinOverrides.SkinSettings skin = SymbolAnimationSkinOverrides.instance.GetSkin(symbol);
		if (!string.IsNullOrEmpty(skin._name))
		{
			foreach (SkeletonAnimation spine in anim.GetComponentsInChildren<SkeletonAnimation>(true))
			{
				spine.initialSkinName = skin._name;
				spine.Reset();
			}
		}
		NamedSprite named = _sprites.Find(s => s._name == skin._symbolName);
		if (named != null && named._sprite != null && anim._staticAnimationSR != null)
		{
			anim._staticAnimationSR.sprite = named._sprite;
		}
	}
}
