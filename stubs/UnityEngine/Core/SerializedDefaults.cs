// Stand-in for Unity's serializer (Unity engine): a new component or asset gets the values Unity's
// deserialization gives its serialized fields: "" for strings, empty lists and arrays, new UnityEvents and
// new [Serializable] objects. Not the real engine.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializedDefaults
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Apply(object target, int depth = 8)
        {
            for (var type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
                foreach (var f in type.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    var value = f.GetValue(target);
                    if (value == null)
                    {
                        value = Create(f.FieldType);
                        if (value == null) continue;
                        f.SetValue(target, value);
                    }
                    if (depth > 0 && IsPlainSerializable(value.GetType())) Apply(value, depth - 1);
                }
        }

        static bool IsPlainSerializable(Type t) =>
            t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
            && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters;

        static object Create(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            // Any List<T> gets an empty list here, even a List<List<T>>, which Unity does not
            // serialize.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) return Activator.CreateInstance(t);
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract) return Activator.CreateInstance(t);
            if (!IsPlainSerializable(t)) return null;
            return t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
