/*
 * Plays or stops the listed particle systems after a set delay when this object is enabled or
 * disabled.
 */
using System.Collections;
using UnityEngine;

public class PlayParticleOnEnable : MonoBehaviour
{
	[SerializeField] private float _playOnEnableDelay;
	[SerializeField] private float _stopOnDisableDelay;
	[SerializeField] private ParticleSystem[] _particleSystems = { };
	[SerializeField] private bool _playOnEnable = true;
	[SerializeField] private bool _stopOnDisable = true;


	private void OnEnable()
	{
		if (_playOnEnable)
		{
			// The coroutine runs on SlotMachine.instance because a disabled or inactive object
			// cannot keep a coroutine running. This matters most for the delayed stop after
			// OnDisable.
			SlotMachine.instance.StartCoroutine(SetSystemsEnabled(true, _playOnEnableDelay));
		}
	}

	private void OnDisable()
	{
		if (_stopOnDisable)
		{
			SlotMachine.instance.StartCoroutine(SetSystemsEnabled(false, _stopOnDisableDelay));
		}
	}


	private IEnumerator SetSystemsEnabled(bool enable, float delay)
	{
		yield return new WaitForSeconds(delay);
		for (int j = 0; j < _particleSystems.Length; j++)
		{
			if (_particleSystems[j] != null)
			{
				if (enable)
				{
					_particleSystems[j].Play();
				}
				else
				{
					_particleSystems[j].Stop();
				}
			}
		}
	}
}
