/*
 * In VR, once the game is fully loaded, sets ShowVersionUi's _show argument to false before the
 * original runs. Before full load, or in flat mode, the argument passes through as given.
 */
using _fenneTo.Utilities;
using HarmonyLib;

namespace _fenneTo.Patches
{
    //don't show version UI
    [HarmonyPatch(typeof(NGUIWindowManager))]
    [HarmonyPatch("ShowVersionUi")]
    class NGUIWindowManager_ShowVersionUi_Patch
    {
        static void Prefix(ref bool _show)
        {
            if (!_7DVRConfig.VRPlayer())
                return;

            if (MiscUtils.isGameFullyLoaded())
            {
                _show = false;
            }
        }
    }
}
