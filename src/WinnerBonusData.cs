/*
 * Goal, reward and spin count for a winner bonus.
 */
using UnityEngine;

public struct WinnerBonusData
{
	public double goal;
	public double reward;
	public int spins;
}
