/*
 * Serializable record pairing a theme with a bet range string and a default bet index.
 */
using System;

[Serializable]
public class BetRangeOverride
{
	public string _theme;
	public string _betRange;
    public int defaultBetIndex;
}
