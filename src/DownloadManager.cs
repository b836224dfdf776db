/*
 * Downloads named files one at a time, caches them on disk and hands the results to callbacks
 * registered per request source. Every request enters through DownloadFile. It merges into a
 * matching current or queued request, or completes at once from the disk cache. Otherwise it
 * either starts DownloadFileCor or waits in _queue. DownloadFileCor owns _currentDownload until
 * DownloadFileEnd clears it. ProcessQueue then re-issues the next queued request through
 * DownloadFile. Failed downloads are deleted and re-queued until the retry limit, after which the
 * error callbacks run.
 */
using ZENLANIX;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = ZENLANIX.Debug;

public class DownloadManager : MonoBehaviour
{
	public static bool _debugLogs;

	public bool _dummy;

	private FCDiskUtility _disk;

	/// <summary>
	/// Set in Awake; the last instance to wake is the one returned.
	/// </summary>
	public static DownloadManager instance;

	/// <summary>
	/// The single request DownloadFileCor is working on. While it is non-null, ProcessQueue does
	/// nothing and new requests for other files are queued behind it.
	/// </summary>
	public DownloadRequest _currentDownload;

	/// <summary>
	/// Pending requests. They are not started from here: ProcessQueue dequeues one and replays it
	/// through DownloadFile once per callback source.
	/// </summary>
	public Queue<DownloadRequest> _queue = new Queue<DownloadRequest>();

	/// <summary>
	/// Requests keyed by filename, both in progress and completed from cache. DownloadFileCor
	/// refuses to start a filename already present here, so DeleteFile must drop the entry before a
	/// retry.
	/// </summary>
	public Dictionary<string, DownloadRequest> _downloads = new Dictionary<string, DownloadRequest>();

	/// <summary>
	/// Only checked after the WWW has finished, so pausing holds back result handling, not the
	/// transfer itself.
	/// </summary>
	private bool _isPaused;

	public static readonly int[] DELETE_PACKAGES = new int[]
	{
		1,
		2,
		3,
		4,
		5
	};

	public event Action _onEmptyQueue;

	/// <summary>
	/// Receives every progress percentage for whichever request is downloading, alongside that
	/// request's own status callbacks.
	/// </summary>
	private event Action<DownloadRequest, int> _globalDownloadStatus;

	public void AddGlobalDownloadStatusCb(Action<DownloadRequest, int> cb)
	{
		this._globalDownloadStatus += cb;
	}

	public void RemoveGlobalDownloadStatusCb(Action<DownloadRequest, int> cb)
	{
		this._globalDownloadStatus -= cb;
	}

	private void Awake()
	{
		// Turns off compression for Unity's cache before any download starts.
		Caching.compressionEnabled = false;
		this._disk = new FCDiskUtility(true);
		IapManager.instance.GetSkusFromCache();
		DownloadManager.instance = this;
		// Runs every time the manager wakes, so the listed folders are removed on each start.
		this.DeleteOldCacheFolders();
	}

	private void DeleteOldCacheFolders()
	{
		// Each number becomes a folder name; for example 3 gives "packages/3".
		int[] dELETE_PACKAGES = DownloadManager.DELETE_PACKAGES;
		for (int i = 0; i < dELETE_PACKAGES.Length; i++)
		{
			int num = dELETE_PACKAGES[i];
			this.DeleteDirectory("packages/" + num);
		}
		// Deletes "promos-2/1", "promos-2/2" and "promos-2/3"; the N0 format leaves these small
		// numbers unchanged.
		for (int j = 1; j < 4; j++)
		{
			this.DeleteDirectory(string.Format("{0}/{1:N0}", "promos-2", j));
		}
	}

	public void DeletePromoFolder()
	{
		this.DeleteDirectory("promos-2");
	}

	public void Reset(bool alsoClearCache = true)
	{
		// Clearing always empties the queue and the request table and stops every coroutine,
		// including any in-flight DownloadFileCor, so no callbacks fire for requests that were
		// pending.
		if (alsoClearCache)
		{
			this.DeleteDirectory(string.Empty);
		}
		this._queue.Clear();
		this._downloads.Clear();
		base.StopAllCoroutines();
		this._currentDownload = null;
	}

	public void Pause()
	{
		// Each call flips the state, so two calls resume.
		this._isPaused = !this._isPaused;
		Debug.Log("DownloadManager: paused=" + this._isPaused);
	}

	public static string GetThemePackageFilename(string theme)
	{
		// Normalizes the theme by lowercasing and removing spaces, so "Wild West" becomes
		// "wildwest". A null theme yields an empty name, which IsThemeDownloaded treats as not
		// downloaded.
		if (theme != null)
		{
			return AssetBundleUtility.GetAssetBundleFileName(theme.ToLower().Replace(" ", string.Empty));
		}
		Debug.LogError("Theme is null");
		return string.Empty;
	}

