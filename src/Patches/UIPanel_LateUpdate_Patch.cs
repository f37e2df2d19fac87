using HarmonyLib;
using _fenneTo.VRCore;
using _fenneTo.Utilities;
using UnityEngine;
using _fenneTo.VRCore.UI;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(UIPanel))]
    [HarmonyPatch("LateUpdate")]
    class UIPanel_LateUpdate_Patch
    {
        static bool runPostfixStuff = false;
        /// <summary>
        /// This only runs for VR with super shards. A panel already updated this frame skips its
        /// update.
        /// </summary>
        static bool Prefix(int ___mUpdateFrame)
        {
            if (!_7DVRConfig.VRPlayer())
                return true;
            if (!_7DVRConfig.UseSuperShards())
                return true;

            if (___mUpdateFrame == Time.frameCount)
            {
                return false; //don't update anymore because we have already updated in CombineSuperShards
            }
            // The order matters here. The draw call objects go back to the origin before the
            // original update, and back to the shards in the postfix.
            SuperShard.MoveAllDrawCallGOsBackToOrigin(); //UIPanel needs the drawCalls' transform gameobjects back at origin so it can properly update the draw calls for rendering
            runPostfixStuff = true;
            return true; //allow the original update logic to execute so that visible players will work. will pretty much work for palyers that are within 30 meters
        }
        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer())
                return;

            if (!_7DVRConfig.UseSuperShards())
                return;

            // The postfix only acts when this frame's prefix let the original update run.
            if (runPostfixStuff)
            {
                SuperShard.UpdateSuperShards();
                SuperShard.MoveAllDrawCallGOsToSuperShards();

                runPostfixStuff = false;
            }
        }
    }
}
