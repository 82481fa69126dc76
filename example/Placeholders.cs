using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

// What the editor's scene and prefab files would hold: the serialized fields that a scene wires up get blank
// placeholders: UI widgets and screens, the widgets of a screen, and the component classes named by the caller,
// as child objects;
// GameObjects, assets, and the [Serializable] values, lists and strings that Unity's deserialization creates.
// Other component fields (an equipped item, a focused object...) stay empty, as in the editor.
public static class Placeholders
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // Objects created while filling an asset holder (such as RM) are prefabs: outside the scene, never active.
    static bool s_assets;
    static string[] s_also;

    public static T Fill<T>(T target, int depth = 3, bool assets = false, params string[] also)
    {
        s_assets = assets;
        s_also = also;
        FillFields(target, depth);
        s_assets = false;
        return target;
    }

    static void FillFields(object target, int depth)
    {
        for (var type = target.GetType(); type != null && type.Assembly != typeof(MonoBehaviour).Assembly; type = type.BaseType)
        {
            foreach (var field in type.GetFields(Fields))
            {
                if (!IsSerialized(field))
                {
                    continue;
                }
                var current = field.GetValue(target);
                if (current != null)
                {
                    if (depth > -8 && current.GetType().IsClass && current.GetType().IsSerializable && !(current is string) && !(current is IEnumerable) && !(current is UnityEngine.Object))
                    {
                        FillFields(current, depth - 1);
                    }
                    continue;
                }
                var value = Create(field.FieldType, field.Name, target as Component, depth);
                if (value != null)
                {
                    field.SetValue(target, value);
                }
            }
        }
    }

    static bool IsSerialized(FieldInfo field)
    {
        if (field.IsInitOnly || field.IsNotSerialized || field.Name.Contains('<'))
        {
            return field.Name.Contains("k__BackingField") && field.IsDefined(typeof(SerializeField));
        }
        return field.IsPublic || field.IsDefined(typeof(SerializeField));
    }

    static object Create(Type type, string name, Component owner, int depth)
    {
        bool named = Array.IndexOf(s_also, type.Name) >= 0;
        if (depth <= -8 || type.IsAbstract || type.IsInterface || !named && IsSingleton(type))
        {
            return null;
        }
        if (depth <= 0 && (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)))
        {
            return null;
        }
        if (type == typeof(GameObject) || type == typeof(Transform))
        {
            var go = IsPrefab(name) ? EngineHost.CreatePrefab(name) : Child(owner, name);
            return type == typeof(Transform) ? go.transform : go;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            if (!s_assets && (owner == null || !named && !IsUi(type) && !IsUi(owner.GetType())))
            {
                return null;
            }
            // A screen's own widgets live in the scene; the other objects it holds are prefabs it instantiates.
            var go = IsPrefab(name) || !named && !IsUi(type) ? EngineHost.CreatePrefab(name) : Child(owner, name);
            var component = go.GetComponent(type) ?? go.AddComponent(type);
            if (component is UnityEngine.UI.Slider slider)
            {
                // The scene gives each slider its range; a placeholder takes any value.
                slider.minValue = float.MinValue;
                slider.maxValue = float.MaxValue;
            }
            FillFields(component, depth - 1);
            return component;
        }
        if (typeof(ScriptableObject).IsAssignableFrom(type))
        {
            var asset = ScriptableObject.CreateInstance(type);
            asset.name = name;
            FillFields(asset, depth - 1);
            return asset;
        }
        if (typeof(UnityEngine.Object).IsAssignableFrom(type) && type.Assembly == typeof(MonoBehaviour).Assembly && type.GetConstructor(Type.EmptyTypes) != null)
        {
            // Art, sound and mixer assets: blank placeholders.
            var asset = (UnityEngine.Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }
        return null;
    }

    static bool IsUi(Type type)
    {
        return type.Namespace == "UnityEngine.UI" || type.Namespace == "TMPro" || type == typeof(Canvas) || type.Name.StartsWith("UI");
    }

    static GameObject Child(Component owner, string name)
    {
        var go = new GameObject(name);
        if (owner != null)
        {
            go.transform.SetParent(owner.transform, false);
        }
        return go;
    }

    static bool IsPrefab(string name)
    {
        return s_assets || name.StartsWith("pf", StringComparison.OrdinalIgnoreCase) || name.Contains("prefab", StringComparison.OrdinalIgnoreCase);
    }

    // The game's singletons (X.code, X.Instance) are the scene's own root objects, never placeholders.
    static bool IsSingleton(Type type)
    {
        foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (f.FieldType == type)
            {
                return true;
            }
        }
        for (var t = type.BaseType; t != null; t = t.BaseType)
        {
            if (t.IsGenericType && t.Name.StartsWith("StaticInstance"))
            {
                return true;
            }
        }
        return false;
    }
}
