/*
 * Targets the DefaultUpscalerMode property getter through TargetMethod, since a getter cannot be
 * named by the attributes alone. It forces the result to 0 in every mode.
 */
using System.Reflection;
using HarmonyLib;

namespace _fenneTo.Patches
{
    [HarmonyPatch]
    public static class GameOptionsPlatforms_DefaultUpscalerMode_Getter_Patch
    {
        static MethodBase TargetMethod()
        {
            return AccessTools.PropertyGetter(typeof(GameOptionsPlatforms), "DefaultUpscalerMode");
        }

        static void Postfix(ref int __result)
        {
            __result = 0;  // fsr2/FXAA on/off. Bum
        }
    }
}