	public static string GetPromoPackageFilename(string promo)
	{
		return AssetBundleUtility.GetAssetBundleFileName(promo, null, HelperMethods.Platform, true, "2x");
	}

	public static string GetThemePackageDirectory(string theme)
	{
		// Uses the same lowercase, space-free normalization as GetThemePackageFilename, so a
		// theme's file and directory names agree.
		return AssetBundleUtility.GetAssetBundleFolder(theme.ToLower().Replace(" ", string.Empty), false);
	}

	public static string GetPromoPackageDirectory(string promo)
	{
		return AssetBundleUtility.GetAssetBundleFolder(promo, true);
	}

	public bool IsThemeDownloaded(string theme)
	{
		if (string.IsNullOrEmpty(theme))
		{
			return false;
		}
		string themePackageFilename = DownloadManager.GetThemePackageFilename(theme);
		// Guards against the empty name GetThemePackageFilename returns for a null theme before
		// asking the disk.
		return !string.IsNullOrEmpty(themePackageFilename) && this.IsFileDownloaded(themePackageFilename);
	}

	public bool IsPromoDownloaded(PromoInfo promoInfo)
	{
		return this.IsPromoDownloaded(promoInfo._url);
	}

	public bool IsPromoDownloaded(string promoAb)
	{
		return this.IsFileDownloaded(DownloadManager.GetPromoPackageFilename(promoAb));
	}

	public bool IsFileDownloaded(string path)
	{
		// A file counts as downloaded purely by its presence on disk; the request table is not
		// consulted.
		string fullPathIfExists = this._disk.GetFullPathIfExists(path);
		return fullPathIfExists != null;
	}

	public IEnumerator RetryDownloadCor(string filename, string theme, DownloadRequestSource source, Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup> callbacks, DownloadFlags downloadType, int retryCount, string userData)
	{
		// Re-issues a failed download once per callback source after a delay, so each source gets
		// its own callbacks back.
		Debug.Log("RetryDownloadCor: " + theme + ", " + filename + ", retryCount=" + retryCount);
		// Removes both the cached file and the _downloads entry, so the next DownloadFile call
		// neither finds it in cache nor trips DownloadFileCor's duplicate check.
		this.DeleteFile(filename);
		// The delay grows with the retry count but never drops below 3 seconds: retry 1 waits 3 s
		// and retry 4 waits 12 s.
		yield return new WaitForSeconds(Mathf.Max(3f, (float)(retryCount * 3)));
		foreach (KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> item in callbacks)
		{
			// Theme takes precedence over LobbyCard, and both go back through their own helpers so
			// the filename is rebuilt from the theme name.
			if ((downloadType & DownloadFlags.Theme) == DownloadFlags.Theme)
			{
				this.DownloadTheme(theme, item.Key, item.Value, retryCount);
			}
			else if ((downloadType & DownloadFlags.LobbyCard) == DownloadFlags.LobbyCard)
			{
				this.DownloadLobbyCard(theme, item.Key, item.Value, retryCount);
			}
			else
			{
				this.DownloadFile(filename, item.Key, item.Value, downloadType, theme, false, retryCount, userData);
			}
		}
		yield break;
	}

	public bool IsAnythingDownloading()
	{
		return this._currentDownload == null && this._downloads.Count == 0;
	}

	/// <summary>
	/// Matches the theme string exactly, checking queued requests before the current one.
	/// </summary>
	public DownloadRequest IsThemeDownloading(string theme)
	{
		foreach (DownloadRequest current in this._queue)
		{
			if (current.HasFlag(DownloadFlags.Theme) && current._theme == theme)
			{
				return current;
			}
		}
		if (this._currentDownload != null && this._currentDownload.HasFlag(DownloadFlags.Theme) && this._currentDownload._theme == theme)
		{
			return this._currentDownload;
		}
		return null;
	}

	public DownloadRequest DownloadThemeInBackground(string theme, int retryCount = 0)
	{
		Debug.Log("DownloadThemeInBackground: " + theme);
		string themePackageFilename = DownloadManager.GetThemePackageFilename(theme);
		// Reports success by releasing the asset bundle for the Dummy source rather than keeping
		// it, since no caller is waiting on a background download.
		DownloadRequestCallbackGroup callbacks = new DownloadRequestCallbackGroup
		{
			_successCb = new Func<DownloadRequest, bool>(this.DownloadThemeInBackgroundSuccess)
		};
		// Background marks this download as one that a later new request may cancel;
		// DeleteOldContent makes a successful download clear the theme's old package directory
		// first.
		return this.DownloadFile(themePackageFilename, DownloadRequestSource.Dummy, callbacks, DownloadFlags.AssetBundle | DownloadFlags.Theme | DownloadFlags.Background | DownloadFlags.DeleteOldContent, theme, false, retryCount, null);
	}

