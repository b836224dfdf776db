/*
 * Fills a paytable page with one symbol cell per symbol whose value is nonzero. If any symbol asks
 * for a row width, the cells wrap into rows cloned from _rootPrefab instead of going into _root,
 * and the last row is padded with empty cells. Decorations are then shown only for the matching
 * symbol count, and padding from the symbol hints is applied to the layout.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Debug=FC.Debug;

public class LayoutSymbols : PaytablePage 
{
	public Transform _root;
	public Transform _rootPrefab;
	public VerticalLayoutGroup _layoutRoot;
	public TextBoxProxy _caption;
	public List<DecorationsPerSymbolsCount> _decor = new List<DecorationsPerSymbolsCount>();

	[Serializable]
	public class DecorationsPerSymbolsCount
	{
		public int _count;
		public GameObject[] _ob;
	}

	public override void SetData(PaytablePage page, params object[] data)
	{
		if(data == null || data.Length != 2)
		{
			Debug.LogError("Wrong arguments.");
			return;
		}

		List<Symbol> symbols = data[0] as List<Symbol>;
		PaytableSymbol symbol = data[1] as PaytableSymbol;

		if(symbols == null || symbol == null)
		{
			Debug.LogError("Wrong argument type.");
			return;
		}

		Transform basePanel = _root;
		int i = 0;
		int symbolsPerRow = 0;
		bool hideShadow = false;

		// The first symbol with a positive _symbolsPerRow sets the padding width, and its new row
		// replaces _root, which is hidden. Shadow hiding is OR-ed only over symbols up to and
		// including that one, or over all symbols if none asks for rows.
		foreach(var s in symbols)
		{
			hideShadow |= s._paytableHints._hideShadow;

			if(s._paytableHints._symbolsPerRow > 0)
			{
				symbolsPerRow = s._paytableHints._symbolsPerRow;
				Transform newRow = Instantiate(_rootPrefab);
				newRow.gameObject.SetActive(true);
				newRow.ParentToStretched(_root.parent);
				basePanel = newRow;

				_root.gameObject.SetActive(false);

				break;
			}
		}

		RectOffset padding = null;
		// The last non-null padding in the list wins.
		foreach(var s in symbols)
		{
			if(s._paytableHints._layoutPadding != null)
				padding = s._paytableHints._layoutPadding;
		}

		foreach(var s in symbols)
		{
			if(s._value == 0)
				continue;

			// A fresh row starts once the current row holds the symbol's row width. With 3 per
			// row, the fourth counted symbol resets i to 0. Zero-value symbols are skipped before
			// this and are not counted.
			if(s._paytableHints._symbolsPerRow > 0 && i >= s._paytableHints._symbolsPerRow && _rootPrefab != null)
			{
				i = 0;
				Transform newRow = Instantiate(_rootPrefab);
				newRow.gameObject.SetActive(true);
				newRow.ParentToStretched(_root.parent);
				basePanel = newRow;
			}

			var newSymbol = GameObject.Instantiate(symbol);
			newSymbol.transform.SetParent(basePanel, false);

			if(_root == null)
			{
				Debug.LogError("Root is null ", page);			
			}
			
			newSymbol.transform.localScale = Vector3.one;
			newSymbol.transform.localPosition = Vector3.zero;
			newSymbol.LoadSymbol(s, true, false, true, false, false, null, false);

			i++;
		}

		if(symbolsPerRow > 0)
		{
			// With 3 per row and 7 counted symbols, i ends at 1, so two empty cells fill the last
			// row.
			for(int j = i; j < symbolsPerRow; ++j)
			{
				var newSymbol = GameObject.Instantiate(symbol);
				newSymbol.transform.SetParent(basePanel, false);

				newSymbol.transform.localScale = Vector3.one;
				newSymbol.transform.localPosition = Vector3.zero;
				newSymbol.LoadEmpty();
			}
		}

		foreach(var d in _decor)
		{
			foreach(var o in d._ob)
			{
				if(o != null)
				{
					if(hideShadow && o.name.StartsWith("shadow"))
					{
						o.SetActive(false);
					}
					else
					{
						// The count is compared with the whole list, zero-value symbols included.
						o.SetActive(d._count == symbols.Count);
					}
				}
			}
		}

		if(_layoutRoot != null && padding != null)
		{
			_layoutRoot.padding = padding;
		}
	}

	public override void SetCaption(string caption, string details = "")
	{
		if(_caption != null)
			_caption.text = details;
	}
}
