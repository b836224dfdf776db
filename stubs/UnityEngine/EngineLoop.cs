// Stand-in for Unity's engine (UnityEngine): EngineLoop, the host's frame loop (not Unity API) and the object registry behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class EngineLoop
    {
        sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public double Due;
            public float Repeat;
            public int Frame;
        }

        sealed class DestroyEntry
        {
            public Object Target;
            public double Due;
        }

        static readonly List<GameObject> _gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<ScriptableObject> _scriptables = new List<ScriptableObject>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<DestroyEntry> _destroys = new List<DestroyEntry>();
        static readonly List<AsyncOperation> _asyncOps = new List<AsyncOperation>();
        static readonly List<Task> _pendingIo = new List<Task>();
        static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        static double _fixedAccumulator;

        /// <summary>Length of one frame in seconds; Time advances by this much per frame (scaled by Time.timeScale).</summary>
        public static float FixedStep { get; set; } = 1f / 30f;

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>True while a request (WWW) waits for its answer.</summary>
        public static bool IoPending
        {
            get { lock (_pendingIo) return _pendingIo.Exists(t => !t.IsCompleted); }
        }

        // ---- host API ----

        public static void RunFrame()
        {
            Time._frameCount++;
            SceneManagement.SceneManager.RunPending();
            TickAsync();
            RunStarts();
            RunFixedUpdates();
            ForEachBehaviour("Update");
            RunInvokes();
            RunCoroutines();
            ForEachBehaviour("LateUpdate");
            Input._touches = new Touch[0];
            RebuildCanvases();
            RunEndOfFrame();
            // Queued Destroy calls run only after the end-of-frame coroutines, so those coroutines
            // still see the object this frame. Unity removes it before rendering, which comes
            // ahead of WaitForEndOfFrame.
            RunDestroys(false);
            PlayerPrefs.Flush();
            AdvanceTime();
            WaitForIo();
        }

        /// <summary>A touch at a screen position, put down and lifted in the next frame's Update.</summary>
        public static void Touch(Vector2 position)
        {
            // The touch has only the Ended phase and is cleared after LateUpdate of the next
            // frame. A script therefore never sees the Began or Moved phases that Unity reports
            // over several frames.
            Input._touches = new[] { new Touch { position = position, phase = TouchPhase.Ended } };
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        public static void RunFor(float seconds)
        {
            double end = Time._unscaledTime + seconds - 1e-6;
            while (Time._unscaledTime < end) RunFrame();
        }

        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                RunFrame();
            }
            return cond();
        }

        public static void Reset()
        {
            foreach (GameObject g in _gameObjects.ToArray())
                if (!g._destroyed && g._transform._parent == null) DestroyNow(g);
            foreach (ScriptableObject so in _scriptables.ToArray()) DestroyNow(so);
            _gameObjects.Clear();
            _behaviours.Clear();
            _scriptables.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _destroys.Clear();
            _asyncOps.Clear();
            _resources.Clear();
            _fixedAccumulator = 0;
            QuitRequested = false;
            Time.Reset();
            PlayerPrefs.ResetCache();
            UnityEngine.Resources.ClearCache();
            SceneManagement.SceneManager.Reset();
        }

        /// <summary>Makes Resources.Load(path) return asset; a GameObject registered here is a prefab template (never awakened or updated).</summary>
        public static void RegisterResource(string path, Object asset)
        {
            _resources[NormalizePath(path)] = asset;
            GameObject go = asset as GameObject;
            if (go != null && !go._template)
            {
                go._template = true;
                RefreshActivation(go);
            }
        }

        /// <summary>Adds a scene at the next build index; build creates its objects when the scene loads.</summary>
        public static void RegisterScene(string name, Action build)
        {
            SceneManagement.SceneManager.Register(name, build);
        }

        // ---- registry ----

        internal static string NormalizePath(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/');
        }

        internal static Object FindResource(string path)
        {
            Object o;
            if (_resources.TryGetValue(NormalizePath(path), out o) && o) return o;
            return null;
        }

        internal static void Register(GameObject go) { _gameObjects.Add(go); }

        /// <summary>Creates a script object; when its constructor (field initializers) throws, the exception is logged and the object is made without it, as Unity logs and goes on.</summary>
        internal static object CreateScriptInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                Object o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                o._instanceId = Object.NewInstanceId();
                o.name = "";
                if (o is Behaviour) ((Behaviour)o)._enabled = true;
                return o;
            }
        }

        internal static void ScriptableCreated(ScriptableObject so)
        {
            _scriptables.Add(so);
            Call(so, "Awake");
            if (!so._destroyed) Call(so, "OnEnable");
        }

        internal static IEnumerable<GameObject> LiveGameObjects(bool includeInactive)
        {
            foreach (GameObject g in _gameObjects.ToArray())
            {
                if (g._destroyed || g.IsTemplate) continue;
                if (includeInactive || g.activeInHierarchy) yield return g;
            }
        }

        internal static IEnumerable<GameObject> RootsOf(int sceneHandle)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject g in _gameObjects)
                if (!g._destroyed && g._transform._parent == null && g._sceneHandle == sceneHandle && !g._template) list.Add(g);
            return list;
        }

        internal static IEnumerable<Object> LiveObjects(Type type, bool includeInactive)
        {
            if (type == null) yield break;
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                foreach (GameObject g in LiveGameObjects(includeInactive)) yield return g;
                if (type == typeof(GameObject)) yield break;
            }
            foreach (GameObject g in LiveGameObjects(includeInactive))
                foreach (Component c in g._components.ToArray())
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (ScriptableObject so in _scriptables.ToArray())
                if (!so._destroyed && type.IsInstanceOfType(so)) yield return so;
        }

        internal static IEnumerable<Object> AllObjects(Type type)
        {
            List<Object> list = new List<Object>();
            foreach (GameObject g in _gameObjects)
            {
                if (g._destroyed) continue;
                if (type.IsInstanceOfType(g)) list.Add(g);
                foreach (Component c in g._components)
                    if (!c._destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            foreach (ScriptableObject so in _scriptables)
                if (!so._destroyed && type.IsInstanceOfType(so)) list.Add(so);
            foreach (Object o in _resources.Values)
                if (o && !(o is GameObject) && !(o is ScriptableObject) && type.IsInstanceOfType(o) && !list.Contains(o)) list.Add(o);
            return list;
        }

        /// <summary>The GameObject and its descendants, depth first; with includeInactive false only those whose own and parents' activeSelf are on.</summary>
        internal static IEnumerable<GameObject> Tree(GameObject root, bool includeInactive)
        {
            List<GameObject> list = new List<GameObject>();
            if (!includeInactive)
            {
                for (Transform t = root._transform; t != null; t = t._parent)
                    if (!t._gameObject._activeSelf) return list;
            }
            Collect(root._transform, includeInactive, list);
            return list;
        }

        static void Collect(Transform t, bool includeInactive, List<GameObject> list)
        {
            if (t._gameObject._destroyed) return;
            if (!includeInactive && !t._gameObject._activeSelf) return;
            list.Add(t._gameObject);
            foreach (Transform c in t._children.ToArray()) Collect(c, includeInactive, list);
        }

        internal static void MakeRectTransform(GameObject go)
        {
            Transform old = go._transform;
            RectTransform rt = new RectTransform();
            rt._gameObject = go;
            rt._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (Transform c in old._children) { c._parent = rt; rt._children.Add(c); }
            old._children.Clear();
            rt.CopyFrom(old);
            go._transform = rt;
            go._components[go._components.IndexOf(old)] = rt;
            old._destroyed = true;
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            (Type, string, int) key = (type, name, paramCount);
            MethodInfo found;
            lock (_methods)
            {
                if (_methods.TryGetValue(key, out found)) return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length != paramCount) continue;
                    found = m;
                    break;
                }
                if (found != null) break;
            }
            lock (_methods) _methods[key] = found;
            return found;
        }

        static object Call(Object target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(m.IsStatic ? null : target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            if (!go.activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in go._components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb._destroyed) continue;
                MethodInfo m = value != null ? FindMethod(mb.GetType(), methodName, 1) : FindMethod(mb.GetType(), methodName, 0);
                if (m == null && value == null) m = FindMethod(mb.GetType(), methodName, 1);
                if (m == null) continue;
                any = true;
                try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { value }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            return any;
        }

        // ---- activation ----

        internal static void AddBehaviour(MonoBehaviour mb) { _behaviours.Add(mb); }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            _behaviours.Add(mb);
            if (c._gameObject._activeApplied) Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb._awakeCalled)
            {
                mb._awakeCalled = true;
                Call(mb, "Awake");
                if (mb._destroyed || !mb._gameObject._activeApplied) return;
            }
            if (mb._enabled && !mb._onEnableCalled)
            {
                mb._onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (mb._onEnableCalled)
            {
                mb._onEnableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void RefreshEnabled(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb._destroyed || mb._gameObject == null || !mb._gameObject._activeApplied) return;
            if (mb._enabled) Activate(mb);
            else Deactivate(mb);
        }

        internal static void RefreshActivation(GameObject go)
        {
            if (go == null || go._destroyed) return;
            List<GameObject> tree = new List<GameObject>();
            Collect(go._transform, true, tree);
            foreach (GameObject g in tree)
            {
                if (g._destroyed) continue;
                bool now = g.activeInHierarchy;
                if (now == g._activeApplied) continue;
                g._activeApplied = now;
                foreach (Component c in g._components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb._destroyed) continue;
                    if (g._activeApplied != now) break;
                    if (now) Activate(mb);
                    else
                    {
                        Deactivate(mb);
                        StopCoroutines(mb, x => true);
                    }
                }
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float t)
        {
            _destroys.Add(new DestroyEntry { Target = obj, Due = t > 0f ? Time._time + t : double.NegativeInfinity });
        }

        static void RunDestroys(bool all)
        {
            foreach (DestroyEntry e in _destroys.ToArray())
            {
                if (!all && e.Due > Time._time) continue;
                _destroys.Remove(e);
                if (e.Target) DestroyNow(e.Target);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj._destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null) { DestroyGameObject(go); return; }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    Deactivate(mb);
                    if (mb._awakeCalled) Call(mb, "OnDestroy");
                    ForgetBehaviour(mb);
                }
                c._destroyed = true;
                if (c._gameObject != null) c._gameObject._components.Remove(c);
                return;
            }
            ScriptableObject so = obj as ScriptableObject;
            if (so != null)
            {
                Call(so, "OnDisable");
                Call(so, "OnDestroy");
                _scriptables.Remove(so);
            }
            obj._destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            Collect(go._transform, true, tree);
            foreach (GameObject g in tree)
                foreach (Component c in g._components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb._destroyed) Deactivate(mb);
                }
            foreach (GameObject g in tree)
            {
                if (!Within(g._transform, go._transform)) continue;
                foreach (Component c in g._components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb._destroyed && mb._awakeCalled) Call(mb, "OnDestroy");
                }
            }
            foreach (GameObject g in tree.FindAll(x => !Within(x._transform, go._transform)))
                foreach (Component c in g._components.ToArray())
                    if (c is MonoBehaviour) RefreshEnabled((MonoBehaviour)c);
            tree.RemoveAll(x => !Within(x._transform, go._transform));
            Transform t = go._transform;
            if (t._parent != null) t._parent._children.Remove(t);
            t._parent = null;
            foreach (GameObject g in tree)
            {
                foreach (Component c in g._components)
                {
                    c._destroyed = true;
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null) ForgetBehaviour(mb);
                }
                g._destroyed = true;
                g._activeApplied = false;
                _gameObjects.Remove(g);
            }
        }

        static bool Within(Transform t, Transform root)
        {
            for (; t != null; t = t._parent)
                if (t == root) return true;
            return false;
        }

        static void ForgetBehaviour(MonoBehaviour mb)
        {
            _behaviours.Remove(mb);
            StopCoroutines(mb, x => true);
            _invokes.RemoveAll(i => i.Target == mb);
        }

        // ---- frame phases ----

        static bool Runs(MonoBehaviour mb)
        {
            return !mb._destroyed && mb._enabled && mb._awakeCalled && mb._gameObject != null && mb._gameObject._activeApplied;
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in _behaviours.ToArray())
                {
                    if (mb._startCalled || !Runs(mb)) continue;
                    mb._startCalled = true;
                    any = true;
                    object r = Call(mb, "Start");
                    IEnumerator routine = r as IEnumerator;
                    if (routine != null && Runs(mb)) StartCoroutine(mb, routine);
                }
                if (!any) break;
            }
        }

        static void ForEachBehaviour(string message)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (!mb._startCalled || !Runs(mb)) continue;
                if (FindMethod(mb.GetType(), message, 0) == null) continue;
                Call(mb, message);
            }
        }

        static void RebuildCanvases()
        {
            try { Canvas.ForceUpdateCanvases(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void RunFixedUpdates()
        {
            _fixedAccumulator += FixedStep * Time._timeScale;
            while (_fixedAccumulator >= Time._fixedDeltaTime)
            {
                _fixedAccumulator -= Time._fixedDeltaTime;
                ForEachBehaviour("FixedUpdate");
                Physics2D.Step(Time._fixedDeltaTime);
                Physics.Step(Time._fixedDeltaTime);
                Time._fixedTime += Time._fixedDeltaTime;
            }
        }

        static void AdvanceTime()
        {
            // Time moves by exactly FixedStep times timeScale per frame, so every frame has the
            // same delta; Unity measures each frame's real length instead.
            Time._time += FixedStep * Time._timeScale;
            Time._unscaledTime += FixedStep;
            // Real time is simulated as well: it gains FixedStep per frame whatever the timeScale
            // and however long the frame took on the wall clock, unlike Unity's
            // realtimeSinceStartup.
            Time._realtime += FixedStep;
        }

        internal static void CallOnAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (!mb._destroyed && mb._gameObject != null && mb._gameObject._activeApplied && FindMethod(mb.GetType(), message, args.Length) != null)
                    Call(mb, message, args);
        }

        // ---- invokes ----

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            _invokes.Add(new InvokeEntry { Target = mb, Method = method, Due = Time._time + Math.Max(0f, time), Repeat = repeat, Frame = Time._frameCount });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            _invokes.RemoveAll(i => i.Target == mb && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            return _invokes.Exists(i => i.Target == mb && (method == null || i.Method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in _invokes.ToArray())
            {
                if (!_invokes.Contains(e)) continue;
                if (e.Target._destroyed) { _invokes.Remove(e); continue; }
                if (e.Frame >= Time._frameCount || e.Due > Time._time + 1e-6) continue;
                if (e.Repeat > 0f) e.Due += e.Repeat;
                else if (e.Repeat == 0f) e.Frame = Time._frameCount;
                else _invokes.Remove(e);
                if (FindMethod(e.Target.GetType(), e.Method, 0) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called.");
                    _invokes.Remove(e);
                    continue;
                }
                Call(e.Target, e.Method);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner._destroyed || owner._gameObject == null || !owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { _owner = owner, _routine = routine };
            c._stack.Push(routine);
            _coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in _coroutines.ToArray())
                if (c._owner == owner && !c._done && match(c)) End(c, false);
        }

        /// <summary>Ends a coroutine; only one that ran to its end resumes the coroutines waiting on it (a stopped one leaves them waiting, as in Unity).</summary>
        static void End(Coroutine c, bool finished)
        {
            if (c._done) return;
            c._done = true;
            c._stack.Clear();
            _coroutines.Remove(c);
            if (!finished) return;
            foreach (Coroutine w in _coroutines.ToArray())
                if (!w._done && w._wait == Coroutine.Wait.Coroutine && w._waitCoroutine == c && OwnerAlive(w)) Advance(w);
        }

        static bool OwnerAlive(Coroutine c)
        {
            return !c._owner._destroyed && c._owner._gameObject != null && c._owner._gameObject._activeApplied;
        }

        static void Advance(Coroutine c)
        {
            c._wait = Coroutine.Wait.None;
            while (!c._done)
            {
                if (c._stack.Count == 0) { End(c, true); return; }
                IEnumerator top = c._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    End(c, false);
                    return;
                }
                if (c._done) return;
                if (!more) { c._stack.Pop(); continue; }
                if (SetWait(c, top.Current)) return;
            }
        }

        static bool SetWait(Coroutine c, object y)
        {
            c._waitFrame = Time._frameCount;
            if (y == null) { c._wait = Coroutine.Wait.Frame; return true; }
            WaitForSeconds ws = y as WaitForSeconds;
            if (ws != null)
            {
                c._wait = Coroutine.Wait.Seconds;
                c._waitTime = Time._time + ws.m_Seconds;
                return true;
            }
            if (y is WaitForEndOfFrame) { c._wait = Coroutine.Wait.EndOfFrame; return true; }
            Coroutine other = y as Coroutine;
            if (other != null)
            {
                if (other._done) return false;
                c._wait = Coroutine.Wait.Coroutine;
                c._waitCoroutine = other;
                return true;
            }
            AsyncOperation op = y as AsyncOperation;
            if (op != null)
            {
                c._wait = Coroutine.Wait.Async;
                c._waitAsync = op;
                return true;
            }
            IEnumerator nested = y as IEnumerator;
            if (nested != null)
            {
                c._stack.Push(nested);
                return false;
            }
            c._wait = Coroutine.Wait.Frame;
            return true;
        }

        static bool Ready(Coroutine c)
        {
            switch (c._wait)
            {
                case Coroutine.Wait.Frame: return Time._frameCount > c._waitFrame;
                case Coroutine.Wait.Seconds: return Time._frameCount > c._waitFrame && Time._time >= c._waitTime - 1e-6;
                case Coroutine.Wait.Coroutine: return false;
                case Coroutine.Wait.Async: return c._waitAsync.isDone;
                default: return false;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c._done || c._wait == Coroutine.Wait.EndOfFrame) continue;
                if (!OwnerAlive(c)) { End(c, false); continue; }
                if (Ready(c)) Advance(c);
            }
        }

        static void RunEndOfFrame()
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c._done || c._wait != Coroutine.Wait.EndOfFrame) continue;
                if (!OwnerAlive(c)) { End(c, false); continue; }
                Advance(c);
            }
        }

        // ---- async work ----

        internal static void AddAsync(AsyncOperation op) { _asyncOps.Add(op); }

        static void TickAsync()
        {
            foreach (AsyncOperation op in _asyncOps.ToArray())
            {
                bool done;
                try { done = op.Tick(); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (!done) continue;
                _asyncOps.Remove(op);
                op.Finish();
            }
        }

        internal static void AddIo(Task task)
        {
            lock (_pendingIo) _pendingIo.Add(task);
        }

        static void WaitForIo()
        {
            Task[] tasks;
            lock (_pendingIo)
            {
                _pendingIo.RemoveAll(t => t.IsCompleted);
                tasks = _pendingIo.ToArray();
            }
            // The frame blocks for up to one FixedStep of wall-clock time while a request is
            // pending; the default 1/30 s gives the ceiling of 33.3, so 34 ms. Unity's frames do
            // not wait for web requests.
            if (tasks.Length > 0) Task.WaitAny(tasks, (int)Math.Ceiling(FixedStep * 1000f));
        }
    }
}
