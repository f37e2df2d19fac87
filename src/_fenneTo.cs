/*
 * Plugin entry point that reads configuration on load and stops if the mod is disabled. Otherwise
 * it applies Harmony patches and creates player objects that persist across scenes. Full VR starts
 * only when configuration asks for it and initialization succeeds. In every other case the mod
 * falls back to an ally mode with a player object but no VR GUI.
 */
using BepInEx;
using _fenneTo.Utilities;
using _fenneTo.Patches;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;
using UnityEngine;

namespace _fenneTo
{
    [BepInPlugin("org.bepinex.plugins.fenneTo", "fenneTo", "3.3.3.192")]
    public class fenneTo : BaseUnityPlugin
    {
        private BepInEx.Configuration.ConfigEntry<string> configGreeting;
        private BepInEx.Configuration.ConfigEntry<bool> configDisplayGreeting;

        GameObject vrPlayer;
        GameObject vrGui;
        GameObject vrCamera;

        void Awake()
        {
            UnityEngine.Debug.Log("Hello World!!!  I'm a mod that's compiled and loaded!!!");
            Logger.LogInfo("Hello World!!!!!");

            _7DVRConfig.InitializeConfiguration(Config);
            if (!_7DVRConfig.ModEnabled())
            {
                LogUtils.LogInfo("fenneTo Mod is disabled via configuration.");
                // Clearing enabled stops Unity calling Update on this plugin, and returning skips
                // patching entirely.
                enabled = false;
                return;
            }

            _7DVRHeldItemConfig.InitializeConfiguration();

            LogUtils.LogInfo("fenneTo Mod Awakens!");
            StartfenneTo();
        }

        void Update()
        {
        }

        private void StartfenneTo()
        {
            // If we are supposed to start in VR and initialize returns true...
            if (_7DVRConfig.VRPlayerFromConfig() && VRManager.InitializeVR())
            {
                // InitializeVR runs only when configuration asks for VR, since && stops at a false
                // first operand.
                VRManager.StartVR();
                _7DVRConfig.SetVRStarted(true);
                HarmonyPatcher.DoPatching();

                vrPlayer = new GameObject("VRPlayer");
                // Kept across scene loads so the player object persists.
                UnityEngine.Object.DontDestroyOnLoad(vrPlayer);
                vrPlayer.AddComponent<VRPlayer>();

                vrGui = new GameObject("VRGui");
                UnityEngine.Object.DontDestroyOnLoad(vrGui);
                vrGui.AddComponent<VRGUI>();
            }
            else
            {
                // Otherwise, we have a problem
                if (_7DVRConfig.VRPlayerFromConfig())
                {
                    LogUtils.LogError("Could not initialize VR though it was supposed to! See a Dr if this was not on purpose.");
                }

                // Ally the player with the mod
                LogUtils.LogInfo("Starting the Mod in VR Ally mode");
                // Patching and the player object are needed in both branches; only the VR branch
                // adds the GUI object.
                HarmonyPatcher.DoPatching();
                vrPlayer = new GameObject("VRPlayer");
                UnityEngine.Object.DontDestroyOnLoad(vrPlayer);
                vrPlayer.AddComponent<VRPlayer>();
            }
        }
    }
}
