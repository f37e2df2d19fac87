// Stand-in for UnityEngine's input module: keyboard, mouse, cursor and screen are a device whose state the caller sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Quote = 39, Comma = 44, Period = 46, Slash = 47,
        LeftBracket = 91, Backslash = 92, RightBracket = 93,
        D = 100, F = 102, G = 103, H = 104, J = 106, K = 107, L = 108, S = 115, U = 117,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    // Keys and mouse buttons set between frames show as "down"/"up" during the next frame in which they are queried.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static int latchedFrame = -1;

        public static Vector3 mousePosition { get; set; }
        public static bool simulateMouseWithTouches { get; set; } = true;

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) pendingDown.Add(key);
            else if (!pressed && held.Remove(key)) pendingUp.Add(key);
        }

        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);

        static void Latch()
        {
            if (latchedFrame == Time.frameCount) return;
            latchedFrame = Time.frameCount;
            down = new HashSet<KeyCode>(pendingDown);
            up = new HashSet<KeyCode>(pendingUp);
            pendingDown.Clear();
            pendingUp.Clear();
        }

        public static bool GetKey(KeyCode key) { Latch(); return held.Contains(key) || down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { Latch(); return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { Latch(); return up.Contains(key); }
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public struct DisplayInfo
    {
        public int width, height;
    }

    public static class Screen
    {
        /// <summary>
        /// Defaults to 1920 by 1080 and can be set by the caller. In Unity, Screen.width and
        /// Screen.height are read-only and report the current window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        /// <summary>
        /// Gives back the screen size set above. Unity reports the resolution of the display that
        /// holds the main window, which can differ from the window size.
        /// </summary>
        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { width = width, height = height };
    }
}
