/*
 * Plays landing sounds as reels listed in the mechanic's _fullReels stop. The first such stop in a
 * spin plays _symbolLand1, and reel 4 never plays it. Later qualifying stops play _symbolLand2.
 * After a quick stop, either sound plays only when the mechanic is triggered. The stop of reel 4
 * clears the first-sound flag.
 */
using UnityEngine;

public class CustomSymbolStopAnimationSounds : MonoBehaviour
{
    public FCSoundClip _symbolLand1;
    public FCSoundClip _symbolLand2;
    private CustomRandomSymbolsWithConditions _model;
    private SlotMachine _slotMachine;
    private bool _firstSoundPlayed = false;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _model = _slotMachine._model.GetCustomMechanics<CustomRandomSymbolsWithConditions>();
        _slotMachine.OnReelStop += OnReelStop;
    }

    private void OnDestroy()
    {
        _slotMachine.OnReelStop -= OnReelStop;
    }

    private void OnReelStop(int reel)
    {
        if (_model._fullReels.Contains(reel))
        {
            if (!_firstSoundPlayed)
            {
                if (reel != 4)
                {
                    if (_slotMachine._didQuickStop)
                    {
                        if (_model._triggered)
                        {
                            AudioPlayer.instance.PlaySoundEffect(_symbolLand1);
                            _firstSoundPlayed = true;
                        }
                    }
                    else
                    {
                        AudioPlayer.instance.PlaySoundEffect(_symbolLand1);
                        _firstSoundPlayed = true;
                    }
                }
            }
            else if (_slotMachine._didQuickStop)
            {
                if (_model._triggered)
                {
                    AudioPlayer.instance.PlaySoundEffect(_symbolLand2);
                }
            }
            else
            {
                AudioPlayer.instance.PlaySoundEffect(_symbolLand2);
            }
        }
        // The reset follows the sound checks, so reel 4's own stop is still judged with the flag
        // as it stood.
        if (reel == 4)
        {
            _firstSoundPlayed = false;
        }
    }
}