	private bool DownloadThemeInBackgroundSuccess(DownloadRequest downloadRequest)
	{
		Debug.Log("DownloadManager: background download success. file: " + downloadRequest._filename);
		downloadRequest.DoneWithAssetBundle(DownloadRequestSource.Dummy, true);
		return true;
	}

	public DownloadRequest DownloadTheme(string theme, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int retryCount = 0)
	{
		string themePackageFilename = DownloadManager.GetThemePackageFilename(theme);
		return this.DownloadFile(themePackageFilename, source, callbacks, DownloadFlags.AssetBundle | DownloadFlags.Theme | DownloadFlags.DeleteOldContent, theme, false, retryCount, null);
	}

	public DownloadRequest DownloadLobbyCard(string theme, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int retryCount = 0)
	{
		// The prefix is added before normalization, so "Wild West" becomes "lobbycard-wildwest",
		// while _theme keeps the original name for retries.
		string themePackageFilename = DownloadManager.GetThemePackageFilename("lobbycard-" + theme);
		return this.DownloadFile(themePackageFilename, source, callbacks, DownloadFlags.AssetBundle | DownloadFlags.LobbyCard, theme, false, retryCount, null);
	}

	public DownloadRequest DownloadPromo(string promo, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int retryCount = 0, string userData = null)
	{
		string promoPackageFilename = DownloadManager.GetPromoPackageFilename(promo);
		// Promos store an empty theme, so DeleteOldContent handling and theme lookups never match
		// them.
		return this.DownloadFile(promoPackageFilename, source, callbacks, DownloadFlags.AssetBundle | DownloadFlags.Promo, string.Empty, false, retryCount, userData);
	}

	public DownloadRequest DownloadPromoInBackground(string promo)
	{
		string promoPackageFilename = DownloadManager.GetPromoPackageFilename(promo);
		// Reuses the background theme success handler, which releases the asset bundle.
		DownloadRequestCallbackGroup callbacks = new DownloadRequestCallbackGroup
		{
			_successCb = new Func<DownloadRequest, bool>(this.DownloadThemeInBackgroundSuccess)
		};
		return this.DownloadFile(promoPackageFilename, DownloadRequestSource.Dummy, callbacks, DownloadFlags.AssetBundle | DownloadFlags.Promo | DownloadFlags.Background, string.Empty, false, 0, null);
	}

	public DownloadRequest DownloadPromoTile(string tile, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int retryCount = 0, string userData = null)
	{
		string promoPackageFilename = DownloadManager.GetPromoPackageFilename(tile);
		return this.DownloadFile(promoPackageFilename, source, callbacks, DownloadFlags.AssetBundle | DownloadFlags.Promo, string.Empty, false, retryCount, userData);
	}

	/// <summary>
	/// Loads an already cached texture file through a file URL, then runs the given source's
	/// callbacks the same way a finished download would.
	/// </summary>
	private IEnumerator LoadTextureFromCache(DownloadRequest req, DownloadRequestSource source)
	{
		WWW dl = new WWW(DownloadManager.GetFilePrefix() + req._path);
		yield return dl;
		bool success = true;
		if (!string.IsNullOrEmpty(dl.error))
		{
			success = false;
			Debug.LogError("LoadTextureFromCache: error: " + dl.error);
		}
		if (success)
		{
			if ((req._flags & DownloadFlags.SpritePacking) == DownloadFlags.SpritePacking)
			{
				req._texture = dl.texture;
			}
			else
			{
				req._texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
				dl.LoadImageIntoTexture(req._texture);
			}
			// A texture no larger than 8 by 8 in both dimensions is treated as a failed load and
			// destroyed.
			if (req._texture.width <= 8 && req._texture.height <= 8)
			{
				success = false;
				UnityEngine.Object.Destroy(req._texture);
				req._texture = null;
			}
		}
		if (!success)
		{
			// Failure goes through the delayed retry path with the retry count raised by one,
			// which also deletes the cached copy.
			base.StartCoroutine(this.RetryDownloadCor(req._filename, req._theme, DownloadRequestSource.Retry, req._callbacks, req._flags, req._retryCount + 1, req._userData));
		}
		else
		{
			DownloadRequestCallbackGroup downloadRequestCallbackGroup = null;
			// Only the requesting source is notified; other sources registered on the same request
			// are left alone.
			if (req._callbacks.TryGetValue(source, out downloadRequestCallbackGroup))
			{
				downloadRequestCallbackGroup._startedDownloadCb(req);
				downloadRequestCallbackGroup._statusCb(100);
				success = downloadRequestCallbackGroup._successCb(req);
			}
			if (!success)
			{
				Debug.Log("LoadTextureFromCache: success cb failed. " + req._filename);
				base.StartCoroutine(this.RetryDownloadCor(req._filename, req._theme, DownloadRequestSource.Retry, req._callbacks, req._flags, req._retryCount + 1, req._userData));
			}
		}
		yield break;
	}

