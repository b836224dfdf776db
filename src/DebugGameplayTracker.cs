using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Debug panel of the gameplay simulator's bankroll statistics: spins, bet, won, and bonus game
/// wins per bonus. While a run is going, mechanics settle bonus games by calculation and report
/// the wins here.
/// </summary>
public class DebugGameplayTracker : MonoBehaviour
{
    [Serializable]
    public class BankrollConfig
    {
        public bool _increaseMinBetForQuest = true;
    }

    public class BankrollStats
    {
        public int _spins;
        public double _totalBet;
        public double _totalWon;
        public int _currentBonusGame;
        public readonly Dictionary<int, double> _bonusWins = new Dictionary<int, double>();
        public readonly Dictionary<int, int> _bonusCounts = new Dictionary<int, int>();

        /// <summary>
        /// Bonus wins reported from now on count for this bonus game.
        /// </summary>
        public void SetCurrentBonusGame(int bonusGame)
        {
            _currentBonusGame = bonusGame;
        }

        public void AddBonusWin(double win)
        {
            double total;
            _bonusWins.TryGetValue(_currentBonusGame, out total);
            _bonusWins[_currentBonusGame] = total + win;
            int count;
            _bonusCounts.TryGetValue(_currentBonusGame, out count);
            _bonusCounts[_currentBonusGame] = count + 1;
        }

        public double GetReturnToPlayer()
        {
            return _totalBet > 0 ? _totalWon / _totalBet : 0;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("spins {0:N0}  bet {1:N0}  won {2:N0}  RTP {3:P2}", _spins, _totalBet, _totalWon, GetReturnToPlayer());
            foreach (KeyValuePair<int, double> kvp in _bonusWins)
            {
                sb.AppendFormat("\nbonus {0}: {1}x, {2:N0}", kvp.Key, _bonusCounts[kvp.Key], kvp.Value);
            }
            return sb.ToString();
        }
    }

    public static DebugGameplayTracker instance;

    public BankrollConfig _bankrollConfig = new BankrollConfig();
    public TextBoxProxy _statsText;

    /// <summary>
    /// The run of a bonus game being calculated (0..99 when averaging over 100), -1 outside.
    /// </summary>
    [NonSerialized] public int _bonusIndex = -1;

    /// <summary>
    /// Bonus games are averaged over 100 calculated runs instead of one.
    /// </summary>
    public bool _bonus100;

    /// <summary>
    /// Quests complete through their normal flow during a run instead of the quick check.
    /// </summary>
    public bool _showQuestFlow;

    public BankrollStats _bankrollStats { get; private set; }

    bool _running;

    void Awake()
    {
        instance = this;
        _bankrollStats = new BankrollStats();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// True while a run drives the machine; with anyRun, also while one was started but the
    /// simulator is not spinning.
    /// </summary>
    public static bool StatsRun(bool anyRun = false)
    {
        if (instance == null || !instance._running)
        {
            return false;
        }
        return anyRun || (SlotMachine.instance != null && SlotMachine.instance._gameplaySimulator);
    }

    public static bool ShowQuestFlow()
    {
        return instance != null && instance._showQuestFlow;
    }

    public void AddBonusGameWin(double win)
    {
        _bankrollStats.AddBonusWin(win);
    }

    void Update()
    {
        if (_statsText != null)
        {
            _statsText.text = (_running ? "RUNNING\n" : string.Empty) + _bankrollStats;
        }
    }
}
