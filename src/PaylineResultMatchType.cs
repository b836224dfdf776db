/*
 * How a payline result matched: none, scatter, or in a row.
 */
using UnityEngine;

public enum PaylineResultMatchType
{
	None = 0,
	Scatter = 1,
	InARow = 2,
}
