// Stand-in for SteamVR's runtime side (Valve.VR): initialisation that succeeds, the overlay interface, events, settings, render and pose behaviours.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    public static class SteamVR
    {
        // Brings up the OpenVR interfaces and, as SteamVR does on start, activates the first action set.
        public static void Initialize(bool forceUnityVRMode = false)
        {
            if (OpenVR.Overlay == null) OpenVR.Overlay = new CVROverlay();
            SteamVR_Actions._default.Activate();
        }
    }

    public static class OpenVR
    {
        public static CVROverlay Overlay { get; internal set; }
    }

    public enum EVROverlayError { None, KeyInUse, UnknownOverlay }

    public class CVROverlay
    {
        readonly Dictionary<ulong, string> overlays = new Dictionary<ulong, string>();
        ulong nextHandle = 1;

        /// <summary>
        /// Handles here simply count up from 1, and a key already held gives KeyInUse without
        /// asking any runtime; in SteamVR both the handle and the error come from the OpenVR
        /// runtime.
        /// </summary>
        public EVROverlayError CreateOverlay(string pchOverlayKey, string pchOverlayName, ref ulong pOverlayHandle)
        {
            if (overlays.ContainsValue(pchOverlayKey)) return EVROverlayError.KeyInUse;
            pOverlayHandle = nextHandle++;
            overlays[pOverlayHandle] = pchOverlayKey;
            return EVROverlayError.None;
        }

        public EVROverlayError DestroyOverlay(ulong ulOverlayHandle)
            => overlays.Remove(ulOverlayHandle) ? EVROverlayError.None : EVROverlayError.UnknownOverlay;
    }

    public enum EVREventType { VREvent_DashboardThumbSelected, VREvent_DashboardRequested }

    /// <summary>
    /// Holds only the event type, unlike OpenVR's VREvent_t, which also carries the tracked device
    /// index, the event's age and a data union.
    /// </summary>
    public struct VREvent_t
    {
        public uint eventType;
    }

    public static class SteamVR_Events
    {
        public class Event<T>
        {
            Action<T> listeners;
            public void Listen(Action<T> action) => listeners += action;
            public void RemoveListener(Action<T> action) => listeners -= action;
            public void Send(T arg) => listeners?.Invoke(arg);
        }

        static readonly Dictionary<EVREventType, Event<VREvent_t>> systemEvents = new Dictionary<EVREventType, Event<VREvent_t>>();

        // Sent with false when the dashboard takes the input focus, true when the application gets it back.
        public static readonly Event<bool> InputFocus = new Event<bool>();

        public static Event<VREvent_t> System(EVREventType eventType)
        {
            if (!systemEvents.TryGetValue(eventType, out var e)) systemEvents[eventType] = e = new Event<VREvent_t>();
            return e;
        }
    }

    public class SteamVR_Settings
    {
        public static SteamVR_Settings instance { get; } = new SteamVR_Settings();
        public bool pauseGameWhenDashboardVisible = true;
        public bool lockPhysicsUpdateRateToRenderFrequency = true;
    }

    public static class SteamVR_Camera
    {
        public static float sceneResolutionScale { get; set; } = 1f;
    }

    public class SteamVR_Render : MonoBehaviour
    {
        float timeScale = 1f, sceneResolutionScale = 1f;

        void OnEnable() => SteamVR_Events.InputFocus.Listen(OnInputFocus);
        void OnDisable() => SteamVR_Events.InputFocus.RemoveListener(OnInputFocus);

        // While the dashboard has the focus the game may pause and the scene renders at half resolution.
        void OnInputFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                if (SteamVR_Settings.instance.pauseGameWhenDashboardVisible) Time.timeScale = timeScale;
                SteamVR_Camera.sceneResolutionScale = sceneResolutionScale;
            }
            else
            {
                if (SteamVR_Settings.instance.pauseGameWhenDashboardVisible) { timeScale = Time.timeScale; Time.timeScale = 0f; }
                sceneResolutionScale = SteamVR_Camera.sceneResolutionScale;
                SteamVR_Camera.sceneResolutionScale = 0.5f;
            }
        }
    }

    // Moves its object to the pose the device reports for one controller.
    public class SteamVR_Behaviour_Pose : MonoBehaviour
    {
        public SteamVR_Action_Pose poseAction = SteamVR_Actions.default_Pose;
        public SteamVR_Input_Sources inputSource;

        void Update()
        {
            if (!poseAction.GetPoseIsValid(inputSource)) return;
            transform.localPosition = poseAction.GetLocalPosition(inputSource);
            transform.localRotation = poseAction.GetLocalRotation(inputSource);
        }

        public Vector3 GetVelocity() => poseAction.GetVelocity(inputSource);
    }
}
