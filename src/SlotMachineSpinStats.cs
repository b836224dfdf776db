/*
 * Gathers slot-machine statistics in batches of 1000 spins. AddStatsForBoard counts which symbols
 * appear on each reel, and AddSpinResult adds up each spin's payline results. Once 1000 spins are
 * counted, AddSpinResult builds three CSV texts, passes them to WriteToFile, logs the totals and
 * starts a new batch. _currentSpinNumber picks the row for the current spin, so every
 * AddSpinResult call moves to the next row.
 */
using System.Collections.Generic;
using System.Text;

public class SlotMachineSpinStats
{
    const int NUM_SPINS_PER_FILE = 1000;
    const int NUM_VISIBLE_SYMBOLS=3;
    const int NUM_REELS = 5;
    int _currentFileNumber;
    int _currentSpinNumber;
    int[,] _sawSymbolPerReel;

    private const int PAYOUT_IDX = 0;
    private const int FREE_SPIN_IDX = 1;
    private const int BONUS_GAME_IDX = 2;
    double[,] _payoutsFreeSpinsAndBonusGames;
    int _totalFreeSpins;
    int _totalBonusGames;

    int[,] _perSymbolPayoutHits;

    /// <summary>
    /// Set by each constructor call, so it holds the most recently created tracker.
    /// </summary>
    public static SlotMachineSpinStats instance;

    public SlotMachineSpinStats()
    {
        instance = this;

        Reset();
    }

    /// <summary>
    /// Clears the arrays and totals but leaves the spin and file counters as they are.
    /// </summary>
    public void Reset()
    {
        _totalFreeSpins = 0;
        _totalBonusGames = 0;
        _sawSymbolPerReel = new int[20, NUM_REELS];

        _perSymbolPayoutHits = new int[20, 20];

        _payoutsFreeSpinsAndBonusGames = new double[NUM_SPINS_PER_FILE, 3];
    }

    public void AddStatsForBoard(SymbolSpriteData[][] board)
    {
        for (int i = 0; i < board.Length; i++)
        {
            for (int j = 0; j < board[i].Length; j++)
            {
                SymbolValue val = board[i][j]._symbolValue;
                // Assumes symbol values run from 1 to 20, and the outer board index is the reel.
                // For example, value 3 on reel 0 increments [2,0].
                _sawSymbolPerReel[(int)val - 1, i]++;
            }
        }
    }

    public void AddSpinResult(List<PaylineResult> results)
    {
        foreach (var result in results)
        {
            if (result._match == PaylineResultMatchType.Scatter)
            {
                if (result._symbol == SymbolValue.Hi_Scatter)
                {
                    // Each Hi_Scatter scatter result counts as one free-spin award for this spin's
                    // row.
                    _payoutsFreeSpinsAndBonusGames[_currentSpinNumber, FREE_SPIN_IDX]++;
                    _totalFreeSpins++;
                }

                else if (result._symbol == SymbolValue.Hi_Bonus)
                {
                    _payoutsFreeSpinsAndBonusGames[_currentSpinNumber, BONUS_GAME_IDX]++;
                    _totalBonusGames++;
                }
            }

            // Every result adds its payout, scatter or not.
            _payoutsFreeSpinsAndBonusGames[_currentSpinNumber, PAYOUT_IDX] += result._payOut ;

            if (result._count > 0)
            {
                // The row is the symbol minus 1 and the column is the match count minus 1. For
                // example, a 3-match of symbol 5 increments [4,2].
                _perSymbolPayoutHits[(int)result._symbol - 1, result._count-1]++;
            }
        }

        _currentSpinNumber++;
        // Rows go up to index 999, so the batch is dumped when the counter reaches 1000.
        if (_currentSpinNumber == NUM_SPINS_PER_FILE)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < _sawSymbolPerReel.GetLength(0); i++)
            {
                // The extra leading column holds the 1-based symbol number.
                string[] row = new string[_sawSymbolPerReel.GetLength(1)+1];

                row[0] = (i + 1).ToString();

                for (int j = 0; j < _sawSymbolPerReel.GetLength(1); j++)
                {
                    row[j+1] = _sawSymbolPerReel[i, j].ToString();
                }

                stringBuilder.AppendLine(string.Join(",", row));
            }

            WriteToFile("symbolsPerReel", stringBuilder.ToString());

            //payouts/free spins/bonus games
            stringBuilder = new StringBuilder();
            for (int i = 0; i < _payoutsFreeSpinsAndBonusGames.GetLength(0); i++)
            {
                // There is no label column here; the line position gives the spin number.
                string[] row = new string[_payoutsFreeSpinsAndBonusGames.GetLength(1)];

                for (int j = 0; j < _payoutsFreeSpinsAndBonusGames.GetLength(1); j++)
                {
                    row[j ] = _payoutsFreeSpinsAndBonusGames[i, j].ToString();
                }

                stringBuilder.AppendLine(string.Join(",", row));
            }

            WriteToFile("payoutsFreeSpinsAndBonusGames", stringBuilder.ToString());

            //symbol payouts per hit
            stringBuilder = new StringBuilder();
            for (int i = 0; i < _perSymbolPayoutHits.GetLength(0); i++)
            {
                string[] row = new string[_perSymbolPayoutHits.GetLength(1)+1];

                row[0] = (i + 1).ToString();
                for (int j = 0; j < _perSymbolPayoutHits.GetLength(1); j++)
                {
                    row[j+1] = _perSymbolPayoutHits[i, j].ToString();
                }

                stringBuilder.AppendLine(string.Join(",", row));
            }

            WriteToFile("perSymbolMatches", stringBuilder.ToString());

            FC.Debug.Log("free spins: " + _totalFreeSpins);
            FC.Debug.Log("bonus games: " + _totalBonusGames);

            Reset();
            // Reset does not clear these counters. The file number goes up so the next batch gets
            // different file names.
            _currentSpinNumber = 0;
            _currentFileNumber++;
        }
    }

    private void WriteToFile(string name, string data)
    {
    }

    private string GetFileName(string name)
    {
       // For example, name "symbolsPerReel" with file number 2 gives persistentDataPath +
       // "/symbolsPerReel_2.csv".
       return UnityEngine.Application.persistentDataPath + "/" + name + "_" + _currentFileNumber + ".csv";
    }
}
