/*
 * Plays the horde sequence after the reels stop whenever the CustomAllSymbolTypeReplace model
 * lists triggered positions. The sequence raises a start event, plays a sound, spawns a text
 * prefab, and then swaps each triggered position's visible symbol to _model._currentReplacement
 * with a VFX. The swaps run in a separate coroutine, staggered by _symbolSwapIncrementalDelay,
 * while the main routine waits _sequenceDuration and then raises the end event. With 10 positions
 * at 0.1 s each, the swaps take about 1 s of the default 7 s window.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Survivors Horde View . 
/// To transform the symbols that appear on the reels(wallet symbol) into respective survivors symbol as per the selection made by player.
/// </summary>
public class SurvivorsHordeView : CustomMechanicsView {
    private CustomAllSymbolTypeReplace _model;
    private SlotMachine _sm;
    
    [SerializeField] private Transform _textPrefab;
    [SerializeField] private Transform _swapVFX;
    
    [SerializeField] private FCSoundClip _hordeStartSFX;
    [SerializeField] private FCSoundClip _hordeBurstSFX;
    [SerializeField] private GameEvent _hordeStartEvent;
    [SerializeField] private GameEvent _hordeEndEvent;
        
    [SerializeField] private float _textAnimationDelay = 1f;
        
    [SerializeField] private float _symbolSwapDelay = 1f;
    [SerializeField] private float _symbolSwapIncrementalDelay = 0.1f;

    [SerializeField] private float _sequenceDuration = 7f;
        
    protected override void Init() 
    {
        _model = SlotMachine.instance._model.GetCustomMechanics<CustomAllSymbolTypeReplace>();
        _sm = SlotMachine.instance;
    }
        
    protected override void Unload()
    {
            
    }

    public override bool ShouldRun() {
        // Any triggered position runs the sequence.
        return _model._triggeredPositions.Count > 0;
    }
        
    public IEnumerator OnReelsStopBlocking() {
            
        // call to set general horde animations, such as changing symbols animations
        if (_hordeStartEvent != null)
        {
            _hordeStartEvent.Raise();
        }

        // horde start
        if (FCSoundClip.IsValid(_hordeStartSFX))
        {
            AudioPlayer.instance.PlaySoundEffect(_hordeStartSFX);
        }
            
        yield return new WaitForSeconds(_textAnimationDelay);
            
        // add horde text animation
        if (_textPrefab != null)
        {
            Transform textObject = Instantiate(_textPrefab);
            // Parented under the slot machine's transform without keeping world position, then
            // placed at a fixed world position.
            textObject.SetParent(_sm._t, false);
                
            textObject.position = new Vector3(512, 386, 0);
        }
            
        yield return new WaitForSeconds(_symbolSwapDelay);

        // swap symbols
        StartCoroutine(SwapSymbolRoutine());

        yield return new WaitForSeconds(_sequenceDuration);

        // call to revert horde animations
        if (_hordeEndEvent != null)
        {
            _hordeEndEvent.Raise();
        }

        // Clears the slot machine's _triedToSpin flag once the end event has been raised.
        SlotMachine.instance._triedToSpin = false;
    }

    private IEnumerator SwapSymbolRoutine()
    {
        // The count is read once at the start; positions are read by index on each step.
        int totalReplacements = _model._triggeredPositions.Count;

        for (int i = 0; i < totalReplacements; i++)
        {
            ReelSymbol symbolToReplace = ReelManagerView.instance.GetVisibleSymbol(_model._triggeredPositions[i]);
            
            if (symbolToReplace != null)
            {
                SwapSymbol(symbolToReplace);
            }
            else
            {
                ZENLANIX.Debug.LogError("SurvivorsHordeView: symbolToReplace is null!");
            }
            
            // The stagger also applies after a position whose symbol was not found.
            yield return new WaitForSeconds(_symbolSwapIncrementalDelay);
        }
    }

    /// <summary>
    /// The VFX is parented to the symbol, then moved to the symbol's reported position and put on
    /// the layer named "svUI". The symbol's data is cleared before the replacement sprite data is
    /// set.
    /// </summary>
    private void SwapSymbol(ReelSymbol symbolToReplace)
    {
        // spawn swap vfx
        Transform swapVFX = Instantiate(_swapVFX);
        swapVFX.SetParent(symbolToReplace.transform, false);
        swapVFX.position = symbolToReplace.GetPosition();
            
        UITools.SetLayer(swapVFX.gameObject, LayerMask.NameToLayer("svUI"));

        // horde burst
        if (FCSoundClip.IsValid(_hordeBurstSFX))
        {
            AudioPlayer.instance.PlaySoundEffect(_hordeBurstSFX);
        }

        symbolToReplace.ClearData();
        symbolToReplace.SetSpriteData(new SymbolSpriteData(_model._currentReplacement, false));
    }
}
