/*
 * Before UIPanel.FillDrawCall(UIDrawCall, bool) in VR, adds the draw call being filled to
 * SuperShard.dirtyDrawCalls once. The explicit parameter types select this one overload.
 */
using _fenneTo.Utilities;
using _fenneTo.VRCore.UI;
using HarmonyLib;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(UIPanel))]
    [HarmonyPatch("FillDrawCall")]
    [HarmonyPatch(new[] { typeof(UIDrawCall), typeof(bool) })]
    class UIPanel_FillDrawCall_Patch
    {
        static void Prefix(UIDrawCall dc)
        {
            if (!_7DVRConfig.VRPlayer())
                return;

            if (!SuperShard.dirtyDrawCalls.Contains(dc))
            {
                SuperShard.dirtyDrawCalls.Add(dc);
            }
        }
    }
}
