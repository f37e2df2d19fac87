using HarmonyLib;
using _fenneTo.Utilities;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(Mod))]
    [HarmonyPatch("LoadAssemblies")]
    class Mod_loadAssemblies_Patch
    {
        /// <summary>
        /// Returning false skips LoadAssemblies for TFP_Harmony only, so that mod's assemblies
        /// never load. Every other mod loads as normal.
        /// </summary>
        static bool Prefix(Mod __instance)
        {
            if (__instance.Name == "TFP_Harmony")
            {
                //fenneTo loads its own version of harmony and we don't want both versions to load. Already tried soft dependency. No luck. Causes the game to not even start up.
                LogUtils.LogDebug("7DVR WARNING: Skipping TFP_Harmony");
                LogUtils.LogDebug("This MAY cause issues with other harmony mods.");
                LogUtils.LogDebug("It is our fault so if your other favorite mod doesn't work please do not complain to TFP or other mod author.");

                return false;
            }

            return true;
        }
    }
}
