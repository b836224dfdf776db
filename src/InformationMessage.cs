using System;

/// <summary>
/// One hint for the machine's message bar: its text (with %TOKEN% placeholders, and [ ] around
/// parts dropped when a placeholder in them is empty), the events it may show on, the condition
/// that must hold, and how messages of the same event take turns.
/// </summary>
[Serializable]
public class InformationMessage
{
    [Flags]
    public enum ShowEvent
    {
        OnLoad = 1,
        OnSpin = 2,
        OnNoWin = 4,
        OnWin = 8,
        OnWinFS = 16,
    }

    public enum Condition
    {
        None,
        ShowProgressiveDetails,
        NumberOfSymbolsEqualTo,
        NumberOfSymbolsGreaterThan,
        BettingMax,
        NotBettingMax,
        LevelUpPercentGreaterThan,
        BonusGamePlaysGreaterThan,
        FreeSpinsWonGreaterThan,
        PayoutGreaterThan,
    }

    /// <summary>
    /// ShuffleBag: messages of an event show in random order, each once per round; OrderedList:
    /// the first whose condition holds shows.
    /// </summary>
    public enum Storage
    {
        ShuffleBag,
        OrderedList,
    }

    /// <summary>
    /// A number for a condition, written either as a number or as a symbol value.
    /// </summary>
    [Serializable]
    public struct Argument
    {
        public float _value;

        public static implicit operator Argument(float value)
        {
            return new Argument { _value = value };
        }

        public static implicit operator Argument(SymbolValue value)
        {
            return new Argument { _value = (int)value };
        }
    }

    public string _text;
    public ShowEvent _showEvent;
    public Condition _condition;
    public Argument _arg1;
    public SymbolValue _arg2;
    public Storage _storage;
}
