// Stand-in for Unity's engine (UnityEngine): AssetBundle, a shipped bundle file (a zip of data files, or a text naming the assets it holds, one a line) whose prefabs come from the host's registered resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> _entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        HashSet<string> _named;

        AssetBundle() { }

        internal static AssetBundle FromBytes(string name, byte[] data)
        {
            AssetBundle bundle = new AssetBundle();
            bundle.name = name;
            if (data != null && data.Length >= 4 && data[0] == 0x50 && data[1] == 0x4B)
            {
                try
                {
                    using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                        foreach (ZipArchiveEntry e in zip.Entries)
                        {
                            if (e.FullName.EndsWith("/")) continue;
                            using (Stream s = e.Open())
                            using (MemoryStream ms = new MemoryStream())
                            {
                                s.CopyTo(ms);
                                bundle._entries[e.FullName.Replace('\\', '/')] = ms.ToArray();
                            }
                        }
                }
                catch (InvalidDataException e)
                {
                    Debug.LogError("AssetBundle '" + name + "' is not a valid bundle: " + e.Message);
                    return null;
                }
            }
            else if (data != null)
                bundle._named = new HashSet<string>(System.Text.Encoding.UTF8.GetString(data).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
            return bundle;
        }

        internal static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return FromBytes(Path.GetFileNameWithoutExtension(path), File.ReadAllBytes(path));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // The bundle is read in full before the request is returned, so the request carries a
            // finished result, unlike Unity, which loads it in the background over later frames.
            AssetBundleCreateRequest request = new AssetBundleCreateRequest(LoadFromFile(path));
            EngineLoop.AddAsync(request);
            return request;
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        public Object LoadAsset(string name, Type type)
        {
            if (_destroyed || name == null || (_named != null && !_named.Contains(name))) return null;
            Object registered = EngineLoop.FindResource(this.name + "/" + name) ?? EngineLoop.FindResource(name);
            Object match = Resources.Match(registered, type);
            if (match != null) return match;
            string key = name + "|" + type.FullName;
            Object asset;
            if (_assets.TryGetValue(key, out asset) && asset) return asset;
            foreach (KeyValuePair<string, byte[]> e in _entries)
            {
                string file = e.Key;
                string bare = Path.GetFileNameWithoutExtension(file);
                string noExt = file.Substring(0, file.Length - Path.GetExtension(file).Length);
                if (!string.Equals(file, name, StringComparison.OrdinalIgnoreCase) && !string.Equals(bare, name, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(noExt, name, StringComparison.OrdinalIgnoreCase) && !string.Equals(Path.GetFileName(file), name, StringComparison.OrdinalIgnoreCase)) continue;
                asset = Resources.FromBytes(bare, Path.GetExtension(file), e.Value, type);
                if (asset != null) break;
            }
            // For types that Resources.IsArt accepts, a name that matches nothing still yields a
            // placeholder here and caches it, where Unity returns null for an asset the bundle
            // does not hold.
            if (asset == null && Resources.IsArt(type)) asset = Resources.Placeholder(Path.GetFileNameWithoutExtension(name), type);
            if (asset != null) _assets[key] = asset;
            return asset;
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            // The asset is loaded right away, before the request exists, unlike Unity, which loads
            // it over later frames.
            AssetBundleRequest request = new AssetBundleRequest(LoadAsset(name, typeof(Object)));
            EngineLoop.AddAsync(request);
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in _assets.Values) DestroyImmediate(o);
            _assets.Clear();
            _entries.Clear();
            _destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle _bundle;
        internal AssetBundleCreateRequest(AssetBundle bundle) { _bundle = bundle; }
        public AssetBundle assetBundle { get { return _bundle; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object _asset;
        internal AssetBundleRequest(Object asset) { _asset = asset; }
        public Object asset { get { return _asset; } }
    }

    public static class Caching
    {
        public static bool compressionEnabled { get; set; } = true;

        public static bool ClearCache() { return WWW.ClearBundleCache(); }
    }
}
