using UnityEngine;

/// <summary>
/// The effect shown when three jackpot symbols land; StopAnimation ends it (when the next spin
/// starts).
/// </summary>
public class TripleJackpotSymbolEffect : MonoBehaviour
{
	public void StopAnimation()
	{
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
		{
			ps.Stop();
			ps.Clear();
		}
		foreach (Animator animator in GetComponentsInChildren<Animator>(true))
		{
			animator.enabled = false;
		}
		gameObject.SetActive(false);
	}
}
