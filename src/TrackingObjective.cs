/*
 * Tracking objective codes are grouped in blocks of hundreds by theme and set explicitly, so each
 * code identifies one objective whatever the order of the members.
 */
using UnityEngine;

public enum TrackingObjective
{
	// 0-99 SPIN
	Spin1 										= 0,
	Spin10 										= 1,
	Spin20 										= 2,
	Spin50 										= 3,
	Spin100 									= 4,
	Spin200 									= 5,
	Spin300 									= 6,

	// 100-199 LEVEL
	Level2 										= 100,
	/// <summary>
	/// Level codes do not follow level order: Level2 is 100, but Level3 is 103 and Level8 is 109.
	/// </summary>
	Level6 										= 101,
	Level9 										= 102,
	Level3 										= 103,
	Level5 										= 104,
	Level7 										= 105,
	Level10 									= 106,
	Level15 									= 107,
	Level20 									= 108,
	Level8 										= 109,

	// 200 BET
	Bet1 										= 200,
	Bet2 										= 201,
	Bet3 										= 202,
	Bet4 										= 203,
	Bet5 										= 204,

	// 300 BONUS GAME
	BonusGame1 									= 300,
	BonusGame3 									= 301,
	BonusGame5 									= 302,
	BonusGame10 								= 303,

	// 400 SLOT MACHINE
	SlotMachine1 								= 400,
	SlotMachine2 								= 401,
	SlotMachine3 								= 402,
	SlotMachine4 								= 403,
	
	// 500 COINS
	SawOutOfMoneyMessage 						= 500,
	SawScreenCoins 								= 501,
	BoughtCoins 								= 502,
	BoughtPromo 								= 503,

	BetLevel1 									= 600,
	BetLevel2 									= 601,
	BetLevel3 									= 602,
	BetLevel4 									= 603,
	BetLevel5 									= 604,

	/// <summary>
	/// The D entries take 650 to 661 in sequence, inside the 600 block.
	/// </summary>
	D001   										= 650,
	D003   										= 651,
	D005  										= 652,
	D007   										= 653,
	D010   										= 654,
	D014  										= 655,
	D021   										= 656,
	D028  										= 657,
	D030  										= 658,
	D035  										= 659,
	D042  										= 660,
	D060  										= 661,

    //FB
	FacebookConnected							= 700,
	/// <summary>
	/// Survey and the two members after it continue implicitly as 701, 702 and 703.
	/// </summary>
	Survey,
	GotIncentivizedPushReward,
	AcceptedPushNotifs,
	
	Win1										= 900,
}
