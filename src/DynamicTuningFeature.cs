/*
 * Holds one server-defined schedule that forces a slot feature after a random number of paid
 * spins, for players in one segment. The constructor parses a type name, two day values, a coin
 * cap and a list of spin ranges. TryTurnOn or TryTurnOnPurchaseTuning decides eligibility, and
 * TurnOn(true) draws the first countdown from range 0. GotSpin counts that countdown down and
 * Activate raises the forced-feature flag; GotFeature then moves to the next range and switches
 * the schedule off once the ranges run out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using JsonFx.Json;
using Debug = FC.Debug;

[Serializable]
public class DynamicTuningFeature
{
    /// <summary>
    /// Four segments of eleven values each, with bases at 0, 11, 22 and 33. IsType treats a base
    /// and the ten values after it as one segment, so Churn05 (16) counts as Churn.
    /// </summary>
    [Serializable]
    public enum UserType
    {
        AllPlayers = 0,
        AllPlayers01, AllPlayers02, AllPlayers03, AllPlayers04, AllPlayers05, AllPlayers06, AllPlayers07, AllPlayers08, AllPlayers09, AllPlayers10,
        Churn = 11,
        Churn01, Churn02, Churn03, Churn04, Churn05, Churn06, Churn07, Churn08, Churn09, Churn10,
        AfterPurchase = 22,
        AfterPurchase01, AfterPurchase02, AfterPurchase03, AfterPurchase04, AfterPurchase05, AfterPurchase06, AfterPurchase07, AfterPurchase08, AfterPurchase09, AfterPurchase10,
        NonPayer = 33,
        NonPayer01, NonPayer02, NonPayer03, NonPayer04, NonPayer05, NonPayer06, NonPayer07, NonPayer08, NonPayer09, NonPayer10
    }

    public UserType _userType;
    /// <summary>
    /// JsonFx skips these four fields, so a persisted copy keeps only the type and its progress;
    /// OnSessionStart copies that progress onto a freshly parsed instance.
    /// </summary>
    [JsonIgnore] public int _day1;
    [JsonIgnore] public int _day2;
    [JsonIgnore] public double _coinBankMax;
    [JsonIgnore] public List<int[]> _spinRanges;
    public int _nextSpinRangeIdx;
    public int _spinsUntilFeature;
    public bool _on;

    public DynamicTuningFeature() { }
    /// <summary>
    /// Any parse failure throws out of this constructor, including a type name that matches no enum
    /// value (the match ignores case). startSpins and endSpins are paired by index and must each
    /// hold at least spinGroupsCnt captures.
    /// </summary>
    public DynamicTuningFeature(string name, string day1, string day2, string coinBankMax, int spinGroupsCnt, CaptureCollection startSpins, CaptureCollection endSpins)
    {
        _userType = (UserType)Enum.Parse(_userType.GetType(), name, true);
        _day1 = int.Parse(day1);
        _day2 = int.Parse(day2);
        _coinBankMax = double.Parse(coinBankMax);
        _spinRanges = new List<int[]>();
        for (int i = 0; i < spinGroupsCnt; i++)
        {
            _spinRanges.Add(new int[] { int.Parse(startSpins[i].Value), int.Parse(endSpins[i].Value) });
        }
    }

    /// <summary>
    /// Only an active schedule counts down. It reports true once the countdown is at or below zero,
    /// and keeps doing so on later spins until GotFeature draws a new countdown.
    /// </summary>
    public bool GotSpin()
    {
        if (_on)
        {
            _spinsUntilFeature--;
            Debug.Log("DTF.GotSpin: " + this);
            return (_spinsUntilFeature <= 0);
        }
        return false;
    }

    public void Activate()
    {
        ServerSpinsManager._forceFeature = true;
    }

    public bool TryTurnOn()
    {
        if (!IsType(UserType.AllPlayers) && !IsType(UserType.Churn) && !IsType(UserType.NonPayer)) return false;
        // Whole days from the date a schedule last started (dtfLtb) to the last played date lpd.
        int daysSinceBonus = DataPersister.instance._data.lpd.Subtract(DataPersister.instance._data.dtfLtb.Date).Days;
        if (IsType(UserType.AllPlayers))
        {
            Debug.Log("DynamicTuningFeature." + _userType + ": daysSinceBonus=" + daysSinceBonus);
            // For AllPlayers, _day1 is a minimum gap: with _day1 = 3, a start 2 days after the
            // last one is refused.
            if (daysSinceBonus < _day1) return false;
        }
        else if (IsType(UserType.Churn) || IsType(UserType.NonPayer))
        {
            if (IsType(UserType.NonPayer) && DataPersister.instance._data.numPurchasesVerified > 0) return false;
            if (daysSinceBonus < 1) return false;
            int arg = DataPersister.instance._data.lpds;
            int cnt = 0;
            int bits = _day2;
            // lpds is read as a bit mask of played days, counted over its lowest _day2 bits. With
            // _day2 = 7 and lpds = 0b0000101 the count is 2, so _day1 = 2 allows a start and _day1
            // = 1 refuses it.
            for (int i = 0; i < bits; i++) { if ((arg & (1 << i)) != 0) cnt++; }
            Debug.Log("DynamicTuningFeature." + _userType + ": played " + cnt + " of last " + _day2 + " days.");
            if (cnt > _day1) return false;
        }
        _on = TurnOn(true);
        return _on;
    }

    public bool TryTurnOnPurchaseTuning()
    {
        if (!IsType(UserType.AfterPurchase)) return false;
        _on = TurnOn(true);
        return _on;
    }

    /// <summary>
    /// firstTime restarts at range 0 and applies the coin cap; a cap of 0 means no cap.
    /// Random.Range with int arguments excludes the upper bound, so the range 10-20 draws 10 to 19.
    /// </summary>
    public bool TurnOn(bool firstTime)
    {
        if (firstTime) _nextSpinRangeIdx = 0;
        if (_spinRanges.Count <= _nextSpinRangeIdx) return false;

        if (firstTime && _coinBankMax > 0 && _coinBankMax < DataPersister.instance._data.numCoins)
        {
            return false;
        }

        _spinsUntilFeature = UnityEngine.Random.Range(_spinRanges[_nextSpinRangeIdx][0], _spinRanges[_nextSpinRangeIdx][1]);
        _nextSpinRangeIdx++;
        return true;
    }

    /// <summary>
    /// With ranges 10-20 and 30-40, the first feature draws from 30-40 and the second turns the
    /// schedule off.
    /// </summary>
    public bool GotFeature()
    {
        if (!_on) return _on;
        bool prevOn = _on;
        _on = TurnOn(false);
        if (_on != prevOn) Debug.Log("DynamicTuningFeature.GotFeature: state change! " + this);
        return _on;
    }

    public override string ToString()
    {
        return "userType=" + _userType + " on=" + _on + " spinsUntilFeature=" + _spinsUntilFeature +
             " day1=" + _day1 + " day2=" + _day2 + " maxBank=" + _coinBankMax.ToString("N0") + " nextSpinRangeIdx=" + _nextSpinRangeIdx + " spinRanges=" +
             string.Join(", ", _spinRanges.Select(range => range[0] + "-" + range[1]).ToArray());
    }

    public bool IsType(UserType t)
    {
        return _userType >= t && _userType <= t + 10;
    }
}
