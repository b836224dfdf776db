/*
 * Tracks the animal captures that fill a bonus bar: it detects a capture on each spin's result
 * board, stores it in a fixed-size slot array, and starts the minigame once every slot is filled.
 * OnPostProcessSpinResults decides whether the spin captures an animal. It sets the inherited
 * _triggered flag and attaches an AnimalData to the spin summary under ANIMAL_MECHANIC_KEY.
 * ModelOnEndOfSpin reads that data back from the summary, fills the next slot and saves the whole
 * array to the persisted key/value store. LoadPersistedAnimals restores the array at Init, which
 * must first size it with SetupAnimalData.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class CustomSonicSpins : CustomMechanics
{
    /// <summary>
    /// Tuning asset that supplies the animal symbol list, the number of animals needed for the
    /// bonus, the bet multiplier and the capture rules read in OnPostProcessSpinResults.
    /// </summary>
    public SonicTuning _tuning;
    public int _indexToCheckForAllAnimals;
    //event for when the current spin is a new animal spin and captures
    public Action<AnimalData> OnNewAnimalCaptured;
    /// <summary>
    /// Summary mechanic-data key that carries a spin's AnimalData from OnPostProcessSpinResults to
    /// ModelOnEndOfSpin.
    /// </summary>
    public const string ANIMAL_MECHANIC_KEY = "animalValue";
    /// <summary>
    /// Persisted key that holds a JSON array of slot values; it is written and read together with
    /// the symbol key below.
    /// </summary>
    public const string PD_ANIMAL_VALUE_KEY = "sonic_bonus_values";
    public const string PD_ANIMAL_SYMBOL_KEY = "sonic_bonus_symbols";
    /// <summary>
    /// A capture records the symbol value at the point where this many animal matches have been
    /// counted, and that match's position becomes the capsule position.
    /// </summary>
    public const int CAPSULE_TO_CRACK = 2;

    /// <summary>
    /// One slot per animal needed for the bonus. Only indexes below _currentAnimal hold real
    /// captures.
    /// </summary>
    private AnimalData[] _capturedAnimals;
    /// <summary>
    /// Index of the next slot to fill, which is also the number of animals collected so far. It
    /// wraps back to 0 when the bar fills.
    /// </summary>
    private int _currentAnimal;

    public float BonusProgress
    {
        // Fraction of the bar that is filled. With 3 animals captured and 10 needed, this returns
        // 0.3.
        get { return (float)_currentAnimal / (float)_tuning._animalsNeededForBonus; }
    }
    public AnimalData[] GetCapturedAnimals()
    {
        return _capturedAnimals;
    }

    protected override void Init()
    {
        // Runs before the setup below so that the base mechanic state exists first.
        base.Init();
        SonicTuning.instance = _tuning; //hack to ref tuning data, mechanics need to be converted to prefabs...
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        _model.OnEndOfSpin += ModelOnEndOfSpin;
        _currentAnimal = 0;

        // Must run before LoadPersistedAnimals, which writes into the slot objects created here.
        SetupAnimalData();
        LoadPersistedAnimals();

        //debug bonuses on options screen
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;

        // Registers a forced-win condition for the bonus counter that reports whether the last
        // processed spin captured an animal. Unload removes it by the same key.
        Brain.instance._slotMachineModel._symbolCollectionManagerModel._forcedWinMechanic.Add(ForcedWinType.BonusCounter, () => _triggered);
        SlotMachine.instance._model.OnSpinReels += OnSpinReels;
    }
    public override void Unload()
    {
        base.Unload();
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        _model.OnEndOfSpin -= ModelOnEndOfSpin;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;

        Brain.instance._slotMachineModel._symbolCollectionManagerModel._forcedWinMechanic.Remove(ForcedWinType.BonusCounter);
        SlotMachine.instance._model.OnSpinReels -= OnSpinReels;
    }
    private void SetupAnimalData()
    {
        // The array length equals _animalsNeededForBonus, so every index in 0..needed-1 is valid
        // for the writes in ModelOnEndOfSpin and LoadPersistedAnimals.
        _capturedAnimals = new AnimalData[_tuning._animalsNeededForBonus];
        for (int i = 0; i < _tuning._animalsNeededForBonus; i++)
        {
            _capturedAnimals[i] = new AnimalData();
        }
    }
    private void OnSpinReels()
    {
        // _triggered still holds the result of the last post-processed spin, so the bonus counter
        // is signalled whenever that spin captured an animal.
        if (_triggered)
        {
            SlotMachine.instance._model.OnBonusCounter(true);
        }
    }
    public SymbolValue GetMissingAnimal(SymbolValue preferredValue)
    {
        // Picks a uniformly random entry from _animalSymbols. Random.Range with int bounds
        // excludes the upper bound, so every index from 0 to Length-1 can be returned.
        return _tuning._animalSymbols[UnityEngine.Random.Range(0, _tuning._animalSymbols.Length)];
    }

    private void SetupBonusDebug()
    {
        SetupBonusDebug(false);
    }
    private void SetupBonusDebug(bool skipLast)
    {
        AnimalContainer[] containers = ReelHolderSonicMachine.instance._animalContainers;

        // With skipLast set, the last container is left untouched. Container index i maps directly
        // to _capturedAnimals[i], so the container count must not exceed the slot count.
        for (int i = 0; i < containers.Length - (skipLast ? 1 : 0); i++)
        {
            containers[i].PlayRiseSkeletonAnimation();

            // Only empty containers get a random animal, valued at the current bet times
            // _animalBetMod. Containers that already show an animal keep their data.
            if (containers[i]._symbolValue == SymbolValue.None)
            {
                SymbolValue missingAnimalValue = GetMissingAnimal(SymbolValue.None);
                _capturedAnimals[i]._symbolValue = missingAnimalValue;
                _capturedAnimals[i]._value = (_model._currentBetAmount * SonicTuning.instance._animalBetMod);
                ReelHolderSonicMachine.instance.SetUpAnimalContainerData(_capturedAnimals[i], containers[i]);
            }
        }
        // Puts the counter one short of full, so the next capture in ModelOnEndOfSpin reaches
        // _animalsNeededForBonus and grants the minigame.
        _currentAnimal = _capturedAnimals.Length - 1; //last is off
    }
    public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        // Shared bonus action: fills all slots but the last, then forces a spin whose win
        // condition is the capture flag, so that spin completes the bar.
        UnityEngine.Events.UnityAction bonusCb = () =>
        {
            SetupBonusDebug(true);

            //spawn bonus
            h.ForceCustom(() => _triggered);
        };

        buttons.Add(debug.AddButton("Free Spins", h.ForceScatters));
        // Each bonus button sets the SonicBonusGame static flags before calling the shared action,
        // which picks the normal, jackpot or short bonus variant.
        buttons.Add(debug.AddButton("Bonus (Normal)", () =>
        {
            SonicBonusGame._shortBonus = false;
            SonicBonusGame._forceJackpot = false;
            bonusCb();
        }));
        buttons.Add(debug.AddButton("Bonus (Jackpot)", () =>
        {
            SonicBonusGame._shortBonus = false;
            SonicBonusGame._forceJackpot = true;
            bonusCb();
        }));
        buttons.Add(debug.AddButton("Bonus (Quick)", () =>
        {
            SonicBonusGame._forceJackpot = false;
            SonicBonusGame._shortBonus = true;
            bonusCb();
        }));
        buttons.Add(debug.AddButton("Almost Fill Bonus Bar", () =>
        {
            SetupBonusDebug(true);
        }));
        buttons.Add(debug.AddButton("Collect Animal", h.ForceBonusCounter));
    }
    public double GetAverageAnimalBonusValue()
    {
        // Divides by the full slot count, so empty slots count as their stored value. With slot
        // values 50 and 30 and eight more at 0, the result is 80 / 10 = 8.
        return _capturedAnimals.Sum((c) => c._value) / _capturedAnimals.Length;
    }

    private void ModelOnEndOfSpin()
    {
        #region BonusCounter code for animal capturing during spins
        SpinResultSummary summary = _model._currentSpinResultSummary;

        // Data is present only when OnPostProcessSpinResults set _triggered and attached an
        // AnimalData to this summary.
        if (summary.TryGetMechanicData<AnimalData>(ANIMAL_MECHANIC_KEY, out var animalData))
        {
            _capturedAnimals[_currentAnimal] = animalData;
            animalData._position = _currentAnimal;
            // The captured symbol is replaced by a random animal from the tuning list.
            animalData._symbolValue = GetMissingAnimal(animalData._symbolValue);

            if (OnNewAnimalCaptured != null)
            {
                OnNewAnimalCaptured(animalData);
            }
            _currentAnimal++;
            // When the last slot is filled, the summary is given one minigame play and the counter
            // starts over from slot 0.
            if (_currentAnimal >= _tuning._animalsNeededForBonus)
            {
                summary._minigamePlays = 1;
                _currentAnimal = 0;
            }
            // Runs after the wrap, so a filled bar is saved with _currentAnimal at 0.
            PersistCapturedAnimals();
        }
        #endregion
    }

    private void PersistCapturedAnimals()
    {
        double[] values = new double[_capturedAnimals.Length];
        SymbolValue[] symbols = new SymbolValue[_capturedAnimals.Length];

        // Only slots below _currentAnimal are copied. Later entries stay at their array defaults,
        // which is how LoadPersistedAnimals finds where the collected run ends.
        for (int i = 0; i < _currentAnimal; i++)
        {
            AnimalData data = _capturedAnimals[i];

            values[i] = data._value;
            symbols[i] = data._symbolValue;
        }

        GenericKeyValueCollection pdCollection = DataPersister.instance._data.genericKeyValueCollection;

        // The value key doubles as the marker for both keys, which are always added as a pair
        // before Set is called on them.
        if (!pdCollection.ContainsKey(PD_ANIMAL_VALUE_KEY))
        {
            pdCollection.Add(PD_ANIMAL_VALUE_KEY, string.Empty);
            pdCollection.Add(PD_ANIMAL_SYMBOL_KEY, string.Empty);
        }
        pdCollection.Set(PD_ANIMAL_VALUE_KEY, JsonFx.Json.JsonWriter.Serialize(values));
        pdCollection.Set(PD_ANIMAL_SYMBOL_KEY, JsonFx.Json.JsonWriter.Serialize(symbols));
    }
    private void LoadPersistedAnimals()
    {
        GenericKeyValueCollection pdCollection = DataPersister.instance._data.genericKeyValueCollection;
        double[] animalValues = null;
        SymbolValue[] animalTypes = null;

        // No saved data yet: both arrays start at their default values.
        if (!pdCollection.ContainsKey(PD_ANIMAL_VALUE_KEY))
        {
            animalValues = new double[_capturedAnimals.Length];
            animalTypes = new SymbolValue[_capturedAnimals.Length];

            // Outside the FTUE spins, and only when the tuning flag is set, the first eight slots
            // are seeded with random mid animals. Each seeded value is the bet at a random index
            // from 0 to 2 times _animalBetMod. The loop writes indexes 0 through 7, so the arrays
            // need at least eight entries.
            if (!ServerSpinsManager.InFtueSpins && TuningDataManager._data.HasFlag("questRound10"))
            {
                SymbolValue[] midAnimals = new SymbolValue[] { SymbolValue.Mid5, SymbolValue.Mid6, SymbolValue.Mid7 };

                for (int i = 0; i < 8; i++)
                {
                    animalValues[i] = SlotMachine.instance._model.GetBetAmountForIndex(UnityEngine.Random.Range(0, 3)) * SonicTuning.instance._animalBetMod;
                    animalTypes[i] = midAnimals[UnityEngine.Random.Range(0, midAnimals.Length)];
                }
            }
        }
        else
        {
            // Saved JSON arrays are restored as written by PersistCapturedAnimals.
            animalValues = JsonFx.Json.JsonReader.Deserialize<double[]>(pdCollection[PD_ANIMAL_VALUE_KEY]);
            animalTypes = JsonFx.Json.JsonReader.Deserialize<SymbolValue[]>(pdCollection[PD_ANIMAL_SYMBOL_KEY]);
        }
        // The loop runs over the loaded array length and indexes _capturedAnimals with it, so
        // saved data longer than the current slot count would index past its end.
        for (int i = 0; i < animalValues.Length; i++)
        {
            AnimalData data = _capturedAnimals[i];

            //clear all to start
            data._symbolValue = SymbolValue.None;
            SymbolValue symToQueue = animalTypes[i];
            // _currentAnimal ends up one past the last non-None slot. If saved symbols are A, B,
            // None, then it becomes 2.
            if (symToQueue != SymbolValue.None)
            {
                _currentAnimal = i + 1;
            }
            data._value = animalValues[i];
            data._symbolValue = symToQueue;
        }
    }
    private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        // Reset on every spin, so the free-spins early return below leaves this spin uncaptured.
        _triggered = false;

        AnimalData animalData = null;

        if (_tuning._disableAnimalBonusPointsDuringFreeSpins)
        {
            if (SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins)
            {
                return;
            }
        }

        if (_tuning._useTigerMechanicForAnimals)
        {
            // Same-row rule: every animal symbol must appear in one visible row, counted across
            // all reels.
            if (_tuning._animalsMustBeSameRow)
            {
                int animalSymbolsLen = _tuning._animalSymbols.Length;

                for (int i = 0; i < _model._reelsConfig._Reels[0]._NumSymbolsVisible; i++)
                {
                    // count is a bitmask of the distinct animal symbols seen in this row. current
                    // counts the capsule positions recorded for it.
                    int count = 0;
                    int current = 0;
                    for (int j = 0; j < _model._reelsConfig._NumReels; j++)
                    {
                        SymbolValue value = board[j][i]._symbolValue;
                        for (int k = 0; k < animalSymbolsLen; k++)
                        {
                            // Bit k stands for _animalSymbols[k]. The check keeps a repeated
                            // symbol in the same row from being counted twice.
                            int check = HelperMethods.IntPow(2, (uint)k);

                            if (value == _tuning._animalSymbols[k] && (count & check) != check)
                            {
                                count += check;//pick 2^n different symbols

                                // Positions stop being recorded once a previous row has triggered.
                                // animalData is shared across rows, so a later row's entries
                                // overwrite earlier ones starting at index 0.
                                if (!_triggered) //only need position data right now
                                {
                                    if (animalData == null)
                                    {
                                        animalData = new AnimalData();
                                    }
                                    animalData._capsulePosition[current] = new SymbolPosition(j, i); //position for capsules
                                    current++;
                                    // When the CAPSULE_TO_CRACK-th distinct symbol of the row is
                                    // found, its value becomes the captured symbol.
                                    if (current == CAPSULE_TO_CRACK)
                                    {
                                        animalData._symbolValue = value; //we only store the symbol to recreate to attach to the capsule (wrap)
                                    }
                                }
                            }
                        }
                    }
                    // All bits are set when every symbol has been seen. With 3 animal symbols the
                    // row needs 1+2+4 = 7, which is 2^3-1. The scan stops at the first row that
                    // qualifies.
                    if (count == HelperMethods.IntPow(2, (uint)animalSymbolsLen) - 1)
                    {
                        _triggered = true;
                        break;
                    }
                }
            }
            else
            {
                // Any-position rule: each animal symbol must appear somewhere on the board.
                // Dictionary.Add throws if _animalSymbols contains duplicates.
                Dictionary<SymbolValue, bool> counter = new Dictionary<SymbolValue, bool>();
                for (int i = 0; i < _tuning._animalSymbols.Length; i++)
                {
                    counter.Add(_tuning._animalSymbols[i], false);
                }
                int current = 0;
                for (int col = 0; col < board.Length; col++)
                {
                    for (int row = 0; row < board[col].Length; row++)
                    {
                        SymbolValue value = board[col][row]._symbolValue;
                        if (counter.ContainsKey(value))
                        {
                            counter[value] = true;
                            // Unlike the row rule, this counts every matching cell, duplicates
                            // included, so the second animal cell found in column-major order
                            // supplies the captured symbol and position.
                            current++;
                            if (current == CAPSULE_TO_CRACK)
                            {
                                if (animalData == null)
                                {
                                    animalData = new AnimalData();
                                }
                                animalData._symbolValue = value; //we only store the symbol to recreate to attach to the capsule (wrap)
                                animalData._capsulePosition[0] = new SymbolPosition(col, row); //position for capsules
                            }
                        }
                    }
                }
                // Triggers only when no animal symbol is left unmarked.
                if (!counter.Values.Any(b => !b))
                {
                    _triggered = true;
                }
            }
        }
        else
        {
            // Random.value lies in [0,1], so a _captureAnimalChance of 0.25 captures on about a
            // quarter of spins.
            if (UnityEngine.Random.value < _tuning._captureAnimalChance)
            {
                _triggered = true;
            }
        }
        #region BonusCounter code for animal capturing during spins
        //when for animal is triggered
        if (_triggered)
        {
            if (animalData == null)
            {
                animalData = new AnimalData();
            }
            // The capture value is the last bet times _animalBetMod, rounded to an int. A bet of
            // 100 with a modifier of 0.5 stores 50.
            animalData._value = UnityEngine.Mathf.RoundToInt((float)(_model._lastBetAmount * SonicTuning.instance._animalBetMod));
            summary.SetMechanicData<AnimalData>(ANIMAL_MECHANIC_KEY, animalData);
        }
        #endregion
    }
}
