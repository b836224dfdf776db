/*
 * Defines the data carried between the game client, its server and Facebook, plus locally
 * persisted settings. The ValidatingMessage subclasses each build a hash message by appending
 * fields in a fixed order with fixed separators. FacebookRequestData turns that message plus its
 * hash into a pipe-separated string, and FacebookRequest parses a Facebook request JSON back
 * through it, checking the hash and sender before marking itself valid. FreeGifts runs the claim
 * path, updating the player's claimed list, the server, tracking and saved data. UserTrackingData
 * gathers player and device details and blanks personal fields for under-age players.
 */
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

public class FacebookPost : ValidatingMessage
{
	public FacebookPost(){}
	
	public FacebookPost(TreasurePrizeType prize, ulong prizeAmount, string trackingEvent, System.DateTime postTime)
	{
		// The post id joins the player guid and the post time in ticks, so guid "abc" at tick
		// 12345 gives "abc_12345"; two posts by one player at the same tick would share an id.
		postGuid = DataPersister.instance._data.guid + "_" + postTime.Ticks;
		this.postDate = postTime;
		this.prizeId = (int)prize;
		this.prizeAmount = prizeAmount;
		playerFbId = DataPersister.instance._FacebookUserId;
		playerGuid = DataPersister.instance._data.guid;
		playerFN = DataPersister.instance._FirstName;
		// Falls back to the Facebook id so the post always carries some name when the first name
		// is null or empty.
		if (String.IsNullOrEmpty(playerFN))
			playerFN = playerFbId;
		postTrackingEvent = trackingEvent;
	}
	
	public string postGuid { get; set; }
	public string playerGuid { get; set; }
	public string playerFbId { get; set; }
	public string playerFN { get; set; }
	public DateTime postDate { get; set; }
	public int prizeId { get; set; }
	public ObscuredULong prizeAmount { get; set; }
	public string postTrackingEvent { get; set; }
	
	public override string ToString()
	{
		return string.Format("postGuid({0}) fbName({1}) fbId({2}) prizeAmt({3:N0}) prizeId({4})", postGuid, playerFN, playerFbId, prizeAmount, prizeId);
	}
	
	/// <summary>
	/// Builds "playerGuid-fbId,date|prizeId,amount.event"; for example guid "g1", id "42", prize 3
	/// and amount 500 give "g1-42,&lt;date&gt;|3,500.&lt;event&gt;". Changing any field, its order
	/// or a separator changes the string the hash is taken from.
	/// </summary>
	public override string GetHashMessage()
	{
		StringBuilder hashString = new StringBuilder();
		hashString.Append(playerGuid);
		hashString.Append("-");
		hashString.Append(playerFbId);
		hashString.Append(",");
		hashString.AppendSpecial(postDate);
		hashString.Append("|");
		hashString.Append(prizeId);
		hashString.Append(",");
		// The cast takes the plain number out of the obscured value, so the message holds digits
		// rather than the wrapper's ToString text.
		hashString.Append((ulong)prizeAmount);
		hashString.Append(".");
		hashString.Append(postTrackingEvent);
		return hashString.ToString();
	}
}

public class ReceiptVerificationResponse : ValidatingMessage
{
	public string guid;
	public bool valid;
	public string deviceId;
	public string receiptId;
	public bool sandbox;
	
	/// <summary>
	/// One builder is shared by every instance of this class; each GetHashMessage call resets it
	/// and returns a separate string, so earlier results are not affected.
	/// </summary>
	public static StringBuilder sb = new StringBuilder();
	
	public ReceiptVerificationResponse(){}
	
	public override string GetHashMessage()
	{
		// Setting Length to 0 drops whatever the previous call left in the shared builder; without
		// it messages would pile up on each other.
		sb.Length = 0;
		sb.Append(receiptId);
		sb.Append(",");
		// A bool appends as "True" or "False", so the message reads, for example, "r1,True,g1,d1".
		sb.Append(valid);
		sb.Append(",");
		sb.Append(guid);
		sb.Append(",");
		sb.Append(deviceId);
		//To not break old version of hash validation, we only append this parameter in the sandbox case. Test and live clients will have false here, but has had no effect on hash when they were built.
		if (sandbox)
			sb.Append(sandbox);
		return sb.ToString();
	}
}

