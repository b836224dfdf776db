/*
 * Supplies pre-generated spin outcomes to the slot machine. Raw byte blobs arrive through
 * SpinsReceived into _downloadedSpins. LoadSpinsFromBytes checks them against a checksum and
 * parses them into ServerSpin lists, which are cached as ServerSpinSet objects in _loadedSpins by
 * id. OnSlotMachineLoad, hooked in Init, picks the source from the theme's spins type and calls
 * LoadNextSpinsFile, which sets _currentThemeSpins and _currentFeatureSpins. GetNextSpin advances
 * the current set, and most accessors read its current spin, so they expect a loaded set.
 * DownloadMoreSpins compares the remaining count with a minimum, records the wanted theme in
 * _needSpinsThemeId and calls SaveData.
 */
using System.Collections.Generic;
using FC;

public static class ServerSpinsManager
{
	/// <summary>
	/// Thresholds for DownloadMoreSpins: when available spins fall to this count or below, more are
	/// requested. The Dev server uses 5000 and any other server uses 100.
	/// </summary>
	public const int MIN_SPINS_DEV = 5000;
	public const int MIN_SPINS_PROD = 100;
	/// <summary>
	/// Theme id whose spins are pending, read through RequestedThemeSpins. It holds "all" at start
	/// and after ResetNeedSpinsThemeId, and null when nothing is pending.
	/// </summary>
	private static string _needSpinsThemeId = "all";
	/// <summary>
	/// Set when a request is made with zero spins left. SpinsReceived then hides the downloading
	/// dialog and reloads at once. Cleared when the slot machine UI unloads.
	/// </summary>
	private static bool _waitingOnSpins = false;
	public static bool _enabled;
	private static bool _spinsForTheme;
	public static bool _debugText;
	private static ServerSpinSet _currentThemeSpins;
	private static ServerSpinSet _currentFeatureSpins;
	/// <summary>
	/// One-shot flag: the next GetNextSpin consumes it to splice a feature spin into the theme set.
	/// OnSlotMachineLoad resets it.
	/// </summary>
	public static bool _forceFeature = false;
	/// <summary>
	/// Undecoded spin blobs keyed by spin id. Each is removed as soon as it is parsed, so a blob is
	/// parsed only once.
	/// </summary>
	private static Dictionary<string, byte[]> _downloadedSpins = new Dictionary<string, byte[]>();
	/// <summary>
	/// Parsed sets keyed by spin id and kept across theme loads; when a new blob arrives, the
	/// existing set's spins are replaced in place.
	/// </summary>
	private static Dictionary<string, ServerSpinSet> _loadedSpins = new Dictionary<string, ServerSpinSet>();
	public static bool _useServerSpinsOverride = true;

	public static event System.Action OnBeforeGetNextSpin;

	/// <summary>
	/// Must run after the GameSettings, DataPersister and SlotMachine instances exist, because it
	/// subscribes to all three.
	/// </summary>
	public static void Init()
	{
		ServerSpinsManager._enabled = GameSettings.instance._useServerSpins;
		DataPersister.instance.AddOnDataLoadedCallback(ServerSpinsManager.OnDataLoaded);
		SlotMachine.instance.OnUnloadUi += ServerSpinsManager.OnSlotMachineUnload;
		SlotMachine.instance._model.BeforeLoadingCustomMechanics += ServerSpinsManager.OnSlotMachineLoad;
	}

	public static void ResetNeedSpinsThemeId()
	{
		ServerSpinsManager._needSpinsThemeId = "all";
	}

