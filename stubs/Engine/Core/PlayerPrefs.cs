// Stand-in for the Unity engine's PlayerPrefs (UnityEngine): kept in <persistentDataPath>/PlayerPrefs.json,
// loaded on first use and written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (store != null) return store;
                try { store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null; }
                catch (JsonException) { store = null; }
                return store = store ?? new Store();
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;

        /// <summary>
        /// Each setter and DeleteAll write the file at once in this stub, whereas Unity writes
        /// PlayerPrefs to disk only on Save or when the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value; Save(); }

        public static void DeleteAll() { store = new Store(); Save(); }

        static void Remove(string key)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
        }

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));

        internal static void Reset() => store = null;
    }
}
