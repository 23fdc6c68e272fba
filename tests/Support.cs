// Shared test support: every test starts on a freshly reset engine and builds its objects the way
// a saved scene holds them, then boots and plays frames through the host.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JamGame.Tests
{
    public abstract class EngineTest : IDisposable
    {
        /// <summary>Every Debug line and device line (audio plays, OpenURL) of this test.</summary>
        protected readonly List<string> Log = new List<string>();

        protected EngineTest()
        {
            Host.Reset();
            Host.LogToConsole = false;
            Application.logMessageReceived += (message, stack, type) => Log.Add(message);
            // The game's own statics outlive a run, as they would with domain reload off.
            Lunar.G = 1.62f;
            typeof(JamSettings.SettingsMenuUI).GetField("_closedFrame", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1);
        }

        public void Dispose() => Host.Reset();

        /// <summary>Registers the scene, boots the game into it.</summary>
        protected static void Scene(Action build)
        {
            Host.RegisterScene("Test", build);
            Host.Boot();
        }

        protected static GameObject Obj(string name, Vector3 position = default, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = position;
            return go;
        }

        protected static BoxCollider Box(string name, Vector3 position, Vector3 size, Transform parent = null)
        {
            var box = Obj(name, position, parent).AddComponent<BoxCollider>();
            box.size = size;
            return box;
        }

        protected static BoxCollider Ground() => Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(400f, 1f, 400f));

        /// <summary>The player as the scenes hold it: CharacterController body, camera child at eye
        /// height tagged MainCamera.</summary>
        protected static FPSController Player(Vector3 position)
        {
            var body = Obj("Player", position);
            var controller = body.AddComponent<CharacterController>();
            controller.center = new Vector3(0f, 1f, 0f);
            var cam = Obj("PlayerCamera", position + new Vector3(0f, 1.6f, 0f), body.transform);
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            var fps = body.AddComponent<FPSController>();
            fps.cameraTransform = cam.transform;
            return fps;
        }

        /// <summary>A UI element whose screen rectangle is centred at (x, y) pixels.</summary>
        protected static T Ui<T>(string name, float x, float y, float width, float height, Transform parent = null) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            Vector2 origin = parent is RectTransform p ? ScreenCenter(p) : new Vector2(Screen.width / 2f, Screen.height / 2f);
            rect.anchoredPosition = new Vector2(x, y) - origin;
            rect.sizeDelta = new Vector2(width, height);
            return typeof(T) == typeof(RectTransform) ? (T)(Component)rect : go.AddComponent<T>();
        }

        static Vector2 ScreenCenter(RectTransform r)
            => r.parent is RectTransform p ? ScreenCenter(p) + r.anchoredPosition : new Vector2(Screen.width / 2f, Screen.height / 2f) + r.anchoredPosition;

        /// <summary>Moves the pointer to (x, y) and clicks the left button over two frames.</summary>
        protected static void ClickAt(float x, float y)
        {
            Host.SetMousePosition(x, y);
            Host.Frame();
            Host.MouseDown(0);
            Host.Frame();
            Host.MouseUp(0);
            Host.Frame();
        }

        /// <summary>Presses a key and plays the frame it is down in and the one it is released in.</summary>
        protected static void Tap(KeyCode key) { Host.Press(key); Host.Frame(); Host.Frame(); }

        /// <summary>Sets a [SerializeField] private field as the scene's saved data would.</summary>
        protected static void Set(object target, string field, object value)
            => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        protected static T Private<T>(object target, string field)
            => (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }
}
