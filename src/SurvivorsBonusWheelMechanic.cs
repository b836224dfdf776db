/*
 * Computes the whole survivors wheel bonus in one go when a base spin ends with the bonus
 * triggered, then pays the total as credits and reports it for tournaments and tracking. A tuning
 * table parsed once in Init gives, for each player survivor, slice and round, a prize type, value
 * and weight. Each simulated spin draws a weighted slice for the player and shifts it by
 * per-survivor offsets, so every active survivor wins its own slice; the prizes are then applied.
 * A team-up activates the next survivor, adds a spin and raises the round, which swaps in that
 * round's slices and weights. The results and slice sets remain on public fields after the run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

public class SurvivorsBonusWheelMechanic : CustomMechanics 
{
    private SlotMachine _sm;
    private SurvivorsBonusTrigger _bonusTriggerModel;
    
    /// <summary>
    /// Columns holding the 1-based survivor and slice numbers in each tuning row; the prize
    /// triplets start at column 2.
    /// </summary>
    private const Int32 SURVIVOR_COL = 0;
    private const Int32 SLICE_COL = 1;
    [SerializeField, TextArea] private String _tuningData;
    /// <summary>
    /// Indexed [player survivor, slice, round]. The third size is _numberOfSurvivors because each
    /// team-up raises the round by one, up to _numberOfSurvivors - 1.
    /// </summary>
    private WheelSliceData[,,] _parsedTuningData;
    [SerializeField] private Int32 _numberOfSurvivors = 4;
    [SerializeField] private Int32 _numberOfSlices = 18;

    /// <summary>
    /// Round-0 slices for the player survivor, filled by SetupRound; _currentSliceSet follows Round
    /// as it changes.
    /// </summary>
    public WheelSliceData[] _initialSliceSet;
    public WheelSliceData[] _currentSliceSet;

    public const Int32 STARTING_SPINS = 3;
    private Int32 _spins;
    public double _winnings { get; private set; }
    public double _credits { get; private set; }

    [NonSerialized]
    public Int32 _playerSurvivorId;
    private Int32 _round;
    private Boolean[] _survivorsActivated = new Boolean[0];

    public List<SpinResult> _spinResults = new List<SpinResult>();

    /// <summary>
    /// Offset of each survivor's pointer from the target slice, counted in slices; it needs an
    /// entry for every survivor id.
    /// </summary>
    [SerializeField] private Int32[] _survivorSliceOffsets = new Int32[0];

    private WeightedItems<int> _sliceWeightedItems = new WeightedItems<int>();
    
    // Debug
    private Boolean _forceTeamUp;
    private Boolean _forceJackpot;
    
    /// <summary>
    /// Parsing happens only here, so later edits to _tuningData have no effect. The two
    /// subscriptions are removed in Unload, and the two methods must stay paired.
    /// </summary>
    protected override void Init() 
    {
        _sm = SlotMachine.instance;
        _bonusTriggerModel = _sm._model.GetCustomMechanics<SurvivorsBonusTrigger>();
        
        _model.OnEndOfSpin += OnEndOfSpin;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;

        ParseTuningData();
    }

    public override void Unload()
    {
        base.Unload();
        _model.OnEndOfSpin -= OnEndOfSpin;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
    }

    private void OnEndOfSpin()
    {
        if (_bonusTriggerModel._bonusTriggered)
        {
            double simSpinResults = RunSimulation();

            if (DebugGameplayTracker.instance != null)
            {
                // For debug tracking, 99 more runs are added and the sum is divided by 100. The
                // paid amount becomes that average, while _spinResults and the slice sets hold
                // only the last run.
                if (DebugGameplayTracker.instance._bonus100)
                {
                    for (Int32 i = 1; i < 100; i++)
                        simSpinResults = simSpinResults + RunSimulation();
                    simSpinResults = simSpinResults / 100;
                }
                DebugGameplayTracker.instance.AddBonusGameWin(simSpinResults);
            }

            // Rewards
            Brain.instance._credits.AddCredits(simSpinResults,false,CreditBalanceModel.Giver.SlotMachineWin);
            if (!SlotMachine.instance._simulatorAnyRunning)
            {
                var summary = _sm._model._currentSpinResultSummary;
                
                if (TournamentDataManager.instance.IsTournamentKeyStillValid(summary._tournamentKey))
                {
                    summary._tournamentPoints = simSpinResults;
                    TournamentDataManager.instance.AddPointsToModel(simSpinResults);
                }
                
                SlotMachine.instance._spinTracking.AddFeatureWin(new TrackingEvent(TrackingEventCategory.play,
                    TrackingEventType.feature_win)
                {
                    feature = _sm._themeId + "_Wheel",
                    val = _round,
                    val2 = _spinResults.Count,
                    coin_source = (ulong) (TournamentDataManager.instance.GuamStyleTournamentPoints()
                        ? 0
                        : (Int64) (UInt64) simSpinResults),
                    tournament_gems_source =
                        (UInt64) TournamentDataManager.instance.GetTournamentPointsForPayout(simSpinResults)
                }, (UInt64) _credits);
                
                summary.SetMechanicData<bool>("SKIP_RATIO_VERIFY", true);
            }
        }
    }

    /// <summary>
    /// Order matters. SetupSurvivors sets the player id that SetupRound, SetupWeights and
    /// SetupSliceSet index by. SetupSpinResults resets the winnings, spins and bet credits before
    /// the spins are simulated.
    /// </summary>
    private Double RunSimulation()
    {
        SetupSurvivors();
        SetupRound();
        SetupWeights();
        SetupSliceSet();
        SetupSpinResults();
        return SimulateSpins();
    }

    /// <summary>
    /// Each row holds the survivor and slice numbers, then one type, value and weight triplet per
    /// round. Round r sits in columns 2+3r, 3+3r and 4+3r, so with 4 survivors a row needs 14
    /// columns. Types parse case-insensitively and numbers with the invariant culture; a malformed
    /// field throws. Cells with no row keep the struct default, whose weight is 0.
    /// </summary>
    private void ParseTuningData()
    {
        _parsedTuningData = new WheelSliceData[_numberOfSurvivors, _numberOfSlices, _numberOfSurvivors];
        String[] dataRows = _tuningData.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);

        for (Int32 i = 0, dataRowsLength = dataRows.Length; i < dataRowsLength; i++)
        {
            String[] data = dataRows[i].Split(',');
            Int32 rowSurvivor = Int32.Parse(data[SURVIVOR_COL]) - 1;
            Int32 rowSlice = Int32.Parse(data[SLICE_COL]) - 1;

            for (Int32 survivor = 0; survivor < _numberOfSurvivors; survivor++)
            {
                // The loop index fills the round dimension of the table.
                Int32 survivorOffset = survivor * 3;
                _parsedTuningData[rowSurvivor, rowSlice, survivor] = new WheelSliceData((BonusWheelPrizeType)Enum.Parse(typeof(BonusWheelPrizeType), data[2 + survivorOffset], true), double.Parse(data[3 + survivorOffset], CultureInfo.InvariantCulture), int.Parse(data[4 + survivorOffset], CultureInfo.InvariantCulture));
            }
        }
    }

    private void SetupSpinResults()
    {
        _spinResults = new List<SpinResult>();

        _winnings = 0;
        _spins = STARTING_SPINS;
        // The bet size that every coin and jackpot prize multiplies comes from the trigger model
        // at simulation time.
        _credits = _bonusTriggerModel._bonusCredits;
    }

    /// <summary>
    /// Loops until no spins remain. Team-ups and extra-spin slices add to _spins inside the loop,
    /// so the count can grow while spinning.
    /// </summary>
    private Double SimulateSpins()
    {
        while (_spins > 0)
        {
            _spins--;

            Int32 targetSlice = DetermineTargetSlice();
            WinningSliceData[] winningSlices = GetWinningSlices(targetSlice);
            SpinResult spinResult = ProcessSpinResults(winningSlices);
            spinResult.targetSlice = targetSlice;
            spinResult.winningSlices = winningSlices;
            _spinResults.Add(spinResult);
        }

        return _winnings;
    }

    /// <summary>
    /// Subtracts the player's offset so that the player's pointer lands on the drawn slice. With 18
    /// slices, an offset of 4 and a drawn slice of 2, the target is Wrap(-2, 18) = 16, and
    /// GetWinningSlices gives the player Wrap(16 + 4, 18) = 2.
    /// </summary>
    private Int32 DetermineTargetSlice()
    {
        Int32 playerSliceOffset = _survivorSliceOffsets[_playerSurvivorId];
        Int32 targetSlice = GetSlice() - playerSliceOffset;
        Int32 targetSliceWrapped = Wrap(targetSlice, _numberOfSlices);
        return targetSliceWrapped;
    }

    private Int32 GetSlice()
    {
        // A random item is drawn on every call, even when a debug force overrides it.
        Int32 sliceId = _sliceWeightedItems.GetRandomItem();

        // While the flag is set, every spin returns the first TeamUp slice of the current set; the
        // flag clears only when a set has no such slice. The jackpot force below works the same
        // way.
        if (_forceTeamUp)
        {
            for (Int32 i = 0, length = _currentSliceSet.Length; i < length; i++)
            {
                if (_currentSliceSet[i].type == BonusWheelPrizeType.TeamUp)
                    return i;
            }
            
            _forceTeamUp = false;
        }
        
        if (_forceJackpot)
        {
            for (Int32 i = 0, length = _currentSliceSet.Length; i < length; i++)
            {
                if (_currentSliceSet[i].type == BonusWheelPrizeType.Jackpot)
                    return i;
            }
            
            _forceJackpot = false;
        }
        
        return sliceId;
    }

    /// <summary>
    /// Walks the survivors from the player onward (player 2 of 4 checks 2, 3, 0, 1). For each
    /// active survivor, it adds that survivor's offset to the target slice and wraps the result, so
    /// the player always gets the slice that GetSlice picked.
    /// </summary>
    private WinningSliceData[] GetWinningSlices(Int32 targetSlice)
    {
        List<WinningSliceData> winningSlices = new List<WinningSliceData>();
        
        for (Int32 i = 0; i < _numberOfSurvivors; i++)
        {
            Int32 playerSurvivorOffset = _playerSurvivorId + i;
            Int32 playerSurvivorOffsetWrapped = Wrap(playerSurvivorOffset, _numberOfSurvivors);

            if (_survivorsActivated[playerSurvivorOffsetWrapped])
            {
                Int32 sliceNum = targetSlice + _survivorSliceOffsets[playerSurvivorOffsetWrapped];
                Int32 sliceNumWrapped = Wrap(sliceNum, _numberOfSlices);
                
                winningSlices.Add(new WinningSliceData(playerSurvivorOffsetWrapped, sliceNumWrapped, _currentSliceSet[sliceNumWrapped].type, _currentSliceSet[sliceNumWrapped].value));
            }
        }

        return winningSlices.ToArray();
    }

    public struct WinningSliceData
    {
        public Int32 survivorId;
        public Int32 sliceNum;
        public BonusWheelPrizeType type;
        public double value;

        public WinningSliceData(Int32 survivorId, Int32 sliceNum, BonusWheelPrizeType type, double value)
        {
            this.survivorId = survivorId;
            this.sliceNum = sliceNum;
            this.type = type;
            this.value = value;
        }
    }

    /// <summary>
    /// Record of one simulated spin; survivorsUnlocked maps the slice number that hit TeamUp to the
    /// survivor who joined.
    /// </summary>
    public class SpinResult
    {
        public WheelSliceData[] sliceSet;
        public Int32 targetSlice;
        public WinningSliceData[] winningSlices;
        public Dictionary<Int32, Int32> survivorsUnlocked;

        public SpinResult()
        {
            sliceSet = new WheelSliceData[0];
            targetSlice = 0;
            winningSlices = new WinningSliceData[0];
            survivorsUnlocked = new Dictionary<Int32, Int32>();
        }
    }

    /// <summary>
    /// One tuning cell; its weight feeds the slice draw for its round.
    /// </summary>
    public struct WheelSliceData
    {
        public BonusWheelPrizeType type;
        public double value;
        public Int32 weight;

        public WheelSliceData(BonusWheelPrizeType type, double value, Int32 weight)
        {
            this.type = type;
            this.value = value;
            this.weight = weight;
        }
    }

    /// <summary>
    /// Coin and jackpot prizes both pay value times the bet credits, for example 5 x 200 = 1000. A
    /// team-up activates the next survivor, adds one spin and raises Round, which replaces
    /// _currentSliceSet and the weights at once. This spin's other winning slices were already
    /// read, and sliceSet records the set after any change.
    /// </summary>
    private SpinResult ProcessSpinResults(WinningSliceData[] winningSlices)
    {
        SpinResult spinResults = new SpinResult();
        
        for (Int32 i = 0, length = winningSlices.Length; i < length; i++)
        {
            switch (winningSlices[i].type)
            {
                case BonusWheelPrizeType.CoinValue:
                    _winnings += winningSlices[i].value * _credits;
                    break;
                case BonusWheelPrizeType.Jackpot:
                    _winnings += winningSlices[i].value * _credits;
                    break;
                case BonusWheelPrizeType.TeamUp:
                    Int32 survivorId = GetNextTeamUpSurvivor();
                    TeamUpSurvivor(survivorId);
                    // Dictionary.Add throws on a key that is already present, so each slice number
                    // can record at most one team-up per spin.
                    spinResults.survivorsUnlocked.Add(winningSlices[i].sliceNum, survivorId);
                    _spins++;
                    break;
                case BonusWheelPrizeType.ExtraWheelSpins:
                    // The value is truncated to whole spins, so 2.9 gives 2.
                    _spins += (Int32)winningSlices[i].value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        spinResults.sliceSet = _currentSliceSet;

        return spinResults;
    }

    private void SetupSurvivors()
    {
        // Reads the player from the trigger view's instance, so that view must exist when the
        // bonus is simulated.
        _playerSurvivorId = SurvivorsBonusTriggerView._instance._playerSurvivorId;
        _survivorsActivated = new Boolean[_numberOfSurvivors];
        _survivorsActivated[_playerSurvivorId] = true;
    }

    /// <summary>
    /// Searches from the player's id onward with wrap-around and returns the first inactive
    /// survivor. For example, player 3 of 4 with survivor 0 active returns 1. Throws if every
    /// survivor is already active.
    /// </summary>
    private Int32 GetNextTeamUpSurvivor()
    {
        for (Int32 i = 0, length = _survivorsActivated.Length; i < length; i++)
        {
            Int32 index = _playerSurvivorId + i;
            Int32 wrappedIndex = Wrap(index, _survivorsActivated.Length);

            if (!_survivorsActivated[wrappedIndex])
            {
                return wrappedIndex;
            }
        }

        throw new Exception("[SurvivorsBonusWheelMechanic] All survivors are already activated!");
    }

    private void TeamUpSurvivor(Int32 survivorId)
    {
        // The guard keeps Round counting only new activations.
        if (!_survivorsActivated[survivorId])
        {
            _survivorsActivated[survivorId] = true;
            Round++;
        }
    }

    #region Slices

    /// <summary>
    /// Every assignment rebuilds the weights and the current slice set for the new round, including
    /// SetupRound's reset to 0.
    /// </summary>
    private Int32 Round
    {
        get { return _round; }
        set
        {
            _round = value;
            RoundChanged();
        }
    }

    private void SetupRound()
    {
        Round = 0;

        _initialSliceSet = new WheelSliceData[_numberOfSlices];

        for (Int32 i = 0; i < _numberOfSlices; i++)
        {
            _initialSliceSet[i] = _parsedTuningData[_playerSurvivorId, i, 0];
        }
    }

    private void RoundChanged()
    {
        SetupWeights();
        SetupSliceSet();
    }

    private void SetupSliceSet()
    {
        _currentSliceSet = new WheelSliceData[_numberOfSlices];

        for (Int32 i = 0; i < _numberOfSlices; i++)
        {
            // Round must stay below _numberOfSurvivors, or this lookup goes out of range.
            _currentSliceSet[i] = _parsedTuningData[_playerSurvivorId, i, Round];
        }
    }

    private void SetupWeights()
    {
        _sliceWeightedItems = new WeightedItems<int>();

        for(Int32 i = 0; i < _numberOfSlices; i++)
        {
            Int32 sliceWeight = _parsedTuningData[_playerSurvivorId, i, Round].weight;
            _sliceWeightedItems.Add(i, sliceWeight);
        }
    }

    #endregion
    
    #region Debug
    
    private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        buttons.Add(debug.AddButton("Force Wheel 4th Round", Force4thRound, true));
        buttons.Add(debug.AddButton("Force Wheel Jackpot 3x", ForceJackpot, true));
    }

    /// <summary>
    /// Sets the force flag before ForceBonus, so the next simulation lands on a TeamUp slice on
    /// each spin while the current set has one.
    /// </summary>
    private void Force4thRound()
    {
        _forceTeamUp = true;
        _bonusTriggerModel.ForceBonus();
        DebugButtonsHandler.Hide();
    }

    private void ForceJackpot()
    {
        _forceJackpot = true;
        _bonusTriggerModel.ForceBonus();
        DebugButtonsHandler.Hide();
    }
    
    #endregion

    /// <summary>
    /// Modulo that stays within 0..length-1 for negative input too: Wrap(-2, 18) = 16 and Wrap(20,
    /// 18) = 2. A length of 0 throws DivideByZeroException.
    /// </summary>
    public static Int32 Wrap(Int32 index, Int32 length)
    {
        return (index % length + length) % length;
    }
}
