/*
 * Named game generations, valued 0 to 5 in declared order.
 */
using UnityEngine;

public enum GameGeneration
{
	SlotsVacation, 
	BBC,
	Classic,
	Lights,
	Sega,
	Cymerio,
}
