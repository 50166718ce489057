// Stand-in for Unity's PlayerPrefs (UnityEngine): key/value pairs kept in PlayerPrefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, JsonElement> Load() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
        static void Set(string key, object value)
        {
            var prefs = Load();
            prefs[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Load().TryGetValue(key, out var v) && v.TryGetInt32(out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Load().TryGetValue(key, out var v) && v.TryGetSingle(out var f) ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Load().TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static bool HasKey(string key) => Load().ContainsKey(key);
        public static void DeleteKey(string key)
        {
            var prefs = Load();
            if (prefs.Remove(key)) File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }
        public static void DeleteAll() => File.Delete(FilePath);
        /// <summary>
        /// Empty because each Set already rewrites the file; Unity keeps changes in memory until
        /// Save or application quit.
        /// </summary>
        public static void Save() { }
    }
}
