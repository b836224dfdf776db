using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Announces a progressive jackpot win. From a tournament it shows what the jackpot counter holds
/// for _tournamentKey; from the daily wheel it shows _coinAmount. Closing resets the tournament's
/// counter so it counts the new pool again.
/// </summary>
public class JackpotWinnerDialog : MonoBehaviour
{
	public TextBoxProxy _amountText;
	public string _amountPrefix = string.Empty;

	public string _tournamentKey;
	public bool _isDailyWheel;
	public long _coinAmount;

	private readonly List<Action> _onClose = new List<Action>();
	private bool _closed;

	void Start()
	{
		double amount = _coinAmount;
		if (!_isDailyWheel && !string.IsNullOrEmpty(_tournamentKey) && JackpotCounterManager.instance != null)
		{
			amount = JackpotCounterManager.instance.GetCounterShowAmount(_tournamentKey);
		}
		if (_amountText != null)
		{
			_amountText.text = _amountPrefix + amount.ToString("N0");
		}
	}

	public void AddOnCloseCallback(Action cb)
	{
		if (cb != null)
		{
			_onClose.Add(cb);
		}
	}

	public void Close()
	{
		if (_closed)
		{
			return;
		}
		_closed = true;

		if (!_isDailyWheel && !string.IsNullOrEmpty(_tournamentKey) && JackpotCounterManager.instance != null)
		{
			JackpotCounterManager.instance.SetWin(_tournamentKey, 0);
		}

		for (int i = 0; i < _onClose.Count; i++)
		{
			_onClose[i]();
		}
		_onClose.Clear();
		Destroy(gameObject);
	}
}
