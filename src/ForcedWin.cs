/*
 * Tracks forced-win bookkeeping. ForcedWin counts paid spins since the last win and reports
 * Trigger once that count reaches _maxSpins. ForcedWinOverride holds a from/to win-type mapping
 * with optional arguments and a custom check delegate. The static _enabled flag gates counting for
 * every ForcedWin instance, and RemoveSpin takes one count back.
 */
using System;
using UnityEngine;

[Serializable]
public class ForcedWinOverride {
    public ForcedWinType _fromWin;
    public ForcedWinType _toWin;
    public SymbolValue _argSymbolValue;
    public int _argInt;
    public string _argString;
    public Type _argType;
    public Func<bool> _forcedWinOverrideCheck;
    public bool _isDebug;

    public ForcedWinOverride() {
    }

    /// <summary>
    /// Maps a win type onto itself, so the from and to types start out equal.
    /// </summary>
    public ForcedWinOverride(ForcedWinType winType) {
        _fromWin = winType;
        _toWin = winType;
    }

    public override string ToString() {
        return string.Format($"type({_fromWin} => {_toWin}) symbol({_argSymbolValue}) int({_argInt}) custom({_forcedWinOverrideCheck != null})");
    }
}

public class ForcedWin {
    public ForcedWinType _type;
    public int _objectiveCount;
    public int _maxSpins;
    public int _spinsSinceWin;

    public static bool _enabled = true;

    public enum ForcedWinResult {
        None,
        Trigger,
        Expired
    }

    public ForcedWin() {
    }

    public ForcedWin(int type, int objectiveCount, int maxSpins, int spinsSinceWin) {
        // A positive type is treated as a 1-based bit index and turned into a power of two before
        // the enum cast. Type 1 gives 2^0 = 1 and type 3 gives 2^2 = 4. Zero or a negative value
        // passes through unchanged.
        if (type > 0) {
            type = Mathf.RoundToInt(Mathf.Pow(2, type - 1));
        }
        _type = (ForcedWinType) type;
        _objectiveCount = objectiveCount;
        _maxSpins = maxSpins;
        _spinsSinceWin = spinsSinceWin;
    }

    public void RemoveSpin() {
        _spinsSinceWin--;
    }

    public ForcedWinResult AddSpin(SlotMachineModel.SpinType spinType) {
        // Non-paid spins leave the counter untouched, and so does a globally disabled feature.
        if (!_enabled || spinType != SlotMachineModel.SpinType.Paid) {
            return ForcedWinResult.None;
        }

        _spinsSinceWin++;

        if (!SlotMachine.instance._simulatorSkipLogs) {
            FC.Debug.Log($"{nameof(ForcedWin)}: {_type} spins={_spinsSinceWin} max={_maxSpins}");
        }

        // The test uses >=, so a counter already past the limit keeps reporting Trigger on every
        // paid spin. For example, _spinsSinceWin loaded as 12 with a max of 10 triggers each time.
        return _spinsSinceWin >= _maxSpins ? ForcedWinResult.Trigger : ForcedWinResult.None;
    }

    /// <summary>
    /// Active while the given count is still below the configured one. With _objectiveCount 3,
    /// counts 0 to 2 are active and 3 is not.
    /// </summary>
    public bool IsActiveForObjectiveCount(int objectiveCount) {
        return objectiveCount < _objectiveCount;
    }

    public override string ToString() {
        return JsonFx.Json.JsonWriter.Serialize(this);
    }
}
