/*
 * Wraps the Facebook Unity SDK in a static service. FacebookInit starts the SDK, and OnInit then
 * runs a login queued before init, resumes a live session, or retries login when a Facebook user
 * id was saved earlier. An accepted login (OnLoginDone, then a half-second coroutine) reaches
 * OnLoginSuccess, which starts the profile request (GetMyInfo) and the permissions request
 * (GetPermissions). The profile callback stores user fields, uploads tracking data and fires the
 * connected callbacks and events. Deep links are fetched at first init and on each resume, then
 * parsed in a coroutine that waits for loading to finish.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;

public static class SocialNetworkFacebook
{
	public class SocialUserData
	{
		public int x;
	}

	/// <summary>
	/// Read permissions requested at login; AreAllPermissionsGranted compares _privs with this list
	/// or with PERMISSIONS_PUBLISH.
	/// </summary>
	public static string[] PERMISSIONS_READ = { "public_profile", "email"};
	public static string[] PERMISSIONS_PUBLISH = { "publish_actions" };
	/// <summary>
	/// Joined by _userInfoFields into the comma-separated fields parameter of the /me request;
	/// picture{url} asks for the nested picture object that GetPictureURL reads.
	/// </summary>
	public static string[] USER_INFO_FIELDS = { "id", "age_range", "gender", "first_name", "locale", "picture{url}" ,"email"};
	/// <summary>
	/// Comma-joined forms of the arrays above, rebuilt on every read.
	/// </summary>
	public static string _permisionsRead { get { return String.Join (",", PERMISSIONS_READ); } }
	public static string _permisionsPublish { get { return String.Join (",", PERMISSIONS_PUBLISH); } }
	public static string _userInfoFields { get { return String.Join (",", USER_INFO_FIELDS); } }
	public static bool _loggedIn { get { return FB.IsLoggedIn; } }
	public static bool _init { get { return FB.IsInitialized; } }
	public static event System.Action _onFbConnected;

	public static event System.Action _onFriendsListUpdated;

	public static event System.Action _onRequestsListUpdated;

	static bool _setupDeepLink = false;

	/// <summary>
	/// Set by FacebookLogin only when a non-null callback is passed, so a later call with nulls
	/// keeps the earlier callbacks; invoked from GetMyInfoCallbackInternal and OnLoginFailed.
	/// </summary>
	private static Action<string,string> _onConnected = null;
	private static Action<string> _onError = null;

	/// <summary>
	/// Time.time before which OnLoginSuccess returns early; each accepted call moves it one second
	/// ahead, so OnInit and OnLoginDoneCor firing close together start the profile fetch only once.
	/// </summary>
	public static float _nextLoginAllowed = 0f;

	public static HashSet<string> _privs = new HashSet<string>();

	/// <summary>
	/// Login deferred by FacebookLogin while the SDK is not initialised; OnInit runs it once and
	/// clears it. Only one is held, so a second deferred login replaces the first.
	/// </summary>
	static Action _onInitCallback;

	public static List<FacebookUser> _friends = new List<FacebookUser>();
	public static List<FacebookUser> _invitableFriends = new List<FacebookUser>();
	public static List<FacebookRequest> _requests = new List<FacebookRequest>();

	/// <summary>
	/// Makes the friend-count tracking event in GetMyInfoCallbackInternal upload only once per run.
	/// </summary>
	private static bool _isFirstUpdate = true;
	/// <summary>
	/// True from the start of a login until OnLoginDoneCor or OnResumeFromPause clears it; it makes
	/// sure the FbLogin window block is removed only once.
	/// </summary>
	private static bool _inFbLoginFlow;

	/// <summary>
	/// Raw app-link result handled last, so a repeated result with the same payload is ignored.
	/// </summary>
	private static string _lastDeepLink;

	/// <summary>
	/// Landscape orientation saved by SetPortraitEnabled and restored by SetPortraitDisabled;
	/// Unknown means none was saved.
	/// </summary>
	public static ScreenOrientation _orientation = ScreenOrientation.AutoRotation;
	public static bool _inPortraitMode;
	public static bool _allowPortraitMode = true;

	private static void OnInit()
	{
		FC.Debug.Log(string.Format("Facebook OnInit: LoggedIn({0}) Init({1})", _loggedIn, _init));
		if (_init)
		{
			// A login requested before init runs first and is cleared, so it cannot fire again on
			// a later init.
			if (_onInitCallback != null)
			{
				_onInitCallback();
				_onInitCallback = null;
			}
			ActivateApp();
			// With a live session the profile is fetched straight away; otherwise, if a Facebook
			// user id was saved before, login is retried with no callbacks.
			if (_loggedIn && AccessToken != null)
			{
				OnLoginSuccess();
			}
			else if (StringExtensions.IsNotEmpty(Brain.instance._pd.fbUserId))
			{
				FacebookLogin(null, null, false);
			}
			FC.Debug.Log("SocialNetworkFacebook.OnInit: _setupDeepLink = " + _setupDeepLink);
			// GetAppLink is requested only on the first init; after that OnResumeFromPause
			// re-queries it.
			if (!_setupDeepLink)
			{
				_setupDeepLink = true;
				FB.GetAppLink(GotDeepLink);
			}
		}
	}

	/// <summary>
	/// Grants the tuned connect reward at most once: nothing happens when the reward is zero or the
	/// FacebookConnected objective is already complete, and completing the objective stops any
	/// repeat.
	/// </summary>
	public static void GiveConnectReward()
	{
		ObscuredFloat reward = TuningDataManager._data._fbcr;
		if (reward > 0f && !Tracking.IsObjectiveComplete(TrackingObjective.FacebookConnected))
		{
			Brain.instance._credits.AddCredits(reward, false, CreditBalanceModel.Giver.SlotMachineWin, 0d, false);
			Tracking.CompleteObjective(TrackingObjective.FacebookConnected, reward);
			UiManager.instance.ShowRewardDialog("Facebook Gift", reward, false);
		}
	}

	public static void GotDeepLink(string text)
	{
		// Empty text and the literal strings "null" and "<platform dependent>" are not treated as
		// links.
		if (StringExtensions.IsNotEmpty(text) && text != "null" && text != "<platform dependent>")
		{
			GameLoadingManager.instance.StartCoroutine(GotDeepLinkCor(text));
		}
	}

	private static IEnumerator GotDeepLinkCor(string text)
	{
		if (StringExtensions.IsEmpty(text))
		{
			yield break;
		}
		// Waits five frames, then until the game is fully loaded and tuning data has downloaded,
		// before any link is acted on.
		yield return 1;
		yield return 1;
		yield return 1;
		yield return 1;
		yield return 1;
		while (!Brain.FullyLoaded)
		{
			yield return 1;
		}
		while (!TuningDataManager.instance._tuningDataDownloaded)
		{
			yield return 1;
		}
		string[] segments = text.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		if (segments.Length >= 4)
		{
			string linkType = segments[1];
			string id = segments[2];
			string guid = segments[3];
			if (linkType == "al")
			{
				FC.Debug.Log("DeepLink.ActionLink: id=" + id + " guid=" + guid);
				RemoteSaves.instance.ClaimActionLink(id, guid);
				yield break;
			}
		}
		// Feed and user-to-user request links, plain or URL-encoded (%3D is '='), only show a
		// notice dialog.
		if (text.Contains("action=feed") || text.Contains("action%3Dfeed") || text.Contains("app_request_type=user_to_user") || text.Contains("app_request_type%3Duser_to_user"))
		{
			UiManager.instance.ShowGenericDialog("New Daily Bonus!", "Sorry, Facebook gifts are no longer supported. Instead, log in each day to increase your daily bonus!", null, "OK", null, true);
		}
	}

	/// <summary>
	/// Skips empty results and a raw payload equal to the last one, and records the payload before
	/// the error check so a failing payload is not handled again. Otherwise it passes the URL to
	/// the string overload.
	/// </summary>
	private static void GotDeepLink(IAppLinkResult result)
	{
		if (result == null || StringExtensions.IsEmpty(result.RawResult))
		{
			return;
		}
		if (result.RawResult == _lastDeepLink)
		{
			return;
		}
		_lastDeepLink = result.RawResult;
		FC.Debug.Log("SocialNetworkFacebook.GotDeepLink: result.RawResult = " + (result.RawResult ?? "null") + " and result.Error = " + (result.Error ?? "null"));
		if (!string.IsNullOrEmpty(result.Error))
		{
			FC.Debug.LogWarning("Facebook.GotDeepLink: error: " + result.Error);
			return;
		}
		GotDeepLink(result.Url);
	}

	private static void OnHideUnity(bool isGameShown)
	{
		FC.Debug.Log("Facebook: Is game showing? " + isGameShown);
	}

	private static void HandleEtceteraManagerMailComposerFinishedEvent(string msg)
	{
		SocialNetworkFacebook.SetPortraitDisabled();
		OptionsScreen._sendingFeedback = false;
	}

	public static void FacebookLogin(Action<string,string> onConnected = null, Action<string> onError = null, bool requirePublish = false)
	{
		// Under-age players are refused before any state or callback changes.
		if (DataPersister.instance._data.IsUnderAge())
		{
			return;
		}
		// Marker set to 1 here so that OnLoginSuccess can advance it to 2.
		UiManager._facebookConnectedCloudSync = 1;
		if (onConnected != null)
		{
			_onConnected = onConnected;
		}
		if (onError != null)
		{
			_onError = onError;
		}
		// Before init the login is queued for OnInit through the parameterless overload.
		if (!_init)
		{
			FC.Debug.Log("Facebook: tried to login but we're not init'd yet.");
			_onInitCallback = FacebookLoginInternal;
			return;
		}
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.info) { sub1 = TrackingEventSub1.fb_connect, sub3 = "LoginStart", cnt = 1d, success = true }, true);
		FacebookLoginInternal(requirePublish);
	}

	private static void FacebookLoginInternal()
	{
		FacebookLoginInternal(false);
	}

	/// <summary>
	/// Unlocks portrait rotation and adds the FbLogin window block; OnLoginDone, OnLoginDoneCor or
	/// a resume undo these. Only read permissions are requested.
	/// </summary>
	private static void FacebookLoginInternal(bool requirePublish)
	{
		FC.Debug.Log("Facebook: logging in");
		SetPortraitEnabled();
		_inFbLoginFlow = true;
		WindowManager.instance.AddWindowBlock("FbLogin");
		FB.LogInWithReadPermissions(PERMISSIONS_READ, OnLoginDone);
	}

	public static void FacebookInit()
	{
		// Does nothing outside play mode. When the SDK is already initialised, OnInit is called
		// directly so the post-init steps still run; exceptions from FB.Init are logged, not
		// thrown.
		if (HelperMethods.IsApplicationPlaying())
		{
			if (_init)
			{
				FC.Debug.Log("FacebookInit: already init");
				OnInit();
			}
			else
			{
				FC.Debug.Log("FacebookInit: starting init");
				try
				{
					FB.Init(OnInit, OnHideUnity, null);
				}
				catch (Exception e)
				{
					FC.Debug.LogException(e);
				}
			}
		}
	}

	private static void GetPermissions(Action cb = null)
	{
		FC.Debug.Log("Facebook: GetPermissions");
		// Queries /me/permissions only while logged in; when logged out, cb is never called.
		if (_loggedIn)
		{
			FB.API("/me/permissions", HttpMethod.GET, (IGraphResult response) => GetPermissionsCallback(response, cb));
		}
	}

	private static void GetPermissionsCallback(IGraphResult response, Action cb)
	{
		FC.Debug.Log("Facebook: GetPermissions: " + response.RawResult);
		// On a Graph error it returns without calling cb; otherwise it rebuilds _privs from the
		// data array, adding each entry whose status is granted by its permission name.
		if (!string.IsNullOrEmpty(response.Error))
		{
			FC.Debug.LogError("Facebook: GetPermissions. Error: " + response.Error);
			return;
		}
		try
		{
			Dictionary<string, object> dict = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
			if (dict.ContainsKey("data"))
			{
				List<object> data = dict["data"] as List<object>;
				_privs.Clear();
				CollectionExtensions.Map<object>(data, (object obj) =>
				{
					Dictionary<string, object> entry = obj as Dictionary<string, object>;
					if (entry.ContainsKey("status") && entry.ContainsKey("permission") && entry["status"].ToString().Equals("granted"))
					{
						_privs.Add(entry["permission"].ToString());
					}
					else
					{
						foreach (KeyValuePair<string, object> pair in entry)
						{
							_privs.Add(pair.Key);
						}
					}
				});
				FC.Debug.Log("Facebook: GetPermissions: got all privs success! count=" + _privs.Count);
			}
		}
		catch (Exception e)
		{
			FC.Debug.LogWarning("Facebook: GetPermissions: failed parsing. falling back to naive mode");
			FC.Debug.LogWarning(e.ToString());
			// If parsing throws, a plain text search is used instead: _privs becomes just
			// publish_actions when that quoted name appears in the raw reply.
			if (response.RawResult.Contains("\"publish_actions\""))
			{
				FC.Debug.Log("Facebook: GetPermissions: got priv!");
				_privs.Clear();
				_privs.Add("publish_actions");
			}
		}
		if (cb != null)
		{
			cb();
		}
	}

	/// <summary>
	/// Compares _privs with the read list, or with the publish list when publishPermissions is
	/// true, using CollectionExtensions.ContainsAll.
	/// </summary>
	public static bool AreAllPermissionsGranted(bool publishPermissions=false)
	{
		List<string> granted = new List<string>(_privs);
		if (publishPermissions)
		{
			return CollectionExtensions.ContainsAll<string>(granted, new List<string>(PERMISSIONS_PUBLISH));
		}
		return CollectionExtensions.ContainsAll<string>(granted, new List<string>(PERMISSIONS_READ));
	}

	private static void GetMyInfo()
	{
		// Without an access token the player is disconnected, which also sets fbConxNextTime 48
		// hours ahead. Otherwise it requests the /me fields listed in USER_INFO_FIELDS and reports
		// app activation.
		if (string.IsNullOrEmpty(AccessToken))
		{
			FC.Debug.LogError("Facebook.GetMyInfo: error: disconnecting because access token is null");
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.info) { sub1 = TrackingEventSub1.fb_connect, sub3 = "GetMyInfo", cnt = 1d, success = false, txt_val = "AccessToken=null" }, true);
			Disconnect();
		}
		else
		{
			FC.Debug.Log("Facebook.GetMyInfo: start");
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("fields", _userInfoFields);
			FB.API("/me", HttpMethod.GET, GetMyInfoCallback, parameters);
			ActivateApp();
		}
	}

	public static void ActivateApp()
	{
		if (_init)
		{
			FB.ActivateApp();
		}
	}

	private static void GetMyInfoCallback(IResult response)
	{
		// Any exception while applying the profile is logged and a log dump is sent, so the
		// exception does not propagate into the SDK callback.
		try
		{
			GetMyInfoCallbackInternal(response);
		}
		catch (Exception e)
		{
			FC.Debug.LogError(e.GetType() + ": " + e.Message + "\n" + e);
			ConsoleLog.instance.SendLogDump(true, RemoteSaves.LogDumpType.GenericError);
		}
	}

	private static void GetMyInfoCallbackInternal(IResult response)
	{
		// Each failure path (null response, Graph error, empty body) calls _onError with "null",
		// the error text or "empty". A body that is not a JSON object returns without calling any
		// callback.
		if (response == null)
		{
			if (_onError != null)
			{
				_onError("null");
			}
			FC.Debug.LogWarning("Facebook.GetMyInfoCb: error: response is null.");
			return;
		}
		if (!string.IsNullOrEmpty(response.Error))
		{
			FC.Debug.LogErrorFormat("Facebook.GetMyInfoCb: error: {0}\nRawResult: {1}", response.Error, response.RawResult);
			if (_onError != null)
			{
				_onError(response.Error);
			}
			return;
		}
		if (string.IsNullOrEmpty(response.RawResult))
		{
			FC.Debug.LogWarning("Facebook.GetMyInfoCb: response.text is empty.");
			if (_onError != null)
			{
				_onError("empty");
			}
			return;
		}
		FC.Debug.Log("Facebook.GetMyInfoCb: api response: " + HelperMethods.MaxLength(response.RawResult, 200));
		Dictionary<string, object> dict = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
		if (dict == null)
		{
			return;
		}
		if (dict.ContainsKey("id"))
		{
			DataPersister.instance._FacebookUserId = dict["id"].ToString();
			FC.Debug.Log("Facebook.GetMyInfoCb: got Facebook user id: " + DataPersister.instance._FacebookUserId);
		}
		UserTrackingData userData = UserTrackingData._instance;
		if (dict.ContainsKey("email"))
		{
			userData.email = (string)dict["email"];
		}
		FC.Debug.Log("Facebook.GetMyInfoCb: birthday");
		if (dict.ContainsKey("birthday"))
		{
			// Read as month/day/year: parts[2] is the year, parts[0] the month and parts[1] the
			// day.
			string[] parts = ((string)dict["birthday"]).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 3)
			{
				userData.birthday = new DateTime(int.Parse(parts[2]), int.Parse(parts[0]), int.Parse(parts[1]));
			}
		}
		if (dict.ContainsKey("gender"))
		{
			string gender = dict["gender"] as string;
			userData.gender = gender;
		}
		FC.Debug.Log("Facebook.GetMyInfoCb: picture");
		if (dict.ContainsKey("picture"))
		{
			Dictionary<string, object> picture = dict["picture"] as Dictionary<string, object>;
			userData.avatarUrl = GetPictureURL(picture);
		}
		FC.Debug.Log("Facebook.GetMyInfoCb: first_name");
		if (dict.ContainsKey("first_name"))
		{
			userData.first_name = (string)dict["first_name"];
			DataPersister.instance._log.firstName = userData.first_name;
		}
		if (dict.ContainsKey("locale"))
		{
			userData.locale = (string)dict["locale"];
		}
		if (dict.ContainsKey("location"))
		{
			Dictionary<string, object> location = (Dictionary<string, object>)dict["location"];
			if (location.ContainsKey("name"))
			{
				userData.location = (string)location["name"];
			}
		}
		FC.Debug.Log("Facebook.GetMyInfoCb: UploadUserTrackingData");
		RemoteSaves.instance.UploadUserTrackingData();
		// Callbacks run in this order: the caller's _onConnected with the stored first name and
		// Facebook id, then the _onFbConnected event, then the friends-list event.
		if (_onConnected != null)
		{
			FC.Debug.Log("Facebook.GetMyInfoCb: _onConnected");
			_onConnected(DataPersister.instance._log.firstName, DataPersister.instance._FacebookUserId);
		}
		if (_onFbConnected != null)
		{
			FC.Debug.Log("Facebook.GetMyInfoCb: _onFbConnected");
			_onFbConnected();
		}
		if (_onFriendsListUpdated != null)
		{
			FC.Debug.Log("Facebook.GetMyInfoCb: first_name");
			_onFriendsListUpdated();
			if (_isFirstUpdate)
			{
				_isFirstUpdate = false;
				TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) { sub2 = TrackingEventSub2.friends, val = _friends.Count, cnt = 1d }, true);
			}
		}
		FC.Debug.Log("Facebook.GetMyInfoCb: tracking event");
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.info) { sub1 = TrackingEventSub1.fb_connect, sub3 = "GetMyInfo", cnt = 1d, success = true }, true);
	}

	/// <summary>
	/// Reads picture.data.url from a Graph picture object; returns null if either level is missing.
	/// </summary>
	private static string GetPictureURL(Dictionary<string,object> dic)
	{
		if (dic != null)
		{
			Dictionary<string, object> data = CollectionExtensions.SafeGet<Dictionary<string, object>>(dic, "data");
			if (data != null)
			{
				return CollectionExtensions.SafeGet<string>(data, "url");
			}
		}
		return null;
	}

	private static void OnLoginDone(ILoginResult result)
	{
		// Restores landscape rotation at once, then hands the result to a coroutine on Brain.
		SetPortraitDisabled();
		FC.Debug.Log(string.Format("Facebook: OnLoginDone. Error({0}) LoggedIn({1}) Init({2}) HasAccessToken({3})", result.Error, _loggedIn, _init, result != null && result.AccessToken != null && StringExtensions.IsNotEmpty(result.AccessToken.TokenString)));
		Brain.instance.StartCoroutine(OnLoginDoneCor(result));
	}

	private static IEnumerator OnLoginDoneCor(ILoginResult result)
	{
		// Waits half a second before clearing the FbLogin block and reading the login state.
		yield return new WaitForSeconds(0.5f);
		if (_inFbLoginFlow)
		{
			_inFbLoginFlow = false;
			WindowManager.instance.RemoveWindowBlock("FbLogin");
		}
		bool isLoggedIn = true;
		string error = null;
		// Counts as logged in when the SDK reports a session or the result carries a non-empty
		// token. Otherwise the result's error text goes to OnLoginFailed, or "fb.loggedIn = false"
		// when there is none.
		if (_loggedIn || result != null && result.AccessToken != null && StringExtensions.IsNotEmpty(result.AccessToken.TokenString))
		{
			isLoggedIn = true;
			error = result.Error;
		}
		else
		{
			isLoggedIn = false;
			if (!string.IsNullOrEmpty(result.Error))
			{
				error = result.Error;
			}
			else
			{
				error = "fb.loggedIn = false";
			}
		}
		if (isLoggedIn)
		{
			FC.Debug.Log("Facebook: OnLoginDone. Success! LoggedIn=" + _loggedIn + " HasAccessToken=" + (result != null && result.AccessToken != null && StringExtensions.IsNotEmpty(result.AccessToken.TokenString)));
			OnLoginSuccess();
		}
		else
		{
			OnLoginFailed(error);
		}
	}

	private static void OnLoginSuccess()
	{
		FC.Debug.Log("----> SNFB: Entering OnLoginSuccess method!");
		// Runs after login and on init with a live session. A call within one second of the last
		// accepted one returns early, and the cloud-sync marker only moves from 1 to 2.
		if (Time.time < _nextLoginAllowed)
		{
			FC.Debug.Log("----> SNFB: OnLoginSuccess - bailing out because " + Time.time + " < " + _nextLoginAllowed);
			return;
		}
		_nextLoginAllowed = Time.time + 1f;
		if (UiManager._facebookConnectedCloudSync == 1)
		{
			UiManager._facebookConnectedCloudSync = 2;
		}
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.info) { sub1 = TrackingEventSub1.fb_connect, sub3 = "Login", cnt = 1d, success = true }, true);
		// The profile and permissions requests are started one after the other without waiting, so
		// their callbacks may arrive in either order.
		GetMyInfo();
		GetPermissions(null);
	}

	private static void OnLoginFailed(string error)
	{
		FC.Debug.LogWarning("Facebook: OnLoginFailed: " + error);
		// Logs out of the SDK, uploads a failed Login event with the error text, then notifies
		// _onError.
		FB.LogOut();
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.info) { sub1 = TrackingEventSub1.fb_connect, sub3 = "Login", cnt = 1d, success = false, txt_val = error }, true);
		if (_onError != null)
		{
			_onError(error);
		}
	}

	public static void SetPortraitEnabled()
	{
		// Does nothing when _allowPortraitMode is false. Saves the current landscape side, or
		// Unknown if the screen is not in landscape, and allows portrait autorotation.
		if (!_allowPortraitMode)
		{
			return;
		}
		_orientation = ScreenOrientation.Unknown;
		if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight || Screen.orientation == ScreenOrientation.LandscapeLeft)
		{
			_orientation = Screen.orientation;
			FC.Debug.Log("SetPortraitEnabled: saving orientiation: " + _orientation.ToString());
		}
		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;
		_inPortraitMode = true;
	}

	public static void SetPortraitDisabled()
	{
		if (!_allowPortraitMode)
		{
			return;
		}
		// Only when portrait was enabled does it force the saved landscape side (LandscapeLeft if
		// none was saved) before returning to autorotation. Whenever the method runs, portrait
		// autorotation ends and both landscape sides stay allowed.
		if (_inPortraitMode)
		{
			_inPortraitMode = false;
			if (_orientation == ScreenOrientation.LandscapeLeft || _orientation == ScreenOrientation.LandscapeRight)
			{
				FC.Debug.Log("SetPortraitDisabled: returning to previous orientiation: " + _orientation.ToString());
				Screen.orientation = _orientation;
			}
			else
			{
				FC.Debug.Log("SetPortraitDisabled: returning to default orientiation: " + ScreenOrientation.LandscapeLeft.ToString());
				Screen.orientation = ScreenOrientation.LandscapeLeft;
			}
			Screen.orientation = ScreenOrientation.AutoRotation;
		}
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
	}

	public static void Disconnect()
	{
		// Clears the stored Facebook id, resets fbTries and sets fbConxNextTime 48 hours after the
		// current UTC time, then logs out.
		DataPersister.instance._FacebookUserId = null;
		DataPersister.instance._log.fbTries = 0;
		DataPersister.instance._log.fbConxNextTime = DateTime.UtcNow.AddHours(48d);
		FB.LogOut();
	}

	public static void LogPurchase(TrackingEvent e) { }

	public static void GetAvatarURL(string fbid, Action<string> onSuccess, Action onFail = null)
	{
		// Runs only while logged in. onSuccess may receive null when the picture has no data.url;
		// a reply without a picture key logs an error and calls neither callback.
		if (_loggedIn)
		{
			FB.API(string.Format("/{0}?fields=picture", fbid), HttpMethod.GET, (IGraphResult response) =>
			{
				if (string.IsNullOrEmpty(response.Error))
				{
					Dictionary<string, object> dict = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
					if (dict.ContainsKey("picture"))
					{
						Dictionary<string, object> picture = dict["picture"] as Dictionary<string, object>;
						string url = GetPictureURL(picture);
						if (onSuccess != null)
						{
							onSuccess(url);
						}
					}
					else
					{
						FC.Debug.LogError("Facebook.GetAvatarURL: response.text doesn't contain picture key");
					}
				}
				else if (onFail != null)
				{
					onFail();
				}
			});
		}
	}

	/// <summary>
	/// UserId and AccessToken both return null when the SDK has no current access token.
	/// </summary>
	public static string UserId { 
		get { 
			if (Facebook.Unity.AccessToken.CurrentAccessToken == null) {
				return null;
			} 
			return Facebook.Unity.AccessToken.CurrentAccessToken.UserId; 
		} 
	}

	public static string AccessToken {
		get {
			if (Facebook.Unity.AccessToken.CurrentAccessToken == null) {
				return null;
			} 
			return Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
		}
	}

	internal static void OnResumeFromPause()
	{
		// On resume it reports activation, re-queries the app link if the first init already did,
		// and removes the FbLogin block if a login flow was still open.
		ActivateApp();
		if(_setupDeepLink)
		{
			FB.GetAppLink(GotDeepLink);
		}

		if (_inFbLoginFlow) {
			_inFbLoginFlow = false;
			WindowManager.instance.RemoveWindowBlock("FbLogin");
		}
	}

	public static string FACEBOOK_URL = "http://graph.facebook.com/{0}/picture?type=square"; 
	public static string FACEBOOK_URL_LARGE = "http://graph.facebook.com/{0}/picture?type=large";
	public static string GetFacebookPicFilename(string facebookId, bool large=false)
	{
		// Puts the id into FACEBOOK_URL, or into FACEBOOK_URL_LARGE when large is true; a null id
		// returns null.
		if(facebookId == null)
			return null;
		return string.Format(large ? FACEBOOK_URL_LARGE : FACEBOOK_URL, facebookId);
	}
	
	public static void OnSetAge()
	{
		// An under-age player who is still logged in is disconnected.
		if(DataPersister.instance._data.IsUnderAge() && _loggedIn)
		{
			Disconnect();
		}
	}
}
