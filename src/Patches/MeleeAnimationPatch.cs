/*
 * Limits melee attack animation handling and sounds for the VR player. OnStateEnter and
 * OnStateExit of AnimatorMeleeAttackState run only on the first-person body animator. The first
 * layer to enter is recorded in animationMeleeAttackLayer, where -1 means none, so only that
 * layer's enter and its matching exit run. While VR is on, callbacks for every other animator are
 * skipped, and so are all callbacks before allObjectsLocated is set. Sounds fired by animation
 * events on the full-body animator's object are suppressed.
 */
using HarmonyLib;
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;
using UnityEngine;
using Valve.VR;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(AnimatorMeleeAttackState))]
    [HarmonyPatch("OnStateEnter")]
    class AnimatorMeleeAttackState_OnStateEnter_Patch
    {
        static bool Prefix(UnityEngine.Animator animator, int layerIndex)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return true;
            }

            if (VRPlayer.allObjectsLocated)
            {
                if (animator == VRPlayer.firstPersonBodyAnimator)
                {
                    if (VRPlayer.animationMeleeAttackLayer == -1)
                    {
                        VRPlayer.animationMeleeAttackLayer = layerIndex;
                        if (VRHeldItem.physicalAttackInProgress)
                        {
                            // Records that the animation for a physical swing has begun. The
                            // SetAttackFinished patch requires this flag before it resets item
                            // data.
                            VRHeldItem.physicalAttackAnimationStarted = true;
                        }
                        return true;
                    }
                    else
                    {
                        //Only Start one layers attack state.
                        //Should be first found
                        return false;
                    }
                }
            }
            // Reached for other animators, or before objects are located, so the original
            // OnStateEnter is skipped.
            return false;
        }
    }

    [HarmonyPatch(typeof(AnimatorMeleeAttackState))]
    [HarmonyPatch("OnStateExit")]
    class AnimatorMeleeAttackState_OnStateExit_Patch
    {
        static bool Prefix(UnityEngine.Animator animator, int layerIndex)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return true;
            }

            if (VRPlayer.allObjectsLocated)
            {
                if (animator == VRPlayer.firstPersonBodyAnimator)
                {
                    if (VRPlayer.animationMeleeAttackLayer == layerIndex)
                    {
                        // Clearing back to -1 lets the next OnStateEnter claim a layer again.
                        // Without this, every later melee enter would be skipped.
                        VRPlayer.animationMeleeAttackLayer = -1;
                        return true;
                    }
                    else
                    {
                        //Only exit the layer whose attack state was started
                        return false;
                    }
                }
            }
            // As on enter, exit callbacks for other animators, or those arriving before objects
            // are located, are skipped while VR is on.
            return false;
        }
    }

    /// <summary>
    /// Disable animation event-triggered sound played on this particular object
    /// </summary>
    [HarmonyPatch(typeof(AnimationEventBridge))]
    [HarmonyPatch("PlaySound")]
    class AnimationEventBridge_PlaySound_Patch
    {
        static bool Prefix(AnimationEventBridge __instance)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return true;
            }

            if (VRPlayer.allObjectsLocated)
            {
                if (__instance.gameObject == VRPlayer.fullBodyAnimator.gameObject)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
