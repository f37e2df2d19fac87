/*
 * In VR the prefix returns false, so Harmony skips guiDrawCrosshair. In flat mode it returns true
 * and the game draws the crosshair.
 */
using _fenneTo.Utilities;
using HarmonyLib;

namespace _fenneTo.Patches
{
    //no flat crosshair in VR
    [HarmonyPatch(typeof(EntityPlayerLocal))]
    [HarmonyPatch("guiDrawCrosshair")]
    class EntityPlayerLocal_guiDrawCrosshair_Patch
    {
        static bool Prefix()
        {
            if (!_7DVRConfig.VRPlayer())
                return true;

            return false;
        }
    }
}
