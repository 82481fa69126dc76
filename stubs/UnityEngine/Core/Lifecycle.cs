// Stand-in for the Unity engine's object world and MonoBehaviour message dispatch (Unity engine). Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> ScriptableObjects = new List<ScriptableObject>();
        internal static readonly List<(Object obj, float time)> PendingDestroy = new List<(Object, float)>();

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (PendingDestroy.Any(p => ReferenceEquals(p.obj, obj) && p.time <= Time.time + t)) return;
            PendingDestroy.Add((obj, Time.time + t));
        }

        internal static void FlushDestroys()
        {
            float now = Time.time;
            var due = PendingDestroy.Where(p => p.time <= now).ToList();
            PendingDestroy.RemoveAll(p => p.time <= now);
            foreach (var p in due) DestroyNow(p.obj);
            GameObjects.RemoveAll(g => g.m_destroyed);
            Behaviours.RemoveAll(b => b.m_destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go, true); break;
                case Transform t: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    Lifecycle.Call(so, "OnDisable"); Lifecycle.Call(so, "OnDestroy");
                    so.m_destroyed = true; ScriptableObjects.Remove(so); break;
                default: obj.m_destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject go, bool detach)
        {
            if (go.m_destroyed) return;
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed) Lifecycle.Deactivate(mb, true);
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Lifecycle.Call(mb, Lifecycle.Msg(mb).OnDestroy);
            foreach (var child in go.transform.m_children.ToArray()) DestroyGameObject(child.m_go, false);
            if (detach && go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
            foreach (var c in go.m_components) { c.m_destroyed = true; if (c is MonoBehaviour mb) Scheduler.StopFor(mb); }
            go.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_enableCalled) { mb.m_enableCalled = false; Lifecycle.Call(mb, Lifecycle.Msg(mb).OnDisable); }
                if (mb.m_awoken) Lifecycle.Call(mb, Lifecycle.Msg(mb).OnDestroy);
                Scheduler.StopFor(mb);
            }
            c.m_destroyed = true;
            c.m_go?.m_components.Remove(c);
        }

        internal static void Clear()
        {
            foreach (var go in GameObjects.ToArray()) if (!go.m_destroyed && go.transform.m_parent == null) DestroyGameObject(go, true);
            GameObjects.Clear(); Behaviours.Clear(); ScriptableObjects.Clear(); PendingDestroy.Clear();
        }
    }

    internal sealed class Messages
    {
        public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
    }

    internal static class Lifecycle
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static int DeferDepth;
        internal static readonly List<MonoBehaviour> Deferred = new List<MonoBehaviour>();

        // Finds a method by name with the given parameter count on the most-derived type first, any access level.
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            return s_methods[key] = m;
        }

        internal static Messages Msg(Object o)
        {
            var t = o.GetType();
            if (!s_messages.TryGetValue(t, out var m))
                s_messages[t] = m = new Messages
                {
                    Awake = FindMethod(t, "Awake", 0), OnEnable = FindMethod(t, "OnEnable", 0), Start = FindMethod(t, "Start", 0),
                    Update = FindMethod(t, "Update", 0), FixedUpdate = FindMethod(t, "FixedUpdate", 0), LateUpdate = FindMethod(t, "LateUpdate", 0),
                    OnDisable = FindMethod(t, "OnDisable", 0), OnDestroy = FindMethod(t, "OnDestroy", 0), OnApplicationQuit = FindMethod(t, "OnApplicationQuit", 0),
                };
            return m;
        }

        // Exceptions are logged and the loop goes on, as in Unity; a message returning IEnumerator runs as a coroutine.
        internal static void Call(Object target, MethodInfo m)
        {
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                // Any message whose method returns IEnumerator is run as a coroutine here; Unity
                // does so for Start, but rejects Update or Awake as coroutines.
                if (r is IEnumerator e && target is MonoBehaviour mb && !mb.m_destroyed && mb.gameObject.Live) mb.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e); }
        }
        internal static void Call(Object target, MethodInfo m, object argument)
        {
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, new[] { argument }, null); }
            catch (Exception e) { Debug.LogException(e); }
        }
        internal static void Call(Object target, string name) => Call(target, FindMethod(target.GetType(), name, 0));

        // A behaviour was added to a GameObject.
        internal static void Added(MonoBehaviour mb)
        {
            if (!mb.gameObject.Live) return;
            if (DeferDepth > 0) { Deferred.Add(mb); return; }
            Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (mb.m_destroyed || !mb.gameObject.Live) return;
            if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, Msg(mb).Awake); }
            if (mb.m_enabled && !mb.m_enableCalled && !mb.m_destroyed && mb.gameObject.Live)
            {
                mb.m_enableCalled = true;
                Call(mb, Msg(mb).OnEnable);
            }
        }

        // Deactivating the GameObject stops coroutines (invokes keep running, as in Unity); disabling the behaviour stops neither.
        internal static void Deactivate(MonoBehaviour mb, bool stopRoutines)
        {
            if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, Msg(mb).OnDisable); }
            if (stopRoutines) foreach (var c in Scheduler.Coroutines.ToArray()) if (c.Owner == mb) c.Stop();
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_destroyed || !mb.gameObject.Live) return;
            if (mb.m_enabled)
            {
                if (DeferDepth > 0 && !mb.m_awoken) { Deferred.Add(mb); return; }
                Activate(mb);
            }
            else Deactivate(mb, false);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                if (active)
                {
                    if (!go.Live) return;
                    if (DeferDepth > 0) Deferred.Add(mb); else Activate(mb);
                }
                else
                {
                    if (go.Live) return;
                    Deactivate(mb, true);
                }
            }
            foreach (var child in go.transform.m_children.ToArray())
                if (child.m_go.m_activeSelf && !child.m_go.m_destroyed) HierarchyActiveChanged(child.m_go, active);
        }

        // Runs body with Awake/OnEnable held back, then runs them for everything that became active.
        internal static void Deferring(Action body)
        {
            DeferDepth++;
            try { body(); }
            finally
            {
                if (--DeferDepth == 0)
                {
                    var list = Deferred.ToList();
                    Deferred.Clear();
                    foreach (var mb in list) Activate(mb);
                }
            }
        }

        // ---- per-frame ----
        internal static void RunStarts()
        {
            var list = World.Behaviours.ToArray();
            foreach (var mb in list)
            {
                if (mb.m_started || !mb.m_enableCalled || !mb.isActiveAndEnabled) continue;
                mb.m_started = true;
                Call(mb, Msg(mb).Start);
            }
        }

        internal static void RunMessage(Func<Messages, MethodInfo> pick)
        {
            var list = World.Behaviours.ToArray();
            foreach (var mb in list)
            {
                var m = pick(Msg(mb));
                if (m == null || !mb.m_started || !mb.m_enableCalled || !mb.isActiveAndEnabled) continue;
                Call(mb, m);
            }
        }
    }
}