public class FriendRequest : ValidatingMessage
{
	/// <summary>
	/// Shared by all FriendRequest instances and cleared at the start of each GetHashMessage call.
	/// </summary>
	public static StringBuilder sb = new StringBuilder();

	public FriendRequest(){}
	
	public string senderGuid { get; set; }	
	public string receiverIpOrId { get; set; }	
	public string userData { get; set; }	
	public int friendRequestType { get; set; }	
	public DateTime createdDate { get; set; }
	
	/// <summary>
	/// Produces "sender,receiver,userData,type,date", with the type as its integer value.
	/// </summary>
	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(senderGuid);
		sb.Append(",");
		sb.Append(receiverIpOrId);
		sb.Append(",");
		sb.Append(userData);
		sb.Append(",");
		sb.Append(friendRequestType);
		sb.Append(",");
		sb.AppendSpecial(createdDate);
		return sb.ToString();
	}
}

/// <summary>
/// Has no GetHashMessage override here, so its hash message comes from ValidatingMessage.
/// </summary>
public class FriendCount : ValidatingMessage
{
	public int cnt;
	public string deviceId;
	
	public FriendCount(){}
}

public class GuidResponse : ValidatingMessage
{
	public string guid;
	public bool hasData;
	public string deviceId;
	public string pdJson;
	public DateTime date;

	/// <summary>
	/// Shared by all GuidResponse instances and cleared at the start of each GetHashMessage call.
	/// </summary>
	public static StringBuilder sb = new StringBuilder();

	public GuidResponse(){}
	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(guid);
		sb.Append(",");
		sb.Append(hasData);
		sb.Append(",");
		sb.Append(deviceId);
		sb.Append(",");
		sb.AppendSpecial(date);

		// The comma and the JSON are added only when pdJson is non-empty, so a response without
		// data ends at the date and keeps the four-field form.
		if (pdJson.IsNotEmpty())
		{
			sb.Append(",");
			sb.Append(pdJson);
		}
		return sb.ToString();
	}
}

public class FreeGiftResponse
{
	public List<FreeGifts> freeGifts;
	public string json;
	
	public FreeGiftResponse(){}
	
	/// <summary>
	/// Returns null for null or empty json; otherwise the JSON is parsed into scores keyed by
	/// string.
	/// </summary>
	public Dictionary<string,TournamentUserScore> ParseTournamentUserScore()
	{
		if (!string.IsNullOrEmpty(json))
			return HelperMethods.ParseJson<Dictionary<string,TournamentUserScore>>(json);
		return null;
	}
}

public class FreeGifts
{
	/// <summary>
	/// Gifts built on the client start unclaimed and stamped with the current UTC time; setting
	/// createdDate later replaces this stamp.
	/// </summary>
	public FreeGifts()
	{
		createdDate = DateTime.UtcNow;
		claimed = false;
	}
	
	public string guid { get; set; }
	public string giftGuid { get; set; }
	//Reuses client field to hold values for encounter gift for other versions. This is set by the server.
	public int? versionNumber { get; set; }
	public DateTime createdDate { get; set; }
	public int prizeId { get; set; }
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredULong quantity { get; set; }
	public string giftDescription { get; set; }
	public bool claimed { get; set; }
	public bool isAdmin { get; set; }
	public bool isPermanent { get; set; }
	public bool isTournament { get; set; }
	public bool isProgressive { get; set; }
	public string giftSource { get; set; }
	public string senderFirstName { get; set; }
	public string senderLastName { get; set; }
	public string senderSnId { get; set; }
	public string senderAvatarUrl { get; set; }
	public string extraData { get; set; }
	public bool isClientOnly { get; set; }
	public bool bypassGiftLimits { get; set; }
	
	public override string ToString()
	{
		// Quantity comes before the prize type, so a gift prints as, for example, "prize(500 x
		// Gems)".
		return string.Format("playerGuid({0}) giftGuid({1}) prize({2} x {3}) admin({4}) tourney({5}) giftSource({6}) desc({7}) claimed({8}) progressive({9})", guid, giftGuid, quantity, (TreasurePrizeType)prizeId, isAdmin, isTournament, giftSource, giftDescription, claimed, isProgressive);
	}
	
