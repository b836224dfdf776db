/*
 * Runs the wheel in a fixed order. Init labels the slices from the controller's prizes and raises
 * OnWheelOpen. Spin tweens the rotation and on completion calls ShowWin, which shows and counts up
 * the total. Close reports completion, raises OnWheelClose and destroys the window. _spun and
 * _closed make Spin and Close act only once.
 */
using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The daily wheel. The prize was already granted by DailyGiftController; this window spins the
/// wheel onto the winning slice, counts the win into the balance display and closes.
/// </summary>
public class DailyWheelWindow : MonoBehaviour
{
	public static event Action OnWheelOpen;
	public static event Action OnWheelClose;

	public Transform _wheel;
	public TextBoxProxy[] _sliceTexts;
	public TextBoxProxy _winText;
	public GameObject _spinButton;
	public GameObject _collectButton;
	public int _fullTurns = 4;
	public float _spinTime = 4f;
	public float _countUpTime = 2f;

	private bool _spun;
	private bool _closed;

	public void Init()
	{
		var gift = DailyGiftController.instance;
		var prizes = gift != null ? gift._prizes : null;
		if (prizes != null && _sliceTexts != null)
		{
			for (int i = 0; i < _sliceTexts.Length; i++)
			{
				// Slices past the prize count get an empty label.
				TextBoxProxy.SafeSetText(_sliceTexts[i], i < prizes.Count ? prizes[i]._value.ToString("N0") : string.Empty);
			}
		}
		TextBoxProxy.SafeSetText(_winText, string.Empty);
		if (_collectButton != null)
		{
			_collectButton.SetActive(false);
		}
		if (OnWheelOpen != null)
		{
			OnWheelOpen();
		}
	}

	/// <summary>
	/// Turns the wheel a few full turns and stops with the winning slice at the top.
	/// </summary>
	public void Spin()
	{
		if (_spun)
		{
			return;
		}
		_spun = true;
		if (_spinButton != null)
		{
			_spinButton.SetActive(false);
		}

		var gift = DailyGiftController.instance;
		// One slice is the fallback when there are no prizes, so the division below never divides
		// by zero.
		int slices = gift != null && gift._prizes != null && gift._prizes.Count > 0 ? gift._prizes.Count : 1;
		int index = gift != null ? gift._winningIndex : 0;
		float sliceAngle = 360f / slices;
		// Example: 8 prizes, 4 full turns and index 3 give 45-degree slices and a target of 1440 +
		// 135 = 1575 degrees.
		float target = 360f * _fullTurns + index * sliceAngle;
		// The tween always starts from zero, not from the wheel's current rotation.
		float angle = 0f;
		DOTween.To(() => angle, a =>
		{
			angle = a;
			_wheel.localRotation = Quaternion.Euler(0f, 0f, a);
		}, target, _spinTime).SetEase(Ease.OutCubic).OnComplete(ShowWin);
	}

	private void ShowWin()
	{
		double total = DailyGiftController.instance != null ? DailyGiftController.instance._totalBonus : 0;
		TextBoxProxy.SafeSetText(_winText, total.ToString("N0"));
		if (CreditBalance.instanceTotalCredits != null && total > 0)
		{
			CreditBalance.instanceTotalCredits.AddCredits(total, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, _countUpTime, false, false);
		}
		if (_collectButton != null)
		{
			_collectButton.SetActive(true);
		}
	}

	public void Close()
	{
		if (_closed)
		{
			return;
		}
		_closed = true;
		if (DailyGiftController.instance != null)
		{
			// The controller is told before the close event fires and before the window goes.
			DailyGiftController.instance.GetBonus_Complete();
		}
		if (OnWheelClose != null)
		{
			OnWheelClose();
		}
		Destroy(gameObject);
	}
}
