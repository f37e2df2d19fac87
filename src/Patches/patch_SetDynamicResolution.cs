/*
 * For the VR player, the argument to GameRenderManager.SetDynamicResolution is rewritten to -1
 * before the original runs, whatever scale the caller passed.
 */
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;
using UnityEngine;
using HarmonyLib;
using UnityEngine.Rendering;


// Handle dynamic resolution changes
namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(GameRenderManager))]
    [HarmonyPatch("SetDynamicResolution")]
    class patch_SetDynamicResolution
    {
        static void Prefix(ref float scale)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            scale = -1f;
        }
    }
}
