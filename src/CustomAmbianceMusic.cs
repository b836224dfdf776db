/*
 * Fades an ambience audio source to zero volume when the component is destroyed, doing nothing if
 * no source is held.
 */
using UnityEngine;

public class CustomAmbianceMusic : MonoBehaviour 
{
    private FCSoundClip _music;
    private AudioSource _musicSrc;
    private const float _VOLUME = 0.5f;

    private void Awake()
    {

    }

    private void OnDestroy()
    {
        if (_musicSrc == null)
        {
            return;
        }

        AudioPlayer.instance.FadeAudioSource(_musicSrc, 0f);
        _musicSrc = null;
    }
}