	/// <summary>
	/// Marks the gift claimed, records its guid in the player's claimed list and reports the claim
	/// to the server with 0 and "new".
	/// </summary>
	public void ClaimPromoGift()
	{
		claimed = true;
		Brain.instance._pd.claimedGifts.Add(giftGuid);
		FreeGiftManager.instance.ClaimFreeGiftOnServer(giftGuid, 0, "new");
	}
	
	public string sku;
	public int realPrizeId;
	public ObscuredULong realQuantity;
	/// <summary>
	/// When trackingSub5 is non-empty and the gift is not an admin gift, these three fields replace
	/// the default sub5, category and type of the claim tracking event.
	/// </summary>
	public string trackingSub5;	
	public TrackingEventCategory trackingCat;
	public TrackingEventType trackingEvt;
	
	/// <summary>
	/// Uses the FreeGiftManager and Brain singletons; save defaults to true.
	/// </summary>
	public void ClaimGiftComplete(bool claimSuccess, bool save = true)
	{
		FC.Debug.Log("FreeGifts.ClaimGiftComplete: " + giftGuid + ", success=" + claimSuccess);
		ClaimGiftComplete(claimSuccess, FreeGiftManager.instance, Brain.instance, save);
	}

	/// <summary>
	/// The gift is marked claimed and the server or pending-list bookkeeping runs whether or not
	/// claimSuccess is true; only tracking and saving depend on it. Client-only gifts are removed
	/// from the pending list and never reach claimedGifts or the server. Other gifts are reported
	/// with their quantity when progressive and 0 otherwise.
	/// </summary>
	public void ClaimGiftComplete(bool claimSuccess, FreeGiftManager freeGiftManager, Brain brain, bool save)
	{
		claimed = true;
		if (isTournament)
		{
			freeGiftManager.ClaimTournamentGift(this);
		}

		if (isClientOnly)
		{
			freeGiftManager.RemovePendingClientGift(this);
		}
		else
		{
			brain._pd.claimedGifts.Add(giftGuid);
			freeGiftManager.ClaimFreeGiftOnServer(giftGuid, (isProgressive ? quantity : 0), null);
		}

		if (claimSuccess)
		{
			string sub5 = null;
			var eventCat = TrackingEventCategory.channel;
			var eventType = TrackingEventType.gift;
			// Picks sub5 by precedence: admin, then an explicit trackingSub5, then progressive,
			// then tournament, then "facebook". An admin gift that also has trackingSub5 set keeps
			// "admin" and the default channel and gift category.
			if (isAdmin)
			{
				sub5 = TrackingEventSub5.admin.ToString();
			}
			else if (trackingSub5.IsNotEmpty())
			{
				sub5 = trackingSub5;
				eventCat = trackingCat;
				eventType = trackingEvt;
			}
			else if (isProgressive)
			{
				sub5 = TrackingEventSub5.progressive.ToString();
			}
			else if (isTournament)
			{
				sub5 = TrackingEventSub5.tournament.ToString();
			}
			else
			{
				sub5 = "facebook"; //default sub5
			}
			var trackingEvent = new TrackingEvent(eventCat, eventType)
			{
				sub2 = TrackingEventSub2.gift,
				sub3 = ((TreasurePrizeType)prizeId).ToString(),
				sub5 = sub5,  
				sub4 = "client",
				sub6 = TrackingEventSub6.claim.ToString(),
				val = quantity,
				txt_val = giftGuid + ", " + giftDescription,
				target_fbId = senderSnId,
				cnt = 1
			};
			// Source amounts are filled only for non-tournament gifts of these four prize types;
			// any other prize type leaves them unset.
			if (!isTournament)
			{
				if ((TreasurePrizeType)prizeId == TreasurePrizeType.CoinVariableAmount)
					trackingEvent.coin_source = quantity;
				else if ((TreasurePrizeType)prizeId == TreasurePrizeType.Gems)
					trackingEvent.gem_source = quantity;
				else if ((TreasurePrizeType)prizeId == TreasurePrizeType.ExperienceVariableAmount)
					trackingEvent.exp_source = quantity;
                else if ((TreasurePrizeType)prizeId == TreasurePrizeType.VIPPoints)
                    trackingEvent.vip_exp_source = quantity;
			}
			TrackingEngine.UploadEvent(trackingEvent);
			
			// Saving happens only after a successful claim and only when the caller asks for it.
			if (save)
				DataPersister.instance.SaveData();
		}
	}
}

