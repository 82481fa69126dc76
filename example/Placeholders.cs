using System;
using System.Collections;
using System.Linq;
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
    static readonly System.Collections.Generic.Dictionary<(Type, string), ScriptableObject> s_sharedAssets = new();

    public static void Reset() => s_sharedAssets.Clear();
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
                if (current is Array { Length: 0 } && IsArt(field.FieldType.GetElementType()))
                {
                    // A list of sounds or pictures picked from at random: one blank one.
                    var one = Array.CreateInstance(field.FieldType.GetElementType(), 1);
                    one.SetValue(Create(field.FieldType.GetElementType(), field.Name, target as Component, depth), 0);
                    field.SetValue(target, one);
                    continue;
                }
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
        if (type.IsAbstract && typeof(Component).IsAssignableFrom(type))
        {
            // A field typed by a base class holds one of its kinds: the one the field names, else the basic one.
            var kinds = type.Assembly.GetTypes().Where(t => type.IsAssignableFrom(t) && !t.IsAbstract).ToList();
            type = kinds.FirstOrDefault(t => name.Contains(t.Name.Replace("Indicator", ""), StringComparison.OrdinalIgnoreCase))
                ?? kinds.FirstOrDefault(t => t.Name.EndsWith("Basic")) ?? type;
        }
        bool named = Array.IndexOf(s_also, type.Name) >= 0;
        if (depth <= -8 || type.IsAbstract || type.IsInterface || !named && typeof(Component).IsAssignableFrom(type) && IsSingleton(type))
        {
            return null;
        }
        if (depth <= 0 && (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)))
        {
            return null;
        }
        if (type == typeof(GameObject) || type == typeof(Transform))
        {
            // What a screen holds (a content root, a row prefab it instantiates) is a UI object.
            var ui = owner != null && IsUi(owner.GetType());
            var go = IsPrefab(name) ? Prefab(name, ui) : Child(owner, name, ui);
            return type == typeof(Transform) ? go.transform : go;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            if (!s_assets && !IsPrefab(name) && (owner == null || !named && !IsUi(type) && !IsUi(owner.GetType())))
            {
                return null;
            }
            // A screen's own widgets and engine parts live in the scene; the game's world objects it holds are given
            // to it at run time (left empty); prefabs (pf..., ...Prefab) are assets.
            if (!s_assets && !named && !IsUi(type) && type.Assembly != typeof(MonoBehaviour).Assembly && !IsPrefab(name))
            {
                return null;
            }
            var go = IsPrefab(name) ? Prefab(name, IsUi(type) || owner != null && IsUi(owner.GetType())) : Child(owner, name, IsUi(type));
            var component = go.GetComponent(type) ?? go.AddComponent(type);
            if (component is UnityEngine.UI.Slider slider)
            {
                // The scene gives each slider its range; a placeholder takes any value.
                slider.minValue = float.MinValue;
                slider.maxValue = float.MaxValue;
            }
            // Only the asset holder's own fields are separate prefabs: what a prefab holds is its own children.
            var assets = s_assets;
            s_assets = false;
            foreach (var part in go.GetComponents<MonoBehaviour>())
            {
                FillFields(part, depth - 1);
            }
            s_assets = assets;
            return component;
        }
        if (typeof(ScriptableObject).IsAssignableFrom(type))
        {
            // One asset of each kind, shared by every scene that refers to it: the one the project ships, else a blank one
            // for each field name (a holder's default and current profiles are two assets).
            if (!s_sharedAssets.TryGetValue((type, name), out var asset))
            {
                asset = s_sharedAssets[(type, name)] = Resources.LoadAll("", type).FirstOrDefault(a => a.GetType() == type) as ScriptableObject;
                if (asset == null)
                {
                    asset = s_sharedAssets[(type, name)] = ScriptableObject.CreateInstance(type);
                    asset.name = name;
                }
                FillFields(asset, depth - 1);
            }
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

    // UI widgets and screens: the engine's and TextMeshPro's, the game's UI classes, and the game's components that hold widgets.
    static bool IsUi(Type type)
    {
        if (type.Namespace == "UnityEngine.UI" || type.Namespace == "TMPro" || type == typeof(Canvas) || type == typeof(RectTransform) || type.Name.StartsWith("UI"))
        {
            return true;
        }
        for (var t = type; t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
        {
            foreach (var f in t.GetFields(Fields))
            {
                var held = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
                if (held.Namespace == "UnityEngine.UI" || held.Namespace == "TMPro")
                {
                    return true;
                }
            }
        }
        return false;
    }

    static bool IsArt(Type type)
    {
        return type == typeof(AudioClip) || type == typeof(Sprite) || type == typeof(Material) || type == typeof(Texture2D);
    }

    static GameObject Child(Component owner, string name, bool ui = false)
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (owner != null)
        {
            go.transform.SetParent(owner.transform, false);
        }
        return go;
    }

    static GameObject Prefab(string name, bool ui)
    {
        return ui ? EngineHost.CreatePrefab(name, typeof(RectTransform)) : EngineHost.CreatePrefab(name);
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
