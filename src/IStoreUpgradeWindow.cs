/*
 * Window contract that shows a store upgrade from a prize value given as a string.
 */
using UnityEngine;

public interface IStoreUpgradeWindow
{
	void ShowStoreUpgrade(string prizeValue);
}
