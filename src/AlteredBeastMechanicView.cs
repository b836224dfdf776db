/*
 * This plays the symbol transformation that AlteredBeastMechanic recorded. It runs only when the
 * mechanic's swap positions are non-empty. After _startDelay, each visible symbol at a swap
 * position is cleared, given the replacement symbol's sprite data, and plays its special offscreen
 * animation. The transform sound then plays, followed by _animDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlteredBeastMechanicView : CustomMechanicsView
{
    public float _startDelay;
    public float _animDelay;

    public FCSoundClip _transformSound;

    AlteredBeastMechanic _mechanic;

    protected override void Init()
    {
        base.Init();
        _mechanic = SlotMachine.instance._model.GetCustomMechanics<AlteredBeastMechanic>();
    }

    protected override void Unload()
    {
        base.Unload();
    }

    public override bool ShouldRun()
    {
        return _mechanic._swapPositions != null && _mechanic._swapPositions.Count > 0;
    }

    public override IEnumerator RunView()
    {
        yield return new WaitForSeconds(_startDelay);

        var replaceSymbol = _mechanic._replaceSymbol;
        // The sprite data is looked up once, because every swap position gets the same replacement
        // symbol.
        var spriteData = SlotMachine.instance._model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(replaceSymbol);

        var symbolPositions = _mechanic._swapPositions;
        // The special animation children are reactivated and reset only once per run, on the
        // existing offscreen entry found for the first position. Later positions just play.
        bool didReset = false;
        foreach (var pos in symbolPositions)
        {
            var symbol = ReelManagerView.instance.GetVisibleSymbol(pos);
            symbol.ClearData();
            symbol.SetSpriteData(spriteData);

            if (!didReset)
            {
                var entry = OffScreenCameras.instance.GetExistingOffscreenSymbol(symbol, OffScreenCameras.AnimationSource.Special);
                if (entry != null)
                {
                    foreach (var anim in entry._animation._special1AnimatedChildren._animations)
                    {
                        anim.gameObject.SetActive(true);
                        anim.Reset();
                    }
                }
                didReset = true;
            }

            OffScreenCameras.instance.PlayAnimation(symbol, OffScreenCameras.AnimationSource.Special);
        }

        AudioPlayer.instance.PlaySoundEffect(_transformSound);
        yield return new WaitForSeconds(_animDelay);
    }
}
