/*
 * In VR, after SteamVR_Render.OnInputFocus, sets the static SteamVR_Camera.sceneResolutionScale to
 * 1.0. Flat mode leaves it unchanged.
 */
using _fenneTo.Utilities;
using HarmonyLib;
using Valve.VR;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(SteamVR_Render))]
    [HarmonyPatch("OnInputFocus")]
    class SteamVR_Render_OnInputFocus_Patch
    {
        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer())
                return;

            SteamVR_Camera.sceneResolutionScale = 1.0f;
        }
    }
}
