/*
 * Nine anchor points on a three-by-three grid, ordered row by row from top-left (0) to
 * bottom-right (8).
 */
using UnityEngine;

public enum DockPosition
{
	TopLeft,
	TopMiddle,
	TopRight,
	CenterLeft,
	Center,
	CenterRight,
	BottomLeft,
	BottomMiddle,
	BottomRight,
}
