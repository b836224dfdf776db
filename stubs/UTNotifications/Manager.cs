// Stand-in for UTNotifications (UTNotifications.Manager): keeps scheduled notifications in a list and hands due ones to the game on the frame loop's time; no push provider here.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
	public class Manager : MonoBehaviour
	{
		public delegate void OnInitializedHandler();
		public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
		public delegate void OnNotificationClickedHandler(ReceivedNotification notification);
		public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);

		public event OnInitializedHandler OnInitialized;
		public event OnSendRegistrationIdHandler OnSendRegistrationId;
		public event OnNotificationClickedHandler OnNotificationClicked;
		public event OnNotificationsReceivedHandler OnNotificationsReceived;

		private static Manager _instance;

		private readonly List<ScheduledNotification> _scheduled = new List<ScheduledNotification>();
		private bool _initialized;
		private bool _willHandleReceivedNotifications;
		private bool _pushNotificationsEnabled;
		private int _badge;

		public static Manager Instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject("UTNotificationsManager");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<Manager>();
				}
				return _instance;
			}
		}

		/// <summary>Notifications waiting for their time, in the order scheduled.</summary>
		public IList<ScheduledNotification> ScheduledNotifications
		{
			get { return _scheduled.AsReadOnly(); }
		}

		public int Badge
		{
			get { return _badge; }
		}

		/// <summary>Initializes at once and raises OnInitialized; no push provider, so no registration id is sent.</summary>
		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
		{
			_willHandleReceivedNotifications = willHandleReceivedNotifications;
			_initialized = true;
			if (OnInitialized != null)
				OnInitialized();
			return true;
		}

		public void SetPushNotificationsEnabled(bool enabled)
		{
			_pushNotificationsEnabled = enabled;
		}

		public bool PushNotificationsEnabled()
		{
			return _pushNotificationsEnabled;
		}

		/// <summary>Schedules the notification triggerInSeconds from now; one already scheduled with the same id is replaced.</summary>
		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<Button> buttons = null)
		{
			_scheduled.RemoveAll(n => n.id == id);
			_scheduled.Add(new ScheduledNotification(id, title, text, userData, notificationProfile, badgeNumber, Time.realtimeSinceStartup + triggerInSeconds));
		}

		public void CancelAllNotifications()
		{
			_scheduled.Clear();
		}

		public void SetBadge(int bandgeNumber)
		{
			_badge = bandgeNumber;
		}

		/// <summary>Hands the notifications whose time has come to OnNotificationsReceived, when the game said it handles them.</summary>
		void Update()
		{
			if (!_initialized || _scheduled.Count == 0)
				return;
			float now = Time.realtimeSinceStartup;
			List<ReceivedNotification> due = null;
			for (int i = 0; i < _scheduled.Count; i++)
			{
				ScheduledNotification n = _scheduled[i];
				if (n.triggerTime > now)
					continue;
				if (due == null)
					due = new List<ReceivedNotification>();
				due.Add(new ReceivedNotification(n.title, n.text, n.id, n.userData, n.notificationProfile, n.badgeNumber));
				_scheduled.RemoveAt(i--);
			}
			if (due != null && _willHandleReceivedNotifications && OnNotificationsReceived != null)
				OnNotificationsReceived(due);
		}
	}
}
