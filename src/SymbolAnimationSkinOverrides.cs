using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which skin each symbol's animations use. A theme sets its defaults; features can swap or
/// change the skin of a symbol (SetSkin) and go back to the defaults (SetDefault). Skins are kept
/// per symbol and context; an empty context is the current theme.
/// </summary>
public class SymbolAnimationSkinOverrides : MonoBehaviour
{
	[Serializable]
	public class SkinSettings
	{
		public SymbolValue _symbol;

		/// <summary>
		/// The spine skin of the animations.
		/// </summary>
		public string _name;

		/// <summary>
		/// The art root (sprite) name of the skin.
		/// </summary>
		public string _symbolName;
	}

	public static SymbolAnimationSkinOverrides instance;

	public List<SkinSettings> _defaults = new List<SkinSettings>();

	private Dictionary<string, SkinSettings> _skins = new Dictionary<string, SkinSettings>();

	void Awake()
	{
		instance = this;
		SetDefault();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private static string Key(SymbolValue symbol, string context)
	{
		if (string.IsNullOrEmpty(context) && SlotMachine.instance != null)
		{
			context = SlotMachine.instance._themeId;
		}
		return symbol + ":" + context;
	}

	/// <summary>
	/// Forgets every change; each symbol has its default skin again.
	/// </summary>
	public void SetDefault()
	{
		_skins.Clear();
		for (int i = 0; i < _defaults.Count; i++)
		{
			SkinSettings d = _defaults[i];
			_skins[Key(d._symbol, string.Empty)] = new SkinSettings() { _symbol = d._symbol, _name = d._name, _symbolName = d._symbolName };
		}
	}

	/// <summary>
	/// The skin of the symbol; a symbol without one gets an empty setting (default skin).
	/// </summary>
	public SkinSettings GetSkin(SymbolValue symbol, string context = "")
	{
		SkinSettings settings;
		if (!_skins.TryGetValue(Key(symbol, context), out settings))
		{
			settings = new SkinSettings() { _symbol = symbol, _name = string.Empty, _symbolName = string.Empty };
			_skins[Key(symbol, context)] = settings;
		}
		return settings;
	}

	public void SetSkin(SymbolValue symbol, string name, string context = "", string symbolName = "")
	{
		SkinSettings settings = GetSkin(symbol, context);
		settings._name = name;
		settings._symbolName = symbolName;
	}
}
