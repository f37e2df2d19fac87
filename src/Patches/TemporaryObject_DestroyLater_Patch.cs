/*
 * In every mode, schedules destruction of the GameObject at its life plus 0.1 seconds. The
 * original DestroyLater still runs afterward.
 */
using _fenneTo.Utilities;
using HarmonyLib;
using UnityEngine;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(TemporaryObject))]
    [HarmonyPatch("DestroyLater")]
    class TemporaryObject_DestroyLater_Patch
    {
        static void Prefix(float ___life, TemporaryObject __instance)
        {
            Object.Destroy(__instance.gameObject, ___life + 0.1f);
        }
    }
}
