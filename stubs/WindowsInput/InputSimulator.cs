// Stand-in for WindowsInput (InputSimulator): a device; every simulator's key and mouse input goes to the one system input queue, kept in order.
using System.Collections.Generic;
using WindowsInput.Native;

namespace WindowsInput
{
    public class InputSimulator
    {
        // What was sent, e.g. "KeyDown LSHIFT", "LeftButtonClick", "VerticalScroll -1".
        public static readonly List<string> Sent = new List<string>();
        public KeyboardSimulator Keyboard { get; }
        public MouseSimulator Mouse { get; }

        public InputSimulator()
        {
            Keyboard = new KeyboardSimulator(Sent);
            Mouse = new MouseSimulator(Sent);
        }
    }

    public class KeyboardSimulator
    {
        readonly List<string> sent;
        internal KeyboardSimulator(List<string> sent) { this.sent = sent; }

        /// <summary>
        /// Keys are only recorded here: unlike real sent input, they never reach the engine's
        /// input, and KeyPress is one entry rather than a down and an up.
        /// </summary>
        public KeyboardSimulator KeyDown(VirtualKeyCode keyCode) { sent.Add("KeyDown " + keyCode); return this; }
        public KeyboardSimulator KeyUp(VirtualKeyCode keyCode) { sent.Add("KeyUp " + keyCode); return this; }
        public KeyboardSimulator KeyPress(VirtualKeyCode keyCode) { sent.Add("KeyPress " + keyCode); return this; }
    }

    public class MouseSimulator
    {
        readonly List<string> sent;
        internal MouseSimulator(List<string> sent) { this.sent = sent; }

        MouseSimulator Send(string input) { sent.Add(input); return this; }

        // Windows hands the buttons on to the game's window: they reach the engine's input.
        MouseSimulator Button(string input, int button, params bool[] states)
        {
            foreach (bool pressed in states) UnityEngine.Input.SetMouseButton(button, pressed);
            return Send(input);
        }

        public MouseSimulator LeftButtonDown() => Button("LeftButtonDown", 0, true);
        public MouseSimulator LeftButtonUp() => Button("LeftButtonUp", 0, false);
        public MouseSimulator LeftButtonClick() => Button("LeftButtonClick", 0, true, false);
        public MouseSimulator RightButtonDown() => Button("RightButtonDown", 1, true);
        public MouseSimulator RightButtonUp() => Button("RightButtonUp", 1, false);
        public MouseSimulator RightButtonClick() => Button("RightButtonClick", 1, true, false);
        /// <summary>
        /// X buttons and scrolling are only recorded, unlike the left and right buttons above, and
        /// reach no engine input.
        /// </summary>
        public MouseSimulator XButtonDown(int buttonId) => Send("XButtonDown " + buttonId);
        public MouseSimulator XButtonUp(int buttonId) => Send("XButtonUp " + buttonId);
        public MouseSimulator XButtonClick(int buttonId) => Send("XButtonClick " + buttonId);
        public MouseSimulator VerticalScroll(int scrollAmountInClicks) => Send("VerticalScroll " + scrollAmountInClicks);
    }
}

namespace WindowsInput.Native
{
    // Windows virtual-key codes.
    public enum VirtualKeyCode
    {
        TAB = 0x09, RETURN = 0x0D, MENU = 0x12, ESCAPE = 0x1B, SPACE = 0x20,
        LEFT = 0x25, UP = 0x26, RIGHT = 0x27, DOWN = 0x28,
        VK_0 = 0x30, VK_1, VK_2, VK_3, VK_4, VK_5, VK_6, VK_7, VK_8, VK_9,
        VK_A = 0x41, VK_B, VK_C, VK_D, VK_E, VK_F, VK_G, VK_H, VK_I, VK_J, VK_K, VK_L, VK_M,
        VK_N, VK_O, VK_P, VK_Q, VK_R, VK_S, VK_T, VK_U, VK_V, VK_W, VK_X, VK_Y, VK_Z,
        LSHIFT = 0xA0, RSHIFT = 0xA1, LCONTROL = 0xA2, RCONTROL = 0xA3,
    }
}
