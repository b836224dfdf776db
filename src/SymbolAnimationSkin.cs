using UnityEngine;

/// <summary>
/// Puts the skin that SymbolAnimationSkinOverrides holds for the symbol on the spine animations
/// of a symbol animation when it is attached to a reel, and again after SetDirty.
/// </summary>
public class SymbolAnimationSkin : MonoBehaviour
{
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
		_dirty = true;
		Apply();
	}

	public void SetDirty()
	{
		_dirty = true;
	}

	void LateUpdate()
	{
		if (_dirty)
		{
			Apply();
		}
	}

	private void Apply()
	{
		_dirty = false;
		if (_animation == null || SymbolAnimationSkinOverrides.instance == null)
		{
			return;
		}
		SymbolAnimationSkinOverrides.SkinSettings skin = SymbolAnimationSkinOverrides.instance.GetSkin(_animation._symbolValue);
		if (string.IsNullOrEmpty(skin._name))
		{
			return;
		}
		foreach (SkeletonAnimation anim in GetComponentsInChildren<SkeletonAnimation>(true))
		{
			anim.initialSkinName = skin._name;
			anim.Reset();
		}
	}
}
