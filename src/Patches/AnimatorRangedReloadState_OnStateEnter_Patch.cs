/*
 * Lets the ranged-reload animator state's OnStateEnter run in VR only for the first-person body
 * animator. Other animators skip the original, and flat mode is unchanged.
 */
using _fenneTo.Utilities;
using HarmonyLib;
using UnityEngine;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(AnimatorRangedReloadState))]
    [HarmonyPatch("OnStateEnter")]
    class AnimatorRangedReloadState_OnStateEnter_Patch
    {
        static bool Prefix(Animator animator)
        {
            if (!_7DVRConfig.VRPlayer())
                return true;

            if (animator != VRCore.VRPlayer.firstPersonBodyAnimator)
            { return false; }
            return true;
        }
    }
}
