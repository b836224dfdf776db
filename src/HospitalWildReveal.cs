/*
 * Decides, once per spin before results are calculated, whether wild symbols on the final board
 * become a credit reveal or a collection reveal. In a credit reveal some wilds become scatters and
 * the rest become cash prizes; in a collection reveal they feed CollectionBonus points. Tuning
 * strings are parsed at Init into base-game and free-spin tables, and the spin type picks which
 * set each roll uses. OnBeforeSpinResultsCalculation clears the per-spin lists and flags, then
 * either rolls locally or copies the outcome from the current server spin.
 * OnPostProcessSpinResults adds the credit total and any free spins to the summary,
 * ModelOnEndOfSpin awards collection points, and the view and credit text read the public lists,
 * flags and prize lookups during playback.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HospitalWildReveal : CustomMechanics
{

    /// <summary>
    /// Smallest wild count on the board that can start a credit reveal; _maxWildAllowed caps both
    /// kinds of reveal.
    /// </summary>
    public int _minWildRequirement = 5;
    /// <summary>
    /// Three lines with columns aligned: wild counts, base-game chances, free-spin chances. Each
    /// chance is compared against UnityEngine.Random.value, so it runs from 0 to 1.
    /// </summary>
    [Multiline]
    public string _wildRevealTriggerTuning;

    /// <summary>
    /// The first line lists wild counts; for each wild count a comma-separated line holds one
    /// number per column, and the column position is the scatter count drawn.
    /// </summary>
    [Multiline]
    public string _scatterPrizeTuning;
    /// <summary>
    /// Line one holds prize amounts at the payout base bet; line two holds the number paired with
    /// each prize, by column, in the weighted pick.
    /// </summary>
    [Multiline]
    public string _creditPrizeTuningBase;
    [Multiline]
    public string _scatterPrizeTuningFree;
    [Multiline]
    public string _creditPrizeTuningFree;
    /// <summary>
    /// Wild count needed before a collection reveal is rolled; that roll only happens when no
    /// credit reveal occurred and the spin is not a free spin.
    /// </summary>
    public int _minCollectionWildRequirement = 3;
    public int _maxWildAllowed = 9;
    /// <summary>
    /// Percent chance from 0 to 100, tested as Random.value * 100 &lt; this, so 0 never triggers
    /// except through the debug button.
    /// </summary>
    public double _collectionRevealPercentage = 0;

	[HideInInspector]
	public bool _doCreditReveal;
	[HideInInspector]
	public bool _doCollectionReveal;

	/// <summary>
	/// Per-spin results, cleared before each spin and read by the view to place animations.
	/// _creditPositions first collects every wild; scatters and collection reveals then move
	/// entries out of it.
	/// </summary>
	public System.Collections.Generic.List<SymbolPosition> _scatterPositions = new System.Collections.Generic.List<SymbolPosition>();
    public System.Collections.Generic.List<SymbolPosition> _creditPositions = new System.Collections.Generic.List<SymbolPosition>();
    /// <summary>
    /// Indices into the active prize list, one per credit position in the same order;
    /// GetPrizeAmount and GetNextPrizeAmount index this list.
    /// </summary>
    public System.Collections.Generic.List<int> _creditPrizeIndicies = new System.Collections.Generic.List<int>();
    public System.Collections.Generic.List<SymbolPosition> _collectionPositions = new System.Collections.Generic.List<SymbolPosition>();

    /// <summary>
    /// Wilds converted by the current reveal, scatters included.
    /// </summary>
    private int _numReveals;
    private System.Collections.Generic.Dictionary<int, float> _wildRevealChanceBase;
    private System.Collections.Generic.Dictionary<int, WeightedItems<int>> _numScattersBase;
    private WeightedItems<int> _creditPrizeIndiciesBase;
    private System.Collections.Generic.List<double> _creditPrizesBase;
    private System.Collections.Generic.Dictionary<int, float> _wildRevealChanceFree;
    private System.Collections.Generic.Dictionary<int, WeightedItems<int>> _numScattersFree;
    private WeightedItems<int> _creditPrizeIndiciesFree;
    private System.Collections.Generic.List<double> _creditPrizesFree;

    private double _creditWinTotal = 0;
    /// <summary>
    /// Cursor for GetNextPrizeAmount, reset to 0 at the start of each spin.
    /// </summary>
    private int _displayPrizeIndex = 0;

    /// <summary>
    /// Set by the debug buttons to force the next roll, and cleared at end of spin.
    /// </summary>
    private bool _debugCollect = false;
    private bool _debugCreditReveal = false;
    private int _freeSpinsAwarded = 0;
    private int _numScatters;

    /// <summary>
    /// Scales the tuned prize by bet over the payout base value: a prize of 50 with bet 200 and
    /// base 100 gives 100.
    /// </summary>
    public double GetPrizeAmount(int ind)
    {
        var prizes = (_model._spinType == SlotMachineModel.SpinType.FreeSpin) ? _creditPrizesFree : _creditPrizesBase;
        return prizes[_creditPrizeIndicies[ind]] * ((double)SlotMachine.instance._model._lastBetAmount / PaylineResult.GetPayoutBaseValue());
    }

    /// <summary>
    /// Each call consumes the next prize index, so the n-th credit text created in a spin shows the
    /// n-th prize; callers must not exceed the spin's count of credit prizes.
    /// </summary>
    public double GetNextPrizeAmount()
    {
        var prizes = (_model._spinType == SlotMachineModel.SpinType.FreeSpin) ? _creditPrizesFree : _creditPrizesBase;
        var amount = prizes[_creditPrizeIndicies[_displayPrizeIndex]] * ((double)SlotMachine.instance._model._lastBetAmount / PaylineResult.GetPayoutBaseValue());
        _displayPrizeIndex++;
        return amount;
    }

    public bool ScatterTriggered
    {
        // Compares this spin's scatter count with the theme's scatter win count.
        get { return _scatterPositions.Count >= SlotMachine.instance._themeConfig._scatterWinCount; }
    }

    /// <summary>
    /// Tuning is parsed before callbacks are hooked, so the tables exist before any spin event
    /// arrives.
    /// </summary>
    protected override void Init()
    {
        base.Init();
        ParseTuning();
        AddCallbacks();
    }

    public override void Unload()
    {
        base.Unload();

        RemoveCallbacks();
    }

    private void AddCallbacks()
    {
        SlotMachine.instance._model.OnSpinReels += OnSpinReels;
        _model.OnBeforeSpinResultsCalculation += OnBeforeSpinResultsCalculation;
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
        _model.OnEndOfSpin += ModelOnEndOfSpin;
        // Registers a forced-win check for BonusCounter that reports whether this spin is a
        // collection reveal.
        Brain.instance._slotMachineModel._symbolCollectionManagerModel._forcedWinMechanic.Add(ForcedWinType.BonusCounter, () => { return _doCollectionReveal; });
    }

    private void RemoveCallbacks()
    {
        SlotMachine.instance._model.OnSpinReels -= OnSpinReels;
        _model.OnBeforeSpinResultsCalculation -= OnBeforeSpinResultsCalculation;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
        _model.OnEndOfSpin -= ModelOnEndOfSpin;
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        Brain.instance._slotMachineModel._symbolCollectionManagerModel._forcedWinMechanic.Remove(ForcedWinType.BonusCounter);
    }

    /// <summary>
    /// Builds fresh tables for the Parse methods to fill; malformed numbers or too few lines make
    /// the int, float or double Parse calls or the array indexing throw.
    /// </summary>
    private void ParseTuning()
    {
        _wildRevealChanceBase = new System.Collections.Generic.Dictionary<int, float>();
        _wildRevealChanceFree = new System.Collections.Generic.Dictionary<int, float>();
        ParseRevealChanceTuningData(_wildRevealTriggerTuning, ref _wildRevealChanceBase, ref _wildRevealChanceFree);

        _numScattersBase = new System.Collections.Generic.Dictionary<int, WeightedItems<int>>();
        _numScattersFree = new System.Collections.Generic.Dictionary<int, WeightedItems<int>>();
        ParseScatterPrizeTuningData(_scatterPrizeTuning, ref _numScattersBase);
        ParseScatterPrizeTuningData(_scatterPrizeTuningFree, ref _numScattersFree);

        _creditPrizeIndiciesBase = new WeightedItems<int>();
        _creditPrizeIndiciesFree = new WeightedItems<int>();
        _creditPrizesBase = new System.Collections.Generic.List<double>();
        _creditPrizesFree = new System.Collections.Generic.List<double>();
        ParseCreditPrizeTuningData(_creditPrizeTuningBase, ref _creditPrizeIndiciesBase, ref _creditPrizesBase);
        ParseCreditPrizeTuningData(_creditPrizeTuningFree, ref _creditPrizeIndiciesFree, ref _creditPrizesFree);
    }

    private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, System.Collections.Generic.List<DebugButton> buttons)
    {
        buttons.Add(debug.AddButton("Collection Reveal", () =>
        {
            // Forces a spin that rolls a collection reveal; _debugCollect overrides the percentage
            // roll.
            h.ForceCustom(() => { return _doCollectionReveal == true; });
            _debugCollect = true;
        }));

        buttons.Add(debug.AddButton("Wild Reveal", () =>
        {
            // Forces a credit-reveal spin with fewer than 3 scatters and sets the flag that makes
            // ProcessWildReveal succeed whatever its chance.
            h.ForceCustom(() => { return _numReveals >= _minWildRequirement && _numReveals <= _maxWildAllowed && !SlotMachine.instance._model.GetCustomMechanics<WildReelNudge>()._doNudge && (_doCreditReveal && _numScatters < 3); });
            _debugCreditReveal = true;
        }));

        buttons.Add(debug.AddButton("Wild Reveal W/Free Spins", () =>
        {
            h.ForceCustom(() => { return ScatterTriggered == true; });

        }));
    }

    private void OnPostProcessSpinResults(System.Collections.Generic.List<PaylineResult> paylines, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        if (_doCreditReveal)
        {
            // Credit prizes are paid on top of the payline payout.
            summary._totalPayout += _creditWinTotal;

            if (ScatterTriggered)
            {
                var customFreeSpinsMech = SlotMachine.instance._model.GetCustomMechanics<CustomFreeSpins>();
                int fs = 0;
                // Reveals minus credit positions is the scatter count: 6 reveals with 3 credits
                // gives 3 and picks _on3Amount. Counts outside 2 to 10 award 0 spins.
                int creditsReveals = _numReveals - _creditPositions.Count;
                switch (creditsReveals)
                {
                    case 2: fs = customFreeSpinsMech._on2Amount; break;
                    case 3: fs = customFreeSpinsMech._on3Amount; break;
                    case 4: fs = customFreeSpinsMech._on4Amount; break;
                    case 5: fs = customFreeSpinsMech._on5Amount; break;
                    case 6: fs = customFreeSpinsMech._on6Amount; break;
                    case 7: fs = customFreeSpinsMech._on7Amount; break;
                    case 8: fs = customFreeSpinsMech._on8Amount; break;
                    case 9: fs = customFreeSpinsMech._on9Amount; break;
                    case 10: fs = customFreeSpinsMech._on10Amount; break;
                }

                _freeSpinsAwarded = fs;
                summary._freeSpins = _freeSpinsAwarded;
                // The whole payout, credit prizes included, is also stored as
                // _bigWinIgnoredPayout.
                summary._bigWinIgnoredPayout = summary._totalPayout;
            }
        }
    }

    private void ModelOnEndOfSpin()
    {
        if (_doCollectionReveal)
        {
            var collectionBonus = SlotMachine.instance._model.GetCustomMechanics<CollectionBonus>();
            // One collection point for each revealed position.
            collectionBonus.AddPoints(_collectionPositions.Count);
        }
        // Debug overrides last for one spin only.
        _debugCollect = false;
        _debugCreditReveal = false;
    }

    private void OnBeforeSpinResultsCalculation()
    {
        // All per-spin state must be reset first, because DetermineNumWilds appends to
        // _creditPositions and prize indices are appended in order.
        _creditPositions.Clear();
        _creditPrizeIndicies.Clear();
        _scatterPositions.Clear();
        _collectionPositions.Clear();

        _numReveals = 0;
        _doCreditReveal = false;
        _doCollectionReveal = false;
        _creditWinTotal = 0;
        _displayPrizeIndex = 0;

        if (!ServerSpinsManager.UseServerSpins)
        {
            // No local reveal happens while the wild reel nudge is active or the reels are being
            // edited.
            if (!SlotMachine.instance._model.GetCustomMechanics<WildReelNudge>()._doNudge && !_model._inReelEditMode)
            {
                var numWilds = DetermineNumWilds();
                // With the defaults of 5 and 9, a board of 5 to 9 wilds rolls for a credit reveal,
                // while 3 or 4 wilds can only roll for a collection reveal.
                if (numWilds >= _minWildRequirement && numWilds <= _maxWildAllowed)
                {
                    ProcessWildReveal(numWilds);
                }

                if (!_doCreditReveal && numWilds >= _minCollectionWildRequirement && numWilds <= _maxWildAllowed && _model._spinType != SlotMachineModel.SpinType.FreeSpin)
                {
                    var roll = UnityEngine.Random.value;
                    _doCollectionReveal = roll * 100 < _collectionRevealPercentage || _debugCollect;
                    if (_doCollectionReveal)
                    {
                        ProcessCollectionReveal();
                    }
                }
            }
        }
		else
		{
            var curSpind = ServerSpinsManager.GetCurrentSpin();
            if (curSpind._changedSymbols != null)
            {
                // The server marks a collection reveal with 255 in _newlyLockedReel, and all its
                // changed symbols then become collection positions.
                if (curSpind._newlyLockedReel == 255)
                {
                    _doCollectionReveal = true;
                    _collectionPositions = curSpind._changedSymbols.Map(b => b).ToList();
                }
                else
                {
                    System.Collections.Generic.IEnumerable<SymbolPosition> rev = curSpind._changedSymbols.Map(b => b);
                    System.Collections.Generic.List<SymbolPosition> revealsList = rev != null ? rev.ToArray().ToList<SymbolPosition>() : null;
                    _numReveals = revealsList != null ? revealsList.Count : 0;
                    if (_numReveals > 0)
                    {
                        _doCreditReveal = true;
                        // The server sends the scatter count in _allSymbolTypeReplace and the
                        // prize indices in _reelShiftNewReelSymbols.
                        _numScatters = (int)curSpind._allSymbolTypeReplace;
                        var prizes = (_model._spinType == SlotMachineModel.SpinType.FreeSpin) ? _creditPrizesFree : _creditPrizesBase;
                        _creditPrizeIndicies = curSpind._reelShiftNewReelSymbols.Map(ind => (int)ind).ToList();
                        for (int r = 0; r < revealsList.Count; r++)
                        {
                            SymbolPosition pos = revealsList[r];
                            // The first _numScatters changed symbols are scatters and the rest are
                            // credits: with 5 changes and 2 scatters, positions 0-1 are scatters
                            // and 2-4 are credits using prize indices 0-2.
                            if (r < _numScatters)
                            {
                                _scatterPositions.Add(pos);
                            }
                            else
                            {
                                _creditPositions.Add(pos);
                                // The credit count minus one indexes the prize for the credit just
                                // added.
                                _creditWinTotal += prizes[_creditPrizeIndicies[_creditPositions.Count - 1]] * ((double)SlotMachine.instance._model._lastBetAmount / PaylineResult.GetPayoutBaseValue());
                            }
                        }
                    }
                }
            }
		}
    }

    /// <summary>
    /// Counts Hi_Wild symbols on the final board and records each one as a credit position, so
    /// afterwards _creditPositions holds every wild.
    /// </summary>
    private int DetermineNumWilds()
    {
        var mgr = _model._symbolCollectionManagerModel;
        var board = mgr._finalBoard;
        int numWilds = 0;

        for (int r = 0; r < board.Length; ++r)
        {
            var row = board[r];
            for (int s = 0; s < row.Length; ++s)
            {
                if (row[s]._symbolValue == SymbolValue.Hi_Wild)
                {
                    numWilds++;
                    _creditPositions.Add(new SymbolPosition(r, s));
                }
            }
        }

        return numWilds;
    }

    private void ProcessWildReveal(int numWilds)
    {
        var info = (_model._spinType == SlotMachineModel.SpinType.FreeSpin) ? _wildRevealChanceFree : _wildRevealChanceBase;
        // info must hold an entry for every wild count in the allowed range, or the dictionary
        // lookup throws; a chance of 1 always reveals, since Random.value never exceeds 1.
        _doCreditReveal = info[numWilds] >= UnityEngine.Random.value || _debugCreditReveal;

        if (_doCreditReveal)
        {
            ProcessCreditReveal(numWilds);
        }
    }

    private void ProcessCreditReveal(int numWilds)
    {
        _numReveals = numWilds;
        var numScattersTuning = (_model._spinType == SlotMachineModel.SpinType.FreeSpin) ? _numScattersFree : _numScattersBase;
        // Draws how many of the wilds become scatters from the table for this wild count.
        var scatters = numScattersTuning[_numReveals].GetRandomItem();

        for (int i = 0; i < scatters; i++)
        {
            // Each pass moves a random remaining wild to the scatter list, so no position is
            // picked twice; the scatter draw must not exceed the wild count.
            var randomInd = UnityEngine.Random.Range(0, _creditPositions.Count);
            var pos = _creditPositions[randomInd];
            _scatterPositions.Add(pos);
            _creditPositions.Remove(pos);
        }

        var remaining = _numReveals - scatters;
        if (remaining > 0)
        {
            var creditPrizeIndicies = (_model._spinType == SlotMachineModel.SpinType.FreeSpin) ? _creditPrizeIndiciesFree : _creditPrizeIndiciesBase;
            for (int i = 0; i < remaining; i++)
            {
                var ind = creditPrizeIndicies.GetRandomItem();
                _creditPrizeIndicies.Add(ind);
                // i matches the index just added, because _creditPrizeIndicies was cleared before
                // the spin.
                var amount = GetPrizeAmount(i);
                _creditWinTotal += amount;
            }
        }
    }

    private void ProcessCollectionReveal()
    {
        // Every wild becomes a collection position and the credit list is emptied.
        _collectionPositions.AddRange(_creditPositions);
        _numReveals = _collectionPositions.Count;
        _creditPositions.Clear();
    }

    private void OnSpinReels()
    {
        // Signals the bonus counter when the reels start spinning.
        if (_doCollectionReveal)
            SlotMachine.instance._model.OnBonusCounter(true);
    }

    private void ParseRevealChanceTuningData(string rawInput, ref System.Collections.Generic.Dictionary<int, float> revealTuningBase, ref System.Collections.Generic.Dictionary<int, float> revealTuningFree)
    {
        // Only the first three lines are read, and their columns must line up; a wild count
        // repeated in line one throws on Dictionary.Add.
        var split = rawInput.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.None);
        var scatters = split[0];
        var chanceBase = split[1];
        var chanceFree = split[2];
        var scattersSplit = scatters.Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.None);
        var chanceBaseSplit = chanceBase.Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.None);
        var chanceFreeSplit = chanceFree.Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.None);

        int numWilds = 0;
        for (int i = 0; i < scattersSplit.Length; i++)
        {
            numWilds = int.Parse(scattersSplit[i]);
            var chanceNumB = float.Parse(chanceBaseSplit[i]);
            revealTuningBase.Add(numWilds, chanceNumB);
            var chanceNumF = float.Parse(chanceFreeSplit[i]);
            revealTuningFree.Add(numWilds, chanceNumF);
        }
    }

    private void ParseScatterPrizeTuningData(string rawInput, ref System.Collections.Generic.Dictionary<int, WeightedItems<int>> scatterTuning)
    {
        var split = rawInput.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.None);
        var numWilds = split[0].Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.None);
        for (int i = 0; i < numWilds.Length; i++)
        {
            var num = int.Parse(numWilds[i]);
            scatterTuning.Add(num, new WeightedItems<int>());
            var numSplit = split[i].Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.None);
            for (int j = 0; j < numSplit.Length; j++)
            {
                // Item j is a scatter count, paired with the number in column j.
                scatterTuning[num].Add(j, int.Parse(numSplit[j]));
            }
        }
    }

    private void ParseCreditPrizeTuningData(string rawInput, ref WeightedItems<int> creditPrizeIndicies, ref System.Collections.Generic.List<double> prizes)
    {
        var split = rawInput.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.None);
        var prizeAmounts = split[0].Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.None);
        var prizeIndicies = split[1].Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.None);
        // Item i refers to prizes[i], so a draw yields an index into the prize list; line two
        // needs at least as many columns as line one.
        for (int i = 0; i < prizeAmounts.Length; i++)
        {
            var prize = prizeAmounts[i];
            var ind = prizeIndicies[i];
            prizes.Add(double.Parse(prize));
            creditPrizeIndicies.Add(i, int.Parse(ind));
        }
    }

}
