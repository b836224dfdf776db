using UnityEngine;

/// <summary>
/// Plays a theme's own sound when the spin button starts a spin; _skipStartSoundOnce skips it
/// for the next spin only.
/// </summary>
public class CustomSlotMachineButtonSound : MonoBehaviour
{
	public static bool _skipStartSoundOnce;

	public FCSoundClip _startSound;

	void Start()
	{
		SlotMachine.instance.OnSpinStart += OnSpinStart;
	}

	void OnDestroy()
	{
		if (SlotMachine.instance != null)
		{
			SlotMachine.instance.OnSpinStart -= OnSpinStart;
		}
	}

	private void OnSpinStart()
	{
		if (_skipStartSoundOnce)
		{
			_skipStartSoundOnce = false;
			return;
		}
		if (FCSoundClip.IsValid(_startSound))
		{
			AudioPlayer.instance.PlaySoundEffect(_startSound);
		}
	}
}
