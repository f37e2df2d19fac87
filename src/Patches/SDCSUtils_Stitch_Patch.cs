using _fenneTo.Utilities;
using HarmonyLib;
using UnityEngine;
using _fenneTo.VRCore;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(SDCSUtils))]
    [HarmonyPatch("Stitch")]
    class SDCSUtils_Stitch_Patch
    {
        /// <summary>
        /// This prefix returns in either case and has no effect.
        /// </summary>
        static void Prefix()
        {
            if (!_7DVRConfig.VRPlayer())
                return;
        }

        static void Postfix(GameObject parentObj, EModelSDCS emodel)
        {
            if (!_7DVRConfig.VRPlayer())
                return;

            GameObject possibleLocalPlayerBody = null;
            // Only ragdoll objects are walked three parents up to find the owning body. If any of
            // those parents is missing, the walk throws.
            if (parentObj.name.Contains("Ragdoll"))
            {
                possibleLocalPlayerBody = parentObj.transform.parent.parent.parent.gameObject;
            }

            if (possibleLocalPlayerBody != null)
            {
                // Bodies whose name contains "prefab" are left out of both lists.
                if (!possibleLocalPlayerBody.name.Contains("prefab"))
                {
                    if (possibleLocalPlayerBody.GetComponent<EntityPlayerLocal>() != null)
                    {
                        //This is the local player's full body render
                        //we will add all the renderers from this gameobject into a list for 
                        //changing the layer and other stuff for shadows
                        foreach (Renderer renderer in parentObj.GetComponentsInChildren<Renderer>())
                        {
                            // Stores each renderer's GameObject, skipping ones already listed, so
                            // repeated stitches do not add duplicates.
                            if (!VRPlayer.localPlayerFullBodyGOsForLayerFix.Contains(renderer.gameObject))
                            {
                                VRPlayer.localPlayerFullBodyGOsForLayerFix.Add(renderer.gameObject);
                            }
                        }
                    }
                    else
                    {
                        //This is some other player's full body render. That's cool too.
                        if (!VRPlayer.otherPlayerFullBodyGOsForLayerFix.Contains(parentObj))
                        {
                            // For other players the stitched parent object itself is stored, not
                            // its individual renderers.
                            VRPlayer.otherPlayerFullBodyGOsForLayerFix.Add(parentObj);
                        }
                    }
                }
            }

            // Clearing these flags after every stitch makes the handling that uses them run again
            // for the newly stitched model.
            VRPlayer.nerdCageHandled = false;
            VRPlayer.raiderShoulderHandled = false;

        }
    }
}
