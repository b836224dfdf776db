using UnityEngine;
using System;
using com.adjust.sdk;

public static class TrackingEngine
{
	// Disable / Enable in one place, rather than in each event method.
	// When false, events are not sent, but the I/O of the events is still active
	public static bool isEnabled = true;
	public static bool isSandbox = true; // For ZENLANIX debugging events
	private static bool _initialized;
	public static bool debugLog;

	#region Init

	private static void InitTokens()
	{
		_initialized = true;
	}

	#endregion // Init

	/// <summary>
	/// With sendToOurTrackingSystem false, the internal upload is skipped, but mmpName routing
	/// still runs.
	/// </summary>
	public static void UploadEvent(TrackingEvent e, bool sendToOurTrackingSystem = true)
	{
		if (debugLog)
		{
			ZENLANIX.Debug.LogWarning("TrackingEvent: " + JsonFx.Json.JsonWriter.Serialize(e)); // For tracing down nulls that kill the tracking system ! (this can be a lot of big text in Unity Console !)
		}

		if (CudlrMelroNor._trackingLogs)
		{
			if (e.coin_source > 0)
			{
				ZENLANIX.Debug.LogWarning($"TrackingEngine.CoinSource: bet={e.bet}, coin_source={e.coin_source}, is_forced={e.is_forced}, {e.ToString()}");
			}
			else
			{
				ZENLANIX.Debug.Log("TrackingEngine.NoCoinSource: " + e.ToString());
			}
		}

		if (isEnabled == false) { return; }

		// InitTokens runs on the first upload that passes the isEnabled check.
		if (_initialized == false) { InitTokens(); }

		// Send all events to our internal API
		if (sendToOurTrackingSystem) { TrackingEventManager.UploadUserEvent(e); }

		// Only send specific ones to SocialNetworks
		if (string.IsNullOrEmpty(e.mmpName) == false)
		{
			// IAP events go to Facebook as a purchase, and their coin_source goes to the
			// out-of-coin check.
			if (e.mmpName == "IAP")
			{
				SocialNetworkFacebook.LogPurchase(e);

				SpinTracking.AddedCoinsToBankEvent(e.coin_source, e.mmpName);
			}
		}
	}
}

public class TrackingEvent
{
	public string gameId;       // The name & version of the app source
	public TrackingEventCategory cat;    // Main grouping of event categories
	public TrackingEventType evt;        // Secondary grouping (most things are 'evt_custom')
	public TrackingEventSub1 sub1;       // Tertiary grouping (Most useful for ftue_step, social_achievement, social_leaderboard), as these are the backend queries -- usually empty
	public TrackingEventSub2 sub2;       // Quaternary grouping (Most useful for social_request, to specify the social network ) -- usually empty
	public string sub3;       // Additional text to let us differentiate different tutorials in the cat:ftue group, or spin name in cat:play -- ALWAYS WITH A VALUE!
	public string sub4;       // Reserved for additional grouping, eg. target machine name for trade in or buy key event names -- usually empty
	public string sub5;       // Reserved for additional grouping -- usually empty
	public string sub6;       // Additional text to let us a detailed text event type -- ALWAYS WITH A VALUE!
	public double val;        // Value to accumulate (old style custom payload)-- usually empty
	public double val2;       // Value to accumulate (old style custom payload)-- usually empty
	public string txt_val;    // Text Value to record (old style custom payload) -- usually empty
	public double cnt;        // Counter Value to record (old style custom payload) -- usually empty
	// Non-Gamer-Data fields
	public string playerGuid;
	public string deviceId;
	public string playerFbId;
	public string target_playerGuid;
	public string target_fbId;
	public string fb_req_id;
	public DateTime date;
	public int version_number;
	public int release_version;
	public string platform;
	public bool is_payer;
	// CudlrMelroNor specific
	public double bank_balance;
	public double experience;
	public int level;
	public int themesUnlocked;
	// below are just extra info not served to server
	[JsonFx.Json.JsonIgnore] public bool dev;
	/// <summary>
	/// Excluded from JSON, so mmpName affects only routing inside the client and is never sent to
	/// the server.
	/// </summary>
	[JsonFx.Json.JsonIgnore] public string mmpName;

