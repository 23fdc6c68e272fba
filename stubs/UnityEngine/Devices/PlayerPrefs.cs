// Stand-in for Unity's PlayerPrefs (UnityEngine): values kept in memory, written by Save() to playerprefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps string values in a dictionary read from the JSON file on first use; only Save writes
    /// the file, unlike Unity, which also writes preferences on quit, so DropCache discards unsaved
    /// values.
    /// </summary>
    public static class PlayerPrefs
    {
        // Null until first use, then read from the file.
        static Dictionary<string, string> _cache;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, string> Cache => _cache ??= ReadFile();

        public static bool HasKey(string key) => Cache.ContainsKey(key);

        public static void DeleteKey(string key) => Cache.Remove(key);

        public static void SetString(string key, string value) => Cache[key] = value ?? "";

        public static string GetString(string key, string defaultValue = "") =>
            Cache.TryGetValue(key, out var v) ? v : defaultValue;

        /// <summary>Writes the values as one JSON object of strings.</summary>
        public static void Save()
        {
            var options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Cache, options));
        }

        static Dictionary<string, string> ReadFile()
        {
            if (!File.Exists(FilePath)) return new Dictionary<string, string>();
            try { return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>(); }
            catch (JsonException e)
            {
                Debug.LogWarning("[PlayerPrefs] Unreadable " + FilePath + ": " + e.Message);
                return new Dictionary<string, string>();
            }
        }

        internal static void DropCache() => _cache = null;
    }
}
