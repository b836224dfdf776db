/*
 * Kinds of bonus wheel prize; END_ENUM, at 6, follows the six real kinds.
 */
using UnityEngine;

public enum BonusWheelPrizeType
{
    CoinValue,
    FreeSpins,
    Respin,
    Jackpot,
    TeamUp,
    ExtraWheelSpins,
    END_ENUM
}
