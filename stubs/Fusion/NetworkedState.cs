// Stand-in for Photon Fusion 1.x (networking library): what the weaver would do for [Networked] properties, by reflection:
// storage sized by [Capacity], defaults from fields, and OnChanged callbacks when a value changes. Not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Fusion
{
    internal static class NetworkedState
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        sealed class Watched
        {
            public PropertyInfo Property;
            public MethodInfo Callback;
            public ConstructorInfo ChangedCtor;
        }

        sealed class TypeInfo
        {
            public readonly List<Action<NetworkBehaviour>> Prepare = new List<Action<NetworkBehaviour>>();
            public readonly List<Watched> Watched = new List<Watched>();
        }

        static readonly Dictionary<Type, TypeInfo> s_types = new Dictionary<Type, TypeInfo>();
        static readonly Dictionary<NetworkBehaviour, object[]> s_last = new Dictionary<NetworkBehaviour, object[]>();

        internal static void Clear() => s_last.Clear();
        internal static void Forget(NetworkBehaviour nb) => s_last.Remove(nb);

        static IEnumerable<Type> Hierarchy(Type t)
        {
            for (; t != null && t != typeof(NetworkBehaviour); t = t.BaseType) yield return t;
        }

        static TypeInfo Info(Type type)
        {
            if (s_types.TryGetValue(type, out var info)) return info;
            info = new TypeInfo();
            foreach (var t in Hierarchy(type))
            {
                foreach (var p in t.GetProperties(Members))
                {
                    var net = p.GetCustomAttribute<NetworkedAttribute>();
                    if (net == null || p.GetIndexParameters().Length > 0) continue;
                    var cap = p.GetCustomAttribute<CapacityAttribute>();
                    if (cap != null && p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(NetworkArray<>))
                        AddStorage(info, t, p, cap.Length);
                    if (net.Default != null) AddDefault(info, t, p, net.Default);
                    if (net.OnChanged != null && p.CanRead) AddWatch(info, type, p, net.OnChanged);
                }
                foreach (var f in t.GetFields(Members))
                {
                    var d = f.GetCustomAttribute<DefaultForPropertyAttribute>();
                    var p = d == null ? null : t.GetProperty(d.PropertyName, Members);
                    if (p != null && p.CanWrite) info.Prepare.Add(nb => p.SetValue(nb, f.GetValue(nb)));
                }
            }
            return s_types[type] = info;
        }

        // A NetworkArray property still default at spawn gets an array of [Capacity] elements (through its setter or backing field).
        static void AddStorage(TypeInfo info, Type declaring, PropertyInfo p, int capacity)
        {
            var field = declaring.GetField($"<{p.Name}>k__BackingField", Members);
            if (field == null && !p.CanWrite) return;
            info.Prepare.Add(nb =>
            {
                if (p.CanRead && ((IEnumerable)p.GetValue(nb)).Cast<object>().Any()) return;
                var storage = Activator.CreateInstance(p.PropertyType, capacity);
                if (field != null) field.SetValue(nb, storage);
                else p.SetValue(nb, storage);
            });
        }

        static void AddDefault(TypeInfo info, Type declaring, PropertyInfo p, string fieldName)
        {
            var f = declaring.GetField(fieldName, Members);
            if (f != null && p.CanWrite) info.Prepare.Add(nb => p.SetValue(nb, f.GetValue(nb)));
        }

        static void AddWatch(TypeInfo info, Type type, PropertyInfo p, string callbackName)
        {
            var cb = Hierarchy(type).Select(t => t.GetMethod(callbackName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .FirstOrDefault(m => m != null && m.GetParameters().Length == 1);
            if (cb == null)
            {
                Debug.LogWarning($"[Networked] {type.Name}.{p.Name}: no static OnChanged method '{callbackName}'");
                return;
            }
            var changedType = cb.GetParameters()[0].ParameterType;
            var ctor = changedType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic).First();
            info.Watched.Add(new Watched { Property = p, Callback = cb, ChangedCtor = ctor });
        }

        internal static void Prepare(NetworkBehaviour nb)
        {
            foreach (var step in Info(nb.GetType()).Prepare)
            {
                try { step(nb); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static object Read(Watched w, NetworkBehaviour nb)
        {
            var v = w.Property.GetValue(nb);
            return v is IEnumerable e && v is not string ? e.Cast<object>().ToArray() : v;
        }

        static bool Same(object a, object b) =>
            a is object[] x && b is object[] y ? x.SequenceEqual(y) : Equals(a, b);

        internal static void Snapshot(NetworkBehaviour nb)
        {
            var watched = Info(nb.GetType()).Watched;
            if (watched.Count == 0) return;
            var values = new object[watched.Count];
            for (int i = 0; i < watched.Count; i++)
            {
                try { values[i] = Read(watched[i], nb); }
                catch (Exception) { values[i] = null; }
            }
            s_last[nb] = values;
        }

        /// <summary>
        /// OnChanged callbacks fire only for values that differ from the last Snapshot, read
        /// through the property getters and compared element by element for collections. For array
        /// properties and properties without a setter, the Changed&lt;T&gt; passed to the callback
        /// gets no loader, so LoadOld and LoadNew do nothing, whereas Fusion's Changed&lt;T&gt; can
        /// load the old or new state of any networked property. The loop stops early once the
        /// behaviour has been destroyed by a callback.
        /// </summary>
        internal static void Detect(NetworkBehaviour nb)
        {
            if (!s_last.TryGetValue(nb, out var last)) return;
            var watched = Info(nb.GetType()).Watched;
            for (int i = 0; i < watched.Count; i++)
            {
                var w = watched[i];
                object now;
                try { now = Read(w, nb); }
                catch (Exception) { continue; }
                if (Same(last[i], now)) continue;
                var old = last[i];
                last[i] = now;
                var rawNew = w.Property.GetValue(nb);
                Action<bool> load = w.Property.CanWrite && old is not object[]
                    ? useOld => w.Property.SetValue(nb, useOld ? old : rawNew)
                    : null;
                try { w.Callback.Invoke(null, new[] { w.ChangedCtor.Invoke(new object[] { nb, load }) }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                if (!nb) return;
            }
        }
    }
}
