using _fenneTo.Utilities;
using _fenneTo.VRCore.UI;
using HarmonyLib;
using UnityEngine;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(Input))]
    [HarmonyPatch("get_mousePosition")]
    class Input_get_mousePosition_Patch
    {
        static bool Prefix(ref Vector3 __result)
        {
            if (!_7DVRConfig.VRPlayer())
                return true;

            // The laser pointer is the VR player's mouse: the game reads the simulated mouse
            // position that the pointer sets on the VR GUI panel or a shard.
            __result = new Vector3(SoftwareCursor.simulatedMousePosition.x, SoftwareCursor.simulatedMousePosition.y, 0f);
            return false;
        }
    }
}
