// Stand-in for Easy Save 3 (Moodkie): the static ES3 API and ES3Settings. A small working replacement
// (keys in JSON files through Newtonsoft.Json, plus an in-memory file cache), not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ES3Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class ES3
{
    /// <summary>
    /// Only File and Cache exist here. Easy Save also offers PlayerPrefs, InternalMS and Resources
    /// locations, so code that names those does not compile against this stub.
    /// </summary>
    public enum Location { File, Cache }
    public enum ReferenceMode { ByRef, ByValue, ByRefAndValue }

    static readonly object gate = new object();
    static readonly Dictionary<string, JObject> cache = new Dictionary<string, JObject>();

    // Finds the project's own ES3 types now (otherwise done on first use); files are read on demand.
    public static void Init() => ES3TypeMgr.GetOrCreateES3Type(typeof(int));

    public static void Save<T>(string key, T value, string filePath) => Save(key, value, new ES3Settings(filePath));
    public static void Save<T>(string key, T value, ES3Settings settings)
    {
        var entry = new JObject
        {
            ["__type"] = ES3Json.TypeName(value?.GetType() ?? typeof(T)),
            ["value"] = ES3Json.For(settings.referenceMode).ToToken(value, typeof(T)),
        };
        lock (gate)
        {
            var file = Open(settings, true);
            file[key] = entry;
            if (settings.location == Location.File) WriteFile(settings.FullPath, file);
        }
    }

    public static T Load<T>(string key, string filePath) => Load<T>(key, new ES3Settings(filePath));
    public static T Load<T>(string key, ES3Settings settings) =>
        (T)ES3Json.For(settings.referenceMode).FromToken(Find(key, settings), typeof(T), null);
    public static T Load<T>(string key, string filePath, T defaultValue) => Load(key, defaultValue, new ES3Settings(filePath));
    public static T Load<T>(string key, T defaultValue, ES3Settings settings) =>
        KeyExists(key, settings) ? Load<T>(key, settings) : defaultValue;

    public static void LoadInto<T>(string key, string filePath, T obj) => LoadInto(key, obj, new ES3Settings(filePath));
    public static void LoadInto<T>(string key, T obj, ES3Settings settings)
    {
        if (obj == null || typeof(T).IsValueType) throw new ArgumentException("LoadInto needs an existing object of a reference type.");
        ES3Json.For(settings.referenceMode).FromToken(Find(key, settings), obj.GetType(), obj);
    }

    public static bool KeyExists(string key, string filePath) => KeyExists(key, new ES3Settings(filePath));
    public static bool KeyExists(string key, ES3Settings settings)
    {
        lock (gate) return Open(settings, false)?.ContainsKey(key) == true;
    }

    public static bool FileExists(string filePath) => Exists(new ES3Settings(filePath));
    public static bool FileExists(string filePath, ES3Settings settings) => Exists(With(filePath, settings));
    static bool Exists(ES3Settings settings)
    {
        lock (gate)
            return settings.location == Location.Cache ? cache.ContainsKey(settings.FullPath) : File.Exists(settings.FullPath);
    }

    public static bool DirectoryExists(string directoryPath, ES3Settings settings = null) =>
        Directory.Exists(With(directoryPath, settings).FullPath);

    // Names of the sub-folders only, as ES3 returns them.
    public static string[] GetDirectories(string directoryPath, ES3Settings settings = null) =>
        Directory.GetDirectories(With(directoryPath, settings).FullPath).Select(Path.GetFileName).ToArray();

    public static void DeleteDirectory(string directoryPath, ES3Settings settings = null)
    {
        string full = With(directoryPath, settings).FullPath;
        lock (gate)
        {
            string prefix = Path.TrimEndingDirectorySeparator(full) + Path.DirectorySeparatorChar;
            foreach (var k in cache.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList()) cache.Remove(k);
            if (Directory.Exists(full)) Directory.Delete(full, true);
        }
    }

    public static void CacheFile(string filePath)
    {
        string full = new ES3Settings(filePath).FullPath;
        lock (gate) cache[full] = ReadFile(full) ?? throw new FileNotFoundException("File \"" + full + "\" could not be found.", full);
    }

    public static void StoreCachedFile(string filePath)
    {
        string full = new ES3Settings(filePath).FullPath;
        lock (gate)
        {
            if (!cache.TryGetValue(full, out var file))
                throw new FileNotFoundException("File \"" + full + "\" is not in the cache.", full);
            WriteFile(full, file);
        }
    }

    static ES3Settings With(string path, ES3Settings settings)
    {
        var s = settings == null ? new ES3Settings(path) : settings.Clone();
        s.path = path;
        return s;
    }

    static JToken Find(string key, ES3Settings settings)
    {
        lock (gate)
        {
            var file = Open(settings, false) ?? throw new FileNotFoundException("File \"" + settings.FullPath + "\" could not be found.", settings.FullPath);
            if (!file.TryGetValue(key, out var entry))
                throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + settings.FullPath + "\"");
            return entry is JObject o && o.ContainsKey("value") ? o["value"] : entry;
        }
    }

    // The file's keys: for Location.Cache the in-memory copy (read from disk the first time if the file exists).
    static JObject Open(ES3Settings settings, bool create)
    {
        string full = settings.FullPath;
        if (settings.location == Location.Cache)
        {
            if (cache.TryGetValue(full, out var c)) return c;
            c = ReadFile(full);
            if (c == null && !create) return null;
            return cache[full] = c ?? new JObject();
        }
        return ReadFile(full) ?? (create ? new JObject() : null);
    }

    static JObject ReadFile(string full)
    {
        if (!File.Exists(full)) return null;
        string text = File.ReadAllText(full);
        return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
    }

    static void WriteFile(string full, JObject file)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        string tmp = full + ".tmp";
        File.WriteAllText(tmp, file.ToString(Formatting.Indented));
        File.Move(tmp, full, true);
        // Each file write logs its path, relative to persistentDataPath, in this stub. Easy Save
        // itself logs nothing on a save.
        UnityEngine.Debug.Log("ES3: saved " + Path.GetRelativePath(UnityEngine.Application.persistentDataPath, full));
    }
}

/// <summary>
/// Carries only the path, location and reference mode. Easy Save's ES3Settings also holds
/// encryption, compression, format and directory options. None of these exist here, so every file
/// this stub writes is plain indented JSON.
/// </summary>
public class ES3Settings
{
    public string path = "SaveFile.es3";
    public ES3.Location location = ES3.Location.File;
    public ES3.ReferenceMode referenceMode = ES3.ReferenceMode.ByRefAndValue;

    public ES3Settings(string path, params Enum[] enums)
    {
        if (path != null) this.path = path;
        foreach (var e in enums)
        {
            if (e is ES3.Location l) location = l;
            else if (e is ES3.ReferenceMode r) referenceMode = r;
        }
    }

    // A relative path is under Application.persistentDataPath; an absolute one is used as is.
    internal string FullPath => Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(UnityEngine.Application.persistentDataPath, path));

    internal ES3Settings Clone() => (ES3Settings)MemberwiseClone();
}
