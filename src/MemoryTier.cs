/*
 * Memory tier setting, with Auto first and then minimum through maximum.
 */
using UnityEngine;

public enum MemoryTier
{
	Auto, 
	Minimum, 
	Medium, 
	Maximum,
}
