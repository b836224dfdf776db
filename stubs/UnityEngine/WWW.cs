// Stand-in for Unity's engine (UnityEngine): WWW, a real HTTP request (HttpClient) or file:// read that a coroutine can wait on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient _client = new HttpClient();
        /// <summary>
        /// Bundles fetched by LoadFromCacheOrDownload are kept only in this in-memory dictionary,
        /// keyed by the URL, "#" and the version, and only after an error-free completion. Unlike
        /// Unity, which caches downloaded bundles on disk so they survive a restart, this cache
        /// ends with the process or with ClearBundleCache.
        /// </summary>
        static readonly Dictionary<string, byte[]> _bundleCache = new Dictionary<string, byte[]>();

        readonly string _url;
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        readonly string _bundleCacheKey;
        volatile bool _isDone;
        byte[] _bytes = new byte[0];
        string _error;
        long _received;
        long _expected = -1;
        AssetBundle _assetBundle;

        public WWW(string url) : this(url, null, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers, null) { }

        public WWW(string url, byte[] postData) : this(url, postData ?? new byte[0], null, null) { }

        WWW(string url, byte[] postData, Dictionary<string, string> headers, string bundleCacheKey)
        {
            _url = url;
            _bundleCacheKey = bundleCacheKey;
            byte[] cached;
            if (bundleCacheKey != null && TryCached(bundleCacheKey, out cached))
            {
                Complete(cached, null);
                return;
            }
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                ReadFile(url);
                return;
            }
            Task task = Send(url, postData, headers);
            EngineLoop.AddIo(task);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, null, null, url + "#" + version);
        }

        static bool TryCached(string key, out byte[] data)
        {
            lock (_bundleCache) return _bundleCache.TryGetValue(key, out data);
        }

        internal static bool ClearBundleCache()
        {
            lock (_bundleCache) _bundleCache.Clear();
            return true;
        }

        void ReadFile(string url)
        {
            string path = Uri.UnescapeDataString(url.Substring("file://".Length));
            if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
            try
            {
                Complete(File.ReadAllBytes(path), null);
            }
            catch (Exception e)
            {
                Complete(new byte[0], "Couldn't open file " + path + " (" + e.Message + ")");
            }
        }

        async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url))
                {
                    if (postData != null) request.Content = new ByteArrayContent(postData);
                    if (headers != null)
                        foreach (KeyValuePair<string, string> h in headers)
                            if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            {
                                request.Content.Headers.Remove(h.Key);
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                    using (HttpResponseMessage response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, _cancel.Token).ConfigureAwait(false))
                    {
                        _expected = response.Content.Headers.ContentLength ?? -1;
                        MemoryStream ms = new MemoryStream();
                        using (Stream s = await response.Content.ReadAsStreamAsync(_cancel.Token).ConfigureAwait(false))
                        {
                            byte[] buffer = new byte[16384];
                            int n;
                            while ((n = await s.ReadAsync(buffer, 0, buffer.Length, _cancel.Token).ConfigureAwait(false)) > 0)
                            {
                                ms.Write(buffer, 0, n);
                                Interlocked.Add(ref _received, n);
                            }
                        }
                        int code = (int)response.StatusCode;
                        Complete(ms.ToArray(), code >= 400 ? code + " " + response.ReasonPhrase : null);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Complete(new byte[0], "Request aborted");
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner is HttpRequestException && inner.InnerException != null) inner = inner.InnerException;
                Complete(new byte[0], inner.Message);
            }
        }

        void Complete(byte[] data, string error)
        {
            _bytes = data ?? new byte[0];
            _error = error;
            Interlocked.Exchange(ref _received, _bytes.Length);
            if (error == null && _bundleCacheKey != null)
                lock (_bundleCache) _bundleCache[_bundleCacheKey] = _bytes;
            _isDone = true;
        }

        public override bool keepWaiting { get { return !_isDone; } }

        public bool isDone { get { return _isDone; } }

        public float progress
        {
            get
            {
                if (_isDone) return 1f;
                long expected = _expected;
                return expected > 0 ? Math.Min(0.99f, (float)Interlocked.Read(ref _received) / expected) : 0f;
            }
        }

        public int bytesDownloaded { get { return (int)Interlocked.Read(ref _received); } }

        public string error { get { return _isDone ? _error : null; } }

        public byte[] bytes { get { return _isDone ? _bytes : new byte[0]; } }

        public string text
        {
            get
            {
                if (!_isDone) return "";
                byte[] b = _bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D tex = new Texture2D(2, 2);
                if (!_isDone || !tex.LoadImage(_bytes)) tex = new Texture2D(8, 8);
                return tex;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (tex != null && _isDone) tex.LoadImage(_bytes);
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!_isDone || _error != null) return null;
                if (_assetBundle == null)
                {
                    string file = _url;
                    int q = file.IndexOfAny(new[] { '?', '#' });
                    if (q >= 0) file = file.Substring(0, q);
                    _assetBundle = AssetBundle.FromBytes(Path.GetFileNameWithoutExtension(file), _bytes);
                }
                return _assetBundle;
            }
        }

        public void Dispose()
        {
            if (!_isDone) _cancel.Cancel();
        }

        public static string EscapeURL(string s)
        {
            return s == null ? null : System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8);
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in _fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
