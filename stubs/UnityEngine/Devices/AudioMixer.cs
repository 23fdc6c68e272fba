// Stand-in for Unity's AudioMixer and AudioMixerGroup (UnityEngine.Audio): exposed parameters and named groups, loaded from Resources JSON.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();

        internal AudioMixer() { }

        /// <summary>Sets an exposed parameter; false when no parameter has that name.</summary>
        public bool SetFloat(string name, float value)
        {
            if (name == null || !_parameters.ContainsKey(name)) return false;
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && _parameters.TryGetValue(name, out value)) return true;
            value = 0f;
            return false;
        }

        /// <summary>Groups whose name contains subPath (Unity matches the group path).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var result = new List<AudioMixerGroup>();
            foreach (var g in _groups)
                if (string.IsNullOrEmpty(subPath) || g.name.Contains(subPath, StringComparison.Ordinal)) result.Add(g);
            return result.ToArray();
        }

        /// <summary>{"exposedParameters":{"MasterVolume":0,..},"groups":["Master",..]}</summary>
        internal static AudioMixer FromJson(JsonElement root)
        {
            var mixer = new AudioMixer();
            if (root.TryGetProperty("exposedParameters", out var ps) && ps.ValueKind == JsonValueKind.Object)
                foreach (var p in ps.EnumerateObject())
                    mixer._parameters[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetSingle() : 0f;
            if (root.TryGetProperty("groups", out var gs) && gs.ValueKind == JsonValueKind.Array)
                foreach (var g in gs.EnumerateArray())
                    if (g.ValueKind == JsonValueKind.String)
                        mixer._groups.Add(new AudioMixerGroup { name = g.GetString() });
            return mixer;
        }
    }

    public class AudioMixerGroup : Object
    {
        /// <summary>
        /// Groups in this stub carry only a name and have no audioMixer back-reference, which
        /// Unity's AudioMixerGroup provides.
        /// </summary>
        internal AudioMixerGroup() { }
    }
}
