using DG.Tweening;
using UnityEngine;

/// <summary>
/// An ornament of the big-win banner: it scales in when shown and scales out and switches off
/// when the banner hides it.
/// </summary>
public class BigWinTextOrnamentAnimator : MonoBehaviour
{
	public float _showTime = 0.3f;
	public float _hideTime = 0.2f;

	private Vector3 _scale = Vector3.one;

	void Awake()
	{
		_scale = transform.localScale;
	}

	void OnEnable()
	{
		transform.DOKill();
		transform.localScale = Vector3.zero;
		transform.DOScale(_scale, _showTime).SetEase(Ease.OutBack);
	}

	public void Hide()
	{
		transform.DOKill();
		transform.DOScale(Vector3.zero, _hideTime).OnComplete(() => gameObject.SetActive(false));
	}
}
