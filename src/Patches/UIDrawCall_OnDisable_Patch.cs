/*
 * In VR, skips UIDrawCall.OnDisable while Misc7DUtils.disableUIDrawCallOnEnableOnDisable is set.
 * With the flag clear, or in flat mode, the original runs.
 */
using _fenneTo.Utilities;
using HarmonyLib;

namespace _fenneTo.Patches
{
    //same as OnEnable.
    [HarmonyPatch(typeof(UIDrawCall))]
    [HarmonyPatch("OnDisable")]
    class UIDrawCall_OnDisable_Patch
    {
        static bool Prefix()
        {
            if (!_7DVRConfig.VRPlayer())
                return true;
            if (Misc7DUtils.disableUIDrawCallOnEnableOnDisable)
            {
                return false;
            }

            return true;
        }
    }
}
