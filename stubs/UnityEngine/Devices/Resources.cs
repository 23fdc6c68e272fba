// Stand-in for Unity's Resources (UnityEngine): assets read from the "Resources" folder beside the running assembly.
// Formats: ScriptableObject = path.json (JsonUtility fields, optional "$type" with the class's full name),
// AudioMixer = path.json ({"exposedParameters":{name:dB,..},"groups":[name,..]}), AudioClip = path.wav (PCM RIFF).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Audio;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>();

        /// <summary>The game's Resources folder, copied beside the running assembly.</summary>
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        /// <summary>Returns null (no exception) when no asset of that type is at the path.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path) || systemTypeInstance == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            // Only .wav files become clips here, while Unity's Resources also loads clips imported
            // from other audio formats such as .ogg and .mp3.
            if (systemTypeInstance.IsAssignableFrom(typeof(AudioClip)))
            {
                var clip = Cached(path + ".wav", systemTypeInstance, LoadClip);
                if (clip != null) return clip;
            }
            return Cached(path + ".json", systemTypeInstance, file =>
            {
                try { return LoadJsonAsset(file, systemTypeInstance); }
                catch (Exception e) when (e is JsonException || e is ArgumentException)
                {
                    Debug.LogWarning("[Resources] Unreadable asset " + file + ": " + e.Message);
                    return null;
                }
            });
        }

        static Object Cached(string relativeFile, Type type, Func<string, Object> load)
        {
            if (!Cache.TryGetValue(relativeFile, out var asset) || asset == null)
            {
                string file = Path.Combine(Root, relativeFile);
                if (!File.Exists(file)) return null;
                asset = load(file);
                if (asset == null) return null;
                asset.name = Path.GetFileNameWithoutExtension(file);
                Cache[relativeFile] = asset;
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        static Object LoadJsonAsset(string file, Type requested)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;
            Type type = requested;
            if (root.TryGetProperty("$type", out var t) && t.ValueKind == JsonValueKind.String)
                type = FindType(t.GetString()) ?? requested;

            if (type == typeof(AudioMixer)) return requested.IsAssignableFrom(type) ? AudioMixer.FromJson(root) : null;
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type == typeof(ScriptableObject)) return null;
            if (!requested.IsAssignableFrom(type)) return null;
            var asset = ScriptableObject.CreateInstance(type);
            JsonUtility.Overwrite(root, asset);
            return asset;
        }

        static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(fullName, false);
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>Reads a RIFF/WAVE header: channels, frequency and sample frames.</summary>
        static Object LoadClip(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            // Only the header chunks are read: the sample bytes are counted to get the frame count
            // but are never handed to the clip, whereas a clip Unity loads carries its audio data.
            if (b.Length < 12 || Tag(b, 0) != "RIFF" || Tag(b, 8) != "WAVE") return null;
            int channels = 0, frequency = 0, bits = 0, dataSize = -1;
            for (int pos = 12; pos + 8 <= b.Length;)
            {
                string id = Tag(b, pos);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (size < 0) break;
                if (id == "fmt " && body + 16 <= b.Length)
                {
                    channels = BitConverter.ToInt16(b, body + 2);
                    frequency = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    dataSize = Math.Min(size, b.Length - body);
                    break;
                }
                pos = body + size + (size & 1);
            }
            if (channels <= 0 || frequency <= 0 || bits <= 0 || dataSize < 0) return null;
            int samples = dataSize / (channels * Math.Max(1, bits / 8));
            return new AudioClip(samples, frequency);
        }

        static string Tag(byte[] b, int at) =>
            at + 4 <= b.Length ? System.Text.Encoding.ASCII.GetString(b, at, 4) : "";

        internal static void ClearCache() => Cache.Clear();
    }
}
