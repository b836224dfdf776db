using System;

/// <summary>
/// An animal captured on the Sonic reels: its symbol, its coin value, the slot of the capture bar
/// it fills, and where on the board the capsule that caught it sits.
/// </summary>
public class AnimalData
{
	public SymbolValue _symbolValue = SymbolValue.None;
	public double _value;
	public int _position;
	public SymbolPosition[] _capsulePosition;

	public AnimalData()
	{
		int animals = SonicTuning.instance != null && SonicTuning.instance._animalSymbols != null ? SonicTuning.instance._animalSymbols.Length : 0;
		_capsulePosition = new SymbolPosition[Math.Max(CustomSonicSpins.CAPSULE_TO_CRACK, animals)];
	}
}
