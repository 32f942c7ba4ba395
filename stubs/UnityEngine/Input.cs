// Stand-in for UnityEngine.Input, driven by the Player's typed input (Engine.Tap, Engine.Drag, Engine.Scroll, Engine.Press,
// Engine.Type) a frame at a time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> releaseFrame = new Dictionary<KeyCode, int>();
        static readonly List<KeyValuePair<int, Action>> scheduled = new List<KeyValuePair<int, Action>>();
        static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
        static string typed = "";
        static float scroll;

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only text from ScheduleText and the newline or backspace added by Return, KeypadEnter
        /// and Backspace ever land here, unlike Unity, which also puts the character of each typed
        /// letter, digit or symbol key in inputString.
        /// </summary>
        public static string inputString { get { return typed; } }
        /// <summary>
        /// touchCount is fixed at 0 in this stub, unlike Unity on a touch device, which reports the
        /// fingers on the screen.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }

        public static bool GetKey(KeyCode key) { return Mouse(key, mouseHeld) ?? held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return Mouse(key, mouseDown) ?? down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return Mouse(key, mouseUp) ?? up.Contains(key); }
        static bool? Mouse(KeyCode key, bool[] state) { return key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? state[key - KeyCode.Mouse0] : (bool?)null; }

        /// <summary>Reads a key as Unity names it ("escape", "Escape", "space", "a", "1").</summary>
        public static KeyCode Parse(string name)
        {
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            return (KeyCode)Enum.Parse(typeof(KeyCode), name.Replace(" ", ""), true);
        }

        public static bool GetMouseButton(int button) { return mouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return mouseUp[button]; }

        /// <summary>
        /// The value jumps straight to -1, 0 or 1 with no smoothing, unlike Unity, which eases
        /// keyboard axes toward their target. An axis name not listed below gives 0 here, and Unity
        /// would throw an ArgumentException for an axis that is not set up. "Mouse X" and "Mouse Y"
        /// are among those names and always read 0.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
                case "Mouse ScrollWheel": return scroll;
                default: return 0f;
            }
        }

        /// <summary>Where the last tap was, in GUI coordinates (origin top left).</summary>
        internal static Vector2 GuiMouse { get { return new Vector2(mousePosition.x, Screen.height - mousePosition.y); } }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); releaseFrame.Clear(); scheduled.Clear();
            Array.Clear(mouseHeld, 0, 3); Array.Clear(mouseDown, 0, 3); Array.Clear(mouseUp, 0, 3);
            typed = ""; scroll = 0f; mousePosition = Vector3.zero;
        }

        internal static void BeginFrame(int frame)
        {
            down.Clear(); up.Clear(); typed = ""; scroll = 0f;
            Array.Clear(mouseDown, 0, 3); Array.Clear(mouseUp, 0, 3);
            foreach (var k in new List<KeyValuePair<KeyCode, int>>(releaseFrame))
                if (k.Value <= frame) { releaseFrame.Remove(k.Key); held.Remove(k.Key); up.Add(k.Key); }
            foreach (var s in scheduled.ToArray())
                if (s.Key <= frame) { scheduled.Remove(s); s.Value(); }
        }

        internal static void ScheduleTap(int frame, Vector2 guiPoint)
        {
            var screen = new Vector3(guiPoint.x, Screen.height - guiPoint.y, 0f);
            scheduled.Add(new KeyValuePair<int, Action>(frame, () => { mousePosition = screen; mouseDown[0] = mouseHeld[0] = true; }));
            scheduled.Add(new KeyValuePair<int, Action>(frame + 1, () => { mousePosition = screen; mouseHeld[0] = false; mouseUp[0] = true; }));
        }
        /// <summary>A mouse button pressed at one point, moved in a straight line over the frames and released at the other.</summary>
        internal static void ScheduleDrag(int frame, Vector2 fromGui, Vector2 toGui, int frames, int button)
        {
            for (int i = 0; i <= frames + 1; i++)
            {
                int step = i;
                Vector2 at = Vector2.Lerp(fromGui, toGui, Mathf.Clamp01(step / (float)frames));
                var screen = new Vector3(at.x, Screen.height - at.y, 0f);
                scheduled.Add(new KeyValuePair<int, Action>(frame + step, () =>
                {
                    mousePosition = screen;
                    if (step == 0) mouseDown[button] = mouseHeld[button] = true;
                    else if (step > frames) { mouseHeld[button] = false; mouseUp[button] = true; }
                }));
            }
        }
        internal static void ScheduleScroll(int frame, float amount)
        {
            scheduled.Add(new KeyValuePair<int, Action>(frame, () => { scroll = amount; }));
        }
        internal static void ScheduleKey(int frame, KeyCode key, int frames)
        {
            // As in Unity, Return and Enter put "\n" in inputString, and Backspace "\b".
            string text = key == KeyCode.Return || key == KeyCode.KeypadEnter ? "\n" : key == KeyCode.Backspace ? "\b" : "";
            scheduled.Add(new KeyValuePair<int, Action>(frame, () => { down.Add(key); held.Add(key); releaseFrame[key] = frame + Math.Max(1, frames); typed += text; }));
        }
        internal static void ScheduleText(int frame, string text)
        {
            scheduled.Add(new KeyValuePair<int, Action>(frame, () => { typed = text; }));
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43,
        Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110, O = 111, P = 112,
        Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334, JoystickButton5 = 335,
        JoystickButton6 = 336, JoystickButton7 = 337, JoystickButton8 = 338, JoystickButton9 = 339,
        Joystick1Button0 = 350, Joystick1Button1 = 351, Joystick1Button2 = 352, Joystick1Button3 = 353, Joystick1Button4 = 354, Joystick1Button5 = 355,
        Joystick1Button6 = 356, Joystick1Button7 = 357, Joystick1Button8 = 358, Joystick1Button9 = 359
    }
}