	/// <summary>
	/// Resolves a request in four stages, each returning early: the file is the current download,
	/// it is local or cached on disk, it is already queued, or it is new. The first, third and
	/// fourth return the request object; the cached stage returns it only when every check and
	/// callback succeeds.
	/// </summary>
	public DownloadRequest DownloadFile(string filename, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, DownloadFlags downloadType, string theme = null, bool isLocal = false, int retryCount = 0, string userData = null)
	{
		Debug.Log("DownloadFile: new download request. source(" + source + ") file(" + filename + ")");
		// Joining the current download replaces any callback group already held for this source,
		// so the newer caller wins.
		if (this._currentDownload != null && this._currentDownload._filename == filename)
		{
			Debug.Log(string.Format("DownloadFile: currently downloading this file. source({0}) file({1})", source, filename));
			if (callbacks != null)
			{
				if (this._currentDownload._callbacks.ContainsKey(source))
				{
					this._currentDownload._callbacks[source] = callbacks;
				}
				else
				{
					this._currentDownload._callbacks.Add(source, callbacks);
				}
			}
			if (!string.IsNullOrEmpty(theme))
			{
				this._currentDownload._theme = theme;
			}
			// The retry count is overwritten rather than kept, so a fresh request resets the
			// retries of the download in progress.
			this._currentDownload._retryCount = retryCount;
			if (this._currentDownload._userData.IsEmpty())
			{
				this._currentDownload._userData = userData;
			}
			// A foreground request for the same file promotes it, so it can no longer be cancelled
			// as background.
			this.ClearBackgroundFlag(downloadType, this._currentDownload);
			return this._currentDownload;
		}
		string fullPath = this._disk.GetFullPath(filename);
		// Cache hit: callbacks fire synchronously here, except for non-local textures, which are
		// loaded by LoadTextureFromCache and report later.
		if (isLocal || this.IsFileDownloaded(filename))
		{
			bool flag = true;
			DownloadRequest downloadRequest;
			Debug.Log(string.Format("DownloadFile: already downloaded. source({0})", source));
			if (this._downloads.ContainsKey(filename))
			{
				downloadRequest = this._downloads[filename];
				// Only promos take the new caller's userData on a cached request; other types keep
				// what they were first created with.
				if ((downloadRequest._flags & DownloadFlags.Promo) == DownloadFlags.Promo)
				{
					downloadRequest._userData = userData;
				}
			}
			else
			{
				downloadRequest = new DownloadRequest();
				downloadRequest._texture = null;
				downloadRequest._isLocal = isLocal;
				downloadRequest._filename = filename;
				downloadRequest._path = fullPath;
				downloadRequest._flags = downloadType;
				downloadRequest._userData = userData;
				downloadRequest._complete = true;
				downloadRequest._isDownloading = false;
				this._downloads.Add(downloadRequest._filename, downloadRequest);
			}
			if (!string.IsNullOrEmpty(theme))
			{
				downloadRequest._theme = theme;
			}
			if (callbacks != null)
			{
				if (downloadRequest._callbacks.ContainsKey(source))
				{
					downloadRequest._callbacks[source] = callbacks;
				}
				else
				{
					downloadRequest._callbacks.Add(source, callbacks);
				}
			}
			downloadRequest._retryCount = retryCount;
			if ((downloadRequest._flags & DownloadFlags.Texture) == DownloadFlags.Texture && downloadRequest._texture == null)
			{
				if (isLocal)
				{
					// Local textures come from the Resources "download/" folder as raw image bytes
					// and are hidden so scene unloads do not destroy them.
					TextAsset textAsset = Resources.Load("download/" + downloadRequest._filename, typeof(TextAsset)) as TextAsset;
					downloadRequest._texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
					flag = downloadRequest._texture.LoadImage(textAsset.bytes);
					downloadRequest._texture.hideFlags = HideFlags.HideAndDontSave;
					Resources.UnloadAsset(textAsset);
				}
				else
				{
					base.StartCoroutine(this.LoadTextureFromCache(downloadRequest, source));
					return downloadRequest;
				}
			}
			else if ((downloadRequest._flags & DownloadFlags.RawBytes) == DownloadFlags.RawBytes && downloadRequest._bytes == null)
			{
				downloadRequest._bytes = this._disk.Get(downloadRequest._filename);
			}
			// Cached files report started, then 100 percent, then success, mirroring the order
			// DownloadFileCor uses.
			if (flag && callbacks != null)
			{
				callbacks._startedDownloadCb(downloadRequest);
				callbacks._statusCb(100);
				flag = callbacks._successCb(downloadRequest);
			}
			// A failed success callback deletes the cached file and falls through, so the same
			// call queues or starts a fresh download.
			if (!flag)
			{
				Debug.Log(string.Format("DownloadFile: found in cache but success cb failed. source({0}) file({1})", source, filename));
				this.DeleteFile(downloadRequest._filename);
				downloadRequest = null;
			}
			else
			{
				return downloadRequest;
			}
		}
		foreach (DownloadRequest current in this._queue)
		{
			if (current._filename == filename)
			{
				Debug.Log(string.Format("DownloadFile: already in queue. source({0}) file({1})", source, filename));
				if (callbacks != null)
				{
					if (current._callbacks.ContainsKey(source))
					{
						current._callbacks[source] = callbacks;
					}
					else
					{
						current._callbacks.Add(source, callbacks);
					}
				}
				if (!string.IsNullOrEmpty(theme))
				{
					current._theme = theme;
				}
				current._retryCount = retryCount;
				// Existing userData is kept; the new value only fills an empty slot.
				if (current._userData.IsEmpty())
				{
					current._userData = userData;
				}
				this.ClearBackgroundFlag(downloadType, current);
				return current;
			}
		}
		DownloadRequest downloadRequest2 = new DownloadRequest();
		downloadRequest2._filename = filename;
		downloadRequest2._path = fullPath;
		downloadRequest2._flags = downloadType;
		downloadRequest2._isLocal = isLocal;
		downloadRequest2._userData = userData;
		if (callbacks != null)
		{
			if (downloadRequest2._callbacks.ContainsKey(source))
			{
				downloadRequest2._callbacks[source] = callbacks;
			}
			else
			{
				downloadRequest2._callbacks.Add(source, callbacks);
			}
		}
		downloadRequest2._retryCount = retryCount;
		if (!string.IsNullOrEmpty(theme))
		{
			downloadRequest2._theme = theme;
		}
		// A new request cancels a background download: with its WWW disposed and nulled,
		// DownloadFileCor takes its cancelled branch, which removes the request without re-queuing
		// it.
		if (this._currentDownload != null && this._currentDownload._www != null && (this._currentDownload._flags & DownloadFlags.Background) == DownloadFlags.Background)
		{
			this._currentDownload._www.Dispose();
			this._currentDownload._www = null;
		}
		// With nothing current, DownloadFileCor runs synchronously up to its first yield and sets
		// _currentDownload, so later calls in the same frame see it.
		if (this._currentDownload == null)
		{
			Debug.Log(string.Format("DownloadFile: starting new DL immediately. source({0}) file({1}) retries({2})", new object[]
			{
				source,
				filename,
				downloadRequest2._retryCount
			}));
			base.StartCoroutine(this.DownloadFileCor(downloadRequest2));
		}
		else
		{
			bool flag2 = true;
			// A new request is left unqueued when the current WWW is still live and either it or a
			// queued request is a background theme or lobby card. The caller still gets the
			// request object, but nothing will start it.
			if (this._currentDownload._www != null)
			{
				if ((this._currentDownload.HasFlag(DownloadFlags.Theme) || this._currentDownload.HasFlag(DownloadFlags.LobbyCard)) && this._currentDownload.HasFlag(DownloadFlags.Background))
				{
					flag2 = false;
				}
				else
				{
					foreach (DownloadRequest current2 in this._queue)
					{
						if (current2.HasFlag(DownloadFlags.Theme) || current2.HasFlag(DownloadFlags.LobbyCard))
						{
							if (current2.HasFlag(DownloadFlags.Background))
							{
								flag2 = false;
								break;
							}
						}
					}
				}
			}
			if (flag2)
			{
				Debug.Log(string.Format("DownloadFile: queued DL. source({0}) file({1}) retries({2})", new object[]
				{
					source,
					filename,
					downloadRequest2._retryCount
				}));
				// Queued requests report 0 percent at once so the caller can show a waiting state.
				if (callbacks != null && callbacks._statusCb != null)
				{
					callbacks._statusCb(0);
				}
				this._queue.Enqueue(downloadRequest2);
			}
			else
			{
				Debug.Log(string.Format("DownloadFile: NOT QUEING! source({0}) file({1}) retries({2})", new object[]
				{
					source,
					filename,
					downloadRequest2._retryCount
				}));
			}
		}
		return downloadRequest2;
	}

