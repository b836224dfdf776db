/*
 * Shows the CollectionBonus completion fraction on a progress bar and plays effects and a sound
 * each time a symbol is collected. It reads the mechanic rather than counting itself, so points
 * must be added to the mechanic before CollectSymbolAndUpdateProgressBar runs. The bar drops to
 * zero when a minigame ends.
 */
using UnityEngine;

public class CollectionBonusProgressBarView : MonoBehaviour
{
    public static CollectionBonusProgressBarView _instance;
    
    public ProgressBarControl _progressBar;

    public ParticleSystem _collectionVfx;
    public ParticleSystem _completionVfx;
    
    public FCSoundClip _collectionSFX;

    private CollectionBonus _mechanic;


    private void Awake()
    {
        var sm = SlotMachine.instance;
        _mechanic = sm._model.GetCustomMechanics<CollectionBonus>();
        sm.OnEndMinigame += OnEndMinigame;
        _progressBar.SetValue(_mechanic._completePercent, true);
        _instance = this;
    }

    public void Unload()
    {
        var sm = SlotMachine.instance;
        sm.OnEndMinigame -= OnEndMinigame;
    }

    private void OnEndMinigame(MiniGameBase game, TreasurePrize prize, bool showCongrats)
    {
        _progressBar.SetValue(0, false);
    }

    public void CollectSymbolAndUpdateProgressBar()
    {
        // Skipped under the gameplay simulator, so no visuals or audio play.
        if (SlotMachine.instance._gameplaySimulator)
        {
            return;
        }

        if (_mechanic == null)
        {
            var sm = SlotMachine.instance;
            _mechanic = sm._model.GetCustomMechanics<CollectionBonus>();
        }
        
        if (_mechanic._fillComplete)
        {
            // A full bar is pinned at 1, since the fraction can exceed 1 once points pass
            // SymbolsNeeded.
            _progressBar.SetValue(1, false);
            _completionVfx.Play();
            AudioPlayer.instance.PlaySoundEffect(_collectionSFX);
        }
        else
        {
            _progressBar.SetValue(_mechanic._completePercent, false);
            _collectionVfx.Play();
            AudioPlayer.instance.PlaySoundEffect(_collectionSFX);
        }
    }


}