	/// <summary>
	/// Looks for spins in this order: a local resource (LocalFile themes only), then a downloaded
	/// blob, then an already parsed set. A cached LocalFile set is rewound to index 0 and returned
	/// without reloading. Returns null when no source has data.
	/// </summary>
	public static List<ServerSpin> LoadSpinsForBonusGame(SlotMachineThemeConfig config, string id, int numReels)
	{
		byte[] data = null;
		ServerSpinSet serverSpinSet = null;
		if (config._SpinsType == ServerSpinsManager.ServerSpinsType.LocalFile)
		{
			if (ServerSpinsManager._loadedSpins.TryGetValue(id, out serverSpinSet))
			{
				serverSpinSet.SetIndex(0);
				return serverSpinSet._spins;
			}
			// The resource name is the id plus "0000-spins", so id "abc" loads "abc0000-spins".
			string text = id + "0000-spins";
			// Resources.Load returns null for a missing asset, so the as-cast gives null and
			// .bytes throws; the catch turns that into "no local file".
			try
			{
				data = (UnityEngine.Resources.Load(text) as UnityEngine.TextAsset).bytes;
			}
			catch
			{
				data = null;
			}
			if (data != null)
			{
				FC.Debug.LogWarning("ServerSpinsManager.LoadSpinsForBonusGame: using local spins file! " + text);
			}
		}
		if (data == null)
		{
			ServerSpinsManager._downloadedSpins.TryGetValue(id, out data);
		}
		// Without new bytes a cached set is returned as is, without the rewind the LocalFile
		// branch does.
		if (data == null && ServerSpinsManager._loadedSpins.TryGetValue(id, out serverSpinSet))
		{
			return serverSpinSet._spins;
		}
		List<ServerSpin> list = null;
		if (data != null)
		{
			// The blob is dropped before parsing so a later call does not parse it again.
			ServerSpinsManager._downloadedSpins.Remove(id);
			list = ServerSpinsManager.LoadSpinsFromBytes(data, numReels, id);
			if (!ServerSpinsManager._loadedSpins.TryGetValue(id, out serverSpinSet))
			{
				// Sets created on this path are tagged ServerFile whatever the config's type.
				serverSpinSet = new ServerSpinSet(DataPersister.instance._data, id, ServerSpinsManager.ServerSpinsType.ServerFile);
				ServerSpinsManager._loadedSpins.Add(id, serverSpinSet);
			}
			serverSpinSet.SetSpins(list);
			serverSpinSet.SetIndex(0);
			return list;
		}
		FC.Debug.LogError("LoadSpinsFromResources: couldn't load! " + id);
		return null;
	}

	/// <summary>
	/// Checks the checksum over the whole buffer, then walks fixed-position records. Paid spins
	/// become list entries. A free spin is chained to the previous spin through _nextSpin, unless
	/// it carries a nonzero special tag that differs from the previous spin's tag; then it starts
	/// its own list entry. The result is a list of entry points, each followed by a chain of free
	/// spins.
	/// </summary>
	private static List<ServerSpin> LoadSpinsFromBytes(byte[] bytes, int numReels, string id)
	{
		List<ServerSpin> list = new List<ServerSpin>();
		int num = bytes.Length;
		int num2 = 0;
		int num3 = 0;
		byte[] array = null;
		array = ServerSpin.ExtractChecksumFromBytes(bytes, num);
		byte[] array2 = ServerSpin.CreateChecksumFromBytes(bytes, num);
		// On a mismatch the whole buffer is rejected with null, never a partial list.
		if (!array.IsSame(array2))
		{
			FC.Debug.LogError("ServerSpinsManager.LoadSpinsFromBytes: checksum failed! id=" + id + ", bytes=" + num.ToString("N0") + ", server=" + array.ToBase64() + ", client=" + array2.ToBase64());
			return null;
		}
		ServerSpin endSpin = null;
		int num4 = 0;
		// The last 8 bytes are not parsed as spins. For a 1,008-byte buffer with 20-byte records,
		// offsets 0, 20, … 980 give 50 spins.
		int num5 = num - 8;
		while (num4 < num5)
		{
			ServerSpin serverSpin = new ServerSpin(bytes, num4, numReels);
			if (serverSpin._paidSpin)
			{
				list.Add(serverSpin);
				num3++;
			}
			else
			{
				// A free spin with a new special tag becomes a separate entry, so it can be found
				// by tag rather than only reached by chaining.
				if (serverSpin._specialSpinTag > 0 && endSpin._specialSpinTag != serverSpin._specialSpinTag)
				{
					list.Add(serverSpin);
				}
				else
				{
					endSpin._nextSpin = serverSpin;
				}
				// num2 counts every free spin, including those that start a tagged entry; num3
				// counts paid spins. Both are used only in the log.
				num2++;
			}
			endSpin = serverSpin;
			// The ServerSpin constructor leaves the size of the record it just read in the static
			// _lastSize, so construction must come before this advance.
			num4 += ServerSpin._lastSize;
		}
		FC.Debug.Log(string.Concat(new string[]
		{
			"ServerSpinsManager.LoadSpinsFromBytes: id=",
			id,
			", bytes=",
			num.ToString("N0"),
			", free=",
			num2.ToString("N0"),
			", paid=",
			num3.ToString("N0"),
			", checksum=",
			(array == null) ? string.Empty : array.ToBase64()
		}));
		return list;
	}

