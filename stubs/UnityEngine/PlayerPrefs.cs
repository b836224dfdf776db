// Stand-in for Unity's engine (UnityEngine): PlayerPrefs, key/value settings persisted to a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, which also has SetFloat, SetString, HasKey, DeleteKey and DeleteAll, this stub
    /// offers only SetInt, GetInt and Save, though its store keeps float and string tables as well.
    /// </summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly object _lock = new object();
        static Store _store;
        static bool _dirty;
        static string _path;

        static Store Data
        {
            get
            {
                if (_store != null) return _store;
                _store = new Store();
                _path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                try
                {
                    if (File.Exists(_path)) _store = JsonSerializer.Deserialize<Store>(File.ReadAllText(_path)) ?? new Store();
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs: could not read saved preferences: " + e.Message);
                }
                return _store;
            }
        }

        public static void SetInt(string key, int value) { lock (_lock) { Remove(key); Data.ints[key] = value; _dirty = true; } }

        /// <summary>
        /// Unlike Unity, this stub has no GetInt(key) overload that returns 0, so a default must
        /// always be passed.
        /// </summary>
        public static int GetInt(string key, int defaultValue) { lock (_lock) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; } }

        public static void Save()
        {
            lock (_lock)
            {
                if (_store == null) return;
                try
                {
                    string tmp = _path + ".tmp";
                    File.WriteAllText(tmp, JsonSerializer.Serialize(_store));
                    File.Move(tmp, _path, true);
                    _dirty = false;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs: could not save preferences: " + e.Message);
                }
            }
        }

        static void Remove(string key)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
        }

        internal static void Flush()
        {
            lock (_lock) if (_dirty) Save();
        }

        internal static void ResetCache()
        {
            lock (_lock)
            {
                Flush();
                _store = null;
                _dirty = false;
            }
        }
    }
}
