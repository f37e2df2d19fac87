using _fenneTo.Utilities;
using HarmonyLib;
using UnityEngine;
using Valve.VR;
using static Valve.VR.SteamVR_Events;
using static Valve.VR.InteractionSystem.Hand;

namespace _fenneTo.Patches
{
    //patch to make single action sets for Steam input work in Steam VR input
    //normally Hand.OnInputFocus would deactivate action sets when using
    //single action sets. This would deactivate our secondary input which 
    //also uses action sets. This avoids deactivating action sets and instead
    //just deactivates the hands.
    [HarmonyPatch(typeof(Valve.VR.InteractionSystem.Hand))]
    [HarmonyPatch("OnInputFocus")]
    class Hand_OnInputFocus_Patch
    {
        /// <summary>
        /// Returning false skips the original OnInputFocus completely in VR, so the action sets
        /// stay active.
        /// </summary>
        static bool Prefix()
        {
            //disable default behavior for supporting single sets for Steam input
            if (!_7DVRConfig.VRPlayer())
                return true;

            //just don't do anything
            return false;
        }
    }
}
