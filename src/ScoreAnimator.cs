using DG.Tweening;
using UnityEngine;

/// <summary>
/// A score that pops up where it was created, faces the camera, rises, fades and destroys itself.
/// </summary>
public class ScoreAnimator : MonoBehaviour
{
	public TextBoxProxy _text;
	public float _rise = 50f;
	public float _time = 1f;

	public void Animate(string text, Camera camera)
	{
		if (_text != null)
		{
			_text.text = text;
		}
		if (camera != null)
		{
			transform.rotation = camera.transform.rotation;
			gameObject.layer = camera.gameObject.layer;
		}
		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one, _time * 0.25f).SetEase(Ease.OutBack);
		transform.DOMove(transform.position + Vector3.up * _rise, _time).OnComplete(() => Destroy(gameObject));
		if (_text != null)
		{
			_text.FadeColor(0f, _time);
		}
	}
}
