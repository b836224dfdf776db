/*
 * Runs a prize wheel that waits for a tap, spins through the base class, plays the landing effect
 * on the target slice and then raises _spinComplete for a caller to poll. Awake hides the tap
 * prompt, locks the button and turns UI physics on. ShowComplete fades the prompt in and unlocks
 * the button. Hide only fires the animator's "Hide" trigger after _hideDelay, and DestroyAfterHide
 * removes the object and turns UI physics off again.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using FC;

public class MapProgressBonusWheel : BonusWheelBaseV2
{
	public Animator _animator;
	public GameObject _spinButtonVfx;
	public bool _debugSpin;
	public CanvasGroup _tapToSpinText;
	public UnityEngine.UI.Button _spinButton;

	public bool _spinComplete;

	public float _hideDelay = 1f;


    public override void Awake()
    {
        base.Awake();
		_tapToSpinText.alpha = 0f;
		_spinButton.interactable = false;

		UiManager._needsPhysics = true;
		UiManager.instance.SetPhysicsSettings();
    }

    public void SpinButtonPressed()
	{
		// The button is locked straight away so a second tap cannot start a second SpinCor while
		// this one runs.
		_spinButton.interactable = false;
		if (_spinButtonVfx != null)
		{
			_spinButtonVfx.SetActive(false);
		}

        _tapToSpinText.DOFade(0f, 0.3f);

		StartCoroutine(SpinCor());
	}

	private IEnumerator SpinCor()
	{
		yield return StartCoroutine(DoSpin());

		// Uses the generated slices when any exist and the premade slices otherwise, with the same
		// target index for both.
		if ( CollectionExtensions.IsNullOrEmpty(_slices) )
		{
			_premadeSlices[_targetSliceIndex].PlayNormalLandVFX(true);
		}
		else
		{
			_slices[_targetSliceIndex].PlayNormalLandVFX(true);
		}

		// In debug mode the button unlocks for another spin and _spinComplete stays false, so a
		// caller polling the flag keeps waiting.
		if (_debugSpin)
		{
			_spinButton.interactable = true;
		}
		else
		{
			_spinComplete = true;
		}
	}

	public void Hide()
	{
		StartCoroutine(HideCor());
	}

	private IEnumerator HideCor()
	{
		yield return new WaitForSeconds(_hideDelay);

		_animator.SetTrigger("Hide");
	}

	public void ShowComplete()
	{
		_tapToSpinText.DOFade(1f, 0.3f);
		_spinButton.interactable = true;
	}

	public void DestroyAfterHide()
	{
		Destroy(gameObject);

        UiManager._needsPhysics = false;
        UiManager.instance.SetPhysicsSettings();
	}
}
