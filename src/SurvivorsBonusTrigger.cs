/*
 * Counts bonus points from one chosen symbol and keeps a running bet average, persisting both in
 * DataPersister's key-value store under the configurable keys. After results are post-processed,
 * the board is scanned and each matching cell is recorded and counted. At end of spin that count
 * is added to the stored points, clamped to the trigger threshold, and bet totals and their
 * average are updated. A trigger is flagged when the threshold is reached outside special spins.
 * The flag and bet totals are cleared at the next spin start. CustomBonusPoints reaches the
 * readiness check and remaining-points cap through delegates wired in Init.
 */
#define BIG_WIN_MANAGER_INCLUDED
#define CUSTOM_RESPINS_INCLUDED
using System.Collections.Generic;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;

public class SurvivorsBonusTrigger : CustomMechanics
{
    /// <summary>
    /// These mechanic references are filled in Init, so none of the spin handlers are valid before
    /// it runs.
    /// </summary>
    private SlotMachine _sm;

    private CustomRespins _customRespins;
    private CustomBonusPoints _customBonusPoints;

    [Header("Bonus Credits")]

    public string TOTAL_BETS_KEY = "SURVIVORS_TOTAL_BETS";
    public string TOTAL_BET_KEY = "SURVIVORS_TOTAL_BET";
    public string BONUS_CREDITS_KEY = "SURVIVORS_BONUS_CREDITS";
    [Header("Bonus Points")]
    public string BONUS_POINTS_KEY = "SURVIVORS_BONUS_POINTS";
    public string HAS_PLAYED_KEY = "SURVIVORS_HASPLAYED";
    /// <summary>
    /// Granted once, on the first run, when the has-played flag is not yet stored.
    /// </summary>
    private const int _startBonusPoints = 13;
    [System.NonSerialized]
    public bool _bonusTriggered = false;

    /// <summary>
    /// Filled by OnPostProcessSpinResults and only added to the stored points in OnEndOfSpin, so
    /// the two must run in that order each spin.
    /// </summary>
    private int _bonusPointsThisSpin = 0;
    [System.NonSerialized]
    public List<SymbolPosition> _bonusPointSymbols = new List<SymbolPosition>();

    [SerializeField]
    private SymbolValue _bonusPointSymbolValue = SymbolValue.Mid3;
    /// <summary>
    /// Both the trigger threshold and the upper clamp for the stored points.
    /// </summary>
    public int _bonusPointsForTrigger = 20;




    /// <summary>
    /// Reads and writes DataPersister.instance, so the persister must exist before this component
    /// wakes.
    /// </summary>
    private void Awake()
    {
        BonusPointsAwake();
    }

    /// <summary>
    /// Each subscription here is removed one for one in Unload; adding a handler in one place needs
    /// the same line in the other.
    /// </summary>
    protected override void Init()
    {
        _sm = SlotMachine.instance;
        _customRespins = SlotMachine.instance._model.GetCustomMechanics<CustomRespins>();
        _customBonusPoints = _model.GetCustomMechanics<CustomBonusPoints>();

        _model.OnBeforeSpinStart += OnBeforeSpin;
        _model.OnEndOfSpin += OnEndOfSpin;
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
        _customBonusPoints._MaxPointsToGive += MaxPointsToGive;
        _customBonusPoints._checkIfBonusIsReady += CheckIfBonusIsReady;
    }

    public override void Unload()
    {
        _model.OnBeforeSpinStart -= OnBeforeSpin;
        _model.OnEndOfSpin -= OnEndOfSpin;
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
        _customBonusPoints._MaxPointsToGive -= MaxPointsToGive;
        _customBonusPoints._checkIfBonusIsReady -= CheckIfBonusIsReady;
    }

    /// <summary>
    /// Bet totals are kept through the spin that triggers and are only wiped at the start of the
    /// next spin.
    /// </summary>
    private void OnBeforeSpin()
    {
        if (_bonusTriggered == true)
        {
            _bonusTriggered = false;
            ResetBonusCredits();
        }
    }

    private void OnEndOfSpin()
    {
        var summary = _model._currentSpinResultSummary;
        // Incrementing the count before CalculateBonusCredits keeps the divisor at least 1 there.
        // For example, bets of 2 and 4 give a count of 2, a total of 6 and bonus credits of 3.
        _totalBets += 1;
        _totalBet += _sm._model._lastBetAmount;
        CalculateBonusCredits();

        // For example, with a threshold of 20, stored 18 and 5 symbols this spin, the result is
        // clamped to 20.
        _bonusPoints = Mathf.Clamp(_bonusPoints + _bonusPointsThisSpin, 0, _bonusPointsForTrigger);

        // During special spins the points stay at the cap, and the trigger fires at the end of the
        // first later spin with no special spins. Points are zeroed right after the flag is set.
        if (CheckIfBonusIsReady() && summary._specialSpins == 0)
        {
            _bonusTriggered = true;
            ResetBonusPoints();
        }
    }

