// Stand-in for Unity's Object (UnityEngine): instance ids, Unity's null semantics (a destroyed object
// equals null), Destroy deferred to the end of the frame, Instantiate and the object searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        internal readonly int _id = ++_nextId;
        internal bool _destroyed;
        string _name = "";

        public virtual string name
        {
            get => this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : _name;
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value; else _name = value; }
        }

        public int GetInstanceID() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override int GetHashCode() => _id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) PlayerLoop.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) PlayerLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // This stub marks the root of the hierarchy even when given a child object, whereas
            // Unity accepts only root GameObjects and their components and warns otherwise.
            if (go != null) go.transform.root.gameObject._keepOnLoad = true;
        }

        /// <summary>Copies a prefab GameObject (the kind the scripts instantiate).</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject can be copied here, and anything else throws, whereas Unity also
            // copies a component (cloning its GameObject and returning the matching component) or
            // a ScriptableObject.
            if (!(original is GameObject go) || IsNull(go)) throw new ArgumentException("The Object you want to instantiate is null or not a GameObject.");
            return (T)(Object)Cloner.CloneGameObject(go);
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (T found in PlayerLoop.FindAll<T>()) return found;
            return null;
        }
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        /// <summary>
        /// sortMode is ignored and the results come in registry order, whereas Unity sorts them by
        /// instance ID when given FindObjectsSortMode.InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => new List<T>(PlayerLoop.FindAll<T>()).ToArray();
    }

    public enum FindObjectsSortMode { None, InstanceID }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { World, Self }

    /// <summary>Copies a GameObject hierarchy the way Instantiate does: serialized fields copied,
    /// references inside the copied hierarchy pointed at the copies.</summary>
    internal static class Cloner
    {
        internal static GameObject CloneGameObject(GameObject source)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject root;
            using (PlayerLoop.Building())
            {
                root = CopyTree(source, null, map, pairs);
                root.name = source.name + "(Clone)";
                foreach (var (from, to) in pairs) CopyFields(from, to, map);
            }
            return root;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            go.layer = source.layer;
            go.tag = source.tag;
            go._activeSelf = source._activeSelf;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            source.transform.CopyLocalTo(go.transform);
            map[source.transform] = go.transform;
            foreach (Component c in source._components)
            {
                if (c is Transform) continue;
                Component copy = go.AddComponentRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                if (copy is MonoBehaviour mb) PlayerLoop.Added(mb); // wakes once the fields are copied
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform._children.ToArray())
                CopyTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); !Serialization.IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engineType || Serialization.IsSerialized(f))
                        f.SetValue(to, Copy(f.GetValue(from), map, 0));
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > 8) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsValueType || value is string) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(Copy(item, map, depth + 1));
                return copy;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t))
            {
                object copy = Activator.CreateInstance(t, true);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(copy, Copy(f.GetValue(value), map, depth + 1));
                return copy;
            }
            // Any other reference, such as a Dictionary, ends up shared between the original and
            // the copy here, whereas Unity does not serialize such types and leaves the copy with
            // its own initial value.
            return value;
        }
    }

    /// <summary>Unity's serialization rules (shared with JsonUtility), and what its serializer would fill
    /// in on a fresh component or asset: null strings, lists, arrays and [Serializable] classes
    /// (UnityEvents among them) become empty instances.</summary>
    internal static class Serialization
    {
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        /// <summary>The engine's base classes carry no serialized data of their own.</summary>
        internal static bool IsEngineBase(Type t) =>
            t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) ||
            t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        /// <summary>T for a T[] or List&lt;T&gt;, else null.</summary>
        internal static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>A class or struct serialized field by field: [Serializable], or an engine struct such as Vector3.</summary>
        internal static bool IsSerializableComposite(Type t)
        {
            if (t.IsAbstract || t.IsInterface || t.IsGenericType || t.IsPointer) return false;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 6) return;
            for (Type t = target.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                if (t.Assembly == typeof(Object).Assembly && depth == 0) break;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    object value = null;
                    if (ft == typeof(string)) value = "";
                    else if (ElementType(ft) != null) value = ft.IsArray ? Array.CreateInstance(ElementType(ft), 0) : Activator.CreateInstance(ft);
                    else if (!typeof(Object).IsAssignableFrom(ft) && IsSerializableComposite(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        value = Activator.CreateInstance(ft);
                        FillDefaults(value, depth + 1);
                    }
                    if (value != null) f.SetValue(target, value);
                }
            }
        }
    }
}
