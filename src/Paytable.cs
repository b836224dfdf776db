using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The paytable window of the loaded machine. When it shows it builds its pages: the theme's
/// symbols (a page per _symbolsPerPage symbols, scatters and specials first), its paylines (a
/// page per _paylinesPerPage lines), the theme's custom pages and the window's extra pages
/// (tournaments...). The arrows move between pages; SetPageToLayout opens it at the first page of
/// a layout, skipping a number of pages after it.
/// </summary>
public class Paytable : WindowV2
{
	/// <summary>
	/// A custom page of a theme: its content (a page put inside a generic page) and caption.
	/// </summary>
	[Serializable]
	public class CustomPageInfo
	{
		public PaytablePage _pageInfo;
		public string _caption;
		public string _details;
	}

	public Transform _pagesRoot;
	public LayoutSymbols _symbolsLayout;
	public LayoutPaylines _paylinesLayout;
	public LayoutGenericPage _genericLayout;
	public PaytableSymbol _symbolPrefab;
	public PaytablePayline _paylinePrefab;
	public PaytablePage[] _extraPages = new PaytablePage[0];
	public int _symbolsPerPage = 6;
	public int _paylinesPerPage = 10;
	public TextBoxProxy _pageNumber;

	/// <summary>
	/// The paytable opened by itself as the theme started.
	/// </summary>
	public bool _themeStart;

	private List<PaytablePage> _pages = new List<PaytablePage>();
	private int _current;
	private PaytablePage.Layout _startLayout = PaytablePage.Layout.None;
	private int _startSkips;

	protected override void OnBeforeShow()
	{
		base.OnBeforeShow();
		BuildPages();
		if (_startLayout != PaytablePage.Layout.None)
		{
			GoToLayout(_startLayout, _startSkips);
		}
		ShowPage(_current);
	}

	protected override void OnAfterHide()
	{
		base.OnAfterHide();
		if (UiManager.instance != null)
		{
			UiManager.instance.PaytableClosed();
		}
	}

	public void SetPageToLayout(PaytablePage.Layout layout, int numPageSkips)
	{
		_startLayout = layout;
		_startSkips = numPageSkips;
		if (_pages.Count > 0)
		{
			GoToLayout(layout, numPageSkips);
			ShowPage(_current);
		}
	}

	private void GoToLayout(PaytablePage.Layout layout, int skips)
	{
		int first = _pages.FindIndex(p => p._layout == layout);
		if (first >= 0)
		{
			_current = Mathf.Clamp(first + skips, 0, _pages.Count - 1);
		}
	}

	public void NextPage()
	{
		if (_pages.Count > 0)
		{
			ShowPage((_current + 1) % _pages.Count);
		}
	}

	public void PreviousPage()
	{
		if (_pages.Count > 0)
		{
			ShowPage((_current + _pages.Count - 1) % _pages.Count);
		}
	}

	private void ShowPage(int index)
	{
		if (_pages.Count == 0)
		{
			return;
		}
		_current = Mathf.Clamp(index, 0, _pages.Count - 1);
		for (int i = 0; i < _pages.Count; i++)
		{
			_pages[i].gameObject.SetActive(i == _current);
		}
		if (_pageNumber != null)
		{
			_pageNumber.text = (_current + 1) + "/" + _pages.Count;
		}
	}

	private T AddPage<T>(T prefab, PaytablePage.Layout layout) where T : PaytablePage
	{
		T page = Instantiate(prefab, _pagesRoot != null ? _pagesRoot : transform);
		page._layout = layout;
		_pages.Add(page);
		return page;
	}

	private void BuildPages()
	{
		for (int i = 0; i < _pages.Count; i++)
		{
			if (_pages[i] != null)
			{
				Destroy(_pages[i].gameObject);
			}
		}
		_pages.Clear();

		SlotMachine sm = SlotMachine.instance;
		SlotMachineThemeConfig theme = sm != null ? sm._themeConfig : null;
		if (theme == null)
		{
			return;
		}

		if (_symbolsLayout != null && _symbolPrefab != null)
		{
			List<Symbol> symbols = new List<Symbol>(theme.GetSymbols(true));
			symbols.RemoveAll(s => s == null || s._value == SymbolValue.None);
			// Specials (wilds, scatters, bonus...) come first, then the symbols from high to low.
			symbols.Sort((a, b) =>
			{
				int typeA = (int)Symbol.GetSymbolType(a._value);
				int typeB = (int)Symbol.GetSymbolType(b._value);
				if (typeA != typeB)
				{
					return typeB.CompareTo(typeA);
				}
				return ((int)b._value).CompareTo((int)a._value);
			});
			int perPage = Mathf.Max(1, _symbolsPerPage);
			for (int start = 0; start < symbols.Count; start += perPage)
			{
				List<Symbol> pageSymbols = symbols.GetRange(start, Mathf.Min(perPage, symbols.Count - start));
				LayoutSymbols page = AddPage(_symbolsLayout, PaytablePage.Layout.Symbols);
				page.SetData(page, pageSymbols, _symbolPrefab);
			}
		}

		List<int[]> lines = sm._spinResolver._payLines;
		if (_paylinesLayout != null && _paylinePrefab != null && lines != null && theme._usePaylines && !theme._use1024Paylines && !theme._useIslandPays)
		{
			int perPage = Mathf.Max(1, _paylinesPerPage);
			for (int start = 0; start < lines.Count; start += perPage)
			{
				List<int[]> pageLines = lines.GetRange(start, Mathf.Min(perPage, lines.Count - start));
				LayoutPaylines page = AddPage(_paylinesLayout, PaytablePage.Layout.Paylines);
				page.SetData(page, pageLines, start, theme._reelConfigId, _paylinePrefab);
				page.SetCaption("PAYLINES", (start + 1) + "-" + (start + pageLines.Count));
			}
		}

		if (_genericLayout != null && theme._paytablePages != null)
		{
			for (int i = 0; i < theme._paytablePages.Length; i++)
			{
				if (theme._paytablePages[i] == null)
				{
					continue;
				}
				LayoutGenericPage page = AddPage(_genericLayout, PaytablePage.Layout.Generic);
				page.SetData(page, theme._paytablePages[i]);
			}
		}

		for (int i = 0; i < _extraPages.Length; i++)
		{
			if (_extraPages[i] != null)
			{
				AddPage(_extraPages[i], _extraPages[i]._layout);
			}
		}

		_current = 0;
	}
}
