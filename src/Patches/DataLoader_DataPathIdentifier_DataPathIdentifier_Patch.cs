/*
 * When the local player is in VR, the right and left boxing glove prefab names passed to the asset
 * path identifier constructor are swapped, so the path it builds points at the opposite-hand
 * asset. Every other asset name passes through unchanged.
 */
using _fenneTo.VRCore;
using _fenneTo.VRCore.Network;
using _fenneTo.Utilities;
using HarmonyLib;
using System;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(DataLoader.DataPathIdentifier))]
    [HarmonyPatch(MethodType.Constructor)]
    [HarmonyPatch(new Type[] { typeof(string), typeof(string), typeof(bool) })]
    class DataLoader_DataPathIdentifier_DataPathIdentifier_Patch
    {
        private static string boxingGloveRightString = "BoxingGloveRight.prefab";
        private static string boxingGloveLeftString = "BoxingGloveLeft.prefab";

        // Harmony runs this before the constructor, and assigning the ref parameter changes the
        // argument the constructor receives.
        static void Prefix(ref string _assetName)
        {
            if (!_7DVRConfig.VRPlayer()) { return; }

            // Do custom swapping of assets
            if (_assetName == boxingGloveRightString)
                _assetName = boxingGloveLeftString;
            else if (_assetName == boxingGloveLeftString)
                _assetName = boxingGloveRightString;
        }

        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer()) { return; }
        }
    }
}
