// Stand-in for UnityEngine coroutines, WaitForSeconds, Invoke and AsyncOperation (Unity engine). Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// This has only isDone and progress, with no completed event, allowSceneActivation or
    /// priority, unlike Unity's AsyncOperation.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        internal void Complete() { isDone = true; progress = 1f; }
        internal static AsyncOperation Done() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    // Runs after each frame's Update: `yield return null` (and any other value) waits one frame, WaitForSeconds waits
    // scaled time, AsyncOperation waits until done, a Coroutine waits until it ends, an IEnumerator runs nested.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal float WaitUntilTime;
        internal int WaitFrame;
        internal bool Done;

        internal void Stop() { Done = true; Stack.Clear(); Scheduler.Coroutines.Remove(this); }

        internal bool Ready()
        {
            if (Wait is Coroutine c) return c.Done;
            if (Time.frameCount <= WaitFrame) return false;
            if (Wait is WaitForSeconds) return Time.time >= WaitUntilTime;
            if (Wait is AsyncOperation op) return op.isDone;
            return true;
        }

        internal void Advance()
        {
            while (Stack.Count > 0 && !Done)
            {
                var top = Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (Done) return;
                if (!more) { Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { Stack.Push(nested); continue; }
                Wait = y;
                WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w) WaitUntilTime = Time.time + w.m_Seconds;
                return;
            }
            Stop();
        }
    }

    internal sealed class InvokeEntry
    {
        public MonoBehaviour Owner;
        public string Method;
        public float Time;
        public float Rate;
    }

    internal static class Scheduler
    {
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.Live)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { Owner = owner, Root = routine };
            c.Stack.Push(routine);
            Coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            if (Lifecycle.FindMethod(owner.GetType(), method, 0) == null)
            {
                Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{method} couldn't be called.");
                return;
            }
            Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = UnityEngine.Time.time + time, Rate = rate });
        }

        internal static void StopFor(MonoBehaviour owner)
        {
            foreach (var c in Coroutines.ToArray()) if (c.Owner == owner) c.Stop();
            Invokes.RemoveAll(i => i.Owner == owner);
        }

        internal static void RunCoroutines()
        {
            foreach (var c in Coroutines.ToArray())
            {
                if (c.Done) continue;
                if (c.Owner == null || !c.Owner.gameObject.Live) { c.Stop(); continue; }
                if (c.Ready()) c.Advance();
            }
        }

        // Invokes keep firing while the GameObject is inactive (as in Unity); they end with the behaviour.
        internal static void RunInvokes()
        {
            float now = UnityEngine.Time.time;
            foreach (var i in Invokes.ToArray())
            {
                if (!Invokes.Contains(i) || i.Time > now) continue;
                if (i.Owner == null) { Invokes.Remove(i); continue; }
                if (i.Rate > 0f) i.Time += i.Rate; else Invokes.Remove(i);
                Lifecycle.Call(i.Owner, Lifecycle.FindMethod(i.Owner.GetType(), i.Method, 0));
            }
        }

        internal static void Clear() { Coroutines.Clear(); Invokes.Clear(); }
    }
}