public class UserTrackingData
{
	public string gameId;	
	public string snid;
	public string guid;
	public string gender;
	public string first_name;
	public string locale;
	public string location;
	public DateTime birthday;
	public string email;
	public bool subscribedToEmail;
	public string avatarUrl;
	public List<string> pushTokens { get; set; }
	/// <summary>
	/// The static UaTheme and Ua are copied into the instance fields by UpdateData only when
	/// non-empty, so an empty static leaves the previous instance value in place.
	/// </summary>
	public static string UaTheme;
	public string uaTheme;
	public static string Ua;
	public string ua;
	public DateTime created;
	public string device;
	public string deviceName;
	public string os;
	public string osVersion;
	public string screenRes;
	public float dpi;
	public string idfa;
	public string androidId;
	public string cpu_type;
	public int cpu_cores;
	public int ram;
	public string gpu_type;
	public int gpu_shader_level;
	public string texture_formats; 

	public bool isDev;

	public UserTrackingData(){}
	
	/// <summary>
	/// JsonFx's JsonIgnore keeps the shared instance out of serialized output.
	/// </summary>
	[JsonIgnore]
	public static UserTrackingData _instance = new UserTrackingData();

	/// <summary>
	/// Refreshes every collected value from DataPersister, Unity's SystemInfo and Screen, and the
	/// ad SDK helpers. OnSetAge runs last on purpose: first_name and snid are set above, so the
	/// under-age clearing must come after them or they would be sent.
	/// </summary>
	public void UpdateData()
	{
        gameId = "twd";
		guid = DataPersister.instance._data.guid;
		snid = DataPersister.instance._FacebookUserId;
		first_name = DataPersister.instance._FirstName;
		device = UnityEngine.SystemInfo.deviceModel;
		osVersion = UnityEngine.SystemInfo.operatingSystem;
		os = HelperMethods.OperatingSystem;
		screenRes = Brain._origScreenWidth + "x" + Brain._origScreenHeight;
        dpi = UnityEngine.Screen.dpi;

		//list all available texture formats, tack on new ones at the end to not break existing clients and their hashes.
		texture_formats = 
			// ReSharper disable BuiltInTypeReferenceStyle
			(UnityEngine.SystemInfo.SupportsTextureFormat(UnityEngine.TextureFormat.ETC2_RGBA1) ? UnityEngine.TextureFormat.ETC2_RGBA1 + " " : String.Empty) +
            (UnityEngine.SystemInfo.SupportsTextureFormat(UnityEngine.TextureFormat.ETC2_RGBA8) ? UnityEngine.TextureFormat.ETC2_RGBA8 + " " : String.Empty) +
            (UnityEngine.SystemInfo.SupportsTextureFormat(UnityEngine.TextureFormat.ETC_RGB4) ? UnityEngine.TextureFormat.ETC_RGB4.ToString() : String.Empty);
	        // ReSharper restore BuiltInTypeReferenceStyle
		cpu_type = UnityEngine.SystemInfo.processorType;
		// The texture_formats string above joins supported names with spaces, for example
		// "ETC2_RGBA8 ETC_RGB4", and keeps a trailing space when ETC_RGB4 is unsupported.
		cpu_cores = UnityEngine.SystemInfo.processorCount;
		ram = UnityEngine.SystemInfo.systemMemorySize;
		gpu_type = UnityEngine.SystemInfo.graphicsDeviceVersion;
		gpu_shader_level = UnityEngine.SystemInfo.graphicsShaderLevel;
		
        if (UaTheme.IsNotEmpty())
        {
            uaTheme = UaTheme;
        }

        if (Ua.IsNotEmpty())
        {
            ua = Ua;
        }
		
		created = DataPersister.instance._data.startedDate;

		// The token list is replaced by a one-item list only when a push token exists; otherwise
		// pushTokens keeps its previous value, which may be null.
		if (DeviceNotifs._pushToken.IsNotEmpty())
		{
			var tokens = new List<string>();
			tokens.Add(DeviceNotifs._pushToken);
			pushTokens = tokens;
		}
        deviceName = System.Environment.MachineName;

		idfa = AdjustExtension.AdvertisingId;
		androidId = AdjustExtension.AndroidId;

		isDev = DataPersister._isAdmin;

		OnSetAge();
	}

