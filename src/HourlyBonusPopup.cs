/*
 * Shows a popup for one hourly-bonus chest slot in one of three states (start, locked, running),
 * each with its own panel and button. Callers pass `Fill` a view type, a matching params object
 * and common chest/slot data. `Fill` keeps the params so the button handlers can later run that
 * view's callback. Every button, including the hide button, ends by deactivating the popup's
 * GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HourlyBonusPopup : MonoBehaviour
{
	[Serializable]
	public class StartPanel
	{
		public GameObject _root;
		public TextBoxProxy _hours;
		public Button _startButton;
	}
	
	[Serializable]
	public class LockedPanel
	{
		public GameObject _root;
		public TextBoxProxy _gems;
		public Button _button;
	}
	
	[Serializable]
	public class RunningPanel
	{
		public GameObject _root;
		public TextBoxProxy _gems;
		public TimerView _timerView;
		public Button _button;
	}
	
	public enum View
	{
		Start,
		Locked,
		Running
	}

	/// <summary>
	/// Per-slot layout entry: `Fill` looks up the entry whose `_slotId` matches and moves the arrow
	/// and dialog to its stored positions.
	/// </summary>
	[Serializable]
	public class PositionState
	{
		public int _slotId;
		public Vector2 _arrowPosition;
		public Vector3 _dialogPosition;
	}
	
	public class ViewParamsBase
	{
	}

	public class CommonViewParams
	{
		public QuestChestInfo _chestInfo;
		public int _slotId;
	}

	public class StartViewParams : ViewParamsBase
	{
		public string _time;
		public Action _clickCb;
	}

	public class LockedViewParams : ViewParamsBase
	{
		public int _gems;
		public Action _clickCb;
	}

	public class RunningViewParams : ViewParamsBase
	{
		public DateTime _startTime;
		public DateTime _endTime;
		public int _gems;
		public Action _clickCb;
	}

	[SerializeField]
	private RectTransform _mainPanel;

	[SerializeField]
	private Button _hideButton;

	[SerializeField]
	private RectTransform _arrow;
	
	[SerializeField]
	private QuestChestInfo.View _chestView;
	
	[SerializeField]
	private StartPanel _startPanel;
	
	[SerializeField]
	private LockedPanel _lockedPanel;
	
	[SerializeField]
	private RunningPanel _runningPanel;

	[SerializeField]
	private List<PositionState> _positions = new List<PositionState>();
	
	/// <summary>
	/// Remembered from the last `Fill` and read by the click handlers to pick the callback to run.
	/// </summary>
	private ViewParamsBase _params;

	private void Awake()
	{
		_startPanel._startButton.onClick.AddListener(StartOnClick);
		_lockedPanel._button.onClick.AddListener(LockedOnClick);
		_runningPanel._button.onClick.AddListener(RunningOnClick);
		_hideButton.onClick.AddListener(HideOnClick);
	}

	/// <summary>
	/// The `as` casts give null when `p` is not the class for `viewType`, so the caller must pair
	/// them. The view name and the params class must agree.
	/// </summary>
	public void Fill(View viewType, ViewParamsBase p, CommonViewParams common)
	{
		_params = p;
		switch (viewType)
		{
			case View.Start:
				ShowStart(p as StartViewParams);
				break;
			case View.Locked:
				ShowLocked(p as LockedViewParams);
				break;
			case View.Running:
				ShowRunning(p as RunningViewParams);
				break;
		}

		_chestView.Fill(common._chestInfo);
		
		// When no entry matches the slot, the arrow and panel keep whatever positions they had
		// before.
		var posState = _positions.Find(a => a._slotId == common._slotId);
		if (posState != null)
		{
			_arrow.anchoredPosition = posState._arrowPosition;
			_mainPanel.anchoredPosition3D = posState._dialogPosition;
		}
	}

	private void ShowStart(StartViewParams p)
	{
		_startPanel._root.SetActive(true);
		_lockedPanel._root.SetActive(false);
		_runningPanel._root.SetActive(false);
		// The time string gets an "H" suffix, so "4" shows as "4H".
		_startPanel._hours.text = $"{p._time}H";
	}

	private void ShowLocked(LockedViewParams p)
	{
		_startPanel._root.SetActive(false);
		_lockedPanel._root.SetActive(true);
		_runningPanel._root.SetActive(false);
		_lockedPanel._gems.text = p._gems.ToString();
	}

	private void ShowRunning(RunningViewParams p)
	{
		_startPanel._root.SetActive(false);
		_lockedPanel._root.SetActive(false);
		_runningPanel._root.SetActive(true);
		_runningPanel._gems.text = p._gems.ToString();
		_runningPanel._timerView.Fill(p._startTime, p._endTime);
	}

	private void StartOnClick()
	{
		// The callback runs only if the stored params are this panel's type. The popup hides in
		// every case, even with no callback.
		if (_params != null)
		{
			if (_params is StartViewParams v)
			{
				v._clickCb?.Invoke();
			}
		}
		
		Hide();
	}
	
	private void LockedOnClick()
	{
		if (_params != null)
		{
			if (_params is LockedViewParams v)
			{
				v._clickCb?.Invoke();
			}
		}
		
		Hide();
	}
	
	private void RunningOnClick()
	{
		if (_params != null)
		{
			if (_params is RunningViewParams v)
			{
				v._clickCb?.Invoke();
			}
		}
		
		Hide();
	}
	
	private void HideOnClick()
	{
		Hide();
	}

	private void Hide()
	{
		gameObject.SetActive(false);
	}
}
