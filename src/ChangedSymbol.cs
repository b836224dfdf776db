/// <summary>
/// A board cell whose symbol a mechanic replaced after the board was generated.
/// </summary>
public class ChangedSymbol
{
	public SymbolValue _originalSymbol;
	public SymbolValue _newSymbol;

	public ChangedSymbol(SymbolValue originalSymbol, SymbolValue newSymbol)
	{
		_originalSymbol = originalSymbol;
		_newSymbol = newSymbol;
	}
}
