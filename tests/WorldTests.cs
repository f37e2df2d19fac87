using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Valve.VR;
using Xunit;
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;

// The VRoid mod's avatar manager on the player, as the code finds it: by its type name, with the model name field.
public class VRoid_AvatarManager : MonoBehaviour
{
    public string NET_ModelName = "Avatar";
}

namespace fenneTo.Tests
{
    public class WorldTests
    {
        public class WorldScenario : TestHost
        {
            readonly StringWriter log = new StringWriter();
            EntityPlayerLocal player;
            XUi menuXui;
            static readonly string[] Parts = { "ActualMenuQuad", "CuddleCompanionCube", "ControlsInfoPanel", "ThanksInfoPanel", "DonateInfoPanel", "PatreonInfoPanel", "CoffeeInfoPanel", "DocumentationInfoPanel" };
            static string F(params float[] v) => string.Join(" ", v.Select(x => ((float)Math.Round(x, 2) + 0f).ToString("0.##", CultureInfo.InvariantCulture)));

            // VR start at the main menu: the rig, the mod's menu scenery (its parts by name, side by side 2 m ahead), the mods
            // loaded, the menu's UI (root camera, soft cursor, window manager, XUi with a click sound), the cursor shown.
            public void Menu(string root)
            {
                Console.SetOut(log);
                RigFixture.SupplyRig(root);
                GameObject scenery = new GameObject("MainMenuScenery");
                scenery.SetActive(false);
                for (int i = 0; i < Parts.Length; i++)
                    RigFixture.Node(scenery.transform, "7DVR_MainMenuScenery_" + Parts[i]).localPosition = new Vector3(i * 1.5f - 3f, 1.2f, 2f);
                AssetBundle.Supply("MainMenuScenery", scenery);
                RigFixture.Pose(SteamVR_Input_Sources.Head, new Vector3(0f, 1.7f, 0f));
                RigFixture.Pose(SteamVR_Input_Sources.RightHand, new Vector3(0.3f, 1.2f, 0.4f));
                Application.dataPath = Path.Combine(root, "7DaysToDie_Data");
                Start(root, true, true);
                ModManager.LoadMods();
                Transform uiRoot = GameObject.Find("/UIRoot").transform;
                uiRoot.gameObject.AddComponent<Camera>();
                RigFixture.Node(uiRoot, "SoftCursor");
                Transform menu = RigFixture.Node(uiRoot, "GUI(Menu)");
                menu.gameObject.AddComponent<LocalPlayerUI>();
                menu.gameObject.AddComponent<GUIWindowManager>();
                menuXui = RigFixture.Node(menu, "NGUI Camera/XUi").gameObject.AddComponent<XUi>();
                menuXui.uiClickSound = new AudioClip { name = "click" };
                Cursor.visible = true;
                RunFrames(5);
            }

            // A second launch of the game, in flat mode.
            public void Launch(string root)
            {
                Application.dataPath = Path.Combine(root, "7DaysToDie_Data");
                Start(root, true, false);
            }

            public void Game()
            {
                player = RigFixture.StartGame();
                Cursor.visible = false;
                RunFrames(70);
            }

            int Panels(Func<InfoPanel, bool> rule) => InfoPanel.allInfoPanels.Count(rule);

