/*
 * Talks to the game's backend through Unity WWW and FCWWW requests. It covers host selection from
 * static server settings, cloud saves packed as a binary header followed by JSON, connectivity
 * checks against a small version file, receipt verification, gifts, social-network and push
 * registration, tracking and log uploads, and tournament leaderboards. Most public entry points
 * start a coroutine that first waits for DataPersister to hold a guid, often also for Brain to be
 * fully loaded. The coroutine then posts a form from PostData.HashMessageAndGetForm, checks the
 * reply's hash and device id, and hands results to other managers or callbacks. Failed requests
 * mostly reschedule themselves after a random delay, and only some have a retry cap. Shared flags
 * such as _apiLocked, _saving, _fetchingTournaments and the single-slot score queue tie the calls
 * together, and a device/guid mismatch reply from several endpoints locks the API until a guid
 * registration or a save succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// A MonoBehaviour used as a singleton. Awake publishes it through instance, and all its coroutines
/// run on this component, so Unity stops them if the object is disabled or destroyed.
/// </summary>
public class RemoteSaves : MonoBehaviour
{
    /// <summary>
    /// Outcome passed to the RegisterSocialNetworkId callback. Error covers transport, empty-reply,
    /// parse, hash and empty-device-id failures. RegisteredGuid means the server had no other data,
    /// or returned the guid already in use. FoundExistingGuid means a different guid came back and
    /// replaced the local one.
    /// </summary>
    public enum RegisterSocialNetworkResponse
    {
        Error,
        RegisteredGuid,
        FoundExistingGuid,
    }

    /// <summary>
    /// Content host families for the version file. CheckConnection picks among them by taking a
    /// counter modulo 3, so that rotation only ever yields S3, S3web or Cloudfront and never END
    /// (value 3).
    /// </summary>
    public enum S3ServerType
    {
        S3,
        S3web,
        Cloudfront,
        END
    }

    /// <summary>
    /// Backend chosen by SAVE_HOST. Only Prod, Dev and Stage map to named hosts; Local and Unset
    /// both fall through to the local-host branch. SetServerType ignores a request for Unset.
    /// </summary>
    public enum ServerType
    {
        Prod,
        Dev,
        Local,
        Unset,
        Stage,
    };

    /// <summary>
    /// Kind of log upload. UploadLogDump uses it to pick the throttle rule and sends its name in
    /// the isError field. None is rejected by that switch's default case.
    /// </summary>
    public enum LogDumpType
    {
        None,               // 0
        GenericError,       // 1
        OOS,                // 2
        StartupCrash,       // 3
        Manual,             // 4
    }

    /// <summary>
    /// Picks among the three local hosts in SAVE_HOST. Even values give _localIp and 1 gives the
    /// second host. Negative odd values reach the third host, because C# % keeps the dividend's
    /// sign (-1 % 2 is -1).
    /// </summary>
    public static int _localServerCounter = 0;
    /// <summary>
    /// First local host. SAVE_HOST returns it for an even _localServerCounter, and VERSION_HOST
    /// reuses SAVE_HOST whenever the server type is Local.
    /// </summary>
    public static string _localIp = "http://localhost:8080/";
    /// <summary>
    /// Suffix inserted into the version file name by VERSION_URL, directly before ".txt".
    /// </summary>
    public static string _versionVersion = "prod";  // "dev" "prod"
    /// <summary>
    /// Initial content host. Awake copies its numeric value into _currentS3Server, and
    /// CheckConnection overwrites it each time it rotates hosts after a failed check.
    /// </summary>
    public static S3ServerType _s3Server = S3ServerType.Cloudfront;
    /// <summary>
    /// Backend selector read on every access to SAVE_HOST and the URL properties built on it.
    /// SetServerType is the setter used in this class.
    /// </summary>
    public static ServerType _server = ServerType.Prod;

    /// <summary>
    /// Reply code meaning the guid is held by another device. It is compared as text against raw
    /// save replies and GuidResponse.guid. For tournament score replies it is parsed to the double
    /// -101.
    /// </summary>
    public static int DEVICEID_GUID_MISMATCH_ERROR_INT = -101;
    public static string DEVICEID_GUID_MISMATCH_ERROR = DEVICEID_GUID_MISMATCH_ERROR_INT.ToString();
    public static float DEVICEID_GUID_REGISTER_GAME_START_TIME = 30f;
    /// <summary>
    /// Cleared by SaveCor once a save reply arrives without a gr block.
    /// </summary>
    private static bool _firstSaveWithGuid = true;
    /// <summary>
    /// Sent as the first-save flag byte in each save packet. It is cleared once a reply reports a
    /// save version of zero or more.
    /// </summary>
    public static bool _firstSave = true;
    /// <summary>
    /// When set, CheckVersion raises the required version one above the running one, which forces
    /// the required-update dialog.
    /// </summary>
    public static bool _forceUpdate = false;
    /// <summary>
    /// Running counter behind the _s3Server rotation; it only increases. Starting from Cloudfront
    /// (2), the next two rotations give 3 % 3 = 0 (S3), then 4 % 3 = 1 (S3web).
    /// </summary>
    private int _currentS3Server;

    public const string SERVER_CLOUDFRONT_DEV = "https://dev-api.example";
    public const string SERVER_CLOUDFRONT_PROD = "https://prod-api.example";
    public const string SERVER_PROD_STAGE = "http://stage-api.example/";

    public const string S3_CLOUDFRONT = "https://cdn.example";
    public const string S3_NORMAL = "http://content-bucket.s3.example";
    public const string S3_WEBSITE = "http://content-bucket.s3-website.example";
    public const string S3_S3 = "content-bucket";

    public const string VERIFIED_PD_SUFFIX = "-V";

    /// <summary>
    /// Host for the version file. With a Local server it is the save host; otherwise it is the
    /// content host named by _s3Server. Any value not matched first, END included, falls to the
    /// S3web host.
    /// </summary>
    public static string VERSION_HOST
    {
        get
        {
            if (_server == ServerType.Local) return SAVE_HOST;
            if (_s3Server == S3ServerType.Cloudfront)
                return S3_CLOUDFRONT;
            else if (_s3Server == S3ServerType.S3)
                return S3_NORMAL;
            else
                return S3_WEBSITE;
        }
    }

    /// <summary>
    /// Backend host derived from _server on every read. See _localServerCounter for how the local
    /// branch chooses among its three hosts.
    /// </summary>
    public static string SAVE_HOST
    {
        get
        {
            if (_server == ServerType.Prod)
                return SERVER_CLOUDFRONT_PROD;
            else if (_server == ServerType.Dev)
                return SERVER_CLOUDFRONT_DEV;
            else if (_server == ServerType.Stage)
                return SERVER_PROD_STAGE;
            else if (_localServerCounter % 2 == 0)
                return _localIp;
            else if (_localServerCounter % 2 == 1)
                return "http://10.1.0.5:8080";
            else
                return "http://192.168.1.6:8080";
        }
    }

    /// <summary>
    /// File fetched by CheckConnectionCor. Its text must be at most 8 characters and split into
    /// exactly two comma-separated integers.
    /// </summary>
    public static string VERSION_URL { get { return VERSION_HOST + "/versions/version-twd-android2-" + _versionVersion + ".txt"; } }
    /// <summary>
    /// This and the URL properties below concatenate on every read, so changing _server or
    /// _localServerCounter redirects later requests without any reinitialisation.
    /// </summary>
    public static string IAP_VERIFICATION_URL { get { return SAVE_HOST + "/rv/a2"; } }    // version 2
    public static string IAP_SUBSCRIPTION_URL { get { return SAVE_HOST + "/rv/aSub2"; } }    // version 2
    public static string SAVE_BASE_URL { get { return SAVE_HOST + "/saves"; } }
    public static string SAVE_PUT_URL { get { return SAVE_HOST + "/saves/put2"; }}
    public static string REGISTER_SN_URL { get { return SAVE_HOST + "/saves/addSnId"; } }
    public static string USER_TRACKING_DATA_URL { get { return SAVE_HOST + "/utd"; } }
    public static string FRIEND_INVITE_SAVE_URL { get { return SAVE_HOST + "/friend/saveFriendInvites"; } }
    public static string FRIEND_COUNT_URL { get { return SAVE_HOST + "/friend/inviteCount"; } }
    public static string FRIEND_INVITE_URL { get { return SAVE_HOST + "/friendInvite/invite"; } }
    public static string TUNING_DATA_URL { get { return SAVE_HOST + "/tuning/data"; } }
    public static string TUNING_EXP_VARIANT { get { return SAVE_HOST + "/tuning/changeVariant"; } }
    public static string LOG_DUMP_URL { get { return SAVE_HOST + "/logs/postLog2"; } }
    public static string FREE_GIFT_URL { get { return SAVE_HOST + "/gifts"; } }
    public static string FACEBOOK_URL { get { return SAVE_HOST + "/fb"; } }
    public static string TOURNAMENTS_URL { get { return SAVE_HOST + "/leaderboard"; } }
    public static string WIN_NOTIF_URL { get { return SAVE_HOST + "/winNotification/WinNotifs"; } }
    public static string REGISTER_PUSH_NOTIF_URL { get { return SAVE_HOST + "/deviceNotification/Register"; } }
    public static string ACTION_LINK_URL { get { return SAVE_HOST + "/link-api/Claim"; } }
    public static string REGISTER_GUID_URL { get { return SAVE_HOST + "/tuning/registerGuid"; } }
    public static string PD_VERIFY_URL { get { return SAVE_HOST + "/verify"; } }

    /// <summary>
    /// True while a device/guid conflict is unresolved. ShowDeviceGuidConflictScreen sets it. A
    /// successful RegisterGuidCor, or a save reply with a non-negative version, clears it.
    /// </summary>
    public bool _ApiLocked { get { return _apiLocked; } }
    /// <summary>
    /// Assigned in Awake. CheckConnectionCor and UploadUserError call back through it, so it must
    /// be set before they run.
    /// </summary>
    public static RemoteSaves instance;

    /// <summary>
    /// Time.time from which SaveCor asks for gifts again. A save reply without gr pushes it 600
    /// seconds past the save.
    /// </summary>
    public float _nextGiftCheckTime = 0f;
    /// <summary>
    /// Every eighth OOS dump starts the upload cooldown and resets the count.
    /// </summary>
    private const int OOS_LOGS_LIMIT = 8;
    /// <summary>
    /// Cooldown in seconds after a throttled log upload. ClaimFreeGiftCor also uses it as its
    /// post-claim wait.
    /// </summary>
    private const float UPLOAD_TIME_LIMIT = 300f;
    /// <summary>
    /// OOS dumps counted since the last cooldown started; it wraps to 0 on reaching OOS_LOGS_LIMIT.
    /// </summary>
    private int _oosLogIndex = 0;
    /// <summary>
    /// Time.time before which every dump except StartupCrash is dropped.
    /// </summary>
    private float _nextLogUploadTime = 0f;

    /// <summary>
    /// Reset to zero by GetFriendInviteCountCor when save data or a guid is not yet available.
    /// </summary>
    protected float _nextFriendInviteTime = 0f;
    /// <summary>
    /// Sent as the tournaments flag byte in saves. It stays true until a save reply arrives without
    /// gr.
    /// </summary>
    private bool _getTournaments = true;
    /// <summary>
    /// Tournament keys the player posted scores to. GetTournamentsCor sends the ones still running,
    /// and drops keys that have ended or have no known end date.
    /// </summary>
    private List<string> _tournamentsJoined = new List<string>();
    /// <summary>
    /// End time per tournament key. It is rebuilt from the tournament list in a save reply or a
    /// GetTournamentsCor reply, and used to prune _tournamentsJoined.
    /// </summary>
    private Dictionary<string, DateTime> _tournamentKeyToEndDate = new Dictionary<string, DateTime>();
    /// <summary>
    /// Keys with a final-score post in progress. A repeated PostTournamentScoreFinal call for such
    /// a key is only logged. A key is removed when its final post succeeds.
    /// </summary>
    private HashSet<string> _PostTournamentScoreFinal = new HashSet<string>();

    /// <summary>
    /// UTC time of the last successful connection check. A failing check only marks the game as
    /// disconnected if it started after this time, so a slow failure cannot override a newer
    /// success.
    /// </summary>
    private DateTime _lastSuccessTime;
    /// <summary>
    /// Earliest UTC time CheckConnection may start a check. It starts at MinValue, moves 4 seconds
    /// ahead per check, and is reset to now after a failure so the next call proceeds at once.
    /// </summary>
    private DateTime _nextRetry;
    /// <summary>
    /// Result of the latest connection check that counted. It is cleared only by a failure that
    /// started after the last success.
    /// </summary>
    public bool _connected;
    /// <summary>
    /// True while a save request is in flight, which makes SaveCor refuse a second one. SaveCor
    /// clears it after the reply once Brain is loaded; ResetData also clears it.
    /// </summary>
    public bool _saving = false;
    /// <summary>
    /// Set when a save wanting tuning data or promotions was dropped because another save was in
    /// flight. The in-flight save then checks it to decide whether to save again.
    /// </summary>
    private bool _retrySave = false;
    /// <summary>
    /// Cleared when a save reply carries tuning data.
    /// </summary>
    private bool _needsTuningData = false;
    /// <summary>
    /// Cleared when a save reply carries at least one promotion.
    /// </summary>
    private bool _needsPromos = false;
    /// <summary>
    /// Backing field for _ApiLocked. Save, PostTournamentScore and several waiting loops check it.
    /// </summary>
    private bool _apiLocked;
    /// <summary>
    /// Raw text of the last version file that passed the length check.
    /// </summary>
    public string _newVersionText;

    /// <summary>
    /// Handle of the running tracking-data upload, so that a new request can stop the previous one
    /// first.
    /// </summary>
    private Coroutine _uploadUserTrackingData;

    /// <summary>
    /// Keeps GetTournaments from starting a second list request while one is running, waiting or
    /// retrying in the lobby.
    /// </summary>
    private bool _fetchingTournaments = false;
    /// <summary>
    /// True from the start of PostTournamentScoreCor until no score post or follow-up is pending.
    /// While set, new scores go into the queue.
    /// </summary>
    private bool _postingScore = false;
    /// <summary>
    /// True while PostTournamentScoreCorWhenReady waits out the rate limit. While set, further
    /// queued scores start no extra waiter.
    /// </summary>
    private bool _postingScoreWaiting = false;
    /// <summary>
    /// Time.time before which a new score is queued instead of posted. It is set 5 seconds after
    /// each score reply.
    /// </summary>
    private float _nextPostingScoreTime = 0f;
    /// <summary>
    /// Single-slot queue: each new score that arrives while posting is blocked overwrites the
    /// previous one. Only the latest score and its callback are kept.
    /// </summary>
    private LeaderboardScore _queuedScore;
    private Action<LeaderboardResponse> _queuedCallback;
    /// <summary>
    /// Handle of the win-notification coroutine. While it is non-null, GetWinNotifications starts
    /// nothing.
    /// </summary>
    private Coroutine _notifsCor;

    /// <summary>
    /// The MinValue sentinels let the first CheckConnection call start a check at once.
    /// _currentS3Server continues the rotation from the configured host.
    /// </summary>
    private void Awake ()
    {
        instance = this;
        _nextRetry = DateTime.MinValue;
        _lastSuccessTime = DateTime.MinValue;
        _currentS3Server = (int)_s3Server;
        _apiLocked = false;
    }

    /// <summary>
    /// A request for Unset leaves _server as it is. Only an admin can pick another backend. For
    /// anyone else, a non-Unset request resets the persisted override to Unset and forces Prod.
    /// </summary>
    public void SetServerType(ServerType serverType)
    {
        if (serverType != ServerType.Unset)
        {
            if (DataPersister.IsAdmin)
            {
                _server = serverType;
            }
            else
            {
                DataPersister.instance._log.serverTypeOverride = (int)ServerType.Unset;
                _server = ServerType.Prod;
            }
        }
    }
    
    /// <summary>
    /// Locking makes Save, PostTournamentScore and the coroutines that wait on _apiLocked (gift
    /// claims, tournament lists, final scores) hold back until a guid registration or a successful
    /// save clears it.
    /// </summary>
    public void ShowDeviceGuidConflictScreen()
    {
        FC.Debug.LogWarning("ShowDeviceGuidConflictScreen: now _apiLocked!");
        _apiLocked = true;
        UiManager.instance.ShowDeviceGuidConflictScreen();
    }

    public void ClaimFreeGift(string giftGuid, double quantity = 0, string extraData = null)
    {
        StartCoroutine(ClaimFreeGiftCor(giftGuid, quantity, extraData));
    }

    /// <summary>
    /// Posts one gift claim, waiting first for loaded data, a guid and an unlocked API. A reply of
    /// "0", an unparsable reply, a failed hash or another device id all count as failures. A
    /// mismatch code locks the API and restarts the claim, and the restart then waits for the
    /// unlock. Other failures retry after 10–20 s with no limit, and retries pass null instead of
    /// extraData.
    /// </summary>
    IEnumerator ClaimFreeGiftCor(string giftGuid, double quantity = 0, string extraData = null)
    {
        while (!DataPersister.instance._loadedData
            || string.IsNullOrEmpty(DataPersister.instance._data.guid) || _apiLocked)
        {
            yield return 1;
        }

        var pd = new PostData();
        pd.giftGuid = giftGuid;
        if (quantity > 0)
        {
            // "r" formats the double so it parses back to the same value. A quantity of zero or
            // less sends no amount at all.
            pd.json = quantity.ToString("r");
        }
        if (extraData != null)
        {
            // extraData travels in the snId field of the form.
            pd.snId = extraData;
        }

        FC.Debug.Log("ClaimFreeGift: started: " + giftGuid);
        var post = new WWW(FREE_GIFT_URL + "/claimGift", pd.HashMessageAndGetForm());
        yield return post;

        var success = false;
        var errorMsg = string.Empty;

        if (post.error == null)
        {
            if (!string.IsNullOrEmpty(post.text))
            {
                if (post.text == "0")
                {
                    errorMsg = "ClaimFreeGift: got 0 response code.";
                }
                else
                {
                    var guidResponse = HelperMethods.ParseJson<GuidResponse>(post.text);
                    if (guidResponse != null)
                    {
                        if (guidResponse.guid == DEVICEID_GUID_MISMATCH_ERROR)
                        {
                            // The restarted claim blocks in its wait loop until _apiLocked is
                            // cleared, so it resumes automatically after the conflict is resolved.
                            ShowDeviceGuidConflictScreen();
                            StartCoroutine(ClaimFreeGiftCor(giftGuid, quantity, null));
                            yield break;
                        }

                        if (guidResponse.ValidateMessage())
                        {
                            if (guidResponse.deviceId == HelperMethods.DeviceId)
                            {
                                FC.Debug.Log("ClaimFreeGift: server claimed: " + guidResponse.guid);
                                success = true;
                                // Success is already decided at this point. The guid stays in both
                                // claimed-gift lists for these 300 s and is removed afterwards
                                // only if still present.
                                yield return new WaitForSeconds(UPLOAD_TIME_LIMIT); // claim gift has ability to modify lots of data, wait before updating lists
                                if (DataPersister.instance._data.claimedGifts.Contains(guidResponse.guid))
                                {
                                    DataPersister.instance._data.claimedGifts.Remove(guidResponse.guid);
                                }
                                if (FreeGiftManager.instance._claimedGiftsOnServer.Contains(guidResponse.guid))
                                {
                                    FreeGiftManager.instance._claimedGiftsOnServer.Remove(guidResponse.guid);
                                }
                            }
                            else
                            {
                                errorMsg = "ClaimFreeGift: device ids did not match: " + guidResponse.deviceId + " vs " + HelperMethods.DeviceId;
                            }
                        }
                        else
                        {
                            errorMsg = "ClaimFreeGift: hash did not match: " + guidResponse.guid;
                        }
                    }
                    else
                    {
                        errorMsg = "ClaimFreeGift: could not parse response: " + post.text;
                    }
                }
            }
        }
        else
        {
            errorMsg = post.error + ", " + FREE_GIFT_URL + "/getGifts, " + pd.ToString();
        }

        if (!success)
        {
            FC.Debug.Log("GetFreeGifts error from " + FREE_GIFT_URL + "/getGifts : " + errorMsg);
            // Failures reschedule after 10–20 seconds; there is no attempt limit.
            yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 20f));
            StartCoroutine(ClaimFreeGiftCor(giftGuid, quantity, null));
        }
    }

    /// <summary>
    /// Throttles and sends a log dump. While the cooldown runs, only StartupCrash gets through. A
    /// GenericError starts a 300 s cooldown. OOS starts it on every eighth dump. Manual and
    /// StartupCrash never start it. Nothing is sent while the app is quitting.
    /// </summary>
    public void UploadLogDump(string msg, LogDumpType logType, string error)
    {
        if (BrainForPausing._appIsQuitting)
            return;

        // Manual dumps still respect an active cooldown even though they never start one.
        if (logType != LogDumpType.StartupCrash && Time.time < _nextLogUploadTime)
        {
            FC.Debug.Log("UploadLogDump: not sending log. need to wait. nextTime(" + _nextLogUploadTime + ") currentTime(" + Time.time + ")");
            return;
        }

        // This tracking event is sent before the switch below, so it goes out even for a logType
        // the switch then rejects.
        if (error.IsNotEmpty())
        {
            TrackingEngine.UploadEvent(
                new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.error)
                {
                    sub1 = TrackingEventSub1.error,
                    cnt = 1d,
                    txt_val = error
                });
        }

        switch (logType)
        {
            case LogDumpType.GenericError:
                _nextLogUploadTime = Time.time + UPLOAD_TIME_LIMIT;
                break;
            // Example: the eighth OOS dump in a row raises the index to 8, sets the cooldown to
            // Time.time + 300 and resets the index to 0. That eighth dump itself is still
            // uploaded.
            case LogDumpType.OOS:
                _oosLogIndex++;
                if (_oosLogIndex == OOS_LOGS_LIMIT)
                {
                    _nextLogUploadTime = Time.time + UPLOAD_TIME_LIMIT;
                    _oosLogIndex = 0;
                }
                break;
            case LogDumpType.StartupCrash:
            case LogDumpType.Manual:
                break;
            default:
                return;
        }

        var postData = new PostData();
        // Without save data or a guid, the guid field becomes "no-guid-yet-" plus the device
        // identifier. Otherwise the value set by PostData stays.
        if (DataPersister.instance._data == null || string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            postData.guid = "no-guid-yet-" + AdjustExtension.deviceUniqueIdentifier;
        }
        postData.log = msg;
        postData.gameVersion = AppVersion.fullVersion;
        postData.isError = logType.ToString();

        // The social-network user id is attached only when save data exists and the id is
        // non-null.
        if (DataPersister.instance != null && DataPersister.instance._data != null)
        {
            var fbUserId = DataPersister.instance._FacebookUserId;
            if (fbUserId != null)
            {
                postData.snId = fbUserId;
            }
        }
        StartCoroutine(UploadLogDumpCor(postData.CreateUploadBytes(), logType));
    }

    /// <summary>
    /// Single attempt with no retry; the outcome is only logged.
    /// </summary>
    IEnumerator UploadLogDumpCor(byte[] bytes, LogDumpType logDumpType)
    {
        var post = new WWW(LOG_DUMP_URL, bytes);
        yield return post;
        if (post.error == null)
        {
            FC.Debug.Log("log upload successful: " + post.text);
        }
        else
        {
            FC.Debug.Log("log upload failed: " + post.error);
        }
    }

    /// <summary>
    /// Public entry point; cb runs only after a successful registration and the save that follows
    /// it.
    /// </summary>
    public void RegisterGuid(Action cb = null)  // kinda hacky since I added ways to upload an existing guid. this was supposed to be for first save only
    {
        StartCoroutine(RegisterGuidCor(cb));
    }

    /// <summary>
    /// Registers the current guid for this device, after waiting for loaded data, a guid and a
    /// fully loaded Brain. A reply of exactly "0" unlocks the API, forces a save and runs the
    /// callback. Any other reply, an empty reply or a transport error retries without limit after
    /// retries × 5–10 s. The first retry is therefore immediate, and the third waits 10–20 s.
    /// </summary>
    private IEnumerator RegisterGuidCor(Action cb = null, int retries = 0)
    {
        while (DataPersister.instance == null ||
            !DataPersister.instance._loadedData || string.IsNullOrEmpty(DataPersister.instance._data.guid) ||
            Brain.instance == null || !Brain.FullyLoaded)
        {
            yield return 1;
        }

        var pd = new PostData();
        FC.Debug.Log("RegisterGuidCor");

        var errorMsg = string.Empty;
        var success = false;

        var www = new FCWWW();
        var post = new FCWWW.FCWWWResult();
        yield return StartCoroutine(www.Post(post, REGISTER_GUID_URL, pd.HashMessageAndGetForm()));

        if (!string.IsNullOrEmpty(post.error))
        {
            errorMsg = post.error;
        }
        else if (string.IsNullOrEmpty(post.www.text))
        {
            errorMsg = "empty result";
        }
        else if (post.www.text != "0") // successful register gets 0
        {
            errorMsg = "non-zero result (" + post.www.text + ")";
        }
        else
        {
            FC.Debug.Log("ShowDeviceGuidConflictScreen: RegisterGuidCor complete. no longer _apiLocked!");
            success = true;
            // The unlock comes before the save below, so that save is not held back by the lock
            // set by ShowDeviceGuidConflictScreen.
            _apiLocked = false;

            PromoManager.ResetSaveTimer();
            DataPersister.instance.SaveData(true, true, true); 

            if (cb != null)
            {
                cb();
            }
        }

        if (!success)
        {
            errorMsg = errorMsg + ", " + TUNING_DATA_URL + ", " + pd.ToString();
            FC.Debug.Log("RegisterGuid error from " + TUNING_DATA_URL + " : " + errorMsg);
            yield return new WaitForSeconds(retries * UnityEngine.Random.Range(5f, 10f));
            StartCoroutine(RegisterGuidCor(cb, retries+1));
        }
    }

    public void ChangeVariant(string variant)
    {
        StartCoroutine(ChangeVariantCor(variant));
    }

    /// <summary>
    /// Asks the server to move this device to another tuning variant, in a single attempt. Only a
    /// reply of exactly "0" resets the promo save timer and forces a save. Empty or other replies
    /// are ignored silently, and transport errors are only logged.
    /// </summary>
    IEnumerator ChangeVariantCor(string variant)
    {
        var pd = new PostData(true);
        pd.deviceId = HelperMethods.DeviceId;
        pd.giftGuid = variant;

        FC.Debug.Log("ChangeVariant: " + variant);
        var post = new WWW(TUNING_EXP_VARIANT, pd.HashMessageAndGetForm());
        yield return post;

        if (post.error.IsEmpty())
        {
            if (!string.IsNullOrEmpty(post.text))
            {
                if (post.text == "0")
                {
                    FC.Debug.Log("ChangeVariantCor - success!");
                    PromoManager.ResetSaveTimer();
                    DataPersister.instance.SaveData(true, true, true);
                }
            }
        }
        else
        {
            FC.Debug.LogError("ChangeVariantCor Error: " + post.error);
        }
    }

    /// <summary>
    /// The list is serialized once with JsonFx, so every retry sends the same JSON.
    /// </summary>
    public void SaveFriendInvites(List<object> toList)
    {
        var json = JsonFx.Json.JsonWriter.Serialize(toList);
        StartCoroutine(SaveFriendInvitesCor(json, 0));
    }

    /// <summary>
    /// Waits for Brain and a guid, then posts the invite list with the social user id. Only a reply
    /// of exactly "0" counts as success. Failures retry every 30 s up to 5 times, so there are at
    /// most six attempts in all.
    /// </summary>
    IEnumerator SaveFriendInvitesCor(string jsonList, int retries)
    {
        while (!Brain.FullyLoaded || string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return 1;
        }

        if (Time.time < 1f)
        {
            yield return 1; // stagger this so other requests don't time out.
        }

        var pd = new PostData();
        pd.snId = DataPersister.instance._FacebookUserId;
        pd.json = jsonList;
        
        FC.Debug.Log("SaveFriendInvitesCor");

        var post = new WWW(FRIEND_INVITE_SAVE_URL, pd.HashMessageAndGetForm());
        yield return post;

        var success = false;
        var errorMsg = string.Empty;

        if (!post.error.IsEmpty())
        {
            errorMsg = post.error;
        }
        else if (post.text.IsEmpty())
        {
            errorMsg = "post.text is empty";
        }
        else if (post.text == "0")
        {
            success = true;
        }
        else
        {
            errorMsg = "non-zero return: " + post.text;
        }

        if (success)
        {
            FC.Debug.Log("SaveFriendInvitesCor: success");
        }
        else
        {
            FC.Debug.Log(string.Format("SaveFriendInvitesCor: failed. error({0}) retries({1})", errorMsg, retries));
            if (retries < 5)
            {
                yield return new WaitForSeconds(30f);
                StartCoroutine(SaveFriendInvitesCor(jsonList, retries + 1));
            }
        }
    }

    public void GetFriendInviteCount(Action<int> cb)
    {
        // not supported yet
    }

    /// <summary>
    /// Fetches the friend invite count. Without loaded data or a guid it resets
    /// _nextFriendInviteTime and stops without retrying. A reply of "-1", an empty reply, a parse
    /// failure, or a hash or device mismatch is a failure. The retry waits 30–60 s and is started
    /// from the CheckConnection callback whatever its result, so it only happens if CheckConnection
    /// actually starts a check rather than being inside its 4-second window.
    /// </summary>
    IEnumerator GetFriendInviteCountCor(Action<int> cb)
    {
        if (!DataPersister.instance._loadedData || string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            _nextFriendInviteTime = 0f;
            yield break;
        }

        if (Time.time < 1f)
        {
            yield return 1; // stagger this so other requests don't time out.
        }

        var pd = new PostData();
        FC.Debug.Log("GetFriendInviteCount");

        var post = new WWW(FRIEND_COUNT_URL, pd.HashMessageAndGetForm());
        yield return post;

        var success = false;
        var errorMsg = string.Empty;

        if (post.error == null && post.text != null && post.text != string.Empty && post.text != "-1")
        {
            var friendCount = HelperMethods.ParseJson<FriendCount>(post.text);

            if (friendCount != null)
            {
                if (friendCount.ValidateMessage() && friendCount.deviceId == HelperMethods.DeviceId)
                {
                    FC.Debug.Log("GetFriendInviteCount: got friend count: " + friendCount.cnt);
                    success = true;
                    cb(friendCount.cnt);
                }
                else
                {
                    errorMsg = "GetFriendInviteCount: failed validating message";
                }   
            }
            else
            {
                errorMsg = "GetFriendInviteCount: json failed parsing";
            }
        }
        else
        {
            errorMsg = post.error + ", "+ FRIEND_COUNT_URL + ", " + pd.ToString();
        }

        if (!success)
        {
            FC.Debug.Log("GetFriendInviteCount error from " + FRIEND_COUNT_URL + " : " + errorMsg);
            yield return new WaitForSeconds(UnityEngine.Random.Range(30f, 60f));
            CheckConnection(delegate(bool connected) { StartCoroutine(GetFriendInviteCountCor(cb)); });
        }
    }

    /// <summary>
    /// Builds a GET link rather than sending a request. FriendRequest.SetHash computes the hash
    /// from the raw guid and type. The guid is then Base64-encoded in the query, while hash and
    /// type go in as they are. Save data with a guid must already be loaded.
    /// </summary>
    public string GetFriendInviteUrl(int friendRequestType)
    {
        var fr = new FriendRequest();
        fr.senderGuid = DataPersister.instance._data.guid;
        fr.friendRequestType = friendRequestType;
        fr.SetHash();

        string get = string.Format( "{0}?senderGuid={1}&hash={2}&type={3}&gameId={4}",
            FRIEND_INVITE_URL,
            fr.senderGuid.Base64Encode(),
            fr.hash,
            friendRequestType, "twd");

        return get;
    }

    /// <summary>
    /// While locked, the save is dropped outright, not queued.
    /// </summary>
    public void Save(string json, int randomId, string checkSum, bool getTuningData)
    {
        if (_apiLocked)
        {
            return;
        }
        StartCoroutine(SaveCor(json, randomId, checkSum, getTuningData));
    }

    /// <summary>
    /// Sends one save and applies everything that comes back with it. A save already in flight, or
    /// a pending newest-save fetch, stops it early. In that case only a wish for tuning data or
    /// promotions is remembered for the in-flight save. The reply may carry a new guid or an
    /// existing save, tuning, dynamic tuning, promotions, piggy bank data, tournaments, gifts,
    /// spins and quests. Failures bump the local version number, and SaveCor retries only while
    /// tuning data has not been downloaded.
    /// </summary>
    private IEnumerator SaveCor(string json, int randomId, string checkSum, bool getTuningData)
    {
        var getPromos = PromoManager.ShouldGetPromosWithSave();
        // _getNewestSave also blocks the save when _saving is false. In that case nothing is
        // remembered and the request is simply lost.
        if (_saving || UiManager.instance != null && UiManager.instance._getNewestSave)
        {
            FC.Debug.Log(Time.frameCount + ": RemoteSaves.SaveCor: not saving because _saving=" + _saving + " or _getNewestSave=" + UiManager.instance._getNewestSave +
                ". getTuningData=" + getTuningData +", getPromos="+getPromos);
            // A duplicate request that wants neither tuning data nor promotions is discarded,
            // since the in-flight save carries the same kind of data.
            if (_saving)
            {
                if (getTuningData || getPromos)
                {
                    _retrySave = true;
                    if (getTuningData)
                        _needsTuningData = true;
                    if (getPromos)
                        _needsPromos = true;
                }
            }
            yield break;
        }

        _saving = true;

        // Gifts are requested only once _nextGiftCheckTime has passed.
        var getGifts = Time.time >= _nextGiftCheckTime;

        FC.Debug.Log("RemoteSaves.SaveCor: saving. "+_server+", " + SAVE_HOST+" getTuning=" + getTuningData + " getPromos=" +getPromos);

        // create a bytes package, it will have:
        // 1 byte: version of save
        // x bytes: guid hash
        // 1 bytes: get tuning or not
        // 1 bytes: get promotions or not
        // x bytes: the json data
        var byteSize = Encoding.UTF8.GetByteCount(json);
        // Together with the 12 below, this accounts for everything except the JSON: 1 version
        // byte, 12 checksum bytes and 8 flag bytes, 21 bytes in all.
        var numExtraBytes = 9; // all the 1 byte flags

        var themeSpinsLn = 0;
        // Theme-spin ids are sent only when server spins are enabled. Each character is cast to
        // one byte, and the length goes into one byte, so an id is limited to 255 characters.
        var getThemeSpinsId = ServerSpinsManager.RequestedThemeSpins();
        
        if (!GameSettings.instance._useServerSpins)
        {
            getThemeSpinsId = null;
        }

        if (getThemeSpinsId != null)
        {
            themeSpinsLn = getThemeSpinsId.Length;
            numExtraBytes += 1 + themeSpinsLn;
        }

        // Worked size: a 100-byte JSON with no spin id gives 100 + 12 + 9 = 121 bytes, and the
        // JSON fills indices 21–120. With a 5-character spin id, 6 more bytes are added and the
        // JSON starts at index 27.
        var bytes = new byte[byteSize + 12 + numExtraBytes];

        // pack the save version (AppVersion._VersionNumber) in the first byte
        bytes[0] = (byte)AppVersion._VersionNumber;

        //pack the guid hash in the following 12 bytes
        Encoding.UTF8.GetBytes(checkSum, 0, 12, bytes, 1);

        // now pack flags
        var byteIdx = 12;
        // byteIdx starts at 12, the last checksum index written from the first 12 characters of
        // checkSum, and every write pre-increments it. Flags therefore run from index 13: tuning,
        // promotions, piggy bank, first save, tournaments, gifts, then the spin block and the
        // quest flag.
        bytes[++byteIdx] = getTuningData ? (byte)1 : (byte)0;                                                       // flag: want tuning data?
        // Promotions flag: 0 means none wanted, 1 normal, 2 test mode.
        bytes[++byteIdx] = getPromos ? (PromoManager._testMode ? (byte)2 : (byte)1) : (byte)0; // flag: want promotions?

        // Before Brain creates the piggy bank model, the flag falls back to the plain game
        // setting, so piggy bank data can still be requested on early saves.
        if (Brain.instance._piggyBankModel != null)
        {
            bytes[++byteIdx] = Brain.instance._piggyBankModel.ShouldGetTuningData() ? (byte)1 : (byte)0;                // flag: want piggy bank data?
        }
        else
        {
            // Brain hasn't loaded so PiggyBank model doesn't exist yet, but we may still want to fetch PiggyBank data if the spinning
            //  starts or we hit Main Lobby and all required conditions previously failed
            bytes[++byteIdx] = GameSettings.instance._usePiggyBank ? (byte)1 : (byte)0;
        }
        bytes[++byteIdx] = _firstSave ? (byte)1 : (byte)0;
        bytes[++byteIdx] = _getTournaments ? (byte)1 : (byte)0;
        bytes[++byteIdx] = getGifts ? (byte)1 : (byte)0;
        // Spin block: a presence byte of 1, a length byte, then one byte per character. Without a
        // spin id there is only a presence byte of 0.
        if (getThemeSpinsId != null)
        {
            bytes[++byteIdx] = 1; /* do we have the info? */
            bytes[++byteIdx] = (byte)themeSpinsLn; /* info size */
            for (var idx = 0; idx < themeSpinsLn; ++idx)
                bytes[++byteIdx]= (byte)getThemeSpinsId[idx]; /* info */
        }
        else
        {
            bytes[++byteIdx] = 0; /* do we have the info? */
        }

        // The quest flag is the last header byte. The JSON is then written at the next index, 21 +
        // 1 + the spin id length when a spin id is present, or 21 otherwise.
        var needQuests = QuestManager.ShouldGetQuestsWithSave();
        bytes[++byteIdx] = (byte)(needQuests ? 1 : 0);

        //pack the data
        // ReSharper disable once PossibleNullReferenceException
        Encoding.UTF8.GetBytes(json, 0, json.Length, bytes, ++byteIdx);

        //finally post it to the server
        var post = new WWW(SAVE_PUT_URL, bytes);

        // Polls the request frame by frame. Every 600th frame it logs progress and checks for an
        // error, about every 10 s at 60 fps, so an error can end the wait early but is noticed
        // with a delay.
        var startTime = Time.time;
        var dlTime = 0f;
        yield return 1;
        var postError = false;
        while (!post.isDone && !postError)
        {
            yield return 1;
            if (Time.frameCount % 600 == 0)
            {
                try
                {
                    dlTime = Time.time - startTime;
                    FC.Debug.Log("RemoteSaves.SaveCor: waiting on response... dlSecs=" + dlTime.ToString("N2") + " %=" + post.progress.ToString("N2") + " error=" + post.error);
                    postError = post.error.IsNotEmpty();
                }
                catch (Exception pex)
                {
                    FC.Debug.Log(pex.ToString());
                }
            } 
        }

        dlTime = Time.time - startTime;
        FC.Debug.Log("RemoteSaves.SaveCor: done. responseKb=" + (post.bytesDownloaded / 1024).ToString("N0") + " dlSecs=" + dlTime.ToString("N2"));

        // Brain must be fully loaded before the reply is applied, because the handlers below touch
        // Brain, UI and managers. _saving stays true during this wait, so other saves keep being
        // refused.
        while(Brain._fullyLoaded == false)
        {
            yield return null;
        }

        _saving = false;

        // If a newest-save fetch started meanwhile, the whole reply is discarded and no retry is
        // made.
        if (UiManager.instance._getNewestSave)
        {
            yield break;
        }
        
        // ReSharper disable once RedundantAssignment
        string errorMsg = null;
        bool checkConx = false;
        // Only transport errors, decryption failures and empty replies trigger a connection check.
        if (!string.IsNullOrEmpty(post.error))
        {
            errorMsg = post.error;
            checkConx = true;
        }
        else if (post.text.IsNotEmpty())
        {
            // A mismatch ends the save without error handling or retry. _saving is already false,
            // but Save refuses new calls while the API is locked.
            if (post.text == RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR)
            {
                FC.Debug.Log("SaveCor: Save fail. GUID is currently registered to another device!");
                ShowDeviceGuidConflictScreen();
                yield break;
            }

            if (post.text == "-3")
            {
                errorMsg = "Save fail. empty save.";
                FC.Debug.LogError("SaveCor: " + errorMsg);
            }
            else
            {
                // Any reply other than "-101" and "-3" is treated as an encrypted SaveResponse.
                var saveResponse = EncryptedMessage.DecryptMessageV2<SaveResponse>(post.text, utf8: false);
                if (saveResponse != null)
                {
                    if (saveResponse.deviceId == HelperMethods.DeviceId)
                    {
                        // -2 (a newer save on the server) sets no errorMsg, so the payloads below
                        // are still applied. The local version is not updated, _apiLocked is not
                        // cleared and _firstSave stays set.
                        if (saveResponse.saveVersion == -2)
                        {
                            FC.Debug.Log("SaveCor: Save fail. server has newer saved game. (-2)");
                        }
                        else if (saveResponse.saveVersion < 0)
                        {
                            errorMsg = "Save fail. version number is less than 0 ("+saveResponse.saveVersion+"), which should not happen.";
                            FC.Debug.LogError("SaveCor: " + errorMsg);
                        }

                        else
                        {
                            // A valid version adopts the server's save version and releases a
                            // device/guid lock.
                            _apiLocked = false;
                            DataPersister.instance._data.versionNumber = saveResponse.saveVersion;
                        }

                        if (errorMsg == null)
                        {
                            var newAccount = false;
                            var newSaveJson = false;
                            var closeTuningDataDialog = false;
                            // gr is present only when the server resolved the account. A non-empty
                            // pdJson is an existing save to offer and load. Otherwise it is a new
                            // guid to adopt.
                            if (saveResponse.gr != null)
                            {
                                if (saveResponse.gr.pdJson.IsNotEmpty())
                                {
                                    UiManager.instance.GotExistingGuidSoShowDialogAndLoadExistingSave(saveResponse.gr.guid, false, saveResponse.gr.pdJson, randomId);
                                    newSaveJson = true;
                                }
                                else
                                {
                                    newAccount = true;
                                    DataPersister.instance._data.guid = saveResponse.gr.guid;
                                    HelperMethods.LaunchedGameAndGuidHasBeenSet(DataPersister.instance._data.guid);
                                }
                            }
                            else
                            {
                                // A reply without gr marks the first-save-with-guid and tournament
                                // requests as done, and defers the next gift request by 10 minutes
                                // if this save asked for gifts.
                                _firstSaveWithGuid = false;
                                _getTournaments = false;
                                if (getGifts)
                                    _nextGiftCheckTime = Time.time + 10f * 60f; // only check for gifts every x mins
                            }

                            var gotTuningData = false;
                            // Tuning data also closes the downloading dialog further below and
                            // clears _needsTuningData.
                            if (saveResponse.t != null)
                            {
                                _needsTuningData = false;
                                gotTuningData = true;
                                closeTuningDataDialog = true;

                                // Starting coins apply only to a brand-new account, and only when
                                // the tuned amount is positive. The credit balance is reset first
                                // so the tuned amount replaces the default rather than adding to
                                // it.
                                if (newAccount && saveResponse.t._sc > 0)
                                {
                                    FC.Debug.LogWarning("setting starting coins to " + saveResponse.t._sc);
                                    DataPersister.instance._data.numCoins = saveResponse.t._sc;
                                    CreditBalance.instanceTotalCredits.Reset();
                                    CreditBalance.instanceTotalCredits.AddCredits((double)DataPersister.instance._data.numCoins, true, false, CreditBalanceModel.Giver.SlotMachineWin);
                                    TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.game_start)
                                        {
                                            coin_source = (ulong)DataPersister.instance._data.numCoins
                                        }
                                    );
                                }

                                // Before the manager instance exists, the data is parked in its
                                // static field instead.
                                if (TuningDataManager.instance != null)
                                {
                                    TuningDataManager.instance.GotTuningData(saveResponse.t);
                                }
                                else
                                {
                                    TuningDataManager._data = saveResponse.t;
                                }
                            }

                            var gotDt = false;
                            if (saveResponse.dt != null)
                            {
                                gotDt = true;
                                if (DynamicTuningManager.instance != null)
                                {
                                    DynamicTuningManager.instance.GotTuningData(saveResponse.dt);
                                }
                                else
                                {
                                    DynamicTuningManager._tuning = saveResponse.dt;
                                }
                            }

                            // Promotions received while the system is disabled reset its state.
                            // Then, if it is enabled, the promotions are applied; otherwise it is
                            // told there are none.
                            var numPromos = saveResponse.p == null ? 0 : saveResponse.p.Length;
                            if (!PromoManager.IsEnabled() && numPromos > 0)
                            {
                                PromoManager.ResetState();
                            }
                            if (PromoManager.IsEnabled())
                            {
                                if (numPromos > 0)
                                {
                                    _needsPromos = false;
                                    PromoManager.GotPromos(saveResponse.p);
                                }
                                else
                                    PromoManager.GotNoPromos();
                            }
                            else
                                PromoManager.GotNoPromos();

                            if (saveResponse.b != null)
                            {
                                if (Brain.instance._piggyBankModel != null)  // Brain instance may not have been created yet!
                                    Brain.instance._piggyBankModel.GotTuningData(saveResponse.b);
                                else
                                    PiggyBankModel._currentLevelInfo = saveResponse.b;
                            }

                            // The end-date map is rebuilt from this list. Dictionary.Add throws if
                            // one reply holds the same key twice.
                            if (saveResponse.tl != null && saveResponse.tl.Length > 0)
                            {
                                var tom = saveResponse.tl;
                                _tournamentKeyToEndDate.Clear();
                                for (int i = 0, iMax = tom.Length; i < iMax; i++)
                                {
                                    tom[i].SetupData();
                                    _tournamentKeyToEndDate.Add(tom[i].key, tom[i].endTime);

                                }
                                TournamentDataManager.instance.GotTournaments(saveResponse.tl);
                            }

                            if (saveResponse.gi != null)
                            {
                                FreeGiftManager.instance.GiftsReceived(saveResponse.gi);
                            }

                            if (saveResponse.s != null)
                            {
                                ServerSpinsManager.SpinsReceived(saveResponse.s);
                            }

                            if (saveResponse.ql != null)
                            {
                                QuestManager.instance.GotQuestData(saveResponse.ql);
                            }
                            
                            // Only a non-negative version clears _firstSave and stamps the update
                            // dates. The save-data date uses server time, and only when server
                            // time is known; the log date uses device UTC.
                            if (saveResponse.saveVersion >= 0)
                            {
                                _firstSave = false;
                                if (ServerTimeManager.instance._hasServerTime)
                                {
                                    DataPersister.instance._data.updateDate = ServerTimeManager.instance.GetServerTimeUtcNow(false);
                                }
                                DataPersister.instance._log.updateDate = DateTime.UtcNow;
                            }


                            if (closeTuningDataDialog)
                            {
                                var dlError = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingTuningData);
                                if (dlError != null)
                                {
                                    dlError.HideImmediately();
                                }
                            }

                            UiManager.instance.HideBackToLobbyLoading("CloudSync");

                            FC.Debug.Log("SaveCor: Save success." +
                                " newSaveVersion(" + saveResponse.saveVersion + ")" +
                                " numPromos(" + numPromos.ToString("N0") + ")" + 
                                " gotDynTuning(" + gotDt + ")"+
                                " gotTuningData(" + gotTuningData + ")"+
                                " newGuid(" + newAccount + ")"+
                                " newPdJson(" + newSaveJson + ")");
                        }

                        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.client_perf)
                        {
                            sub1 = TrackingEventSub1.download_time,
                            sub6 = "Save",
                            val = dlTime,
                            cnt = 1d
                        });

                        // A second save runs only if a request was dropped during this one, and
                        // only if quests, promotions or tuning data are still missing. Without
                        // pending tuning data it waits 10 s first.
                        if (_retrySave)
                        {
                            if (needQuests || _needsPromos || _needsTuningData)
                            {
                                FC.Debug.Log("SaveCor: saving again! needsQuests= " + needQuests + ", needsPromos=" + _needsPromos + ", _needsTuningData=" + _needsTuningData);
                                if (!_needsTuningData)
                                {
                                    yield return new WaitForSeconds(10f);
                                }
                                DataPersister.instance.SaveToServer(true, true, _needsTuningData, null);
                            }
                        }
                    }
                    else
                    {
                        // A foreign device id is an error but does not trigger a connection check.
                        errorMsg = "SaveCor: device ids did not match: " + saveResponse.deviceId + " vs " + HelperMethods.DeviceId;
                    }
                }
                else
                {
                    // Decryption failure is treated like a transport problem and triggers a
                    // connection check.
                    errorMsg = "SaveCor: decryption failed";
                    checkConx = true;
                }
            }
        }
        else
        {
            errorMsg = "unknown error";
            checkConx = true;
        }

        // Failure handling: the local version number is raised by one. If this save asked for
        // tuning data, the tuning check timer is reset. The error is tracked with the download
        // time.
        if (errorMsg.IsNotEmpty())
        {
            FC.Debug.Log("error saving game to " + SAVE_PUT_URL + " : " + errorMsg);
            DataPersister.instance._data.versionNumber += 1;
            if (getTuningData)
            {
                TuningDataManager.ResetCheckTime();
            }
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.client_perf)
            {
                sub1 = TrackingEventSub1.download_time,
                sub6 = "Save",
                val = dlTime,
                cnt = 1d,
                txt_val = errorMsg
            });
            if(checkConx)
            {
                CheckConnection();
            }
            // only re-try save if we don't have tuning data yet, otherwise abandon the effort
            if (!TuningDataManager.instance._tuningDataDownloaded)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(3, 6));
                StartCoroutine(SaveCor(json, randomId, checkSum, getTuningData));
            }
        }
    }

    public void RegisterSocialNetworkId(string snId, SocialNetworkType snType, Action<RegisterSocialNetworkResponse> cb)
    {
        StartCoroutine(RegisterSocialNetworkIdCor(snId, snType, cb));
    }

    /// <summary>
    /// Ready once Brain is fully loaded and save data has a non-empty guid.
    /// </summary>
    private bool FullyLoadedForRegisterSocialNetworkIdCor()
    {
        return Brain.FullyLoaded && DataPersister.instance._data.guid.IsNotEmpty();
    }

    /// <summary>
    /// Registers a social-network id against the current guid. A valid reply with no data, or with
    /// the same guid, means RegisteredGuid. A different guid replaces the local one, is tracked,
    /// and triggers loading of the existing save. Errors retry every 3–6 s with no limit and run a
    /// connection check.
    /// </summary>
    IEnumerator RegisterSocialNetworkIdCor(string snId, SocialNetworkType snType, Action<RegisterSocialNetworkResponse> cb)
    {
        if (!FullyLoadedForRegisterSocialNetworkIdCor())
        {
            FC.Debug.Log(string.Format("RemoteSaves: tried to register social network id ({0}), but looks like brain is not fully loaded, so delaying", snId));
            while (!FullyLoadedForRegisterSocialNetworkIdCor())
            {
                yield return null;
            }

        }

        FC.Debug.Log("RemoteSaves: registering social network id: " + snId);

        var pd = new PostData();
        pd.snId = snId;
        pd.snType = (int)snType;

        var post = new WWW(REGISTER_SN_URL, pd.HashMessageAndGetForm());

        var startTime = Time.time;
        yield return post;
        var dlTime = Time.time - startTime;

        var rv = RegisterSocialNetworkResponse.Error;
        var error = string.Empty;

        // Download time is tracked for every reply without a transport error, even ones rejected
        // below.
        if (string.IsNullOrEmpty(post.error))
        {
            var tEvent = new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.client_perf)
                {
                    sub1 = TrackingEventSub1.download_time,
                    sub4 = "appServer",
                    sub5 = Application.internetReachability.ToString(),
                    sub6 = "Register-Social-Network",
                    val = dlTime,
                    cnt = 1d
                };
            TrackingEngine.UploadEvent(tEvent, true);
            if (string.IsNullOrEmpty(post.text))
            {
                error = "RegisterSocialNetworkIdCor null post text";
                rv = RegisterSocialNetworkResponse.Error;
            }
            else
            {
                var guidResponse = HelperMethods.ParseJson<GuidResponse>(post.text);
                if (guidResponse == null)
                {
                    error = "RegisterSocialNetworkIdCor could not parse guid response json";
                    rv = RegisterSocialNetworkResponse.Error;
                }
                else if (!guidResponse.ValidateMessage())
                {
                    error = "RegisterSocialNetworkIdCor guid response failed hash check. " + post.text;
                    rv = RegisterSocialNetworkResponse.Error;
                }
                else if (string.IsNullOrEmpty(guidResponse.deviceId))
                {
                    error = "RegisterSocialNetworkIdCor error response";
                    rv = RegisterSocialNetworkResponse.Error;
                }
                else if (!guidResponse.hasData)
                {
                    rv = RegisterSocialNetworkResponse.RegisteredGuid;
                    FC.Debug.Log("RegisterSocialNetworkIdCor new social network registered for this guid");
                }
                else
                {
                    if (DataPersister.instance._data.guid == guidResponse.guid)
                    {
                        rv = RegisterSocialNetworkResponse.RegisteredGuid;
                        FC.Debug.Log("RegisterSocialNetworkIdCor guid was the same.");
                    }
                    else
                    {
                        FC.Debug.Log("RegisterSocialNetworkIdCor changed guid to " + guidResponse.guid);
                        var oldGuid = DataPersister.instance._data.guid;
                        DataPersister.instance._data.guid = guidResponse.guid;
                        rv = RegisterSocialNetworkResponse.FoundExistingGuid;

                        var changedGuidEvent =
                            new TrackingEvent(
                                TrackingEventCategory.debug, TrackingEventType.info)
                                {
                                    sub1 = TrackingEventSub1.changed_guid,
                                    sub6 = "Register-Social-Network",
                                    txt_val = oldGuid
                                };
                        TrackingEngine.UploadEvent(changedGuidEvent);

                        // The request's rid is reused as the random id for loading the existing
                        // save.
                        UiManager.instance.GotExistingGuidSoShowDialogAndLoadExistingSave(guidResponse.guid, false, guidResponse.pdJson, pd.rid);
                    }
                }
            }
        }
        else
        {
            error = post.error;
            rv = RegisterSocialNetworkResponse.Error;
        }

        // The retry is scheduled before cb runs, and cb still receives Error for this attempt. A
        // caller can therefore see Error several times before a later success.
        if (rv == RegisterSocialNetworkResponse.Error)
        {
            FC.Debug.Log("RegisterSocialNetworkIdCor " + REGISTER_SN_URL + " : " + error);
            FC.Debug.Log(pd.ToString());
            var tEvent = new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.warning)
            {
                sub1 = TrackingEventSub1.error,
                sub6 = "Register-Social-Network",
                txt_val = error,
                val = dlTime,
                cnt = 1d
            };
            TrackingEngine.UploadEvent(tEvent, true);

            yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 6f));
            StartCoroutine(RegisterSocialNetworkIdCor(snId, snType, cb));
            CheckConnection();
        }

        if (cb != null)
        {
            cb(rv);
        }
    }

    /// <summary>
    /// Waits 5 s, then calls CheckConnection, which may still decline if its 4-second window has
    /// not passed.
    /// </summary>
    IEnumerator RetryConnectionAfterWait()
    {
        yield return new WaitForSeconds(5f);
        CheckConnection();
    }

    /// <summary>
    /// Starts at most one check per 4 seconds; a call inside that window starts nothing and never
    /// invokes cb. The next check after a failure first moves to the next content host.
    /// </summary>
    public void CheckConnection(Action<bool> cb = null)
    {
        if (DateTime.UtcNow >= _nextRetry)
        {
            // Rotates only when the last counted check failed and a previous check has set
            // _nextRetry.
            if (!_connected && _nextRetry.IsSet())
            {
                _currentS3Server++;
                _s3Server = (S3ServerType)(_currentS3Server % 3);

                FC.Debug.Log("CheckConnection: switched s3 server to: " + VERSION_HOST);
            }

            _nextRetry = DateTime.UtcNow.AddSeconds(4);
            StartCoroutine(CheckConnectionCor(cb));
        }
    }

    /// <summary>
    /// Waits for Brain to be fully loaded, then downloads the version file. The reply must be
    /// non-empty, at most 8 characters, and split into exactly two integers. The values are only
    /// validated; CheckVersion works from tuning data. On success it marks the game connected and
    /// hides the no-internet dialog. On failure it reports the error and, if no newer success
    /// exists, shows that dialog.
    /// </summary>
    private IEnumerator CheckConnectionCor(Action<bool> cb)
    {
        FC.Debug.Log("########################## checking connection: " + VERSION_URL);
        while (!Brain._fullyLoaded)
        {
            yield return 1;
        }

        var request = new WWW(VERSION_URL);
        var startTime = DateTime.UtcNow;
        while (!request.isDone)
        {
            // Both conditions hold only on every 60th frame, and only with download debug logs
            // enabled.
            if (Time.frameCount % 30 == 0 && DownloadManager._debugLogs && Time.frameCount % 60 == 0)
            {

                FC.Debug.Log(Time.frameCount + ": checking conx...");
            }
            yield return 1;
        }

        var success = false;
        var myError = string.Empty;

        if (request.error != null)
        {
            myError = request.error;
        }
        else if (string.IsNullOrEmpty(request.text))
        {
            myError = "request.text is empty";
        }
        else if (request.text.Length > 8)
        {
            // guard against accidental 404 for S3
            myError = "request.text is more than 8 characters: " + request.text;
        }
        else
        {
            _newVersionText = request.text;

            // Example: "120,118" splits into two parsable entries and passes. "120" and
            // "120,118,7" fail. Empty entries are dropped, so "120,,118" also passes.
            var vers = _newVersionText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (vers.Length != 2)
            {
                myError = "parsed version file has less than 2 entries: " + _newVersionText;
            }
            else
            {
                int v;
                if (!int.TryParse(vers[0], out v))
                {
                    myError = "Could not parse required version. fullText(" + _newVersionText + ") requiredVersionText(" + vers[0] + ")"; ;
                }
                else if (!int.TryParse(vers[1], out v))
                {
                    myError = "Could not parse optional version. fullText(" + _newVersionText + ") optionalVersionText(" + vers[1] + ")"; ;
                }
                else
                {
                    success = true;
                    if (DownloadManager._debugLogs)
                    {
                        FC.Debug.Log("checking conx success! " + request.text);
                    }
                }
            }
        }

        if (success)
        {
            // Only about 2% of successful checks upload timing, which keeps tracking volume low.
            if (UnityEngine.Random.value <= 0.02f)
            {
                var connectTime = DateTime.UtcNow.Subtract(startTime).TotalSeconds;
                TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.client_perf)
                {
                    sub1 = TrackingEventSub1.download_time,
                    sub4 = _s3Server.ToString(),
                    sub5 = Application.internetReachability.ToString(),
                    sub6 = "version.txt",
                    val = connectTime,
                    cnt = 1d
                });
            }
            _lastSuccessTime = DateTime.UtcNow;
            _connected = true;

            // turn off "disconnect" error message, no longer disconnected
            DownloadingAndErrorDialog errorDialog = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.NoInternet);
            if (errorDialog != null)
            {
                errorDialog.HideImmediately();
            }
        }
        else
        {
            // Every failed check is reported as a user error, which also logs it as an error.
            instance.UploadUserError("downloading_version", myError);
            FC.Debug.Log(VERSION_URL + " => " + myError);
            // Example: a check started before the last recorded success and then failed changes
            // nothing. _nextRetry is reset only in this branch, which lets the next
            // CheckConnection start immediately and rotate the host.
            if (startTime > _lastSuccessTime)
            {
                _nextRetry = DateTime.UtcNow;
                _connected = false;

                Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.NoInternet, myError, null, null, null, null, false, false);
            }
        }

        if (cb != null)
        {
            cb(success);
        }
    }

    /// <summary>
    /// Compares tuned required (_uf) and optional (_uo) versions with the running version. It hides
    /// any update dialog when neither applies, and does nothing before the UI exists.
    /// </summary>
    public void CheckVersion()
    {
        if (UiManager.instance == null)
        {
            return;
        }

        var dialogShowing = false;
        if (DataPersister.instance._loadedData && TuningDataManager._data != null)
        {
            var tuning = TuningDataManager._data;
            if (_forceUpdate)
            {
                tuning._uf = AppVersion._VersionNumber + 1;
            }

            // Example: running version 150 with _uf 151 shows the required-update dialog
            // regardless of the optional value.
            if (tuning._uf > AppVersion._VersionNumber)
            {
                FC.Debug.Log("CheckVersion: new required version! " + tuning._uf + " > " + AppVersion._VersionNumber);
                dialogShowing = true;
                UiManager.instance.ShowNewVersionAvailableDialog();
            }
            else if (tuning._uo > AppVersion._VersionNumber && tuning._uo > DataPersister.instance._log.nextOptionalVersionForDialog)
            {
                FC.Debug.Log("CheckVersion: new optional version! " + tuning._uo + " > " + AppVersion._VersionNumber);
                dialogShowing = true;
                UiManager.instance.ShowNewVersionAvailableDialog(false);
            }
        }

        // Also runs when data or tuning is not loaded yet, which clears a stale dialog.
        if (!dialogShowing && UpdateDialog.instance != null)
        {
            UpdateDialog.instance.ForceHide();
            UpdateDialog.instance = null;
        }
    }

    /// <summary>
    /// Restarts the upload from scratch, stopping any previous run held in the handle.
    /// </summary>
    public void UploadUserTrackingData()
    {
        if (_uploadUserTrackingData != null)
        {
            StopCoroutine(_uploadUserTrackingData);
        }
        _uploadUserTrackingData = StartCoroutine(UploadUserTrackingDataCor());
    }

    /// <summary>
    /// Waits for Brain, a guid and downloaded tuning data, then 20 s more. It then refreshes and
    /// serializes the tracking data at send time, so later changes are included. Only a reply of
    /// exactly "0" succeeds; anything else retries after 30–60 s with no limit.
    /// </summary>
    IEnumerator UploadUserTrackingDataCor()
    {
        while (Brain.instance == null || 
            !Brain._fullyLoaded ||
            string.IsNullOrEmpty(DataPersister.instance._data.guid) ||
            !TuningDataManager.instance._tuningDataDownloaded)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(20f); // give serverside verification some time.
        
        UserTrackingData._instance.UpdateData();

        var pd = new PostData();
        var json = JsonFx.Json.JsonWriter.Serialize(UserTrackingData._instance);
        pd.json = json;

        var post = new WWW(USER_TRACKING_DATA_URL + "/user", pd.HashMessageAndGetForm());
        yield return post;

        var success = false;
        var error = string.Empty;

        if (post.error == null)
        {
            if (post.text == "0")
            {
                success = true;
                FC.Debug.Log("uData uploaded successfully");
            }
            else
            {
                error = "non-zero response: " + post.text;
            }
        }
        else
        {
            error = "error in request: " + post.error;
        }

        if (!success)
        {
            FC.Debug.Log("uData upload failed. (" + error + "). retrying soon.");
            FC.Debug.Log(pd.ToString());
            FC.Debug.Log(USER_TRACKING_DATA_URL + "/user");
            yield return new WaitForSeconds(UnityEngine.Random.Range(30f, 60f));
            StartCoroutine(UploadUserTrackingDataCor());
        }
    }

    /// <summary>
    /// Logs the error, uploads a tracking event for it, and optionally sends the console log as a
    /// GenericError dump. That dump is subject to UploadLogDump's cooldown and itself starts a new
    /// 300 s cooldown.
    /// </summary>
    public void UploadUserError(string error_category, string error, bool alsoSendLogDump = false)
    {
        FC.Debug.LogError(error_category + ": " + error);

        // log a user event for this error
        var tEvent = new TrackingEvent(TrackingEventCategory.debug)
            {
                sub1 = TrackingEventSub1.error,
                sub3 = error_category,
                sub6 = error_category,
                txt_val = error,
                cnt = 1d
            };
        TrackingEventManager.UploadUserEvent(tEvent);

        if (alsoSendLogDump)
        {
            instance.UploadLogDump(ConsoleLog.instance.GetLogDump(), LogDumpType.GenericError, error);
        }
    }

    public void RegisterPushToken(string token)
    {
        StartCoroutine(RegisterPushTokenCor(token));
    }

    /// <summary>
    /// Registers the push token once, after data, guid and Brain are ready. A parsable reply stores
    /// its pdJson as the saved token. Errors are only logged, with no retry.
    /// </summary>
    private IEnumerator RegisterPushTokenCor(string token)
    {
        while (DataPersister.instance == null ||
            !DataPersister.instance._loadedData || string.IsNullOrEmpty(DataPersister.instance._data.guid) ||
            Brain.instance == null || !Brain.FullyLoaded)
        {
            yield return 1;
        }

        var pd = new PostData();
        pd.snId = token;

        var errorMsg = string.Empty;

        var www = new FCWWW();
        var post = new FCWWW.FCWWWResult();
        yield return StartCoroutine(www.Post(post, REGISTER_PUSH_NOTIF_URL, pd.HashMessageAndGetForm()));

        if (!string.IsNullOrEmpty(post.error))
        {
            errorMsg = post.error;
        }
        else if (string.IsNullOrEmpty(post.text))
        {
            errorMsg = "empty result";
        }
        else
        {
            var guidResponse = HelperMethods.ParseJson<GuidResponse>(post.text);
            if (guidResponse != null)
            {
                FC.Debug.Log("RegisterPushTokenCor success");
                DataPersister.instance._data.pushNotifToken = guidResponse.pdJson;
            }
            else
            {
                errorMsg = "couldn't parse response";
            }
        }

        if (errorMsg.IsNotEmpty())
        {
            FC.Debug.Log("RegisterPushTokenCor error: " + errorMsg);
        }
    }

    /// <summary>
    /// Because of the Conditional attribute, the compiler removes calls to this method unless the
    /// SV symbol is defined where they are made. It maps spin, win, tournament, purchase/spend and
    /// invite events to named parameter sets; other events get none.
    /// </summary>
    [System.Diagnostics.Conditional("SV")]
    public void UploadUserEventToTitan(TrackingEvent e)
    {
        Dictionary<string, object> parameters = null;
        string titanEventName = null;
        if (e.cat == TrackingEventCategory.play && e.sub2 == TrackingEventSub2.spin)
        {
            titanEventName = "spin";
            parameters = new Dictionary<string, object>
            {
                {"machine", e.sub3},
                {"tournament", e.sub4},
                {"total_bet", e.val},
                {"total_spins", e.cnt},
            };
        }
        else if (e.cat == TrackingEventCategory.play && e.sub2 == TrackingEventSub2.wins)
        {
            titanEventName = "win";
            parameters = new Dictionary<string, object>
            {
                {"machine", e.sub3},
                {"tournament", e.sub4},
                {"win_type", e.sub5},
                {"win_currency", e.sub6},
                {"total_win", e.val},
            };
 
        }
        else if (e.cat == TrackingEventCategory.tournament)
        {
            titanEventName = "tournament";
            parameters = new Dictionary<string, object>
            {
                {"action", e.sub1.ToString()}, // started, ended
                {"machine", e.sub3}, // progressive theme
                {"is_end", e.sub5}, // 0 start, 1 final, 2 sent gifts
                {"win_type", e.sub6}, // coins or xp
                {"value", e.val},
            };
        }
        else if (e.cat == TrackingEventCategory.purchase || e.cat == TrackingEventCategory.spend)
        {
            titanEventName = "transaction";

            parameters = new Dictionary<string, object>
            {
                { "category", e.cat.ToString() },
                { "currency", e.sub1.ToString() },
                { "machine", e.sub3},
                { "shard", e.sub6},
                { "value", e.val},
            };

            // A package id is added only for coin transactions. Purchases add SKU and count,
            // spends add the receipt text, and both record the sandbox flag.
            if (e.sub1 == TrackingEventSub1.coins)
            {
                parameters["package_id"] = e.sub4;
            }

            if (e.cat == TrackingEventCategory.purchase)
            {
                parameters["sku"] = e.sub5;
                parameters["count"] = e.cnt;
            }
            else if (e.cat == TrackingEventCategory.spend)
            {
                parameters["receipt"] = e.txt_val;
            }
            parameters["sandbox"] = e.dev;
        }
        else if (e.cat == TrackingEventCategory.channel && e.sub2 == TrackingEventSub2.invite)
        {
            titanEventName = "viral_invite";
            parameters = new Dictionary<string, object>
            {
                { "type", e.sub1.ToString() },
                { "action", e.sub6 }
            };
        }

        // userGuid is added only when one of the mappings above matched.
        if (parameters != null)
        {
            parameters["userGuid"] = e.playerGuid;
        }
    }

    public void VerifyReceipt(IapSignatureCheck check)
    {
        StartCoroutine(VerifyReceiptCor(check, 1));
    }

    /// <summary>
    /// Verifies one store receipt, polling each second until guid, Brain and tuning data are ready.
    /// Success needs a valid flag, a hash check against this request's rid, matching device id,
    /// guid and order id, and an order id not seen before. Only transport errors are retried, up to
    /// five attempts in all; every other failure ends the check with an error.
    /// </summary>
    private IEnumerator VerifyReceiptCor(IapSignatureCheck check, int attemptNumber)
    {
        while (string.IsNullOrEmpty(DataPersister.instance._data.guid) ||
            !Brain._fullyLoaded || 
            TuningDataManager.instance == null ||
            !TuningDataManager.instance._tuningDataDownloaded)
        {
            yield return new WaitForSeconds(1f);
        }

        var pd = new PostData(true);

        var sku = string.Empty;
        var orderId = string.Empty;
        sku = check.sku;
        orderId = check.orderId;
        pd.giftGuid = orderId;

        pd.json = check.json;
        // The override SKU from IapManager travels in the forcePromo field.
        pd.forcePromo = IapManager.GetOverrideSku(sku);

        var te = check.tracking;
        FC.Debug.Log("IAP: verifying receipt: " + check + ", attempt #" + attemptNumber);

        pd.snType = 0;
        var post = new WWW(IAP_VERIFICATION_URL, pd.HashMessageAndGetForm());
        yield return post;

        var success = false;
        var error = string.Empty;
        var retry = false;

        if (string.IsNullOrEmpty(post.error))
        {
            if (!string.IsNullOrEmpty(post.text))
            {
                var iapResponse = HelperMethods.ParseJson<ReceiptVerificationResponse>(post.text);
                if (iapResponse != null)
                {
                    if (!iapResponse.valid)
                    {
                        error = "iap receipt was not valid.";
                    }
                    else if (!iapResponse.ValidateMessage(pd.rid))
                    {
                        error = "iap receipt validate message failed.";
                    }
                    else if (iapResponse.deviceId == HelperMethods.DeviceId &&
                        iapResponse.guid == DataPersister.instance._data.guid &&
                        iapResponse.receiptId == orderId)
                    {
                        if (!IapManager.instance.IsUniqueReceipt(orderId))
                        {
                            error = "not a unique receipt.";
                        }
                        else
                        {
                            success = true;
                            FC.Debug.Log("IAP: receipt validation success: sku=" + sku + " attemptNumber=" + attemptNumber + " sandbox=" + iapResponse.sandbox);
                            // Success clears the shady flag, records the receipt with its sandbox
                            // state and notifies the check.
                            DataPersister.instance._data.shady = false;
                            IapManager.instance.AddReceipt(orderId, sku, te, iapResponse.sandbox);

                            check.Success();
                        }
                    }
                    else
                    {
                        error = "iap receipt is not valid or the data doesnt match up with our device id, guid, or receipt";
                    }
                }
                else
                {
                    error = "iap receipt json could not be parsed: " + post.text;
                }
            }
            else
            {
                error = "post.text is null or empty";
            }
        }
        else
        {
            error = "error in request: " + post.error;
            retry = true;
        }

        if (!success)
        {
            // Every failed attempt marks the player as shady, even one that will be retried and
            // may later succeed.
            DataPersister.instance._data.shady = true;
            FC.Debug.Log("IAP: receipt verification failed. attemptNumber(" + attemptNumber + ") error(" + error + ")");
            FC.Debug.Log(IAP_VERIFICATION_URL);

            // Example: a transport error on attempt 4 retries after 3–6 s as attempt 5. A
            // transport error on attempt 5, or any other error, reports failure to the check.
            if (retry && attemptNumber < 5)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 6f));
                StartCoroutine(VerifyReceiptCor(check, attemptNumber + 1));
            }
            else
            {
                check.Error("IAP receipt verification failure: " + error);
            }
        }
    }

    /// <summary>
    /// Clears the in-flight flags and tournament maps so new requests can start. Running coroutines
    /// are not stopped here, and _notifsCor, the score queue and the score timer are left as they
    /// are.
    /// </summary>
    public void ResetData()
    {
        _fetchingTournaments = false;
        _postingScore = false;
        _postingScoreWaiting = false;
        _saving = false;
        _uploadUserTrackingData = null;

        _tournamentKeyToEndDate.Clear();
        _tournamentsJoined.Clear();
    }

    /// <summary>
    /// Does nothing when tournaments are disabled or a list request is already running.
    /// </summary>
    public void GetTournaments(Action<Tournament[]> cb, bool findMyTournaments = false)
    {
        if (!GameSettings.instance._hasTournaments)
        {
            return;
        }

        if (!_fetchingTournaments)
        {
            StartCoroutine(GetTournamentsCor(cb, findMyTournaments));
        }
    }

    IEnumerator GetTournamentsCor(Action<Tournament[]> cb, bool findMyTournaments, int retries = 0)
    {
        // The flag is set before the wait so calls arriving meanwhile are rejected.
        _fetchingTournaments = true;

        while (string.IsNullOrEmpty(DataPersister.instance._data.guid) ||
            _apiLocked ||
            !Brain._fullyLoaded ||
            !TuningDataManager.instance._tuningDataDownloaded)
        {
            yield return new WaitForSeconds(1f);
        }

        var pd = new PostData(true);
        // The player's XP level travels in the snType field.
        pd.snType = (int)DataPersister.instance._data.xpLevel;
        if (findMyTournaments)
        {
            // "1" in giftGuid asks for this player's tournaments, and the joined-list filter is
            // skipped.
            pd.giftGuid = "1";
        }
        else if (_tournamentsJoined.Count > 0)
        {
            // Iterates backwards so RemoveAt does not shift entries still to be visited.
            for (int i = _tournamentsJoined.Count - 1; i >= 0; i--)
            {
                var key = _tournamentsJoined[i];
                var remove = false;
                if (!_tournamentKeyToEndDate.ContainsKey(key))
                {
                    FC.Debug.LogWarning(string.Format("TDM.GetTournaments: removed joined tournament from request because _tournamentKeyToEndDate is missing. key={0}", key));
                    remove = true;
                }
                else
                {
                    var endTime = _tournamentKeyToEndDate[key];
                    if (endTime.ToUniversalTime() <= DateTime.UtcNow)
                    {
                        remove = true;
                    }
                }

                if (remove)
                {
                    _tournamentsJoined.RemoveAt(i);
                }
            }

            // The joined list is sent only if something remains after pruning.
            if (_tournamentsJoined.Count > 0)
            {
                pd.json = JsonFx.Json.JsonWriter.Serialize(_tournamentsJoined);
            }
        }

        var www = new FCWWW();
        var post = new FCWWW.FCWWWResult();
        yield return StartCoroutine(www.Post(post, TOURNAMENTS_URL + "/List", pd.HashMessageAndGetForm()));

        string error = null;
        var success = false;

        if (!string.IsNullOrEmpty(post.error))
        {
            error = post.error;
        }
        else if (string.IsNullOrEmpty(post.www.text))
        {
            error = "empty result";
        }
        else
        {
            var tournaments = HelperMethods.ParseJson<Tournament[]>(post.www.text);
            if (tournaments == null)
            {
                error = "could not parse json: " + post.www.text;
            }
            else
            {
                success = true;
                
                // The map is rebuilt only from tournaments that pass validation, so failed entries
                // also lose their end dates.
                _tournamentKeyToEndDate.Clear();
                var numGoodTournaments = 0;
                for (int i = 0, iMax = tournaments.Length; i < iMax; i++)
                {
                    var tourney = tournaments[i];
                    // A tournament must pass the hash check for this request's rid and carry this
                    // request's guid. Failing entries are nulled and counted out.
                    if (!tourney.ValidateMessage(pd.rid) || tourney.guid != pd.guid)
                    {
                        FC.Debug.Log(string.Format("TDM.GetTournaments: failed checksum: {0}", tourney));
                        tournaments[i] = null;
                    }
                    else
                    {
                        numGoodTournaments += 1;
                        tourney.SetupData();
                        _tournamentKeyToEndDate.Add(tourney.key, tourney.endTime);
                    }
                }

                // Example: 5 tournaments with one failing become a new array of 4 in the original
                // order.
                if (numGoodTournaments != tournaments.Length)
                {
                    FC.Debug.Log(string.Format("TDM.GetTournaments: making new array of tournaments: {0} good vs {1} total", numGoodTournaments, tournaments.Length));
                    var goodTournaments = new Tournament[numGoodTournaments];
                    var c = 0;
                    for (int i = 0, iMax = tournaments.Length; i < iMax; i++)
                    {
                        var tourney = tournaments[i];
                        if (tourney != null)
                        {
                            goodTournaments[c] = tourney;
                            c++;
                        }
                    }
                    tournaments = goodTournaments;
                }

                if (cb != null)
                {
                    cb(tournaments);
                }
            }
        }

        // The data is marked loaded even after a failure, so waiting UI does not stall.
        TournamentDataManager._dataLoaded = true;

        if (!success)
        {
            FC.Debug.LogWarning("TDM.GetTournaments: failed: error(" + error + ")");
            FC.Debug.Log(TOURNAMENTS_URL + "/List");
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f,5f));

            // quick and dirty check to shut down these retries
            if (UiManager.instance.GetCurrentGameState() == GameState.Lobby)
            {
                StartCoroutine(GetTournamentsCor(cb, findMyTournaments, retries + 1));
            }
            else
            {
                _fetchingTournaments = false;
            }
        }
        else
        {
            _fetchingTournaments = false;
        }
    }

    /// <summary>
    /// Records the key as joined and starts one final-score post per key; duplicates while one is
    /// pending are only logged.
    /// </summary>
    public void PostTournamentScoreFinal(Action<TournamentUserScore> cb, string tournamentKey, double score, double totalBetAmount)
    {
        tournamentKey = GameGenieHelper.RestoreTournamentTheme(tournamentKey);
        if (!_tournamentsJoined.Contains(tournamentKey))
        {
            _tournamentsJoined.Add(tournamentKey);
        }

        var qs = new LeaderboardScore();
        qs.k = tournamentKey;
        qs.s = score;
        qs.b = totalBetAmount;

        if (_PostTournamentScoreFinal.Contains(tournamentKey))
        {
            FC.Debug.Log(string.Format("TDM.PostScoreFinal: already in progress. {0}", qs));
        }
        else
        {
            _PostTournamentScoreFinal.Add(tournamentKey);
            StartCoroutine(PostTournamentScoreFinalCor(cb, qs));
        }
    }

    /// <summary>
    /// Posts a final score and polls once per second until the server marks it final. A mismatch
    /// code locks the API and restarts with the same score, which waits for the unlock. Other
    /// failures retry after 1–3 s with no limit. The key leaves the pending set only on success.
    /// </summary>
    IEnumerator PostTournamentScoreFinalCor(Action<TournamentUserScore> cb, LeaderboardScore score, int retries = 0)
    {
        while (string.IsNullOrEmpty(DataPersister.instance._data.guid) || _apiLocked)
        {
            yield return new WaitForSeconds(1f);
        }

        var key = GameGenieHelper.RestoreTournamentTheme(score.k);
        var myGuid = DataPersister.instance._data.guid;
        score.g = myGuid;
        // A fresh random rid per attempt; the reply must validate against it.
        score.rid = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
        score.d = HelperMethods.DeviceId;
        score.v = 154;
        score.m = "twd";
        score.SetHash();

        var form = new WWWForm();
        form.AddField("g", score.g);
        form.AddField("hash", score.hash);
        form.AddField("k", key);
        form.AddField("s", score.s.ToString("r"));
        form.AddField("b", score.b.ToString("r"));
        form.AddField("rid", score.rid);
        form.AddField("d", score.d);
        form.AddField("v", score.v.ToString());
        form.AddField("m", score.m);

        string error = null;
        var success = false;
        var awaitingFinal = true;
        // A reply that validates but is not final repeats the same form after 1 s.
        while (awaitingFinal)
        {
            awaitingFinal = false;

            FC.Debug.LogWarning(Time.frameCount.ToString("N0") + ": TDM.PostScoreFinal: " + score);
            var www = new FCWWW();
            var post = new FCWWW.FCWWWResult();
            yield return StartCoroutine(www.Post(post, TOURNAMENTS_URL + "/PostScoreFinal", form));

            FC.Debug.LogWarning(Time.frameCount.ToString("N0") + ": TDM.PostScoreFinal: done! " + key);

            if (!string.IsNullOrEmpty(post.error))
            {
                error = post.error;
            }
            else if (string.IsNullOrEmpty(post.www.text))
            {
                error = "empty result";
            }
            else
            {
                var scores = HelperMethods.ParseJson<TournamentUserScore>(post.www.text);
                if (scores == null)
                {
                    error = "could not parse json: " + post.www.text;
                }
                else
                {
                    if (scores.score == double.Parse(RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR))
                    {
                        ShowDeviceGuidConflictScreen();
                        StartCoroutine(PostTournamentScoreFinalCor(cb, score, retries));
                        yield break;
                    }

                    if (scores.ValidateMessage(score.rid))
                    {
                        if (!scores.final)
                        {
                            yield return new WaitForSeconds(1f);
                            awaitingFinal = true;
                        }
                        else
                        {
                            success = true;

                            if (cb != null)
                            {
                                cb(scores);
                            }
                        }
                    }
                    else
                    {
                        error = "could not validate message: " + post.www.text;
                    }
                }
            }
        }

        if (!success)
        {
            FC.Debug.Log("TDM.PostScoreFinal: failed: error(" + error + ")");
            FC.Debug.Log(TOURNAMENTS_URL + "/PostScoreFinal");
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
            StartCoroutine(PostTournamentScoreFinalCor(cb, score, retries + 1));
        }
        else
        {
            _PostTournamentScoreFinal.Remove(key);
        }
    }

    /// <summary>
    /// Rate-limits score posts to one at a time, with at least 5 s between replies. While blocked,
    /// the score replaces whatever is queued.
    /// </summary>
    public void PostTournamentScore(Action<LeaderboardResponse> cb, string tournamentKey, double score, double totalBetAmount, Action<ProgressiveTournamentResponse> progressiveCb = null)
    {
        if (_apiLocked)
            return;

        tournamentKey = GameGenieHelper.RestoreTournamentTheme(tournamentKey);
        if (!_tournamentsJoined.Contains(tournamentKey))
        {
            _tournamentsJoined.Add(tournamentKey);
        }

        var qs = new LeaderboardScore();
        qs.k = tournamentKey;
        qs.s = score;
        qs.b = totalBetAmount;

        // Example: a reply at t=100 sets the next slot to t=105. A score at t=102 is queued and a
        // waiter starts; a score at t=103 replaces it without starting another waiter.
        if (_postingScore || _nextPostingScoreTime > Time.time)
        {
            _queuedScore = qs;
            _queuedCallback = cb;
            FC.Debug.LogWarning(Time.frameCount.ToString("N0") + ": TDM.PostScoreQueued: " + qs);

            if (!_postingScore && !_postingScoreWaiting)
            {
                StartCoroutine(PostTournamentScoreCorWhenReady(cb, qs, progressiveCb));
            }
        }
        else
        {
            StartCoroutine(PostTournamentScoreCor(cb, qs, progressiveCb));
        }
    }

    IEnumerator PostTournamentScoreCorWhenReady(Action<LeaderboardResponse> cb, LeaderboardScore score, Action<ProgressiveTournamentResponse> progressiveCb = null)
    {
        if (_nextPostingScoreTime > Time.time)
        {
            _postingScoreWaiting = true;
            var wait = _nextPostingScoreTime - Time.time;
            yield return new WaitForSeconds(wait);
        }

        _postingScoreWaiting = false;

        // Posts the latest queued score if one exists, otherwise the one it was started with.
        if (_queuedCallback != null && _queuedScore != null)
        {
            StartCoroutine(PostTournamentScoreCor(_queuedCallback, _queuedScore, progressiveCb));
        }
        else
        {
            StartCoroutine(PostTournamentScoreCor(cb, score, progressiveCb));
        }
    }

    /// <summary>
    /// Sends one score, to the progressive endpoint when progressiveCb is given, and clears the
    /// queue as it takes over.
    /// </summary>
    IEnumerator PostTournamentScoreCor(Action<LeaderboardResponse> cb, LeaderboardScore score, Action<ProgressiveTournamentResponse> progressiveCb = null)
    {
        _postingScore = true;
        _queuedScore = null;
        _queuedCallback = null;

        while (string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return new WaitForSeconds(1f);
        }

        // A positive score stamps the last tournament-play time with server time.
        if (score.s > 0)
        {
            DataPersister.instance._data._ltpt = ServerTimeManager.instance.GetServerTimeUtcNow(true);
        }

        var key = GameGenieHelper.RestoreTournamentTheme(score.k);
        var myGuid = DataPersister.instance._data.guid;
        score.g = myGuid;
        score.v = 154;
        score.d = HelperMethods.DeviceId;
        score.m = "twd";
        score.SetHash();

        var form = new WWWForm();
        form.AddField("g", score.g);
        form.AddField("hash", score.hash);
        form.AddField("k", key);
        form.AddField("s", score.s.ToString("r"));
        form.AddField("b", score.b.ToString("r"));
        form.AddField("v", score.v.ToString());
        form.AddField("d", score.d);
        form.AddField("m", score.m);

        FC.Debug.LogWarning(Time.frameCount.ToString("N0") + ": TDM.PostScore: " + score + (progressiveCb != null ? " progressive" : ""));

        var www = new FCWWW();
        var post = new FCWWW.FCWWWResult();

        var apiName = (progressiveCb == null ? "/PostScore" : "/PostProgressiveScore");
        yield return StartCoroutine(www.Post(post, TOURNAMENTS_URL + apiName, form));

        FC.Debug.LogWarning(Time.frameCount.ToString("N0") + ": TDM.PostScore: done! " + key);

        // Any reply starts the 5-second gap before the next post.
        _nextPostingScoreTime = Time.time + 5f;

        var success = false;
        var error = String.Empty;

        // If the current tournament changed, or none is loaded, the reply is ignored but counted
        // as success, so no retry follows.
        if (TournamentDataManager._data == null || key != GameGenieHelper.RestoreTournamentTheme(TournamentDataManager._data.key))
        {
            error = "Old response returned";
            success = true;
        }
        else if (!string.IsNullOrEmpty(post.error))
        {
            error = post.error;
        }
        else if (string.IsNullOrEmpty(post.www.text))
        {
            error = "empty result";
        }
        else if (progressiveCb == null)
        {
            var scores = HelperMethods.ParseJson<LeaderboardResponse>(post.www.text);
            if (scores == null)
            {
                error = "could not parse json: " + post.www.text;
            }
            else
            {
                scores.Setup();
                // A mismatch locks the API and clears the queue, the posting flag and the rate
                // limit, leaving nothing pending.
                if (scores.e == double.Parse(RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR))
                {
                    ShowDeviceGuidConflictScreen();
                    _postingScore = false;
                    _queuedScore = null;
                    _queuedCallback = null;
                    _nextPostingScoreTime = Time.time;
                    yield break;
                }
                success = true;
                if (cb != null)
                {
                    cb(scores);
                }
            }
        }
        else
        {
            var scores = HelperMethods.ParseJson<ProgressiveTournamentResponse>(post.www.text);
            if (scores == null)
            {
                error = "could not parse json: " + post.www.text;
            }
            else
            {
                if (scores.n == RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR)
                {
                    ShowDeviceGuidConflictScreen();
                    _postingScore = false;
                    _queuedScore = null;
                    _queuedCallback = null;
                    _nextPostingScoreTime = Time.time;
                    yield break;
                }
                success = true;

                scores.SetupThemes();
                progressiveCb(scores);
            }
        }

        if (!success)
        {
            FC.Debug.LogError("TDM.PostScore: failed: error(" + error + ")");
            FC.Debug.Log(TOURNAMENTS_URL + "/PostScore");

            // An error containing "emergencyTimeout" waits only 1–3 s and retries only a queued
            // score; otherwise the failed score itself is retried after 10–20 s.
            var emergencyTimeout = false;
            if (error.Contains("emergencyTimeout"))
            {
                emergencyTimeout = true;
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
            }
            else
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 20f));
            }

            if (_queuedScore != null && _queuedCallback != null)
            {
                StartCoroutine(PostTournamentScoreCorWhenReady(_queuedCallback, _queuedScore));
            }
            else if (!emergencyTimeout)
            {
                StartCoroutine(PostTournamentScoreCorWhenReady(cb, score));
            }
            else
            {
                _postingScore = false;
            }
        }
        else if (_queuedScore != null && _queuedCallback != null)
        {
            StartCoroutine(PostTournamentScoreCorWhenReady(_queuedCallback, _queuedScore));
        }
        else
        {
            _postingScore = false;
        }

        // When the waiter must wait, it reads these fields only after they are cleared here. It
        // then posts the arguments it was given, unless a newer score was queued meanwhile.
        _queuedCallback = null;
        _queuedScore = null;
    }

    public void GetMyScores(Action<TournamentUserScore[]> cb)
    {
        StartCoroutine(GetMyScoresCor(cb));
    }

    /// <summary>
    /// Fetches this player's scores by GET with the guid in the query, with no hash. Each score's
    /// themes are set up before cb runs, and failures retry every 2–5 s with no limit.
    /// </summary>
    IEnumerator GetMyScoresCor(Action<TournamentUserScore[]> cb)
    {
        while (string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return new WaitForSeconds(1f);
        }

        var myGuid = DataPersister.instance._data.guid;

        var url = string.Format("{0}/MyScores?playerGuid={1}", TOURNAMENTS_URL, myGuid);

        var post = new WWW(url);
        yield return post;

        var success = false;
        var error = String.Empty;

        if (string.IsNullOrEmpty(post.error))
        {
            if (!string.IsNullOrEmpty(post.text))
            {
                var scores = HelperMethods.ParseJson<TournamentUserScore[]>(post.text);
                if (scores == null)
                {
                    error = "could not parse json: " + post.text;
                }
                else
                {
                    success = true;
                    foreach (var score in scores)
                    {
                        score.SetupThemes();
                    }
                    if (cb != null)
                    {
                        cb(scores);
                    }
                }
            }
            else
            {
                error = "post.text is null or empty";
            }
        }
        else
        {
            error = "error in request: " + post.error;
        }

        if (!success)
        {
            FC.Debug.Log("TDM.GetMyScores: failed: error(" + error + ")");
            FC.Debug.Log(url);

            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
            StartCoroutine(GetMyScoresCor(cb));
        }
    }

    public void GetScores(Action<LeaderboardRank[]> cb, string tournamentKey, long startRank, int numScores)
    {
        StartCoroutine(GetScoresCor(cb, tournamentKey, startRank, numScores));
    }

    /// <summary>
    /// Fetches a page of ranks with a plain GET. Failures retry every 2–5 s with no limit.
    /// </summary>
    IEnumerator GetScoresCor(Action<LeaderboardRank[]> cb, string tournamentKey, long startRank, int numScores)
    {
        tournamentKey = GameGenieHelper.RestoreTournamentTheme(tournamentKey);
        while (string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return new WaitForSeconds(1f);
        }

        var url = string.Format("{0}/Scores?tournamentKey={1}&startRank={2}&numScores={3}", TOURNAMENTS_URL, tournamentKey, startRank.ToString("d"), numScores);

        var post = new WWW(url);
        yield return post;

        var success = false;
        var error = String.Empty;

        if (string.IsNullOrEmpty(post.error))
        {
            if (!string.IsNullOrEmpty(post.text))
            {
                var scores = HelperMethods.ParseJson<LeaderboardRank[]>(post.text);
                if (scores == null)
                {
                    error = "could not parse json: " + post.text;
                }
                else
                {
                    success = true;
                    if (cb != null)
                    {
                        cb(scores);
                    }
                }
            }
            else
            {
                error = "post.text is null or empty";
            }
        }
        else
        {
            error = "error in request: " + post.error;
        }

        if (!success)
        {
            FC.Debug.Log("GetScores: failed: error(" + error + ")");
            FC.Debug.Log(url);

            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
            StartCoroutine(GetScoresCor(cb, tournamentKey, startRank, numScores));
        }
    }

    public void GetPayoutForTournament(Action<TournamentPayoutLevel[]> cb, ulong numPlayers, ulong prizePool, ulong xpPool)
    {
        StartCoroutine(GetPayoutForTournamentCor(cb, numPlayers, prizePool, xpPool));
    }

    /// <summary>
    /// "D0" prints each ulong as plain digits, so 1500000 becomes "1500000". Failures retry every
    /// 2–5 s with no limit.
    /// </summary>
    IEnumerator GetPayoutForTournamentCor(Action<TournamentPayoutLevel[]> cb, ulong numPlayers, ulong prizePool, ulong xpPool)
    {
        while (string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return new WaitForSeconds(1f);
        }

        var url = string.Format("{0}/Payout?numPlayers={1:D0}&prizePool={2:D0}&xpPool={3:D0}", TOURNAMENTS_URL, numPlayers, prizePool, xpPool);

        var post = new WWW(url);
        yield return post;

        var success = false;
        var error = String.Empty;

        if (string.IsNullOrEmpty(post.error))
        {
            if (!string.IsNullOrEmpty(post.text))
            {
                var scores = HelperMethods.ParseJson<TournamentPayoutLevel[]>(post.text);
                if (scores == null)
                {
                    error = "could not parse json: " + post.text;
                }
                else
                {
                    success = true;
                    if (cb != null)
                    {
                        cb(scores);
                    }
                }
            }
            else
            {
                error = "post.text is null or empty";
            }
        }
        else
        {
            error = "error in request: " + post.error;
        }

        if (!success)
        {
            FC.Debug.Log("GetScores: failed: error(" + error + ")");
            FC.Debug.Log(url);

            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
            StartCoroutine(GetPayoutForTournamentCor(cb, numPlayers, prizePool, xpPool));
        }
    }

    public void GetPayoutWithKeyForTournament(Action<TournamentPayoutLevel[]> cb, string key)
    {
        StartCoroutine(GetPayoutWithKeyForTournamentCor(cb, key));
    }

    /// <summary>
    /// Fetches payouts by tournament key through FCWWW. A string ignores the D0 format, so the key
    /// is sent as is. The delay grows with each retry: 2–5 s times (retries + 1), so the third
    /// retry waits 8–20 s.
    /// </summary>
    IEnumerator GetPayoutWithKeyForTournamentCor(Action<TournamentPayoutLevel[]> cb, string key, int retries = 0)
    {
        key = GameGenieHelper.RestoreTournamentTheme(key);
        while (string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return new WaitForSeconds(1f);
        }

        var url = string.Format("{0}/PayoutWithKey?key={1:D0}&gameId={2}", TOURNAMENTS_URL, key, "twd");
        var errorMsg = string.Empty;
        var success = false;

        var www = new FCWWW();
        var post = new FCWWW.FCWWWResult();
        yield return StartCoroutine(www.Post(post, url, null, null, 15f, 60f));

        if (!string.IsNullOrEmpty(post.error))
        {
            errorMsg = post.error;
        }
        else if (string.IsNullOrEmpty(post.www.text))
        {
            errorMsg = "empty result";
        }
        else
        {
            var scores = HelperMethods.ParseJson<TournamentPayoutLevel[]>(post.www.text);
            if (scores == null)
            {
                errorMsg = "could not parse json: " + post.www.text;
            }
            else
            {
                success = true;
                if (cb != null)
                {
                    cb(scores);
                }
            }
        }

        if (!success)
        {
            FC.Debug.Log("GetPayoutWithKey: failed: error(" + errorMsg + ") retries(" + retries + ") " + url);
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f) * (retries + 1));
            StartCoroutine(GetPayoutWithKeyForTournamentCor(cb, key, (retries + 1)));
        }
    }

    public void GetResultsForTournament(Action<LeaderboardRank[]> cb, string tournamentKey, long ranksAbove, long ranksBelow)
    {
        StartCoroutine(GetResultsForTournamentCor(cb, tournamentKey, ranksAbove, ranksBelow));
    }

    /// <summary>
    /// Fetches the ranks around this player, with the same growing delay as
    /// GetPayoutWithKeyForTournamentCor and no attempt limit.
    /// </summary>
    IEnumerator GetResultsForTournamentCor(Action<LeaderboardRank[]> cb, string tournamentKey, long ranksAbove, long ranksBelow, int retries = 0)
    {
        tournamentKey = GameGenieHelper.RestoreTournamentTheme(tournamentKey);
        while (string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return new WaitForSeconds(1f);
        }

        var url = string.Format("{0}/Results?tournamentKey={1}&playerGuid={2}&ranksAbove={3}&ranksBelow={4}&gameId={5}",
            TOURNAMENTS_URL, tournamentKey, DataPersister.instance._data.guid, ranksAbove, ranksBelow, "twd");

        var errorMsg = string.Empty;
        var success = false;

        var www = new FCWWW();
        var post = new FCWWW.FCWWWResult();
        yield return StartCoroutine(www.Post(post, url, null, null, 15f, 60f));

        if (!string.IsNullOrEmpty(post.error))
        {
            errorMsg = post.error;
        }
        else if (string.IsNullOrEmpty(post.www.text))
        {
            errorMsg = "empty result";
        }
        else
        {
            var scores = HelperMethods.ParseJson<LeaderboardRank[]>(post.www.text);
            if (scores == null)
            {
                errorMsg = "could not parse json: " + post.www.text;
            }
            else
            {
                success = true;
                if (cb != null)
                {
                    cb(scores);
                }
            }
        }

        if (!success)
        {
            FC.Debug.Log("GetScores: failed: error(" + errorMsg + ") retries("+ retries +") "+ url);
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f) * (retries+1));
            StartCoroutine(GetResultsForTournamentCor(cb, tournamentKey, ranksAbove, ranksBelow, (retries + 1)));
        }
    }

    /// <summary>
    /// Reports at most once per 8 hours, using the next report time stored in the persisted log.
    /// The time is advanced before the upload, so a call that has to wait still blocks repeats.
    /// </summary>
    public void ReportDau()
    {
        if (DataPersister.instance == null)  // for tests
        {
            return;
        }
        if (DateTime.UtcNow >= DataPersister.instance._log.nextDauDate.ToUniversalTime())
        {
            DataPersister.instance._log.nextDauDate = DateTime.UtcNow.AddHours(8);
            StartCoroutine(ReportDauCor());
        }
    }

    IEnumerator ReportDauCor()
    {
        while (DataPersister.instance == null || DataPersister.instance._data == null || string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return 1;
        }
            

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play)
        {
            sub6 = TrackingEventSub6.DAU.ToString(),
            cnt = 1d,
            mmpName = "DAU"
        });
    }

    public void GetWinNotifications(System.Action<WinNotif[]> cb)
    {
        if (_notifsCor == null)
        {
            _notifsCor = StartCoroutine(GetWinNotificationsCor(cb));
        }
    }

    /// <summary>
    /// Fetches win notifications newer than the stored timestamp for the current tier. A validated
    /// reply advances the tier and passes the parsed list to cb. Failures retry every 10–30 s
    /// through the same handle.
    /// </summary>
    IEnumerator GetWinNotificationsCor(Action<WinNotif[]> cb)
    {
        while (!Brain.FullyLoaded || string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return new WaitForSeconds(1f); // wait for game to be ready for alerts
        }

        var pd = new PostData();
        pd.snId = DataPersister.instance._log.newestWinNotifTimestamp.ToString();
        pd.snType = DataPersister.instance._log.winNotifTier;
        var form = pd.HashMessageAndGetForm();

        var post = new WWW(WIN_NOTIF_URL, form);
        yield return post;

        var success = false;
        var errorMsg = string.Empty;

        if (post.error == null)
        {
            if (!string.IsNullOrEmpty(post.text))
            {
                if (post.text == "0")
                {
                    errorMsg = "GetWinNotificationsCor: got 0 response code.";
                }
                else
                {
                    var guidResponse = HelperMethods.ParseJson<GuidResponse>(post.text);
                    if (guidResponse != null)
                    {
                        if (guidResponse.guid == RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR)
                        {
                            ShowDeviceGuidConflictScreen();
                            // This exit leaves _notifsCor set, so later GetWinNotifications calls
                            // start nothing.
                            yield break;
                        }

                        if (guidResponse.ValidateMessage())
                        {
                            if (guidResponse.deviceId == HelperMethods.DeviceId)
                            {
                                var notifs = HelperMethods.ParseJson<WinNotif[]>(guidResponse.pdJson);
                                if (notifs == null)
                                {
                                    errorMsg = "GetWinNotificationsCor: could not parse pdJson: " + guidResponse.pdJson;
                                }
                                else
                                {
                                    success = true;

                                    var log = DataPersister.instance._log;
                                    // Example: tier 3 becomes 4. Once the last reset is six or
                                    // more days old, the tier drops to 0 and the reset time is
                                    // renewed.
                                    log.winNotifTier++;
                                    if (log.lastTierReset.Date.AddDays(6) <= DateTime.UtcNow.Date)
                                    {
                                        log.lastTierReset = DateTime.UtcNow;
                                        log.winNotifTier = 0;
                                    }

                                    if (cb != null)
                                    {
                                        cb(notifs);
                                    }
                                }
                            }
                            else
                            {
                                errorMsg = "GetWinNotificationsCor: device ids did not match: " + guidResponse.deviceId + " vs " + HelperMethods.DeviceId;
                            }
                        }
                        else
                        {
                            errorMsg = "GetWinNotificationsCor: hash did not match: " + guidResponse.guid;
                        }
                    }
                    else
                    {
                        errorMsg = "GetWinNotificationsCor: could not parse response: " + post.text;
                    }
                }
            }
        }
        else
        {
            errorMsg = post.error +", "+ WIN_NOTIF_URL + ", " + pd.ToString();
        }
        if (!success)
        {
            FC.Debug.Log("GetWinNotifications: failed: error(" + errorMsg + ")");
            yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 30f));
            _notifsCor = StartCoroutine(GetWinNotificationsCor(cb));
        }
        else
        {
            _notifsCor = null;
        }
    }

    public void ClaimActionLink(string id, string guid)
    {
        StartCoroutine(ClaimActionLinkCor(id, guid, 0));
    }

    /// <summary>
    /// Claims an action link once Brain and a guid are ready. A valid reply wraps the gift into a
    /// one-item FreeGiftResponse for FreeGiftManager. A reply with an empty guid but some text is
    /// the server's error message; it is shown in a dialog and not retried.
    /// </summary>
    IEnumerator ClaimActionLinkCor(string id, string guid, int retry)
    {
        while (!Brain.FullyLoaded || string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return new WaitForSeconds(1f); // wait for game to be ready for alerts
        }

        var pd = new PostData();
        pd.giftGuid = id;
        pd.forcePromo = guid;
        var form = pd.HashMessageAndGetForm();
        var post = new WWW(ACTION_LINK_URL, form);
        yield return post;

        string error = null;
        bool success = false;
        if (post.error.IsNotEmpty())
        {
            error = post.error;            
        }
        else if (post.text.IsEmpty())
        {
            error = "empty response";
        }
        else
        {
            var guidResponse = HelperMethods.ParseJson<GuidResponse>(post.text);
            if (guidResponse == null)
            {
                error = "deserialize";
            }
            else if (guidResponse.guid.IsEmpty() && guidResponse.pdJson.IsNotEmpty())
            {
                FC.Debug.LogWarning("ClaimActionLink: failed! " + guidResponse.pdJson);
                success = true; // dont retry
                UiManager.instance.ShowGenericDialog("Error", guidResponse.pdJson, null, "Continue");
            }
            else if (!guidResponse.ValidateMessage(pd.rid))
            {
                error = "validate";
            }
            else
            {
                var freeGift = HelperMethods.ParseJson<FreeGifts>(guidResponse.pdJson);
                if (freeGift == null)
                {
                    error = "gift deserialize";
                }
                else
                {
                    var topLevelThing = new FreeGiftResponse();
                    topLevelThing.freeGifts = new List<FreeGifts>();
                    topLevelThing.freeGifts.Add(freeGift);
                    FC.Debug.Log("ClaimActionLink: success! id=" + id);
                    FreeGiftManager.instance.GiftsReceived(topLevelThing);
                    success = true;
                }
            }
        }

        if (!success)
        {
            FC.Debug.LogWarning("ClaimActionLink: error: "+ error);
            // Up to 10 retries with delays of 10, 20 … 100 s, about 550 s of waiting at most.
            if (++retry <= 10)
            {
                yield return new WaitForSeconds(retry * 10);
                StartCoroutine(ClaimActionLinkCor(id, guid, retry));
            }
        }
    }
}
