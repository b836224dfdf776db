using DG.Tweening;
using UnityEngine;

/// <summary>
/// The pinball cameras: the main camera moves between a close view on the reels and an overall
/// view of the table; the overlay camera draws scores above, the reels camera the reels.
/// </summary>
public class PinballCameraController : MonoBehaviour
{
	public Camera _mainCamera;
	public Camera _camOverlay;
	public Camera _reelsCamera;
	public Transform _closeView;
	public Transform _overallView;
	public float _moveTime = 1f;

	public void LookClose(bool immediate)
	{
		LookFrom(_closeView, immediate);
	}

	public void LookOverall(bool immediate)
	{
		LookFrom(_overallView, immediate);
	}

	private void LookFrom(Transform view, bool immediate)
	{
		if (_mainCamera == null || view == null)
		{
			return;
		}
		var t = _mainCamera.transform;
		t.DOKill();
		if (immediate)
		{
			t.position = view.position;
			t.rotation = view.rotation;
		}
		else
		{
			t.DOMove(view.position, _moveTime).SetEase(Ease.InOutQuad);
			t.DORotate(view.eulerAngles, _moveTime).SetEase(Ease.InOutQuad);
		}
	}
}
