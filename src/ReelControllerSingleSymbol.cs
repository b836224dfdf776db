using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A one-cell reel laid over a cell of the machine for respins. Show takes over the board cell
/// (its place and symbol), DoSpin spins the cell's own strip and lands on a chosen symbol or
/// strip position, and SaveAndHide hands the landed symbol back to the board cell.
/// </summary>
public class ReelControllerSingleSymbol : ReelController
{
	public bool _usingOversizedSymbols;

	private SymbolValue[] _strip;
	private ReelSymbol2D _boardSymbol;
	private Coroutine _spin;

	/// <summary>
	/// The cell this reel shows.
	/// </summary>
	public ReelSymbol2D _viewSymbol
	{
		get { return _symbolsVisible == null || _symbolsVisible.Length == 0 ? null : _symbolsVisible[0] as ReelSymbol2D; }
	}

	/// <summary>
	/// While the reel covers a board cell, its visible cell takes that cell's place.
	/// </summary>
	protected override void PlaceCell(ReelSymbol symbol, int k)
	{
		if (_boardSymbol != null && k == 1)
		{
			symbol.SetPlace(_boardSymbol._ReelId, _boardSymbol._SymbolVisibleId);
			return;
		}
		base.PlaceCell(symbol, k);
	}

	public void SetReelStrip(SymbolValue[] strip)
	{
		_strip = strip;
	}

	public void SetSymbolSize(Vector2 size)
	{
		_symbolWidth = size.x;
		_symbolHeight = size.y;
		LayoutSymbols();
	}

	protected override SymbolSpriteData GetStripData(int position)
	{
		if (_strip == null || _strip.Length == 0)
		{
			return base.GetStripData(position);
		}
		int index = OrderedReels.Wrap(position, _strip.Length);
		SymbolSpriteData data = SlotMachine.instance._model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(_strip[index]);
		data.SetStripPosition(index);
		return data;
	}

	/// <summary>
	/// Covers the board cell: the reel takes its place and symbol and the cell hides.
	/// </summary>
	public void Show(ReelSymbol2D boardSymbol)
	{
		_boardSymbol = boardSymbol;
		gameObject.SetActive(true);
		UpdatePlaces();
		ReelSymbol2D view = _viewSymbol;
		if (boardSymbol != null && view != null)
		{
			AssignCell(view, boardSymbol._SpriteData == null ? null : new SymbolSpriteData(boardSymbol._SpriteData), false);
			boardSymbol.HideSymbol();
		}
		// A cell given its data takes this reel's id; it is put back on the board cell's place.
		UpdatePlaces();
	}

	/// <summary>
	/// Shows the reel again as it was left.
	/// </summary>
	public void ShowNoClear()
	{
		gameObject.SetActive(true);
		if (_boardSymbol != null)
		{
			_boardSymbol.HideSymbol();
		}
	}

	/// <summary>
	/// Gives the landed symbol to the board cell, shows the cell and hides the reel.
	/// </summary>
	public void SaveAndHide()
	{
		ReelSymbol2D view = _viewSymbol;
		if (_boardSymbol != null && view != null && view._SpriteData != null)
		{
			_boardSymbol.ClearData();
			_boardSymbol.SetSpriteData(new SymbolSpriteData(view._SpriteData), false);
			// A jackpot symbol landed on the cell takes the prize the mechanic holds for the cell.
			JackpotSymbolBase jackpot = _boardSymbol._symbolAnimation == null ? null : _boardSymbol._symbolAnimation.GetComponent<JackpotSymbolBase>();
			if (jackpot != null)
			{
				jackpot.SetupData(_boardSymbol._VisibleSymbolPosition);
			}
			_boardSymbol.ShowSymbol();
		}
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Spins numSymbols symbols in time (eased by the curve) and lands on a strip entry that is
	/// the value (landOnValue) or is not it, then calls onStop with the symbol landed.
	/// </summary>
	public void DoSpin(int numSymbols, float time, AnimationCurve curve, SymbolValue value, bool landOnValue, Action<ReelControllerSingleSymbol, SymbolValue> onStop)
	{
		List<int> candidates = new List<int>();
		int length = _strip == null ? 0 : _strip.Length;
		for (int i = 0; i < length; i++)
		{
			if ((_strip[i] == value) == landOnValue)
			{
				candidates.Add(i);
			}
		}
		int final = candidates.Count > 0 ? candidates[UnityEngine.Random.Range(0, candidates.Count)] : 0;
		DoSpin(numSymbols, time, curve, final, onStop);
	}

	/// <summary>
	/// Spins numSymbols symbols in time (eased by the curve) and lands on the strip position.
	/// </summary>
	public void DoSpin(int numSymbols, float time, AnimationCurve curve, int stripPosition, Action<ReelControllerSingleSymbol, SymbolValue> onStop)
	{
		if (_spin != null)
		{
			StopCoroutine(_spin);
		}
		_spin = StartCoroutine(DoSpinCor(numSymbols, time, curve, stripPosition, onStop));
	}

	private IEnumerator DoSpinCor(int numSymbols, float time, AnimationCurve curve, int stripPosition, Action<ReelControllerSingleSymbol, SymbolValue> onStop)
	{
		// Starts numSymbols above the landing position, so turning numSymbols cells lands on it.
		ShowStripAt(stripPosition + numSymbols);
		float elapsed = 0f;
		float done = 0f;
		while (elapsed < time)
		{
			elapsed += Time.deltaTime;
			float t = Mathf.Clamp01(time > 0f ? elapsed / time : 1f);
			float eased = curve != null && curve.length > 0 ? curve.Evaluate(t) : t;
			float target = Mathf.Min(eased * numSymbols, numSymbols);
			Spin(target - done);
			done = target;
			yield return null;
		}
		ShowStripAt(stripPosition);
		UpdatePlaces();
		_spin = null;

		ReelSymbol2D view = _viewSymbol;
		SymbolValue landed = view == null ? SymbolValue.None : view._SymbolValue;
		if (onStop != null)
		{
			onStop(this, landed);
		}
	}
}
