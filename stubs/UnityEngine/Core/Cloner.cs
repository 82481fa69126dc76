// Stand-in for Unity's Instantiate (Unity engine): clones a hierarchy copying serialized state, remapping inner references. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_stubs = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                ScriptableObject.Register(copy);
                return copy;
            }
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // Other objects, such as a Material, throw here, unlike Unity, whose Instantiate can
            // clone any Object.
            if (srcGo == null) throw new ArgumentException("Cannot instantiate " + original.GetType().Name);

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = null;
            Lifecycle.Deferring(() =>
            {
                clone = CloneStructure(srcGo, map);
                clone.name = srcGo.name + "(Clone)";
                foreach (var kv in map.ToArray())
                    if (kv.Key is Component sc) CopyFields(sc, (Component)kv.Value, map);
                var t = clone.transform;
                if (parent != null)
                {
                    if (pos.HasValue || worldStays)
                    {
                        t.SetParent(parent, true);
                    }
                    else
                    {
                        var lp = t.localPosition; var lr = t.localRotation; var ls = t.localScale;
                        t.SetParent(parent, false);
                        t.localPosition = lp; t.localRotation = lr; t.localScale = ls;
                    }
                }
                if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
                if (clone.Live) Lifecycle.HierarchyActiveChanged(clone, true);
            });
            return map[original];
        }

        static GameObject CloneStructure(GameObject src, Dictionary<Object, Object> map)
        {
            var types = src.transform is RectTransform ? new[] { typeof(RectTransform) } : null;
            var go = new GameObject(src.name, false, types) { tag = src.tag, layer = src.layer };
            go.m_activeSelf = false;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            if (src.transform is RectTransform srt) srt.CopyRect((RectTransform)go.transform);
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
                go.AttachComponent(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.m_children)
            {
                if (child.m_go.m_destroyed) continue;
                var cc = CloneStructure(child.m_go, map);
                cc.transform.m_parent = go.transform;
                go.transform.m_children.Add(cc.transform);
            }
            go.m_activeSelf = src.m_activeSelf;
            return go;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && !IsCoreBase(t); t = t.BaseType)
            {
                foreach (var fi in t.GetFields(Flags))
                {
                    if (fi.IsLiteral || fi.IsInitOnly || fi.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (t.Assembly != s_stubs && !fi.IsPublic && fi.GetCustomAttribute<SerializeField>() == null && fi.GetCustomAttribute<SerializeReference>() == null) continue;
                    if (!Copyable(fi.FieldType)) continue;
                    list.Add(fi);
                }
            }
            return s_fields[type] = list.ToArray();
        }
        static bool IsCoreBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        // Unity copies only what it serializes: values, strings, object references, [Serializable] classes and lists/arrays of those.
        static bool Copyable(Type t)
        {
            if (t == typeof(object)) return false;
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Fields of interface or abstract type are left at their default in the clone even
            // when marked [SerializeReference], unlike Unity, which copies such managed
            // references.
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsArray) return false;
            var el = ElementType(t);
            if (el != null) return Copyable(el);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.ContainsGenericParameters;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case string _: return v;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
            }
            var t = v.GetType();
            // Structs are copied as a whole, so a reference held inside one, such as a list, is
            // shared by the original and the clone, unlike Unity, whose serializer copies that
            // data deeply.
            if (t.IsValueType) return v;
            if (depth > 10) return v;
            if (t.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList list && ElementType(t) != null)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in list) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
