// Stand-in for the Adjust SDK (com.adjust.sdk.Adjust): records the events it is given and logs them; there is no Adjust server to send them to.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
	public class Adjust
	{
		private static readonly List<AdjustEvent> _trackedEvents = new List<AdjustEvent>();
		private static AdjustConfig _config;

		/// <summary>Every event tracked so far, oldest first.</summary>
		public static IList<AdjustEvent> TrackedEvents
		{
			get { return _trackedEvents.AsReadOnly(); }
		}

		public static void start(AdjustConfig adjustConfig)
		{
			_config = adjustConfig;
			Debug.Log("Adjust: started, environment " + adjustConfig.environment);
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			_trackedEvents.Add(adjustEvent);
			Debug.Log("Adjust: event " + adjustEvent.eventToken
				+ (adjustEvent.revenue.HasValue ? ", revenue " + adjustEvent.revenue.Value + " " + adjustEvent.currency : ""));
		}

		/// <summary>There is no Google advertising id on this machine: the callback gets null.</summary>
		public static void getGoogleAdId(Action<string> onDeviceIdsRead)
		{
			if (onDeviceIdsRead != null)
				onDeviceIdsRead(null);
		}
	}
}
