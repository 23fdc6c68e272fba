// Stand-in for Unity's GameObject (UnityEngine): a named node holding components, active state,
// layer and tag; AddComponent honours [RequireComponent] and wakes scripts as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _keepOnLoad;
        string _goName;
        Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            _goName = name;
            _transform = new Transform();
            _transform.gameObject = this;
            _components.Add(_transform);
            PlayerLoop.RegisterGameObject(this);
            foreach (Type t in components) AddComponent(t);
        }

        public override string name { get => _goName; set => _goName = value; }
        public Transform transform => _transform;
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !_destroyed && _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) PlayerLoop.ActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return _transform;
            if (type == typeof(RectTransform))
            {
                if (!(_transform is RectTransform)) ReplaceTransform(new RectTransform());
                return _transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null)
                    {
                        Type concrete = Concrete(needed);
                        if (concrete != null) AddComponent(concrete);
                    }
            // [DisallowMultipleComponent] is not checked in this stub, so a second instance of
            // such a type is added; Unity refuses it with an error.
            Component c = AddComponentRaw(type);
            if (c is MonoBehaviour mb) PlayerLoop.Added(mb);
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour) Serialization.FillDefaults(c);
            return c;
        }

        static Type Concrete(Type t)
        {
            if (!t.IsAbstract) return t;
            return t.Assembly.GetTypes().Where(x => !x.IsAbstract && t.IsAssignableFrom(x) && x.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(x => x.Name == "BoxCollider" || x.Name == "TextMeshProUGUI" ? 0 : 1).ThenBy(x => x.Name).FirstOrDefault();
        }

        void ReplaceTransform(Transform replacement)
        {
            Transform old = _transform;
            replacement.gameObject = this;
            old.CopyLocalTo(replacement);
            replacement._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = replacement;
            replacement._children.AddRange(old._children);
            foreach (Transform child in old._children) child._parent = replacement;
            _components[_components.IndexOf(old)] = replacement;
            _transform = replacement;
            old._destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false) => _transform.InParent<T>(includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _transform.InChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _transform.AllInChildren<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in _components.ToArray())
                if (c is MonoBehaviour mb && !mb._destroyed)
                    received |= PlayerLoop.Send(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
