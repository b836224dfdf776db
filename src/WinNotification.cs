using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Notifications of big wins ("Player won 1,000,000 on Theme!"): a win is queued and shown one at
/// a time, sliding in for _showTime seconds. The player's own epic wins are queued after their
/// big-win banner, with a delay.
/// </summary>
public class WinNotification : MonoBehaviour
{
	public enum NotifType
	{
		unknown,
		Big,
		Mega,
		Epic,
	}

	public static WinNotification instance;

	public Transform _panel;
	public TextBoxProxy _text;
	public Vector3 _hiddenOffset = new Vector3(0f, 150f, 0f);
	public float _slideTime = 0.3f;
	public float _showTime = 4f;
	public float _delayAfterBigWin = 2f;

	public bool _isShowing { get; private set; }

	private Queue<WinNotif> _queue = new Queue<WinNotif>();
	private Coroutine _routine;
	private Vector3 _shownPosition;

	void Awake()
	{
		instance = this;
		if (_panel == null)
		{
			_panel = transform;
		}
		_shownPosition = _panel.localPosition;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Queues the player's own win, shown after the big-win banner.
	/// </summary>
	public void ShowWinNotifAfterBigWin(ulong win, string themeId, NotifType type)
	{
		PersistedData pd = DataPersister.instance != null ? DataPersister.instance._data : null;
		WinNotif notif = new WinNotif()
		{
			fbId = pd != null ? pd.fbUserId : null,
			name = "You",
			displayName = "You",
			win = win,
			machine = themeId,
			type = type,
			timestamp = DateTime.UtcNow,
		};
		_queue.Enqueue(notif);
		if (_routine == null)
		{
			_routine = StartCoroutine(ShowQueue(_delayAfterBigWin));
		}
	}

	/// <summary>
	/// Stops waiting and hides the notification on screen.
	/// </summary>
	public void CancelDelayAndHide()
	{
		if (_routine != null)
		{
			StopCoroutine(_routine);
			_routine = null;
		}
		_queue.Clear();
		HidePanel();
	}

	/// <summary>
	/// Shows the next queued notification now (a sample one when none is queued).
	/// </summary>
	public static void ShowNextNotif()
	{
		if (instance == null)
		{
			return;
		}
		if (instance._queue.Count == 0)
		{
			instance._queue.Enqueue(new WinNotif()
			{
				name = "Player",
				displayName = "Player",
				win = 1000000,
				machine = SlotMachine.instance != null ? SlotMachine.instance._themeId : string.Empty,
				type = NotifType.Epic,
				timestamp = DateTime.UtcNow,
			});
		}
		if (instance._routine != null)
		{
			instance.StopCoroutine(instance._routine);
		}
		instance._routine = instance.StartCoroutine(instance.ShowQueue(0f));
	}

	private IEnumerator ShowQueue(float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		while (_queue.Count > 0)
		{
			WinNotif notif = _queue.Dequeue();
			ShowPanel(notif);
			yield return new WaitForSeconds(_showTime);
			HidePanel();
			yield return new WaitForSeconds(_slideTime);
		}
		_routine = null;
	}

	private void ShowPanel(WinNotif notif)
	{
		_isShowing = true;
		if (_text != null)
		{
			string who = string.IsNullOrEmpty(notif.displayName) ? notif.name : notif.displayName;
			_text.text = string.Format("{0} won {1:N0} on {2}!", who, notif.win, SlotMachineThemeConfig.GetThemeNameFromId(notif.machine));
		}
		_panel.gameObject.SetActive(true);
		_panel.DOKill();
		_panel.localPosition = _shownPosition + _hiddenOffset;
		_panel.DOLocalMove(_shownPosition, _slideTime);
	}

	private void HidePanel()
	{
		if (!_isShowing)
		{
			return;
		}
		_isShowing = false;
		_panel.DOKill();
		_panel.DOLocalMove(_shownPosition + _hiddenOffset, _slideTime);
	}
}
