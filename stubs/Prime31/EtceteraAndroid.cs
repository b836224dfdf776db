// Stand-in for Prime31's Etcetera plug-in (Prime31.EtceteraAndroid, EtceteraAndroidManager): no Android UI here, so prompts are logged and answered cancelled.
using System;
using UnityEngine;

namespace Prime31
{
	public static class EtceteraAndroidManager
	{
		public static event Action askForReviewWillOpenMarketEvent;
		public static event Action<string> alertButtonClickedEvent;
		public static event Action alertCancelledEvent;

		internal static void RaiseAlertCancelled()
		{
			if (alertCancelledEvent != null)
				alertCancelledEvent();
		}
	}

	public static class EtceteraAndroid
	{
		/// <summary>Logs the review prompt and answers it as cancelled (alertCancelledEvent).</summary>
		public static void askForReviewNow(string title, string message, bool isCancelable)
		{
			Debug.Log("EtceteraAndroid.askForReviewNow: " + title + " / " + message + " -> cancelled");
			EtceteraAndroidManager.RaiseAlertCancelled();
		}

		/// <summary>There is no store app to open: only logged.</summary>
		public static void openReviewPageInPlayStore(bool useHttps)
		{
			Debug.Log("EtceteraAndroid.openReviewPageInPlayStore: no store on this machine");
		}

		/// <summary>There is no mail app to open: only logged.</summary>
		public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
		{
			Debug.Log("EtceteraAndroid.showEmailComposer: to " + toAddress + ", subject " + subject);
		}
	}
}
