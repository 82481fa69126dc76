// Stand-in for Easy Save 3 (Moodkie): the reference manager that gives engine objects long ids.
// Part of a small working replacement, not the real library.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace ES3Internal
{
    // The real manager keeps ids baked into the scene. Here an object's id is made the first time it is
    // asked for, from its place in the hierarchy (names from the root, then the component's type), so the
    // same scene object gets the same id in every run; a clash with another live object takes the next id.
    public class ES3ReferenceMgrBase
    {
        static ES3ReferenceMgrBase current;
        public static ES3ReferenceMgrBase Current
        {
            get { lock (typeof(ES3ReferenceMgrBase)) return current ??= new ES3ReferenceMgrBase(); }
        }

        readonly ConditionalWeakTable<Object, object> ids = new ConditionalWeakTable<Object, object>();
        readonly Dictionary<long, System.WeakReference<Object>> objects = new Dictionary<long, System.WeakReference<Object>>();

        public long Get(Object obj)
        {
            if (obj is null) return -1;
            lock (objects)
            {
                if (ids.TryGetValue(obj, out var known)) return (long)known;
                long id = Hash(PathOf(obj));
                while (objects.TryGetValue(id, out var w) && w.TryGetTarget(out var other) && other != null && !ReferenceEquals(other, obj))
                    id = id == long.MaxValue ? 1 : id + 1;
                objects[id] = new System.WeakReference<Object>(obj);
                ids.Add(obj, id);
                return id;
            }
        }

        // The object with this id, or null if none (or it was destroyed). Scene transforms not asked
        // for yet are looked up too.
        public Object Get(long id, bool suppressWarnings = false)
        {
            var found = Find(id);
            if (found == null)
            {
                foreach (var t in Object.FindObjectsOfType<Transform>(true)) Get(t);
                found = Find(id);
            }
            if (found == null && !suppressWarnings) Debug.LogWarning("Reference for " + id + " could not be found.");
            return found;
        }

        Object Find(long id)
        {
            lock (objects)
                return objects.TryGetValue(id, out var w) && w.TryGetTarget(out var o) && o != null ? o : null;
        }

        static string PathOf(Object obj)
        {
            Transform t = obj is Component c ? c.transform : obj is GameObject g ? g.transform : null;
            if (t is null) return obj.GetType().FullName + ":" + obj.name;
            var sb = new StringBuilder();
            for (; t != null; t = t.parent) sb.Insert(0, "/" + t.name);
            return sb.Append('|').Append(obj is GameObject ? "GameObject" : obj.GetType().FullName).ToString();
        }

        static long Hash(string s)
        {
            ulong h = 14695981039346656037;
            foreach (char ch in s) { h ^= ch; h *= 1099511628211; }
            long id = (long)(h & long.MaxValue);
            return id == 0 ? 1 : id;
        }
    }
}
