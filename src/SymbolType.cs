/*
 * Symbol tiers: low, mid, and high.
 */
using UnityEngine;

public enum SymbolType
{
	Low,
	Mid,
	Hi,
}
