using Unity.XR.OpenVR;
using UnityEngine;
using UnityEngine.XR.Management;
using Valve.VR;
using _fenneTo.Utilities;

namespace _fenneTo.VRCore
{
    /// <summary>
    /// Brings the headset up through Unity's XR management with the OpenVR loader, then SteamVR.
    /// </summary>
    public static class VRManager
    {
        private static XRManagerSettings _xrManager;

        /// <summary>
        /// False when no loader could initialise a headset; the game then stays flat.
        /// </summary>
        public static bool InitializeVR()
        {
            LogUtils.LogInfo("Initializing VR");
            _xrManager = ScriptableObject.CreateInstance<XRManagerSettings>();
            _xrManager.TryAddLoader(ScriptableObject.CreateInstance<OpenVRLoader>());
            _xrManager.InitializeLoaderSync();
            if (_xrManager.activeLoader == null)
            {
                LogUtils.LogError("No XR loader could initialize the headset.");
                return false;
            }
            LogUtils.LogInfo("VR initialized with " + _xrManager.activeLoader.GetType().Name);
            return true;
        }

        public static void StartVR()
        {
            _xrManager.StartSubsystems();
            SteamVR.Initialize(true);
            LogUtils.LogInfo("VR started");
        }
    }
}
