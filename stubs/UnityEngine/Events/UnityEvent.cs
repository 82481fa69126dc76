// Stand-in for UnityEngine.Events (Unity engine): UnityEvent/UnityAction with code-added listeners, and calls the host binds as the inspector would. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        private protected readonly List<Delegate> listeners = new List<Delegate>();

        private protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
        private protected void Remove(Delegate d) { int i = listeners.LastIndexOf(d); if (i >= 0) listeners.RemoveAt(i); }
        // Snapshot so listeners may add/remove listeners while the event runs.
        private protected Delegate[] Snapshot() => listeners.ToArray();

        public void RemoveAllListeners() => listeners.Clear();
    }

    // A call bound in the inspector: a method of an object, by name, so that Instantiate points a copy's call at the copied object.
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string method;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistent(UnityAction call) => m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, method = call.Method.Name });
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke()
        {
            foreach (var c in m_PersistentCalls.ToArray()) ((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), c.target, c.method))();
            foreach (var d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }
}
