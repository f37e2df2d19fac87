/*
 * After UIPanel.FillAllDrawCalls in VR, adds the panel's first draw call to
 * SuperShard.dirtyDrawCalls if it is not already there. Panels with no draw calls are skipped, and
 * draw calls after index 0 are never added here.
 */
using _fenneTo.Utilities;
using _fenneTo.VRCore.UI;
using HarmonyLib;
using System;
using System.Linq;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(UIPanel))]
    [HarmonyPatch("FillAllDrawCalls")]
    class UIPanel_FillAllDrawCalls_Patch
    {
        static void Postfix(UIPanel __instance)
        {
            if (!_7DVRConfig.VRPlayer())
                return;

            if (__instance.drawCalls.Count > 0)
            {
                UIDrawCall dc = __instance.drawCalls[0];
                if (!SuperShard.dirtyDrawCalls.Contains(dc))
                {
                    SuperShard.dirtyDrawCalls.Add(dc);
                }
            }
        }
    }
}
