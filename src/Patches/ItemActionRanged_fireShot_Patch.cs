/*
 * Wraps each ranged shot for the VR player. Before the game's fireShot runs, the UI shards are put
 * on the ignore-raycast layer, and if the shooter is the local player a haptic pulse goes to the
 * preferred hand. Afterwards the postfix returns the shards to their normal layer.
 */
using HarmonyLib;
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using UnityEngine;
using _fenneTo.VRCore.UI;
using Valve.VR;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(ItemActionRanged))]
    [HarmonyPatch("fireShot")]
    class ItemActionRanged_fireShot_Patch
    {
        static void Prefix(ItemActionRanged.ItemActionDataRanged _actionData)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            VRGUI.SetIgnoreRaycastLayerAllShards();

            if (_actionData.invData.holdingEntity == VRPlayer._playerCharacter)
            {
                // Pulse starts now and lasts 0.1 s at 300 Hz with amplitude 0.8.
                SteamVR_Actions.default_Haptic.Execute(0f, .1f, 300f, .8f, VRPlayer.preferredHand == VRPlayer.LEFT_HAND ? SteamVR_Input_Sources.LeftHand : SteamVR_Input_Sources.RightHand);
            }
        }

        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            VRGUI.SetNormalLayerAllShards();
        }
    }
}
