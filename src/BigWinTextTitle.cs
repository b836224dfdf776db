using DG.Tweening;
using UnityEngine;

/// <summary>
/// The title of a big-win banner ("BIG WIN", "MEGA WIN"...), with an optional "of a kind"
/// caption and a label that can take the win amount instead of the banner's own text.
/// </summary>
public class BigWinTextTitle : MonoBehaviour
{
	public float _animationInTime = 0.5f;
	public float _animationOutTime = 0.3f;

	/// <summary>
	/// The banner runs its default entrance animation for this title.
	/// </summary>
	public bool _defaultAnimateIn = true;

	public SkeletonAnimation _spineAnimation;
	public TextBoxProxy _textLabelOverride;
	public GameObject _ofAKindCaption;

	public void ToggleOfAKindCaption(bool show)
	{
		if (_ofAKindCaption != null)
		{
			_ofAKindCaption.SetActive(show);
		}
	}

	/// <summary>
	/// Hides the title: at once with a time of 0, over _animationOutTime with a negative time,
	/// over the given time otherwise. With deactivate the object switches off at the end.
	/// </summary>
	public void Hide(float time = -1f, bool deactivate = true)
	{
		float duration = time < 0f ? _animationOutTime : time;
		transform.DOKill();
		if (duration <= 0f)
		{
			transform.localScale = Vector3.zero;
			if (deactivate)
			{
				gameObject.SetActive(false);
			}
			return;
		}
		transform.DOScale(Vector3.zero, duration).OnComplete(() =>
		{
			if (deactivate)
			{
				gameObject.SetActive(false);
			}
		});
	}
}
