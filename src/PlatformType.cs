/*
 * Target platform, with Test at 0, followed by app-store and web variants.
 */
using UnityEngine;

public enum PlatformType
{
	Test,
	iOS,
	Android,
	Web,
	AndroidWeb,
	AndroidAmazon,
}
