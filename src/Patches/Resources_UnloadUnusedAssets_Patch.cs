/*
 * Drops the LOD bias to 0.5 while the VR player's Resources.UnloadUnusedAssets runs, then restores
 * it afterwards. The prefix saves the current bias in a static field that the postfix writes back,
 * so a postfix relies on its prefix having run first.
 */
using System;
using _fenneTo.VRCore.UI;
using HarmonyLib;
using _fenneTo.VRCore;
using _fenneTo.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;
using Valve.VR.Extras;

namespace _fenneTo.Patches
{
    /// <summary>
    /// Lower LOD bias to hide inital serious lack of detail post game injection
    /// </summary>
    [HarmonyPatch(typeof(Resources))]
    [HarmonyPatch("UnloadUnusedAssets")]
    class Resources_UnloadUnusedAssets_Patch
    {
        /// <summary>
        /// Starts at 0.5, so a postfix without a matching prefix restores 0.5.
        /// </summary>
        static float savedLodBias = .5f;

        static void Prefix()
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            savedLodBias = QualitySettings.lodBias;
            QualitySettings.lodBias = .5f;
            LogUtils.LogDebug("Setting lodBias to 0.5 before UnloadUnusedAssets().");
        }

        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            QualitySettings.lodBias = savedLodBias;
            LogUtils.LogDebug("Setting lodBias back to preference value of " + savedLodBias.ToString());
        }
    }
}
