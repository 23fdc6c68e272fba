// The stand-in engine's host: what the Unity player would do around the game's code. It registers
// scenes, boots ([RuntimeInitializeOnLoadMethod] by load type, first scene), plays frames with the
// keyboard and mouse input it is given, and resets the whole world between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Host
    {
        static readonly List<(string name, Action build)> Scenes = new List<(string, Action)>();

        /// <summary>Debug output goes to the console unless this is off.</summary>
        public static bool LogToConsole = true;
        /// <summary>True once Application.Quit ran: frames no longer play.</summary>
        public static bool HasQuit => Application.isQuitting;

        internal static int SceneCount => Scenes.Count;
        internal static string SceneName(int index) => Scenes[index].name;
        internal static int SceneIndex(string name) => Scenes.FindIndex(s => s.name == name);
        internal static void BuildScene(int index) => Scenes[index].build();

        /// <summary>Adds a scene under the next build index; build creates its objects as a saved
        /// scene holds them (they wake only after it returns).</summary>
        public static int RegisterScene(string name, Action build)
        {
            Scenes.Add((name, build));
            return Scenes.Count - 1;
        }

        /// <summary>Starts the game: runs the [RuntimeInitializeOnLoadMethod] methods around the
        /// first scene (the one named, else build index 0, else none).</summary>
        public static void Boot(string firstScene = null)
        {
            RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializers(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInitializers(RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            int index = firstScene != null ? SceneIndex(firstScene) : (Scenes.Count > 0 ? 0 : -1);
            if (index >= 0) SceneManager.LoadScene(index);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>Creates objects the way a loaded scene holds them: nothing wakes until build
        /// returns, then all wake in execution order.</summary>
        public static void Build(Action build)
        {
            using (PlayerLoop.Building()) build();
        }

        static int _scannedAssemblies;
        static List<MethodInfo> _initializers;

        static void RunInitializers(RuntimeInitializeLoadType type)
        {
            var referenced = Assembly.GetEntryAssembly()?.GetReferencedAssemblies() ?? new AssemblyName[0];
            foreach (AssemblyName name in referenced) { try { Assembly.Load(name); } catch (Exception) { } }
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
            if (_initializers == null || _scannedAssemblies != loaded.Length)
            {
                _scannedAssemblies = loaded.Length;
                _initializers = loaded
                    .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(Object).Assembly.GetName().Name))
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                    .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                    .OrderBy(m => m.DeclaringType.FullName).ThenBy(m => m.Name).ToList();
            }
            foreach (MethodInfo m in _initializers.Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == type))
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        /// <summary>Plays one frame of dt seconds (unscaled).</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            if (HasQuit) return;
            PlayerLoop.Frame(dt, StepPhysicsHook);
            if (HasQuit) PlayerLoop.Quit();
            else SceneManager.LoadPending();
        }

        /// <summary>Plays frames of dt until seconds have passed or the game quit.</summary>
        public static void Play(float seconds, float dt = 1f / 60f)
        {
            int frames = Mathf.Max(1, (int)Math.Ceiling(seconds / dt - 1e-4));
            for (int i = 0; i < frames && !HasQuit; i++) Frame(dt);
        }

        static void StepPhysicsHook(float dt) => StepPhysics(dt);

        // ------------------------------------------------------------------ input
        /// <summary>Key held from the next frame until Release.</summary>
        public static void Hold(KeyCode key) { Input.PendingHold.Add(key); Input.PendingRelease.Remove(key); }
        public static void Release(KeyCode key) => Input.PendingRelease.Add(key);
        /// <summary>Key down in the next frame and released in the one after.</summary>
        public static void Press(KeyCode key) { Hold(key); Input.Taps.Add(key); }
        public static void MouseDown(int button = 0) => Hold(KeyCode.Mouse0 + button);
        public static void MouseUp(int button = 0) => Release(KeyCode.Mouse0 + button);
        public static void Click(int button = 0) => Press(KeyCode.Mouse0 + button);
        /// <summary>Moves the pointer (pixels, origin bottom-left) for the next frame.</summary>
        public static void SetMousePosition(float x, float y) => Input.PendingMouse = new Vector2(x, y);
        public static void SetMousePosition(Vector2 position) => Input.PendingMouse = position;
        /// <summary>Mouse movement read as the Mouse X / Mouse Y axes in the next frame (a locked cursor).</summary>
        public static void Look(float mouseX, float mouseY) => Input.PendingLook += new Vector2(mouseX, mouseY);

        // ------------------------------------------------------------------ reset
        static string _tempData;

        /// <summary>Destroys every object (OnDisable/OnDestroy run), clears time, input, scenes and
        /// the devices, and gives Application.persistentDataPath a fresh empty folder.</summary>
        public static void Reset()
        {
            PlayerLoop.Reset();
            Scenes.Clear();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Cursor.Reset();
            if (_tempData != null) { try { Directory.Delete(_tempData, true); } catch (IOException) { } }
            _tempData = Directory.CreateTempSubdirectory("jamgame-").FullName;
            Application.Reset(_tempData);
            ResetDevices();
            ResetPhysics();
            ResetUI();
            ResetRendering();
        }

        static partial void ResetDevices();
        static partial void ResetPhysics();
        static partial void StepPhysics(float dt);
        static partial void ResetUI();
        static partial void ResetRendering();
    }
}