            // Panels at their scenery spots, each with its own image; in game the scenery goes; back at the menu (the player
            // quit) the right laser aims at the controls panel and clicks once; the player confirms the dialog.
            public string MenuScenery()
            {
                Transform scenery = VRPlayer.vrMainMenuSceneryGO.transform;
                string s = Panels(p => p.panelGO.activeSelf && p.panelGO.GetComponent<Renderer>().material.mainTexture != null
                    && p.transform.position == scenery.FindInChildren("7DVR_MainMenuScenery_" + char.ToUpper(p.panelGO.name[0]) + p.panelGO.name.Substring(1)).position) + " "
                    + InfoPanel.allInfoPanels.Select(p => p.panelGO.GetComponent<Renderer>().material.mainTexture).Distinct().Count() + " ";
                Game();
                s += (VRPlayer.vrMainMenuSceneryGO == null) + " " + Panels(p => p.panelGO.activeSelf) + " ";
                GameManager.Instance.Disconnect();
                Cursor.visible = true;
                RunFrames(5);
                Transform holder = VRPlayer.rightPointer.steamLaserPointer.holder.transform;
                Quaternion aim = Quaternion.LookRotation(InfoPanel.allInfoPanels[0].transform.position - holder.position) * Quaternion.Inverse(Quaternion.LookRotation(holder.forward));
                SteamVR_Actions.default_Pose.SetPose(SteamVR_Input_Sources.RightHand, holder.position, aim, Vector3.zero);
                RunFrames(2);
                RigFixture.Press(SteamVR_Actions.default_InteractUI);
                s += Panels(p => p.panelGO.activeSelf) + " " + Audio.Manager.played.Count(c => c == "click") + " " + menuXui.playerUI.windowManager.IsWindowOpen(XUiC_MessageBoxWindowGroup.ID);
                ((XUiC_MessageBoxWindowGroup)menuXui.WindowGroups.Find(g => g.ID == XUiC_MessageBoxWindowGroup.ID).Controller).Confirm();
                return s + " " + string.Join(",", Application.openedURLs);
            }

            // The player changes the keyboard offsets; the game asks for text (a name field has focus), then no longer.
            public string Keyboard()
            {
                ConfigFile config = GameObject.Find("BepInEx_Manager").GetComponent<_fenneTo.fenneTo>().Config;
                foreach (var (key, value) in new[] { ("KeyboardXOffset", 0.5f), ("KeyboardYOffset", 1.2f), ("KeyboardZOffset", 0.8f) })
                {
                    config.TryGetEntry("UI", key, out ConfigEntry<float> entry);
                    entry.Value = value;
                }
                GUIWindowManager windows = menuXui.playerUI.windowManager;
                windows.inputActive = true;
                RunFrames(2);
                Vector3 at = VRPlayer._VRKeysGO.transform.position;
                string shown = VRPlayer._virtualKeyboard.gameObject.activeSelf + " " + VRPlayer._virtualKeyboard.disabled + " " + F(at.x, at.y, at.z);
                windows.inputActive = false;
                RunFrames(2);
                return shown + " " + VRPlayer._virtualKeyboard.gameObject.activeSelf + " " + VRPlayer._virtualKeyboard.disabled;
            }

            // Frames at a steady rate for some seconds: the LOD bias then, and the game's asset-unload timer (0 after a
            // collection, 1201 when one is asked for at the next UI open).
            string Fps(float fps, float seconds)
            {
                for (float t = 0f; t < seconds; t += 1f / fps)
                    EngineLoop.RunFrame(1f / fps);
                return F(QualitySettings.lodBias, GameManager.Instance.unloadAssetsDuration);
            }

            // The object quality setting is raised; the frame rate drops through the three tiers (bad, really bad,
            // terrible), each held past the wait, then recovers. Frames at the target (30) between tiers clear the
            // timers; before the terrible tier the game is paused a minute (past the wait between collections).
            public string DynamicPerformance()
            {
                _7DVRConfig.SetObjectQualityOverride(4f);
                string s = Fps(30, 1) + " | " + Fps(27, 6) + " | " + Fps(30, 1).Remove(0) + Fps(22, 6) + " | ";
                Time.timeScale = 0f;
                Fps(1, 60);
                Time.timeScale = 1f;
                return s + Fps(10, 6) + " | " + Fps(40, 6);
            }