	/// <summary>
	/// Only clears fields for under-age players and restores nothing; for other players the fields
	/// stay as they are until the next UpdateData. DateTime cannot be null, so birthday falls back
	/// to DateTime.MinValue.
	/// </summary>
	public void OnSetAge()
	{
		if (DataPersister.instance._data.IsUnderAge())
		{
			//set optional props to null
			gender = null;
			first_name = null;
			locale = null;
			location = null;
			birthday = DateTime.MinValue;
			email = null;
			snid = null;
		}
	}
}

public class FacebookRequestData : ValidatingMessage
{
	public TreasurePrizeType _prizeType;
	public ulong _quantity;
	public string _senderFbId;

	public FacebookRequestData()
	{
	}

	public override string ToString()
	{
		return string.Format("{0}-{1}", _prizeType, _senderFbId);
	}

	public static StringBuilder sb = new StringBuilder();

	/// <summary>
	/// Builds "type|quantity|sender" with the prize type as an integer, for example "3|500|42".
	/// </summary>
	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append((int)_prizeType);
		sb.Append("|");
		sb.Append(_quantity);
		sb.Append("|");
		sb.Append(_senderFbId);
		return sb.ToString();
	}

	/// <summary>
	/// Inverse of HashAndSerializeToCsv: it needs at least four '|' parts and ignores any beyond
	/// the fourth. It logs and returns null when there are too few parts, the type is not an
	/// integer or the quantity is not an unsigned integer. The type is not checked against
	/// TreasurePrizeType, and the sender id and hash are taken as they stand.
	/// </summary>
	public static FacebookRequestData CreateFromCsv(string csv)
	{
		var parts = csv.Split('|');
		if (parts.Length < 4)
		{
			FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 1: " + csv);
			return null;
		}
		FacebookRequestData csvData = new FacebookRequestData();
		int prizeType = 0;
		if (int.TryParse(parts[0], out prizeType))
		{
			csvData._prizeType = (TreasurePrizeType) prizeType;
		}
		else
		{
			FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 2: " + csv);
			return null;
		}
		if (!(ulong.TryParse(parts[1], out csvData._quantity)))
		{
			FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 3: " + csv);
			return null;
		}
		csvData._senderFbId = parts[2];
		csvData.hash = parts[3];
		return csvData;
	}

	/// <summary>
	/// SetHash from the base class fills hash first, then the hash message and hash are joined,
	/// giving "3|500|42|&lt;hash&gt;". Results over 255 characters are logged and replaced by the
	/// literal "error".
	/// </summary>
	public string HashAndSerializeToCsv()
	{
		SetHash();
		var returnString = string.Format("{0}|{1}", GetHashMessage(), hash);
		if (returnString.Length > 255)
		{
			FC.Debug.LogError("FacebookRequestData.HashAndSerializeToCsv: FB only supports 255 chars and we're " + returnString.Length + "! " + returnString);
			return "error";
		}
		return returnString;
	}
}

public class FacebookRequest
{
	public SocialNetworkActionType actionType;
	public TreasurePrizeType	prizeType;
	public ulong							quantity;
	public string					fromUserName;
	public string					fromUserId;
	public string					requestId;
	public string					objectId;
	public string					message;
	public string					data;
	public DateTime					createdTime;
	public bool						isValid;
	public bool						dummyGift;

	public FacebookRequest()
	{
	}

