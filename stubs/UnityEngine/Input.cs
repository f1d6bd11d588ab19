// Stand-in for the Unity engine (UnityEngine): Input as the host sets it (keys, mouse, axes, buttons, touches, acceleration).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> pendingUp = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> autoRelease = new HashSet<KeyCode>();
        internal static readonly HashSet<string> buttons = new HashSet<string>();
        internal static readonly Queue<Touch[]> touchFrames = new Queue<Touch[]>();
        internal static Vector3 pendingMouse;
        internal static float pendingScroll;
        static Vector3 lastMouse;
        static float scroll;
        static Touch[] currentTouches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static Vector3 acceleration { get; internal set; }
        public static bool simulateMouseWithTouches { get; set; }
        public static Touch[] touches { get { return (Touch[])currentTouches.Clone(); } }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); pendingDown.Clear(); pendingUp.Clear(); autoRelease.Clear();
            buttons.Clear(); touchFrames.Clear();
            mousePosition = lastMouse = pendingMouse = Vector3.zero;
            acceleration = Vector3.zero;
            scroll = pendingScroll = 0f;
            currentTouches = new Touch[0];
            simulateMouseWithTouches = true;
        }

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            foreach (KeyCode k in pendingUp) if (held.Remove(k)) up.Add(k);
            foreach (KeyCode k in pendingDown) { held.Add(k); down.Add(k); }
            pendingUp.Clear();
            pendingDown.Clear();
            lastMouse = mousePosition;
            mousePosition = pendingMouse;
            scroll = pendingScroll;
            pendingScroll = 0f;
            currentTouches = touchFrames.Count > 0 ? touchFrames.Dequeue() : new Touch[0];
        }

        internal static void EndFrame()
        {
            foreach (KeyCode k in autoRelease.Where(down.Contains).ToList())
            {
                autoRelease.Remove(k);
                pendingUp.Add(k);
            }
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }

        /// <summary>
        /// An unknown button name just gives false in this stub, while Unity throws an
        /// ArgumentException for a button its input settings don't define.
        /// </summary>
        public static bool GetButton(string name) { return buttons.Contains(name); }

        public static float GetAxis(string name)
        {
            switch (name)
            {
                // The keyboard axes jump straight to -1, 0 or 1 here, while Unity's GetAxis, under
                // its default input settings, eases Horizontal and Vertical toward that value over
                // several frames.
                case "Horizontal": return Pair(KeyCode.RightArrow, KeyCode.D) - Pair(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Pair(KeyCode.UpArrow, KeyCode.W) - Pair(KeyCode.DownArrow, KeyCode.S);
                case "Mouse X": return (mousePosition.x - lastMouse.x) * 0.1f;
                case "Mouse Y": return (mousePosition.y - lastMouse.y) * 0.1f;
                case "Mouse ScrollWheel": return scroll;
                // An axis name not listed here gives 0, whereas Unity throws an ArgumentException
                // for an axis that is not set up.
                default: return 0f;
            }
        }

        static float Pair(KeyCode a, KeyCode b) { return held.Contains(a) || held.Contains(b) ? 1f : 0f; }

        /// <summary>A key by Unity's name ("a", "1", "up", "left ctrl", "escape", "[1]") or by its KeyCode name.</summary>
        public static KeyCode KeyFromName(string name)
        {
            string n = name.Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "enter": return KeyCode.Return;
                case "-": return KeyCode.Minus;
                case ".": return KeyCode.Period;
            }
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                if (k.ToString().ToLowerInvariant() == n.Replace(" ", "")) return k;
            // A name that matches nothing gives KeyCode.None here, whereas Unity's
            // Input.GetKey(string) throws an ArgumentException for an unknown key name.
            return KeyCode.None;
        }
    }
}