            // Stamina runs low, then recovers; then RightControl+H, twice, with the game's post-processing on its eye camera.
            public string StatusEffects()
            {
                GameObject eye = player.cameraTransform.gameObject;
                eye.AddComponent<PostProcessLayer>();
                PostProcessVolume volume = eye.AddComponent<PostProcessVolume>();
                PostProcessProfile profile = volume.profile;
                profile.AddSettings<MotionBlur>();
                profile.AddSettings<AmbientOcclusion>();
                Camera weapon = RigFixture.Node(eye.transform, "WeaponCamera").gameObject.AddComponent<Camera>();
                player.Stamina = 15f;
                RunFrames(2);
                ScreenEffects.ScreenEffect grey = player.ScreenEffectManager.activeEffects.Find(e => e.Name == "Greyscale");
                string s = grey?.Intensity + " " + grey?.FadeTime + " ";
                player.Stamina = 60f;
                RunFrames(2);
                s += player.ScreenEffectManager.activeEffects.Count(e => e.Name == "Greyscale") + " ";
                foreach (bool down in new[] { true, false, true, false })
                {
                    Input.SetKey(KeyCode.RightControl, down);
                    Input.SetKey(KeyCode.H, down);
                    RunFrames(1);
                }
                return s + string.Join(",", profile.settings.Select(e => e.name + (e as Vignette)?.intensity.value)) + " " + weapon.enabled + " "
                    + (VRPlayer._defaultWeaponCamera == weapon) + " " + (GameObject.Find("VRPostProcessingManager_globalVolumeGO") != null) + " " + volume.enabled;
            }

