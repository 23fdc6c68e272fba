// Stand-in for Unity's event system (UnityEngine.EventSystems): pointer handler interfaces, event data,
// raycasting against UI graphics and the standalone input module's mouse processing.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    /// <summary>Base of the UI components; the player loop calls its protected virtual messages.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public BaseInputModule currentInputModule => ReferenceEquals(m_EventSystem, null) ? null : m_EventSystem.currentInputModule;
    }

    public struct RaycastResult
    {
        /// <summary>
        /// This stub keeps only the hit object. Unity's RaycastResult also carries the raycaster
        /// module, distance, depth, sorting data and the world and screen hit positions.
        /// </summary>
        public GameObject gameObject { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public abstract void Process();
    }

    /// <summary>Mouse module for the left button, in Unity's order within a frame: press/release/click,
    /// then the move (hover exit/enter), then drag.</summary>
    public class StandaloneInputModule : BaseInputModule
    {
        PointerEventData _data;
        GameObject _pointerClick;
        readonly List<RaycastResult> _hits = new List<RaycastResult>();

        protected override void OnDisable()
        {
            base.OnDisable();
            _data = null;
            _pointerClick = null;
        }

        /// <summary>
        /// This stub handles only the left mouse button, with no touch, scroll, begin-drag,
        /// end-drag or drop events. Unity's StandaloneInputModule processes the left, right and
        /// middle buttons and sends those other events as well.
        /// </summary>
        public override void Process()
        {
            EventSystem es = eventSystem;
            if (es == null) return;
            if (_data == null) _data = new PointerEventData(es);
            PointerEventData d = _data;

            Vector3 mouse = Input.mousePosition;
            bool locked = Cursor.lockState == CursorLockMode.Locked;
            Vector2 pos = locked ? new Vector2(-1f, -1f) : new Vector2(mouse.x, mouse.y);
            d.delta = pos - d.position;
            d.position = pos;

            _hits.Clear();
            if (!locked) es.RaycastAll(d, _hits);
            GameObject over = _hits.Count > 0 ? _hits[0].gameObject : null;

            bool pressed = Input.GetMouseButtonDown(0);
            if (pressed)
            {
                GameObject down = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(d));
                _pointerClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                d.pointerPress = down != null ? down : _pointerClick;
                d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            }

            if (Input.GetMouseButtonUp(0))
            {
                if (d.pointerPress != null)
                    ExecuteEvents.Execute<IPointerUpHandler>(d.pointerPress, h => h.OnPointerUp(d));
                if (_pointerClick != null && ReferenceEquals(ExecuteEvents.GetEventHandler<IPointerClickHandler>(over), _pointerClick))
                    ExecuteEvents.Execute<IPointerClickHandler>(_pointerClick, h => h.OnPointerClick(d));
                d.pointerPress = null;
                d.pointerDrag = null;
                _pointerClick = null;
            }

            // Move: exit what is no longer under the pointer, enter what newly is.
            if (!ReferenceEquals(over, d.pointerEnter))
                ExecuteEvents.HandleEnterExit(d, over);

            // Drag: not in the press frame (Unity's drag threshold is measured from the press position).
            if (!pressed && d.pointerDrag != null && Input.GetMouseButton(0) && !locked && d.delta != Vector2.zero)
                ExecuteEvents.Execute<IDragHandler>(d.pointerDrag, h => h.OnDrag(d));
        }
    }

    /// <summary>Sends events to every enabled handler component on an object, like Unity's ExecuteEvents.</summary>
    public static class ExecuteEvents
    {
        static bool ShouldSend(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        static List<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T h && ShouldSend(c)) list.Add(h);
            return list;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : class, IEventSystemHandler => Handlers<T>(go).Count > 0;

        public static bool Execute<T>(GameObject target, Action<T> functor) where T : class, IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try { functor(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        /// <summary>The object itself or its nearest parent that has a handler of type T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : class, IEventSystemHandler
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> functor) where T : class, IEventSystemHandler
        {
            GameObject target = GetEventHandler<T>(root);
            if (target != null) Execute(target, functor);
            return target;
        }

        /// <summary>Exit to the hovered objects no longer under the pointer, enter to the new ones
        /// (the hit object and its parents up to the common ancestor).</summary>
        internal static void HandleEnterExit(PointerEventData d, GameObject newTarget)
        {
            var chain = new List<GameObject>();
            if (newTarget != null)
                for (Transform t = newTarget.transform; t != null; t = t.parent) chain.Add(t.gameObject);

            foreach (GameObject go in d.hovered.ToArray())
            {
                if (chain.Contains(go)) continue;
                d.hovered.Remove(go);
                Execute<IPointerExitHandler>(go, h => h.OnPointerExit(d));
            }
            d.pointerEnter = newTarget;
            foreach (GameObject go in chain)
            {
                if (d.hovered.Contains(go)) continue;
                d.hovered.Add(go);
                Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(d));
            }
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        /// <summary>The first enabled event system, as in Unity.</summary>
        public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;

        public BaseInputModule currentInputModule { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (!ReferenceEquals(current, this)) return;
            BaseInputModule module = null;
            // This stub takes the first active, enabled module. Unity also checks
            // IsModuleSupported and ShouldActivateModule, and calls UpdateModule, ActivateModule
            // and DeactivateModule on its modules.
            foreach (BaseInputModule m in GetComponents<BaseInputModule>())
                if (m.isActiveAndEnabled) { module = m; break; }
            currentInputModule = module;
            if (module != null) module.Process();
        }

        /// <summary>All raycast-target graphics under eventData.position, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Vector2 pos = eventData.position;
            var found = new List<(Graphic g, List<int> key)>();
            // This stub scans every Graphic in the scene directly, with no Canvas or raycaster
            // component needed, and ranks hits by hierarchy draw order. Unity asks each active
            // BaseRaycaster instead and sorts hits by sorting layer, order in layer and depth.
            foreach (Graphic g in FindObjectsByType<Graphic>(FindObjectsSortMode.None))
            {
                if (g == null || !g.raycastTarget || !g.isActiveAndEnabled) continue;
                if (!g.rectTransform.ScreenRect.Contains(pos)) continue;
                found.Add((g, DrawKey(g.transform)));
            }
            found.Sort((a, b) => CompareKeys(b.key, a.key));
            foreach (var f in found) raycastResults.Add(new RaycastResult { gameObject = f.g.gameObject });
        }

        // Draw order: roots by creation, then sibling indices down the hierarchy; later draws on top.
        static List<int> DrawKey(Transform t)
        {
            var key = new List<int>();
            for (; t.parent != null; t = t.parent) key.Add(t.GetSiblingIndex());
            key.Add(t.gameObject.GetInstanceID());
            key.Reverse();
            return key;
        }

        static int CompareKeys(List<int> a, List<int> b)
        {
            int n = Math.Min(a.Count, b.Count);
            for (int i = 0; i < n; i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        internal static void ResetStatics() => s_Systems.Clear();
    }
}
