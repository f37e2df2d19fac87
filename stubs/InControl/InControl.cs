// Stand-in for InControl (the game's input bindings): player actions holding their key, mouse and controller bindings.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource, MouseBindingSource }

    public enum Key
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        Space, LeftShift, RightShift, LeftControl, RightControl, LeftArrow, RightArrow, UpArrow, DownArrow, Return, Tab, Escape
    }

    public enum Mouse { None, LeftButton, RightButton, NegativeScrollWheel, PositiveScrollWheel }

    public enum InputControlType { None, Action2, Action3 }

    public abstract class BindingSource
    {
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
    }

    public class KeyBindingSource : BindingSource
    {
        static readonly Dictionary<Key, string> names = new Dictionary<Key, string>
        {
            { Key.LeftShift, "Left Shift" }, { Key.RightShift, "Right Shift" }, { Key.LeftControl, "Left Control" }, { Key.RightControl, "Right Control" },
            { Key.LeftArrow, "Left" }, { Key.RightArrow, "Right" }, { Key.UpArrow, "Up" }, { Key.DownArrow, "Down" },
        };

        public Key Control { get; }
        public KeyBindingSource(Key control) { Control = control; }

        // InControl's key names: "A", "0", "Space", "Left Shift", ...
        public override string Name => names.TryGetValue(Control, out var n) ? n : Control.ToString().Replace("Key", "");
        public override string DeviceName => "Keyboard";
    }

    public class MouseBindingSource : BindingSource
    {
        public Mouse Control { get; }
        public MouseBindingSource(Mouse control) { Control = control; }

        public override string Name => Control.ToString();
        public override string DeviceName => "Mouse";
    }

    public class DeviceBindingSource : BindingSource
    {
        public InputControlType Control { get; }
        public DeviceBindingSource(InputControlType control) { Control = control; }

        public override string Name => Control.ToString();
        public override string DeviceName => "Controller";
    }

    public abstract class PlayerActionSet
    {
        // A disabled set's actions report no presses.
        public bool Enabled { get; set; } = true;
    }

    // Its pressed state is a device the caller sets; a frame's reads see the state set before that frame's first read.
    public class PlayerAction
    {
        readonly List<BindingSource> bindings = new List<BindingSource>();
        readonly PlayerActionSet owner;
        bool set, now, last;
        int frame = int.MinValue;

        public PlayerAction(string name, PlayerActionSet owner) { this.owner = owner; }

        public void SetPressed(bool pressed) { set = pressed; }

        public bool WasPressed
        {
            get
            {
                // Unlike InControl, which updates each action every frame, the state here advances
                // only when WasPressed is read: set true and read in frame 1, set false in frame 2
                // without a read, set true and read in frame 3, and no press is reported in frame
                // 3.
                if (frame != Time.frameCount) { last = now; now = set; frame = Time.frameCount; }
                return now && !last && (owner == null || owner.Enabled);
            }
        }

        /// <summary>
        /// Here bindings only serve lookups such as GetBindingOfType; in InControl an action's
        /// state comes from its bindings' input, but here only SetPressed makes WasPressed true.
        /// </summary>
        public void AddDefaultBinding(BindingSource binding)
        {
            if (!bindings.Contains(binding)) bindings.Add(binding);
        }

        // The game's lookup: the first controller binding, or the first keyboard/mouse one.
        public BindingSource GetBindingOfType(bool _forController)
            => bindings.FirstOrDefault(b => b is DeviceBindingSource == _forController);
    }

    public class PlayerTwoAxisAction
    {
        public BindingSourceType LastInputType = BindingSourceType.None;
    }
}
