/*
 * Adjusts prefabs that BlockShapeModelEntity.getPrefab returns, after the original runs. In VR,
 * the wall-torch and player wall-torch prefabs get their flames_large child moved to layer 0. In
 * every mode, the national park sign prefab gets a texture loaded from a PNG in the streaming
 * assets folder. That texture is set on the shared material of each child renderer.
 */
using System.IO;
using HarmonyLib;
using UnityEngine;
using _fenneTo.Utilities;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(BlockShapeModelEntity))]
    [HarmonyPatch("getPrefab")]
    class BlockShapeModelEntity_getPrefab_Patch
    {
        private static readonly string torchPrefabName = "@:Entities/Lighting/torch_wallPrefab.prefab"; 
        private static readonly string playerTorchPrefabName = "@:Entities/Lighting/torch_wall_playerPrefab.prefab"; 
        private static readonly string sign_national_parkPrefabName = "@:Entities/StreetSigns/sign_national_parkPrefab.prefab";
        /// <summary>
        /// Static and replaced with a new texture each time the sign prefab is fetched and the PNG
        /// exists.
        /// </summary>
        static Texture2D newTex;
        static void Postfix(ref string ___modelNameWithPath, Transform __result )
        {
            if (_7DVRConfig.VRPlayer())
            {
                if (___modelNameWithPath == torchPrefabName || ___modelNameWithPath == playerTorchPrefabName)
                {
                    if (__result != null)
                    {
                        Transform flameLarge = __result.FindInChildren("flames_large");
                        if (flameLarge != null)
                        {
                            // Layer 0 is Unity's Default layer, so the flames render with whatever
                            // cameras and lights cover that layer.
                            flameLarge.gameObject.layer = 0;
                        }
                    }
                }
            }
            // Unlike the torch check, this runs in both VR and flat mode.
            if (___modelNameWithPath == sign_national_parkPrefabName)
            {
                LogUtils.LogDebug("About to do something cool!");
                var path = Application.streamingAssetsPath + "/Sign/BrareNiaTag.png";
                if (File.Exists(path))
                {
                    byte[] fileData = File.ReadAllBytes(path);
                    // The 2048 size is only an initial value, because Unity's LoadImage resizes
                    // the texture to the image's own dimensions.
                    newTex = new Texture2D(2048, 2048);
                    newTex.LoadImage(fileData);

                    foreach (Renderer r in __result.gameObject.GetComponentsInChildren<Renderer>())
                    {
                        // Setting sharedMaterial changes the material asset, so every object using
                        // that material shows the new texture, not just this instance.
                        r.sharedMaterial.mainTexture = newTex;
                    }
                }
            }
        }
    }
}
