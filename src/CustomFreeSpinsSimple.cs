/*
 * Sets the number of free spins from scatter hits after each spin result. It looks up the first
 * free spins payline's count in a config table and writes the matching spin count into the
 * summary, or 0 when no entry matches. The free game table replaces the base table only when
 * _useFreeGameConfig is set and the model is free spinning or has won free spins. Each result also
 * marks reels holding Hi_Scatter as important landing reels, and the debug buttons add one force
 * option per base config entry.
 */
using System.Collections.Generic;
using UnityEngine.Events;

public class CustomFreeSpinsSimple : CustomMechanics
{
    public FreeSpinConfig[] _baseGame;
    public FreeSpinConfig[] _freeGame;

    public bool _useFreeGameConfig;

    protected override void Init()
    {
        _triggered = false;
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
    }

    public override void Unload()
    {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
    }

    public void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        // _triggered is reset first so a spin without a free spins payline leaves it false. The
        // scatter marking still runs for such spins.
        _triggered = false;

        SetImportantLandingScatters(board);

        int freeSpins = 0;

        // Without a free spins payline, summary._freeSpins keeps whatever value it already had.
        if (summary._freeSpinsPaylines.Count == 0)
        {
            return;
        }

        int scatterHits = summary._freeSpinsPaylines[0]._count;

        FreeSpinConfig[] config = _model._isFreeSpinningOrWonFreeSpins && _useFreeGameConfig ? _freeGame : _baseGame;
        // The first entry with an exact scatter count match wins. Example: with a base table of 3
        // to 10 and 4 to 15, four scatters give 15 spins and five give 0.
        for (int i = 0; i < config.Length; i++)
        {
            if (config[i]._scatterCount == scatterHits)
            {
                freeSpins = config[i]._freeSpins;
                break;
            }
        }

        summary._freeSpins = freeSpins;
        _triggered = freeSpins > 0;
    }

    /// <summary>
    /// Sets landing scatters as important so players can get more suspense for earned Free Games.
    /// </summary>
    private void SetImportantLandingScatters(SymbolSpriteData[][] board)
    {
        // The reel count comes from ReelManagerView, so the board must have at least that many
        // columns.
        for (int reel = 0; reel < ReelManagerView.instance._NumReels; reel++)
        {
            bool hasImportantScatter = false;

            for (int position = 0; position < board[reel].Length; position++)
            {
                SymbolValue symbol = board[reel][position]._symbolValue;

                if (symbol == SymbolValue.Hi_Scatter) // Hi_Scatter
                {
                    hasImportantScatter = true;
                }
            }

            if (hasImportantScatter)
            {
                // Called at most once per reel, however many Hi_Scatter symbols that reel holds.
                _model.AddImportantLandingSymbol(reel, SymbolValue.Hi_Scatter);
            }
        }
    }

    public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        for (int i = 0; i < _baseGame.Length; i++)
        {
            // Declared inside the loop so each button's lambda captures its own value.
            int count = _baseGame[i]._freeSpins;
            buttons.Add(debug.AddButton(count + " Free Spins", () => { h.ForceScatters(count); }, true));
        }
    }

    [System.Serializable]
    public class FreeSpinConfig
    {
        public int _scatterCount;
        public int _freeSpins;
    }
}
