// Stand-in for SteamVR's input system and the generated SteamVR_Actions: the controllers are a device whose action states and poses the caller sets.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valve.VR
{
    public enum SteamVR_Input_Sources { Any, LeftHand, RightHand, Head }

    public class SteamVR_ActionSet
    {
        internal static readonly List<SteamVR_ActionSet> all = new List<SteamVR_ActionSet>();
        internal bool active;

        internal SteamVR_ActionSet() { all.Add(this); }

        /// <summary>
        /// activateForSource and priority are ignored, so the set turns active for every source;
        /// SteamVR activates it only for the given source and uses priority between overlapping
        /// sets.
        /// </summary>
        public void Activate(SteamVR_Input_Sources activateForSource = SteamVR_Input_Sources.Any, int priority = 0, bool disableAllOtherActionSets = false)
        {
            if (disableAllOtherActionSets)
                foreach (var set in all) set.active = false;
            active = true;
        }

        /// <summary>
        /// forSource is ignored, so the set turns inactive for every source; SteamVR deactivates it
        /// only for that source.
        /// </summary>
        public void Deactivate(SteamVR_Input_Sources forSource = SteamVR_Input_Sources.Any) { active = false; }
    }

    // An input action read per frame as SteamVR does: every read in one frame sees the value set before that frame's
    // first read, and edges compare it with the previous frame. Actions of an inactive set read as default.
    public abstract class SteamVR_Action_In<T>
    {
        sealed class Sample { public T set, now, last; public int frame = int.MinValue; }

        readonly Dictionary<SteamVR_Input_Sources, Sample> samples = new Dictionary<SteamVR_Input_Sources, Sample>();
        readonly SteamVR_ActionSet actionSet;

        protected SteamVR_Action_In(SteamVR_ActionSet set) { actionSet = set; }

        protected void Set(SteamVR_Input_Sources source, T value)
        {
            if (!samples.TryGetValue(source, out var s)) samples[source] = s = new Sample();
            s.set = value;
        }

        // Any merges every source's value.
        protected (T now, T last) Read(SteamVR_Input_Sources source)
        {
            // No sample advances while the set is inactive, so after Activate the first read
            // compares with the value seen at the last read before deactivation, not with the
            // previous frame.
            if (!actionSet.active) return (default, default);
            int frame = Time.frameCount;
            T now = default, last = default;
            foreach (var pair in samples.Where(p => source == SteamVR_Input_Sources.Any || p.Key == source))
            {
                var s = pair.Value;
                // Unlike SteamVR, which updates actions every frame, a sample advances only when
                // read: true read in frame 1, false set unread in frame 2, true read in frame 3
                // gives no GetStateDown in frame 3. A read for Any advances every source, one for
                // a single source only that one.
                if (s.frame != frame) { s.last = s.now; s.now = s.set; s.frame = frame; }
                now = Merge(now, s.now);
                last = Merge(last, s.last);
            }
            return (now, last);
        }

        protected abstract T Merge(T a, T b);
    }

    public class SteamVR_Action_Boolean : SteamVR_Action_In<bool>
    {
        internal SteamVR_Action_Boolean(SteamVR_ActionSet set) : base(set) { }

        public void SetState(SteamVR_Input_Sources source, bool state) => Set(source, state);

        public bool GetState(SteamVR_Input_Sources inputSource) => Read(inputSource).now;
        public bool GetStateDown(SteamVR_Input_Sources inputSource) { var r = Read(inputSource); return r.now && !r.last; }
        public bool GetStateUp(SteamVR_Input_Sources inputSource) { var r = Read(inputSource); return !r.now && r.last; }

        protected override bool Merge(bool a, bool b) => a || b;
    }

    public class SteamVR_Action_Vector2 : SteamVR_Action_In<Vector2>
    {
        public sealed class Source
        {
            readonly SteamVR_Action_Vector2 action;
            readonly SteamVR_Input_Sources source;
            internal Source(SteamVR_Action_Vector2 action, SteamVR_Input_Sources source) { this.action = action; this.source = source; }
            public Vector2 axis => action.GetAxis(source);
        }

        internal SteamVR_Action_Vector2(SteamVR_ActionSet set) : base(set) { }

        public void SetAxis(SteamVR_Input_Sources source, Vector2 axis) => Set(source, axis);

        public Vector2 GetAxis(SteamVR_Input_Sources inputSource) => Read(inputSource).now;
        public Source this[SteamVR_Input_Sources inputSource] => new Source(this, inputSource);

        // Of several sources, the stick pushed furthest counts.
        protected override Vector2 Merge(Vector2 a, Vector2 b) => b.magnitude > a.magnitude ? b : a;
    }

    /// <summary>
    /// Poses belong to no action set and are kept per exact source, so they read the same whether
    /// or not a set is active, and Any finds only a pose set for Any itself; in SteamVR the pose
    /// action is part of an action set.
    /// </summary>
    public class SteamVR_Action_Pose
    {
        struct Pose { public Vector3 position, velocity; public Quaternion rotation; }
        readonly Dictionary<SteamVR_Input_Sources, Pose> poses = new Dictionary<SteamVR_Input_Sources, Pose>();

        internal SteamVR_Action_Pose() { }

        public void SetPose(SteamVR_Input_Sources source, Vector3 localPosition, Quaternion localRotation, Vector3 velocity)
            => poses[source] = new Pose { position = localPosition, rotation = localRotation, velocity = velocity };

        public bool GetPoseIsValid(SteamVR_Input_Sources source) => poses.ContainsKey(source);
        public Vector3 GetLocalPosition(SteamVR_Input_Sources source) => poses.TryGetValue(source, out var p) ? p.position : Vector3.zero;
        public Quaternion GetLocalRotation(SteamVR_Input_Sources source) => poses.TryGetValue(source, out var p) ? p.rotation : Quaternion.identity;
        public Vector3 GetVelocity(SteamVR_Input_Sources source) => poses.TryGetValue(source, out var p) ? p.velocity : Vector3.zero;
    }

    public class SteamVR_Action_Vibration
    {
        // Every pulse sent, in order, for whoever plays the device.
        public readonly List<(SteamVR_Input_Sources source, float secondsFromNow, float durationSeconds, float frequency, float amplitude)> executed
            = new List<(SteamVR_Input_Sources, float, float, float, float)>();

        internal SteamVR_Action_Vibration() { }

        /// <summary>
        /// The pulse is only recorded; SteamVR passes it on to the controller's haptics.
        /// </summary>
        public void Execute(float secondsFromNow, float durationSeconds, float frequency, float amplitude, SteamVR_Input_Sources inputSource)
            => executed.Add((inputSource, secondsFromNow, durationSeconds, frequency, amplitude));
    }

    public static class SteamVR_Actions
    {
        public static readonly SteamVR_ActionSet _default = new SteamVR_ActionSet();
        public static readonly SteamVR_ActionSet Main = new SteamVR_ActionSet();
        public static readonly SteamVR_ActionSet SouthpawMain = new SteamVR_ActionSet();

        public static readonly SteamVR_Action_Pose default_Pose = new SteamVR_Action_Pose();
        public static readonly SteamVR_Action_Boolean default_InteractUI = new SteamVR_Action_Boolean(_default);
        public static readonly SteamVR_Action_Vibration default_Haptic = new SteamVR_Action_Vibration();

        public static readonly SteamVR_Action_Vector2 main_moveAction = new SteamVR_Action_Vector2(Main);
        public static readonly SteamVR_Action_Vector2 main_SmoothTurnAction = new SteamVR_Action_Vector2(Main);
        public static readonly SteamVR_Action_Boolean main_primaryAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_secondaryAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_runAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_jumpAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_crouchAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_reloadAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_interactAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_menuAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_inventoryAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_mapAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_previousSlotAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_nextSlotAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_snapTurnLeftAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_snapTurnRightAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_flashlightAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_honkHornAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_RecalibrateAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_pushToTalkAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_toggleKeyboardAction = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_hotkey1Action_A = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_hotkey2Action_S = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_hotkey3Action_W = new SteamVR_Action_Boolean(Main);
        public static readonly SteamVR_Action_Boolean main_hotkey4Action_D = new SteamVR_Action_Boolean(Main);

        public static readonly SteamVR_Action_Vector2 southpawMain_moveAction = new SteamVR_Action_Vector2(SouthpawMain);
        public static readonly SteamVR_Action_Vector2 southpawMain_SmoothTurnAction = new SteamVR_Action_Vector2(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_primaryAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_secondaryAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_runAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_jumpAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_crouchAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_reloadAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_interactAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_menuAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_inventoryAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_mapAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_previousSlotAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_nextSlotAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_snapTurnLeftAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_snapTurnRightAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_flashlightAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_honkHornAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_RecalibrateAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_pushToTalkAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_toggleKeyboardAction = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_hotkey1Action_A = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_hotkey2Action_S = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_hotkey3Action_W = new SteamVR_Action_Boolean(SouthpawMain);
        public static readonly SteamVR_Action_Boolean southpawMain_hotkey4Action_D = new SteamVR_Action_Boolean(SouthpawMain);
    }
}
