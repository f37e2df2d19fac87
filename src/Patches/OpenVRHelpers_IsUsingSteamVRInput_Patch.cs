using System.Linq;
using UnityEngine;
using HarmonyLib;
using Unity.XR.OpenVR;

namespace _fenneTo.Patches
{
    // Keeps Steam VR input system from being fully disabled. // Needed or VR will not start on frame 1
    [HarmonyPatch(typeof(OpenVRHelpers), "IsUsingSteamVRInput")]
    class OpenVRHelpers_IsUsingSteamVRInput_Patch
    {
        /// <summary>
        /// Skips the original method and always reports SteamVR input as in use.
        /// </summary>
        public static bool Prefix(ref bool __result)
        {
            __result = true;
            return false;
        }
    }
}
