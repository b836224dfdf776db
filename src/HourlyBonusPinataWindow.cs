using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hourly pinata bonus: one pinata (sometimes epic) hangs in the window; tapping it breaks it
/// after a few taps and its coins go to the player, after which the window closes.
/// </summary>
public class HourlyBonusPinataWindow : WindowV2
{
	public static event Action OnPinataPlay;
	public static event Action OnPinataComplete;

	public HourlyBonusPinata _pinataPrefab;
	public Transform _pinataRoot;
	public TextBoxProxy _coinsText;

	/// <summary>
	/// Seconds a pinata waits before it breaks by itself.
	/// </summary>
	public float _breakTime = 10f;

	/// <summary>
	/// The share of the break time extra taps can take off; 0.3 of 10 s is at most 3 s.
	/// </summary>
	public float _timeReductionMax = 0.3f;

	public float _closeDelay = 2f;

	[NonSerialized]
	public int _totalTaps;

	private HourlyBonusPinata _pinata;
	private double _coinsWon;
	private bool _complete;

	public float GetPinataBreakTime()
	{
		return _breakTime;
	}

	protected override void OnAfterShow()
	{
		base.OnAfterShow();
		_totalTaps = 0;
		_coinsWon = 0;
		TextBoxProxy.SafeSetText(_coinsText, "0");

		bool epic;
		PinataData data = PinataUpgradeManager.GetRandomPinata(true, out epic);
		_pinata = Instantiate(_pinataPrefab, _pinataRoot, false);
		_pinata.Init(data, this, epic, true);
		_pinata.Reset();
		_pinata._onTap = OnPinataTap;

		if (OnPinataPlay != null)
		{
			OnPinataPlay();
		}
	}

	private void OnPinataTap(double coins, bool broken, List<KeyValuePair<int, int>> effects)
	{
		if (_complete)
		{
			return;
		}
		if (coins > 0)
		{
			_coinsWon += coins;
			Brain.instance._credits.AddCredits(coins, true, CreditBalanceModel.Giver.Other);
			TextBoxProxy.SafeSetText(_coinsText, _coinsWon.ToString("N0"));
		}
		if (!broken)
		{
			return;
		}

		_complete = true;
		PinataUpgradeManager.ResetStartPinata();
		PinataUpgradeManager.AddPinataPlay(false);
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.hourly_bonus)
		{
			coin_source = (ulong)_coinsWon,
			sub3 = "pinata",
			sub4 = _pinata.Epic ? "epic" : "normal",
			val = _totalTaps,
		});
		if (OnPinataComplete != null)
		{
			OnPinataComplete();
		}
		HelperMethods.CallAfterDelay(() =>
		{
			if (this != null)
			{
				TryHide(true);
			}
		}, _closeDelay);
	}
}
