/*
 * Bit flags for what to sync; ModelView, at 3, equals Model | View.
 */
using UnityEngine;

[System.FlagsAttribute]
public enum SyncType
{
	None	= 0,
	Model	= 1,
	View	= 2,
	ModelView = 3,
}
