/*
 * Presents a bonus wheel built on BonusWheelBase by sliding a camera from _offscreenY up to its
 * recorded start height, and by sliding it back down to destroy the wheel. Spin is accepted only
 * after the spin button's slide-in tween has finished. SpinCor then waits for the base DoSpin,
 * plays the landing effects and either brings the button back for the next of _numSpins spins or
 * reports that all spins are complete. MultiplyPrizes raises slice values with staggered
 * animations on slice index 0 up to _lastVisibleSliceCounterClockwise and from
 * _lastVisibleSliceClockwise to the end, and sets the slices between instantly. The skip methods
 * jump straight to final values and set _multipliersSet.
 */
using DG.Tweening;
using FC;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class BonusWheel : BonusWheelBase
{
	public Transform _cameraTransform;
	public RectTransform _spinButton;
	public float _showTime;
	public float _spinButtonShowTime = 0.35f;
	public float _spinButtonY;
	private float _spinButtonStartY;
	public float _offscreenY;	
	private float _startY;
	public GameObject _preSpinVFX;
	public GameObject _duringSpinVFX;
	public GameObject _postSpinVFX;
	public GameObject _underSpinButtonVFX;
	public int _lastVisibleSliceClockwise = 17;
	public int _lastVisibleSliceCounterClockwise = 5;
	public bool _showSpinButtonImmediately = true;
	public FCSoundClip _wheelInWoosh;
	public FCSoundClip _wheelOutWoosh;
	public FCSoundClip _preSpinLoop;
	public FCSoundClip _spinButtonPress;
	public FCSoundClip _spinMusic;
	public FCSoundClip _pegSound;
	public FCSoundClip _winSound;
	public FCSoundClip _startSound;
	private AudioSource _preSpinLoopSource;
	private AudioSource _spinLoopSource;
	private AudioSource _prizeCountSource;
	private bool _skippingToSpin;
	[HideInInspector]
	public bool _multipliersSet;
	public bool _shown;
	public bool _spinButtonShown;
	private Tween _showTween;
	private Tween _showSpinButtonTween;
	private Coroutine _multiplyPrizesCor;
	
	public event Action OnShowComplete;
	
	protected override void Awake()
	{
		base.Awake();
		// Start heights are read before the camera is moved off screen, so that Show and
		// HideSpinButton can tween back to them.
		_startY = _cameraTransform.position.y;
		_spinButtonStartY = _spinButton.localPosition.y;
		_cameraTransform.position = new Vector3(_cameraTransform.position.x, _offscreenY, _cameraTransform.position.z);
		_spinButtonShown = false;

		_preSpinVFX.gameObject.SetActive(true);
		_duringSpinVFX.gameObject.SetActive(false);
		_postSpinVFX.gameObject.SetActive(false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Clears instance so that it no longer refers to this destroyed wheel.
		instance = null;
	}

	public void Spin(Button button)
	{
		// Presses are ignored until ShowSpinButton's tween has completed. Awake and Hide clear
		// this flag.
		if (!_spinButtonShown)
			return;
		
		AudioPlayer.instance.PlaySoundEffect(_spinButtonPress, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		if (_preSpinLoopSource != null && _preSpinLoopSource.clip != null)
		{
			AudioPlayer.instance.FadeAudioSource(_preSpinLoopSource, 0.1f, 0f);
		}
		if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music))
		{
			// Spin music plays only when the music group is enabled, starting after 0.3 s. Its
			// source is kept so SpinCor can fade it out after landing.
			AudioPlayer.instance.PlaySoundEffect(_spinMusic, 0.3f, 1f, delegate(AudioSource source)
			{
				_spinLoopSource = source;
			}, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		}
		if (_startSound._audioClip != null)
			AudioPlayer.instance.PlaySoundEffect(_startSound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);

		_preSpinVFX.gameObject.SetActive(false);
		_duringSpinVFX.gameObject.SetActive(true);
		StartCoroutine(SpinCor(button));
	}
	
	protected IEnumerator SpinCor(Button button)
	{
		_spinning = true;
		button.interactable = false;
		if (_stopButton != null)
			_stopButton.gameObject.SetActive(true);
		HideSpinButton();
		
		// DoSpin is waited for, so the landing effects and sounds below run once the wheel
		// has stopped.
		yield return StartCoroutine(DoSpin());

		_duringSpinVFX.gameObject.SetActive(false);
		_postSpinVFX.gameObject.SetActive(true);
		AudioPlayer.instance.PlaySoundEffect(_winSound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		// The exclamation plays at most once, when the landed slice matches any entry in
		// _goldSlices.
		for (int i = 0; i < _goldSlices.Length; i++)
		{
			if (_targetSlice[_currentSpin] == _goldSlices[i])
			{
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalVo.GetRandomExclamation(), 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
				break;
			}
		}
		
		BonusWheelSlice slice = _slices[_targetSlice[_currentSpin]];
		if (slice._isJackpotSlice)
		{
			slice.PlayJackpotVFX();
		}
		
		for (int i = 0; i < _slices.Count; i++)
		{
			_slices[i].PlayNormalLandVFX(true);
		}

		if (_spinLoopSource != null && _spinLoopSource.clip != null)
		{
			AudioPlayer.instance.FadeAudioSource(_spinLoopSource, 0.5f, 0f);
		}
		// Example: with _numSpins 3, spins 0 and 1 bring the button back and advance _currentSpin,
		// and spin 2 reports that all spins are complete. The increment comes after
		// InvokeOnSingleSpinComplete, so its handlers still see the index of the spin that just
		// ended.
		if (_currentSpin + 1 < _numSpins)
		{
			_spinning = false;
			button.interactable = true;
			ShowSpinButton();
			InvokeOnSingleSpinComplete();
			_currentSpin++;
			yield break;
		}
		
		InvokeOnAllSpinsComplete();
		_spinning = false;
	}
	
	public override void Show()
	{
		base.Show();
		// base.Show runs on every call, but a camera tween already in progress is not restarted.
		if (_showTween != null)
			return;
		AudioPlayer.instance.PlaySoundEffect(_wheelInWoosh, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		_showTween = DOTween.To(() => _cameraTransform.position, delegate(Vector3 pos)
		{
			_cameraTransform.position = pos;
		}, new Vector3(_cameraTransform.position.x, _startY, _cameraTransform.position.z), _showTime)
		.OnComplete(delegate()
		{
			// Clearing the tween lets a later Show slide the camera again.
			_showTween = null;
			_shown = true;
			if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music))
			{
				AudioPlayer.instance.PlaySoundEffect(_preSpinLoop, 0f, 1f, delegate(AudioSource source)
				{
					_preSpinLoopSource = source;
				}, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
			}
			// When this is off, the button appears only when something else calls ShowSpinButton,
			// as SkipToSpin does.
			if (_showSpinButtonImmediately)
				ShowSpinButton();
			if (OnShowComplete != null)
				OnShowComplete();
		});
	}

	public override void Hide()
	{
		_spinButtonShown = false;
		AudioPlayer.instance.PlaySoundEffect(_wheelOutWoosh, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		// The whole wheel object is destroyed once the camera is back off screen.
		_cameraTransform.DOMoveY(_offscreenY, _showTime).OnComplete(delegate()
		{
			Destroy(gameObject);
		});
	}

	public override void ShowSpinButton()
	{
		// The button's x is forced to 0. _spinButtonShown becomes true only when the slide
		// finishes, which gates Spin.
		_showSpinButtonTween = DOTween.To(() => _spinButton.localPosition.y, delegate(float y)
		{
			_spinButton.localPosition = new Vector2(0f, y);
		}, _spinButtonY, _spinButtonShowTime)
		.OnComplete(delegate()
		{
			_spinButtonShown = true;
			_showSpinButtonTween = null;
		});
		if (_underSpinButtonVFX != null)
		{
			_underSpinButtonVFX.SetActive(true);
		}
	}
	
	public override void HideSpinButton()
	{
		// The return slide always takes 0.35 s whatever _spinButtonShowTime is, and it leaves
		// _spinButtonShown unchanged.
		DOTween.To(() => _spinButton.localPosition.y, delegate(float y)
		{
			_spinButton.localPosition = new Vector2(0f, y);
		}, _spinButtonStartY, 0.35f);
		if (_underSpinButtonVFX != null)
		{
			_underSpinButtonVFX.SetActive(false);
		}
	}
	
	public void MultiplyPrizes(double multiplier, float delay, float animTime, Action OnComplete = null)
	{
		_multiplyPrizesCor = StartCoroutine(MultiplyPrizesCor(multiplier, delay, animTime, OnComplete));
	}
	
	public IEnumerator MultiplyPrizesCor(double multiplier, float delay, float animTime, Action OnComplete)
	{
		// Once SkipToSpin has run, later multiplier calls change nothing.
		if (_skippingToSpin)
			yield break;
		// Multipliers compound: calls with 2 and then 3 leave _multiplier at 6.
		_multiplier *= multiplier;
		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._dailyBonusCounter, 0f, 1f, delegate(AudioSource source)
		{
			_prizeCountSource = source;
		}, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
		// Each animated slice gets a one-step-later delay, and its VFX starts one step before its
		// value animation. With delay 0.2 the first slice gets VFX 0 and value 0.2, and the second
		// gets 0.2 and 0.4. With indices 5 and 17 and 20 slices, the order is 5..0 and then
		// 19..17.
		float delayMult = 1;
		for (int i = _lastVisibleSliceCounterClockwise; i >= 0; i--)
		{
			_slices[i]._vfx.gameObject.SetActive(true);
			_slices[i]._vfx.startDelay = delay * delayMult - delay;
			_slices[i].IncreaseValueAnimation(multiplier, animTime, delay * delayMult++);
		}
		for (int i = _slices.Count - 1; i >= _lastVisibleSliceClockwise; i--)
		{
			_slices[i]._vfx.gameObject.SetActive(true);
			_slices[i]._vfx.startDelay = delay * delayMult - delay;
			_slices[i].IncreaseValueAnimation(multiplier, animTime, delay * delayMult++);
		}
		for (int i = _lastVisibleSliceCounterClockwise + 1; i < _lastVisibleSliceClockwise; i++)
		{
			_slices[i].IncreaseValueNoAnimation(multiplier);
		}
		// delayMult is one past the last step used. For nine animated slices, delay 0.2 and
		// animTime 1, the wait is 1 + 0.2 × 10 = 3 s.
		yield return new WaitForSeconds(animTime + delay * delayMult);
		_multipliersSet = true;
		if (OnComplete != null)
			OnComplete();
		if (_prizeCountSource != null)
		{
			AudioPlayer.instance.FadeAudioSource(_prizeCountSource, 0.1f, 0f, 0f, true);
			_prizeCountSource = null;
		}
		_multiplyPrizesCor = null;
	}
	
	public void SkipPrizeMultiplierTweens(double multiplier)
	{
		_multiplier = multiplier;
		for (int i = 0, slices = _slices.Count; i < slices; i++)
		{
			// Values are rebuilt from the base prize values, so this replaces any compounded
			// multiplier instead of stacking on it.
			_slices[i].SetValue(_prizeValues[i]._value * multiplier);
			_slices[i].KillTweens(true);
		}
		if (_multiplyPrizesCor != null)
			StopCoroutine(_multiplyPrizesCor);
        if (_prizeCountSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_prizeCountSource, 0f, 0f, 0f, true);
            _prizeCountSource = null;
        }
		_multipliersSet = true;
	}
	
	public void SkipToSpin(float multiplier)
	{
		// The flag is set first so that any later MultiplyPrizes coroutine exits immediately.
		_skippingToSpin = true;
		SkipPrizeMultiplierTweens(multiplier);
		ShowSpinButton();
	}
}
