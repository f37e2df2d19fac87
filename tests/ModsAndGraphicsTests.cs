/*
 * Tests mod loading, the video options lock, menu music, the splash screen and the VR camera
 * against a scripted game. The mod test writes an install folder of ModInfo.xml files and emitted
 * assemblies. It has the game load them, then reads back the load order, the recognised mods and
 * whether a type in one assembly was patched. The other scenario methods build UI or camera
 * objects by hand, run frames and return one space-separated string. The video test runs that
 * scenario for a VR player and a flat one and expects different strings.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using Xunit;
using _fenneTo.Utilities;

namespace fenneTo.Tests
{
    public class ModsAndGraphicsTests
    {
        public class ModsAndGraphicsScenario : TestHost
        {
            /// <summary>
            /// The game loads its mods from the install folder's Mods, as at start (after BepInEx loaded the plug-in).
            /// </summary>
            public string LoadMods(string gameRoot)
            {
                // Points the data path into the test's install folder, so mod loading looks there.
                Application.dataPath = Path.Combine(gameRoot, "7DaysToDie_Data");
                ModManager.LoadMods();
                // Mod names in load order, whether TFP_Harmony counts as loaded, whether its
                // TFPHarmonyLib assembly is in the domain, the recognised overhaul and menu mod,
                // and whether any patched method belongs to OutlineEffect. The test expects
                // "Afterlife,zSMXmenu,7DVR True False Afterlife zSMXmenu True": TFP_Harmony absent
                // from the list and its assembly never loaded, yet reported as loaded, with 7DVR
                // last.
                return string.Join(",", ModManager.loadedMods.list.Select(m => m.Name)) + " " + ModManager.ModLoaded("TFP_Harmony")
                    + " " + AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "TFPHarmonyLib")
                    + " " + _7DVRConfig.GetRecognizedOverhaul() + " " + _7DVRConfig.GetRecognizedMenuMod()
                    + " " + Harmony.GetAllPatchedMethods().Any(m => m.DeclaringType.FullName == "AL.GFX.Outlines.OutlineEffect");
            }

            /// <summary>
            /// Eight option combos as one character each, '1' enabled and '0' disabled, in the
            /// fixed order vsync, anti-aliasing, reflection quality, reflected shadows, motion
            /// blur, SS reflections, object quality, upscaler mode.
            /// </summary>
            static string Enabled(XUiC_OptionsVideo o) => string.Concat(new[] { o.comboVSync.enabled, o.comboAntiAliasing.enabled, o.comboReflectionQuality.enabled,
                o.comboReflectedShadows.enabled, o.comboMotionBlur.enabled, o.comboSSReflections.enabled, o.comboObjectQuality.enabled, o.comboUpscalerMode.enabled }.Select(e => e ? '1' : '0'));

            /// <summary>
            /// The player opens the video options, picks the "High" preset, later turns the lock off and reopens
            /// them; then the renderer's dynamic resolution is set, the menu music runs and the splash screen wakes.
            /// </summary>
            public string VideoOptionsMusicAndSplash()
            {
                // The game has loaded its mods before it builds its UI.
                RigFixture.InstallMod(BepInEx.Paths.GameRootPath);
                ModManager.LoadMods();
                // The UI is built by hand: an XUi under a LocalPlayerUI, with the video options
                // added as a window group and opened.
                LocalPlayerUI ui = new GameObject("PlayerUI").AddComponent<LocalPlayerUI>();
                XUi xui = new GameObject("XUi").AddComponent<XUi>();
                xui.transform.SetParent(ui.transform, false);
                var options = (XUiC_OptionsVideo)xui.AddWindowGroup(new XUiWindowGroup("optionsVideo", new XUiC_OptionsVideo())).Controller;
                ui.windowManager.Open("optionsVideo", true, false, true);
                string result = Enabled(options);
                options.comboQualityPreset.ChangeValue("High");
                // The readout after picking "High" is the eight enable flags followed by the
                // anti-aliasing pref; the VR run expects "000000000", all locked with mode 0, and
                // the flat run expects "111111113".
                result += " " + Enabled(options) + GamePrefs.GetInt(EnumGamePrefs.OptionsGfxAAMode);
                _7DVRConfig.SetLockVRUnfriendlyOptions(false);
                ui.windowManager.Close("optionsVideo");
                // Closing and reopening makes the third reading come from a fresh open after the
                // lock was turned off.
                ui.windowManager.Open("optionsVideo", true, false, true);
                // In the VR run "1111110103" splits into flags 11111101 (all but object quality
                // enabled), vsync 0 and motion blur 3.
                result += " " + Enabled(options) + GamePrefs.GetInt(EnumGamePrefs.OptionsGfxVsync) + GamePrefs.GetInt(EnumGamePrefs.OptionsGfxMotionBlur);
                GameRenderManager renderManager = new GameRenderManager();
                // A requested scale of 0.5; the VR run expects the scale to read -1, the flat run
                // 0.5.
                renderManager.SetDynamicResolution(0.5f);
                BackgroundMusicMono music = new GameObject("BackgroundMusic").AddComponent<BackgroundMusicMono>();
                RunFrames(2);
                SplashScreenScript splash = new GameObject("Splash").AddComponent<SplashScreenScript>();
                // The VR run expects the music not playing, no splash played and SceneGame active;
                // the flat run expects both to be True.
                return result + " " + renderManager.dynamicResolutionScale.ToString(CultureInfo.InvariantCulture) + " " + music.isPlaying
                    + " " + splash.splashPlayed + " " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            }

            /// <summary>
            /// A game starts with one local player whose camera has the game's first-person camera; another
            /// camera was made first. The game then asks for third person and draws the crosshair.
            /// </summary>
            public string CameraAndView()
            {
                EngineLoop.LoadScene("World");
                // A second camera made before the player's, so Camera.main has more than one
                // candidate.
                new GameObject("OtherCamera").AddComponent<Camera>();
                GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();
                World world = new World();
                EntityPlayerLocal player = new GameObject("Player").AddComponent<EntityPlayerLocal>();
                player.entityId = 171;
                player.cameraTransform = new GameObject("Camera").transform;
                player.cameraTransform.SetParent(player.transform, false);
                Camera camera = player.cameraTransform.gameObject.AddComponent<Camera>();
                vp_FPCamera fpCamera = player.cameraTransform.gameObject.AddComponent<vp_FPCamera>();
                world.AddPlayer(player);
                gameManager.StartGame(world);
                RunFrames(10);
                player.SetFirstPersonView(false, true);
                player.guiDrawCrosshair(true);
                // The test expects "True True 0 False": Camera.main is the player's camera, the
                // view stays first person after third person was asked for, the bob spring's y is
                // 0 and no crosshair was drawn.
                return (Camera.main == camera) + " " + player.bFirstPersonView + " " + fpCamera.m_PositionSpring.State.y.ToString(CultureInfo.InvariantCulture) + " " + player.crosshairDrawn;
            }
        }

        static string AddMod(string gameRoot, string folder, string name)
        {
            // Creates Mods/folder under the root with a ModInfo.xml holding only the Name, and
            // returns the folder for the assembly or files to go in.
            string dir = Path.Combine(gameRoot, "Mods", folder);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "ModInfo.xml"), "<xml><Name value=\"" + name + "\" /></xml>");
            return dir;
        }

        /// <summary>
        /// Writes a mod's assembly; with a type name, the type gets a public instance method
        /// UpdateMaterialsPublicProperties (what the plug-in patches in Afterlife).
        /// </summary>
        static void AddAssembly(string dir, string name, string typeName = null)
        {
            // With Save access and dir as the output folder, the assembly is written to disk by
            // Save below as name.dll.
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, dir);
            ModuleBuilder module = assembly.DefineDynamicModule(name, name + ".dll");
            if (typeName != null)
            {
                TypeBuilder type = module.DefineType(typeName, TypeAttributes.Public);
                // The method body is a lone ret, so it does nothing; it only needs to exist to be
                // patched.
                type.DefineMethod("UpdateMaterialsPublicProperties", MethodAttributes.Public).GetILGenerator().Emit(OpCodes.Ret);
                type.CreateType();
            }
            assembly.Save(name + ".dll");
        }

        [Fact]
        public void ModLoadingSkipsTfpHarmonyKeeps7DVRLastRecognisesModsAndPatchesThem()
        {
            string root = TestHost.NewGameFolder();
            // TFP_Harmony is given the assembly TFPHarmonyLib, which the test expects never to be
            // loaded.
            AddAssembly(AddMod(root, "0_TFP_Harmony", "TFP_Harmony"), "TFPHarmonyLib");
            string images = Path.Combine(AddMod(root, "7DVR", "7DVR"), "Config", "Images");
            Directory.CreateDirectory(images);
            // Two logo images with different contents; after loading, 7DVRLogo.png is expected to
            // hold "vr", the VR image's text.
            File.WriteAllText(Path.Combine(images, "7DVR_VR.png"), "vr");
            File.WriteAllText(Path.Combine(images, "7DVR_Flat.png"), "flat");
            AddAssembly(AddMod(root, "Afterlife", "Afterlife"), "Afterlife", "AL.GFX.Outlines.OutlineEffect");
            // A mod folder with no assembly, only ModInfo.xml.
            AddMod(root, "zSMXmenu", "zSMXmenu");
            using (var host = new Isolated<ModsAndGraphicsScenario>())
            {
                // Started with a VR player, so the loader and the logo see VR mode.
                host.Value.Start(root, modEnabled: true, vrPlayer: true);
                Assert.Equal("Afterlife,zSMXmenu,7DVR True False Afterlife zSMXmenu True", host.Value.LoadMods(root));
                Assert.Equal("vr", File.ReadAllText(Path.Combine(images, "7DVRLogo.png")));
            }
        }

        [Fact]
        public void VideoOptionsAreLockedInVRAndLeftToTheGameInAllyMode()
        {
            using (var host = new Isolated<ModsAndGraphicsScenario>())
            {
                host.Value.Start(TestHost.NewGameFolder(), modEnabled: true, vrPlayer: true);
                Assert.Equal("00000000 000000000 1111110103 -1 False False SceneGame", host.Value.VideoOptionsMusicAndSplash());
            }
            using (var host = new Isolated<ModsAndGraphicsScenario>())
            {
                // The same scenario without a VR player, for comparison with the VR run above.
                host.Value.Start(TestHost.NewGameFolder(), modEnabled: true, vrPlayer: false);
                Assert.Equal("11111111 111111113 1111111113 0.5 True True SceneGame", host.Value.VideoOptionsMusicAndSplash());
            }
        }

        [Fact]
        public void VRKeepsFirstPersonWithoutBobOrFlatCrosshairAndMainCameraIsThePlayers()
        {
            using (var host = new Isolated<ModsAndGraphicsScenario>())
            {
                host.Value.Start(TestHost.NewGameFolder(), modEnabled: true, vrPlayer: true);
                Assert.Equal("True True 0 False", host.Value.CameraAndView());
            }
        }
    }
}
