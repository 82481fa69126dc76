// Stand-in for UnityEngine.MonoBehaviour (Unity engine): messages, Invoke and coroutines driven by EngineHost. Not the real engine.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_enableCalled, m_started;

        public static void print(object message) => Debug.Log(message);

        // ---- Invoke ----
        public void Invoke(string methodName, float time) => Scheduler.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Scheduler.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Scheduler.Invokes.RemoveAll(i => i.Owner == this);
        public void CancelInvoke(string methodName) => Scheduler.Invokes.RemoveAll(i => i.Owner == this && i.Method == methodName);

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine) => Scheduler.Start(this, routine);
        public Coroutine StartCoroutine(string methodName)
        {
            var m = Lifecycle.FindMethod(GetType(), methodName, 0);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            return Scheduler.Start(this, (IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Scheduler.Coroutines.ToArray()) if (c.Owner == this && c.Root == routine) c.Stop();
        }
    }
}
