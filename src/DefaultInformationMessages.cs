/*
 * Defines a ScriptableObject asset, available from the Unity Create menu, whose constructor fills
 * _defaultMessages with thirteen preset InformationMessage entries. Each entry pairs display text
 * with the event that shows it, an optional condition with up to two arguments, and a storage mode
 * of ShuffleBag or OrderedList. One entry is shown on load, two on spin, seven on OnNoWin, and
 * three on OnWin or OnWinFS. Tokens in percent signs and brackets stay in the text exactly as
 * written.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class DefaultInformationMessages : ScriptableObject
{
	public List<InformationMessage> _defaultMessages;

	/// <summary>
	/// Unity runs this constructor when it creates the object, so a newly made asset starts with
	/// these entries, which the inspector can then edit.
	/// </summary>
	public DefaultInformationMessages()
	{
        List<InformationMessage> messages = new List<InformationMessage>();
        messages.Add(new InformationMessage()
        {
            _text = "Playing [%MAX_LINES%] [%LINE_TYPE%] - Good Luck!",
            _showEvent = InformationMessage.ShowEvent.OnLoad,
            _storage = InformationMessage.Storage.ShuffleBag
        });
        // Only a condition is set, no arguments, so _arg1 and _arg2 keep whatever defaults
        // InformationMessage gives them.
        messages.Add(new InformationMessage()
        {
            _text = "Bet %TOURNEY_MIN_BET% or above to win Jackpot",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.ShowProgressiveDetails,
            _storage = InformationMessage.Storage.OrderedList
        });
        // The condition's two arguments are the scatter symbol value minus one and that value
        // itself.
        messages.Add( new InformationMessage()
		{
			_text = "3+ %SCATTER% awards FREE SPINS!",
			_showEvent = InformationMessage.ShowEvent.OnNoWin,
			_condition = InformationMessage.Condition.NumberOfSymbolsEqualTo,
			_arg1 = SymbolValue.Hi_Scatter-1,
			_arg2 = SymbolValue.Hi_Scatter,
			_storage = InformationMessage.Storage.OrderedList
		});
		messages.Add( new InformationMessage()
		{
			_text = "3+ %BONUS% awards the [%BONUS_GAME%] BONUS!",
			_showEvent = InformationMessage.ShowEvent.OnNoWin,
			_condition = InformationMessage.Condition.NumberOfSymbolsEqualTo,
			_arg1 = SymbolValue.Hi_Bonus-1,
			_arg2 = SymbolValue.Hi_Bonus,
			_storage = InformationMessage.Storage.OrderedList
		});
		messages.Add( new InformationMessage()
		{
			_text = "[%WILD%] substitutes for other symbols!!",
			_showEvent = InformationMessage.ShowEvent.OnNoWin,
			_condition = InformationMessage.Condition.NumberOfSymbolsGreaterThan,
			_arg1 = -1,
			_arg2 = SymbolValue.Hi_Wild,
			_storage = InformationMessage.Storage.OrderedList
		});
        // Paired with the NotBettingMax entry further down.
        messages.Add( new InformationMessage() {
			_text = "Spin to Win!",
			_showEvent = InformationMessage.ShowEvent.OnNoWin,
			_condition = InformationMessage.Condition.BettingMax,
			_storage = InformationMessage.Storage.OrderedList
		});
        // The only entry with a fractional argument: 0.75 passed to the level-up percent check.
        messages.Add(new InformationMessage()
        {
            _text = "Bigger Bets Level Up Faster!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.LevelUpPercentGreaterThan,
            _arg1 = 0.75f,
            _storage = InformationMessage.Storage.OrderedList
        });
        messages.Add(new InformationMessage() {
			_text = "Bet Big to Win Big!",
			_showEvent = InformationMessage.ShowEvent.OnNoWin,
			_condition = InformationMessage.Condition.NotBettingMax,
			_storage = InformationMessage.Storage.OrderedList
        });
        // The two OnSpin entries and the OnLoad entry use ShuffleBag storage; every other entry
        // uses OrderedList.
        messages.Add(new InformationMessage()
        {
            _text = "Bet Big! Win Big!",
            _showEvent = InformationMessage.ShowEvent.OnSpin,
            _storage = InformationMessage.Storage.ShuffleBag
        });
        messages.Add(new InformationMessage()
        {
            _text = "Good Luck!",
            _showEvent = InformationMessage.ShowEvent.OnSpin,
            _storage = InformationMessage.Storage.ShuffleBag
        });
        // Same text as the earlier bonus entry, but shown on a win and tied to the bonus game play
        // count instead of a symbol count.
        messages.Add( new InformationMessage()
		{
			_text = "3+ %BONUS% awards the [%BONUS_GAME%] BONUS!",
			_showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
			_condition = InformationMessage.Condition.BonusGamePlaysGreaterThan,
			_arg1 = -1,
			_storage = InformationMessage.Storage.OrderedList
		});
		messages.Add( new InformationMessage()
		{
			_text = "[%SCATTER_NUM%]x [%SCATTER%] awards FREE SPINS!",
			_showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
			_condition = InformationMessage.Condition.FreeSpinsWonGreaterThan,
			_arg1 = -1,
			_storage = InformationMessage.Storage.OrderedList
		});
		// The longest template, carrying six bracketed tokens.
		messages.Add( new InformationMessage()
		{
			_text = "WIN [%TOTAL_WIN_AMOUNT%]: [%MULTIPLIER_PREFIX%][%SYMBOL_COUNT%] of a Kind [%SYMBOL_NAME%] pays [%WIN_AMOUNT%][%RESULT_NUM_WAYS_SUFFIX%]",
			_showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
			_condition = InformationMessage.Condition.PayoutGreaterThan,
			_arg1 = -1,
			_storage = InformationMessage.Storage.OrderedList
		});
        // Assigned only after the whole list has been built.
        _defaultMessages = messages;
    }
}
