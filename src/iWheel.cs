/*
 * Bonus wheel contract: initialise with prizes, set winning slices, hide, and report a double
 * through OnAllSpinsComplete.
 */
using System;
using UnityEngine;

public interface iWheel
{
    void Init(BonusWheelPrize[] prizes, double prizeBase, bool show = true);
    void SetWinningSlice(int[] sliceIndex);
    void Hide();
    bool WillAnimatePrizeAmounts();

    event Action<double> OnAllSpinsComplete;
}