	/// <summary>
	/// Clears Background on the existing request only when the new request lacks it; a background
	/// request never adds the flag to a foreground one.
	/// </summary>
	private void ClearBackgroundFlag(DownloadFlags newDownload, DownloadRequest oldDownload)
	{
		if ((newDownload & DownloadFlags.Background) != DownloadFlags.Background && (oldDownload._flags & DownloadFlags.Background) == DownloadFlags.Background)
		{
			oldDownload._flags &= ~DownloadFlags.Background;
		}
	}

	private void ProcessQueue()
	{
		if (this._currentDownload != null)
		{
			return;
		}
		if (this._queue.Count > 0)
		{
			DownloadRequest downloadRequest = this._queue.Dequeue();
			Debug.Log(string.Format("DownloadFile: got next item off queue. file({0}) retries({1})", downloadRequest._filename, downloadRequest._retryCount));
			bool flag = false;
			// Replays the request once per source. The first call starts DownloadFileCor, which
			// sets _currentDownload at once, so the remaining calls merge into it as "currently
			// downloading".
			foreach (KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> current in downloadRequest._callbacks)
			{
				flag = true;
				this.DownloadFile(downloadRequest._filename, current.Key, current.Value, downloadRequest._flags, downloadRequest._theme, downloadRequest._isLocal, downloadRequest._retryCount, downloadRequest._userData);
			}
			if (!flag)
			{
				// A request with no callbacks is still started under the Dummy source so it is not
				// lost.
				this.DownloadFile(downloadRequest._filename, DownloadRequestSource.Dummy, null, downloadRequest._flags, downloadRequest._theme, downloadRequest._isLocal, downloadRequest._retryCount, downloadRequest._userData);
			}
		}
		else
		{
			Debug.Log("DownloadFile: queue is empty.");
			if (this._onEmptyQueue != null)
			{
				this._onEmptyQueue();
			}
		}
	}