	/// <summary>
	/// isValid stays false on every early return and is set true only once the id, date, data
	/// parse, hash check and sender match all pass. Fields read before a failure keep their parsed
	/// values.
	/// </summary>
	public FacebookRequest(Dictionary<string, object> json)
	{
		isValid = false;

		// we try to parse the request as much as we can
		// (it should never fail because user will be able to send only valid requests via fb api)
		requestId = json.SafeGet<string>("id");
		if (requestId == null)
		{
			FC.Debug.LogWarning("FacebookRequest: could not parse request id");
			isValid = false;
			return;
		}

		var type = json.SafeGet<string>("action_type");
		if (type != null)
		{
			// The JSON action type is lower-case while the enum members start upper-case, so
			// "send" becomes "Send"; Enum.Parse throws an ArgumentException when no member has
			// that name.
			actionType = (SocialNetworkActionType)Enum.Parse(typeof(SocialNetworkActionType), UppercaseFirstLetter(type));
		}

		var fromData = json.SafeGet<Dictionary<string, object>>("from");
		if (fromData != null)
		{
			fromUserName  = fromData["name"] as string;
			fromUserId = fromData["id"] as string;
		}

		message = json.SafeGet<string>("message");

		var createdTimeString = json.SafeGet<string>("created_time");
		//Invite gifts does not get this when retreiving the request list, so it is invalid. Remove on phones when these old gifts are gone
		if (!string.IsNullOrEmpty(createdTimeString) && DateTime.TryParse(createdTimeString, out createdTime))
		{
			// DateTime.TryParse turns a string carrying an offset into local time, so it is
			// converted back to UTC for comparisons.
			createdTime = createdTime.ToUniversalTime();
		}
		else
		{
			isValid = false;
			FC.Debug.LogWarning("FacebookRequest: not a valid request because date is missing or invalid. " + requestId + ", " + createdTimeString);
			return;
		}

		data = json.SafeGet<string>("data");
		if (data != null)
		{
			// parse data
			FacebookRequestData requestData = FacebookRequestData.CreateFromCsv(data);
			if (requestData == null)
			{
				FC.Debug.LogWarning("FacebookRequest: not a valid request because data failed to parse. " + requestId + ", " + data);
				return;
			}
            
			// The hash carried in the data must match the recomputed one, or the prize and
			// quantity are not copied in.
			if (!requestData.ValidateMessage(0))
			{
				//Note this happens sometimes for the 4chaniges (ce version 1.08.42). The data string coming back from fb table is mangled, seems to drop part of the string in the middle when we've written a group of prizes to be drop when leaving the pick-find screen. Can't say if the string is mangled or if it failed in the fb table
				FC.Debug.LogWarning("FacebookRequest: not a valid request because data failed security check. " + requestId + ", " + data);
				return;
			}
            
			// Split never yields null parts, so when "from" is missing and fromUserId stays null
			// this check always fails.
			if (requestData._senderFbId != fromUserId)
			{
				//not sure if this check should also happen, might fail on fb contact gifts and such
				FC.Debug.LogWarning("FacebookRequest: not a valid request because request sender id's dont match. " + fromUserId + ", " + data);
				return;
			}
            
			prizeType = requestData._prizeType;
			quantity = requestData._quantity;

			isValid = true;
        }
        else
        {
			FC.Debug.LogWarning("FacebookRequest: not a valid request because data is missing. " + requestId);
        }
    }

	/// <summary>
	/// Coin prizes show the amount, for example "gold x500"; every other prize shows its enum name.
	/// </summary>
	public string prizeName
	{
		get
		{
			if (prizeType == TreasurePrizeType.CoinVariableAmount)
				return "gold" + " x" + quantity;
			return prizeType.ToString();
		}
	}

	/// <summary>
	/// Returns an empty string for null or empty input; otherwise only the first character is
	/// upper-cased, so "gift" gives "Gift" and "s" gives "S".
	/// </summary>
	string UppercaseFirstLetter(string str)
	{
		if (string.IsNullOrEmpty(str))
			return string.Empty;
		if (str.Length == 1)
			return str.ToUpper();
		return string.Format("{0}{1}", char.ToUpper(str[0]), str.Substring(1));
	}

	public override string ToString()
	{
		return string.Format("Request <{0}> of type {1} from {2} : {3} with data: {4}", requestId, actionType, fromUserName, message, data);
	}

	/// <summary>
	/// Nothing is tracked on failure. sub3 uses the prizeId passed in, not the prizeType field
	/// parsed from the request.
	/// </summary>
	public void ClaimGiftComplete(bool claimSuccess, TreasurePrizeType prizeId)
	{
		FC.Debug.Log(string.Format("FacebookRequest.ClaimGiftComplete: reqId({0}) success({1})", requestId, claimSuccess));
		if (claimSuccess)
		{
			var trackingEvent = new TrackingEvent(TrackingEventCategory.channel)
			{
                sub2 = TrackingEventSub2.gift,
                sub3 = prizeId.ToString(),
				sub5 = "facebook",
				sub4 = "client",
				sub6 = TrackingEventSub6.claim.ToString(),
				val = quantity,
				cnt = 1,
				txt_val = message,
				target_fbId = fromUserId,
				fb_req_id = requestId,
				playerFbId = DataPersister.instance._FacebookUserId,
			};
			TrackingEngine.UploadEvent(trackingEvent);
		}
	}
}

