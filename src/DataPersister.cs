/*
 * Loads, repairs and writes the player's save state as JSON under the app's persistent data
 * folder. That state is a small log object, which records the current one of five rotating save
 * slots, plus the main data object. Start reads the log and then the slot it names; failing that,
 * it scans every slot for the one with the most actions, and otherwise creates fresh data. A
 * downloaded cloud save can later replace the data through ReplaceDataWithDownloadedSave. Both
 * paths finish in OnDataLoaded, which backfills fields, decides admin status, notifies subscribers
 * and enables saving. Saving runs SaveData, then WriteData, then SaveToServer, which serializes
 * into the shared _json field, writes a checksum-prefixed slot file and uploads at most once per
 * 30 seconds unless forced.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using JsonFx.Json;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Text;

public class DataPersister
{
	/// <summary>
	/// JSON of the data object without its 12-character checksum prefix. Loading sets it even when
	/// the load then fails, CreateJsonData sets it on save, and ReplaceDataWithDownloadedSave reads
	/// it as a fallback.
	/// </summary>
	private string _json;

	/// <summary>
	/// Raw flag; IsAdmin also requires OptionsScreen._allowAdmin. OnDataLoaded recomputes it on
	/// every load.
	/// </summary>
	public static bool _isAdmin = false;
	/// <summary>
	/// OnDataLoaded resets this to 0 on every load.
	/// </summary>
	public static int _clientGameVersionOverride = 0;

	/// <summary>
	/// Social network user ids compared with the Facebook id, both in the _FacebookUserId setter
	/// and in OnDataLoaded.
	/// </summary>
	public static HashSet<string> _adminSnIds = new HashSet<string>()
	{
		 "10000000000000001"
		,"10000000000000002"
	};

	/// <summary>
	/// Compared with HelperMethods.DeviceId in OnDataLoaded; a match sets _isAdmin.
	/// </summary>
	public static HashSet<string> _adminDeviceIds = new HashSet<string>()
	{
		"a-f691f9de-1ba9-4f27-9a95-99ed8ee742b0"
		, "a-ee9d85d6-bd90-420a-9621-d2694bf3f35c"
		,"i-7BAC052F-2C2A-4490-B511-585548D7E0B0"
		, "i-0DF00950-57A5-4F41-A79D-FB75A1965EDC"
		, "i-13575D5C-3F82-49C1-ACB2-AA7D4451EC82"
		, "i-656A7AE7-34F7-4626-96D9-ABBFB03C29AB"
		, "i-C106BC16-9BA1-4496-9E16-56D74BA33076"
		, "i-86BFE06B-C205-4A16-B6C2-27B4E13654D8"
		, "i-F842B8B1-3BE4-4C3C-8D6E-55BBF5F56EC9"
		, "i-8E637555-ECA7-497A-B85C-5B95D8CEBE43"
		, "i-FF51EF8A-EFB8-48BC-B0D4-BBD3F3366089"
		, "i-55A1367A-3EB0-4C35-9E3D-D422483B39DD"
		,"i-B92D0F17-B66E-45D4-A2F1-9A400B0A1D20"
		,"a-6c3f10fd-4be9-4481-a7be-e716c0e8f7de"
		, "a-d5e7a79e-fcd3-4c31-ab9c-9ef0fb797e18"
		,"i-EF25DC7D-E906-4F37-B53C-7750ABD7558C"	
		,"a-47d772a1-2752-4705-8205-2be956f1f91d"
		,"i-FE21EFFC-3532-401F-AF1A-EDF6EB695B54"
		,"i-8AD58B6A-EA1E-4A5A-91D5-3E24BBAA6297"
		,"a-60df68d7-807e-4675-b9a6-56d565943858"
		,"a-46287237-a66e-479d-a097-3e581074faeb"
		,"i-67E09F89-04AB-480A-9959-1159D21D9AD4"
		,"i-CB6390C5-3FEF-4EB3-81A5-CB5FAD733F7A"
		,"i-DBCF1131-A324-46D7-A1A5-0A3DAD3918C6"
		,"a-cf01db5f-44a3-4d92-b3e2-e9ad2744301e"
		,"i-0039D501-9B04-47C1-8F9D-233CEF37307B"
		,"a-1875bfaf-7494-481a-8c38-5fc6125e5af1"
		,"i-9E2A8403-A08C-431E-AE1B-11977BBE0326"
		, "i-6EAAA13E-F6E2-4965-8B7F-03FA32CDAAB4"
		, "i-ACA734AF-167B-4535-AF09-78AF3A28E15D"
		, "a-284f3449-28dd-4d05-8950-daf3d4974d42"
		, "i-2DD22A06-B31C-4441-BCF7-9A692D0C6DB3"
		, "i-0167E98E-83CB-4D01-A6B5-C067056D99D4"
		, "i-157D57A3-0BDC-4E0D-9346-5443D31EF99B"
		, "i-DEA257C9-C9E3-42AD-A227-4BCB503B742B"
		, "i-E3596A83-85AA-4F84-B387-E1994A875A98"
		, "a-4a527272-34f9-4251-9886-3d070c604d9a"
		, "i-EC1BE235-BB5C-442F-B272-77EE929E473B"
		, "i-0E266ED5-2453-4E8C-A7E2-7FAB6FC27E3E"
		, "a-6f193414-6c90-4747-baf7-0b1f17d9df7c"
		, "i-662D5A85-1706-4C4E-85F1-534E620CBEC0"
		, "a-42185432-f0f9-4b6a-97d8-277e46d2cf09"
		, "a-8f319e54-bc80-47e4-a19d-65934da199e3"
		, "a-23679972-94ee-432b-b49a-a07985b46418"
		, "a-d8faccfa-e989-4dfc-ad95-68c1711bd38b"
		, "a-7e5bdcdd-2c6e-48d8-a47c-dd526596b87d"
		, "a-75476a64-9e11-4086-a6a2-513d2d215215"
		, "i-EFF79BEA-E791-4F5F-B862-4F9F47883F7A"
		, "a-653424ee-0d70-4fad-9b1b-b8c15a535b8d"
		, "i-FBF415C3-187B-48A6-BA1A-78FC3AEF9124"
		, "i-8F96B018-A36E-45E9-AC7F-E9107BC6B614"
		, "a-543d3e73-f985-42df-81b2-9342721ec47d"
		, "a-bfe40a9d-793b-4d24-9c21-fa16c36a145c"
	};

	/// <summary>
	/// Main save data. OnDataLoaded also hands it to Brain.instance._pd, so replacing it without
	/// calling OnDataLoaded leaves Brain on the old object.
	/// </summary>
	public PersistedData _data;
	/// <summary>
	/// Save log: the current slot id, format version, crash and memory warning counters, and a few
	/// UI flags.
	/// </summary>
	public PersistedDataLog _log;

	public bool _loadedData = false;
	/// <summary>
	/// Counts AddOnDataLoadedCallback calls since the last Update, that is, within one frame.
	/// </summary>
	private static int _safetyCounter = 0;
	
	/// <summary>
	/// Set by the constructor, so it points at the most recently constructed persister.
	/// </summary>
	public static DataPersister instance; 
	
	public float _cloudSyncLastTime = 0;
	public int _cloudSyncCount = 0;

	/// <summary>
	/// Minimum number of realtime seconds between uploads that are not forced.
	/// </summary>
	const float SAVE_FREQUENCY = 30;

	private float _nextServerSaveTime = 0;

	/// <summary>
	/// False until the first OnDataLoaded finishes its callbacks; WriteData and SaveData do nothing
	/// while it is false.
	/// </summary>
	public bool _allowSaves = false;

	public DataPersister()
	{
		instance = this;
	}
	
	/// <summary>
	/// True only when the options screen allows admin mode and _isAdmin is set; the setter writes
	/// just _isAdmin.
	/// </summary>
	public static bool IsAdmin 
	{
		get
		{
			return OptionsScreen._allowAdmin 
				&& _isAdmin;
		}

		set
		{
			_isAdmin = value;
		}
	}

	/// <summary>
	/// Yields null, never an empty string, when the log is missing or has no name.
	/// </summary>
	public string _FirstName
	{
		get
		{
			if ( _log!= null 
				&& !string.IsNullOrEmpty(_log.firstName) )
			{
				return _log.firstName;
			}
			return null;
		}
	}
	
	/// <summary>
	/// The setter needs _log and _data to exist. A non-empty id also clears the connect timer, may
	/// set admin, uploads a connect event and registers the id; null or empty only stores the
	/// value.
	/// </summary>
	public string _FacebookUserId
	{
		get
		{
			return _data.fbUserId;
		}
		set
		{
			FC.Debug.Log("Facebook: setting fb user id to " + (value ?? "null"));
			if( StringExtensions.IsNotEmpty(value) )
			{
				_log.fbConxNextTime = DateTime.MinValue;
				if (_adminSnIds.Contains(value))
				{
					_isAdmin = true;
				}
			}
			_data.fbUserId = value;
			if( StringExtensions.IsNotEmpty(value) )
			{
				TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
				{
					sub1 = TrackingEventSub1.fb_connect,
					cnt = 1
				}, true);
				RemoteSaves.instance.RegisterSocialNetworkId(_data.fbUserId, SocialNetworkType.Facebook, RegisterSocialNetworkIdCallback);
			}
		}
	}

	/// <summary>
	/// Only RegisteredGuid grants the connect reward. FoundExistingGuid does nothing here, and
	/// Error just logs.
	/// </summary>
	void RegisterSocialNetworkIdCallback(RemoteSaves.RegisterSocialNetworkResponse response)
	{
		if (response == RemoteSaves.RegisterSocialNetworkResponse.Error)
		{
			FC.Debug.LogError("OnFbConnected: error");
			return;
		}
		if (response == RemoteSaves.RegisterSocialNetworkResponse.FoundExistingGuid)
		{
		}
		else if (response == RemoteSaves.RegisterSocialNetworkResponse.RegisteredGuid)
		{
			FC.Debug.Log("OnFbConnected: registered our current guid");
			SocialNetworkFacebook.GiveConnectReward();
		}
	}
	
	/// <summary>
	/// Subscribers are called with _data at the end of every OnDataLoaded.
	/// </summary>
	private event Action<PersistedData> _onDataLoaded;

	/// <summary>
	/// Resets the per-frame counter that AddOnDataLoadedCallback uses to detect runaway
	/// registration.
	/// </summary>
	public void Update()
	{
		_safetyCounter = 0;
	}

	public void AddOnDataLoadedCallback(Action<PersistedData> cb)
	{
		// Removing before adding keeps one subscription per delegate, so registering the same
		// callback twice does not make it fire twice.
		_onDataLoaded -= cb;
		_onDataLoaded += cb;
		
		++_safetyCounter;
		// A 50th registration within one frame throws, which catches a callback that re-registers
		// itself from inside a load.
		if ( _safetyCounter >= 50 )
		{
			_safetyCounter = 0;
			throw new Exception("AddOnDataLoadedCallback infinite loop detected.");
		}

		// If data is already loaded, the callback runs right away and also stays subscribed for
		// later reloads.
		if ( _loadedData )
		{
			cb.Invoke(_data);
		}
	}
	
	public void RemoveOnDataLoadedCallback(Action<PersistedData> cb)
	{
		_onDataLoaded -= cb;
	}
	
	/// <summary>
	/// Startup order: read the log, report memory warnings and crashes from the last run, load the
	/// slot named in the log, scan all slots if that fails, create new data if nothing loads,
	/// upload any crash log, mark this run with the crash file, then OnDataLoaded with an immediate
	/// save.
	/// </summary>
	public void Start()
	{
		bool loadedFile = false;
		string errMsg;
		string crashLog = null;
		int memoryWarningsInLastSession = 0;

		// Loading log file.
		loadedFile = TryLoadingLogFile(out errMsg);
		if ( !loadedFile )
		{
			// The log is read a second time only when AndroidSaveLocationFix.Fix reports true.
			if ( AndroidSaveLocationFix.Fix() )
				loadedFile = TryLoadingLogFile(out errMsg);
		}

		bool runChecksum = true;

		if ( loadedFile )
		{
			// Crash reporting
			memoryWarningsInLastSession = _log.memoryWarnings;
			if ( memoryWarningsInLastSession > 0 )
			{
				FC.Debug.Log("Startup: detected memory warnings in last run: " + _log.memoryWarnings);
				TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.warning)
				{
					sub1 = TrackingEventSub1.memory_warning_startup,
					cnt = memoryWarningsInLastSession,
					txt_val = Brain.instance.GetMemoryDebugMessage(),
				},true);
				// Cleared so the next start reports only warnings raised during this run.
				_log.memoryWarnings = 0;
			}

			// The crash file is written at every start; finding it here means the previous run
			// ended without DeleteCrashFile removing it.
			if ( _log != null && HasCrashFile() )
			{
				_log.crashes++;
				FC.Debug.Log("Startup: detected crash in last run");
				TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.error)
				{
					sub1 = TrackingEventSub1.app_crash,
					cnt = memoryWarningsInLastSession
				}, true);
				// Kept and uploaded later, after data is settled, together with client debug info.
				crashLog = FC.Debug.GetLastLog();
			}

			ToolTipShowDataManager.OnDataLoaded(_log);

			if (!runChecksum)
			{
				var checksumName = "LoadChecksum";
				RemoteSaves.instance.UploadUserError(checksumName, string.Format("Load checksum was disabled. oldVersion({0}) newVersion({1})", _log.version, 154), false);
			}
			
			// Now loading save file.
			loadedFile = TryLoadingDataFile<PersistedData>(_log.fileId, out _data, out errMsg, null, runChecksum);

			// Reporting error.
			if (!loadedFile && errMsg != null)
			{
				// Only actual load errors are uploaded.
				var name = "LoadSave";
				RemoteSaves.instance.UploadUserError(name, errMsg, false);
			}
		}
		
		// A fresh log replaces any loaded one here, so counters read later, such as crashes in the
		// crash upload, come from the new log.
		if ( !loadedFile )
		{
			// no previous save. create one now because we are creating new data.
			_log = new PersistedDataLog();
			
			FC.Debug.Log("loading all possible data files to check for best one.");
			
			// figure out which is the latest save file
			int numActions = 0;
			// Tracks the best candidate separately, because each TryLoadingDataFile call
			// overwrites _data even when it fails.
			PersistedData bestData = null;

			for ( int i = 0; i < 5; ++i )
			{
				loadedFile = TryLoadingDataFile<PersistedData>(i, out _data, out errMsg, null, runChecksum);

				// The comparison is strict and starts from 0, so a slot whose numActions is 0 is
				// never chosen; on ties the lowest slot id wins. For example, slots holding 12, 40
				// and 39 actions pick the slot with 40 and make it the log's fileId.
				if ( loadedFile 
					&& _data.numActions > numActions )
				{
					bestData = _data;
					numActions = _data.numActions;
					_log.fileId = i;
				}
			}

			if ( bestData != null )
			{
				_data = bestData;
				FC.Debug.Log(string.Format("found a working data file: level({0}) xp({1}) numActions({2})",  
				                 _data.xpLevel, 
				                 _data.xpAmount, 
				                 _data.numActions));
				loadedFile = true;
			}
			else
			{
				FC.Debug.Log("no saved data found!");
			}
		}
		
		if ( loadedFile )
		{
			FC.Debug.Log("complete success. loaded: " + GetFilename(_log.fileId));
			
			// Data saved by client versions 1 to 111 get their tooltip records reset; 0 means the
			// version is unknown and is skipped.
			if( _data.clientGameVersion > 0 && _data.clientGameVersion < 112 )
			{
				ToolTipShowDataManager.SetupNewData(_log);
			}
			// Stamps the current format version, which TryLoadingDataFile checks on the next start
			// to decide whether slot files carry a checksum prefix.
			_log.version = 154; 
		}
		else
		{
			// Replaces both _data and _log.
			SetupNewData();
		}

		// crashLog is set only when the crash file was found.
		if ( crashLog.IsNotEmpty() )
		{
			// create the full log
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("===================================================");
			sb.AppendLine(HelperMethods.GetClientDebugInfo());
			sb.AppendLine("===================================================\n");
			sb.AppendLine( crashLog );
			sb.AppendLine("CRASH/OOM DETECTED! memoryWarningsInLastSession=" + memoryWarningsInLastSession 
				+ " crashesTotal=" + _log.crashes);
			RemoteSaves.instance.UploadLogDump(sb.ToString(), RemoteSaves.LogDumpType.StartupCrash , "startup crash");
			FC.Debug.Log("Startup: uploaded last log. size=" + sb.Length + " memoryWarningsInLastSession=" + memoryWarningsInLastSession
		             + " crashesTotal=" + _log.crashes);
		}
		// Marks this run as in progress; the next Start treats its presence as a crash.
		TouchCrashFile();
		
		// loaded and/or created new data. this causes save ids to be set, so everything requiring data should call this.
		OnDataLoaded(true);
	}
	
	/// <summary>
	/// Coroutine that swaps in a downloaded save. It tries the download first, then the current
	/// local JSON, then fresh data; after that it reloads and forces an upload. The loading screen
	/// stays up, and cb runs once the swap is done.
	/// </summary>
	public IEnumerator ReplaceDataWithDownloadedSave(string json, string newGuid, int expectedRandomId, Action cb = null)
	{
		FC.Debug.Log("ReplaceDataWithDownloadedSave: starting, showing loading screen");
		UiManager.instance.ShowBackToLobbyLoading("CloudSync");
		
		// Waits one frame so the loading screen can appear before the blocking work.
		yield return 1;

		++_cloudSyncCount;
		_cloudSyncLastTime = Time.time;
		
		string workingJson = null;
		
		// Makes sure _json holds the current state to fall back on. This goes through WriteData,
		// which also advances numActions and may save.
		if ( string.IsNullOrEmpty(_json) )
		{
			WriteData(false, true);
		}
		
		if ( string.IsNullOrEmpty(_json) )
		{
			FC.Debug.LogError("ReplaceDataWithDownloadedSave _json IS STILL NULL!");
		}
		else
		{
			// The checksum is prepended because the json argument of TryLoadingDataFile strips a
			// 12-character prefix before parsing.
			workingJson = _json.GetValidatingMessageHash() + _json;
		}

		bool success = false;
		string errMsg = null;

		// The downloaded save must also match expectedRandomId; a literal "null" counts as no
		// save.
		if ( json != null && json != "null" && json != string.Empty )
		{
			// if we have downloaded save then we must trust what was uploaded. regardless what the pass is they needed to know the guid to do this.
			success = TryLoadingDataFile<PersistedData>(-1, out _data, out errMsg, json, true, expectedRandomId);
		}
		
		// Loading the download has already overwritten _json, which is why workingJson was
		// captured earlier.
		if ( !success )
		{
			if ( errMsg != null )
			{
				FC.Debug.LogError(errMsg);
				RemoteSaves.instance.UploadUserError("LoadSave", errMsg, false);
			}

			FC.Debug.Log("error loading downloaded save:");
			FC.Debug.Log(errMsg);

			// The fallback runs with the default expected random id of 0.
			if ( string.IsNullOrEmpty(workingJson) || !TryLoadingDataFile<PersistedData>(-1, out _data, out errMsg, workingJson, true) )
			{
				if ( errMsg != null )
				{
					RemoteSaves.instance.UploadUserError("LoadSave", errMsg, false);
				}
				FC.Debug.Log("error loading 'working' json too. creating new data. error: " + errMsg);
				
				// success is set even here, so the tracking event below reports this as success.
				SetupNewData();
				success = true;
			}
			else
			{
				FC.Debug.Log("################ reverted to 'working' json #####################");
				
				// we need to make sure we are using any new guid passed since it validates the save for future downloads
				_data.guid = newGuid;
				// Keeps guid non-null; WriteData still refuses to save while it is empty.
				if( _data.guid == null )
				{
					_data.guid = string.Empty;
				}
				
				success = true;
			}
		}
		else
		{
			FC.Debug.Log("loaded ##remote## save successfully");
			
			// The downloaded data gets a fresh log, so the slot id and counters start over.
			SetupNewDataLog();
			
			// we don't want to show the age screen after backup/restore/rent
			_log.seenAgeGateScreen = true;
		}
		
		FC.Debug.Log("ReplaceDataWithDownloadedSave: OnDataLoaded start");
		// Passes false because an upload with forced tuning data follows at the end of this
		// coroutine.
		OnDataLoaded(false);
		FC.Debug.Log("ReplaceDataWithDownloadedSave: OnDataLoaded end");

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, success ? TrackingEventType.cloud_sync_success : TrackingEventType.cloud_sync_fail)
		{
			sub1 = TrackingEventSub1.cloud_sync,
			sub6 = success ? TrackingEventSub6.success.ToString() : TrackingEventSub6.fail.ToString(),
			val = 1,
			cnt = 1,
			txt_val = UiManager.instance.GetCloudSyncSaveInfoString("loaded save")
		}, true);

		if (cb != null)
		{
			cb();
		}
		
		// Clears the tuning download flag and the spin theme so they are fetched again for the new
		// data.
		TuningDataManager.instance._tuningDataDownloaded = false;
		ServerSpinsManager.ResetNeedSpinsThemeId();
		// Forced upload with no disk write; the next WriteData writes a slot file.
		SaveToServer(true, false, true);
	}
	
	/// <summary>
	/// The log is plain JSON, never encrypted; on failure _log ends up null.
	/// </summary>
	private bool TryLoadingLogFile(out string errMsg)
	{
		_log = LoadFromFile<PersistedDataLog>(GetLogFilename(), out errMsg, false);
		return _log != null;
	}

	/// <summary>
	/// Returns the parsed object or null. errMsg explains a missing file, an empty file, a parse
	/// exception or a null result, and a warning is logged on failure.
	/// </summary>
	public T LoadFromFile<T>(string path, out string errMsg, bool isEncryptedMessage) where T : class
	{
		bool success = false;
		errMsg = null;

		T data = null;
		if (File.Exists(path))
		{
			// it exists, so try to open
			StreamReader sr = new StreamReader(path);
			string json = sr.ReadToEnd();
			sr.Close();
			
			if (json.Length > 0)
			{
				try
				{
					if (isEncryptedMessage)
					{
						// Encrypted files go through EncryptedMessage.DecryptMessageV2; all others
						// are parsed as JSON directly.
						data = EncryptedMessage.DecryptMessageV2<T>(json, false);
					}
					else
					{
						data = JsonReader.Deserialize<T>(json);
					}
				}
				catch (Exception exc)
				{
					success = false;
					FC.Debug.Log(exc.ToString());
					FC.Debug.Log(json);
					errMsg = "failed parsing input file json: JsonFx exception: " + exc.Message + ", " + path + " => " + json;
				}

				if ( data == null )
				{
					success = false;
					FC.Debug.Log(json);
					errMsg = "failed parsing input file json: input is null: " + path + " => " + json;
				}
				else
				{
					success = true;
				}
			}
			else
			{
				success = false;
				errMsg = "read data from input file but it was empty: " + path;
			}
		}
		else
		{
			success = false;
			errMsg = "no saved input file data: " + path;
		}

		if (!success && errMsg != null)
		{
			FC.Debug.LogWarning(errMsg);
		}

		return data;
	}


	/// <summary>
	/// Fills data and _json from either the json argument or slot file dataFileParam. Success needs
	/// a parsed object with some integrity marker, passing validation when runChecksum is set, and
	/// a non-empty guid. On any failure errMsg says why and data may still be set.
	/// </summary>
	private bool TryLoadingDataFile<T>(int dataFileParam, out T data, out string errMsg, string json = null, bool runChecksum = true, int expectedRandomId = 0) where T : PersistedDataSaveFile
	{
		bool success = true;
		errMsg = null;
		
		data = null;
		
		string checksum = null;
		
		// A supplied string must begin with a 12-character checksum, which is split off here; a
		// shorter string throws from Substring.
		if ( json != null 
		    && json != "null"
		    && json != string.Empty )
		{
			_json = json;

			// For example, a string of 12 checksum characters followed by {...} gives checksum =
			// the first 12 characters and _json = {...}.
			checksum = json.Substring(0, 12);
			_json = json.Substring(12);
		}
		else
		{
			// try loading primary save file and if fails, try backup
			string path = GetFilename( dataFileParam );

			// check if the input file exists
			if ( File.Exists(path) )
			{
				// load data from input file
				if ( typeof(T) == typeof(PersistedData) )
				{
					// Log version 0, meaning no log, or 63 and later means data files are written
					// as checksum plus JSON.
					if (_log.version == 0 || _log.version >= 63)
					{
						try
						{
							StreamReader sr = new StreamReader(path);
							char[] buffer = new char[12];
							sr.ReadBlock(buffer, 0, 12);
							checksum = new string(buffer);
							_json = sr.ReadToEnd();
							sr.Close();

							// With no log, a file whose JSON part starts with the hash field is
							// taken to be checksum-prefixed. Anything else is reread below as JSON
							// with no prefix.
							if (_log.version == 0 && !_json.StartsWith("{\"hash\":"))
							{
								FC.Debug.Log("No checksum in json, log version 0");
								success = false;
							}
						}
						catch (Exception ex)
						{
							// An unknown format falls back to reading the whole file; with a known
							// recent version the error is logged and the prefix read is kept.
							if (_log.version == 0)
							{
								success = false;
							}
							else
							{
								FC.Debug.LogError(string.Format("Could not read checksum+json from save file. {0} {1}", ex.GetType(), ex.Message));
							}
						}
					}
					else
					{
						success = false;
					}
				}
				else
				{
					success = false;
				}
				// Fallback for older formats: the whole file is JSON, and integrity then rests on
				// the hash field inside it.
				if (!success)
				{
					success = true;
					checksum = null;
					StreamReader sr = new StreamReader(path);
					_json = sr.ReadToEnd();
					sr.Close();
				}
			}
			else
			{
				success = false;
			}
		}

		// if input file opened, continue and read the input file data from it into the input data used throughout this game
		if ( success &&_json.Length > 0 )
		{
			// deserialize the input json to reveal the input data
			try
			{
				// A missing file or an empty _json skips parsing and reports the empty-data error.
				data = JsonReader.Deserialize<T>(_json);
			}
			catch ( Exception exc )
			{
				success = false;
				FC.Debug.Log(exc.ToString());
				errMsg = string.Format("failed parsing json: JsonFx exception: {0}, {1}", exc.Message, _json);
			}
			
			if( data == null )
			{
				success = false;
				errMsg = "failed parsing json: data is null: " + _json;
			}
			else if (checksum.IsEmpty() && string.IsNullOrEmpty(data.hash))
			{
				// With neither a prefix checksum nor an embedded hash, nothing can be validated,
				// so the save is rejected.
				success = false;
				errMsg = "failed parsing json: data.hash is null or empty: " + _json;
			}
			else
			{
				success = true;
				FC.Debug.Log(string.Format("loaded data successfully: ({0})", data.GetSaveInfo()) );
			}
		}
		else
		{
			success = false;
			errMsg = "read data from data file but it was empty";
		}
		
		// create the in-memory game objects based on the input data just read
		if ( success )
		{
			// check the data integrity. the save data has started to get corrupted recently. so invalid saves won't count and we'll have to go find another save file (or start new data if nothing else exists).		
			if (runChecksum)
			{
				// The prefix checksum is checked against the JSON text as stored; without a
				// prefix, the data validates its embedded hash and the expected random id.
				if (checksum.IsNotEmpty())
				{
					if (!ValidatingMessage.ValidateMessage(_json, checksum))
					{
						errMsg = string.Format("failed validation: json({0}) ### checksum({1})", _json, checksum);
						success = false;
					}
				}
				else if (!data.ValidateMessage(expectedRandomId))
				{
					// Validation failures do not return early, so the guid check below still runs.
					errMsg = string.Format("failed validation: json({0}) ### hash({1}) ### rid({2})", _json, data.GetHashMessage(), expectedRandomId);
					success = false;
				}
			}
			// A save without a guid is rejected even when it is valid, because WriteData never
			// saves data with an empty guid.
			if( data.GetGuid() == null
				|| data.GetGuid() == string.Empty )
			{
				errMsg = "loaded save succesfully but the guid was null so not going to use it.";
				success = false;
			}
		}
		
		return success;
	}
	
	/// <summary>
	/// Runs after every load or replacement. It normalizes the data, recomputes admin status, wires
	/// the data into Brain and other systems, runs subscribers, and then allows saving, saving once
	/// right away when doSave is true.
	/// </summary>
	public void OnDataLoaded(bool doSave)
	{
		_clientGameVersionOverride = 0; // reset override
		// Cleared on every load, so it never carries over from a saved file.
		_data.timedActivityCounts = null;
		
		// Admin status is decided from scratch on each load: a listed device id or a listed
		// Facebook id turns it on, and anything else turns it off.
		if (_adminDeviceIds.Contains(HelperMethods.DeviceId)
			|| (_FacebookUserId.IsNotEmpty() && _adminSnIds.Contains(_FacebookUserId)))
		{
			_isAdmin = true;
		}
		else
		{
			_isAdmin = false;
		}
		
		// hook brain up to the save data. this is the place we can force new default values as we add them.
		Brain.instance._pd = _data;

		// backwards fixing
		if( _data.guid == null )
		{
			// The backfills below give fields missing from older saves empty collections or
			// defaults, so later code can skip null checks.
			_data.guid = string.Empty;
		}
		if( _data.unlockedMachines == null )
		{
			_data.unlockedMachines = new HashSet<string>();
		}
		if( _data.questProgress == null )
		{
			_data.questProgress = new Dictionary<string, ObscuredDouble>();
		}
		if ( _data.cardData == null )
		{
			_data.cardData = new List<int[]>();
		}
		if ( _data._dailyChallengeCollected == null )
		{
			_data._dailyChallengeCollected = new HashSet<string>();
		}
		if ( _data._dailyChallengeProgress == null )
		{
			_data._dailyChallengeProgress = new Dictionary<string, double>();
		}
		if ( _data._dcl == 0 )
		{
			// A missing value (0) starts from the current XP level; for example, level 23 gives
			// 23.
			_data._dcl = (int)_data.xpLevel;
		}
		if ( _data._dateStore == null )
		{
			_data._dateStore = new Dictionary<string, DateTime>();
		}
		if( _data.passivePromoActions == null )
		{
			_data.passivePromoActions = new List<PromoAction>();
		}
		if(string.IsNullOrEmpty(_data.lastPlayedQuestTheme))
		{
			// An empty last quest theme gets a fixed default name.
			_data.lastPlayedQuestTheme = "Sonic";
		}

		// for offline paid users
		if (GameSettings.instance._allThemesUnlocked)
		{
			// When all themes are unlocked by settings, the per-machine unlock list is emptied.
			_data.unlockedMachines.Clear();
		}

		FixUser.RemovePurchasedSkuPrefixes(_data);		
		FixUser.ResetFreeSpins(_data);

		if (_data.iapReceipts == null)
			_data.iapReceipts = new List<string>(100);

		// Removes the fixed prefix from every owed SKU; the set also drops duplicates that become
		// equal once the prefix is gone.
		if (_data.owedSkus != null && _data.owedSkus.Count > 0)
		{
			// There are not prefixes in Google Play, so remove the one coming from the server configuration.
			if (!string.IsNullOrEmpty("twd."))
			{
				HashSet<string> newOwedSkusWithoutPrefixes = new HashSet<string>();
                foreach (string oldOwedSku in _data.owedSkus)
				{
					newOwedSkusWithoutPrefixes.Add(oldOwedSku.Replace("twd.", string.Empty));    
				}
				_data.owedSkus = newOwedSkusWithoutPrefixes;
			}
			// Update to the default remote configured one.
			if (!string.IsNullOrEmpty(string.Empty))
			{
				HashSet<string> newOwedSkus = new HashSet<string>();
				foreach (string owedSku in _data.owedSkus)
				{
					string newOwedSku = owedSku.Replace(string.Empty, string.Empty);
					newOwedSku = String.Format("{0}{1}", string.Empty, newOwedSku);
					newOwedSkus.Add(newOwedSku);
				}
				_data.owedSkus = newOwedSkus;
			}
		}

		if (_data.uaTheme.IsNotEmpty())
		{
			// One-time migration: a stored UA theme becomes the second of two start themes, which
			// are then unlocked, and uaTheme is cleared so this runs only once.
			if (_data.startThemes == null || _data.startThemes.Count == 0)
			{
				_data.startThemes = new List<string>() { "Showdown", _data.uaTheme };
				_data.uaTheme = null;

				for (int i = 0; i < 2; i++)
				{
					if (!_data.unlockedMachines.Contains(_data.startThemes[i]))
					{
						FC.Debug.Log("DataPersister.OnDataLoaded: unlocking theme " + _data.startThemes[i]);
						_data.unlockedMachines.Add(_data.startThemes[i]);
					}
				}
			}
		}
		
		PersistedDataChangeInfoSetAppVersion.Commit(_data);

		// The server type comes from the log's stored override.
		RemoteSaves.instance.SetServerType( (RemoteSaves.ServerType)_log.serverTypeOverride );
		
		FC.Debug.Log("OnDataLoaded: _onDataLoaded start");
		// setup records and counters
		if ( _onDataLoaded != null )
		{
			// Subscribers see the data after the backfills, but before saving is enabled.
			_onDataLoaded(_data);
		}

		FC.Debug.Log("OnDataLoaded: _onDataLoaded end");
		// On the first load _loadedData is still false during the callbacks, so
		// AddOnDataLoadedCallback called from inside one does not run the new callback
		// immediately.
		_allowSaves = true;		

		if ( doSave )
		{
			// The startup path and a reset's new data pass true; cloud replacement saves on its own afterwards.
			SaveToServer(true, false, false);
		}

		FC.Debug.Log("OnDataLoaded done");
		_loadedData = true;
	}
	
	/// <summary>
	/// Always returns the same fixed platform value.
	/// </summary>
	public static int GetPlatform()
	{
		int platform = 2;
		
		return platform;
	}
	
	/// <summary>
	/// Replaces both the data and the log; the caller must run OnDataLoaded afterwards to wire the
	/// new data in.
	/// </summary>
	public void SetupNewData()
	{
		FC.Debug.Log("SetupNewData");
		_data = PersistedData.SetupNewData();
		SetupNewDataLog();
	}
	
	/// <summary>
	/// New logs start at the current format version with the age gate unseen and the Facebook
	/// connect timer set to now.
	/// </summary>
	public void SetupNewDataLog()
	{
		_log = new PersistedDataLog();
		_log.version = 154;
		_log.fbConxNextTime = DateTime.UtcNow;
		_log.seenAgeGateScreen = false;
		ToolTipShowDataManager.SetupNewData(_log);
	}
	
	/// <summary>
	/// Slot files are named by id; ids 0 to 4 are used for rotation, and -1 only reaches the json
	/// argument path.
	/// </summary>
	private string GetFilename(int id)
	{
		return string.Format("{0}/Save_{1}.exe", Application.persistentDataPath, id);
	}

	private string GetLogFilename()
	{
		return string.Format("{0}/Save_Log.exe", Application.persistentDataPath);
	}

	private string GetLastSaveResponseFilename()
	{
		return string.Format("{0}/Cache.exe", Application.persistentDataPath);
	}

	private string GetCrashFilename()
	{
		return string.Format("{0}/Crash.exe", Application.persistentDataPath);
	}

	/// <summary>
	/// Writes the log, then, when writeData is set, advances numActions and saves the data. It
	/// stops quietly when there is no UI manager, data is not loaded, the guid is empty, the newest
	/// save is being fetched or saving is disabled.
	/// </summary>
	public void WriteData(bool forceUploadSave = false, bool writeData = true, bool forceGetTuningData = false)
	{
		if ( UiManager.instance == null )
		{
			return;
		}

		if ( !_loadedData )
		{
			return;
		}
		
		if ( _data == null
			|| _data.guid == null//guid is set when we get save file.
			|| _data.guid == string.Empty )
			{
				return;
			} 
		
		if ( UiManager.instance._getNewestSave )
		{
			return;
		}
		
		if ( !_allowSaves )
		{
			return;
		}
		
		// The slot rotates over five files by action count. With numActions 7, slot 2 is chosen,
		// the log records 7, and the data is saved with 8, so the next write goes to slot 3.
		int fileId = _data.numActions % 5;
		_log.fileId = fileId;
		_log.numActions = _data.numActions;

		// write log file
		string logJson = JsonWriter.Serialize(_log);
		// The log is written before the data, so it names the slot about to be written.
		WriteToDisk(GetLogFilename(), logJson);
		
		// now write the data game file(s)
		if ( writeData )
		{
			_data.numActions++;
			
			// Every 33rd action triggers a connection check; for example, 65 becomes 66, and 66 %
			// 33 == 0.
			if( _data.numActions % 33 == 0 )
			{
				RemoteSaves.instance.CheckConnection(null);
			}
			
			// write file
			SaveToServer(forceUploadSave, writeToDisk: true, forceGetTuningData: forceGetTuningData);
		}
	}
	
	/// <summary>
	/// Saves without checking any of the WriteData guards. It writes a new random id, clears the
	/// embedded hash so the prefix checksum replaces it, applies kvps, serializes, writes the slot
	/// file when asked, and uploads when forced or when 30 seconds have passed.
	/// </summary>
	public void SaveToServer(bool forceUploadSave, bool writeToDisk, bool forceGetTuningData, KeyValuePair<string, string>[] kvps = null)
	{
		_data.rid = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
		// Clearing the hash here leaves the checksum prefix as the only integrity marker of files
		// written from now on.
		_data.hash = null;

		if (kvps != null)
		{
			foreach (var kvp in kvps)
			{
				_data.genericKeyValueCollection.Set(kvp.Key, kvp.Value);
			}
		}

		CreateJsonData();
		// Computed over the same _json text that is written after it and uploaded, so the file
		// reloads with the matching prefix.
		string checksum = _json.GetValidatingMessageHash();
		if(writeToDisk)
		{
			WriteToDisk(GetFilename(_log.fileId), _json, checksum);
		}

		// A forced upload also pushes back the next unforced upload by SAVE_FREQUENCY.
		if (forceUploadSave || Time.realtimeSinceStartup >= _nextServerSaveTime)
		{
			_nextServerSaveTime = Time.realtimeSinceStartup + SAVE_FREQUENCY;
			forceGetTuningData = TuningDataManager.ShouldDownloadTuningData(forceGetTuningData);
			RemoteSaves.instance.Save(_json, _data.rid, checksum, forceGetTuningData);
		}
	}

	/// <summary>
	/// Copies the log, the cache file and any existing slot files between the persistent folder and
	/// path: into the persistent folder when load is true, out to path otherwise. Importing returns
	/// false without copying anything unless both the log and the cache exist at path.
	/// </summary>
	public bool CopySaves(string path, bool load)
	{
		var LogFilename = GetLogFilename();
		var transferLogFilename = Path.Combine(path, "Save_Log.exe");

		var savefilename = GetLastSaveResponseFilename();
		var transferSaveFilename = Path.Combine(path, "Cache.exe");

		if (load)
		{
			if (!File.Exists(transferLogFilename) || !File.Exists(transferSaveFilename))
			{
				return false;
			}
			File.Copy(transferLogFilename, LogFilename, true);
			File.Copy(transferSaveFilename, savefilename, true);
		}
		else
		{
			// On export the local log and cache files must exist, because File.Copy throws when
			// its source is missing.
			File.Copy(LogFilename, transferLogFilename, true);
			File.Copy(savefilename, transferSaveFilename, true);
		}

		for (int i = 0; i < 5; ++i)
		{
			var SaveFilename = GetFilename(i);
			var transferSaveFileName = Path.Combine(path, String.Format("Save_{0}.exe", i));
			if (load && File.Exists(transferSaveFileName))
			{
				File.Copy(transferSaveFileName, SaveFilename, true);
			}
			else if (!load && File.Exists(SaveFilename))
			{
				File.Copy(SaveFilename, transferSaveFileName, true);
			}
		}

		return true;
	}

	/// <summary>
	/// Removes the log, the cache and all five slots; File.Delete on a missing path does not throw.
	/// </summary>
	public void DeleteSaveFiles()
	{
		File.Delete(GetLogFilename());
		File.Delete(GetLastSaveResponseFilename());
		for ( int i = 0; i < 5; ++i )
		{
			if ( File.Exists(GetFilename(i)) )
			{
				File.Delete(GetFilename(i));
			}
		}
	}

	public void TouchCrashFile()
	{
		WriteToDisk(GetCrashFilename(), "1");
	}

	/// <summary>
	/// Any exception is swallowed, so a failed delete leaves the file and the next Start reports a
	/// crash.
	/// </summary>
	public void DeleteCrashFile()
	{
		try
		{
			File.Delete(GetCrashFilename());
		}
		catch {}
	}

	private bool HasCrashFile()
	{
		return File.Exists(GetCrashFilename());
	}

	public float SecondsUntilNextServerSave()
	{
		return Time.realtimeSinceStartup - _nextServerSaveTime;
	}
	
	/// <summary>
	/// FileMode.Create truncates the file first. The hash is written directly before the contents
	/// with no separator, which gives the 12-character prefix format that the loader reads.
	/// </summary>
	public void WriteToDisk(string path, string contents, string hash = null)
	{
		try
		{
			using (var stream = File.Open(path, FileMode.Create))
			using (var writer = new StreamWriter(stream))
			{
				if (hash != null)
				{
					writer.Write(hash);
				}
				writer.Write(contents);
			}
		}
		catch(Exception ex)
		{
			// Full-disk errors are recognized only by their message text. Each error branch offers
			// a Retry that calls SaveData() and uploads a short error report.
			if(ex.Message.Contains("Disk full"))
			{
				Brain.instance.ShowGenericErrorMessage("Error: Your device is out of storage space. Free up some space to save your progress.", SaveData, "Retry");
				var name = "saving_data";
				RemoteSaves.instance.UploadUserError(name, "device out of storage space", false);
			}
			else if( ex is UnauthorizedAccessException )
			{
				Brain.instance.ShowGenericErrorMessage("Error: TWDSlots couldn't save your progress to " + Application.persistentDataPath + ".  Your progress will not be saved.", SaveData, "Retry");
				string name = "saving_data";
				RemoteSaves.instance.UploadUserError(name, "write permission denied", false);
				FC.Debug.Log(ex.ToString());
			}	
			else
			{
				// Messages are cut to 150 characters for display and 200 for the upload.
				Brain.instance.ShowGenericErrorMessage("Error: " + ex.Message.Substring(0, Mathf.Min(ex.Message.Length, 150)), SaveData, "Retry");
				FC.Debug.Log(path + ", " +ex.ToString());
				string name = "WriteToDisk";
				RemoteSaves.instance.UploadUserError(name, path + ", " + ex.Message.Substring(0, Mathf.Min(ex.Message.Length, 200)), false);
			}
		}
	}
	
	public void SaveData()
	{
		SaveData(false);
	}

	/// <summary>
	/// Public save entry point. It does nothing before saving is enabled, during the first remote
	/// save, before Brain is fully loaded, or while tournament results are still counting up.
	/// Otherwise it reports DAU, rounds coin totals and calls WriteData.
	/// </summary>
	public void SaveData(bool forceUploadSave, bool forceGetTuningData = false, bool createNotifs = true)
	{
		if ( !_allowSaves || RemoteSaves._firstSave )
		{
			return;
		}
		
		if ( !Brain._fullyLoaded )
		{
			FC.Debug.Log("DataPersister.SaveData: not saving, because Brain._fullyLoaded == false");
			return;
		}
		
		// Local notifications are created only for forced uploads, and only when createNotifs is
		// left true.
		if( forceUploadSave 
			&& createNotifs )
		{
			BrainForPausing.instance.CreateLocalNotifications();
		}
		
		if ( TournamentResultsScreenFCE.instance != null )
		{
			if ( TournamentResultsScreenFCE.instance._xpSpewing || TournamentResultsScreenFCE.instance._coinsSpewing )
			{
				return;
			}
		}
		
		// report dau anytime we save data.
		RemoteSaves.instance.ReportDau();
		
		// fix winnings.
		_data.maxCoinsToday = Math.Round(_data.maxCoinsToday);
		_data.maxCoinsYesterday = Math.Round(_data.maxCoinsYesterday);
		// The all-time maximum is raised to today's rounded maximum when today's is higher, for
		// example 5000 and 7200.4 give 7200.
		_data.maxCoinsEver = Math.Max(_data.maxCoinsEver, _data.maxCoinsToday);
		
		_data.totalCoinsBet = Math.Round(_data.totalCoinsBet);
		
		WriteData(forceUploadSave, forceGetTuningData: forceGetTuningData);
	}
	
	/// <summary>
	/// Only updates _json; nothing is written or uploaded.
	/// </summary>
	public void CreateJsonData()
	{
		_json = JsonWriter.Serialize(_data);
	}
}
