using System.Collections;
using UnityEngine;

/// <summary>
/// A coin of the legacy big-win coin rain; it can play its own spin animation after a delay.
/// </summary>
public class BigWinCoin : MonoBehaviour
{
	public Animator _animator;
	public string _animationState = "Spin";

	public Transform _t { get; private set; }

	void Awake()
	{
		_t = transform;
	}

	public void PlayAnimation(float delay)
	{
		if (_animator == null || !gameObject.activeInHierarchy)
		{
			return;
		}
		StartCoroutine(PlayAfter(delay));
	}

	private IEnumerator PlayAfter(float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		_animator.Play(_animationState, 0, 0f);
	}
}
