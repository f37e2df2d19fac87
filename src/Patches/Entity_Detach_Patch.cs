/*
 * Before an entity detaches, checks whether it is the VR player's character. If so, it reparents
 * the VR rig under the character's transform. It then either destroys all super shards or moves
 * the UI panel and main shard under the rig, depending on the super-shard setting. Other entities
 * pass through unchanged.
 */
using _fenneTo.Utilities;
using HarmonyLib;
using _fenneTo.VRCore.UI;
using _fenneTo.VRCore;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(Entity))]
    [HarmonyPatch("Detach")]
    class Entity_Detach_Patch
    {
        static void Prefix(Entity __instance)
        {
            if (!_7DVRConfig.VRPlayer())
                return;

            if (__instance == VRPlayer._playerCharacter)
            {
                // Done first, so in the non-shard branch the UI panel and main shard end up under
                // a rig that already follows the character.
                VRPlayer.instance.transform.parent = VRPlayer._playerCharacter.transform;
                if (_7DVRConfig.UseSuperShards())
                {
                    SuperShard.DestroyAllSuperShards();
                }
                else
                {
                    VRGUI._uiPanel.transform.parent = VRPlayer.instance.transform;
                    VRGUI.mainShard.transform.parent = VRPlayer.instance.transform;
                }
            }
        }
    }
}
