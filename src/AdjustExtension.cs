using System;
using UnityEngine;

public static class AdjustExtension
{
	private static string _advid;

	public static void FetchAdvertisingId()
	{
		com.adjust.sdk.Adjust.getGoogleAdId((googleAdId) =>
		{
			_advid = googleAdId;
		});
	}

	/// <summary>
	/// The advertising ID is preferred. The Android ID is used when it is empty, including before
	/// the fetch callback arrives.
	/// </summary>
	public static String deviceUniqueIdentifier
	{
		get
		{
			string advId = AdvertisingId;

			if (advId.IsEmpty())
			{
				return AndroidId;
			}

			return advId;
		}
	}

	public static String AdvertisingId
	{
		get
		{
			return _advid;
		}
	}

	public static String AndroidId
	{
		get
		{
			// Any JNI failure, for example when not running on Android, returns null.
			try
			{
				var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				var contentResolver = activity.Call<AndroidJavaObject>("getContentResolver");
				var secure = new AndroidJavaObject("android.provider.Settings$Secure");
				return secure.CallStatic<String>("getString", contentResolver, "android_id");
			}
			catch (Exception)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Values are grouped by hundreds: 0 is revenue, 100s are spins, 200s are levels and 300s are
	/// other milestones. Non-revenue tokens come from GameConsts.ADJUST_EVENTS.
	/// </summary>
	public enum EventTokenIndex
	{
		revenue = 0,
		spin1 = 100,
		spin10 = 101,
		spin20 = 102,
		spin50 = 103,
		spin100 = 104,
		level2 = 200,
		level3 = 201,
		level5 = 202,
		level7 = 203,
		level10 = 204,
		level15 = 205,
		level20 = 206,
		betlevel1 = 300,
		betlevel2 = 301,
		betlevel3 = 302,
		betlevel4 = 303,
		betlevel5 = 304,
		machine2 = 305,
		machine3 = 306,
		acceptedPushNotif = 307,
		D001 = 308,
		D003 = 309,
		D005 = 310,
		D007 = 311,
		D010 = 312,
		D014 = 313,
		D021 = 314,
		D028 = 315,
		D030 = 316,
		D035 = 317,
		D042 = 318,
		D060 = 319,
		gameSession = 320
	}

	public static string GetAdjustToken(EventTokenIndex tokenIndex)
	{
		// An empty string means GameConsts is not ready yet or the index has no mapped token.
		if (GameConsts.instance == null)
			return String.Empty;
		if (tokenIndex == EventTokenIndex.revenue)
			return "YOUR_REVENUE_EVENT_TOKEN";
		string adjustToken = null;
		if (GameConsts.instance.ADJUST_EVENTS.TryGetValue(tokenIndex, out adjustToken))
		{
			return adjustToken;
		}
		return String.Empty;
	}

	private static Action<string> bpo;
}