	private IEnumerator DownloadFileCor(DownloadRequest req)
	{
		// Guards the filename-keyed table; an entry can be left behind by a completed or cached
		// request that was never deleted.
		if (this._downloads.ContainsKey(req._filename))
		{
			Debug.LogError("BIG PROBLEM! Download manager already has this file in the queue: " + req._filename);
			yield break;
		}
		this._currentDownload = req;
		req._isDownloading = true;
		this._downloads.Add(req._filename, req);
		if (req._callbacks != null)
		{
			foreach (DownloadRequestCallbackGroup current in req._callbacks.Values)
			{
				try
				{
					if (current != null)
					{
						if (current._startedDownloadCb != null)
						{
							current._startedDownloadCb(req);
						}
						if (current._statusCb != null)
						{
							current._statusCb(0);
						}
					}
				}
				catch (Exception ex)
				{
					Debug.LogError("Error in starting download callback / status cb: " + ex);
				}
			}
		}
		// Downloads for the theme "Global" clear Unity's whole asset cache first.
		if (req._theme == "Global")
		{
			Debug.Log("clearing cache because downloading global file");
			Caching.ClearCache();
		}
		// Timing starts before the asset-bundle unload wait, so the reported download time
		// includes that wait.
		float startTime = Time.time;
		string url = req.GetDownloadUrl();
		req._www = new WWW(url);
		Debug.Log("DownloadFile: started download. " + url);
		// Blocks until DownloadRequest._unloadRefCount reaches zero. The WWW was created just
		// before, so the transfer may already be running during this wait.
		yield return base.StartCoroutine(DownloadManager.WaitForAssetBundleUnloaded());
		bool gotProgress = false;
		// The loop also ends when _www is nulled by a cancelling request, which leads to the
		// cancelled branch below.
		while (req._www != null && !req._www.isDone)
		{
			if (!string.IsNullOrEmpty(req._www.error))
			{
				break;
			}
			// Progress is forwarded only after it has once been non-negative and not exactly 0.5;
			// until then the loop just waits a frame at a time.
			if (!gotProgress && req._www.progress >= 0f && req._www.progress != 0.5f)
			{
				gotProgress = true;
			}
			if (DownloadManager._debugLogs && Time.frameCount % 60 == 0)
			{
				Debug.Log(string.Concat(new object[]
				{
					"DownloadFile: ",
					req._filename,
					": isDone =",
					req._www.isDone,
					", progress=",
					req._www.progress.ToString("N4"),
					", bytesDl=",
					req._www.bytesDownloaded
				}));
			}
			if (gotProgress)
			{
				// Progress maps to a whole percentage, so 0.456 reports 46.
				int num = Mathf.RoundToInt(req._www.progress * 100f);
				foreach (DownloadRequestCallbackGroup current2 in req._callbacks.Values)
				{
					if (current2 == null || current2._statusCb == null)
					{
						Debug.LogError("req status cb was null");
					}
					else
					{
						try
						{
							current2._statusCb(num);
						}
						catch (Exception ex2)
						{
							Debug.LogError("DownloadManager: exception in status cb: " + ex2.GetType() + ": " + ex2.Message);
						}
					}
				}
				if (this._globalDownloadStatus != null)
				{
					this._globalDownloadStatus(req, num);
				}
				// After a progress report the loop sleeps three frames, so status callbacks fire
				// at most about every third frame.
				yield return 1;
				yield return 1;
				yield return 1;
			}
			else
			{
				yield return 1;
			}
		}
		while (this._isPaused)
		{
			yield return 1;
		}
		if (req._www == null)
		{
			Debug.Log("DownloadManager: DL cancelled! " + req._path);
			this._downloads.Remove(req._filename);
			req._isDownloading = false;
			this.DownloadFileEnd();
		}
		else
		{
			foreach (DownloadRequestCallbackGroup current3 in req._callbacks.Values)
			{
				if (current3 == null || current3._statusCb == null)
				{
					Debug.LogError("req status cb was null");
				}
				else
				{
					try
					{
						current3._statusCb(100);
					}
					catch (Exception ex3)
					{
						Debug.LogError("DownloadManager: exception in status cb: " + ex3.GetType() + ": " + ex3.Message);
					}
				}
			}
			req._isDownloading = false;
			string text = null;
			bool flag = true;
			bool internetProblem = false;
			// Local requests ignore WWW errors; only remote ones count as failed on error.
			if (!req._isLocal && !string.IsNullOrEmpty(req._www.error))
			{
				text = req._www.error;
			}
			if (!string.IsNullOrEmpty(text))
			{
				flag = false;
				if (RemoteSaves.instance != null)
				{
					// A failed remote download also asks RemoteSaves to recheck the connection.
					RemoteSaves.instance.CheckConnection(null);
				}
				req._error = text;
			}
			else if (req._www.bytes == null || req._www.bytes.Length <= 0)
			{
				flag = false;
				req._error = "download bytes is null or 0 length";
			}
			if (!flag)
			{
				Debug.Log(string.Concat(new string[]
				{
					"DownloadFile: error! file(",
					url,
					") error(",
					req._error,
					")"
				}));
				// Both a WWW error and an empty body mark a network problem, which suppresses the
				// error dialog and picks "network" in the final failure event.
				internetProblem = true;
			}
			else if (!req._isLocal && RemoteSaves.instance != null)
			{
				float val = Time.time - startTime;
				TrackingEvent evt = new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.client_perf)
				{
					sub1 = TrackingEventSub1.download_time,
					sub4 = RemoteSaves._s3Server.ToString(),
					sub5 = Application.internetReachability.ToString(),
					sub6 = req._filename,
					val = val,
					cnt = 1.0,
					success = true
				};
				TrackingEngine.UploadEvent(evt, true);
			}
			if (flag)
			{
				// SpritePacking is checked before AssetBundle and RawBytes, so a request holding
				// several flags is decoded as a texture.
				if ((req._flags & DownloadFlags.Texture) == DownloadFlags.Texture || (req._flags & DownloadFlags.SpritePacking) == DownloadFlags.SpritePacking)
				{
					if ((req._flags & DownloadFlags.SpritePacking) == DownloadFlags.SpritePacking)
					{
						req._texture = req._www.texture;
					}
					else
					{
						req._texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
						req._www.LoadImageIntoTexture(req._texture);
					}
					if (req._texture == null)
					{
						flag = false;
						Debug.LogError("DownloadFile: texture is null. " + req._filename + ", " + req._flags);
					}
					else if (req._texture.width <= 8 && req._texture.height <= 8)
					{
						flag = false;
						UnityEngine.Object.Destroy(req._texture);
						req._texture = null;
						Debug.LogError("DownloadFile: texture is invalid. " + req._filename + ", " + req._flags);
					}
				}
				else if ((req._flags & DownloadFlags.AssetBundle) == DownloadFlags.AssetBundle)
				{
					req._assetBundle = req._www.assetBundle;
				}
				else if ((req._flags & DownloadFlags.RawBytes) == DownloadFlags.RawBytes)
				{
					req._bytes = req._www.bytes;
				}
				else
				{
					Debug.LogError("Download request: no flag for texture or asset bundle! " + req._flags);
				}
			}
			if (flag)
			{
				req._complete = true;
				// Old theme content is deleted before the new file is written, so a theme download
				// replaces that theme's directory.
				if (req.HasFlag(DownloadFlags.DeleteOldContent) && req._theme.IsNotEmpty())
				{
					this.DeleteThemePackageDirectory(req._theme);
				}
				// Raw-byte requests store their copied bytes; everything else stores the WWW body.
				this._disk.Add(req._filename, (req._bytes == null) ? req._www.bytes : req._bytes);
			}
			else
			{
				Debug.Log("DownloadFile: fail! file(" + req._filename + ")");
				flag = false;
			}
			// Waits one frame between caching the file and running the success callbacks.
			yield return 1;
			if (flag)
			{
				// Success callbacks run over a copy, so a callback may add or remove sources on
				// the request without breaking the loop.
				Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup> dictionary = new Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup>();
				foreach (KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> current4 in req._callbacks)
				{
					dictionary.Add(current4.Key, current4.Value);
				}
				foreach (KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> current5 in dictionary)
				{
					DownloadRequestSource key = current5.Key;
					DownloadRequestCallbackGroup value = current5.Value;
					try
					{
						flag = value._successCb(req);
						value = new DownloadRequestCallbackGroup();
					}
					catch (Exception ex4)
					{
						flag = false;
						Debug.LogError("DownloadManager: exception in success cb: " + ex4.GetType() + ": " + ex4.Message);
					}
					// The first failing success callback stops the rest, and the download is
					// treated as failed.
					if (!flag)
					{
						req._error = "couldn't load downloaded image. " + key;
						break;
					}
				}
			}
			if (!flag)
			{
				// Retries are capped by count. A request starting at 0 is re-queued with 1 through
				// 5, and a failure at count 5 gives up, allowing six attempts in all.
				if (req._retryCount < 5)
				{
					if (!internetProblem)
					{
						Debug.LogError("DownloadManager: success cb failed or file was zero bytes. retrying. " + req._filename);
						// The dialog appears only when a callback failed or decoding failed, and
						// only from the second attempt on.
						if (req._retryCount >= 1)
						{
							Brain.instance.ShowGenericErrorMessage("Error: Could not load a downloaded file. Please ensure you have a working internet connection and have free space on your device.", null, "Retry");
						}
					}
					// During this wait the request is still _currentDownload, so other requests
					// queue behind it instead of starting.
					yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 15f));
					req._retryCount++;
					// Deleting drops the _downloads entry, which lets DownloadFileCor accept the
					// same filename again when ProcessQueue replays it.
					this.DeleteFile(req._filename);
					this._queue.Enqueue(req);
				}
				else
				{
					Debug.LogError("DownloadManager: failed dl and no more retries. " + req._filename);
					string sub = (!internetProblem) ? "callback" : "network";
					TrackingEvent evt2 = new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.client_perf)
					{
						sub1 = TrackingEventSub1.download_time,
						sub3 = sub,
						sub4 = RemoteSaves._s3Server.ToString(),
						sub5 = Application.internetReachability.ToString(),
						sub6 = req._filename,
						txt_val = req._error,
						success = false,
						cnt = 1.0
					};
					TrackingEngine.UploadEvent(evt2, true);
					this.DeleteFile(req._filename);
					// Once retries run out, each source's error callback runs, with exceptions
					// caught so one failing callback does not stop the others.
					foreach (DownloadRequestCallbackGroup current6 in req._callbacks.Values)
					{
						try
						{
							current6._errorCb(req);
						}
						catch (Exception ex5)
						{
							Debug.LogError("DownloadManager: exception in error cb: " + ex5.GetType() + ": " + ex5.Message);
						}
					}
				}
			}
			req._www = null;
			// Every exit from a started download goes through here, which is what advances the
			// queue.
			this.DownloadFileEnd();
		}
		yield break;
	}

	private void DownloadFileEnd()
	{
		// Clearing the current request first lets ProcessQueue start the next one.
		this._currentDownload = null;
		this.ProcessQueue();
	}

	private void DeleteThemePackageDirectory(string themeId)
	{
		this._disk.DeleteDirectory(DownloadManager.GetThemePackageDirectory(themeId));
	}

	public bool SourceIsReady(DownloadRequestSource source)
	{
		// A source is ready only when neither the current download nor any queued request carries
		// a callback for it.
		if (this._currentDownload != null && this._currentDownload.HasSourceCallback(source))
		{
			return false;
		}
		foreach (DownloadRequest current in this._queue)
		{
			if (current.HasSourceCallback(source))
			{
				return false;
			}
		}
		return true;
	}

	public static IEnumerator WaitForAssetBundleUnloaded()
	{
		// Polls every frame until the shared unload count held by DownloadRequest drops to zero.
		if (DownloadRequest._unloadRefCount > 0)
		{
			Debug.Log("WaitForAssetBundleUnloaded: waiting for our unload ref count to go to 0: " + DownloadRequest._unloadRefCount.ToString("N0"));
			while (DownloadRequest._unloadRefCount > 0)
			{
				yield return 1;
			}
		}
		yield break;
	}

	public void DeleteFile(string filename)
	{
		// Forgets the request as well as the file, so the next request for it downloads again.
		this._downloads.Remove(filename);
		this._disk.Delete(filename);
	}

	public void RemoveFileFromDownloads(string filename)
	{
		this._downloads.Remove(filename);
	}

	public void DeleteDirectory(string filename)
	{
		this._disk.DeleteDirectory(filename);
	}

	public static string GetFilePrefix()
	{
		// Prefixed to a request's full disk path so WWW can read cached files.
		return "file://";
	}

	private void OnApplicationQuit()
	{
		// Stops any running download coroutines so none continue past quit.
		base.StopAllCoroutines();
	}
}
