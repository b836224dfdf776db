/*
 * Treasure prize kinds with explicit codes: Error is -1 and None is 0, variable amounts take 1001
 * to 1003, and fixed kinds start at 1050.
 */
using UnityEngine;

public enum TreasurePrizeType
{
    Error   = -1,
    None = 0,
    CoinVariableAmount				= 1001,
    ExperienceVariableAmount		= 1002,
    TournamentPointsVariableAmount	= 1003,
    /// <summary>
    /// Codes run without gaps from VIPPoints at 1050 to Fuel at 1066.
    /// </summary>
    VIPPoints                   	= 1050,
    MaxBet                      	= 1051,
    Key                         	= 1052,
    FreeSpins                   	= 1053,
    Multiplier                  	= 1054,
    Gems                        	= 1055,
    Pinata                      	= 1056,
	RewardStar						= 1057,
	Cards							= 1058,
	DoubleXp						= 1059,
	DiceGameRolls					= 1060,
	ChestSilver						= 1061,
	ChestGold						= 1062,
	ChestPlatinum					= 1063,
	ChestDiamond					= 1064,
	ChestMystery					= 1065,
	Fuel							= 1066,
}
