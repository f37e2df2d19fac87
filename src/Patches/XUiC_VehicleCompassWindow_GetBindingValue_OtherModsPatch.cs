/*
 * Wraps the Afterlife vehicle compass window's GetBindingValue, found by reflection, with a prefix
 * and a postfix. Together they lend the player character a saveInventory while the player is
 * attached to a vehicle. Patch returns without patching when the type or its public instance
 * method is missing. The prefix copies the current inventory into saveInventory only when
 * saveInventory is null, and it records this in a static flag. The postfix clears saveInventory
 * only if the prefix set it, so a saveInventory set elsewhere is left as it was.
 */
using System;
using HarmonyLib;
using UnityEngine;
using _fenneTo.Utilities;
using _fenneTo.VRCore;

namespace _fenneTo.Patches
{
    class XUiC_VehicleCompassWindow_GetBindingValue_OtherModsPatch
    {
        /// <summary>
        /// Links the Prefix and Postfix of a single call; every VR-mode prefix sets it again.
        /// </summary>
        private static bool saveInventorySet = false;

        public static void Patch(Harmony harmony)
        {
            // Get type of target
            Type type = Type.GetType("AL.UI.XUiC_VehicleCompassWindow, Afterlife");
            if (type == null)
            {
                return;
            }

            // Get the target method
            var targetMethod = type.GetMethod("GetBindingValue", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (targetMethod == null)
            {
                return;
            }

            // Get the patch methods
            var prefix = typeof(XUiC_VehicleCompassWindow_GetBindingValue_OtherModsPatch).GetMethod("Prefix");
            var postfix = typeof(XUiC_VehicleCompassWindow_GetBindingValue_OtherModsPatch).GetMethod("Postfix");

            // Apply the patch
            harmony.Patch(targetMethod,
            prefix: new HarmonyMethod(prefix),
                postfix: new HarmonyMethod(postfix),
                transpiler: null,
                finalizer: null,
                ilmanipulator: null);

            LogUtils.LogInfo("Afterlife Patched!  Patched AL.UI.XUiC_VehicleCompassWindow.GetBindingValue()");
        }

        public static void Prefix()
        {
            if (!_7DVRConfig.VRPlayer())
                return;

            // Reset first so that a flag left over from an earlier call cannot make the postfix
            // clear a saveInventory that this call did not set.
            saveInventorySet = false;
            if (VRPlayer.isAttachedToVehicle() && VRPlayer._playerCharacter.saveInventory == null)
            {
                VRPlayer._playerCharacter.saveInventory = VRPlayer._playerCharacter.inventory;
                saveInventorySet = true;
            }
        }
        public static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer())
                return;

            if (saveInventorySet)
            {
                VRPlayer._playerCharacter.saveInventory = null;
            }
        }
    }
}
