/*
 * Counts spins per bet amount and prints each bet's count, the total wagered, the total spin count
 * and the average bet. With _logOnEndOfSpin, every spin records the model's last bet and prints.
 * Free spins are ignored unless _includeFreeSpins is set. Printing only happens when
 * _disableDebugLogs is false.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugSpinsAvgs : CustomMechanics
{
    public Dictionary<double, int> _spinsDictionary;
    public bool _logOnEndOfSpin;
    public bool _includeFreeSpins;
    public bool _disableDebugLogs = true;

    protected override void Init()
    {
        _spinsDictionary = new Dictionary<double, int>();
        if (_logOnEndOfSpin)
        {
            // Reads _lastBetAmount only when the spin ends, so it records the bet of the spin just
            // finished.
            _model.OnEndOfSpin += () => { AddBetAndPrintSpins(_model._lastBetAmount); };
        }
    }

    public void AddBet(double amt)
    {
        // Counts as a free spin whenever the model still has free spins left.
        if (!_includeFreeSpins && _model._numFreeSpins > 0)
        {
            return;
        }

        if (!_spinsDictionary.ContainsKey(amt))
        {
            _spinsDictionary.Add(amt, 0);
        }

        _spinsDictionary[amt]++;
    }

    public void DebugPrintSpins()
    {
        int betCount = 0;
        double betAmt = 0;

        string str = string.Empty;
        foreach (KeyValuePair<double, int> pair in _spinsDictionary)
        {
            str += "Bet Amount = " + pair.Key + " | Spins = " + pair.Value + "\n";
            betCount += pair.Value;
            // For example, three spins at 1.0 and one at 2.0 give a total of 5, a count of 4 and
            // an average of 1.25.
            betAmt += pair.Key * pair.Value;
        }
        if (!_disableDebugLogs)
        {
            FC.Debug.LogWarning(str);
            // With no recorded spins the average is 0/0 in double arithmetic, which prints as NaN.
            FC.Debug.LogWarning("Total bet = " + betAmt + " | Total spins = " + betCount + "\nAvg Bet = " + betAmt / betCount);
        }
    }

    public void AddBetAndPrintSpins(double betAmt)
    {
        AddBet(betAmt);
        DebugPrintSpins();
    }

    public void ResetSpins()
    {
        _spinsDictionary.Clear();
    }
}