	/// <summary>
	/// Makes sure pd.themeSpins is never null once persisted data has loaded.
	/// </summary>
	private static void OnDataLoaded(PersistedData pd)
	{
		if (pd.themeSpins == null)
		{
			pd.themeSpins = new Dictionary<string, int[]>();
		}
	}

	public static bool InFtueSpins
	{
		get
		{
			// False when no theme set is loaded, instead of throwing.
			return ServerSpinsManager.UseServerSpins && ServerSpinsManager._currentThemeSpins != null && ServerSpinsManager._currentThemeSpins.IsFtueSpin();
		}
	}

	public static bool UseServerSpins
	{
		get
		{
			// False in reel edit mode or when the override is off. GetNextSpin, SetIndex,
			// NextPaidSpinForForcedWin and the index description then do nothing or return a
			// fallback.
			return !Brain.instance._slotMachineModel._inReelEditMode && ServerSpinsManager._useServerSpinsOverride;
		}
	}

	public static bool HasSpinsForTheme
	{
		get
		{
			// True if the current spin has a linked follow-up or the index is still below the
			// count. With _idx 10, _cnt 10 and no _nextSpin, it is false.
			return ServerSpinsManager.UseServerSpins && ServerSpinsManager._currentThemeSpins != null && ((ServerSpinsManager._currentThemeSpins._spin != null && ServerSpinsManager._currentThemeSpins._spin._nextSpin != null) || ServerSpinsManager._currentThemeSpins._idx < ServerSpinsManager._currentThemeSpins._cnt);
		}
	}

	public static int AvailableSpinsAmount
	{
		get
		{
			// Needs a loaded theme set; this is the raw count minus the index.
			return ServerSpinsManager._currentThemeSpins._cnt - ServerSpinsManager._currentThemeSpins._idx;
		}
	}

	public static ServerSpin GetCurrentSpin()
	{
		// This accessor and the ones below read the current spin of the theme set directly and
		// assume a set and a current spin are loaded.
		return ServerSpinsManager._currentThemeSpins._spin;
	}

	public static ServerSpin GetLinkedNextSpin()
	{
		return ServerSpinsManager._currentThemeSpins._spin._nextSpin;
	}

	public static bool IsPaidSpin()
	{
		return ServerSpinsManager._currentThemeSpins._spin._paidSpin;
	}

	public static ServerSpin GetSpinAtIndex(int index)
	{
		return ServerSpinsManager._currentThemeSpins.GetSpinAtIndex(index);
	}

	public static bool SetIndexToBySpecialSpinTag(ServerSpin.SpecialSpinTag tag)
	{
		// FindSpin gives -1 when no spin carries the tag; in that case this logs and asks for more
		// spins for the set's theme.
		int num = ServerSpinsManager._currentThemeSpins.FindSpin(tag);
		if (num != -1)
		{
			ServerSpinsManager._currentThemeSpins.SetIndex(num);
			return true;
		}
		FC.Debug.LogError("ServerSpinManager:SetIndexToBySpecialSpinTag : Can't find any spins for:" + tag);
		ServerSpinsManager.DownloadMoreSpins(ServerSpinsManager._currentThemeSpins._themeConfig._id);
		return false;
	}

	public static ReelSpinSequence GetSpinSequence(ReelSpinList spinList)
	{
		if (ServerSpinsManager._currentThemeSpins == null)
		{
			return null;
		}
		ServerSpin spin = ServerSpinsManager._currentThemeSpins._spin;
		// A negative _rsmSpinIndex means the spin has no scripted reel sequence, so null is
		// returned; it is also null when no theme set is loaded.
		return (spin._rsmSpinIndex >= 0) ? spinList._spinDoctorList[spin._rsmSpinIndex]._sequence : null;
	}

