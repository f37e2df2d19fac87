/*
 * Checks what the plug-in does at start for each mix of mod enabled, VR requested and headset
 * present. It checks whether VR mode is on and whether the upscaler default reads 0 (patched) or 1
 * (mod disabled). It also checks which of the VRPlayer and VRGui objects exist. The last test
 * shows that another Harmony instance cannot remove the plug-in's patches by its ID, yet can still
 * patch and unpatch its own.
 */
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;
using _fenneTo.Utilities;

namespace fenneTo.Tests
{
    public class StartTests
    {
        public class StartScenario : TestHost
        {
            public bool Exists(string name) => GameObject.Find(name) != null;
            public bool PluginEnabled() => GameObject.Find("BepInEx_Manager").GetComponent<_fenneTo.fenneTo>().enabled;
            public bool VRPlayer() => _7DVRConfig.VRPlayer();
            public void LoadScene(string name) => EngineLoop.LoadScene(name);
            public int DefaultUpscalerMode() => GameOptionsPlatforms.DefaultUpscalerMode;

            /// <summary>A VR start with no headset connected: the log.</summary>
            public string StartWithoutHeadset(string root)
            {
                // The captured log replaces the console for the rest of the isolated run, so the
                // error line can be searched afterwards.
                var log = new StringWriter();
                System.Console.SetOut(log);
                Unity.XR.OpenVR.OpenVRLoader.headsetConnected = false;
                Start(root, modEnabled: true, vrPlayer: true);
                return log.ToString();
            }

            public bool SwitchingToThirdPersonLeavesFirstPerson()
            {
                // Returns false when the player stays in first person after asking for third
                // person, as the VR test expects.
                EntityPlayerLocal player = new GameObject("Player").AddComponent<EntityPlayerLocal>();
                player.SwitchFirstPersonView(false);
                return !player.bFirstPersonView;
            }

            /// <summary>
            /// A Harmony postfix: writing through ref __result replaces the getter's result with 2.
            /// </summary>
            public static void ReturnTwo(ref int __result) => __result = 2;

            /// <summary>
            /// Another mod asks to unpatch the plug-in's id, then patches and unpatches its own.
            /// </summary>
            public string UnpatchByOtherMods()
            {
                // Unpatching under the plug-in's ID from another instance must leave its patches
                // in effect, so the upscaler still reads 0 and the view switch is still refused.
                Harmony other = new Harmony("other.mod");
                other.UnpatchID("com.fenneto.patches");
                string afterRefusal = DefaultUpscalerMode() + " " + SwitchingToThirdPersonLeavesFirstPerson();
                other.Patch(AccessTools.PropertyGetter(typeof(GameOptionsPlatforms), "DefaultUpscalerMode"),
                    postfix: new HarmonyMethod(typeof(StartScenario).GetMethod(nameof(ReturnTwo))));
                string patched = DefaultUpscalerMode().ToString();
                // After the other mod removes its own postfix, the value falls back to 0 rather
                // than 1, so the plug-in's patch survived.
                other.UnpatchID("other.mod");
                return afterRefusal + " " + patched + " " + DefaultUpscalerMode();
            }
        }

        [Fact]
        public void VRModeStartsVRPatchesAndCreatesBothPersistentObjects()
        {
            string root = TestHost.NewGameFolder();
            using (var host = new Isolated<StartScenario>())
            {
                host.Value.Start(root, modEnabled: true, vrPlayer: true);
                Assert.True(File.Exists(TestHost.PluginConfigPath(root)));
                // The config file is written with its defaults at start, including the vignette
                // setting.
                Assert.Contains("ComfortEnableVignette", File.ReadAllText(TestHost.PluginConfigPath(root)));
                Assert.True(host.Value.VRPlayer());
                Assert.Equal(0, host.Value.DefaultUpscalerMode());
                // VRGui is checked only after the World scene has loaded.
                host.Value.LoadScene("World");
                Assert.True(host.Value.Exists("VRPlayer"));
                Assert.True(host.Value.Exists("VRGui"));
            }
        }

        [Fact]
        public void AllyModePatchesAndCreatesOnlyTheVRPlayerObject()
        {
            using (var host = new Isolated<StartScenario>())
            {
                // Without VR, the patches are still applied and VRPlayer exists, but there is no
                // VRGui.
                host.Value.Start(TestHost.NewGameFolder(), modEnabled: true, vrPlayer: false);
                Assert.False(host.Value.VRPlayer());
                Assert.Equal(0, host.Value.DefaultUpscalerMode());
                Assert.True(host.Value.Exists("VRPlayer"));
                Assert.False(host.Value.Exists("VRGui"));
            }
        }

        [Fact]
        public void VRWithoutAHeadsetStartsInAllyMode()
        {
            using (var host = new Isolated<StartScenario>())
            {
                // With VR requested and no headset, the plug-in logs this error and falls back to
                // the non-VR mode.
                Assert.Contains("[Error  :   fenneTo] Could not initialize VR though it was supposed to!", host.Value.StartWithoutHeadset(TestHost.NewGameFolder()));
                Assert.False(host.Value.VRPlayer());
                Assert.Equal(0, host.Value.DefaultUpscalerMode());
                Assert.True(host.Value.Exists("VRPlayer"));
                Assert.False(host.Value.Exists("VRGui"));
            }
        }

        [Fact]
        public void DisabledModPatchesNothingAndCreatesNothing()
        {
            using (var host = new Isolated<StartScenario>())
            {
                host.Value.Start(TestHost.NewGameFolder(), modEnabled: false, vrPlayer: true);
                Assert.False(host.Value.PluginEnabled());
                // 1 is the unpatched upscaler default, against 0 whenever the plug-in has patched
                // it.
                Assert.Equal(1, host.Value.DefaultUpscalerMode());
                Assert.False(host.Value.Exists("VRPlayer"));
                Assert.False(host.Value.Exists("VRGui"));
            }
        }

        [Fact]
        public void PatchesHoldInVRAndOtherModsCannotUnpatchThem()
        {
            using (var host = new Isolated<StartScenario>())
            {
                host.Value.Start(TestHost.NewGameFolder(), modEnabled: true, vrPlayer: true);
                Assert.Equal("0 False 2 0", host.Value.UnpatchByOtherMods());
            }
        }
    }
}
