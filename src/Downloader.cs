/*
 * Tracks one downloaded file and the resources made from it: an asset bundle shared by several
 * DownloadRequestSource users, and a texture with a usage count. LoadAssetBundle and
 * DoneWithAssetBundle keep a per-source count in _assetBundleUsage. Loading runs as a coroutine on
 * DownloadManager.instance and fires every registered _assetBundleLoadedCb, and the last release
 * starts an unload coroutine. Texture and bundle unloads both raise the static _unloadRefCount and
 * add a UiManager block, and OnUnload hides that loading state once no unload is left.
 * DownloadRequestCallbackGroup holds each source's callbacks, and each of them starts as a no-op.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using ZENLANIX;
using Facebook.Unity;
using Debug = ZENLANIX.Debug;

public class DownloadRequest
{
	public WWW _www;

	public DownloadRequest()
	{
		_texture = null;
	}
	
	/// <summary>
	/// Sets only what a fresh download needs; _path and _theme stay at their defaults here.
	/// </summary>
	public DownloadRequest(string url, DownloadFlags flags, Func<DownloadRequest, bool> cbLoaded, Action<DownloadRequest> cbUnloaded = null)
	{
		_filename = url;
		_flags = flags;
		_cbLoaded = cbLoaded;
		_cbUnloaded = cbUnloaded;
		_complete = false;
	}

	/// <summary>
	/// Label used in log lines: the first of _theme, _userData and _path that IsNotEmpty accepts,
	/// else the literal "NULL".
	/// </summary>
	public string _What
	{
		get
		{
			if (_theme.IsNotEmpty())
			{
				return _theme;
			}
			if (_userData.IsNotEmpty())
			{
				return _userData;
			}
			if (_path.IsNotEmpty())
			{
				return _path;
			}
			return "NULL";
		}
	}

	public bool _externalHosted;
	public bool _isLocal;
	public string _filename;
	public string _debug;
	public string _path;
	public string _error;
	public string _userData;
	public string _theme = string.Empty;
	/// <summary>
	/// Callbacks keyed by the source that asked for the file. LoadAssetBundleCor fires every
	/// group's _assetBundleLoadedCb, and a failed load hands the whole map to the retry.
	/// </summary>
	public Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup> _callbacks = new Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup>();
	/// <summary>
	/// Per-source reference counts for the asset bundle. An entry is removed when it reaches zero,
	/// so a Count of zero means no source holds the bundle.
	/// </summary>
	public Dictionary<DownloadRequestSource, int> _assetBundleUsage = new Dictionary<DownloadRequestSource, int>();
	public DownloadFlags _flags;
	public bool _complete;
	public bool _isDownloading;
	public bool _isUnloading;

	public event Func<DownloadRequest, bool> _cbLoaded;

	public event Action<DownloadRequest> _cbUnloaded;

	/// <summary>
	/// True only when every bit of flag is set, so a combined flag needs all its parts, and a zero
	/// flag always passes.
	/// </summary>
	public bool HasFlag(DownloadFlags flag)
	{
		return (this._flags & flag) == flag;
	}

	/// <summary>
	/// Number of texture or bundle unloads in progress across all requests. Each increment is
	/// paired with a UiManager block, and each decrement with OnUnload.
	/// </summary>
	public static int _unloadRefCount = 0;
	/// <summary>
	/// Set while LoadAssetBundleCor is working; a second load attempt backs off, and
	/// UnloadAssetBundle waits on it.
	/// </summary>
	private bool _loadingAssetBundle = false;
	public AssetBundle _assetBundle;
	public int _retryCount = 0;
	public bool _old = false;
	public Texture2D _texture = null;
	private int _textureUsageCount = 0;
	public byte[] _bytes = null;

	public void RunCbUnloaded()
	{
		if (this._cbUnloaded != null)
		{
			this._cbUnloaded(this);
		}
	}

	/// <summary>
	/// Invokes and then clears the handlers, so each subscribed handler runs once. Unlike
	/// RunCbUnloaded there is no null check, so a handler must be attached.
	/// </summary>
	public void RunCbLoaded()
	{
		this._cbLoaded(this);
		this._cbLoaded = null;
	}

	/// <summary>
	/// Counts the source in, then either reports the bundle at once or starts a load. When the
	/// bundle is already present, a repeat source's count is pulled back so it stays at one: a
	/// first call sets 1, and a second call from the same source goes to 2 and back to 1. A single
	/// DoneWithAssetBundle then releases it.
	/// </summary>
	public void LoadAssetBundle(DownloadRequestSource source)
	{
		if (this._assetBundleUsage.ContainsKey(source) == false)
		{
			this._assetBundleUsage.Add(source, 1);
		}
		else
		{
			this._assetBundleUsage[source]++;
		}

		if (this._isUnloading == false && this._assetBundle != null)
		{
			Debug.Log("LoadAssetBundle: already loaded: " + this._What + ", " + source + ", cnt=" + this._assetBundleUsage[source]);
			if (this._assetBundleUsage[source] > 1)
			{
				this._assetBundleUsage[source]--;
			}

			if (this._callbacks.ContainsKey(source))
			{
				this._callbacks[source]._assetBundleLoadedCb(this);
			}
		}
		else
		{
			// Also taken while an unload is running, since _assetBundle may still be set then; the
			// coroutine waits for the unload before loading.
			DownloadManager.instance.StartCoroutine(this.LoadAssetBundleCor(source));
		}
	}

	IEnumerator LoadAssetBundleCor(DownloadRequestSource source)
	{
		// Only one load runs at a time. This caller gets no callback of its own here, but the
		// running load fires every registered source's callback when it ends.
		if (this._loadingAssetBundle)
		{
			if (this._assetBundleUsage[source] > 1)
			{
				this._assetBundleUsage[source]--;
			}
			Debug.Log("LoadAssetBundleCor: error, already loading it. " + this._What + ", " + source + ", cnt=" + this._assetBundleUsage[source]);
			yield break;
		}
		this._loadingAssetBundle = true;

		while (this._isUnloading)
		{
			yield return 1;
		}

		// wait until bundle is MADE.  in some cases, notably background download priority changing, an asset bundle cleanup coroutine may be in progress.
		yield return DownloadManager.instance.StartCoroutine(DownloadManager.WaitForAssetBundleUnloaded());

		if (this._assetBundle == null)
		{
			AssetBundle bundle = null;
			string error = null;
			string filePrefix = DownloadManager.GetFilePrefix();
			// The "Global" theme is fetched by URL through Unity's versioned cache with version 0;
			// any other theme is read straight from the local file at _path.
			if (this._theme == "Global")
			{
				Debug.Log("LoadAssetBundleCor: from cache or download: " + filePrefix + this._path);
				WWW www = WWW.LoadFromCacheOrDownload(filePrefix + this._path, 0);
				yield return www;
				error = www.error;
				if (string.IsNullOrEmpty(error))
				{
					bundle = www.assetBundle;
				}
			}
			else
			{
				Debug.Log("LoadAssetBundleCor: LoadFromFileAsync: " + this._path);
				AssetBundleCreateRequest load = AssetBundle.LoadFromFileAsync(this._path);
				yield return load;
				bundle = load.assetBundle;
			}
			this._loadingAssetBundle = false;

			// Retry asset bundles that fail to load - as these might come from a corrupt or incomplete file on the user's device
			// NOTE - we don't handle cases of multiple overlapping callbacks being registered, as we are not able to test this.
			// Should we ever need to support this, we should call DownloadManager.instance.DownloadAsync and DownloadManager.instance.PromoteToTop
			// from separate save/retry callbacks, and we should also only access DownloadRequestCallbackGroup._errorCb AFTER that save callback has run.
			if (!string.IsNullOrEmpty(error) || bundle == null)
			{
				if (!string.IsNullOrEmpty(error))
				{
					Debug.LogError(error);
				}
				Debug.LogError(string.Format("LoadAssetBundleCor: could not load asset bundle. we should delete it and redownload."));
				
				// Only show retry error message if this download has already been retried once
				if (this._retryCount >= 1)
				{
					Brain.instance.ShowGenericErrorMessage("Error: asset bundle download failed. Please ensure you have a working internet connection, or try clearing the app data cache / local storage.", null, "Retry");
				}
				
				if (this._theme == "Global")
				{
					// Wipes Unity's download cache so the retry fetches a fresh copy instead of
					// the cached one.
					Caching.ClearCache();
				}

				// Starts a new download with the same filename, theme, callbacks, flags and
				// userData, and the retry count raised by one. No loaded callback fires on this
				// path.
				DownloadManager.instance.StartCoroutine(DownloadManager.instance.RetryDownloadCor(this._filename, this._theme, DownloadRequestSource.Retry, this._callbacks, this._flags, this._retryCount + 1, this._userData));
				yield break;
			}
			else
			{
				// Loaded asset bundle fine
				this._assetBundle = bundle;
			}
		}

		Debug.Log("LoadAssetBundleCor: done: " + this._What + ", " + source + ", cnt=" + (this._assetBundleUsage.ContainsKey(source) ? this._assetBundleUsage[source] : 0));

		// A HashSet drops equal delegates, so one handler registered under several sources runs
		// only once.
		HashSet<Action<DownloadRequest>> callbacks = new HashSet<Action<DownloadRequest>>();
		foreach (var callback in this._callbacks.Values)
		{
			callbacks.Add(callback._assetBundleLoadedCb);
		}
		foreach (var callback in callbacks)
		{
			callback(this);
		}
	}

	public void TextureUseStart(DownloadRequestSource source)
	{
		this._textureUsageCount++;
	}

	/// <summary>
	/// When the last user ends and a texture exists, the texture is destroyed at once. The unload
	/// bookkeeping is opened here and closed inside DestroyTex.
	/// </summary>
	public void TextureUseEnd(DownloadRequestSource source)
	{
		this._textureUsageCount--;
		if (this._textureUsageCount <= 0 && this._texture != null)
		{
			// Skipped while an unload of this request is already running, unless the app is
			// quitting.
			if (this._isUnloading == false || this == null || BrainForPausing._appIsQuitting)
			{
				this._isUnloading = true;
				DownloadRequest._unloadRefCount++;
				UiManager.instance.AddHideBackToLobbyBlock("UnloadRefCount");
				this.DestroyTex();
			}
		}
	}

	/// <summary>
	/// Always decrements _unloadRefCount and calls OnUnload, so a caller must have incremented it
	/// first, as TextureUseEnd does. Clearing _complete marks the request as no longer loaded.
	/// </summary>
	private void DestroyTex()
	{
		if (this._textureUsageCount <= 0 && this._texture != null)
		{
			Debug.Log("DlMgr: Destroying texture! " + this._filename);
			UnityEngine.Object.Destroy(this._texture);
			this._texture = null;
			this._complete = false;
		}
		this._isUnloading = false;
		DownloadRequest._unloadRefCount--;
		OnUnload();
	}

	/// <summary>
	/// Releases one source's hold. The count is updated even when no bundle is loaded, and the
	/// unload starts only when no source is left and none is already under way.
	/// clearUnusedResources adds the Resources and UiManager asset sweeps to that unload.
	/// </summary>
	public void DoneWithAssetBundle(DownloadRequestSource source, bool clearUnusedResources = true)
	{
		// Nothing is released while the app is quitting.
		if (this == null || BrainForPausing._appIsQuitting)
		{
			return;
		}

		if (this._assetBundleUsage.ContainsKey(source))
		{
			this._assetBundleUsage[source] -= 1;
			Debug.Log("DoneWithAssetBundle: " + this._What + ", " + source + ", usage=" + this._assetBundleUsage[source]);
			if (this._assetBundleUsage[source] <= 0)
			{
				this._assetBundleUsage.Remove(source);
			}
		}
		else
		{
			Debug.Log("DoneWithAssetBundle: no usage: " + this._What + ", " + source);
		}

		if (this._assetBundle == null)
		{
			Debug.Log("DoneWithAssetBundle: no asset bundle: " + this._What + ", " + source);
			return;
		}

		if (this._assetBundleUsage.Count <= 0)
		{
			if (this._isUnloading == false)
			{
				this._isUnloading = true;
				DownloadRequest._unloadRefCount++;
				UiManager.instance.AddHideBackToLobbyBlock("UnloadRefCount");
				DownloadManager.instance.StartCoroutine(this.UnloadAssetBundle(clearUnusedResources));
			}
		}
		else
		{
			string temp = this._assetBundleUsage.ToFancyString();
			Debug.Log(string.Format("DoneWithAssetBundle: Asset bundle still in use, not unloading. {0} x {1}", this._What, temp));
		}
	}

	/// <summary>
	/// Waits for an in-flight load, then detaches the bundle from the field before unloading it. A
	/// LoadAssetBundle arriving meanwhile sees no bundle and starts a fresh load, which waits for
	/// _isUnloading to clear.
	/// </summary>
	IEnumerator UnloadAssetBundle(bool clearUnusedResources)
	{
		if (this._loadingAssetBundle)
		{
			Debug.Log("UnloadAssetBundle: currently loading, waiting to finish: " + this._What);
			while (this._loadingAssetBundle)
			{
				yield return null;
			}
		}

		Debug.Log("UnloadAssetBundle: YES: unloading asset bundle: " + this._What + ", clearResources=" + clearUnusedResources);
		AssetBundle assetBundle = this._assetBundle;
		this._assetBundle = null;

		if (clearUnusedResources)
		{
			yield return UnityEngine.Resources.UnloadUnusedAssets();
			if (this == null || BrainForPausing._appIsQuitting)
			{
				yield break;
			}

			// yield return 1 waits one frame; the quitting check follows each wait.
			yield return 1;
			if (this == null || BrainForPausing._appIsQuitting)
			{
				yield break;
			}
		}

		if (assetBundle != null)
		{
			// Unload(true) also destroys objects already loaded from the bundle.
			assetBundle.Unload(true);
		}

		yield return 1;
		if (this == null || BrainForPausing._appIsQuitting)
		{
			yield break;
		}

		if (clearUnusedResources)
		{
			yield return UiManager.instance.UnloadAssets(0, true);
			if (this == null || BrainForPausing._appIsQuitting)
			{
				yield break;
			}

			yield return 1;
			if (this == null || BrainForPausing._appIsQuitting)
			{
				yield break;
			}
		}

		// done!
		Debug.Log("UnloadAssetBundle: done!: " + this._What);

		this._isUnloading = false;
		DownloadRequest._unloadRefCount--;
		OnUnload();
	}

	/// <summary>
	/// Hides the loading state only when no texture or bundle unload remains across all requests.
	/// </summary>
	private static void OnUnload()
	{
		if (DownloadRequest._unloadRefCount <= 0)
		{
			UiManager.instance.HideBackToLobbyLoading("UnloadRefCount");
		}
	}

	/// <summary>
	/// External files use _filename as the full URL; all others are joined to the host, so
	/// "bundles/x" becomes VERSION_HOST + "/bundles/x".
	/// </summary>
	internal string GetDownloadUrl()
	{
		string result;
		if (this._externalHosted)
		{
			result = this._filename;
		}
		else
		{
			result = string.Format("{0}/{1}", RemoteSaves.VERSION_HOST, this._filename);
		}
		return result;
	}

	/// <summary>
	/// True only when the source has an entry and its group is not null.
	/// </summary>
	public bool HasSourceCallback(DownloadRequestSource source)
	{
		foreach (var kvp in _callbacks)
		{
			if (kvp.Key == source && kvp.Value != null)
			{
				return true;
			}
		}
		return false;
	}
}

/// <summary>
/// Callbacks that one source registers for a request. Each slot starts as a no-op so any of them
/// can be invoked without a null check, and the default success callback returns true.
/// </summary>
public class DownloadRequestCallbackGroup
{
	public Action<DownloadRequest> _startedDownloadCb;
	public Func<DownloadRequest, bool> _successCb;
	public Action<DownloadRequest> _assetBundleLoadedCb;
	public Action<DownloadRequest> _errorCb;
	public Action<int> _statusCb;

	public DownloadRequestCallbackGroup()
	{
		_startedDownloadCb = DummyCallback;
		_successCb = DummyCallbackSuccess;
		_assetBundleLoadedCb = DummyCallback;
		_errorCb = DummyCallback;
		_statusCb = DummyCallback;
	}

	private void DummyCallback(DownloadRequest req)
	{

	}

	private void DummyCallback(int i)
	{

	}

	private bool DummyCallbackSuccess(DownloadRequest req)
	{
		return true;
	}
}