	public static int[] GetMidSpinOutcomeIndexes()
	{
		ServerSpin spin = ServerSpinsManager._currentThemeSpins._spin;
		return spin._rsmMidSpinOutcomeIndexes;
	}

	public static int GetNextSetOfReelIndexes(int reel)
	{
		// One byte per reel, indexed by reel number.
		return ServerSpinsManager._currentThemeSpins._spin._reelIndexes[reel];
	}

	public static void VerifySpinWinRatio(double winRatio, bool useAltWinRatio = false)
	{
		ServerSpinsManager._currentThemeSpins._spin.VerifyWinRatio(winRatio, useAltWinRatio);
	}

	public static double GetWinRatioForCurrentSequence()
	{
		return ServerSpinsManager._currentThemeSpins._spin.GetRoundedWinRatioForSequence();
	}

	/// <summary>
	/// Reuses cached sets when no bytes are passed and the cached theme set still has spins or is
	/// mid-sequence. The feature set is reused only alongside a reused theme set. Anything not
	/// reused is rebuilt from the given bytes or a downloaded blob. When none exist,
	/// CreateSpinSetFromBytes returns null and the current set becomes null. It always ends by
	/// topping up through DownloadMoreSpins.
	/// </summary>
	public static void LoadNextSpinsFile(PersistedData pd, SlotMachineThemeConfig themeConfig, byte[] bytes = null)
	{
		bool flag = false;
		bool flag2 = false;
		// Feature spins live under their own id, e.g. "xyz" becomes "xyz_Features".
		string text = themeConfig._serverSpinId + "_Features";
		// TryGetValue writes straight into _currentThemeSpins, so it holds the cached set, or
		// null, even when the availability check fails.
		if (!flag && bytes == null && ServerSpinsManager._loadedSpins.TryGetValue(themeConfig._serverSpinId, out ServerSpinsManager._currentThemeSpins) && (ServerSpinsManager._currentThemeSpins.AvailableSpins() > 0 || ServerSpinsManager._currentThemeSpins.InSpinSequence()))
		{
			flag = true;
			if (ServerSpinsManager._loadedSpins.TryGetValue(text, out ServerSpinsManager._currentFeatureSpins) && (ServerSpinsManager._currentFeatureSpins.AvailableSpins() > 0 || ServerSpinsManager._currentFeatureSpins.InSpinSequence()))
			{
				flag2 = true;
			}
		}
		if (!flag)
		{
			ServerSpinsManager._currentThemeSpins = ServerSpinsManager.CreateSpinSetFromBytes(themeConfig._serverSpinId, themeConfig._reelsConfig._NumReels, pd, bytes);
		}
		if (!flag2)
		{
			// Feature sets are built only from downloaded blobs, never from passed-in bytes.
			ServerSpinsManager._currentFeatureSpins = ServerSpinsManager.CreateSpinSetFromBytes(text, themeConfig._reelsConfig._NumReels, pd, null);
		}
		if (ServerSpinsManager._currentThemeSpins == null)
		{
			FC.Debug.Log("ServerSpinsManager.LoadNextSpinsFile: failed to load spins!");
		}
		else
		{
			// The theme config is attached here so SetThemeSubId and SetIndexToBySpecialSpinTag
			// can read it later.
			ServerSpinsManager._currentThemeSpins._themeConfig = themeConfig;
			FC.Debug.Log(string.Concat(new object[]
			{
				"ServerSpinsManager.LoadNextSpinsFile: loaded spins. idx=",
				ServerSpinsManager._currentThemeSpins._idx,
				", totalSpins=",
				ServerSpinsManager._currentThemeSpins._cnt,
				", availableSpins=",
				ServerSpinsManager._currentThemeSpins.AvailableSpins(),
				", totalSpinsInTheme=",
				ServerSpinsManager._currentThemeSpins._themeSpin[0]
			}));
		}
		if (ServerSpinsManager._currentFeatureSpins != null)
		{
			FC.Debug.Log(string.Concat(new object[]
			{
				"ServerSpinsManager.LoadNextSpinsFile: loaded feature spins. idx=",
				ServerSpinsManager._currentFeatureSpins._idx,
				", totalSpins=",
				ServerSpinsManager._currentFeatureSpins._cnt,
				", availableSpins=",
				ServerSpinsManager._currentFeatureSpins.AvailableSpins(),
				", totalSpinsInTheme=",
				(ServerSpinsManager._currentThemeSpins != null) ? (object)ServerSpinsManager._currentThemeSpins._themeSpin[0] : string.Empty
			}));
		}
		ServerSpinsManager.DownloadMoreSpins(themeConfig._serverSpinId);
	}

