// Stand-in for Easy Save 3 (Moodkie): how values become JSON (member rules, Unity values, references,
// the project's own ES3Types). Part of a small working replacement, not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ES3Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

internal sealed class ES3Json
{
    public const string RefKey = "_ES3Ref";
    static readonly ES3Json[] byMode = new ES3Json[3];

    public readonly ES3.ReferenceMode mode;
    public readonly JsonSerializer serializer;
    readonly BoxConverter box;

    public static ES3Json For(ES3.ReferenceMode mode)
    {
        lock (byMode) return byMode[(int)mode] ??= new ES3Json(mode);
    }

    ES3Json(ES3.ReferenceMode mode)
    {
        this.mode = mode;
        serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new Resolver(box = new BoxConverter(this)),
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new CustomTypeConverter(this), new UnityObjectConverter(this), new UnityValueConverter() },
        });
    }

    public JToken ToToken(object value, Type declared)
    {
        if (value == null) return JValue.CreateNull();
        var w = new JTokenWriter();
        if (declared == typeof(object)) box.WriteJson(w, value, serializer);
        else serializer.Serialize(w, value, declared);
        return w.Token;
    }

    // Reads a value of the given type; with an existing object, fills it instead of making a new one.
    public object FromToken(JToken token, Type type, object existing)
    {
        if (existing == null)
        {
            if (type == typeof(object)) return box.ReadJson(token.CreateReader(), type, null, serializer);
            return token.ToObject(type, serializer);
        }
        var custom = ES3TypeMgr.GetCustom(existing.GetType());
        if (custom != null) return custom.Read(token, existing, this);
        if (existing is UnityEngine.Object uo) return UnityObjectConverter.Read(this, token, uo.GetType(), uo);
        using (var r = token.CreateReader()) serializer.Populate(r, existing);
        return existing;
    }

    public static string TypeName(Type t) => t.FullName + ", " + t.Assembly.GetName().Name;

    public static Type ResolveType(string name) =>
        Type.GetType(name, false) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name.Split(',')[0])).FirstOrDefault(t => t != null)
        ?? throw new JsonSerializationException("Unknown type " + name);

    public static object Create(Type t)
    {
        if (typeof(UnityEngine.ScriptableObject).IsAssignableFrom(t)) return UnityEngine.ScriptableObject.CreateInstance(t);
        var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
    }

    // Saved members: public fields, [SerializeField] fields and public auto-properties with a setter,
    // plus [ES3Serializable] ones, minus [NonSerialized] (unless [ES3Serializable]) and [ES3NonSerializable].
    // Members of the engine's own classes are left out.
    sealed class Resolver : DefaultContractResolver
    {
        static readonly Assembly engine = typeof(ES3Json).Assembly;
        readonly BoxConverter box;
        public Resolver(BoxConverter box) { this.box = box; }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var list = new List<MemberInfo>();
            var names = new HashSet<string>();
            bool unityObject = typeof(UnityEngine.Object).IsAssignableFrom(objectType);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
            {
                if (unityObject && t.Assembly == engine) break;
                foreach (var f in t.GetFields(flags))
                    if (Saved(f, f.FieldType, f.IsPublic && !f.IsInitOnly) && names.Add(f.Name)) list.Add(f);
                foreach (var p in t.GetProperties(flags))
                {
                    if (p.GetIndexParameters().Length > 0 || p.GetMethod == null || p.SetMethod == null) continue;
                    bool auto = p.GetMethod.IsPublic && p.SetMethod.IsPublic && t.GetField("<" + p.Name + ">k__BackingField", flags) != null;
                    if (Saved(p, p.PropertyType, auto) && names.Add(p.Name)) list.Add(p);
                }
            }
            return list;
        }

        static bool Saved(MemberInfo m, Type type, bool byDefault)
        {
            if (m is FieldInfo f && (f.IsStatic || f.IsLiteral)) return false;
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsPointer || m.IsDefined(typeof(ES3NonSerializable), true)) return false;
            if (m.IsDefined(typeof(ES3Serializable), true)) return true;
            if (m.IsDefined(typeof(NonSerializedAttribute), true)) return false;
            return byDefault || m.IsDefined(typeof(UnityEngine.SerializeField), true);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.Ignored = false;
            p.Readable = true;
            p.Writable = member is FieldInfo || ((PropertyInfo)member).SetMethod != null;
            if (p.PropertyType == typeof(object)) p.Converter = box;
            return p;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var c = base.CreateObjectContract(objectType);
            if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface) c.DefaultCreator = () => Create(objectType);
            return c;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            var c = base.CreateContract(objectType);
            if (c is JsonArrayContract a && a.CollectionItemType == typeof(object)) a.ItemConverter = box;
            if (c is JsonDictionaryContract d && d.DictionaryValueType == typeof(object)) d.ItemConverter = box;
            return c;
        }
    }

    // A value held in an `object` member keeps its type: {"__type": name, "value": ...}.
    // The value is written by a fresh serializer call: the calling one already holds it as "being
    // written" and would skip it as a loop. Engine objects go to their converter (id or members).
    sealed class BoxConverter : JsonConverter
    {
        readonly ES3Json json;
        public BoxConverter(ES3Json json) { this.json = json; }
        public override bool CanConvert(Type objectType) => objectType == typeof(object);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer s)
        {
            if (value == null) { writer.WriteNull(); return; }
            writer.WriteStartObject();
            writer.WritePropertyName("__type");
            writer.WriteValue(TypeName(value.GetType()));
            writer.WritePropertyName("value");
            if (value is UnityEngine.Object) new UnityObjectConverter(json).WriteJson(writer, value, s);
            else json.ToToken(value, value.GetType()).WriteTo(writer);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer s)
        {
            var t = JToken.ReadFrom(reader);
            if (t.Type == JTokenType.Null) return null;
            if (t is JObject o && o["__type"] is JValue n && o.ContainsKey("value")) return o["value"].ToObject(ResolveType((string)n), s);
            return t.ToObject<object>(s);
        }
    }

    // Values of a type that has its own ES3Type (the project's ES3UserType_* classes).
    sealed class CustomTypeConverter : JsonConverter
    {
        readonly ES3Json json;
        public CustomTypeConverter(ES3Json json) { this.json = json; }
        public override bool CanConvert(Type objectType) => ES3TypeMgr.GetCustom(objectType) != null;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer s) =>
            ES3TypeMgr.GetCustom(value.GetType()).Write(value, json).WriteTo(writer);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer s)
        {
            var t = JToken.ReadFrom(reader);
            return t.Type == JTokenType.Null ? null : ES3TypeMgr.GetCustom(objectType).Read(t, existingValue, json);
        }
    }

    // Engine objects: a reference id ("_ES3Ref", see ES3ReferenceMgrBase) and/or their members.
    // ByRef writes only the id, ByValue only the members, ByRefAndValue both for the value being saved
    // and the id for objects inside it. Objects met while writing one by value are written by id.
    sealed class UnityObjectConverter : JsonConverter
    {
        [ThreadStatic] static int byValueDepth;
        readonly ES3Json json;
        public UnityObjectConverter(ES3Json json) { this.json = json; }
        public override bool CanConvert(Type objectType) => typeof(UnityEngine.Object).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer s)
        {
            var obj = (UnityEngine.Object)value;
            bool byValue = byValueDepth == 0 && (json.mode == ES3.ReferenceMode.ByValue
                || json.mode == ES3.ReferenceMode.ByRefAndValue && writer.Path == "");
            writer.WriteStartObject();
            if (json.mode != ES3.ReferenceMode.ByValue || !byValue)
            {
                writer.WritePropertyName(RefKey);
                writer.WriteValue(ES3ReferenceMgrBase.Current.Get(obj).ToString());
            }
            if (byValue)
            {
                byValueDepth++;
                try
                {
                    foreach (var p in Members(s, obj.GetType()))
                    {
                        writer.WritePropertyName(p.PropertyName);
                        object v = p.ValueProvider.GetValue(obj);
                        if (p.Converter != null) p.Converter.WriteJson(writer, v, s);
                        else s.Serialize(writer, v, p.PropertyType);
                    }
                }
                finally { byValueDepth--; }
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer s) =>
            Read(json, JToken.ReadFrom(reader), objectType, existingValue as UnityEngine.Object);

        // Fills the existing object, else the referenced one, else (for assets) a new one.
        public static object Read(ES3Json json, JToken token, Type type, UnityEngine.Object existing)
        {
            if (!(token is JObject o)) return null;
            object target = existing;
            if (target is null && o[RefKey] is JValue id && long.TryParse(id.ToString(), out long ref_))
                target = ES3ReferenceMgrBase.Current.Get(ref_, true);
            bool hasValue = o.Properties().Any(p => p.Name != RefKey);
            if (target is null && hasValue && !typeof(UnityEngine.Component).IsAssignableFrom(type) && !typeof(UnityEngine.GameObject).IsAssignableFrom(type) && !type.IsAbstract)
                target = Create(type);
            if (target is null) return null;
            foreach (var p in Members(json.serializer, target.GetType()))
            {
                if (!o.TryGetValue(p.PropertyName, out var t)) continue;
                object v;
                if (p.Converter != null) using (var r = t.CreateReader()) { r.Read(); v = p.Converter.ReadJson(r, p.PropertyType, null, json.serializer); }
                else v = t.ToObject(p.PropertyType, json.serializer);
                p.ValueProvider.SetValue(target, v);
            }
            return target;
        }

        static IEnumerable<JsonProperty> Members(JsonSerializer s, Type t) =>
            s.ContractResolver.ResolveContract(t) is JsonObjectContract c ? c.Properties.Where(p => p.Readable && p.Writable) : Enumerable.Empty<JsonProperty>();
    }

    // Unity's maths values as their plain components, e.g. {"x":1,"y":2,"z":3}.
    sealed class UnityValueConverter : JsonConverter
    {
        /// <summary>
        /// Only these Unity value types get the compact form in this stub, and a name that this
        /// assembly does not define is dropped by the Where below. Easy Save has built-in types for
        /// many more, such as Matrix4x4, AnimationCurve and Gradient.
        /// </summary>
        static readonly Dictionary<Type, MemberInfo[]> known = new (string type, string[] members)[]
        {
            ("Vector2", new[] { "x", "y" }), ("Vector3", new[] { "x", "y", "z" }), ("Vector4", new[] { "x", "y", "z", "w" }),
            ("Quaternion", new[] { "x", "y", "z", "w" }), ("Color", new[] { "r", "g", "b", "a" }), ("Color32", new[] { "r", "g", "b", "a" }),
            ("Rect", new[] { "x", "y", "width", "height" }), ("Vector2Int", new[] { "x", "y" }), ("Vector3Int", new[] { "x", "y", "z" }),
            ("Bounds", new[] { "center", "size" }),
        }
        .Select(k => (t: typeof(ES3Json).Assembly.GetType("UnityEngine." + k.type), k.members))
        .Where(k => k.t != null)
        .ToDictionary(k => k.t, k => k.members.Select(m => (MemberInfo)k.t.GetField(m) ?? k.t.GetProperty(m)).Where(m => m != null).ToArray());

        public override bool CanConvert(Type objectType) => known.ContainsKey(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer s)
        {
            writer.WriteStartObject();
            foreach (var m in known[value.GetType()])
            {
                writer.WritePropertyName(m.Name);
                object v = m is FieldInfo f ? f.GetValue(value) : ((PropertyInfo)m).GetValue(value);
                s.Serialize(writer, v);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer s)
        {
            var o = JToken.ReadFrom(reader) as JObject;
            object boxed = Activator.CreateInstance(objectType);
            if (o == null) return boxed;
            foreach (var m in known[objectType])
            {
                if (!o.TryGetValue(m.Name, out var t)) continue;
                if (m is FieldInfo f) f.SetValue(boxed, t.ToObject(f.FieldType, s));
                else ((PropertyInfo)m).SetValue(boxed, t.ToObject(((PropertyInfo)m).PropertyType, s));
            }
            return boxed;
        }
    }
}
