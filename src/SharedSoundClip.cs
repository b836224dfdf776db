/*
 * Reference-counted shared sound: the first Play starts the clip and later Plays only raise the
 * count. Stop lowers the count and fades the source out once the count reaches zero, or at once
 * when forced.
 */
using UnityEngine;

[System.Serializable]
public class SharedSoundClip
{
	public FCSoundClip _sound;

	AudioSource _src;
	int _referenceCount;
	
	public void Play()
    {
        if (_referenceCount == 0)
        {
            AudioPlayer.instance.PlaySoundEffect(_sound, 0f, 1f, (src) => { _src = src; }, (src) => { _src = null; });
        }
        _referenceCount++;
	}

	public void Stop(bool force = false)
	{
		_referenceCount--;
        if (force)
        {
            _referenceCount = 0;
        }
		if (_referenceCount <= 0 && _src != null)
		{
			AudioPlayer.instance.FadeAudioSource(_src, 0.5f, 0, 0f, false, true);
			_src = null;
		}
	}
}
