/*
 * Unlock requirement flags; a value of 3 requires both Level and KeyCount.
 */
using UnityEngine;

[System.FlagsAttribute]
public enum UnlockCondition
{
	Level	= 1,
	KeyCount = 2,
}
