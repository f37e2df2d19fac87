/*
 * After ModManager.ModLoaded, answers true for TFP_Harmony in both modes. This matches its removal
 * from the loaded-mod collection by the loadModsFromFolder patch. Any other name keeps the
 * original result.
 */
using HarmonyLib;
using _fenneTo.Utilities;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(ModManager))]
    [HarmonyPatch("ModLoaded")]
    class Postfix_ModLoaded
    {
        static void Postfix(string _modName, ref bool __result)
        {          
            if (_modName.Equals("TFP_Harmony"))
            {
                LogUtils.LogDebug("We just lied for you and told another mod TFP_Harmony was loaded. You're welcome.");
                __result = true;
            }
        }
    }
}
