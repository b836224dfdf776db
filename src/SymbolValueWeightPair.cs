/// <summary>
/// A symbol and how often it is picked relative to the other entries of its list.
/// </summary>
[System.Serializable]
public class SymbolValueWeightPair
{
	public SymbolValue _symbolValue;
	public int _weight = 1;
}
