/*
 * Four animation sections, two top and two bottom; END_ENUM, at 4, is their count.
 */
using UnityEngine;

public enum PartialAnimationSection
{
	Top1 = 0,
	Top2 = 1,
	Bottom1 = 2,
	Bottom2 = 3,
	END_ENUM = 4,
}
