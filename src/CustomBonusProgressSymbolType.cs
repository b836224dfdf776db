/*
 * Pairs a symbol position with whether a bonus progress symbol gives points or credits.
 */
using UnityEngine;

public enum CustomBonusProgressSymbolType
{
	BonusPoints,
	BonusCredits,
}
public struct CustomBonusProgressSymbol
{
	public SymbolPosition _position;
	public CustomBonusProgressSymbolType _type;
}
