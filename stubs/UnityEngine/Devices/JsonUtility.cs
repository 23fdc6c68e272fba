// Stand-in for Unity's JsonUtility (UnityEngine): Unity's field rules; Object fields given as a string are loaded with Resources.Load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// This stub has only ToJson and FromJsonOverwrite, whereas Unity also has FromJson&lt;T&gt;
    /// and FromJson(string, Type), which build a new object from JSON.
    /// </summary>
    public static class JsonUtility
    {
        const int MaxDepth = 10; // Unity's serialization depth limit

        /// <summary>
        /// This stub has no prettyPrint overload, whereas Unity's ToJson(object, bool) can indent
        /// its output.
        /// </summary>
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, 0);
            return sb.ToString();
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (json == null) throw new ArgumentNullException(nameof(json));
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON parse error: The document root must be an object.");
                Overwrite(doc.RootElement, objectToOverwrite);
            }
        }

        /// <summary>Overwrites the target's fields present in a parsed JSON object (also used by Resources).</summary>
        internal static void Overwrite(JsonElement json, object target) => ReadInto(json, target, 0);

        // ---------------------------------------------------------------- fields

        /// <summary>Serialized fields in Unity's order: base class first, declaration order.</summary>
        static List<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && !Serialization.IsEngineBase(t); t = t.BaseType) chain.Add(t);
            chain.Reverse();
            var result = new List<FieldInfo>();
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (Serialization.IsSerialized(f) && IsSupported(f.FieldType)) result.Add(f);
                }
            }
            return result;
        }

        static bool IsObjectRef(Type t) => typeof(Object).IsAssignableFrom(t);

        static bool IsPrimitive(Type t) =>
            t == typeof(string) || t.IsEnum || t == typeof(bool) || t == typeof(float) || t == typeof(double) ||
            t == typeof(int) || t == typeof(uint) || t == typeof(long) || t == typeof(ulong) ||
            t == typeof(short) || t == typeof(ushort) || t == typeof(byte) || t == typeof(sbyte) || t == typeof(char);

        static bool IsSupported(Type t)
        {
            if (IsPrimitive(t) || IsObjectRef(t)) return true;
            var e = Serialization.ElementType(t);
            if (e != null) return Serialization.ElementType(e) == null && (IsPrimitive(e) || IsObjectRef(e) || Serialization.IsSerializableComposite(e));
            return Serialization.IsSerializableComposite(t);
        }

        static object NewInstance(Type t) => Activator.CreateInstance(t, true);

        // ---------------------------------------------------------------- writing

        static void WriteObject(StringBuilder sb, object obj, int depth)
        {
            var fields = SerializedFields(obj.GetType());
            if (fields.Count == 0 || depth > MaxDepth) { sb.Append("{}"); return; }
            sb.Append('{');
            for (int i = 0; i < fields.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteString(sb, fields[i].Name);
                sb.Append(':');
                WriteValue(sb, fields[i].FieldType, fields[i].GetValue(obj), depth + 1);
            }
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, Type type, object value, int depth)
        {
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string)) { WriteString(sb, (string)value ?? ""); return; }
            if (type == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
            if (type == typeof(float)) { sb.Append(((float)value).ToString("R", inv)); return; }
            if (type == typeof(double)) { sb.Append(((double)value).ToString("R", inv)); return; }
            if (type == typeof(char)) { sb.Append(((int)(char)value).ToString(inv)); return; }
            if (type.IsEnum) { sb.Append(Convert.ToInt64(value, inv).ToString(inv)); return; }
            if (IsPrimitive(type)) { sb.Append(Convert.ToString(value, inv)); return; }
            if (IsObjectRef(type))
            {
                var o = value as Object;
                int id = o != null ? o.GetInstanceID() : 0;
                sb.Append("{\"instanceID\":").Append(id.ToString(inv)).Append('}');
                return;
            }
            var elem = Serialization.ElementType(type);
            if (elem != null)
            {
                var list = value as IList;
                if (list == null || list.Count == 0) { sb.Append("[]"); return; }
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    WriteValue(sb, elem, list[i], depth + 1);
                }
                sb.Append(']');
                return;
            }
            // A null nested class is written as a default instance, as Unity has no null for them.
            WriteObject(sb, value ?? NewInstance(type), depth);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ---------------------------------------------------------------- reading

        /// <summary>Overwrites the fields present in the JSON object; others are left alone.</summary>
        static void ReadInto(JsonElement json, object target, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (!json.TryGetProperty(f.Name, out var v)) continue;
                if (TryRead(v, f.FieldType, f.GetValue(target), depth, out var result)) f.SetValue(target, result);
            }
        }

        /// <summary>Converts one JSON value; false when it does not fit the type (the field is then kept).</summary>
        static bool TryRead(JsonElement v, Type type, object current, int depth, out object result)
        {
            result = null;
            var kind = v.ValueKind;
            if (type == typeof(string))
            {
                if (kind == JsonValueKind.String) { result = v.GetString(); return true; }
                if (kind == JsonValueKind.Null) { result = ""; return true; }
                return false;
            }
            if (type == typeof(bool))
            {
                if (kind == JsonValueKind.True || kind == JsonValueKind.False) { result = kind == JsonValueKind.True; return true; }
                if (kind == JsonValueKind.Number) { result = v.GetDouble() != 0; return true; }
                return false;
            }
            if (IsPrimitive(type))
            {
                if (kind != JsonValueKind.Number) return false;
                if (type == typeof(float)) { result = (float)v.GetDouble(); return true; }
                if (type == typeof(double)) { result = v.GetDouble(); return true; }
                long n = v.TryGetInt64(out var l) ? l : (long)v.GetDouble();
                try { result = type.IsEnum ? Enum.ToObject(type, n) : Convert.ChangeType(n, type, CultureInfo.InvariantCulture); }
                catch (OverflowException) { return false; }
                return true;
            }
            if (IsObjectRef(type))
            {
                // Our resource format: a string is a path under Resources.
                if (kind == JsonValueKind.String) { result = Resources.Load(v.GetString(), type); return true; }
                if (kind == JsonValueKind.Null) return true;
                if (kind == JsonValueKind.Object && v.TryGetProperty("instanceID", out var id) && id.ValueKind == JsonValueKind.Number && id.GetInt32() == 0)
                    return true;
                return false; // other instance ids cannot be resolved here; the field is kept
            }
            var elem = Serialization.ElementType(type);
            if (elem != null)
            {
                if (kind != JsonValueKind.Array) return false;
                var items = new List<object>();
                foreach (var item in v.EnumerateArray())
                    items.Add(TryRead(item, elem, null, depth + 1, out var r) ? r : DefaultOf(elem));
                IList list;
                if (type.IsArray) list = Array.CreateInstance(elem, items.Count);
                else list = (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray) list[i] = items[i];
                    else list.Add(items[i]);
                }
                result = list;
                return true;
            }
            if (kind != JsonValueKind.Object) return false;
            object target = current ?? NewInstance(type);
            ReadInto(v, target, depth + 1); // a struct is boxed here and written back by the caller
            result = target;
            return true;
        }

        static object DefaultOf(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (IsObjectRef(t)) return null;
            return NewInstance(t);
        }
    }
}
