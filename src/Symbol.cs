using System;
using UnityEngine;

/// <summary>
/// One symbol of a theme: its value, names and the art used on the reels and in the paytable.
/// </summary>
[Serializable]
public class Symbol
{
	public SymbolValue _value;
	public string _name;
	public string _hint;

	/// <summary>
	/// The animated symbol used on the reels.
	/// </summary>
	public SymbolAnimation _symbolAnimation;

	/// <summary>
	/// The static art used when the symbol has no animation.
	/// </summary>
	public SymbolAnimation _symbolStatic;

	public PaytableHints _paytableHints = new PaytableHints();

	/// <summary>
	/// How the symbol is laid out on a paytable page.
	/// </summary>
	[Serializable]
	public class PaytableHints
	{
		public bool _hideShadow;
		public int _symbolsPerRow;
		public RectOffset _layoutPadding;
	}

	/// <summary>
	/// Low1-Low7 (1-7) are Low, Mid1-Mid7 (8-14) are Mid, everything else is Hi.
	/// </summary>
	public static SymbolType GetSymbolType(SymbolValue value)
	{
		if (value >= SymbolValue.Low1 && value <= SymbolValue.Low7)
		{
			return SymbolType.Low;
		}
		if (value >= SymbolValue.Mid1 && value <= SymbolValue.Mid7)
		{
			return SymbolType.Mid;
		}
		return SymbolType.Hi;
	}

	public static bool IsLowSymbol(SymbolValue value)
	{
		return GetSymbolType(value) == SymbolType.Low;
	}
}
