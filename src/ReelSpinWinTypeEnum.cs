/*
 * Win condition for a reel spin; the of-a-kind counts are not in numeric order, so ThreeOfAKind is
 * 5 and TwoOfAKind is 8.
 */
using UnityEngine;

public enum ReelSpinWinTypeEnum
{
  DontCare,
  Win,
  DontWin,
  FourOfAKind,
  FiveOfAKind,
  ThreeOfAKind,
  WinWithSymbol,
  WonBonusGame,
  TwoOfAKind,
  WonFeature,
  BigWin,
}
