using UnityEngine;

/// <summary>
/// Animates the reels area of a theme (intros, bonus transitions): SetUpAnimator places it on the
/// machine's reels and makes its animator the machine's reel holder animator.
/// </summary>
public class ReelAnimator : MonoBehaviour
{
	public Animator _animator;
	public Transform _reelsRoot;
	public Transform _border;

	public void SetUpAnimator()
	{
		SlotMachine sm = SlotMachine.instance;
		if (_animator == null)
		{
			_animator = GetComponent<Animator>();
		}
		if (_reelsRoot == null)
		{
			_reelsRoot = sm._reelsHolder;
		}
		transform.position = sm._reelsHolder.position;
		sm._reelHolderAnimator = _animator;
	}
}
