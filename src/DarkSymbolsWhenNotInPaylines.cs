using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Darkens the symbols that are not part of any win while the wins are shown, and lights them up
/// again when the next spin starts. DarkenSymbol and ResetSymbol do the same for single symbols
/// (symbols set to ignore darkening stay lit).
/// </summary>
public class DarkSymbolsWhenNotInPaylines : MonoBehaviour
{
	public Color _darkColor = new Color(0.35f, 0.35f, 0.35f, 1f);

	private SlotMachine _slotMachine;

	void Start()
	{
		_slotMachine = SlotMachine.instance;
		if (_slotMachine != null)
		{
			_slotMachine.OnShowPaylineResults += OnShowPaylineResults;
			_slotMachine.OnResetForSpin += ResetAll;
		}
	}

	void OnDestroy()
	{
		if (_slotMachine != null)
		{
			_slotMachine.OnShowPaylineResults -= OnShowPaylineResults;
			_slotMachine.OnResetForSpin -= ResetAll;
		}
	}

	private void OnShowPaylineResults()
	{
		List<PaylineResult> results = _slotMachine._lastPaylineResults;
		if (results == null || results.Count == 0)
		{
			return;
		}
		ReelManagerView.instance.ForEachSymbol((symbol, reel, row) =>
		{
			// The callback's index counts the hidden cell above the visible rows.
			SymbolPosition position = new SymbolPosition(reel, row - 1);
			bool winning = false;
			for (int i = 0; i < results.Count && !winning; i++)
			{
				winning = results[i]._symbolPositions != null && results[i].ContainsPosition(position, results[i]._match == PaylineResultMatchType.InARow);
			}
			if (!winning)
			{
				DarkenSymbol(symbol);
			}
		});
	}

	private void ResetAll()
	{
		if (ReelManagerView.instance != null)
		{
			ReelManagerView.instance.ForEachSymbol(ResetSymbol);
		}
	}

	public void DarkenSymbol(ReelSymbol symbol)
	{
		if (symbol == null || symbol._IgnoreDarken)
		{
			return;
		}
		Tint(symbol, _darkColor, true);
	}

	public void ResetSymbol(ReelSymbol symbol)
	{
		if (symbol == null)
		{
			return;
		}
		Tint(symbol, Color.white, false);
	}

	private static void Tint(ReelSymbol symbol, Color color, bool darkened)
	{
		foreach (SpriteRenderer sr in symbol._SymbolRoot.GetComponentsInChildren<SpriteRenderer>(true))
		{
			sr.color = new Color(color.r, color.g, color.b, sr.color.a);
		}
		ReelSymbol2D symbol2D = symbol as ReelSymbol2D;
		if (symbol2D != null && symbol2D._symbolAnimation != null)
		{
			symbol2D._symbolAnimation._darkened = darkened;
		}
	}
}