	/// <summary>
	/// Returns null when no bytes are passed and none are downloaded, or when the checksum fails.
	/// Passed-in bytes tag a new set LocalFile, downloaded ones ServerFile.
	/// </summary>
	private static ServerSpinSet CreateSpinSetFromBytes(string themeId, int numReels, PersistedData pd, byte[] bytes)
	{
		ServerSpinSet serverSpinSet = null;
		ServerSpinsManager.ServerSpinsType type = (bytes == null) ? ServerSpinsManager.ServerSpinsType.ServerFile : ServerSpinsManager.ServerSpinsType.LocalFile;
		if (bytes != null || ServerSpinsManager._downloadedSpins.TryGetValue(themeId, out bytes))
		{
			ServerSpinsManager._downloadedSpins.Remove(themeId);
			if (Brain.instance._slotMachineModel._symbolCollectionManagerModel.GetReelsConfig()._useBigSymbols)
			{
				// Big-symbol reels parse one extra reel per record, so 5 reels are read as 6.
				numReels++;
			}
			List<ServerSpin> list = ServerSpinsManager.LoadSpinsFromBytes(bytes, numReels, themeId);
			if (list != null)
			{
				if (!ServerSpinsManager._loadedSpins.TryGetValue(themeId, out serverSpinSet))
				{
					serverSpinSet = new ServerSpinSet(pd, themeId, type);
					ServerSpinsManager._loadedSpins.Add(themeId, serverSpinSet);
				}
				serverSpinSet.SetSpins(list);
				serverSpinSet.SetIndex(0);
			}
		}
		return serverSpinSet;
	}

	/// <summary>
	/// Acts only when the sub id changes. It reloads through OnSlotMachineLoad, which clears both
	/// current sets first.
	/// </summary>
	public static void SetThemeSubId(string subId)
	{
		if (ServerSpinsManager._currentThemeSpins != null && ServerSpinsManager._currentThemeSpins._themeConfig._serverSpinSubId != subId)
		{
			ServerSpinsManager._currentThemeSpins._themeConfig._serverSpinSubId = subId;
			ServerSpinsManager.OnSlotMachineLoad(ServerSpinsManager._currentThemeSpins._themeConfig);
		}
	}

	public static void BeforeSlotMachineLoad(SlotMachineThemeConfig themeConfig)
	{
		ServerSpinsManager._spinsForTheme = (themeConfig._SpinsType != ServerSpinsManager.ServerSpinsType.LocalTuning);
	}

