using UnityEngine;

/// <summary>
/// The effect on a credit counter while it counts up: Play shows it (particles and animators
/// under it), and it stops by itself _cooldownTimerDelta seconds later unless stopped before.
/// Stop lets the particles finish; Stop(true) clears them at once.
/// </summary>
public class CoinHitAnimation : MonoBehaviour
{
	public GameObject _effectRoot;

	/// <summary>
	/// Seconds the effect keeps playing after Play.
	/// </summary>
	public float _cooldownTimerDelta;

	private float _timeLeft;
	private bool _playing;

	private GameObject _root
	{
		get { return _effectRoot != null ? _effectRoot : gameObject; }
	}

	public void Play()
	{
		_timeLeft = _cooldownTimerDelta;
		_playing = true;
		_root.SetActive(true);
		foreach (ParticleSystem ps in _root.GetComponentsInChildren<ParticleSystem>(true))
		{
			ps.Play();
		}
		foreach (Animator animator in _root.GetComponentsInChildren<Animator>(true))
		{
			animator.enabled = true;
		}
	}

	public void Stop(bool immediately = false)
	{
		_playing = false;
		foreach (ParticleSystem ps in _root.GetComponentsInChildren<ParticleSystem>(true))
		{
			ps.Stop();
			if (immediately)
			{
				ps.Clear();
			}
		}
		if (immediately && _effectRoot != null)
		{
			_effectRoot.SetActive(false);
		}
	}

	void Update()
	{
		if (!_playing)
		{
			return;
		}
		_timeLeft -= Time.deltaTime;
		if (_timeLeft <= 0f)
		{
			Stop();
		}
	}
}