	// Defunct things that should move to generic names
	public bool success;
	public float secs;

	// CudlrMelroNor Slot Stuff
	public double usd;
	public double discount;
	public UInt64 bet;
	public UInt64 spins;
	public UInt64 wins;
	public UInt64 coin_source;
	public UInt64 coin_sink;
	public UInt64 gem_source;
	public UInt64 gem_sink;
	public UInt64 exp_source;
	public UInt64 win_multiple;
	public UInt64 win;
	public UInt64 value_add;
	public UInt64 vip_exp_source;
	public UInt64 vip_exp_sink;
	public UInt64 key_source;
	public UInt64 keys;
	public UInt64 vip_bonus;
	public UInt64 vip_exp;
	public UInt64 vip_lvl;
	public string tournament;
	public Int32 tournament_length;
	public UInt64 tournament_score;
	public UInt64 tournament_rank;
	public UInt64 tournament_gems_source;
	public string tournament_key;
	public string machine;
	public string previous_machine;
	public string feature;
	public string reward_1;
	public string reward_2;
	public string store;
	public string sku;
	public string refer;
	public string promo;
	public string asset_bundle;
	public string option;
	public string page;
	public string dialog;
	public string action;

	// mmp info
	public string TrackerToken;
	public string TrackerName;
	public string Network;
	public string Campaign;
	public string AdGroup;
	public string Creative;
	public string ClickLabel;
	public string AdjustDeviceId;
	public string AndroidId;

	public string segment;       // IAP/machine/ad/fb/request/invite/share/facebook_login/fb link
	public string interaction;  // story | action
	public string network;      // localyetics | adjust | facebook | admob
	public string is_forced;
	public string quest_difficulty;
	public UInt64 quest_min_bet;

	public TrackingEvent()
	{
		gameId = "twd";
		machine = HelperMethods.CurrentSlotMachineName;
		quest_difficulty = "None";
		if ( QuestManager.instance != null )
		{
			Quest q = QuestManager.instance.GetCurrentQuest();
			if ( q != null && q._type != QuestType.None )
			{
				quest_difficulty = q.GetDifficultyText();
				quest_min_bet = (ulong)q.GetMinBet();
			}
		}
		// The major version is parsed once in the static constructor; e.g. a base version of
		// "3.12.0" gives 3.
		release_version = release_version_cached;
		deviceId = HelperMethods.DeviceId;
	}

	public TrackingEvent(TrackingEventCategory cat) : this()
	{
		this.cat = cat;
	}

	public TrackingEvent(TrackingEventCategory cat, TrackingEventType evt) : this()
	{
		this.cat = cat;
		this.evt = evt;
	}

	/// <summary>
	/// Fuel is another name for gems; both names read and write the same fields.
	/// </summary>
	public UInt64 fuel_source { set { gem_source = value; } get { return gem_source; } }
	public UInt64 fuel_sink { set { gem_sink = value; } get { return gem_sink; } }

	static int release_version_cached;
	static TrackingEvent()
	{
		// int.Parse throws if the part before the first dot is not a number, which makes
		// TrackingEvent unusable.
		string[] arr = AppVersion.BaseVersion.Split('.');
		release_version_cached = int.Parse(arr[0]);
	}

	public override string ToString()
	{
		return "dev=" + dev
			+ ", cat=" + cat + ", evt=" + evt + " , feature=" + feature // Major standard things
			+ ", sub1=" + sub1 + ", sub2=" + sub2 + ", sub3=" + sub3 + ", sub4=" + sub4 + ", sub5=" + sub5 + ", sub6=" + sub6 + ", interaction=" + interaction // Sub standard things
			+ ", txt_val=" + txt_val + ", dialog=" + dialog + ", action=" + action // Generic text things
			+ ", val=" + val + ", val2=" + val2 // Generic number things
			+ ", coinSource=" + coin_source + ", coinSink=" + coin_sink // Coin things
			+ ", usd=" + usd.ToString("N0") + ", bet=" + bet // Slot things
			;
	}
}
