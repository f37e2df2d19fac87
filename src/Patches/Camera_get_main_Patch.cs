/*
 * In VR, makes Camera.main return the Camera on the primary player's cameraTransform and skips the
 * original getter. Flat mode, or a missing world, player or transform, falls back to the original
 * lookup.
 */
using _fenneTo.Utilities;
using HarmonyLib;
using UnityEngine;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(Camera))]
    [HarmonyPatch("get_main")]
    class Camera_get_main_Patch
    {
        static bool Prefix(ref Camera __result)
        {
            if (!_7DVRConfig.VRPlayer())
                return true;

            if (GameManager.Instance?.World?.GetPrimaryPlayer()?.cameraTransform != null)
            {
                __result = GameManager.Instance.World.GetPrimaryPlayer().cameraTransform.GetComponent<Camera>();

                return false;
            }
            return true;
        }
    }
}