            // A file of another mod in the game's Mods folder.
            public static void Put(string root, string path, string text)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, "Mods", path)));
                File.WriteAllText(Path.Combine(root, "Mods", path), text);
            }

            // SCore's lockpicking opens its lock (a root object with its own camera); the player walks 4.5 m away;
            // the finished lock is left inactive while snap-turn left (the pick's A key) is held in smooth turn mode.
            public string Lockpicking()
            {
                _7DVRConfig.SetTurnMode("Smooth");
                GameObject lockGO = new GameObject("Lockset_Door");
                RigFixture.Node(lockGO.transform, "LockCamera").gameObject.AddComponent<Camera>();
                RunFrames(2);
                Transform cam = VRPlayer._vrCam.transform;
                Vector3 local = cam.InverseTransformPoint(lockGO.transform.position);
                int Escapes() => WindowsInput.InputSimulator.Sent.Count(k => k == "KeyPress ESCAPE");
                string s = F(local.x, local.y, local.z, Vector3.Angle(lockGO.transform.forward, -cam.forward)) + " " + (lockGO.transform.parent == null) + " "
                    + lockGO.transform.Find("LockCamera").gameObject.activeSelf + " " + Escapes() + " ";
                RigFixture.Pose(SteamVR_Input_Sources.Head, new Vector3(0f, 1.7f, 4.5f));
                RunFrames(3);
                s += Escapes() > 0;
                SteamVR_Actions.main_snapTurnLeftAction.SetState(SteamVR_Input_Sources.RightHand, true);
                RunFrames(1);
                lockGO.SetActive(false);
                RunFrames(2);
                SteamVR_Actions.main_snapTurnLeftAction.SetState(SteamVR_Input_Sources.RightHand, false);
                RunFrames(1);
                return s + " " + (lockGO == null) + " " + string.Join(",", WindowsInput.InputSimulator.Sent.Where(k => k.EndsWith("VK_A")));
            }

            // The VRoid mod's avatar model on the player's body.
            Transform VRoidModel()
            {
                player.gameObject.AddComponent<VRoid_AvatarManager>();
                Transform model = RigFixture.Node(VRPlayer.fullBodyAnimator.transform, "VRoidModel");
                model.gameObject.AddComponent<Animator>();
                return model;
            }

            // The VRoid mod brings its avatar (head scale 1.2); the head is hidden (default), then shown by the setting.
            public string VRoidHead()
            {
                Transform model = VRoidModel();
                Transform head = RigFixture.Node(model, "Hips/Spine/Chest/Neck/Head");
                head.localScale = Vector3.one * 1.2f;
                RunFrames(40);
                string s = (VRPlayer.playerVRIK == VRPlayer.playerVRoidVRIK) + " " + F(head.localScale.x) + " ";
                _7DVRConfig.SetHeadVisibleEnabled(true);
                RunFrames(2);
                return s + F(head.localScale.x);
            }

            // The VRoid avatar's hands in its own naming (J_Bip_L_Hand, index 10 degrees; J_Bip_R_Hand, 30); left-handed mode:
            // the index fingers as rendered.
            public string VRoidLeftHandedFingers()
            {
                Transform model = VRoidModel();
                Transform Index(string side, float x)
                {
                    Transform index = RigFixture.Node(model, $"Hips/Spine/Chest/J_Bip_{side}_Hand/J_Bip_{side}_Index1/J_Bip_{side}_Index2/J_Bip_{side}_Index3").parent;
                    index.localEulerAngles = new Vector3(x, 0f, 0f);
                    return index;
                }
                Transform left = Index("L", 10f), right = Index("R", 30f);
                RunFrames(40);
                _7DVRConfig.SetLeftHandedMode(true);
                RunFrames(2);
                return Rendered(() => F(left.localEulerAngles.x, right.localEulerAngles.x));
            }
        }

        static T Run<T>(Func<WorldScenario, T> scenario, Action<string> before = null, bool game = true)
        {
            using (var world = new Isolated<WorldScenario>())
            {
                string root = TestHost.NewGameFolder();
                before?.Invoke(root);
                world.Value.Menu(root);
                if (game) world.Value.Game();
                return scenario(world.Value);
            }
        }

        [Fact]
        public void MenuSceneryPanelsAndOneUrlDialogPerClick() =>
            Assert.Equal("6 6 True 0 6 1 True https://docs.example/controls", Run(w => w.MenuScenery(), game: false));

        [Fact]
        public void KeyboardShownForTextInputAtTheSavedOffsets() =>
            Assert.Equal("True False 0.5 1.2 0.8 False True", Run(w => w.Keyboard(), game: false));

        [Fact]
        public void LodBiasFollowsFrameRateTiersAndCollectsGarbage() =>
            Assert.Equal("4 0 | 3.9 0 | 1.8 1201 | 0.5 0 | 1 0", Run(w => w.DynamicPerformance()));

        [Fact]
        public void TiredGreyscaleAndPostProcessingDebugKey() =>
            Assert.Equal("1 2 0 Vignette1 False True True True", Run(w => w.StatusEffects()));

        [Fact]
        public void OtherModsToolbeltWhitelistAndLockpicking()
        {
            string root = null;
            // The game folder before the start: Darkness Falls' toolbelt image, Afterlife's mod whitelist, SCore.
            Assert.Equal("0 0 0.5 0 True False 0 True True KeyDown VK_A,KeyUp VK_A", Run(w => w.Lockpicking(), r =>
            {
                WorldScenario.Put(root = r, "0-DarknessFallsCore/UI/Toolbelt/Toolbelt1.png", "DF");
                WorldScenario.Put(r, ".ModAgent/Mods.txt", "SomeMod");
                WorldScenario.Put(r, "0-SCore/ModInfo.xml", "<xml><Name value=\"0-SCore_sphereii\"/></xml>");
            }));
            using (var again = new Isolated<WorldScenario>())
                again.Value.Launch(root);
            Assert.Equal(File.ReadAllBytes(Path.Combine(root, "Mods/7DVR/OtherFiles/ExtraImages/DFToolbeltForVR/Toolbelt1.png")),
                File.ReadAllBytes(Path.Combine(root, "Mods/0-DarknessFallsCore/UI/Toolbelt/Toolbelt1.png")));
            Assert.Equal("SomeMod" + Environment.NewLine + "7DVR", File.ReadAllText(Path.Combine(root, "Mods/.ModAgent/Mods.txt")));
        }

        static void VRoidMod(string root) => WorldScenario.Put(root, "VRoidMod/ModInfo.xml", "<xml><Name value=\"VRoidMod\"/></xml>");

        [Fact]
        public void VRoidFingersSwapHandsInLeftHandedMode() =>
            Assert.Equal("30 10", Run(w => w.VRoidLeftHandedFingers(), VRoidMod));

        [Fact]
        public void VRoidHeadShownAgainAtItsOwnScale() =>
            Assert.Equal("True 0 1.2", Run(w => w.VRoidHead(), VRoidMod));
    }
}
