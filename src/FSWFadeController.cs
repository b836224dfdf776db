using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

//Controls the background fade in and out of a full screen window
[RequireComponent(typeof(FullScreenWindow))]
public class FSWFadeController : MonoBehaviour 
{
	//Controls the background fade in and out of a full screen window
	public Image _fader;		//The background fader
	public float _showTime = .5f;		//The fade in time
	public float _hideTime = .2f;		//The fade out time
	public float _showDelay;		//The fade in delay
	public float _hideDelay;		//The fade out delay

	private FullScreenWindow _fsw;
	private Color _initialColor;

	private void Awake()
	{
		// The callbacks are registered once here and removed in OnDestroy, so the pairing must
		// stay in step.
		_fsw = GetComponent<FullScreenWindow>();
		_fsw.AddOnBeforeOpenCallback(OnOpen);
		_fsw.AddOnBeforeCloseCallback(OnClose);

		if (_fader != null)
		{
			// The designer-set color is saved before alpha is zeroed, so OnOpen can restore the
			// full target alpha each time.
			_initialColor = _fader.color;
			Color c = _initialColor;
			c.a = 0;
			_fader.color = c;
		}
	}

	private void OnDestroy()
	{
		_fsw.RemoveOnBeforeOpenCallback(OnOpen);
		_fsw.RemoveOnBeforeCloseCallback(OnClose);
	}

	private void OnOpen()
	{
		if (_fader == null)
			return;

		//Re-activate if it has been disabled
		_fader.gameObject.SetActive(true);

		//Restore the initial color saved in Awake, then fade in from transparent
		_fader.color = _initialColor;
		
		// From() starts at alpha 0 and tweens back up to the restored color, so the initial color
		// must be set first.
		_fader.DOFade(0f, _showTime).From().SetDelay(_showDelay);
	}

	public void OnClose()
	{
		if (_fader == null)
			return;

		// The fader is only deactivated after the fade ends, and the null check covers a fader
		// destroyed during the delay.
		_fader.DOFade(0f, _hideTime).SetDelay(_hideDelay).OnComplete(() =>
		{
			if (_fader != null)
			{
				_fader.gameObject.SetActive(false);
			}
		});
	}
}
