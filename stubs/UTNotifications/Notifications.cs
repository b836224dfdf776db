// Stand-in for UTNotifications (ReceivedNotification, Button, and the stand-in's ScheduledNotification): the notification records.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
	public class ReceivedNotification
	{
		public readonly string title;
		public readonly string text;
		public readonly int id;
		public readonly IDictionary<string, string> userData;
		public readonly string notificationProfile;
		public readonly int badgeNumber;

		public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
		{
			this.title = title;
			this.text = text;
			this.id = id;
			this.userData = userData;
			this.notificationProfile = notificationProfile;
			this.badgeNumber = badgeNumber;
		}
	}

	public class Button
	{
		public string title;
		public IDictionary<string, string> userData;
	}

	public class ScheduledNotification
	{
		public readonly int id;
		public readonly string title;
		public readonly string text;
		public readonly IDictionary<string, string> userData;
		public readonly string notificationProfile;
		public readonly int badgeNumber;
		public readonly float triggerTime;

		public ScheduledNotification(int id, string title, string text, IDictionary<string, string> userData, string notificationProfile, int badgeNumber, float triggerTime)
		{
			this.id = id;
			this.title = title;
			this.text = text;
			this.userData = userData;
			this.notificationProfile = notificationProfile;
			this.badgeNumber = badgeNumber;
			this.triggerTime = triggerTime;
		}
	}
}
