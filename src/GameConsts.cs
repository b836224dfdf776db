/*
 * Holds build identifiers as compile-time constants and tunable gameplay values as instance
 * fields, along with a table of analytics event tokens keyed by AdjustExtension.EventTokenIndex.
 * The constructor publishes each new object through the static instance field, so code reaches the
 * instance values through whichever GameConsts was built last.
 */
using System.Collections.Generic;

public class GameConsts
{
	/// <summary>
	/// Null until a GameConsts is constructed; each construction overwrites it.
	/// </summary>
	public static GameConsts instance;

	public const string GCM_PROJECT_NUMBER = "YOUR_GCM_PROJECT_NUMBER";

	public const string BUNDLE_ID = "com.weldemex.twdslots";

	public const string FB_FAN_PAGE = "https://forums.example/categories/casino-slots.28/";

	public const string FB_APP_ID = "YOUR_FACEBOOK_APP_ID";

	public const string PRODUCT_NAME = "TWDSlots";

	public const string APPLE_APP_ID = "YOUR_APPLE_APP_ID";

	public const string GAME_ID = "twd";

	/// <summary>
	/// Unlike the const fields, the fields from here on belong to the instance and can be changed
	/// on the object at runtime.
	/// </summary>
	public int START_KEYS = 1;

	/// <summary>
	/// Unsigned 64-bit, so the bonus cannot be negative.
	/// </summary>
	public ulong ON_CONNECTED_COIN_BONUS = 5000uL;

	public string ON_CONNECTED_GIFT_GUID = "fb-connect";

	public int VIP_POINT_GRANT_LEVEL = 8;

	public int VIP_POINT_GRANT_AMOUNT = 100;

	public float FIRST_BONUS_TIME = 900f;

	public const string ADJUST_APP_TOKEN = "YOUR_ADJUST_APP_TOKEN";

	public const string ADJUST_REVENUE_TRACKING_TOKEN = "YOUR_ADJUST_REVENUE_TOKEN";

	public const string PUSHWOOSH_APP_CODE = "YOUR_PUSHWOOSH_APP_CODE";

	/// <summary>
	/// Both theme counts are compile-time constants of 1, separate from the INITIAL_THEMES list,
	/// which can change.
	/// </summary>
	public const int INCLUDED_THEMES_IN_BUILD = 1;
	/// <summary>
	/// Starts empty.
	/// </summary>
	public List<string> INITIAL_THEMES = new List<string>();
	public const int INITIAL_THEME_CNT = 1;

	public const string SUPPORT_EMAIL = "support@slots-studio.example";

	public const string APP_NAME = "The Walking Dead Slots";

	public const string GOOGLE_IAB_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

	/// <summary>
	/// Filled by Add calls in a collection initializer, so a repeated key would throw when a
	/// GameConsts is constructed, and an index missing from this list has no token.
	/// </summary>
	public Dictionary<AdjustExtension.EventTokenIndex, string> ADJUST_EVENTS = new Dictionary<AdjustExtension.EventTokenIndex, string>
	{
		{AdjustExtension.EventTokenIndex.machine2, "ADJUST_TOKEN_MACHINE2"},
		{ AdjustExtension.EventTokenIndex.machine3, "ADJUST_TOKEN_MACHINE3"},
		{ AdjustExtension.EventTokenIndex.spin1, "ADJUST_TOKEN_SPIN1"},
		{ AdjustExtension.EventTokenIndex.spin10, "ADJUST_TOKEN_SPIN10"},
		{ AdjustExtension.EventTokenIndex.spin20, "ADJUST_TOKEN_SPIN20"},
		{ AdjustExtension.EventTokenIndex.spin50, "ADJUST_TOKEN_SPIN50"},
		{ AdjustExtension.EventTokenIndex.spin100, "ADJUST_TOKEN_SPIN100"},
		{ AdjustExtension.EventTokenIndex.level2, "ADJUST_TOKEN_LEVEL2"},
		{ AdjustExtension.EventTokenIndex.level3, "ADJUST_TOKEN_LEVEL3"},
		{ AdjustExtension.EventTokenIndex.level5, "ADJUST_TOKEN_LEVEL5"},
		{ AdjustExtension.EventTokenIndex.level7, "ADJUST_TOKEN_LEVEL7"},
		{ AdjustExtension.EventTokenIndex.level10, "ADJUST_TOKEN_LEVEL10"},
		{ AdjustExtension.EventTokenIndex.level15, "ADJUST_TOKEN_LEVEL15"},
		{ AdjustExtension.EventTokenIndex.level20, "ADJUST_TOKEN_LEVEL20"},
		{ AdjustExtension.EventTokenIndex.betlevel1, "ADJUST_TOKEN_BETLEVEL1"},
		{ AdjustExtension.EventTokenIndex.betlevel2, "ADJUST_TOKEN_BETLEVEL2"},
		{ AdjustExtension.EventTokenIndex.betlevel3, "ADJUST_TOKEN_BETLEVEL3"},
		{ AdjustExtension.EventTokenIndex.betlevel4, "ADJUST_TOKEN_BETLEVEL4"},
		{ AdjustExtension.EventTokenIndex.betlevel5, "ADJUST_TOKEN_BETLEVEL5"},
		{ AdjustExtension.EventTokenIndex.acceptedPushNotif, "ADJUST_TOKEN_PUSH_ACCEPTED"},
		{ AdjustExtension.EventTokenIndex.D001, "ADJUST_TOKEN_D001"},
		{ AdjustExtension.EventTokenIndex.D003, "ADJUST_TOKEN_D003"},
		{ AdjustExtension.EventTokenIndex.D005, "ADJUST_TOKEN_D005"},
		{ AdjustExtension.EventTokenIndex.D007, "ADJUST_TOKEN_D007"},
		{ AdjustExtension.EventTokenIndex.D010, "ADJUST_TOKEN_D010"},
		{ AdjustExtension.EventTokenIndex.D014, "ADJUST_TOKEN_D014"},
		{ AdjustExtension.EventTokenIndex.D021, "ADJUST_TOKEN_D021"},
		{ AdjustExtension.EventTokenIndex.D028, "ADJUST_TOKEN_D028"},
		{ AdjustExtension.EventTokenIndex.D030, "ADJUST_TOKEN_D030"},
		{ AdjustExtension.EventTokenIndex.D035, "ADJUST_TOKEN_D035"},
		{ AdjustExtension.EventTokenIndex.D042, "ADJUST_TOKEN_D042"},
		{ AdjustExtension.EventTokenIndex.D060, "ADJUST_TOKEN_D060"},
		{AdjustExtension.EventTokenIndex.gameSession, "ADJUST_TOKEN_GAME_SESSION"}
	};

	/// <summary>
	/// Nothing prevents several instances; the last one constructed takes the static slot.
	/// </summary>
	public GameConsts()
	{
		instance = this;
	}
}
