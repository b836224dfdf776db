using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Downloads a picture and shows it in the raw image (or, without one, a sprite renderer on this
/// object). Game art goes through the download manager and its disk cache; outside pictures
/// (profile pictures) are fetched straight from their address and kept in a shared memory cache,
/// where the least recently marked ones are dropped beyond MAX_MEMORY_CACHE. OnLoad runs each
/// time a picture is shown.
/// </summary>
public class FCQuadSpriteDownload : MonoBehaviour
{
    const int MAX_MEMORY_CACHE = 64;

    class CachedTexture
    {
        public Texture2D _texture;
        public int _lastUsedFrame;
    }

    static readonly Dictionary<string, CachedTexture> _memoryCache = new Dictionary<string, CachedTexture>();

    public RawImage _image;
    public bool _preserveAspectRatio = true;
    public bool _useNativeSize;

    public event Action OnLoad;

    DownloadRequest _request;
    DownloadRequestSource _requestSource;
    string _externalKey;
    Coroutine _externalCor;

    /// <summary>
    /// Game art by file name, from the content server, kept on disk. onError runs when it fails.
    /// </summary>
    public void DownloadAndReplaceInternalTextureCacheToDisk(string filename, DownloadRequestSource source, Action onError = null)
    {
        ReleaseRequest();
        if (string.IsNullOrEmpty(filename) || DownloadManager.instance == null)
        {
            if (onError != null) { onError(); }
            return;
        }
        DownloadRequestCallbackGroup callbacks = new DownloadRequestCallbackGroup();
        callbacks._successCb = request =>
        {
            if (this == null || request._texture == null)
            {
                return false;
            }
            ReleaseRequest();
            _request = request;
            _requestSource = source;
            request.TextureUseStart(source);
            Show(request._texture);
            return true;
        };
        callbacks._errorCb = request =>
        {
            if (onError != null) { onError(); }
        };
        DownloadManager.instance.DownloadFile(filename, source, callbacks, DownloadFlags.Texture | DownloadFlags.CacheToDisk);
    }

    /// <summary>
    /// A picture from an outside address, kept in memory under cacheKey (the address when none).
    /// onError runs when it cannot be fetched.
    /// </summary>
    public void DownloadAndReplaceExternalTextureCacheToMemory(string url, Action onError = null, string cacheKey = null)
    {
        ReleaseRequest();
        if (_externalCor != null)
        {
            StopCoroutine(_externalCor);
            _externalCor = null;
        }
        if (string.IsNullOrEmpty(url))
        {
            if (onError != null) { onError(); }
            return;
        }
        _externalKey = string.IsNullOrEmpty(cacheKey) ? url : cacheKey;
        CachedTexture cached;
        if (_memoryCache.TryGetValue(_externalKey, out cached) && cached._texture != null)
        {
            cached._lastUsedFrame = Time.frameCount;
            Show(cached._texture);
            return;
        }
        // Fetched on the manager object, so the download goes on while this object is hidden.
        MonoBehaviour host = DownloadManager.instance != null ? (MonoBehaviour)DownloadManager.instance : this;
        _externalCor = host.StartCoroutine(DownloadExternalCor(url, _externalKey, onError));
    }

    /// <summary>
    /// Marks the outside picture shown here as still in use, so the cache keeps it; false when it
    /// is not (or no longer) cached.
    /// </summary>
    public bool MarkAsStillUsedForCache()
    {
        CachedTexture cached;
        if (_externalKey != null && _memoryCache.TryGetValue(_externalKey, out cached) && cached._texture != null)
        {
            cached._lastUsedFrame = Time.frameCount;
            return true;
        }
        return false;
    }

    IEnumerator DownloadExternalCor(string url, string key, Action onError)
    {
        WWW www = new WWW(url);
        yield return www;
        _externalCor = null;
        if (!string.IsNullOrEmpty(www.error) || www.texture == null)
        {
            FC.Debug.Log("FCQuadSpriteDownload: could not fetch " + url + ": " + www.error);
            if (onError != null) { onError(); }
            yield break;
        }
        Texture2D texture = www.texture;
        _memoryCache[key] = new CachedTexture { _texture = texture, _lastUsedFrame = Time.frameCount };
        TrimMemoryCache();
        if (this != null && _externalKey == key)
        {
            Show(texture);
        }
    }

    static void TrimMemoryCache()
    {
        while (_memoryCache.Count > MAX_MEMORY_CACHE)
        {
            string oldest = null;
            int oldestFrame = int.MaxValue;
            foreach (KeyValuePair<string, CachedTexture> kvp in _memoryCache)
            {
                if (kvp.Value._lastUsedFrame < oldestFrame)
                {
                    oldestFrame = kvp.Value._lastUsedFrame;
                    oldest = kvp.Key;
                }
            }
            if (oldest == null)
            {
                return;
            }
            if (_memoryCache[oldest]._texture != null)
            {
                Destroy(_memoryCache[oldest]._texture);
            }
            _memoryCache.Remove(oldest);
        }
    }

    void Show(Texture2D texture)
    {
        if (_image != null)
        {
            _image.texture = texture;
            if (_useNativeSize)
            {
                _image.SetNativeSize();
            }
            else if (_preserveAspectRatio && texture.height > 0)
            {
                // Keeps the image's height and fits its width to the picture's shape.
                RectTransform rt = _image.rectTransform;
                rt.sizeDelta = new Vector2(rt.sizeDelta.y * texture.width / texture.height, rt.sizeDelta.y);
            }
            _image.enabled = true;
        }
        else
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr == null)
            {
                sr = gameObject.AddComponent<SpriteRenderer>();
            }
            sr.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        gameObject.SetActive(true);
        if (OnLoad != null)
        {
            OnLoad();
        }
    }

    void ReleaseRequest()
    {
        if (_request != null)
        {
            _request.TextureUseEnd(_requestSource);
            _request = null;
        }
    }

    void OnDestroy()
    {
        ReleaseRequest();
    }
}
