/*
 * Inspector-serialized sound effect settings with a looping flag; IsValid needs the entry and its
 * AudioClip.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class FCSoundClip
{
	public AudioClip _audioClip;
	public AudioMixerGroup _mixer;
	public bool _looping;
	public float _volume = 1f;
	
	public static bool IsValid(FCSoundClip clip)
	{
		return clip != null && clip._audioClip != null;
	}
}