	/// <summary>
	/// Resets all per-theme state, then loads by spins type. Local files use the same "0000-spins"
	/// resource naming as LoadSpinsForBonusGame.
	/// </summary>
	public static void OnSlotMachineLoad(SlotMachineThemeConfig themeConfig)
	{
		ServerSpinsManager._spinsForTheme = true;
		ServerSpinsManager._currentThemeSpins = null;
		ServerSpinsManager._currentFeatureSpins = null;
		ServerSpinsManager._forceFeature = false;
		ServerSpinsManager.ServerSpinsType serverSpinsType = themeConfig._SpinsType;
		if (ServerSpinsManager.UseServerSpins && serverSpinsType == ServerSpinsManager.ServerSpinsType.ServerFile)
		{
			ServerSpinsManager.LoadNextSpinsFile(DataPersister.instance._data, themeConfig, null);
			if (ServerSpinsManager._currentThemeSpins == null)
			{
				FC.Debug.Log("ServerSpinsManager.OnSlotMachineLoad: " + themeConfig._serverSpinId + ", failed to load server spins");
			}
		}
		else if (ServerSpinsManager.UseServerSpins && serverSpinsType == ServerSpinsManager.ServerSpinsType.LocalFile)
		{
			string text = themeConfig._serverSpinId + "0000-spins";
			FC.Debug.LogWarning("ServerSpinsManager.OnSlotMachineLoad: using local spins file! " + text);
			byte[] bytes = (UnityEngine.Resources.Load(text) as UnityEngine.TextAsset).bytes;
			ServerSpinsManager.LoadNextSpinsFile(DataPersister.instance._data, themeConfig, bytes);
			if (ServerSpinsManager._currentThemeSpins == null)
			{
				FC.Debug.Log("ServerSpinsManager.OnSlotMachineLoad: " + themeConfig._serverSpinId + ", failed to load server spins");
			}
		}
		else
		{
			// Reached for LocalTuning themes and for any type while UseServerSpins is false.
			ServerSpinsManager._spinsForTheme = false;
			FC.Debug.LogWarning("ServerSpinsManager.OnSlotMachineLoad: using local tuning!");
		}
	}

	/// <summary>
	/// Overload that reloads for the slot machine's current theme config with downloaded data only.
	/// </summary>
	public static ServerSpinSet LoadNextSpinsFile()
	{
		ServerSpinsManager.LoadNextSpinsFile(DataPersister.instance._data, SlotMachine.instance._themeConfig, null);
		return ServerSpinsManager._currentThemeSpins;
	}

	/// <summary>
	/// Raises OnBeforeGetNextSpin first, so handlers can still set _forceFeature for this spin.
	/// After advancing, it checks whether a top-up is needed.
	/// </summary>
	public static void GetNextSpin()
	{
		if (ServerSpinsManager.UseServerSpins)
		{
			if (ServerSpinsManager.OnBeforeGetNextSpin != null)
			{
				ServerSpinsManager.OnBeforeGetNextSpin();
			}
			// A forced feature is used only if the feature set still has spins; otherwise the flag
			// stays set and a normal spin is taken.
			if (ServerSpinsManager._forceFeature && ServerSpinsManager._currentFeatureSpins != null && ServerSpinsManager._currentFeatureSpins.AvailableSpins() > 0)
			{
				ServerSpinsManager._forceFeature = false;
				ServerSpinsManager._currentFeatureSpins.NextSpin(true);
				ServerSpin spin = ServerSpinsManager._currentFeatureSpins._spin;
				FC.Debug.Log("ServerSpinsManager.GetNextSpin: inserted feature spin. " + ServerSpinsManager._currentFeatureSpins.ToString());
				// The feature spin is spliced into the theme set and the reels model is marked
				// "ForcedFeature".
				ServerSpinsManager._currentThemeSpins.InsertSpin(spin);
				Brain.instance._slotMachineModel._symbolCollectionManagerModel._forcedResult = "ForcedFeature";
			}
			else
			{
				ServerSpinsManager._currentThemeSpins.NextSpin(false);
			}
			ServerSpinsManager.DownloadMoreSpins(SlotMachine.instance._themeId);
		}
	}

	public static bool InSpinSequence()
	{
		return ServerSpinsManager._currentThemeSpins.InSpinSequence();
	}

	public static bool NextPaidSpinForForcedWin()
	{
		// Always returns true, even when server spins are off and nothing advances.
		if (ServerSpinsManager.UseServerSpins)
		{
			ServerSpinsManager._currentThemeSpins.NextSpin(true);
		}
		return true;
	}

	public static void ReplayLastSpin(int idx = -1)
	{
		// -1 means replay the current spin, using the spin's own stored index.
		if (idx == -1)
		{
			idx = ServerSpinsManager._currentThemeSpins._spin._idx;
		}
		ServerSpinsManager._currentThemeSpins.SetIndex(idx);
		if (!SlotMachine.instance._simulatorSkipLogs)
		{
			FC.Debug.Log("ServerSpinsManager.ReplayLastSpin: idx=" + ServerSpinsManager._currentThemeSpins._idx);
		}
	}

