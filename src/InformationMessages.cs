/*
 * Chooses and fills in the text for the machine's message bar. Machine events (load, spin start,
 * spin result) are mapped to a show event, and ShowFor picks a message for it. It tries the
 * ordered messages first, then a per-event shuffle bag. Fill then swaps %TOKENS% for live values
 * from the machine model, the last spin summary and the best winning line. _lastSummary is shared
 * state: it is set by OnSpinResult and cleared by OnSpinStart, so summary-based conditions and
 * tokens only have values between a result and the next spin.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Picks the hints shown in the machine's message bar (InformationMessagesSwitcher) from the
/// default messages: on load, on each spin, and after a spin with or without a win (free spin
/// wins separately). Callers also show their own text, a winning line, or the out-of-coins hint,
/// and switch the bar to the last-win counter.
/// </summary>
public class InformationMessages : MonoBehaviour
{
    const string OUT_OF_COINS_MESSAGE = "Out of coins! Visit the store for more.";
    /// <summary>
    /// Matches a token such as %WIN_AMOUNT%; group 1 holds the bare name, which GetToken looks up.
    /// </summary>
    static readonly Regex TOKEN = new Regex("%([A-Z_]+)%");
    /// <summary>
    /// Matches one bracketed optional part with no nested brackets; group 1 is the inner text. With
    /// nested brackets only the innermost pair matches.
    /// </summary>
    static readonly Regex OPTIONAL_PART = new Regex(@"\[([^\[\]]*)\]");

    public static InformationMessages instance;

    readonly List<InformationMessage> _messages = new List<InformationMessage>();
    /// <summary>
    /// Each bag is keyed by the exact ShowEvent value passed to ShowFor. It holds the shuffle-bag
    /// messages not yet shown for that event, and is refilled and reshuffled only when empty.
    /// </summary>
    readonly Dictionary<InformationMessage.ShowEvent, List<InformationMessage>> _shuffleBags = new Dictionary<InformationMessage.ShowEvent, List<InformationMessage>>();
    SlotMachine _slotMachine;
    SpinResultSummary _lastSummary;
    InformationMessagesSwitcher _switcher;

    void Awake()
    {
        instance = this;
        // The defaults come from a temporary ScriptableObject instance: its message list is copied
        // into _messages and the instance is destroyed right away.
        DefaultInformationMessages defaults = ScriptableObject.CreateInstance<DefaultInformationMessages>();
        if (defaults._defaultMessages != null)
        {
            _messages.AddRange(defaults._defaultMessages);
        }
        Destroy(defaults);
    }

    void Start()
    {
        // The events are subscribed only if the machine exists by Start. Without one, no automatic
        // messages ever appear, though the caller-facing methods still work.
        _slotMachine = SlotMachine.instance;
        if (_slotMachine == null)
        {
            return;
        }
        _slotMachine.OnLoad += OnMachineLoad;
        _slotMachine.OnSpinStart += OnSpinStart;
        _slotMachine.OnAfterSpinResultCalculation += OnSpinResult;
    }

    /// <summary>
    /// Unsubscribes from the same machine it subscribed to, and clears the static instance only if
    /// it still points here.
    /// </summary>
    void OnDestroy()
    {
        if (_slotMachine != null)
        {
            _slotMachine.OnLoad -= OnMachineLoad;
            _slotMachine.OnSpinStart -= OnSpinStart;
            _slotMachine.OnAfterSpinResultCalculation -= OnSpinResult;
        }
        if (instance == this)
        {
            instance = null;
        }
    }

    #region Shown by callers

    public void ShowCustomMessage(string message)
    {
        InformationMessagesSwitcher switcher = GetSwitcher();
        if (switcher != null)
        {
            switcher.ShowMessage(message);
        }
    }

    /// <summary>
    /// Describes a winning line: "WIN 1,500: 3 of a Kind Seven pays 1,500".
    /// </summary>
    public void ShowPayline(PaylineResult result)
    {
        // The first OnWin message with a PayoutGreaterThan condition is used as the template for a
        // line description. Its condition is not checked here, only its type. Without such a
        // message the fallback shows just the amount, or only "WIN" when the amount token is
        // empty.
        InformationMessage message = FindFirst(InformationMessage.ShowEvent.OnWin, m => m._condition == InformationMessage.Condition.PayoutGreaterThan);
        string text = message != null ? message._text : "WIN [%WIN_AMOUNT%]";
        ShowCustomMessage(Fill(text, result));
    }

    public void ShowOutOfCoins()
    {
        ShowCustomMessage(OUT_OF_COINS_MESSAGE);
    }

    /// <summary>
    /// Shows the last-win counter in the bar instead of messages, or (false) the messages again.
    /// </summary>
    public void ForceLastWinCountUp(bool show = true)
    {
        InformationMessagesSwitcher switcher = GetSwitcher();
        if (switcher != null)
        {
            switcher.SetLastWinShown(show);
        }
    }

    #endregion

    #region Events

    void OnMachineLoad(SlotMachineThemeConfig themeConfig)
    {
        // After a load the cached switcher may belong to the previous machine's UI, so it is
        // dropped and looked up again. The bags are emptied so they are rebuilt from the full
        // message list.
        _switcher = null;
        _shuffleBags.Clear();
        ShowFor(InformationMessage.ShowEvent.OnLoad);
    }

    void OnSpinStart()
    {
        // Clearing the summary keeps summary-based conditions (payout, free spins, bonus plays)
        // false for OnSpin messages, so they cannot show figures from the previous spin.
        _lastSummary = null;
        ShowFor(InformationMessage.ShowEvent.OnSpin);
    }

    void OnSpinResult(List<PaylineResult> results, SpinResultSummary summary)
    {
        // Stored before the null check, so a null summary also clears the previous one.
        _lastSummary = summary;
        if (summary == null)
        {
            return;
        }
        bool freeSpin = _slotMachine != null && _slotMachine._model != null && _slotMachine._model._isFreeSpinningOrWonFreeSpins;
        // A spin counts as a win if it paid coins, free spins or minigame plays. Free spins and
        // minigame plays alone still count. The free-spin state of the model then decides between
        // OnWinFS and OnWin.
        if (summary._totalPayout > 0 || summary._freeSpins > 0 || summary._minigamePlays > 0)
        {
            ShowFor(freeSpin ? InformationMessage.ShowEvent.OnWinFS : InformationMessage.ShowEvent.OnWin, results);
        }
        else
        {
            ShowFor(InformationMessage.ShowEvent.OnNoWin);
        }
    }

    void ShowFor(InformationMessage.ShowEvent showEvent, List<PaylineResult> results = null)
    {
        // The best line is the one with the highest payout; on a tie the earlier line stays. It is
        // null for every event except wins, so line tokens and PayoutGreaterThan fail there.
        PaylineResult best = null;
        if (results != null)
        {
            for (int i = 0; i < results.Count; i++)
            {
                if (best == null || results[i]._payOutUnsafe > best._payOutUnsafe)
                {
                    best = results[i];
                }
            }
        }

        // Ordered messages win over the shuffle bag: the first one whose condition holds.
        InformationMessage ordered = FindFirst(showEvent, m => m._storage == InformationMessage.Storage.OrderedList && IsConditionMet(m, best));
        if (ordered != null)
        {
            ShowCustomMessage(Fill(ordered._text, best));
            return;
        }

        // The bag is used only when no ordered message qualifies; if neither yields a message, the
        // bar is left unchanged.
        InformationMessage shuffled = TakeFromBag(showEvent, best);
        if (shuffled != null)
        {
            ShowCustomMessage(Fill(shuffled._text, best));
        }
    }

    InformationMessage FindFirst(InformationMessage.ShowEvent showEvent, System.Func<InformationMessage, bool> match)
    {
        for (int i = 0; i < _messages.Count; i++)
        {
            // ShowEvent is tested as a bit mask, so one message can serve several events; the
            // first match in list order wins.
            if ((_messages[i]._showEvent & showEvent) != 0 && match(_messages[i]))
            {
                return _messages[i];
            }
        }
        return null;
    }

    InformationMessage TakeFromBag(InformationMessage.ShowEvent showEvent, PaylineResult best)
    {
        List<InformationMessage> bag;
        // A missing or used-up bag is rebuilt from every ShuffleBag message for this event. Each
        // message then appears once per round in a random order.
        if (!_shuffleBags.TryGetValue(showEvent, out bag) || bag.Count == 0)
        {
            bag = new List<InformationMessage>();
            for (int i = 0; i < _messages.Count; i++)
            {
                if ((_messages[i]._showEvent & showEvent) != 0 && _messages[i]._storage == InformationMessage.Storage.ShuffleBag)
                {
                    bag.Add(_messages[i]);
                }
            }
            HelperMethods.Shuffle(bag);
            _shuffleBags[showEvent] = bag;
        }
        // The first message in the bag whose condition holds is removed and returned. Messages
        // whose condition fails stay in the bag for later calls, so a bag is refilled only after
        // every message in it has been shown.
        for (int i = 0; i < bag.Count; i++)
        {
            if (IsConditionMet(bag[i], best))
            {
                InformationMessage message = bag[i];
                bag.RemoveAt(i);
                return message;
            }
        }
        return null;
    }

    #endregion

    #region Conditions and text

    bool IsConditionMet(InformationMessage message, PaylineResult best)
    {
        SlotMachineModel model = _slotMachine != null ? _slotMachine._model : null;
        // Every condition reads its threshold from _arg1; the symbol conditions also read the
        // symbol from _arg2.
        float arg = message._arg1._value;
        switch (message._condition)
        {
            case InformationMessage.Condition.None:
                return true;
            case InformationMessage.Condition.BettingMax:
                return model != null && model.IsMaxBetIndex();
            case InformationMessage.Condition.NotBettingMax:
                return model != null && !model.IsMaxBetIndex();
            case InformationMessage.Condition.PayoutGreaterThan:
                // Needs both a total payout above the threshold and a best line. Payouts earned
                // only through free spins or minigames therefore never meet it.
                return _lastSummary != null && _lastSummary._totalPayout > arg && best != null;
            case InformationMessage.Condition.FreeSpinsWonGreaterThan:
                return _lastSummary != null && _lastSummary._freeSpins > 0 && _lastSummary._freeSpins > arg;
            case InformationMessage.Condition.BonusGamePlaysGreaterThan:
                return _lastSummary != null && _lastSummary._minigamePlays > 0 && _lastSummary._minigamePlays > arg;
            case InformationMessage.Condition.NumberOfSymbolsEqualTo:
                // The threshold is rounded to a whole number for the equality test. For example,
                // an arg of 2.6 requires exactly 3 matching symbols on the final board.
                return CountOnBoard(message._arg2) == Mathf.RoundToInt(arg);
            case InformationMessage.Condition.NumberOfSymbolsGreaterThan:
                return CountOnBoard(message._arg2) > arg;
            case InformationMessage.Condition.LevelUpPercentGreaterThan:
                // The value compared is a fraction from 0 to 1 (see GetLevelUpPercent), so the
                // threshold is read on that scale.
                return GetLevelUpPercent() > arg;
            case InformationMessage.Condition.ShowProgressiveDetails:
                return model != null && model._themeConfig != null && TournamentDataManager.instance != null
                    && TournamentDataManager.instance.TryGetProgressiveTournament(model._themeConfig._id) != null;
            default:
                return false;
        }
    }

    /// <summary>
    /// Counts the positions of the symbol on the final board of the last spin. It returns 0 when
    /// the model or the board is not yet available.
    /// </summary>
    int CountOnBoard(SymbolValue symbol)
    {
        SlotMachineModel model = _slotMachine != null ? _slotMachine._model : null;
        if (model == null || model._symbolCollectionManagerModel == null || model._symbolCollectionManagerModel._finalBoard == null)
        {
            return 0;
        }
        return SlotMachineSpinResolverModel.GetSymbolPositions(symbol, model._symbolCollectionManagerModel._finalBoard).Count;
    }

    /// <summary>
    /// Returns progress through the current level as a fraction. For example, with the level
    /// starting at 1,000 XP, the next level at 2,000 and 1,500 XP earned, it gives
    /// (1500-1000)/(2000-1000) = 0.5. It returns 0 when there is no XP model or the span is not
    /// positive.
    /// </summary>
    float GetLevelUpPercent()
    {
        ExpManagerModel xp = _slotMachine != null && _slotMachine._model != null ? _slotMachine._model._xp : null;
        if (xp == null)
        {
            return 0f;
        }
        double levelStart = xp.GetExpForLevel(xp._expLevel);
        double span = xp._nextExpAmount - levelStart;
        return span > 0 ? (float)((xp._expAmount - levelStart) / span) : 0f;
    }

    /// <summary>
    /// Replaces the %TOKENS% of a message; a [ ] part whose token has no value is left out.
    /// </summary>
    string Fill(string text, PaylineResult result)
    {
        // Bracketed parts are resolved first. If any token inside one has a null or empty value,
        // the whole part and its brackets drop out; otherwise only the brackets are removed. For
        // example, "WIN [%WIN_AMOUNT%]" becomes "WIN 1,500" for a 1,500 payout, and "WIN" when
        // there is no line.
        string withOptional = OPTIONAL_PART.Replace(text, m =>
        {
            // Declared inside the lambda, so each bracketed part is judged on its own tokens only.
            bool missing = false;
            string inner = TOKEN.Replace(m.Groups[1].Value, t =>
            {
                string value = GetToken(t.Groups[1].Value, result);
                if (string.IsNullOrEmpty(value))
                {
                    missing = true;
                }
                return value ?? string.Empty;
            });
            return missing ? string.Empty : inner;
        });
        // Tokens outside brackets become empty text when they have no value. Trim removes the
        // spaces that dropped parts or empty tokens leave at either end.
        return TOKEN.Replace(withOptional, t => GetToken(t.Groups[1].Value, result) ?? string.Empty).Trim();
    }

    string GetToken(string token, PaylineResult result)
    {
        SlotMachineModel model = _slotMachine != null ? _slotMachine._model : null;
        switch (token)
        {
            case "SCATTER":
                return SymbolName(SymbolValue.Hi_Scatter);
            case "BONUS":
                return SymbolName(SymbolValue.Hi_Bonus);
            case "WILD":
                return SymbolName(SymbolValue.Hi_Wild);
            case "MAX_LINES":
                // Numbers use the invariant culture, and "N0" adds comma group separators with no
                // decimals. Text therefore looks the same on every device locale.
                return model != null && model._spinResolver != null ? model._spinResolver._numPayLines.ToString(CultureInfo.InvariantCulture) : null;
            case "LINE_TYPE":
                return model != null && model._themeConfig != null && model._themeConfig._use1024Paylines ? "Ways" : "Lines";
            case "BONUS_GAME":
                return model != null && model._themeConfig != null ? model._themeConfig._name : null;
            case "TOURNEY_MIN_BET":
                return model != null ? model._minBetAmount.ToString("N0", CultureInfo.InvariantCulture) : null;
            case "SCATTER_NUM":
                return _lastSummary != null && _lastSummary._freeSpinsPaylines.Count > 0 ? _lastSummary._freeSpinsPaylines[0]._count.ToString(CultureInfo.InvariantCulture) : null;
            case "TOTAL_WIN_AMOUNT":
                return _lastSummary != null ? _lastSummary._totalPayout.ToString("N0", CultureInfo.InvariantCulture) : null;
            case "WIN_AMOUNT":
                return result != null ? result._payOutUnsafe.ToString("N0", CultureInfo.InvariantCulture) : null;
            case "SYMBOL_COUNT":
                return result != null ? result._count.ToString(CultureInfo.InvariantCulture) : null;
            case "SYMBOL_NAME":
                return result != null ? SymbolName(result._symbol) : null;
            case "MULTIPLIER_PREFIX":
                // Both affixes carry their own spacing and appear only when the factor exceeds 1.
                // A line with multiplier 2 and 3 ways reads "2x ... x3 ways"; a factor of 1 leaves
                // the token empty, so a bracketed part around it drops out.
                return result != null && result._multiplier > 1 ? result._multiplier + "x " : null;
            case "RESULT_NUM_WAYS_SUFFIX":
                return result != null && result._accumulate > 1 ? " x" + result._accumulate + " ways" : null;
            default:
                return null;
        }
    }

    string SymbolName(SymbolValue symbol)
    {
        SlotMachineModel model = _slotMachine != null ? _slotMachine._model : null;
        if (model == null || model._symbolCollectionManagerModel == null)
        {
            // Without a symbol collection the enum name of the symbol is used as its display name.
            return symbol.ToString();
        }
        return model._symbolCollectionManagerModel.GetNameForSymbolId(symbol);
    }

    InformationMessagesSwitcher GetSwitcher()
    {
        if (_switcher == null && SlotMachine.instance != null && SlotMachine.instance._uiManagerSlotMachine != null)
        {
            // The lookup includes inactive children and is cached until the next machine load. A
            // failed lookup is retried on every call, because the cache stays null.
            _switcher = SlotMachine.instance._uiManagerSlotMachine.GetComponentInChildren<InformationMessagesSwitcher>(true);
        }
        return _switcher;
    }

    #endregion
}
