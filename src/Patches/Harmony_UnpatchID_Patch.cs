/*
 * Skips Harmony.UnpatchID when the requested ID equals HarmonyPatcher.HARMONY_ID, so those patches
 * stay applied. Any other ID unpatches normally.
 */
using HarmonyLib;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(Harmony))]
    [HarmonyPatch("UnpatchID")]
    class Harmony_UnpatchID_Patch
    {
        static bool Prefix(string harmonyID)
        {
            if (harmonyID == HarmonyPatcher.HARMONY_ID)
            {
                return false; //don't let any other mod unpatch fenneto
            }
            return true;
        }
    }
}
