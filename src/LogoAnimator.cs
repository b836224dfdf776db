using DG.Tweening;
using UnityEngine;

public class LogoAnimator : MonoBehaviour
{
	public GameObject _staticAnim;
	public GameObject _animIn;
	public GameObject _animOut;

	/// <summary>
	/// The signature fits a Spine track callback. Its arguments are ignored and only the visible
	/// objects are swapped.
	/// </summary>
	public void PlayStatic(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		_animIn.gameObject.SetActive(false);
		_animOut.gameObject.SetActive(false);
		_staticAnim.gameObject.SetActive(true);
	}
	public void PlayAnimIn()
	{
		Spine.Skeleton skeleton = _staticAnim.GetComponentInChildren<SkeletonAnimation>().skeleton;
		// The logo starts transparent and fades to full alpha over 0.5 s.
		skeleton.A = 0f;

		DOTween.To(()=> skeleton.A, x => skeleton.A = x, 1f, 0.5f);
	}

	public void PlayAnimOut()
	{
		Spine.Skeleton skeleton = _staticAnim.GetComponentInChildren<SkeletonAnimation>().skeleton;

		// After fading out, the out animation is hidden and the background fade starts. Repeat
		// calls are absorbed by the FadeBackground guard.
		DOTween.To(()=> skeleton.A, x => skeleton.A = x, 0f, 0.5f).OnComplete(()=>
		{
			  _animOut.gameObject.SetActive(false);
			  LoadingBackgroundController._instance.FadeBackground();
		});
	}
}
