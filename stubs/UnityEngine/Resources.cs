// Stand-in for Unity's engine (UnityEngine): Resources, loading registered prefabs and the data files shipped under <dataPath>/Resources; missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            Object registered = EngineLoop.FindResource(path);
            if (registered != null)
            {
                Object match = Match(registered, type);
                if (match != null) return match;
            }
            string key = EngineLoop.NormalizePath(path) + "|" + type.FullName;
            Object cached;
            if (_loaded.TryGetValue(key, out cached) && cached) return cached;
            Object asset = LoadFile(path, type);
            // A missing Sprite, texture or AudioClip gives a blank named placeholder here, unlike
            // Unity, where Resources.Load returns null when nothing is found at the path.
            if (asset == null && IsArt(type)) asset = Placeholder(Path.GetFileName(EngineLoop.NormalizePath(path)), type);
            if (asset != null) _loaded[key] = asset;
            return asset;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            // The asset is loaded at once, before the request is queued, so asset is set from the
            // start; in Unity the load runs in the background and the asset is ready only once the
            // request is done.
            ResourceRequest request = new ResourceRequest(Load(path, typeof(Object)));
            EngineLoop.AddAsync(request);
            return request;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> list = new List<Object>(EngineLoop.AllObjects(type));
            foreach (Object o in _loaded.Values)
                if (o && type.IsInstanceOfType(o) && !list.Contains(o)) list.Add(o);
            return list.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload == null) return;
            foreach (KeyValuePair<string, Object> kv in new List<KeyValuePair<string, Object>>(_loaded))
                if (ReferenceEquals(kv.Value, assetToUnload)) _loaded.Remove(kv.Key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Every cached asset is dropped here, whether or not anything still uses it, unlike
            // Unity, which unloads only assets that nothing references.
            _loaded.Clear();
            AsyncOperation op = new AsyncOperation();
            EngineLoop.AddAsync(op);
            return op;
        }

        internal static void ClearCache() { _loaded.Clear(); }

        internal static Object Match(Object asset, Type type)
        {
            if (asset == null) return null;
            if (type == null || type.IsInstanceOfType(asset)) return asset;
            GameObject go = asset as GameObject;
            if (go != null && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) return go.GetComponent(type);
            Texture2D tex = asset as Texture2D;
            if (tex != null && type == typeof(Sprite)) return SpriteOf(tex);
            return null;
        }

        internal static bool IsArt(Type type)
        {
            return type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(AudioClip);
        }

        internal static Object Placeholder(string name, Type type)
        {
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 0, 1, 44100, false);
            Texture2D tex = new Texture2D(2, 2);
            tex.name = name;
            return type == typeof(Sprite) ? SpriteOf(tex) : tex;
        }

        internal static Sprite SpriteOf(Texture2D tex)
        {
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            sprite.name = tex.name;
            return sprite;
        }

        /// <summary>Builds an asset of the asked type from file bytes: text for TextAsset, image size for textures and sprites.</summary>
        internal static Object FromBytes(string name, string extension, byte[] bytes, Type type)
        {
            extension = extension.ToLowerInvariant();
            if (Array.IndexOf(ImageExtensions, extension) >= 0)
            {
                if (type != typeof(Object) && type != typeof(Texture) && type != typeof(Texture2D) && type != typeof(Sprite)) return null;
                Texture2D tex = new Texture2D(2, 2);
                tex.name = name;
                tex.LoadImage(bytes);
                return type == typeof(Sprite) ? (Object)SpriteOf(tex) : tex;
            }
            if (Array.IndexOf(TextExtensions, extension) >= 0 && type.IsAssignableFrom(typeof(TextAsset)))
                return new TextAsset(name, bytes);
            return null;
        }

        static Object LoadFile(string path, Type type)
        {
            string basePath = Path.Combine(Application.dataPath, "Resources", EngineLoop.NormalizePath(path));
            string name = Path.GetFileName(basePath);
            foreach (string[] group in new[] { TextExtensions, ImageExtensions })
                foreach (string ext in group)
                {
                    string file = basePath + ext;
                    if (!File.Exists(file)) continue;
                    Object asset = FromBytes(name, ext, File.ReadAllBytes(file), type);
                    if (asset != null) return asset;
                }
            return null;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        readonly Object _asset;

        internal ResourceRequest(Object asset) { _asset = asset; }

        public Object asset { get { return _asset; } }
    }
}