    private void OnPostProcessSpinResults(List<PaylineResult> paylines, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        // In reel edit mode the list stays empty and the count stays 0, so no points are earned.
        _bonusPointSymbols = new List<SymbolPosition>();
        _bonusPointsThisSpin = 0;

        if (!_model._inReelEditMode)
        {
            for (int reelId = 0, reelCount = board.Length; reelId < reelCount; reelId++)
            {
                for (int row = 0, rowCount = board[reelId].Length; row < rowCount; row++)
                {
                    // Every matching cell counts once; three matching cells anywhere on the board
                    // give 3 points.
                    if (board[reelId][row]._symbolValue == _bonusPointSymbolValue)
                    {
                        _bonusPointSymbols.Add(new SymbolPosition(reelId, row));
                        _bonusPointsThisSpin += 1;
                    }
                }
            }
        }
        
    }

    #region Bonus Credits
    /// <summary>
    /// Persisted; the private setter writes through SafeSet, so only this class changes the stored
    /// count.
    /// </summary>
    public int _totalBets
    {
        get
        {
            return DataPersister.instance._data.genericKeyValueCollection.GetIntOrDefault(TOTAL_BETS_KEY, 0);
        }
        private set
        {
            DataPersister.instance._data.genericKeyValueCollection.SafeSet(TOTAL_BETS_KEY, value);
        }
    }
    public double _totalBet
    {
        get
        {
            return DataPersister.instance._data.genericKeyValueCollection.GetDoubleOrDefault(TOTAL_BET_KEY, 0);
        }
        private set
        {
            DataPersister.instance._data.genericKeyValueCollection.SafeSet(TOTAL_BET_KEY, value);
        }
    }
    /// <summary>
    /// Not persisted; it is recomputed at each end of spin and reads 0 after a reset until then.
    /// </summary>
    public double _bonusCredits
    {
        get; private set;
    }

    private void CalculateBonusCredits()
    {
        _bonusCredits = _totalBet / _totalBets;
    }

    private void ResetBonusCredits()
    {
        _totalBets = 0;
        _totalBet = 0;
        _bonusCredits = 0;
    }

    #endregion

    #region Bonus Points

    public int _bonusPoints
    {
        get
        {
            return DataPersister.instance._data.genericKeyValueCollection.GetIntOrDefault(BONUS_POINTS_KEY, 0);
        }
        private set
        {
            DataPersister.instance._data.genericKeyValueCollection.SafeSet(BONUS_POINTS_KEY, value);
        }
    }

    private void BonusPointsAwake()
    {
        var hasPlayed = DataPersister.instance._data.genericKeyValueCollection.GetBoolOrDefault(HAS_PLAYED_KEY, false);

        if (!hasPlayed)
        {
            _bonusPoints = _startBonusPoints;
            // The flag is written as the string "true" and read back with GetBoolOrDefault, so
            // later runs skip the starting grant.
            DataPersister.instance._data.genericKeyValueCollection.Set(HAS_PLAYED_KEY, "true");
        }
    }

    /// <summary>
    /// Also handed to CustomBonusPoints as its readiness check.
    /// </summary>
    private bool CheckIfBonusIsReady()
    {
        return (_bonusPoints >= _bonusPointsForTrigger);
    }

    /// <summary>
    /// The points still missing to the trigger, the most the bonus points may count in a spin.
    /// </summary>
    private int MaxPointsToGive()
    {
        // For example, threshold 20 and 13 stored points leave 7.
        return _bonusPointsForTrigger - _bonusPoints;
    }

    /// <summary>
    /// Public and called right after a trigger. It only zeroes the points and leaves the trigger
    /// flag unchanged.
    /// </summary>
    public void ResetBonusPoints()
    {
        _bonusPoints = 0;
    }
    #endregion


    #region debug
    void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        buttons.Add(debug.AddButton("Bullets++", BulletsPlusPlus));
        buttons.Add(debug.AddButton("Force bonus", ForceBonus));
        buttons.Add(debug.AddButton("Almost start bonus game", AlmostStartBonusGame));

        buttons.Add(debug.AddButton("Respin + Bullet", () => {
            // The predicate passes only when this spin recorded at least one bonus symbol and
            // respins are active.
            h.ForceCustom(() => { return _bonusPointSymbols.Count > 0 && _customRespins._active; });
            DebugButtonsHandler.Hide();
        }));
    }

    void BulletsPlusPlus()
    {
        // Uses the same clamp as end of spin, then pushes the new count to the view's bullet clip.
        _bonusPoints = Mathf.Clamp(_bonusPoints + 1, 0, _bonusPointsForTrigger);
        SurvivorsBonusTriggerView._instance._bulletClip.SetBulletCount(_bonusPoints);
        DebugButtonsHandler.Hide();
    }

    public void ForceBonus()
    {
        // Only fills the points. The trigger flag is set at the next end of spin, when no special
        // spins are running.
        _bonusPoints = _bonusPointsForTrigger;
        DebugButtonsHandler.Hide();
    }

    void AlmostStartBonusGame()
    {
        // One point short, so a single bonus symbol on the next spin reaches the threshold.
        _bonusPoints = _bonusPointsForTrigger - 1;
        SurvivorsBonusTriggerView._instance._bulletClip.SetBulletCount(_bonusPoints, animate: false);
        DebugButtonsHandler.Hide();
    }
    #endregion

}
