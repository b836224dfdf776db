/*
 * Inspector-serialized music settings; IsValid needs both the entry and its AudioClip.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class FCMusicClip
{
	public AudioClip _audioClip;
	public AudioMixerGroup _mixer;
	public float _volume = 1f;

	public static bool IsValid(FCMusicClip clip)
	{
		return clip != null && clip._audioClip != null;
	}
}
