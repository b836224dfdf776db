/*
 * Holds payout entries in one list and looks them up by source, where a source is a single symbol,
 * a named symbol group or a named combination. Each entry pairs that source with payouts indexed
 * by symbol count and a detection mode. Lookups scan the list in order and return the first match,
 * or null when nothing matches. Entry.GetPayout turns a count into an amount and returns 0 for any
 * count it has no value for.
 */
using System.Collections.Generic;

public class PayoutTable
{
    public List<Entry> _payOuts = new List<Entry>();

    /// <summary>
    /// Matches on symbol-type entries only, whatever their detection mode; group and combination
    /// entries are skipped even when their _symbol equals sv.
    /// </summary>
    public Entry GetPayout(SymbolValue sv)
    {
        return _payOuts.Find(delegate (Entry a)
        {
            if (a._source._type != Source.Type.SymbolValue) return false;
            return a._source._symbol == sv;
        });
    }

    public Entry GetPayoutWithDetectionMode(SymbolValue sv, DetectionMode mode)
    {
        return _payOuts.Find(delegate (Entry a)
        {
            if (a._source._type != Source.Type.SymbolValue) return false;
            return a._source._symbol == sv && a._detectionMode == mode;
        });
    }

    /// <summary>
    /// Among symbol entries with the given mode, keeps the one paying most for count symbols, so
    /// count 3 compares index 2 of each array. Only amounts above zero can win: null comes back
    /// when none is positive, and on a tie the earlier entry stays.
    /// </summary>
    public Entry GetHighestPayoutWithDetectionMode(int count, DetectionMode mode)
    {
        double highest = 0;
        Entry highestEntry = null;

        for (int i = 0; i < _payOuts.Count; i++)
        {
            Entry e = _payOuts[i];
            if (e._detectionMode != mode) continue;

            if (e._source._type != Source.Type.SymbolValue) continue;

            // The count > 0 check stops count - 1 from becoming a negative index.
            if (e._payouts.Length > count - 1 && count > 0)
            {
                if (e._payouts[count - 1] > highest)
                {
                    highest = e._payouts[count - 1];
                    highestEntry = e;
                }
            }
        }

        return highestEntry;
    }

    public bool ContainsPayout(SymbolValue sv)
    {
        return GetPayout(sv) != null;
    }

    public Entry GetPayoutForGroup(string groupName)
    {
        return _payOuts.Find(delegate (Entry a)
        {
            return a._source._type == Source.Type.SymbolsGroup && a._source._name == groupName;
        });
    }

    /// <summary>
    /// Builds a new list on each call, so adding or removing items in it leaves _payOuts unchanged.
    /// </summary>
    public List<Entry> GetGroupPayouts()
    {
        List<Entry> tmp = new List<Entry>();
        foreach (Entry e in _payOuts)
            if (e._source._type == Source.Type.SymbolsGroup) tmp.Add(e);
        return tmp;
    }

    public Entry GetPayoutForCombination(string name)
    {
        return _payOuts.Find(delegate (Entry a)
        {
            return a._source._type == Source.Type.Combination && a._source._name == name;
        });
    }

    public bool ContainsPayoutForGroup(string groupName)
    {
        return GetPayoutForGroup(groupName) != null;
    }

    public class Source
    {
        public enum Type
        {
            SymbolValue,
            SymbolsGroup,
            Combination,
        }

        public Type _type;
        public SymbolValue _symbol;
        public List<SymbolValue> _symbols = null;
        public string _name = string.Empty;

        public static Source CreateSymbol(SymbolValue symbol)
        {
            Source s = new Source();
            s._symbol = symbol;
            s._type = Source.Type.SymbolValue;
            s._name = symbol.ToString();
            return s;
        }

        public static Source CreateGroup(string name, List<SymbolValue> sy)
        {
            Source s = new Source();
            s._type = Source.Type.SymbolsGroup;
            s._name = name;
            s._symbols = sy;
            // A group's _symbol is set to its first listed symbol; an empty list logs an error and
            // leaves _symbol at its default.
            if (sy.Count > 0) s._symbol = sy[0];
            else FC.Debug.LogError("Bad symbol list for group: " + name);
            return s;
        }

        public static Source CreateCombination(string name, SymbolValue winSymbol)
        {
            Source s = new Source();
            s._type = Source.Type.Combination;
            s._name = name;
            s._symbol = winSymbol;
            return s;
        }
    }

    public enum DetectionMode
    {
        OnLeft = 0,
        OnAny = 1,
    }

    public class Entry
    {
        public Source _source;

        // Payout per symbol count
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble[] _payouts;

        // Payout detection mode
        public DetectionMode _detectionMode;

        /// <summary>
        /// count is 1-based, so count 1 reads _payouts[0]; zero, negative or too-large counts, or a
        /// null array, give 0.
        /// </summary>
        public double GetPayout(int count)
        {
            if (_payouts == null) return 0;

            if (count > 0 && count - 1 < _payouts.Length)
            {
                return _payouts[count - 1];
            }

            return 0;
        }
    }
}
