using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// One cell of a reel. It knows its reel and its row (_SymbolVisibleId: -1 above the window, the
/// visible rows from 0, then the cells below) and the data of the symbol it shows. The art sits
/// under _SymbolRoot; ReelSymbol2D puts a symbol animation there.
/// </summary>
public class ReelSymbol : MonoBehaviour
{
	public Transform _symbolRoot;

	public int _ReelId { get; private set; }
	public int _SymbolVisibleId { get; private set; }
	public SymbolSpriteData _SpriteData { get; private set; }

	protected bool _ignoreAnimation;
	protected bool _ignoreDarken;

	private Vector3 _savedLocalPosition;
	private Vector3 _savedLocalScale;
	private int _savedLayer;
	private bool _moved;

	public Transform _SymbolRoot
	{
		get
		{
			if (_symbolRoot == null)
			{
				GameObject root = new GameObject("SymbolRoot");
				root.layer = gameObject.layer;
				_symbolRoot = root.transform;
				_symbolRoot.SetParent(transform, false);
			}
			return _symbolRoot;
		}
	}

	public SymbolValue _SymbolValue
	{
		get { return _SpriteData == null ? SymbolValue.None : _SpriteData._symbolValue; }
	}

	public SymbolPosition _VisibleSymbolPosition
	{
		get { return new SymbolPosition(_ReelId, _SymbolVisibleId); }
	}

	public int _TallSymbolHeight
	{
		get { return _SpriteData == null ? 1 : _SpriteData._tallSymbolHeight; }
	}

	/// <summary>
	/// The row of this cell inside its tall symbol, -1 for a normal symbol.
	/// </summary>
	public int _TallPos
	{
		get { return _SpriteData == null || _SpriteData._tallSymbolHeight <= 1 ? -1 : _SpriteData._tallPos; }
	}

	public int _TallPosX
	{
		get { return _SpriteData == null ? 0 : _SpriteData._tallPosX; }
	}

	/// <summary>
	/// The tall symbol art this cell hosts (the top cell of a tall symbol); null otherwise.
	/// </summary>
	public virtual SymbolAnimation _AttachedTallSymbol
	{
		get { return null; }
	}

	public bool _IgnoreDarken
	{
		get { return _ignoreDarken; }
	}

	public void SetPlace(int reelId, int visibleId)
	{
		_ReelId = reelId;
		_SymbolVisibleId = visibleId;
	}

	/// <summary>
	/// Shows the symbol of the data. setupAnimation attaches the art to the reel (mask, attach
	/// event); prefabName names the art when it is a custom-sized variant.
	/// </summary>
	public virtual void SetSpriteData(SymbolSpriteData data, bool setupAnimation = true, ReelController reel = null, string prefabName = null)
	{
		_SpriteData = data;
		_ignoreAnimation = false;
		_ignoreDarken = false;
		if (reel != null)
		{
			_ReelId = reel._reelId;
		}
	}

	/// <summary>
	/// Drops the symbol data and its art.
	/// </summary>
	public virtual void ClearData()
	{
		_SpriteData = null;
		_ignoreAnimation = false;
		_ignoreDarken = false;
	}

	/// <summary>
	/// World position of the cell; atSymbolRoot gives the position of the art instead.
	/// </summary>
	public Vector3 GetPosition(bool atSymbolRoot = false)
	{
		return atSymbolRoot ? _SymbolRoot.position : transform.position;
	}

	public virtual void HideSymbol()
	{
		_SymbolRoot.gameObject.SetActive(false);
	}

	public virtual void ShowSymbol()
	{
		_SymbolRoot.gameObject.SetActive(true);
	}

	public void SetIgnoreAnimation(bool ignore)
	{
		_ignoreAnimation = ignore;
	}

	public void SetIgnoreDarken(bool ignore)
	{
		_ignoreDarken = ignore;
	}

	/// <summary>
	/// Plays the win animation of the symbol unless animation is ignored for it.
	/// </summary>
	public virtual void PlaySymbolAnim(Action onComplete, PaylineController.PaylineAnimationState state)
	{
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// A short pulse of the art after the delay, as a payline reaches the cell.
	/// </summary>
	public void PaylineHighlight(float delay)
	{
		Transform root = _SymbolRoot;
		root.DOKill(true);
		root.DOPunchScale(Vector3.one * 0.15f, 0.3f).SetDelay(delay);
	}

	public virtual void SetNewCustomSizeSymbolId(string id)
	{
	}

	/// <summary>
	/// Moves the art to a position (for example a help screen) over time; RestorePosition puts it
	/// back.
	/// </summary>
	public void MoveToPosition(float z, Vector3 position, float time, Action onComplete)
	{
		Transform root = _SymbolRoot;
		if (!_moved)
		{
			_moved = true;
			_savedLocalPosition = root.localPosition;
			_savedLocalScale = root.localScale;
			_savedLayer = root.gameObject.layer;
		}
		Vector3 target = new Vector3(position.x, position.y, z);
		root.DOKill();
		root.DOMove(target, time).OnComplete(() =>
		{
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	public void RestorePosition(bool animate, float time, string layerName)
	{
		if (!_moved)
		{
			return;
		}
		_moved = false;
		Transform root = _SymbolRoot;
		root.DOKill();
		if (animate && time > 0f)
		{
			root.DOLocalMove(_savedLocalPosition, time);
		}
		else
		{
			root.localPosition = _savedLocalPosition;
		}
		root.localScale = _savedLocalScale;
		int layer = string.IsNullOrEmpty(layerName) ? _savedLayer : LayerMask.NameToLayer(layerName);
		SetLayer(root, layer < 0 ? _savedLayer : layer);
	}

	private static void SetLayer(Transform t, int layer)
	{
		t.gameObject.layer = layer;
		for (int i = 0; i < t.childCount; i++)
		{
			SetLayer(t.GetChild(i), layer);
		}
	}
}
