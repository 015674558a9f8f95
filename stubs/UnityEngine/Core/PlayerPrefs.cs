// Stand-in for UnityEngine.PlayerPrefs: ints, floats and strings kept in PlayerPrefs.json under
// Application.persistentDataPath (written on every change; read when first needed after a Reset).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public partial class PlayerPrefsException : Exception { public PlayerPrefsException(string error) : base(error) { } }

    public partial class PlayerPrefs
    {
        /// <summary>
        /// A key lives in at most one of the three dictionaries, because Set removes it from all of
        /// them first, so reading it as another type gives the default, as in Unity.
        /// PlayerPrefsException is never thrown by this code, while Unity throws it when saving
        /// would exceed the allotted storage space.
        /// </summary>
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }
        static Store s_Store;
        static string s_Path;
        static readonly object s_Lock = new object();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Get()
        {
            if (s_Store != null && s_Path == FilePath) return s_Store;
            s_Path = FilePath;
            s_Store = File.Exists(s_Path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(s_Path)) ?? new Store() : new Store();
            return s_Store;
        }
        static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
            File.WriteAllText(s_Path, JsonConvert.SerializeObject(s_Store, Formatting.Indented));
        }
        static void Set<T>(Func<Store, Dictionary<string, T>> dict, string key, T value)
        {
            lock (s_Lock)
            {
                var s = Get();
                s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key);
                dict(s)[key] = value;
                Write();
            }
        }
        static T Read<T>(Func<Store, Dictionary<string, T>> dict, string key, T defaultValue)
        {
            lock (s_Lock) { T v; return dict(Get()).TryGetValue(key, out v) ? v : defaultValue; }
        }

        public static void SetInt(string key, int value) { Set(s => s.ints, key, value); }
        public static void SetFloat(string key, float value) { Set(s => s.floats, key, value); }
        public static void SetString(string key, string value) { Set(s => s.strings, key, value ?? ""); }
        public static int GetInt(string key) { return Read(s => s.ints, key, 0); }
        public static int GetInt(string key, int defaultValue) { return Read(s => s.ints, key, defaultValue); }
        public static float GetFloat(string key) { return Read(s => s.floats, key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Read(s => s.floats, key, defaultValue); }
        public static string GetString(string key) { return Read(s => s.strings, key, ""); }
        public static string GetString(string key, string defaultValue) { return Read(s => s.strings, key, defaultValue); }
        public static bool HasKey(string key)
        {
            lock (s_Lock) { var s = Get(); return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); }
        }
        public static void DeleteKey(string key)
        {
            lock (s_Lock) { var s = Get(); s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); Write(); }
        }
        public static void DeleteAll()
        {
            lock (s_Lock) { Get(); s_Store = new Store(); Write(); }
        }
        public static void Save() { lock (s_Lock) { Get(); Write(); } }

        /// <summary>Forgets the cache (the file stays); called by PlayerLoop.Reset.</summary>
        internal static void Clear() { lock (s_Lock) { s_Store = null; s_Path = null; } }
    }
}
