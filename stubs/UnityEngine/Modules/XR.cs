// Stand-in for UnityEngine.XR, XR Plug-in Management and the OpenVR XR plug-in: loaders that start the stand-in headset, settings as plain state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.XR.Management;

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static int eyeTextureWidth { get; set; }
        public static int eyeTextureHeight { get; set; }
    }
}

namespace UnityEngine.XR.Management
{
    public abstract class XRLoader : ScriptableObject
    {
        public virtual bool Initialize() => true;
        public virtual bool Start() => true;
    }

    public class XRManagerSettings : ScriptableObject
    {
        readonly List<XRLoader> loaders = new List<XRLoader>();

        public XRLoader activeLoader { get; private set; }

        public bool TryAddLoader(XRLoader loader, int index = -1)
        {
            if (loader == null || loaders.Contains(loader)) return false;
            loaders.Insert(index < 0 || index > loaders.Count ? loaders.Count : index, loader);
            return true;
        }

        // The first loader that initialises becomes the active one.
        public void InitializeLoaderSync()
        {
            if (activeLoader == null) activeLoader = loaders.FirstOrDefault(l => l.Initialize());
        }

        public void StartSubsystems() => activeLoader?.Start();
    }
}

namespace UnityEngine.SpatialTracking
{
    public class TrackedPoseDriver : MonoBehaviour { }
}

namespace Unity.XR.OpenVR
{
    // The headset here is the SteamVR stand-in; whether one is connected is device state the caller sets.
    public class OpenVRLoader : XRLoader
    {
        public static bool headsetConnected = true;

        public override bool Initialize() => headsetConnected;

        public override bool Start()
        {
            UnityEngine.XR.XRSettings.enabled = true;
            return true;
        }
    }

    public static class OpenVRHelpers
    {
        // As the plug-in does: SteamVR input is in use when the SteamVR input types are loaded.
        public static bool IsUsingSteamVRInput() =>
            AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetType("Valve.VR.SteamVR_Input", false) != null);
    }
}
