/*
 * Picks a symbol sprite for the active skin: it fetches _symbol's skin settings and returns the
 * sprite of the first part whose _color equals the skin name. Gives null with no overrides
 * instance, no settings or no match.
 */
using UnityEngine;

public class SkinnedArtProvider : SymbolArtProvider
{
	public SymbolValue _symbol;
	public NamedColoredPart[] _parts;

	[System.Serializable]
	public class NamedColoredPart
	{
		public string _color;
		public GameObject _gameObject;
		public Sprite _sprite;
	}

	public override Sprite GetNormalSprite()
	{
		if( null == SymbolAnimationSkinOverrides.instance )
			return null;

		SymbolAnimationSkinOverrides.SkinSettings settings = SymbolAnimationSkinOverrides.instance.GetSkin( _symbol, string.Empty );

		if( null == settings )
			return null;

		for( int i = 0, iend = _parts.Length; i < iend; i++ )
		{
			NamedColoredPart part = _parts[i];

			if( part._color == settings._name && null != part._sprite )
				return part._sprite;
		}

		return null;
	}
}
