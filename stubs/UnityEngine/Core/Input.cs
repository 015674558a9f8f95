// Stand-in for UnityEngine.Input. Nothing reads a real keyboard: the start program or a test presses keys
// (SimulateKeyDown: down for one frame; SimulateKeyHeld: down until released), moves the mouse
// (SimulateMousePosition; buttons are KeyCode.Mouse0..6) and touches (SimulateTouch: present for one frame).
// Simulated input takes effect at the start of the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// BeginFrame replays the queued presses and releases in the order they were made, so a press
    /// and a release queued before the same frame give GetKeyDown and GetKeyUp together while
    /// GetKey stays false; pressing a key already held raises no new GetKeyDown.
    /// </summary>
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }

    public partial struct Touch
    {
        /// <summary>
        /// Unlike Unity's Touch, this struct has no altitudeAngle, azimuthAngle,
        /// maximumPossiblePressure or radiusVariance.
        /// </summary>
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
        public float radius { get; set; }
    }

    public partial class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_TapRelease = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, int>> s_Queue = new List<KeyValuePair<KeyCode, int>>();   // 0 tap, 1 press, 2 release
        static Touch[] s_Touches = new Touch[0];
        static readonly List<Touch> s_NextTouches = new List<Touch>();
        static readonly object s_Lock = new object();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool anyKey { get { return s_Held.Count > 0; } }
        public static bool anyKeyDown { get { return s_Down.Count > 0; } }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }

        // ---- simulation (the stand-in's own API) ----
        /// <summary>Presses the key for one frame: GetKeyDown and GetKey are true in the next frame, GetKeyUp in the one after.</summary>
        public static void SimulateKeyDown(KeyCode key) { lock (s_Lock) s_Queue.Add(new KeyValuePair<KeyCode, int>(key, 0)); }
        /// <summary>Presses (true) or releases (false) the key from the next frame on.</summary>
        public static void SimulateKeyHeld(KeyCode key, bool held) { lock (s_Lock) s_Queue.Add(new KeyValuePair<KeyCode, int>(key, held ? 1 : 2)); }
        /// <summary>Moves the mouse (screen pixels, origin bottom left).</summary>
        public static void SimulateMousePosition(Vector3 position) { mousePosition = position; }
        /// <summary>A touch present in the next frame only.</summary>
        public static void SimulateTouch(Touch touch) { lock (s_Lock) s_NextTouches.Add(touch); }

        internal static void BeginFrame()
        {
            lock (s_Lock)
            {
                s_Down.Clear();
                s_Up.Clear();
                foreach (var k in s_TapRelease) { s_Held.Remove(k); s_Up.Add(k); }
                s_TapRelease.Clear();
                foreach (var e in s_Queue)
                {
                    if (e.Value == 2) { if (s_Held.Remove(e.Key)) s_Up.Add(e.Key); continue; }
                    if (s_Held.Add(e.Key)) s_Down.Add(e.Key);
                    if (e.Value == 0) s_TapRelease.Add(e.Key);
                }
                s_Queue.Clear();
                s_Touches = s_NextTouches.ToArray();
                s_NextTouches.Clear();
            }
        }
        internal static void Clear()
        {
            lock (s_Lock)
            {
                s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_TapRelease.Clear(); s_Queue.Clear(); s_NextTouches.Clear();
                s_Touches = new Touch[0];
                mousePosition = Vector3.zero;
            }
        }
    }


    /// <summary>
    /// Unlike Unity's KeyCode, this enum has no joystick button values, so only the keyboard keys
    /// and Mouse0 to Mouse6 can be pressed.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43,
        Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113,
        R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }
}
