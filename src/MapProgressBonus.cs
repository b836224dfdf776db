/*
 * Tracks progress toward map-step prizes. At the end of each spin it counts the tuned symbol on
 * the final board and adds that count to persisted points. Once a step's threshold is reached and
 * no free spins are pending, it picks the step's prize, either a weighted wheel prize or one of
 * four big bonuses, and advances the persisted map step. Points, step and running bet totals are
 * stored in DataPersister under inspector-set keys. Init parses the tab- and newline-separated
 * tuning text. In the gameplay simulator, OnBeforeSpin then uses the mechanics found in LateInit
 * to start the won feature with an averaged bet.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using FC;
using UnityEngine;

public class MapProgressBonus : CustomMechanics
{
    public const string SPIN_TAG_WHEEL = "special-mapbonuswheel";
    public const string SPIN_TAG_FS = "special-wheelfreespins";

    /// <summary>
    /// Order matters: values strictly between Wheel and None count as big bonuses, and their index
    /// is the value minus one. Tuning integers are cast straight to this enum, so 0 is Wheel and 1
    /// to 4 are BigBonus0 to BigBonus3.
    /// </summary>
    public enum MapProgressBonusType
    {
        Wheel,
        BigBonus0,
        BigBonus1,
        BigBonus2,
        BigBonus3,
        None
    }

    // tuning all go through unity
    public SymbolValue _progressBarSymbol;

    [Header("Tuning to Parse")]

    [TextArea]
    public string _progressBarSymbolsForMapStepRaw;

    [TextArea]
    public string _featurePerMapStepRaw;

    [TextArea]
    public string _wheelWeightsRaw;

    // ====================================================

    public BonusWheelPrize[] _wheelSlices { get; private set; }

    private int[] _progressBarSymbolsForMapStepFirstTime;
    private int[] _progressBarSymbolsForMapStep;

    // this define the prize for each map steps
    private MapProgressBonusType[] _featurePerMapStep;

    // this defines the possible prizes a wheel can give
    //some of which are wheel specific
    private WeightedItems<KeyValuePair<int, BonusWheelPrize>> _wheelWeights;

    private CustomWildMultiplierBigBonus _bigBonus;
    private SingleSymbolReelRespinsBase _respins;
    private DebugSpinsAvgs _debugSpinsAvgs;

    public float _visualPercent { get; private set; }
    public bool _gotStepIncrease { get; private set; }

    /// <summary>
    /// Cleared at every end of spin, so it only holds a prize awarded by the spin that just ended.
    /// </summary>
    public MapProgressBonusType _currentMapStepPrize { get; private set; }
    public KeyValuePair<int, BonusWheelPrize> _currentBonusWheelPrize { get; private set; }

    /// <summary>
    /// Persisted, so partial progress and carried-over points survive sessions.
    /// </summary>
    public int _currentPoints
    {
        get { return DataPersister.instance._data.genericKeyValueCollection.GetIntOrDefault(_progressBarPointsKey); }
        private set { DataPersister.instance._data.genericKeyValueCollection.SafeSet(_progressBarPointsKey, value); }
    }
    /// <summary>
    /// Ever-increasing count of completed steps across all maps; MapStep wraps it into the current
    /// map.
    /// </summary>
    private int _mapStep
    {
        get { return DataPersister.instance._data.genericKeyValueCollection.GetIntOrDefault(_mapStepKey); }
        set { DataPersister.instance._data.genericKeyValueCollection.SafeSet(_mapStepKey, value); }
    }
    private double _allMapBets
    {
        get { return DataPersister.instance._data.genericKeyValueCollection.GetDoubleOrDefault(_allMapBetsKey); }
        set { DataPersister.instance._data.genericKeyValueCollection.SafeSet(_allMapBetsKey, value); }
    }
    private int _allMapBetCount
    {
        get { return DataPersister.instance._data.genericKeyValueCollection.GetIntOrDefault(_allMapBetsCountKey); }
        set { DataPersister.instance._data.genericKeyValueCollection.SafeSet(_allMapBetsCountKey, value); }
    }

    private double _prevStepBets
    {
        get { return DataPersister.instance._data.genericKeyValueCollection.GetDoubleOrDefault(_prevStepBetsKey); }
        set { DataPersister.instance._data.genericKeyValueCollection.SafeSet(_prevStepBetsKey, value); }
    }
    private int _prevStepBetCount
    {
        get { return DataPersister.instance._data.genericKeyValueCollection.GetIntOrDefault(_prevStepBetsCountKey); }
        set { DataPersister.instance._data.genericKeyValueCollection.SafeSet(_prevStepBetsCountKey, value); }
    }

    /// <summary>
    /// Set by ParseTuning; MapStep divides by it, so tuning must be parsed before any
    /// step-dependent property is read.
    /// </summary>
    private int _totalStepsPerMap;

    /// <summary>
    /// Example: with 5 steps per map, a stored step of 7 gives step 2 of the second pass.
    /// </summary>
    public int MapStep { get { return _mapStep % _totalStepsPerMap; } }
    /// <summary>
    /// True only until the first full map is completed, which selects the first-pass thresholds and
    /// bet modifiers.
    /// </summary>
    private bool IsFirstTime { get { return _mapStep < _totalStepsPerMap; } }

    private int SymbolsNeeded { get { return IsFirstTime ? _progressBarSymbolsForMapStepFirstTime[MapStep] : _progressBarSymbolsForMapStep[MapStep]; } }

    [HideInInspector]
    public bool _wheelFreeSpinActive;
    public bool _reelFeatureActive;

    /// <summary>
    /// Indexed by big bonus index 0 to 3 and blended in GetBetAmountForBigBonus; the FirstPass
    /// arrays apply while IsFirstTime holds.
    /// </summary>
    public double[] _averageAModFirstPass;
    public double[] _averageBModFirstPass;

    public double[] _averageAMod;
    public double[] _averageBMod;

    /// <summary>
    /// Keys into the persistent key-value collection for each stored counter.
    /// </summary>
    public string _progressBarPointsKey;
    public string _mapStepKey;
    public string _allMapBetsKey;
    public string _allMapBetsCountKey;
    public string _prevStepBetsKey;
    public string _prevStepBetsCountKey;

    /// <summary>
    /// Debug buttons set these; the next step completion uses the forced prize once, then clears
    /// _useForceType.
    /// </summary>
    private MapProgressBonusType _forceType;
    private KeyValuePair<int, BonusWheelPrize> _forceWheelPrize;
    private bool _useForceType;

    private bool _showAverageInLog;

    public bool _wasUsingServerSpins;

    protected override void Init()
    {
        base.Init();

        ParseTuning();

        // ParseTuning must run first because SymbolsNeeded reads the parsed threshold arrays and
        // _totalStepsPerMap.
        _visualPercent = (float)_currentPoints / SymbolsNeeded;

        FC.Debug.LogWarning("MapProgressBonus.Init: Current Progress is " + _currentPoints + ", mapStep: " + _mapStep);

        _model.OnEndOfSpin += OnEndOfSpin;

        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;

        _model.OnBeforeSpinStart += OnBeforeSpin;
    }

    public override void LateInit()
    {
        base.LateInit();

        _bigBonus = _model.GetCustomMechanics<CustomWildMultiplierBigBonus>();
        _respins = _model.GetCustomMechanics<SingleSymbolReelRespinsBase>();
        _debugSpinsAvgs = _model.GetCustomMechanics<DebugSpinsAvgs>();
    }

    public override void Unload()
    {
        base.Unload();

        _model.OnEndOfSpin -= OnEndOfSpin;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
        _model.OnBeforeSpinStart -= OnBeforeSpin;
    }

    /// <summary>
    /// Adds bets from paid spins only: spins of a feature started here, and free spins, do not
    /// enter the step average. It then adds board symbols to the points and, when allowed,
    /// completes the step.
    /// </summary>
    private void OnEndOfSpin()
    {
        if (_reelFeatureActive)
        {
            if (DebugGameplayTracker.instance != null)
            {
                _model._currentSpinResultSummary._spinType = SlotMachineModel.SpinType.Bonus;
            }
        }
        else if (_model._numFreeSpins <= 0)
        {
            _prevStepBets += _model._lastBetAmount;
            _prevStepBetCount++;

            if (_debugSpinsAvgs != null)
                _debugSpinsAvgs.AddBetAndPrintSpins(_model._lastBetAmount);
        }

        if (_showAverageInLog)
        {
            FC.Debug.LogWarning("Bet average for wheel and wheel fs/respins:" + GetBetAmountForWheel());
            if (_allMapBetCount > 0)
            {
                FC.Debug.LogWarning("Bet average for big bonus 0:" + GetBetAmountForBigBonus(0));
                FC.Debug.LogWarning("Bet average for big bonus 1:" + GetBetAmountForBigBonus(1));
                FC.Debug.LogWarning("Bet average for big bonus 2:" + GetBetAmountForBigBonus(2));
                FC.Debug.LogWarning("Bet average for big bonus 3:" + GetBetAmountForBigBonus(3));
            }
            else
            {
                FC.Debug.LogWarning("No average for big bonus wild multiplier fs, complete first map step");
            }
        }

        // Resetting these lets the bar view and OnBeforeSpin see only this spin's outcome.
        _gotStepIncrease = false;
        _currentMapStepPrize = MapProgressBonusType.None;
        _currentBonusWheelPrize = new KeyValuePair<int, BonusWheelPrize>();
        List<SymbolPosition> positions = SlotMachineSpinResolverModel.GetSymbolPositions(_progressBarSymbol, _model._symbolCollectionManagerModel._finalBoard);

        // add up the points
        _currentPoints += positions.Count;

        // Example: with 10 needed, 8 stored and 4 symbols on the board, points become 12 and diff
        // is 2, which carries into the next step.
        int diff = _currentPoints - SymbolsNeeded;

        // When free spins are pending, the overflow stays in the points and the step completes on
        // the first eligible spin.
        if (diff >= 0 && _model._numFreeSpins == 0 && !_model._isFreeSpinningOrWonFreeSpins)
        {
            // update points
            _currentPoints = diff;

            // what is the prize for this progress step
            _currentMapStepPrize = _useForceType ? _forceType : _featurePerMapStep[MapStep];

            // apply wheel even if we did a new big bonus, might have freespins we need to apply
            if (_currentMapStepPrize == MapProgressBonusType.Wheel)
            {
                _currentBonusWheelPrize = _useForceType ? _forceWheelPrize : _wheelWeights.GetRandomItem();

                // Coin prizes scale by the current step's average bet divided by the payout base;
                // for other types this is the raw count.
                double payout_value = _currentBonusWheelPrize.Value._type == BonusWheelPrizeType.CoinValue ? _currentBonusWheelPrize.Value.GetCoinTotal(GetBetAmountForWheel() / PaylineResult.GetPayoutBaseValue()) : _currentBonusWheelPrize.Value._value;

                // Coins are paid here at once; free spin and respin prizes are started later in
                // OnBeforeSpin.
                if (_currentBonusWheelPrize.Value._type == BonusWheelPrizeType.CoinValue)
                {
                    Brain.instance._credits.AddCredits(payout_value, false, CreditBalanceModel.Giver.SlotMachineWin, 0, false);

                    if (DebugGameplayTracker.instance != null)
                    {
                        DebugGameplayTracker.instance._bankrollStats.SetCurrentBonusGame(0);

                        DebugGameplayTracker.instance.AddBonusGameWin(payout_value);
                        ResetBetCounts();
                    }

                    _model.OnBonusGamePlayed(true);
                }
            }

            _useForceType = false;

            // go to next map step
            _mapStep++;
            _gotStepIncrease = true;

            // MapStep returning to 0 after the increment means the last step of a map was just
            // completed.
            if (MapStep == 0)
            {
                // complete and rollover
                FC.Debug.Log("MapProgressBonus.OnEndOfSpin: Map Complete");
                TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.feature, TrackingEventType.feature_win)
                {
                    sub3 = ((_mapStep + 1) / _totalStepsPerMap).ToString(),
                    refer = "TeamDarkMapComplete"
                }, true);
            }
        }

        // Recomputed against the next step's threshold, so carried-over points show as partial
        // fill.
        _visualPercent = (float)_currentPoints / SymbolsNeeded;

        // Wheel Respins/FS reset
        if (_wheelFreeSpinActive && _model._numFreeSpins == 0 && !_model._isFreeSpinningOrWonFreeSpins)
        {
            _wheelFreeSpinActive = false;
        }
    }

    /// <summary>
    /// Folds the current step's bet totals into the map totals, then clears the step totals. At
    /// step 0 the map totals restart instead. Example: at step 2 with map totals 500 over 5 and
    /// step totals 300 over 3, the map totals become 800 over 8.
    /// </summary>
    public void ResetBetCounts()
    {
        if (MapStep == 0)
        {
            _allMapBets = 0;
            _allMapBetCount = 0;
        }
        else
        {
            _allMapBets += _prevStepBets;
            _allMapBetCount += _prevStepBetCount;
        }

        _prevStepBets = 0;
        _prevStepBetCount = 0;

        if (_debugSpinsAvgs != null)
            _debugSpinsAvgs.ResetSpins();
    }

    /// <summary>
    /// True for a big bonus, or for a wheel prize that plays on the reels (respins or free spins);
    /// coin prizes are already paid.
    /// </summary>
    public bool GotReelFeaturePrize()
    {
        // big bonus
        if (_currentMapStepPrize > MapProgressBonusType.Wheel && _currentMapStepPrize < MapProgressBonusType.None)
        {
            return true;
        }

        // fs/respin wheel prize
        if (_currentMapStepPrize == MapProgressBonusType.Wheel)
        {
            if (_currentBonusWheelPrize.Value._type == BonusWheelPrizeType.Respin || _currentBonusWheelPrize.Value._type == BonusWheelPrizeType.FreeSpins)
            {
                return true;
            }
        }

        return false;
    }

    public int GetBigBonusIndex()
    {
        if (_currentMapStepPrize > MapProgressBonusType.Wheel && _currentMapStepPrize < MapProgressBonusType.None)
        {
            // Example: BigBonus2 has value 3 and returns index 2.
            return (int)_currentMapStepPrize - 1;
        }
        return -1;
    }

    public double GetBetAmountForWheel()
    {
        // Mean bet per paid spin in the current step.
        return _prevStepBets / _prevStepBetCount;
    }

    public double GetBetAmountForBigBonus(int overrideIndex = -1)
    {
        // Uses the one average that has data, or falls back to the last bet when neither does.
        // With both present it blends them per bonus: for example, A 0.5 times 100 plus B 0.5
        // times 200 gives 150.
        if (_allMapBetCount == 0 && _prevStepBetCount != 0) //no avg all bet data: first map, from mid-map select that has no ave all data, manual override
        {
            return _prevStepBets / _prevStepBetCount;
        }
        else if (_allMapBetCount != 0 && _prevStepBetCount == 0) // new map rolled over counts/bet history
        {
            return _allMapBets / _allMapBetCount;
        }
        else if (_allMapBetCount == 0 && _prevStepBetCount == 0) //first map first spin/after wheel, fallback only
        {
            return _model._lastBetAmount;
        }

        double[] AMod = IsFirstTime ? _averageAModFirstPass : _averageAMod;
        double[] BMod = IsFirstTime ? _averageBModFirstPass : _averageBMod;

        double betAll = _allMapBets / _allMapBetCount;
        double betPrev = _prevStepBets / _prevStepBetCount;

        // overrideIndex is for debugging the control panel
        int index = overrideIndex != -1 ? overrideIndex : GetBigBonusIndex();

        double result = (AMod[index] * betAll) + (BMod[index] * betPrev);

        return result;
    }

    private void ParseTuning()
    {
        // define progression
        string[] splits = _featurePerMapStepRaw.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);

        _featurePerMapStep = new MapProgressBonusType[splits.Length];

        for (int i = 0, count = splits.Length; i < count; i++)
        {
            _featurePerMapStep[i] = (MapProgressBonusType)int.Parse(splits[i]);
        }

        _totalStepsPerMap = _featurePerMapStep.Length;

        splits = _progressBarSymbolsForMapStepRaw.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);

        _progressBarSymbolsForMapStep = new int[splits.Length];
        _progressBarSymbolsForMapStepFirstTime = new int[splits.Length];

        for (int i = 0, count = splits.Length; i < count; i++)
        {
            string[] sub_splits = splits[i].Split(HelperMethods.SPLIT_TAB, System.StringSplitOptions.RemoveEmptyEntries);
            _progressBarSymbolsForMapStepFirstTime[i] = int.Parse(sub_splits[0]);
            _progressBarSymbolsForMapStep[i] = int.Parse(sub_splits[1]);
        }

        // define wheel weights
        splits = _wheelWeightsRaw.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);

        _wheelWeights = new WeightedItems<KeyValuePair<int, BonusWheelPrize>>();
        _wheelSlices = new BonusWheelPrize[splits.Length];

        for (int i = 0, count = splits.Length; i < count; i++)
        {
            string[] sub_splits = splits[i].Split(HelperMethods.SPLIT_TAB, System.StringSplitOptions.RemoveEmptyEntries);

            BonusWheelPrize prize = new BonusWheelPrize((BonusWheelPrizeType)int.Parse(sub_splits[0]), double.Parse(sub_splits[1]));
            _wheelWeights.Add(new KeyValuePair<int, BonusWheelPrize>(i, prize), float.Parse(sub_splits[2]));

            _wheelSlices[i] = prize;
        }
    }

    /// <summary>
    /// Runs only in the gameplay simulator, on the spin after a step completed with a reel prize.
    /// It turns off server spins for the feature, sets the free spin count from the wheel value or
    /// the big bonus amount, and sets _lastBetAmount to the averaged bet.
    /// </summary>
    private void OnBeforeSpin()
    {
        if (SlotMachine.instance._gameplaySimulator && _gotStepIncrease && GotReelFeaturePrize())
        {
            if (ServerSpinsManager.UseServerSpins)
            {
                ServerSpinsManager._useServerSpinsOverride = false;
                _wasUsingServerSpins = true;
            }
            // ResetSpins unsubscribes itself once the feature's free spins are used up.
            SlotMachine.instance.OnEndOfSpinSequenceDone += ResetSpins;
            _reelFeatureActive = true;

            int numFs = _currentMapStepPrize == MapProgressBonusType.Wheel ? (int)_currentBonusWheelPrize.Value._value : _bigBonus._freeSpinsAmount;

            _model._numFreeSpins = numFs;

            _model.EnableFreeSpinMode(true);

            // The pair is default for a big bonus, so Value is null there.
            if (_currentBonusWheelPrize.Value != null)
            {
                if (_currentBonusWheelPrize.Value._type == BonusWheelPrizeType.Respin)
                {
                    _respins._useBonusRespinReels = true;
                }
            }

            int bigBonusIndex = GetBigBonusIndex();

            if (bigBonusIndex != -1)
            {
                _bigBonus.StartBigBonus(bigBonusIndex);

                if (DebugGameplayTracker.instance != null)
                {
                    DebugGameplayTracker.instance._bankrollStats.SetCurrentBonusGame((int)_currentMapStepPrize);
                }

                _model._lastBetAmount = GetBetAmountForBigBonus();
            }
            else
            {
                _model._lastBetAmount = GetBetAmountForWheel();

                if (DebugGameplayTracker.instance != null)
                {
                    DebugGameplayTracker.instance._bankrollStats.SetCurrentBonusGame(0);
                }
            }
        }
    }

    /// <summary>
    /// Called after every spin sequence while subscribed; it acts only once feature free spins
    /// reach zero, restoring server spins and folding bet totals.
    /// </summary>
    private void ResetSpins()
    {
        if (_reelFeatureActive && _model._numFreeSpins == 0)
        {
            ServerSpinsManager._useServerSpinsOverride = _wasUsingServerSpins;
            _wasUsingServerSpins = false;

            SlotMachine.instance.OnEndOfSpinSequenceDone -= ResetSpins;
            _reelFeatureActive = false;

            ResetBetCounts();
        }
    }

    private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        // Setting the points to the threshold makes diff at least 0 at the next end of spin, even
        // with no symbols landed.
        buttons.Add(debug.AddButton("Complete Current Map Step", () => { _currentPoints = SymbolsNeeded; }));
        buttons.Add(debug.AddButton("Map Step++", () =>
        {
            _mapStep++;
            ResetBetCounts();
            FC.Debug.LogWarning("MapProgressBonus.MapStep++: New step: " + MapStep + ", prize is: " + _featurePerMapStep[MapStep]);
        }, false));

        buttons.Add(debug.AddButton("Force Wheel Free Spins", () =>
        {
            _forceType = MapProgressBonusType.Wheel;
            _forceWheelPrize = GetRandomPrizeOfType(BonusWheelPrizeType.FreeSpins);
            _currentPoints = SymbolsNeeded;
            _useForceType = true;
        }));

        buttons.Add(debug.AddButton("Force Wheel Respins", () =>
        {
            _forceType = MapProgressBonusType.Wheel;
            _forceWheelPrize = GetRandomPrizeOfType(BonusWheelPrizeType.Respin);
            _currentPoints = SymbolsNeeded;
            _useForceType = true;
        }));

        buttons.Add(debug.AddButton("Force Wheel Coins", () =>
        {
            _forceType = MapProgressBonusType.Wheel;
            _forceWheelPrize = GetRandomPrizeOfType(BonusWheelPrizeType.CoinValue);
            _currentPoints = SymbolsNeeded;
            _useForceType = true;
        }));

        buttons.Add(debug.AddButton("Toggle Bet Average Logs: " + (_showAverageInLog ? "On" : "Off"), () =>
        {
            _showAverageInLog = !_showAverageInLog;
        }));

        buttons.Add(debug.AddButton("Force Big Bonus", () =>
        {
            _forceType = MapProgressBonusType.BigBonus0;
            _currentPoints = SymbolsNeeded;
            _useForceType = true;
        }));
    }

    /// <summary>
    /// Starts from an END_ENUM placeholder so the loop draws at least once, then redraws weighted
    /// picks until the type matches.
    /// </summary>
    private KeyValuePair<int, BonusWheelPrize> GetRandomPrizeOfType(BonusWheelPrizeType type)
    {
        KeyValuePair<int, BonusWheelPrize> pair = new KeyValuePair<int, BonusWheelPrize>(0, new BonusWheelPrize(BonusWheelPrizeType.END_ENUM, 0));

        while (pair.Value._type != type)
        {
            pair = _wheelWeights.GetRandomItem();
        }

        return pair;
    }
}
