// Stand-in for Unity's PlayerPrefs (kept in a JSON file, written on Save), JsonUtility (handed on to
// Newtonsoft.Json: public and [SerializeField] fields only), Resources (assets the host registered),
// LayerMask, Screen, Cursor, RenderSettings and AudioListener. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        /// <summary>The file; PLAYERPREFS_FILE overrides it.</summary>
        public static readonly string FilePath = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")
                                                 ?? Path.Combine(AppContext.BaseDirectory, "playerprefs.json");
        static Store _store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) : new Store();

        static void Forget(string key)
        {
            _store.ints.Remove(key);
            _store.floats.Remove(key);
            _store.strings.Remove(key);
        }

        public static void SetInt(string key, int value) { Forget(key); _store.ints[key] = value; }
        public static void SetFloat(string key, float value) { Forget(key); _store.floats[key] = value; }
        public static void SetString(string key, string value) { Forget(key); _store.strings[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) => _store.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => _store.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => _store.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => _store.ints.ContainsKey(key) || _store.floats.ContainsKey(key) || _store.strings.ContainsKey(key);
        public static void DeleteKey(string key) => Forget(key);
        public static void DeleteAll() => _store = new Store();
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(_store, Formatting.Indented));
    }

    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var fields = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                     .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, Settings);
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var a) ? a as T : null;

        public static T[] LoadAll<T>(string path) where T : Object
            => assets.Where(p => p.Key.StartsWith(path + "/")).Select(p => p.Value).OfType<T>().ToArray();
    }

    public struct LayerMask
    {
        static readonly string[] BuiltIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only the built-in layer names are known, so a user-defined layer gives -1, where Unity
        /// returns its index from the project's layer settings.
        /// </summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(BuiltIn, layerName);
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values; Unity reports the current screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; } = Color.gray;
        public static Light sun { get; set; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
