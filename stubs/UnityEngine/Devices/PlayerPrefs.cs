// Stand-in for Unity's PlayerPrefs (UnityEngine): values kept in memory, written by Save() to playerprefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal const string FileName = "playerprefs.json";

        // Each value is an int, a float or a string; null until first use, then read from the file.
        static Dictionary<string, object> _cache;

        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        static Dictionary<string, object> Cache => _cache ??= ReadFile();

        public static bool HasKey(string key) => Cache.ContainsKey(key);

        public static void DeleteKey(string key) => Cache.Remove(key);

        public static void SetString(string key, string value) => Cache[key] = value ?? "";

        // A key stored with another type reads as the default, like Unity.
        public static string GetString(string key, string defaultValue = "") =>
            Cache.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        /// <summary>Writes {"ints":{..},"floats":{..},"strings":{..}}.</summary>
        public static void Save()
        {
            var data = Cache;
            var options = new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, options))
            {
                w.WriteStartObject();
                w.WriteStartObject("ints");
                foreach (var kv in data) if (kv.Value is int i) w.WriteNumber(kv.Key, i);
                w.WriteEndObject();
                w.WriteStartObject("floats");
                foreach (var kv in data) if (kv.Value is float f) w.WriteNumber(kv.Key, f);
                w.WriteEndObject();
                w.WriteStartObject("strings");
                foreach (var kv in data) if (kv.Value is string s) w.WriteString(kv.Key, s);
                w.WriteEndObject();
                w.WriteEndObject();
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllBytes(FilePath, stream.ToArray());
        }

        static Dictionary<string, object> ReadFile()
        {
            var data = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path)) return data;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllBytes(path));
                var root = doc.RootElement;
                if (root.TryGetProperty("ints", out var ints))
                    foreach (var p in ints.EnumerateObject()) data[p.Name] = p.Value.GetInt32();
                if (root.TryGetProperty("floats", out var floats))
                    foreach (var p in floats.EnumerateObject()) data[p.Name] = p.Value.GetSingle();
                if (root.TryGetProperty("strings", out var strings))
                    foreach (var p in strings.EnumerateObject()) data[p.Name] = p.Value.GetString() ?? "";
            }
            catch (System.Exception e) when (e is JsonException || e is System.InvalidOperationException || e is System.FormatException)
            {
                Debug.LogWarning("[PlayerPrefs] Unreadable " + path + ": " + e.Message);
            }
            return data;
        }

        internal static void DropCache() => _cache = null;
    }
}
