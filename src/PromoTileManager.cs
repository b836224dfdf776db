/*
 * Singleton that shows one downloaded promo tile inside a horizontal snap scroller. On each
 * active-promo check it picks the first promo with a tile url, downloads its asset bundle, loads
 * the prefab named by the request's user data in a coroutine, and instantiates it under
 * _promoTileRoot. _isDownloading holds off new checks and clicks until the load finishes or fails.
 * The last request is kept so DestroyPromoTile can release its bundle when the tile is replaced or
 * the manager is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class PromoTileManager : MonoBehaviour
{
	public static PromoTileManager instance;
	public GameObject _noPromosTile;
	public PromoInfo _promoInfo { get; private set; }
	public RectTransform _promoTileRoot;
	public HorizontalScrollSnap _scrollSnap;
	public Transform _root;
	public Vector2 _tabletPos;

	GameObject _promoTile;
	DownloadRequest _downloadRequest;
	bool _isDownloading;

	void Awake()
	{
		instance = this;
		PromoManager._onCheckedForActivePromos += OnCheckedForActivePromos;
		// Runs the check once at startup with the current promos, because the event only fires on
		// later checks.
		OnCheckedForActivePromos(PromoManager.GetActivePromos());

		if (!Brain._widescreen)
		{
			_root.localPosition = _tabletPos;
		}
	}

	void OnDestroy()
	{
		instance = null;
		PromoManager._onCheckedForActivePromos -= OnCheckedForActivePromos;
		DestroyPromoTile();
	}

	public void MoveToScrollView(UITileNew uiTile)
	{
		var le = uiTile.GetOrAddComponent<UnityEngine.UI.LayoutElement>();
		// Gives moved tiles the same minimum layout size as downloaded tiles, so the pager spaces
		// them alike.
		le.minWidth = 227;
		le.minHeight = 372;
		uiTile.transform.SetParent(_promoTileRoot, true);
		uiTile.transform.localScale = Vector3.one;
		_noPromosTile.SetActive(false);
		RefreshPager();
	}

	public void RefreshPager()
	{
		var checkCount = 0;
		// The condition counts its own calls: 0>1 and 1>1 fail and 2>1 passes, so Refresh runs on
		// the third evaluation.
		HelperMethods.CallAfterCondition(() =>
		{
			if (_scrollSnap != null && _scrollSnap.gameObject != null)
			{
				_scrollSnap.Refresh();
			}
		},
		() => { return checkCount++ > 1;});
	}

	public bool OnClick()
	{
		if(!_isDownloading && _promoInfo != null)
		{
			PromoManager.DownloadAndShowPromo(_promoInfo);
			return true;
		}

		return false;
	}

	void OnCheckedForActivePromos(List<PromoInfo> activePromos)
	{
		// No new download starts while one is in flight or while the slot machine is open.
		if (_isDownloading || UiManager.instance.InSlotMachine)
			return;

		foreach (var info in activePromos)
		{
			if(!string.IsNullOrEmpty(info._tileUrl))
			{
				// A tile whose url matches the loaded request is left alone. In either case only
				// the first promo with a tile url is considered.
				if(_downloadRequest == null || _downloadRequest._userData != info._tileUrl)
				{
					DownloadTile(info);
				}
				return;
			}
		}

		_promoInfo = null;
		DestroyPromoTile();
		// The placeholder comes back only if no other tile, such as one added through
		// MoveToScrollView, sits under the root.
		if(_promoTileRoot.childCount == 0)
		{
			_noPromosTile.SetActive(true);
		}
	}

	void DownloadTile(PromoInfo info)
	{
		_promoInfo = info;
		var path = info._tileUrl;
		_isDownloading = true;

		var drc = new DownloadRequestCallbackGroup();
		drc._successCb = OnTileDownloaded;
		drc._assetBundleLoadedCb = OnTileBundleLoaded;
		drc._errorCb = OnTileDownloadError;

		// The url is also passed as the final argument. The request's _userData is later compared
		// with tile urls and used as the asset name.
		DownloadManager.instance.DownloadPromo(path, DownloadRequestSource.PromoTile, drc, 0, path);
	}

	void OnTileDownloadError(DownloadRequest request)
	{
		_isDownloading = false;
		FC.Debug.Log(string.Format("PromoTileManager.OnTileDownloadError: tile {0}", request._userData));
	}

	public bool OnTileDownloaded(DownloadRequest request)
	{
		FC.Debug.Log(string.Format("PromoTileManager.OnTileDownloaded: success! tile {0}, path {1}", request._userData, request._path));
		// The bundle is loaded only while this manager is alive and active. Otherwise the download
		// is released and the busy flag is cleared.
		if (instance != null && this.gameObject != null && gameObject.activeInHierarchy)
		{
			request.LoadAssetBundle(DownloadRequestSource.PromoTile);
		}
		else
		{
			FC.Debug.Log("PromoTileManager.OnTileDownloaded: tile hidden or destroyed, not loading bundle");
			_isDownloading = false;
			request.DoneWithAssetBundle(DownloadRequestSource.PromoTile, true);
		}

		return true;
	}

	void OnTileBundleLoaded(DownloadRequest request)
	{
		// Started on Brain.instance, so the coroutine does not depend on this object being active.
		Brain.instance.StartCoroutine(OnPromoBundleLoadedCor(request));
	}

	IEnumerator OnPromoBundleLoadedCor(DownloadRequest request)
	{
		FC.Debug.Log("PromoTileManager.OnPromoBundleLoadedCor: start request(" + request + ")");
		FC.Debug.Log(string.Format("PromoTileManager.OnPromoBundleLoadedCor: request._assetBundle({0}), request._userData({1})", request._assetBundle, request._userData));

		var load = request._assetBundle.LoadAssetAsync(request._userData);
		yield return load;

		FC.Debug.Log("PromoTileManager.OnPromoBundleLoadedCor: loaded " + load);

		_isDownloading = false;

		if (load.asset == null)
		{
			string msg = "PromoTileManager.OnPromoBundleLoaded: COULD NOT LOAD TILE: " + request._userData + ", " + request._path;
			FC.Debug.LogError(msg);
			ConsoleLog.instance.SendLogDump(false, RemoteSaves.LogDumpType.GenericError);
			// The cached file is deleted and _downloadRequest is not updated, so the next check
			// requests this url again.
			DownloadManager.instance.DeleteFile(request._filename);
			yield break;
		}

		if (this.gameObject == null)
		{
			FC.Debug.Log("PromoTileManager: finished loading tile but tile root is destroyed. aborting " + request._userData);
            request.DoneWithAssetBundle(DownloadRequestSource.PromoTile, true);
			yield break;
		}

		FC.Debug.Log("PromoTileManager.OnPromoBundleLoadedCor: load.asset " + load.asset);			
		DestroyPromoTile();

		var prefab = load.asset as GameObject;
		ShowPromoTile(prefab);

		// Kept so DestroyPromoTile can release this bundle and later checks can recognise the url.
		_downloadRequest = request;
		FC.Debug.Log("PromoTileManager.OnPromoBundleLoadedCor: complete");
	}

	private void ShowPromoTile(GameObject prefab)
	{
		_promoTile = Instantiate(prefab);
		_promoTile.transform.SetParent(_promoTileRoot.transform);
		_promoTile.transform.position = _noPromosTile.transform.position;
		_promoTile.transform.localScale = Vector3.one;
		var le = _promoTile.AddComponent<UnityEngine.UI.LayoutElement>();
		le.minWidth = 227;
		le.minHeight = 372;
		_noPromosTile.SetActive(false);
		// Tiles that are not a ThemeSelectorCard have their direct children shifted down 40 units.
		if (_promoTile.GetComponent<ThemeSelectorCard>() == null)
		{
			for (int i = 0; i < _promoTile.transform.childCount; i++)
			{
				var child = _promoTile.transform.GetChild(i);
				child.localPosition -= new Vector3(0, 40, 0);
			}
		}
		var dpts = _promoTile.GetComponentsInChildren<DynamicPromoText>();
		foreach (var dpt in dpts)
		{
			// The texts read _promoInfo, which DownloadTile set before the download began.
			dpt.Init(_promoInfo);
		}

		RefreshPager();
	}

	private void DestroyPromoTile()
	{
		if (_promoTile != null)
		{
			Destroy(_promoTile);
			_promoTile = null;
		}

		if (_downloadRequest != null)
		{
			_downloadRequest.DoneWithAssetBundle(DownloadRequestSource.PromoTile, true);
			_downloadRequest = null;
		}

		RefreshPager();
	}
}
