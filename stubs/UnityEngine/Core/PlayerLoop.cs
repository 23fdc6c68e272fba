// The stand-in engine's player loop: keeps every GameObject and script, calls Unity's messages by
// reflection in [DefaultExecutionOrder] then creation order, runs coroutines and deferred destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<Object> PendingDestroy = new List<Object>();
        static readonly List<MonoBehaviour> PendingWake = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string, int), MethodInfo> Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int _building, _serial;
        internal static bool InFrame;

        // ------------------------------------------------------------------ registry
        internal static void RegisterGameObject(GameObject go) => GameObjects.Add(go);

        internal static IEnumerable<T> FindAll<T>() where T : Object
        {
            foreach (GameObject go in GameObjects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                if (go is T g) { yield return g; continue; }
                foreach (Component c in go._components.ToArray())
                    if (!c._destroyed && c is T t) yield return t;
            }
        }

        internal static IDisposable Building()
        {
            _building++;
            return new EndBuild();
        }
        sealed class EndBuild : IDisposable
        {
            bool _done;
            public void Dispose()
            {
                if (_done) return;
                _done = true;
                if (--_building > 0) return;
                var wake = PendingWake.ToList();
                PendingWake.Clear();
                foreach (MonoBehaviour mb in wake.OrderBy(b => b._order).ThenBy(b => b._serial)) Wake(mb);
            }
        }

        internal static void Added(MonoBehaviour mb)
        {
            var attr = (DefaultExecutionOrder)mb.GetType().GetCustomAttribute(typeof(DefaultExecutionOrder), true);
            mb._order = attr?.order ?? 0;
            mb._serial = ++_serial;
            int i = Behaviours.Count;
            while (i > 0 && Behaviours[i - 1]._order > mb._order) i--;
            Behaviours.Insert(i, mb);
            if (_building > 0) PendingWake.Add(mb);
            else Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb._destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            if (mb._enabled && !mb._enableCalled && !mb._destroyed && mb.gameObject.activeInHierarchy)
            {
                mb._enableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb._destroyed || !mb.gameObject.activeInHierarchy || (_building > 0 && !mb._awoken)) return;
            if (mb._enabled) Wake(mb);
            else if (mb._enableCalled)
            {
                mb._enableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            var list = new List<MonoBehaviour>();
            Collect(go.transform, list, true);
            if (active)
            {
                if (_building > 0) { PendingWake.AddRange(list); return; }
                foreach (MonoBehaviour mb in list) Wake(mb);
            }
            else
            {
                foreach (MonoBehaviour mb in list)
                {
                    StopAllCoroutines(mb);
                    if (mb._enableCalled && !mb._destroyed)
                    {
                        mb._enableCalled = false;
                        Call(mb, "OnDisable");
                    }
                }
            }
        }

        /// <summary>The scripts of t and its children; with activeOnly, children switched off
        /// themselves are left out (their scripts did not change state with t).</summary>
        static void Collect(Transform t, List<MonoBehaviour> list, bool activeOnly)
        {
            foreach (Component c in t.gameObject._components.ToArray()) if (c is MonoBehaviour mb && !mb._destroyed) list.Add(mb);
            foreach (Transform child in t._children.ToArray())
                if (!activeOnly || child.gameObject._activeSelf) Collect(child, list, activeOnly);
        }

        // ------------------------------------------------------------------ destroy
        internal static void QueueDestroy(Object obj)
        {
            if (!PendingDestroy.Contains(obj)) PendingDestroy.Add(obj);
        }

        internal static void FlushDestroy()
        {
            while (PendingDestroy.Count > 0)
            {
                Object obj = PendingDestroy[0];
                PendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            // Destroying a Transform removes its whole GameObject in this stub, whereas Unity
            // refuses with an error and destroys nothing.
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform t) DestroyGameObject(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) Retire(mb, true);
                c._destroyed = true;
                c.gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go._destroyed) return;
            var all = new List<MonoBehaviour>();
            Collect(go.transform, all, false);
            foreach (MonoBehaviour mb in all)
                if (mb._enableCalled && !mb._destroyed) { mb._enableCalled = false; Call(mb, "OnDisable"); }
            foreach (MonoBehaviour mb in all) Retire(mb, false);
            MarkDestroyed(go.transform);
            go.transform._parent?._children.Remove(go.transform);
            go.transform._parent = null;
        }

        static void MarkDestroyed(Transform t)
        {
            foreach (Transform child in t._children.ToArray()) MarkDestroyed(child);
            foreach (Component c in t.gameObject._components) c._destroyed = true;
            t.gameObject._destroyed = true;
            GameObjects.Remove(t.gameObject);
        }

        static void Retire(MonoBehaviour mb, bool disable)
        {
            if (mb._destroyed) return;
            StopAllCoroutines(mb);
            if (disable && mb._enableCalled) { mb._enableCalled = false; Call(mb, "OnDisable"); }
            if (mb._awoken) Call(mb, "OnDestroy");
            mb._destroyed = true;
            Behaviours.Remove(mb);
            PendingWake.Remove(mb);
        }

        internal static void DestroyAll(bool keepMarked)
        {
            foreach (GameObject go in GameObjects.ToArray())
                if (!go._destroyed && go.transform._parent == null && !(keepMarked && go._keepOnLoad))
                    DestroyGameObject(go);
        }

        // ------------------------------------------------------------------ messages
        static MethodInfo Find(Type type, string name, int args)
        {
            if (Methods.TryGetValue((type, name, args), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
            Methods[(type, name, args)] = found;
            return found;
        }

        internal static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = Find(mb.GetType(), name, 0);
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); return null; }
        }

        internal static bool Send(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = Find(mb.GetType(), name, 1) ?? Find(mb.GetType(), name, 0);
            if (m == null) return false;
            try { m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            return true;
        }

        static bool Runs(MonoBehaviour mb) => !mb._destroyed && mb._enabled && mb._enableCalled && mb.gameObject.activeInHierarchy;

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (mb._started || !Runs(mb)) continue;
                mb._started = true;
                if (Call(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (mb._started && Runs(mb)) Call(mb, message);
        }

        /// <summary>The end of the run: OnApplicationQuit on every woken script, then every object
        /// goes with its OnDisable/OnDestroy.</summary>
        internal static void Quit()
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (mb._awoken && !mb._destroyed) Call(mb, "OnApplicationQuit");
            DestroyAll(false);
        }

        // ------------------------------------------------------------------ frame
        static float _fixedAccumulator;

        /// <summary>How long the last frame's work took on this machine, in nanoseconds.</summary>
        internal static long LastFrameNanoseconds;

        internal static void Frame(float dt, Action<float> physicsStep)
        {
            InFrame = true;
            long started = System.Diagnostics.Stopwatch.GetTimestamp();
            try
            {
                Time.BeginFrame(dt);
                Input.BeginFrame();
                _fixedAccumulator += Time.deltaTime;
                while (Time.timeScale > 0f && _fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
                {
                    _fixedAccumulator -= Time.fixedDeltaTime;
                    RunStarts();
                    Time.BeginFixed();
                    Broadcast("FixedUpdate");
                    physicsStep(Time.fixedDeltaTime);
                    Time.EndFixed();
                }
                RunStarts();
                Broadcast("Update");
                RunCoroutines();
                Broadcast("LateUpdate");
                FlushDestroy();
            }
            finally
            {
                InFrame = false;
                LastFrameNanoseconds = (long)System.Diagnostics.Stopwatch.GetElapsedTime(started).TotalNanoseconds;
            }
        }

        internal static void Reset()
        {
            PendingDestroy.Clear();
            DestroyAll(false);
            foreach (GameObject go in GameObjects.ToArray()) go._destroyed = true;
            GameObjects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            PendingWake.Clear();
            _building = 0;
            _fixedAccumulator = 0f;
        }

        // ------------------------------------------------------------------ coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner };
            co.Stack.Push(routine);
            Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { if (co != null) co.Done = true; }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in Coroutines) if (ReferenceEquals(co.Owner, owner)) co.Done = true;
        }

        static void Step(Coroutine co)
        {
            co.Waiting = null;
            co.Frame = Time.frameCount;
            while (!co.Done && co.Stack.Count > 0)
            {
                IEnumerator top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.Owner); co.Done = true; break; }
                if (!moved) { co.Stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { co.Stack.Push(nested); continue; }
                if (current is WaitForSeconds w) co.Until = Time.time + w.Seconds;
                if (current is WaitForSecondsRealtime r) co.Until = Time.unscaledTime + r.Seconds;
                co.Waiting = current;
                return;
            }
            co.Done = true;
        }

        static bool Ready(Coroutine co)
        {
            // Whatever it waits for, a coroutine resumes no earlier than the next frame.
            if (co.Frame == Time.frameCount) return false;
            switch (co.Waiting)
            {
                case WaitForSeconds _: return Time.time >= co.Until - 1e-5f;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= co.Until - 1e-5f;
                case Coroutine other: return other.Done;
                // Any other yielded value, WaitForEndOfFrame and WaitForFixedUpdate among them,
                // resumes after the next frame's Update here, whereas Unity resumes those at the
                // end of the frame or after the physics step.
                default: return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (co.Done || co.Owner._destroyed || !co.Owner.gameObject.activeInHierarchy) { co.Done = true; continue; }
                if (Ready(co)) Step(co);
            }
            Coroutines.RemoveAll(c => c.Done);
        }
    }
}
