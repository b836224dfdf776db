/*
 * Chooses which symbol's special reel set the free spins will use once a spin wins free spins, and
 * switches the model's reels to that set before the final board is generated. The pick comes from
 * the linked server spin when server spins are used, from a debug-forced value, or otherwise from
 * a weighted shuffle bag filled from _symbolWeights in Init. The view calls DeterminePickedSymbol
 * when the reels stop, and the result is stored in _pickedSymbol. OnBeforeFinalBoardGeneration
 * then reads it on a later board generation to turn the special reels on, and turns them off again
 * once the model is neither free spinning nor has won free spins. Debug buttons register a
 * predicate that only holds when the next pick equals the chosen symbol.
 */
using FC;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class CustomFreeSpinsReelStripPick : CustomMechanics
{
    /// <summary>
    /// Read only once, in Init, to fill the shuffle bag, so changing it afterwards does not affect
    /// draws; each entry's _weight sets how often its _symbolValue comes up relative to the others.
    /// </summary>
    public SymbolValueWeightPair[] _symbolWeights;

    private URandom.ShuffleBagCollection<SymbolValue> _symbolShuffleBagCollection;
    /// <summary>
    /// Last pick made for a spin. None means no free spins were won or the pick was already
    /// applied. OnBeforeFinalBoardGeneration reads it and clears it.
    /// </summary>
    public SymbolValue _pickedSymbol { get; private set; }
    private SymbolValue _debugForcedSymbol;
    /// <summary>
    /// Set only when the debug predicate matches. The next DeterminePickedSymbol call that wins
    /// free spins without server spins returns it and resets it to None.
    /// </summary>
    private SymbolValue _forcePickedSymbol;
    /// <summary>
    /// True while a special reel set is switched on; it tells OnBeforeFinalBoardGeneration whether
    /// it is waiting to turn reels off or may turn them on.
    /// </summary>
    private bool _active;
    private bool _useNewFlow;

    protected override void Init()
    {
        base.Init();

        if (Core.Exists<SlotMachineFlow>())
        {
            _useNewFlow = true;
        }

        _model.OnBeforeFinalBoardGeneration += OnBeforeFinalBoardGeneration;
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
        // The bag draws from the Brain's random generator, so picks follow the same random
        // sequence as the rest of the spin.
        _symbolShuffleBagCollection = new URandom.ShuffleBagCollection<SymbolValue>(Brain.instance._rnd._rand);
        for (int i = 0, iMax = _symbolWeights.Length; i < iMax; i++)
        {
            _symbolShuffleBagCollection.Add(_symbolWeights[i]._symbolValue, _symbolWeights[i]._weight);
        }
    }

    public override void Unload()
    {
        _model.OnBeforeFinalBoardGeneration -= OnBeforeFinalBoardGeneration;
        // Switching the special reels off on unload returns the model to normal reels even if the
        // mechanic is torn down during free spins.
        _model._symbolCollectionManagerModel.UseSpecialReels(false, SlotMachineSpinResolverModel.NamedReelsType.special_reel);
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
    }

    public SymbolValue GetRandomPickableSymbol()
    {
        return _symbolShuffleBagCollection.Next();
    }

    private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        SymbolCollectionManagerModel scmm = _model._symbolCollectionManagerModel;
        buttons.Add(debug.AddButton("Force " + scmm.GetNameForSymbolId(SymbolValue.Mid7) + " Free Spins", () =>
        {
            _debugForcedSymbol = SymbolValue.Mid7;
            // The lambda reads the _debugForcedSymbol field each time it runs, not the value it
            // held when this button was pressed.
            h.ForceCustom(() => CheckForcedSymbol(_debugForcedSymbol));
        }, true));

        buttons.Add(debug.AddButton("Force " + scmm.GetNameForSymbolId(SymbolValue.Mid6) + " Free Spins", () =>
        {
            _debugForcedSymbol = SymbolValue.Mid6;
            h.ForceCustom(() => CheckForcedSymbol(_debugForcedSymbol));
        }, true));

        buttons.Add(debug.AddButton("Force " + scmm.GetNameForSymbolId(SymbolValue.Mid5) + " Free Spins", () =>
        {
            _debugForcedSymbol = SymbolValue.Mid5;
            h.ForceCustom(() => CheckForcedSymbol(_debugForcedSymbol));
        }, true));

        buttons.Add(debug.AddButton("Force " + scmm.GetNameForSymbolId(SymbolValue.Mid4) + " Free Spins", () =>
        {
            _debugForcedSymbol = SymbolValue.Mid4;
            h.ForceCustom(() => CheckForcedSymbol(_debugForcedSymbol));
        }, true));
    }

    private bool CheckForcedSymbol(SymbolValue symbol)
    {
        // With server spins the predicate only compares against the linked next spin and leaves
        // _forcePickedSymbol untouched, because the server spin already carries the pick.
        if (_model._themeConfig._useServerSpins)
        {
            ServerSpin spin = ServerSpinsManager.GetLinkedNextSpin();

            if (spin != null)
            {
                return spin._freeSpinsReelStripPickSymbol == symbol;
            }

            return false;
        }
        else
        {
            // This call makes a real bag draw and overwrites _pickedSymbol. When the draw matches,
            // the symbol is stashed in _forcePickedSymbol so the real call during the spin returns
            // the same symbol instead of drawing again. If no free spins were won, the draw yields
            // None and the check fails.
            SymbolValue pickedSymbol = DeterminePickedSymbol();
            if (pickedSymbol == symbol)
            {
                _forcePickedSymbol = symbol;
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Precedence is server spin, then the debug-forced value, then a bag draw. Each call that wins
    /// free spins without either of the first two advances the bag, so calling this twice for one
    /// spin consumes two draws.
    /// </summary>
    public SymbolValue DeterminePickedSymbol()
    {
        SpinResultSummary resultsSummary = _model._currentSpinResultSummary;

        if (resultsSummary.WonFreeSpins())
        {
            if (ServerSpinsManager.UseServerSpins) // If we're using a serer spin, get the linked server spin.
            {
                ServerSpin spin = ServerSpinsManager.GetLinkedNextSpin();

                if (spin != null)
                {
                    _pickedSymbol =  spin._freeSpinsReelStripPickSymbol;
                }
                else
                {
                    FC.Debug.LogError("CustomFreeSpinsReelStripPick.OnReelsStopped:  This spin has no next spin linked in, something is wrong!");
                    // Falls back to a bag draw when no linked spin exists, so a free spins win
                    // still gets a symbol.
                    _pickedSymbol = _symbolShuffleBagCollection.Next();
                }
            }
            else if (_forcePickedSymbol != SymbolValue.None) // If we're debug forcing a specific symbol.
            {
                _pickedSymbol = _forcePickedSymbol;
                _forcePickedSymbol = SymbolValue.None;
            }
            else
            {
                _pickedSymbol = _symbolShuffleBagCollection.Next();
            }
        }
        else
        {
            _pickedSymbol = SymbolValue.None;
        }

        return _pickedSymbol;
    }

    private void OnBeforeFinalBoardGeneration()
    {
        // In simulator runs with server spins, the pick is read here from the current server spin
        // rather than taken from an earlier DeterminePickedSymbol call.
        if (SlotMachine.instance._simulatorAnyRunning || SlotMachine.instance._gameplaySimulator)
        {
            if (ServerSpinsManager.UseServerSpins) // If we're using a serer spin, get the linked server spin.
            {
                _pickedSymbol = ServerSpinsManager.GetCurrentSpin()._freeSpinsReelStripPickSymbol;
            }
        }

        // Example: a Mid6 pick on the trigger spin enables special_reel_2 on the next generation
        // and sets _active. Each later generation clears _pickedSymbol so the pick is not
        // reapplied, and the first generation after free spins end switches back to normal reels.
        if (_active)
        {
            _pickedSymbol = SymbolValue.None;
            if (!_model._isFreeSpinningOrWonFreeSpins)
            {
                _model._symbolCollectionManagerModel.UseSpecialReels(false, SlotMachineSpinResolverModel.NamedReelsType.special_reel);
                _active = false;
            }
        }
        else if (_pickedSymbol != SymbolValue.None)
        {
            _model._symbolCollectionManagerModel.UseSpecialReels(true, GetSpecialReelIndexForSymbol(_pickedSymbol));
            _active = true;
        }
    }

    /// <summary>
    /// Maps Mid7, Mid6, Mid5 and Mid4 to special_reel through special_reel_4. Any other symbol logs
    /// an error and falls back to the normal reel set.
    /// </summary>
    private SlotMachineSpinResolverModel.NamedReelsType GetSpecialReelIndexForSymbol(SymbolValue symbol)
    {
        switch (symbol)
        {
            case SymbolValue.Mid7:
                return SlotMachineSpinResolverModel.NamedReelsType.special_reel;
            case SymbolValue.Mid6:
                return SlotMachineSpinResolverModel.NamedReelsType.special_reel_2;
            case SymbolValue.Mid5:
                return SlotMachineSpinResolverModel.NamedReelsType.special_reel_3;
            case SymbolValue.Mid4:
                return SlotMachineSpinResolverModel.NamedReelsType.special_reel_4;
        }

        FC.Debug.LogError("CustomFreeSpinsReelStripPick.GetSpecialReelIndexForSymbol: SymbolValue not supported: " + symbol);
        return SlotMachineSpinResolverModel.NamedReelsType.reel;
    }
}
