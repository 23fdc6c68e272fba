// Stand-in for Unity's Input (UnityEngine): keys, mouse buttons, mouse position and the
// Horizontal/Vertical/Mouse X/Mouse Y axes, all given by the host a frame at a time. GetAxis is
// GetAxisRaw: the keyboard axes jump to -1/0/1 without Unity's smoothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>(), Up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> PendingHold = new HashSet<KeyCode>(), PendingRelease = new HashSet<KeyCode>(), Taps = new HashSet<KeyCode>();
        internal static Vector2 PendingMouse;
        internal static Vector2 PendingLook;
        static Vector2 _mouse, _look;

        public static Vector3 mousePosition => new Vector3(_mouse.x, _mouse.y, 0f);

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return _look.x;
                case "Mouse Y": return _look.y;
                // The scroll axis always reads 0 in this stub, whereas Unity reports the mouse
                // wheel's movement on this axis.
                case "Mouse ScrollWheel": return 0f;
                default: throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }
        static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        internal static void BeginFrame()
        {
            Down.Clear();
            Up.Clear();
            foreach (KeyCode k in PendingHold) if (Held.Add(k)) Down.Add(k);
            foreach (KeyCode k in PendingRelease) if (Held.Remove(k)) Up.Add(k);
            PendingHold.Clear();
            PendingRelease.Clear();
            foreach (KeyCode k in Taps) PendingRelease.Add(k);
            Taps.Clear();
            // Unity's mouse axes are the pointer's movement in pixels times 0.1.
            _look = (PendingMouse - _mouse) * 0.1f + PendingLook;
            _mouse = PendingMouse;
            PendingLook = Vector2.zero;
        }

        internal static void Reset()
        {
            Held.Clear(); Down.Clear(); Up.Clear();
            PendingHold.Clear(); PendingRelease.Clear(); Taps.Clear();
            PendingMouse = _mouse = PendingLook = _look = Vector2.zero;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    /// <summary>
    /// Setting lockState or visible here only stores the value; Unity applies it to the system
    /// cursor, locking, confining or hiding it.
    /// </summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        internal static void Reset() { lockState = CursorLockMode.None; visible = true; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
