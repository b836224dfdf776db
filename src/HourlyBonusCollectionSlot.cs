using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One chest slot of the hourly bonus window. A pickable slot starts its chest's timer when
/// tapped, and the other slots wait (disabled); when the timer has run (or gems skipped it) the
/// chest is ready and a tap opens it.
/// </summary>
public class HourlyBonusCollectionSlot : MonoBehaviour
{
	public enum State
	{
		Pickable,
		Disabled,
		Collecting,
		Ready,
	}

	public TextBoxProxy _chestName;
	public TextBoxProxy _timerText;
	public TextBoxProxy _gemCostText;
	public GameObject _pickableRoot;
	public GameObject _collectingRoot;
	public GameObject _readyRoot;
	public Button _button;

	public State _currentState { get; private set; }

	private HourlyBonusWindow _window;
	private int _slotId;
	private Coroutine _timerCor;

	public void Init(HourlyBonusWindow window, int slotId)
	{
		_window = window;
		_slotId = slotId;
		_currentState = State.Pickable;
		UpdateChestView();
	}

	public void SetPickable()
	{
		StopTimer();
		_currentState = State.Pickable;
		UpdateChestView();
	}

	public void SetDisabled()
	{
		StopTimer();
		_currentState = State.Disabled;
		UpdateChestView();
	}

	/// <summary>
	/// Runs the chest's countdown from the window's active start time; the slot turns ready when
	/// it ends.
	/// </summary>
	public void StartTimer()
	{
		StopTimer();
		_currentState = State.Collecting;
		UpdateChestView();
		_timerCor = StartCoroutine(TimerCor());
	}

	private void StopTimer()
	{
		if (_timerCor != null)
		{
			StopCoroutine(_timerCor);
			_timerCor = null;
		}
	}

	private IEnumerator TimerCor()
	{
		DateTime end = _window.GetActiveEndTime();
		TimeSpan left = end - DateTime.UtcNow;
		while (left.TotalSeconds > 0)
		{
			TextBoxProxy.SafeSetText(_timerText, left.ToStringMinutesSeconds());
			TextBoxProxy.SafeSetText(_gemCostText, _window.GetActiveGemsCost().ToString());
			yield return 1;
			left = end - DateTime.UtcNow;
		}
		_timerCor = null;
		_currentState = State.Ready;
		UpdateChestView();
	}

	/// <summary>
	/// Spends the gems the rest of the wait costs and makes the chest ready; without enough gems
	/// nothing happens.
	/// </summary>
	public void CompleteTimerForGems()
	{
		if (_currentState != State.Collecting)
		{
			return;
		}
		int cost = _window.GetActiveGemsCost();
		if (cost > 0)
		{
			if (CreditBalance.instanceGems._actualCredits < cost)
			{
				return;
			}
			Brain.instance._gems.AddCredits(-cost, true, CreditBalanceModel.Giver.Other, 0);
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.spend, TrackingEventType.hourly_bonus)
			{
				gem_sink = (ulong)cost,
			});
		}
		float hours = _window.GetCollectTimeForSlot(_slotId);
		DataPersister.instance._data.chestCollectStartTime = HelperMethods.ConvertToUnixTimestamp(DateTime.UtcNow.AddHours(-hours));
		StopTimer();
		_currentState = State.Ready;
		UpdateChestView();
	}

	/// <summary>
	/// After the chest was opened the slot is free again and no chest is running.
	/// </summary>
	public void ResetState()
	{
		StopTimer();
		DataPersister.instance._data.chestCollectStartTime = 0;
		_currentState = State.Pickable;
		_window.SetActiveChest(0);
	}

	public void UpdateChestView()
	{
		var info = QuestManager.instance.GetChestInfo(_window.GetChestIdForSlot(_slotId));
		if (info != null)
		{
			TextBoxProxy.SafeSetText(_chestName, info._name);
			if (_currentState == State.Pickable || _currentState == State.Disabled)
			{
				TextBoxProxy.SafeSetText(_timerText, TimeSpan.FromHours(info._collectTime).ToStringMinutesSeconds());
			}
		}
		if (_pickableRoot != null)
		{
			_pickableRoot.SetActive(_currentState == State.Pickable || _currentState == State.Disabled);
		}
		if (_collectingRoot != null)
		{
			_collectingRoot.SetActive(_currentState == State.Collecting);
		}
		if (_readyRoot != null)
		{
			_readyRoot.SetActive(_currentState == State.Ready);
		}
		if (_button != null)
		{
			_button.interactable = _currentState != State.Disabled;
		}
	}

	/// <summary>
	/// A pickable slot becomes the active chest; a ready one opens.
	/// </summary>
	public void OnClick()
	{
		switch (_currentState)
		{
			case State.Pickable:
				_window.SetActiveChest(_slotId);
				_window.GetActiveStartTime();
				StartTimer();
				break;
			case State.Ready:
				_window.ShowChestPrizes();
				break;
		}
	}
}
