/*
 * Algorithms for processing results: paylines, ways to pay, or island pays.
 */
using UnityEngine;

public enum ProcessAlgorithm
{
	PayLines,
	WaysToPay,
	IslandPays,
}
