// Stand-in for Unity's Application and Debug (UnityEngine): the data folder, frame-rate target,
// OpenURL as a device that only logs the address, Quit that ends the host's run, and the console.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer = 13, WindowsPlayer = 2, OSXPlayer = 1 }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        static string _dataPath;
        public static string persistentDataPath
        {
            get
            {
                if (_dataPath == null)
                {
                    _dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "JamGame");
                    Directory.CreateDirectory(_dataPath);
                }
                return _dataPath;
            }
        }
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static string unityVersion => "6000.0 (stand-in)";
        /// <summary>
        /// Always LinuxPlayer in this stub, whatever system it runs on; Unity reports the platform
        /// the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isQuitting { get; private set; }

        public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);

        /// <summary>Ends the run at the end of the current frame (at once outside a frame).</summary>
        public static void Quit()
        {
            if (isQuitting) return;
            isQuitting = true;
            if (!PlayerLoop.InFrame) PlayerLoop.Quit();
        }

        /// <summary>
        /// The stack trace is always passed as "" here, whereas Unity hands listeners the message's
        /// stack trace.
        /// </summary>
        internal static void Emit(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);

        internal static void Reset(string dataPath)
        {
            _dataPath = dataPath;
            targetFrameRate = -1;
            isQuitting = false;
            logMessageReceived = null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        /// <summary>
        /// The context is ignored here; Unity uses it to point at the object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);
        public static void LogException(Exception exception, Object context) => Write(exception, LogType.Exception);

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            if (Host.LogToConsole)
                (type == LogType.Log ? Console.Out : Console.Error).WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.Emit(text, type);
        }
    }
}
