// Stand-in for Unity's engine (UnityEngine.Events): UnityAction delegates and UnityEvents that call their listeners in order.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added from code are not part of the event's serialized data, so Instantiate
        // does not carry them to a copy: they are kept outside the object.
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Listeners = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();
        // The calls a saved prefab holds (persistent): called first, and RemoveAllListeners leaves them.
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Persistent = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        private List<Delegate> Listeners()
        {
            return s_Listeners.GetValue(this, e => new List<Delegate>());
        }

        /// <summary>
        /// In Unity, persistent calls are serialized data, so a copy made by Instantiate keeps
        /// them; here they live in a static table keyed by this object, so a copy starts with none.
        /// </summary>
        internal void AddPersistentCall(Delegate call)
        {
            s_Persistent.GetValue(this, e => new List<Delegate>()).Add(call);
        }

        protected void AddCall(Delegate call)
        {
            if (call != null) Listeners().Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            List<Delegate> listeners = Listeners();
            for (int i = listeners.Count - 1; i >= 0; i--)
            {
                if (listeners[i].Equals(call))
                {
                    listeners.RemoveAt(i);
                }
            }
        }

        // A snapshot, so listeners added or removed during Invoke apply from the next Invoke.
        protected Delegate[] Calls()
        {
            // Every persistent call runs here, whereas Unity gives each one a call state (off,
            // editor and runtime, runtime only) that can skip it.
            List<Delegate> calls = new List<Delegate>(s_Persistent.GetValue(this, e => new List<Delegate>()));
            calls.AddRange(Listeners());
            return calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            Listeners().Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            foreach (Delegate d in Calls()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Calls()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Calls()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in Calls()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { RemoveCall(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate d in Calls()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }
}