/// <summary>
/// Holds the player's locally persisted settings, counters and timestamps, reached through
/// DataPersister's _log. Field initializers give a fresh log its defaults, such as notifications on
/// and the age gate marked seen; the dictionaries and lists without an initializer start as null.
/// </summary>
public class PersistedDataLog
{
	public bool notifications = true;

	public int debugPageIndex;
	public int numActions;
	public List<DeviceNotifs.NotifInfo> _scheduledNotifs = new List<DeviceNotifs.NotifInfo>();

	public int fileId;
	public int version;
	public DateTime	updateDate;
	public bool playedTournament;
	public bool seenTournamentUnlockedDialog;
	public bool seenAgeGateScreen = true;

	public DateTime canSelectAgeAgainTime;
	public DateTime fbConxNextTime;
	public int fbTries;

	public Dictionary<string, DateTime> _dateStore	 = new Dictionary<string, DateTime>();

	public int defaultTournamentLevel = 7;
	public int nextOptionalVersionForDialog;
	public string firstName;
	public Dictionary<string, Int32> betAmounts;
	public double lastBetAmount;
	public string lastSlotMachine;
	public DateTime nextDauDate;
	public int memoryWarnings;
	public int crashes;
	public DateTime lastReviewAppTime;
	public int currentReviewAppInterval;
	public int stopPopUpReviewThisVersion;

	public IncentivizedPush.IncentivizedPushStatus incPuStatus;
	public int incPuSeenCount;
	public DateTime incPuSeenTime = DateTime.MinValue;
	public DateTime lastVipSyncShown = new DateTime();
	public int numVipSyncShown;
	public DateTime lastVipDecayShown = new DateTime();

	public Dictionary<string, DateTime> promoActivateTimes = new Dictionary<string, DateTime>();
	public Dictionary<string, DateTime> promoSeenTimes = new Dictionary<string, DateTime>();
	public Dictionary<string, DateTime> promoDisplayGroupActivateTimes = new Dictionary<string, DateTime>();
	public Dictionary<string, double> promoDisplayGroupBlockTimes = new Dictionary<string, double>();
	public Dictionary<string, Int32> shownPromoLog = new Dictionary<string, Int32>();
	public Dictionary<string, DateTime[]> promoShowTimes = new Dictionary<string, DateTime[]>();

	public bool allThemesUnlocked;
	public List<WinNotif> winNotifs;
	public Dictionary<string, double> jackpotAmounts;
	public Dictionary<string, string> jackpotThemeToKey;

	//tracking event to be sent along with IAPs. Worked on together with serverside
	//new WINNOTIF
	public DateTime lastTimeShownTornamentIdentity = new DateTime();
	public DateTime newestWinNotifTimestamp = new DateTime();
	public int winNotifTier = 0;

	/// <summary>
	/// Purchase tracking events waiting to go out with in-app purchases, keyed by string.
	/// </summary>
	public Dictionary<String, PurchaseTrackingEventStorage> _pendingIapEvents = new Dictionary<string, PurchaseTrackingEventStorage>();
	
	// OK METER
	public int piggyBankBreaksSincePopup = 0;
	public DateTime lastTierReset = new DateTime();
	public DateTime piggyBankLastPopupTime = new DateTime();
	public float llt = 0.0f;
	public float lltsmr = 0.0f;
	public float lltsmab = 0.0f;
	public MemoryTier mt;
	public bool showAdminUi;
	public bool toggleSimpleQuests;
	public int startPinata;
	public int pinataBonusesCollected;

	public Dictionary<string, ToolTipShowData> _availableTips = new Dictionary<string, ToolTipShowData>();
	public int serverTypeOverride = 3;
	public double serverTimeHoursMod;
	public short sdNotice;
	public Dictionary<string, System.DateTime> _symbolTutorialShownTimes = new Dictionary<string, System.DateTime>();
	public bool levelUp142 = false;

	/// <summary>
	/// Returns null when DataPersister has no instance or its log is not loaded, so callers must
	/// check the result.
	/// </summary>
	public static PersistedDataLog GetLog()
	{
		if (DataPersister.instance != null && DataPersister.instance._log != null)
			return DataPersister.instance._log;
		return null;
	}

	public PersistedDataLog()
	{
	}
}
