/*
 * Multiplies the payouts of winning results that involve wild substitutions and records which wild
 * cells carried a multiplier. Init parses the optional weights text and subscribes so _triggered
 * is cleared on each spin. Each ApplyMultiplier call takes the free-spin count, rebuilds the
 * shuffle bags with the model's Mersenne Twister, and draws either one multiplier for the board or
 * one per visible Hi_Wild cell. If any draw exceeds 1, it walks every payline list and the scatter
 * list. The per-list overload then scales _payOut and _multiplier according to _multiplierLogic,
 * with per-way accumulation for 1024-payline themes, and GetWildsFromBoard collects the distinct
 * wild cells into _wilds.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class WildsMultiplier : CustomMechanics
{
    /// <summary>
    /// GetMultiplier returns _constantMulitplier for both constant modes, draws from the bag keyed
    /// by the free-spin count for DependsOnNumberOfFreeSpins, and draws from the bag keyed -1 for
    /// the other modes.
    /// </summary>
    public enum MultiplierLogic
    {
        DependsOnNumberOfFreeSpins,
        SimpleShuffleBag,
        ConstantMultiplier,
        StackingShuffleBag,
		ConstantMulitiplierNoWilds, // basing this strategy on constant, but won't apply multiplier to wilds
    }

    public MultiplierLogic _multiplierLogic;

    /// <summary>
    /// OneForAll draws one value per spin that all wilds share; Individual draws one value per
    /// visible Hi_Wild cell and uses 1 for every other cell.
    /// </summary>
    public enum MulitiplierGeneration {
        OneForAll,
        Individual
    }

    public MulitiplierGeneration _mulitiplierGeneration;

    public TextAsset _configWeights;

    /// <summary>
    /// With OneForAll, a line that has n wild substitutions gets the multiplier raised to the n-th
    /// power instead of applied once.
    /// </summary>
    public bool _stackMultipliers;

    public int _constantMulitplier = 3;

    /// <summary>
    /// GetWildsFromBoard stores the reel index in _row and the symbol position in _col; _index is
    /// where the drawn value sits in that key's _weights list.
    /// </summary>
    public class WildEntry
    {
        public int _row = -1;
        public int _col = -1;

        public int _multiplier = 1;
        public int _index = 1;
    }

    /// <summary>
    /// Cleared at the start of each ApplyMultiplier call, and it holds each wild cell at most once.
    /// </summary>
    public List<WildEntry> _wilds { get; private set; }

    /// <summary>
    /// The key is a free-spin count, or -1 for the shuffle-bag modes; each value maps a multiplier
    /// to its weight.
    /// </summary>
    private Dictionary<int, Dictionary<int, int>> _weightsConfig = new Dictionary<int, Dictionary<int, int>>();
    private Dictionary<int, URandom.ShuffleBagCollection<int>> _weightsBags = new Dictionary<int, URandom.ShuffleBagCollection<int>>();
    /// <summary>
    /// Keeps each key's multipliers in insertion order so GetMultiplier can report an index for the
    /// drawn value.
    /// </summary>
    private Dictionary<int, List<int>> _weights = new Dictionary<int, List<int>>();

    protected override void Init()
    {
        _wilds = new List<WildEntry>();
        ReadConfigs();
        // Unload removes this handler, which resets _triggered at the start of each spin.
        _model.OnSpinReels += OnSpinReels;
    }

    public override void Unload()
    {
        _model.OnSpinReels -= OnSpinReels;
    }

    public void ApplyMultiplier(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults, int fsCount)
    {
        _wilds.Clear();

        // Recreates every bag on each call, so bag state from earlier spins is discarded.
        InitWeights();

        var board = _model._symbolCollectionManagerModel._finalBoard;

        Multipliers m = new Multipliers();

        bool generateMultipliers = false;

        switch (_mulitiplierGeneration)
        {
            case MulitiplierGeneration.OneForAll:
                // Constant modes with _constantMulitplier 3 give 3 here, which enables the payout
                // pass; a draw of 1 skips it entirely.
                m._multiplier = GetMultiplier(fsCount, ref m._multiplierIndex);
                if(m._multiplier > 1)
                    generateMultipliers = true;
                break;
            case MulitiplierGeneration.Individual:
                // A jagged array indexed [reel][visible position], the same shape as the final
                // board.
                m._individual = new int[_model._reelsConfig._NumReels][];
                for (int r = 0; r < _model._reelsConfig._NumReels; r++)
                {
                    m._individual[r] = new int[_model._reelsConfig._Reels[r]._NumSymbolsVisible];

                    for (int c = 0; c < m._individual[r].Length; c++)
                    {
                        if (board[r][c]._symbolValue == SymbolValue.Hi_Wild)
                        {
                            // Each draw overwrites m._multiplierIndex, so it ends up holding the
                            // index of the last wild drawn.
                            m._individual[r][c] = GetMultiplier(fsCount, ref m._multiplierIndex);
                        }
                        else
                        {
                            m._individual[r][c] = 1;
                        }

                        if (m._individual[r][c] > 1)
                        {
                            generateMultipliers = true;
                        }
                    }
                }
                break;
        }

        // If every draw is 1, or Individual mode finds no wild on the board, payouts stay
        // untouched and _wilds stays empty.
        if (generateMultipliers)
        {
            for (int i = 0, count = rawSpinResults._paylines.Count; i < count; i++)
            {
                List<PaylineResult> payline = rawSpinResults._paylines[i];
                if (payline != null)
                {
                    ApplyMultiplier(payline, fsCount, m);
                }
            }

            ApplyMultiplier(rawSpinResults._scatter, fsCount, m);
        }
    }

    private void ApplyMultiplier(List<PaylineResult> results, int fsCount, Multipliers m)
    {
        SymbolSpriteData[][] board = _model._symbolCollectionManagerModel._finalBoard;

        for (int i = 0; i < results.Count; i++)
        {
            PaylineResult r = results[i];

            int currentMultiplier = 1;

            switch (_multiplierLogic)
            {
                // Wild-only lines keep their pay; other lines change only when their computed
                // multiplier exceeds 1.
                case MultiplierLogic.ConstantMultiplier:

                    //the symbol Hi_Wild doesn't get the multiplier
                    if (r._symbol == SymbolValue.Hi_Wild)
                    {
                        continue;
                    }

                    currentMultiplier = GetMultiplierForPayline(r, m, _stackMultipliers);

                    if (currentMultiplier > 1)
                    {
                        r._payOut *= currentMultiplier;
                        r._multiplier = currentMultiplier;
                        _triggered = true;

                        GetWildsFromBoard(board, r, m);
                    }

                    break;

                case MultiplierLogic.ConstantMulitiplierNoWilds:

                    // Scales every result in the list, including wild-only lines and scatters, by
                    // the shared m._multiplier, which only OneForAll sets; this branch does not
                    // record wilds.
                    r._payOut *= m._multiplier;
                    r._multiplier = m._multiplier;
                    _triggered = true;
                    break;

                default:
                    {
                        if (r._processPaylineData == null)
                        {
                            if (r._match == PaylineResultMatchType.Scatter)
                                continue;
                            else
                            {
                                FC.Debug.LogError("Why null here");
                                continue;
                            }
                        }

                        //the symbol Hi_Wild doesn't get the multiplier
                        if (r._symbol == SymbolValue.Hi_Wild)
                        {
                            continue;
                        }

                        // Only lines in which a wild actually substitutes for the paying symbol
                        // qualify.
                        if (!r._processPaylineData.HasSymbolSubstitution(SymbolValue.Hi_Wild))
                        {
                            continue;
                        }

                        // Set before the multiplier is computed, so a qualifying line still counts
                        // as triggered even if its multiplier works out to 1.
                        _triggered = true;

                        if (_model._themeConfig._use1024Paylines)
                        {
                            // A result whose _accumulate exceeds 1 bundles several ways, so each
                            // way is multiplied separately instead of scaling the total.
                            if (r._accumulate > 1)
                            {
                                ApplyMultiplierWTP(r, m, board);
                            }
                            else
                            {
                                currentMultiplier = GetMultiplierForPayline(r, m, _stackMultipliers);

                                r._payOut *= currentMultiplier;
                                r._multiplier = currentMultiplier;
                            }
                        }
                        else
                        {
                            currentMultiplier = GetMultiplierForPayline(r, m, _stackMultipliers);

                            r._payOut *= currentMultiplier;
                            r._multiplier = currentMultiplier;
                        }

                        GetWildsFromBoard(board, r, m);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// In OneForAll, a shared value of 2 with 3 active wild substitutions gives 8 when stacking and
    /// 2 otherwise, and no substitutions give 1. In Individual, the per-cell values over all of the
    /// line's positions are multiplied together, so wilds of 2 and 3 among plain cells give 6, and
    /// stack is ignored.
    /// </summary>
    private int GetMultiplierForPayline(PaylineResult r, Multipliers m, bool stack)
    {
        int m1 = 1;
        switch (_mulitiplierGeneration)
        {
            case MulitiplierGeneration.OneForAll:
                int countSubstitutions = r.NumActiveSubstitutions(SymbolValue.Hi_Wild);
                if(countSubstitutions > 0)
                {
                    if (stack)
                    {
                        // Mathf.Pow works on floats, and the cast truncates the result back to
                        // int.
                        m1 = (int)Mathf.Pow(m._multiplier, countSubstitutions);
                    }
                    else
                    {
                        m1 = m._multiplier;
                    }
                }
            break;
            case MulitiplierGeneration.Individual:

                for (int i = 0; i < r._symbolPositions.Length; i++)
                {
                    int m2 = m._individual[r._reelPositions[i]][r._symbolPositions[i]];
                    m1 *= m2;
                }
                
            break;
        }
        return m1;
    }

    /// <summary>
    /// Walks every combination of one winning position per reel over the first _count reels and
    /// sums each way's multiplier into multAcc. The pay then becomes multAcc times the per-way pay.
    /// Example: _payOut 40 and _accumulate 4 give singleBet 10; one way with a wild worth 3 plus
    /// three plain ways gives multAcc 6, so the pay becomes 60. It reads wins[0] through wins[4],
    /// so _positionsByReel needs five entries.
    /// </summary>
    private void ApplyMultiplierWTP(PaylineResult r, Multipliers m, SymbolSpriteData[][] board)
    {
        double singleBet = r._payOut / r._accumulate;
        int multAcc = 0;

        // -1 marks reels beyond the win length; ProcessOneWay leaves those reels out of the way.
        int row1Index = -1;
        int row2Index = -1;
        int row3Index = -1;
        int row4Index = -1;
        int row5Index = -1;

        // save off te count of each row to avoid accessing them later
        List<List<SymbolPosition>> wins = r._positionsByReel;
        int numR1 = wins[0].Count;
        int numR2 = wins[1].Count;
        int numR3 = wins[2].Count;
        int numR4 = wins[3].Count;
        int numR5 = wins[4].Count;

        // Traverse row1
        for (row1Index = 0; row1Index < numR1; row1Index++)
        {

            // Traverse row2
            for (row2Index = 0; row2Index < numR2; row2Index++)
            {

                // in case first row is not full of symbols, process the available ones
                if (r._count == 2)
                {
                    // Each nesting level processes a way once its depth equals _count; a _count
                    // below 2 or above 5 processes no way, leaving multAcc at 0 and the pay
                    // unchanged.
                    ProcessOneWay(row1Index, row2Index, row3Index, row4Index, row5Index, r, board, m, ref multAcc);
                }
                else
                {
                    for (row3Index = 0; row3Index < numR3; row3Index++)
                    {
                        if (r._count == 3)
                        {
                            ProcessOneWay(row1Index, row2Index, row3Index, row4Index, row5Index, r, board, m, ref multAcc);                           
                        }
                        else
                        {
                            for (row4Index = 0; row4Index < numR4; row4Index++)
                            {
                                if (r._count == 4)
                                {
                                    ProcessOneWay(row1Index, row2Index, row3Index, row4Index, row5Index, r, board, m, ref multAcc);     
                                }
                                else
                                {
                                    for (row5Index = 0; row5Index < numR5; row5Index++)
                                    {
                                        // in case all the rows are filled with full payline
                                        if (r._count == 5)
                                        {
                                            ProcessOneWay(row1Index, row2Index, row3Index, row4Index, row5Index, r, board, m, ref multAcc);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // apply the multipliers and adjust the paysheet
        if (multAcc > 1)
        {
            // A total of 0 or 1 keeps the original pay.
            r._payOut = multAcc * singleBet;
            r._multiplier = multAcc;
        }
    }

    /// <summary>
    /// Builds the positions of one way and adds its multiplier to multAcc; a way without a boost
    /// adds 1, so it keeps its base share. In OneForAll with a value of 2, a way holding two wilds
    /// adds 4 when stacking and 2 otherwise. In Individual, the way adds the product of its cells'
    /// values.
    /// </summary>
    private void ProcessOneWay(int i, int j, int k, int l, int m, PaylineResult r, SymbolSpriteData[][] board, Multipliers mt, ref int multAcc)
    {
        List<List<SymbolPosition>> wins = r._positionsByReel;

        List<SymbolPosition> way = new List<SymbolPosition>();

        if (i != -1)
            way.Add(wins[0][i]);

        if (j != -1)
            way.Add(wins[1][j]);

        if (k != -1)
            way.Add(wins[2][k]);

        if (l != -1)
            way.Add(wins[3][l]);

        if (m != -1)
            way.Add(wins[4][m]);
        
        switch (_mulitiplierGeneration)
        {
            case MulitiplierGeneration.OneForAll:
                int waysMultiplier = mt._multiplier;
                int symbolsCnt = SlotMachineSpinResolverModel.GetSymbolCountOnPositions(SymbolValue.Hi_Wild, board, way);

                if (symbolsCnt > 0)
                {
                    if (_stackMultipliers)
                        waysMultiplier = (int)Mathf.Pow(waysMultiplier, symbolsCnt);

                    multAcc += waysMultiplier;
                }
                else
                {
                    multAcc += 1;
                }
                break;
            case MulitiplierGeneration.Individual:
                int indMult = 1;

                for (int s = 0; s < way.Count; s++)
                {
                    SymbolPosition sp = way[s];
                    int mn = mt._individual[sp._reel][sp._position];
                    indMult *= mn;
                }

                if (indMult > 0)
                {
                    multAcc += indMult;
                }
                else
                {
                    multAcc += 1;
                }
                break;
        }
    }

    /// <summary>
    /// Scans all of the result's positions, not only the first _count, and adds each Hi_Wild cell
    /// that is not yet in _wilds; the linear search merges cells shared by overlapping lines.
    /// </summary>
    private void GetWildsFromBoard(SymbolSpriteData[][] board, PaylineResult r, Multipliers m)
    {
        if (r == null || r._symbolPositions == null)
            return;

        for (int i = 0; i < r._symbolPositions.Length; i++)
        {
            SymbolValue v = board[r._reelPositions[i]][r._symbolPositions[i]]._symbolValue;
            if (v == SymbolValue.Hi_Wild)
            {
                bool found = false;
                foreach (var w in _wilds)
                {
                    if (w._row == r._reelPositions[i] && w._col == r._symbolPositions[i])
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // In OneForAll every entry gets the shared value; both modes store the last
                    // m._multiplierIndex.
                    int multiplier = _mulitiplierGeneration == MulitiplierGeneration.Individual ?
                        m._individual[r._reelPositions[i]][r._symbolPositions[i]] : m._multiplier;

                    _wilds.Add(new WildEntry()
                    {
                        _row = r._reelPositions[i],
                        _col = r._symbolPositions[i],
                        _multiplier = multiplier,
                        _index = m._multiplierIndex
                    });

                }
            }
        } // end for
    }

    /// <summary>
    /// Values drawn for one ApplyMultiplier call; _individual is allocated only in Individual mode.
    /// </summary>
    private class Multipliers
    {
        public int _multiplier = 1;
        public int _multiplierIndex = 0;
        public int[][] _individual;
    }

    private void OnSpinReels()
    {
        _triggered = false;
    }

	/// <summary>
	/// Returns 1 with index 1 when no bag exists for the key. Otherwise index is the drawn value's
	/// position in _weights, so with a list of [2, 3, 5] a draw of 3 gives index 1; a value missing
	/// from the list leaves the index at 1.
	/// </summary>
	private int GetMultiplier(int fsNum, ref int index)
    {
		if(_multiplierLogic == MultiplierLogic.ConstantMultiplier ||
			_multiplierLogic == MultiplierLogic.ConstantMulitiplierNoWilds)
        {
            return _constantMulitplier;
        }
        else
        {
            int fsIndex = (_multiplierLogic == MultiplierLogic.DependsOnNumberOfFreeSpins) ? fsNum : -1;

            URandom.ShuffleBagCollection<int> weightsBag = null;
            if (_weightsBags.ContainsKey(fsIndex))
            {
                weightsBag = _weightsBags[fsIndex];
            }

            List<int> weightsArray = null;
            if (_weights.ContainsKey(fsIndex))
            {
                weightsArray = _weights[fsIndex];
            }

            int r = 1;
            if (weightsBag != null)
            {
                r = weightsBag.Next();
            }

            index = 1;
            if (weightsArray != null)
            {
                for (int i = 0; i < weightsArray.Count; i++)
                {
                    if (weightsArray[i] == r)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return r;
        }
    }

    /// <summary>
    /// Each non-empty line not starting with '#' has the form "key: value-weight value-weight",
    /// with pairs separated by spaces or commas. For example, "-1: 2-70, 3-20" maps key -1 to 2→70
    /// and 3→20. Lines that do not split into exactly two parts on ':' are skipped, and so are
    /// pairs that do not split into two parts on '-'.
    /// </summary>
    private void ReadConfigs()
    {
        if (_configWeights == null)
            return;

        string text = _configWeights.text;
        if (text == null)
        {
            return;
        }

        _weightsConfig = new Dictionary<int, Dictionary<int, int>>();

        string[] split = text.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        int l = 0;
        foreach (string s in split)
        {
            l++;

            if (s.StartsWith("#")) continue;

            string[] sp = s.Split(new string[] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (sp.Length != 2)
            {
                continue;
            }

            // int.Parse throws on non-numeric text, and the Add calls below throw on a repeated
            // key or value.
            int r = int.Parse(sp[0]);
            Dictionary<int, int> pl = new Dictionary<int, int>();
            string[] plp = sp[1].Split(new string[] { " ", ",", }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string p in plp)
            {
                string[] spl = p.Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);
                if (spl.Length != 2)
                {
                    continue;
                }

                int ws = int.Parse(spl[0]);
                int w = int.Parse(spl[1]);
                pl.Add(ws, w);

            } // foreach plp

            _weightsConfig.Add(r, pl);
        } // foreach split
    }

    /// <summary>
    /// Builds one weighted shuffle bag per config key from the model's generator; with an empty
    /// config both dictionaries end up empty, so GetMultiplier returns 1.
    /// </summary>
    private void InitWeights()
    {
        if (_weightsConfig == null)
        {
            return;
        }

        NPack.MersenneTwister mersenne = _model._brain._secureRnd._rand;

        _weightsBags = new Dictionary<int, URandom.ShuffleBagCollection<int>>();
        _weights = new Dictionary<int, List<int>>();

        foreach (var c in _weightsConfig)
        {
            int k = c.Key;
            URandom.ShuffleBagCollection<int> weightsBag = new URandom.ShuffleBagCollection<int>(mersenne);
            List<int> nums = new List<int>();

            var p = c.Value;
            foreach (var pp in p)
            {
                weightsBag.Add(pp.Key, pp.Value); // number, weight
                nums.Add(pp.Key);
            }

            _weights.Add(k, nums);
            _weightsBags.Add(k, weightsBag);
        }
    }
}
