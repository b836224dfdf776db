using UnityEngine;

[System.FlagsAttribute]
public enum ForcedWinType
{
	None = 0,             //this is going to force an actual lose, not just game over. You might lose and get a win because of a feature, but you don't get many scatters or anything
	/// <summary>
	/// Only None through Xp are single bits; from Jackpot (33) on, values are plain numbers.
	/// </summary>
	BigWin = 1,
	Scatter = 2,
	Bonus = 4,
	Win = 8,
	BonusCounter = 16,
	Xp = 32,
	Jackpot = 33,
	ExpandingWildOnTheLastReel = 34,
	BonusSymbolOnMidReel = 35,
	BigWinOver10 = 36,
	BigWinOver25 = 37,
	BigWinOver50 = 38,
	WinWithSymbol = 39,
	WinWithWildsCount = 40,
	WinOverX = 41,
	ScattersCount = 42,
	AllSymbolsOnReelAre = 43,
	NoWin = 44,
	ScatterWinWithSymbol = 45,
	BonusPlays = 46,
	SpecialSpin = 47,
    MegaWin = 48,
    EpicWin = 49,
    HugeWin = 50,
    HeroicWin = 51,
    IncredibleWin = 52,
    LegendaryWin = 53,
	MechanicsTrigger = 54,
	BigWinAny = 55,
	Feature = 56,
}

// NOTE: These are mapped 1-1 to the enum values above. If you change the values above, keep that in mind!
public enum ForcedWinTypeArray
{
	/// <summary>
	/// Each index is the bit position of its flag: Win is 8, index 3.
	/// </summary>
	BigWin = 0,
	Scatter = 1,
	Bonus = 2,
	Win = 3,
}
