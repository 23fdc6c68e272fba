// Stand-in for Unity's Material, Shader and MaterialPropertyBlock (UnityEngine): named shader properties as plain state.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        static readonly List<string> _names = new List<string>();
        static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();

        // Declared properties with their default values (Color, float or null for textures).
        internal readonly Dictionary<string, object> declared = new Dictionary<string, object>();

        Shader(string shaderName)
        {
            name = shaderName;
            // Properties are fixed per shader name here rather than read from shader source: these
            // two names each get their own set, and any other name gets _Color and _MainTex;
            // HasProperty and the getters' defaults rest on this table.
            if (shaderName == "HDRP/Unlit")
            {
                declared["_UnlitColor"] = Color.white;
                declared["_UnlitColorMap"] = null;
                declared["_Color"] = Color.white;
            }
            else if (shaderName == "HDRP/Lit")
            {
                declared["_BaseColor"] = Color.white;
                declared["_BaseColorMap"] = null;
                declared["_Color"] = Color.white;
            }
            else
            {
                declared["_Color"] = Color.white;
                declared["_MainTex"] = null;
            }
        }

        // Every non-empty name is "available"; the same Shader is returned for the same name.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!_found.TryGetValue(name, out Shader s) || s == null)
            {
                s = new Shader(name);
                _found[name] = s;
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            name ??= "";
            if (!_ids.TryGetValue(name, out int id))
            {
                id = _names.Count + 1;
                _names.Add(name);
                _ids[name] = id;
            }
            return id;
        }

        internal static string IdToName(int id) => id >= 1 && id <= _names.Count ? _names[id - 1] : "";

        internal static void ResetFound() => _found.Clear();
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        // Copies shader, name and all set properties.
        public Material(Material source)
        {
            if (source != null)
            {
                shader = source.shader;
                name = source.name;
                foreach (var kv in source._props) _props[kv.Key] = kv.Value;
            }
            else name = "";
        }

        /// <summary>
        /// Unity checks only the shader's properties, but here any name already set through
        /// SetFloat, SetColor or SetTexture also counts, even if the shader does not declare it.
        /// </summary>
        public bool HasProperty(string name)
            => name != null && (_props.ContainsKey(name) || (shader != null && shader.declared.ContainsKey(name)));
        public bool HasProperty(int nameID) => HasProperty(Shader.IdToName(nameID));

        public void SetFloat(string name, float value) => _props[name] = value;
        public float GetFloat(string name) => Get(name) is float f ? f : 0f;

        public void SetColor(string name, Color value) => _props[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
        public Color GetColor(string name) => Get(name) is Color c ? c : default;

        public void SetTexture(string name, Texture value) => _props[name] = value;
        public Texture GetTexture(string name) => Get(name) as Texture;

        // A set value, else the shader's declared default, else null.
        object Get(string name)
        {
            if (name == null) return null;
            if (_props.TryGetValue(name, out object v)) return v;
            if (shader != null && shader.declared.TryGetValue(name, out object d)) return d;
            return null;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Clear() => _values.Clear();

        public void SetColor(string name, Color value) => _values[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
        public Color GetColor(string name) => _values.TryGetValue(name, out object v) && v is Color c ? c : default;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            if (ReferenceEquals(other, this)) return;
            _values.Clear();
            foreach (var kv in other._values) _values[kv.Key] = kv.Value;
        }
    }
}
