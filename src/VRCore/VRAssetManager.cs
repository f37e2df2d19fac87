/*
 * GetAsset calls Initialize itself, so callers need no separate load step. The bundle handle is
 * kept in a static field and reused for every lookup.
 */
using System.IO;
using BepInEx;
using UnityEngine;
using _fenneTo.Utilities;

namespace _fenneTo.VRCore
{
    /// <summary>
    /// Loads the mod's asset bundle (prefabs, materials, shaders) once and hands out its assets by name.
    /// </summary>
    public static class VRAssetManager
    {
        /// <summary>
        /// Built from Paths.GameRootPath when the type initialises, so later changes to the root
        /// are not picked up.
        /// </summary>
        public static readonly string ASSET_BUNDLE_PATH = Path.Combine(Paths.GameRootPath, "Mods", "7DVR", "Resources", "7dvr.assets");

        private static AssetBundle _assetBundle;

        public static void Initialize()
        {
            // A failed load leaves the field null, so the next call retries and logs again.
            if (_assetBundle != null)
            {
                return;
            }
            _assetBundle = AssetBundle.LoadFromFile(ASSET_BUNDLE_PATH);
            if (_assetBundle == null)
            {
                LogUtils.LogError("Could not load the asset bundle " + ASSET_BUNDLE_PATH);
            }
        }

        public static T GetAsset<T>(string name) where T : Object
        {
            Initialize();
            // Null when the bundle did not load, which then reaches the not-found log.
            T asset = _assetBundle?.LoadAsset<T>(name);
            if (asset == null)
            {
                LogUtils.LogError("Asset not found in the bundle: " + name);
            }
            return asset;
        }
    }
}