	public static bool HasMoreSpins()
	{
		// With server spins off there is always "more". Otherwise it reloads once when the set is
		// exhausted and reports the state after the reload.
		if (!ServerSpinsManager.UseServerSpins)
		{
			return true;
		}
		if (!ServerSpinsManager.HasSpinsForTheme)
		{
			FC.Debug.Log("ServerSpinsManager.HasMoreSpins: no more spins in block, loading next one");
			ServerSpinsManager.LoadNextSpinsFile();
		}
		return ServerSpinsManager.HasSpinsForTheme;
	}

	private static void OnSlotMachineUnload(UiManagerSlotMachine ui)
	{
		ServerSpinsManager._waitingOnSpins = false;
	}

	public static int GetCurrentSpinIdx()
	{
		return ServerSpinsManager._currentThemeSpins._spin._idx;
	}

	public static string GetCurrentSpinIdxDescription()
	{
		if (ServerSpinsManager.UseServerSpins)
		{
			return ServerSpinsManager._currentThemeSpins.ToString();
		}
		return null;
	}

	/// <summary>
	/// Moves to an absolute index, and moves back if that leaves no playable spin. With _cnt 50,
	/// index 60 and no linked follow-up, HasSpinsForTheme is false and the old index is restored.
	/// </summary>
	public static void SetIndex(int index)
	{
		if (ServerSpinsManager.UseServerSpins)
		{
			int idx = ServerSpinsManager._currentThemeSpins._idx;
			ServerSpinsManager._currentThemeSpins.SetIndex(index);
			if (!ServerSpinsManager.HasSpinsForTheme)
			{
				FC.Debug.LogError("Invalid index! We have " + ServerSpinsManager._currentThemeSpins._spins.Count + " for this theme. Reverting to old position.");
				ServerSpinsManager._currentThemeSpins.SetIndex(idx);
			}
			FC.Debug.Log(string.Concat(new object[]
			{
				"ServerSpinsManager.SetIndex: index=",
				index,
				", spin=",
				ServerSpinsManager._currentThemeSpins._spin
			}));
		}
	}

	public static void AddToIndex(int count)
	{
		// A relative move that goes through the same check and rollback as SetIndex.
		ServerSpinsManager.SetIndex(ServerSpinsManager._currentThemeSpins._idx + count);
	}

	/// <summary>
	/// If a request for this theme is already pending, it saves again (unless a remote save is
	/// running) and marks waiting when empty. Otherwise it compares the count with the threshold.
	/// At or below it, the theme is recorded and data saved, unless a blob is already waiting.
	/// Above it, the pending request and the waiting flag are cleared.
	/// </summary>
	private static void DownloadMoreSpins(string themeId)
	{
		// A missing theme set counts as zero available, which also sets _waitingOnSpins.
		int num = (ServerSpinsManager._currentThemeSpins != null) ? ServerSpinsManager._currentThemeSpins.AvailableSpins() : 0;
		if (ServerSpinsManager._needSpinsThemeId.IsNotEmpty() && themeId.IsNotEmpty() && ServerSpinsManager._needSpinsThemeId == themeId)
		{
			if (!SlotMachine.instance._gameplaySimulator)
			{
				FC.Debug.Log("ServerSpinsManager.DownloadMoreSpins: already requested new spins! " + ServerSpinsManager._needSpinsThemeId);
			}
			if (!RemoteSaves.instance._saving)
			{
				DataPersister.instance.SaveData(true, false, false);
			}
			if (num == 0)
			{
				ServerSpinsManager._waitingOnSpins = true;
			}
		}
		else
		{
			int num2 = (RemoteSaves._server != RemoteSaves.ServerType.Dev) ? MIN_SPINS_PROD : MIN_SPINS_DEV;
			// On prod, 100 left triggers a request, while 101 clears any pending id, "all"
			// included.
			if (num <= num2)
			{
				if (ServerSpinsManager._downloadedSpins.ContainsKey(themeId))
				{
					// A downloaded but unparsed blob will be picked up by the next
					// LoadNextSpinsFile, so no new request is made.
					return;
				}
				ServerSpinsManager._needSpinsThemeId = themeId;
				if (num == 0)
				{
					ServerSpinsManager._waitingOnSpins = true;
					FC.Debug.Log("ServerSpinsManager.DownloadMoreSpins: no spins available, downloading more now! " + ServerSpinsManager._needSpinsThemeId);
				}
				else
				{
					FC.Debug.Log(string.Concat(new object[]
					{
						"ServerSpinsManager.DownloadMoreSpins: minimum spins available (",
						num,
						"), downloading more now! ",
						ServerSpinsManager._needSpinsThemeId
					}));
				}
				DataPersister.instance.SaveData(true, false, false);
			}
			else
			{
				ServerSpinsManager._needSpinsThemeId = null;
				ServerSpinsManager._waitingOnSpins = false;
			}
		}
	}

