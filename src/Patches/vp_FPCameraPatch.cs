/*
 * Turns off camera bob for the VR player. The UpdateBob prefix returns false whenever VR is
 * active, so the game's spring-driven bob update never runs.
 */
using HarmonyLib;
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;
using UnityEngine;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(vp_FPCamera))]
    [HarmonyPatch("LateUpdate")]
    internal class vp_FPCamera_LateUpdate_Patch
    {
    }

    [HarmonyPatch(typeof(vp_FPCamera))]
    [HarmonyPatch("UpdateBob")]
    internal class vp_FPCamera_UpdateBob_Patch
    {
        static bool Prefix(vp_Spring ___m_PositionSpring, vp_Spring ___m_PositionSpring2, vp_Spring ___m_RotationSpring)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                // Outside VR, the bob update runs unchanged.
                return true;
            }

            return false;
        }
    }
}
