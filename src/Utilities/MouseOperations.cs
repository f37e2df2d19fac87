/*
 * Three user32 entry points are declared privately and reached only through public wrappers.
 * MouseEvent chains two of them: it reads where the cursor is now, then passes that position with
 * the button flags to mouse_event, so a click lands wherever the cursor already sits.
 */
using System;
using System.Runtime.InteropServices;

namespace _fenneTo.Utilities
{
    /// <summary>
    /// The system cursor through user32: read and move it, and send mouse button events.
    /// </summary>
    public static class MouseOperations
    {
        /// <summary>
        /// Each value is a single bit, so LeftDown | LeftUp gives 0x6 and both bits go out in one
        /// call.
        /// </summary>
        [Flags]
        public enum MouseEventFlags
        {
            LeftDown = 0x00000002,
            LeftUp = 0x00000004
        }

        /// <summary>
        /// Sequential layout keeps X before Y as two 32-bit ints, the order the native point
        /// structure has.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MousePoint
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll", EntryPoint = "SetCursorPos")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out MousePoint lpMousePoint);

        [DllImport("user32.dll")]
        private static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, int dwExtraInfo);

        public static void SetCursorPosition(int x, int y)
        {
            SetCursorPos(x, y);
        }

        public static MousePoint GetCursorPosition()
        {
            GetCursorPos(out MousePoint currentMousePoint);
            return currentMousePoint;
        }

        /// <summary>
        /// Sends the button events at the current cursor position.
        /// </summary>
        public static void MouseEvent(MouseEventFlags value)
        {
            MousePoint position = GetCursorPosition();
            // The flags are cast to int to match the declared dwFlags; dwData and dwExtraInfo stay
            // zero since only button bits are sent.
            mouse_event((int)value, position.X, position.Y, 0, 0);
        }
    }
}