	internal static string RequestedThemeSpins()
	{
		return ServerSpinsManager._needSpinsThemeId;
	}

	internal static void OnNewThemeUnlocked(string themeId)
	{
		// Replaces any pending id other than "all", unless this theme's blob has already arrived.
		if ((ServerSpinsManager._needSpinsThemeId.IsEmpty() || ServerSpinsManager._needSpinsThemeId != "all") && !ServerSpinsManager._downloadedSpins.ContainsKey(themeId))
		{
			ServerSpinsManager._needSpinsThemeId = themeId;
		}
	}

	/// <summary>
	/// Any response clears a pending "all", even an empty one. Each value is base64-decoded and
	/// stored, replacing an older blob for the same key. The pending id is cleared when its key
	/// arrives. If a caller was waiting, the dialog is hidden and the current theme reloaded.
	/// </summary>
	internal static void SpinsReceived(Dictionary<string, string> spins)
	{
		if (ServerSpinsManager._needSpinsThemeId == "all")
		{
			ServerSpinsManager._needSpinsThemeId = null;
		}
		foreach (KeyValuePair<string, string> keyValuePair in spins)
		{
			string key = keyValuePair.Key;
			byte[] array = keyValuePair.Value.Base64DecodeIntoBytes();
			ServerSpinsManager._downloadedSpins[key] = array;
			if (key == ServerSpinsManager._needSpinsThemeId)
			{
				ServerSpinsManager._needSpinsThemeId = null;
			}
			FC.Debug.Log("ServerSpinsManager.SpinsReceived: " + key + ", bytes=" + array.Length);
		}
		if (ServerSpinsManager._waitingOnSpins)
		{
			ServerSpinsManager._waitingOnSpins = false;
			DownloadingAndErrorDialog instance = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingTuningData);
			if (instance != null)
			{
				instance.HideImmediately();
			}
			ServerSpinsManager.LoadNextSpinsFile(DataPersister.instance._data, SlotMachine.instance._themeConfig, null);
		}
	}

	/// <summary>
	/// Joins the current spin's reel indexes with dashes, so [3, 17, 0] becomes "3-17-0". It gives
	/// an empty string when there is no spin or no index array.
	/// </summary>
	public static string GetCurrentSpinReelIndexes()
	{
		if (ServerSpinsManager._currentThemeSpins == null || ServerSpinsManager._currentThemeSpins._spin == null)
		{
			return string.Empty;
		}
		byte[] reelIndexes = ServerSpinsManager._currentThemeSpins._spin._reelIndexes;
		if (reelIndexes == null)
		{
			return string.Empty;
		}
		int num = reelIndexes.Length;
		string[] array = new string[num];
		for (int i = 0; i < num; i++)
		{
			array[i] = reelIndexes[i].ToString();
		}
		return string.Join("-", array);
	}

	public static void AddDebugSpin(ServerSpin spin)
	{
		ServerSpinsManager._currentThemeSpins.AddDebugSpin(spin);
	}

	/// <summary>
	/// ServerFile parses downloaded blobs, LocalFile parses a bundled resource, and LocalTuning
	/// turns server spins off for the theme.
	/// </summary>
	public enum ServerSpinsType
	{
		ServerFile,
		LocalFile,
		LocalTuning
	}
}
