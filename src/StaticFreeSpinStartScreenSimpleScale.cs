/*
 * Scales _root up from zero over _animTime and shows the close button when done; ReadyToClose
 * clears _shown.
 */
using DG.Tweening;
using UnityEngine;

public class StaticFreeSpinStartScreenSimpleScale : StaticFeatureStartScreen
{
	public Transform _root;

	public GameObject _closeButton;

	public float _animTime;

	public override void Show(bool autoDestroy = false)
	{
		_closeButton.SetActive(value: false);
		_root.DOScale(0f, _animTime).From().OnComplete(delegate
		{
			_closeButton.SetActive(value: true);
		});
		_shown = true;
	}

	public void ReadyToClose()
	{
		_shown = false;
	}
}
