/// <summary>
/// What one board cell shows: the symbol value, the art used for it, where it came from on the
/// reel strip and, for tall symbols, which part of the tall symbol it is.
/// </summary>
public class SymbolSpriteData
{
	public SymbolValue _symbolValue;

	public SymbolAnimation _symbolAnimationPrefab;
	public SymbolAnimation _symbolStaticPrefab;
	public SymbolAnimation _expandingSymbolAnimation;

	/// <summary>
	/// A short symbol that may stack with its neighbours into a tall one.
	/// </summary>
	public bool _stackableShortSymbol;

	/// <summary>
	/// True while the prefabs above belong to _symbolValue; a mechanic that changes the value
	/// clears it so the view looks the art up again from the new value.
	/// </summary>
	public bool _useCustomAnimationForSprite;

	/// <summary>
	/// Position on the reel strip the cell came from, -1 when it was not taken from a strip.
	/// </summary>
	public int _stripPosition = -1;

	/// <summary>
	/// Height in cells of the tall symbol this cell is part of (1 for a normal symbol), the row of
	/// this cell inside it, and the column inside it for symbols wider than one reel.
	/// </summary>
	public int _tallSymbolHeight = 1;
	public int _tallPos;
	public int _tallPosX;

	public SymbolSpriteData(Symbol symbol, bool useCustomAnimationForSprite = true)
	{
		if (symbol != null)
		{
			_symbolValue = symbol._value;
			_symbolAnimationPrefab = symbol._symbolAnimation;
			_symbolStaticPrefab = symbol._symbolStatic;
		}
		_useCustomAnimationForSprite = useCustomAnimationForSprite;
	}

	public SymbolSpriteData(SymbolSpriteData other)
	{
		_symbolValue = other._symbolValue;
		_symbolAnimationPrefab = other._symbolAnimationPrefab;
		_symbolStaticPrefab = other._symbolStaticPrefab;
		_expandingSymbolAnimation = other._expandingSymbolAnimation;
		_stackableShortSymbol = other._stackableShortSymbol;
		_useCustomAnimationForSprite = other._useCustomAnimationForSprite;
		_stripPosition = other._stripPosition;
		_tallSymbolHeight = other._tallSymbolHeight;
		_tallPos = other._tallPos;
		_tallPosX = other._tallPosX;
	}

	public void SetStripPosition(int stripPosition)
	{
		_stripPosition = stripPosition;
	}

	public void SetTallSymbolData(int height, int pos, int posX = 0)
	{
		_tallSymbolHeight = height;
		_tallPos = pos;
		_tallPosX = posX;
	}

	public void SetTallSymbolData(OrderedReels.SymbolData data)
	{
		SetTallSymbolData(data._tallSymbolHeight, data._tallPos);
	}

	public override string ToString()
	{
		return _symbolValue.ToString();
	}
}
