// Stand-in for Unity's engine (UnityEngine.SceneManagement): SceneManager, scenes kept by name and build index; a load swaps the scene's objects on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public static class SceneManager
    {
        internal sealed class Record
        {
            public int Handle;
            public int BuildIndex;
            string _name;
            public string Name
            {
                get { return _name ?? NameOf(BuildIndex) ?? ""; }
                set { _name = value; }
            }
        }

        internal const int DontDestroyOnLoadHandle = -1;
        static readonly List<Record> _loaded = new List<Record>();
        static readonly List<KeyValuePair<string, Action>> _registered = new List<KeyValuePair<string, Action>>();
        static readonly List<Action> _pending = new List<Action>();
        static int _nextHandle = 1;
        static Record _active;

        static Record Active
        {
            get
            {
                if (_active == null)
                {
                    _active = new Record { Handle = _nextHandle++, BuildIndex = 0 };
                    _loaded.Add(_active);
                }
                return _active;
            }
        }

        internal static int ActiveHandle { get { return Active.Handle; } }

        internal static int ActiveBuildIndex { get { return Active.BuildIndex; } }

        static string NameOf(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < _registered.Count ? _registered[buildIndex].Key : null;
        }

        static int IndexOf(string name)
        {
            for (int i = 0; i < _registered.Count; i++)
                if (string.Equals(_registered[i].Key, name, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        internal static void Register(string name, Action build)
        {
            _registered.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            int index = IndexOf(sceneName);
            _pending.Add(() => Load(sceneName, index, mode));
        }

        internal static void LoadScene(int buildIndex, LoadSceneMode mode)
        {
            _pending.Add(() => Load(NameOf(buildIndex) ?? "", buildIndex, mode));
        }

        internal static AsyncOperation LoadSceneAsync(int buildIndex)
        {
            SceneLoadOperation op = new SceneLoadOperation(() => Load(NameOf(buildIndex) ?? "", buildIndex, LoadSceneMode.Single));
            EngineLoop.AddAsync(op);
            return op;
        }

        public static bool UnloadScene(string sceneName)
        {
            foreach (Record r in _loaded.ToArray())
                if (string.Equals(r.Name, sceneName, StringComparison.OrdinalIgnoreCase))
                {
                    Unload(r);
                    return true;
                }
            return false;
        }

        static void Unload(Record r)
        {
            foreach (GameObject g in EngineLoop.RootsOf(r.Handle)) EngineLoop.DestroyNow(g);
            _loaded.Remove(r);
        }

        static void Load(string name, int buildIndex, LoadSceneMode mode)
        {
            Action build = buildIndex >= 0 && buildIndex < _registered.Count ? _registered[buildIndex].Value : null;
            if (build == null)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            Record rec = new Record { Handle = _nextHandle++, BuildIndex = buildIndex, Name = name };
            if (mode == LoadSceneMode.Single)
            {
                foreach (Record r in _loaded.ToArray()) Unload(r);
                _active = rec;
            }
            _loaded.Add(rec);
            Record keep = _active;
            _active = rec;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { if (mode == LoadSceneMode.Additive) _active = keep; }
        }

        internal static void RunPending()
        {
            if (_pending.Count == 0) return;
            Action[] list = _pending.ToArray();
            _pending.Clear();
            foreach (Action a in list) a();
        }

        internal static void Reset()
        {
            _registered.Clear();
            _loaded.Clear();
            _pending.Clear();
            _active = null;
        }

        sealed class SceneLoadOperation : AsyncOperation
        {
            readonly Action _load;
            bool _loaded;

            public SceneLoadOperation(Action load) { _load = load; }

            internal override bool Tick()
            {
                if (_loaded) return true;
                // On its first tick, progress jumps straight to 0.9 and then waits for
                // allowSceneActivation; in Unity, progress rises step by step as the scene loads
                // before it holds at 0.9.
                if (progress < 0.9f) { SetProgress(0.9f); return false; }
                if (!allowSceneActivation) return false;
                _loaded = true;
                _load();
                SetProgress(1f);
                return true;
            }
        }
    }
}
