using System;
using UnityEngine;

/// <summary>
/// A reel cell drawn with a symbol animation taken from the symbol pool. The top cell of a tall
/// symbol hosts the tall art; the cells below it show none. A cell covered by a custom-sized
/// symbol of another cell points at that cell as its owner.
/// </summary>
public class ReelSymbol2D : ReelSymbol
{
	public SymbolAnimation _symbolAnimation { get; private set; }

	public string _CustomSizedSymbolId { get; private set; }

	public ReelSymbol2D _AttachedTallSymbolOwner { get; private set; }

	private bool _temporary;

	public override SymbolAnimation _AttachedTallSymbol
	{
		get { return _TallSymbolHeight > 1 && _TallPos == 0 ? _symbolAnimation : null; }
	}

	public override void SetSpriteData(SymbolSpriteData data, bool setupAnimation = true, ReelController reel = null, string prefabName = null)
	{
		ReleaseArt();
		base.SetSpriteData(data, setupAnimation, reel, prefabName);
		_CustomSizedSymbolId = prefabName;
		if (data == null)
		{
			return;
		}

		// The lower cells of a tall symbol show no art of their own.
		if (data._tallSymbolHeight > 1 && data._tallPos > 0)
		{
			return;
		}

		SymbolAnimation prefab = data._symbolAnimationPrefab != null ? data._symbolAnimationPrefab : data._symbolStaticPrefab;
		if (!data._useCustomAnimationForSprite && SlotMachine.instance != null && SlotMachine.instance._model != null)
		{
			SymbolSpriteData current = SlotMachine.instance._model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(data._symbolValue);
			prefab = current._symbolAnimationPrefab != null ? current._symbolAnimationPrefab : current._symbolStaticPrefab;
		}

		_symbolAnimation = SymbolPoolManager.GetFromPool(prefab);
		if (_symbolAnimation == null)
		{
			return;
		}
		Transform t = _symbolAnimation.transform;
		t.SetParent(_SymbolRoot, false);
		t.localPosition = Vector3.zero;
		t.localScale = Vector3.one;
		if (!string.IsNullOrEmpty(prefabName))
		{
			_symbolAnimation.name = prefabName;
		}
		_symbolAnimation._symbolValue = data._symbolValue;
		if (setupAnimation)
		{
			_symbolAnimation.SetMaskIdToReel(_ReelId);
			_symbolAnimation.Attached(this);
		}
	}

	public override void ClearData()
	{
		ReleaseArt();
		_AttachedTallSymbolOwner = null;
		_CustomSizedSymbolId = null;
		base.ClearData();
	}

	private void ReleaseArt()
	{
		if (_symbolAnimation == null)
		{
			return;
		}
		if (_temporary)
		{
			Destroy(_symbolAnimation.gameObject);
		}
		else
		{
			SymbolPoolManager.ReturnToPool(_symbolAnimation);
		}
		_symbolAnimation = null;
		_temporary = false;
	}

	public void SetMaskIdToReel()
	{
		if (_symbolAnimation != null)
		{
			_symbolAnimation.SetMaskIdToReel(_ReelId);
		}
	}

	/// <summary>
	/// Makes the cell part of the custom-sized symbol drawn by the owner; the cell's own art is
	/// hidden while another cell owns it.
	/// </summary>
	public void SetTallSymbolOwner(ReelSymbol2D owner)
	{
		_AttachedTallSymbolOwner = owner;
		if (owner != null && owner != this)
		{
			HideSymbol();
		}
	}

	/// <summary>
	/// Shows a copy of the given art until the cell gets symbol data again.
	/// </summary>
	public void SetTemporarySymbol(SymbolAnimation template)
	{
		ReleaseArt();
		if (template == null)
		{
			return;
		}
		_symbolAnimation = Instantiate(template);
		_temporary = true;
		Transform t = _symbolAnimation.transform;
		t.SetParent(_SymbolRoot, false);
		t.localPosition = Vector3.zero;
		t.localScale = Vector3.one;
		_symbolAnimation.gameObject.SetActive(true);
		_symbolAnimation.MakeStatic();
	}

	public void StopPlayingAnimation()
	{
		if (_symbolAnimation != null)
		{
			_symbolAnimation.Pause();
			_symbolAnimation.MakeStatic();
		}
	}

	public override void PlaySymbolAnim(Action onComplete, PaylineController.PaylineAnimationState state)
	{
		if (!_ignoreAnimation && _symbolAnimation != null)
		{
			_symbolAnimation.Play(this, state);
		}
		base.PlaySymbolAnim(onComplete, state);
	}

	public override void SetNewCustomSizeSymbolId(string id)
	{
		_CustomSizedSymbolId = id;
		if (_symbolAnimation != null && !string.IsNullOrEmpty(id))
		{
			_symbolAnimation.name = id;
		}
	}
}
