using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BepInEx;
using UnityEngine;
using Valve.VR;
using Xunit;
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;

namespace fenneTo.Tests
{
    public class GuiTests
    {
        public class GuiScenario : TestHost
        {
            [DllImport("user32.dll")]
            static extern short GetAsyncKeyState(int vKey);

            static string F(params float[] values) => string.Join(" ", Array.ConvertAll(values, v => v.ToString("0.00", CultureInfo.InvariantCulture)));
            static string F(Vector3 v) => F(v.x, v.y, v.z);
            static XUi PlayerXUi => LocalPlayerUI.GetUIForPrimaryPlayer().xui;
            public void Press(string button) => ((XUiC_SimpleButton)PlayerXUi.GetWindow("7DVROptions").Controller.GetChildById(button)).Press(0);

            /// <summary>VR start with the test rig; the UI root as NGUI keeps it (a panel, the screen 2 units high).</summary>
            Transform Boot(string root)
            {
                RigFixture.SupplyRig(root);
                Application.dataPath = Path.Combine(root, "7DaysToDie_Data");
                Start(root, modEnabled: true, vrPlayer: true);
                Transform ui = GameObject.Find("UIRoot").transform;
                ui.localScale = Vector3.one * (2f / Screen.height);
                ui.gameObject.AddComponent<UIPanel>();
                return ui;
            }

            /// <summary>A HUD window: a panel with one widget (pixels, from the screen centre).</summary>
            static void HudWindow(string name, float x, float y, int width, int height)
            {
                Transform t = RigFixture.Node(PlayerXUi.transform, name);
                t.localPosition = new Vector3(x, y, 0f);
                UIPanel panel = t.gameObject.AddComponent<UIPanel>();
                RigFixture.Node(t, "content").gameObject.AddComponent<UITexture>().SetDimensions(width, height);
                PlayerXUi.AddWindowGroup(new XUiWindowGroup(name, new XUiController { ViewComponent = new XUiV_Window(name) { Panel = panel } }));
            }

            /// <summary>The game loads its mods and shows its menu UI.</summary>
            public void MainMenu(string root)
            {
                Transform gui = RigFixture.Node(Boot(root), "GUI(Player1)");
                ModManager.LoadMods();
                gui.gameObject.AddComponent<LocalPlayerUI>().isPrimaryUI = true;
                gui.gameObject.AddComponent<GUIWindowManager>();
                RigFixture.Node(gui, "NGUI Camera/XUi").gameObject.AddComponent<XUi>();
                RunFrames(70);
            }

            /// <summary>A game with the player's UI settings and HUD windows, in play (cursor hidden).</summary>
            public void Game(string root, bool superShards, string uiMode)
            {
                Boot(root);
                _7DVRConfig.SetUseSuperShards(superShards);
                _7DVRConfig.SetUIMode(uiMode);
                RigFixture.StartGame();
                HudWindow("HUDLeftStatBars", -800f, -300f, 300, 120);
                HudWindow("windowToolbelt", 0f, -480f, 800, 100);
                HudWindow("windowCompass", 0f, 500f, 600, 40);
                SteamVR_Actions.default_Pose.SetPose(SteamVR_Input_Sources.LeftHand, new Vector3(-0.2f, 1.1f, 0.3f), Quaternion.identity, Vector3.zero);
                Cursor.visible = false;
                RunFrames(10);
            }

            /// <summary>The right controller turned until its laser points at the target.</summary>
            void Aim(Vector3 target)
            {
                for (int i = 0; i < 4; i++)
                {
                    Transform hand = VRPlayer._rightHand.transform, holder = VRPlayer.rightPointer.steamLaserPointer.holder.transform;
                    Quaternion world = Quaternion.LookRotation(target - holder.position) * Quaternion.Inverse(holder.rotation) * hand.rotation;
                    SteamVR_Actions.default_Pose.SetPose(SteamVR_Input_Sources.RightHand, new Vector3(0.2f, 1.2f, 0.3f), Quaternion.Inverse(hand.parent.rotation) * world, Vector3.zero);
                    RunFrames(1);
                }
            }

            string Mouse() => F(SoftwareCursor.simulatedMousePosition.x, SoftwareCursor.simulatedMousePosition.y);
            static string GameMouse() => F(Input.mousePosition.x, Input.mousePosition.y);

            /// <summary>The laser on the menu panel, clicked: mouse, the game's mouse, cursor in NGUI's space, click sent.</summary>
            public string LaserOnMenuPanel()
            {
                Aim(VRGUI._uiPanelForMainMenu.transform.TransformPoint(new Vector3(0.25f, -0.1f, 0f)));
                GetAsyncKeyState(1);
                RigFixture.Press(SteamVR_Actions.default_InteractUI);
                Transform cursor = GameObject.Find("7DVR Soft Cursor").transform;
                return Mouse() + " " + GameMouse() + " " + F(cursor.position.x, cursor.position.y) + " " + (GetAsyncKeyState(1) & 1);
            }

            static string Window(GameObject panel)
            {
                Material m = panel.GetComponent<Renderer>().sharedMaterial;
                return F(m.mainTextureOffset.x, m.mainTextureOffset.x + m.mainTextureScale.x);
            }

            /// <summary>Each classic shard: parent, part of the UI its copy of the panel shows (left, right); the full panel's part.</summary>
            public string ClassicShards() => string.Join("; ", VRGUI.allShardGOs.Select(go => go.name + " " + go.transform.parent.name + " " + Window(go.transform.GetChild(0).gameObject)))
                + "; panel " + Window(VRGUI._uiPanel);

            public string Shown(bool menuOpen)
            {
                Cursor.visible = menuOpen;
                RunFrames(1);
                return string.Join(" ", VRGUI.allShardGOs.Append(VRGUI._uiPanel).Where(go => go.activeSelf).Select(go => go.name));
            }

            /// <summary>A shot, then the options' "adjust toolbelt shard" button: shard layers, toolbelt loose.</summary>
            public string ShotThenAdjustToolbelt()
            {
                new ItemActionRanged().ExecuteAction(new ItemActionRanged.ItemActionDataRanged(new ItemInventoryData(null, null, VRPlayer._playerCharacter), 0), false);
                string layers = VRGUI.statsShardGO.transform.GetChild(0).gameObject.layer + " " + VRGUI.toolbeltShardGO.transform.GetChild(0).gameObject.layer;
                Press("btnAdjusttoolbeltShardGO");
                return layers + " " + (VRGUI.toolbeltShardGO.transform.parent == null);
            }

            /// <summary>Each super shard: name, parent, enabled, local position, rotation, size.</summary>
            public string SuperShards() => string.Join("; ", SuperShard.superShards.Select(s => s.name.Replace("_SuperShard", "") + " " + s.transform.parent.name + " " + s.isEnabled
                + " " + F(s.transform.localPosition) + " " + F(s.transform.localEulerAngles) + " " + F(s.transform.localScale.x, s.transform.localScale.y)));

            /// <summary>Parents of the draw calls of the stat bars, toolbelt and compass (not in the layout).</summary>
            public string DrawCallParents() => string.Join(" ", new[] { "HUDLeftStatBars", "windowToolbelt", "windowCompass" }.Select(w => PlayerXUi.GetWindow(w).Panel.drawCalls[0].transform.parent?.name));

            /// <summary>A menu open, the laser on the clickable toolbelt shard (left hand).</summary>
            public string LaserOnToolbeltShard()
            {
                Cursor.visible = true;
                RunFrames(2);
                Aim(GameObject.Find("windowToolbelt_SuperShard_CLICKABLE_Collider").transform.TransformPoint(new Vector3(0.25f, 0.25f, 0f)));
                return Mouse();
            }

            /// <summary>The toolbelt shard moved; the layout saved as fine tuning does.</summary>
            public void MoveToolbeltShardAndSave()
            {
                Transform t = SuperShard.superShards.Find(s => s.name.StartsWith("windowToolbelt")).transform;
                t.localPosition = new Vector3(-0.1f, 0.05f, 0.02f);
                t.localEulerAngles = new Vector3(10f, 20f, 30f);
                t.localScale = new Vector3(0.2f, 0.25f, 1f);
                SuperShard.WriteSuperShardsToCSV();
            }

            /// <summary>Classic UI and back: super shards rebuilt from the layout file.</summary>
            public void SwitchUIModeAndBack()
            {
                _7DVRConfig.SetUseSuperShards(false);
                RunFrames(1);
                _7DVRConfig.SetUseSuperShards(true);
                RunFrames(3);
            }

            /// <summary>Left-handed mode on: each super shard's parent.</summary>
            public string LeftHandedParents()
            {
                _7DVRConfig.SetLeftHandedMode(true);
                RunFrames(3);
                return string.Join(" ", SuperShard.superShards.Select(s => s.transform.parent.name));
            }

            public void UseCulture(string name) => CultureInfo.CurrentCulture = new CultureInfo(name);

            public void SpoilSavedLayout(string find, string replace)
            {
                string file = Directory.GetFiles(Path.Combine(Paths.ConfigPath, "SuperShards"), "*__CUSTOM.csv").Single();
                File.WriteAllText(file, File.ReadAllText(file).Replace(find, replace));
            }

            /// <summary>Damage and dirt drawn: VR overlays, flat screen, overlays after 3 s (damage redrawn) and 6 s more.</summary>
            public string DrawDamage()
            {
                var damage = new Texture2D(512, 256) { name = "damage_top" };
                var tint = new Material(Shader.Find("Hidden/Tint")) { color = new Color(1f, 0f, 0f, 0.5f) };
                var top = new Rect(0f, 880f, 1920f, 200f);
                Graphics.drawnTextures.Clear();
                Graphics.DrawTexture(top, damage, tint);
                Graphics.DrawTexture(new Rect(0f, 0f, 64f, 64f), new Texture2D(64, 64) { name = "dirt" }, tint);
                string overlays = string.Join(" ", VRGUI.OverlayScreenEffectsDict.Values.Select(o => o.material.mainTexture.name + " " + o.material.color.g + " " + o.go.transform.parent.name));
                RunFrames(180);
                Graphics.DrawTexture(top, damage, tint);
                int after3 = VRGUI.OverlayScreenEffectsDict.Count;
                RunFrames(182);
                return overlays + "; flat " + string.Join(" ", Graphics.drawnTextures.Select(d => d.texture.name)) + "; " + after3 + " " + VRGUI.OverlayScreenEffectsDict.Count;
            }

            /// <summary>The open map (712-pixel texture) dragged with the laser, the trigger held: game's mouse, map shader's position and scale.</summary>
            public string DragMap()
            {
                _7DVRConfig.SetEnableFancyCamera(false);
                var map = new XUiC_MapArea();
                map.AddChild(new XUiController { ViewComponent = new XUiV_Texture("mapViewTexture") { Size = new Vector2(712f, 712f) } });
                PlayerXUi.AddWindowGroup(new XUiWindowGroup("map", map));
                PlayerXUi.playerUI.windowManager.Open("map", true, false, true);
                Cursor.visible = true;
                RunFrames(30);
                Aim(VRGUI._uiPanel.transform.TransformPoint(Vector3.zero));
                SteamVR_Actions.main_primaryAction.SetState(SteamVR_Input_Sources.RightHand, true);
                RunFrames(1);
                Aim(VRGUI._uiPanel.transform.TransformPoint(new Vector3(0.1f, 0.05f, 0f)));
                SteamVR_Actions.main_primaryAction.SetState(SteamVR_Input_Sources.RightHand, false);
                RunFrames(2);
                Vector4 shader = Shader.GetGlobalVector("_MainMapPosAndScale");
                return GameMouse() + " " + F(shader.x, shader.y, shader.z, shader.w);
            }
        }

        [Fact]
        public void LaserOnThePanelMovesTheMouseThereAndClicks()
        {
            using (var host = new Isolated<GuiScenario>())
            {
                host.Value.MainMenu(TestHost.NewGameFolder());
                Assert.Equal("1440.00 432.00 1440.00 432.00 0.89 -0.20 1", host.Value.LaserOnMenuPanel());
            }
        }

        [Fact]
        public void ClassicShardsFollowTheOverhaulLayoutAndTheOpenMenu()
        {
            using (var host = new Isolated<GuiScenario>())
            {
                host.Value.Game(TestHost.NewGameFolder(), superShards: false, uiMode: "Mixed (Darkness Falls)");
                Assert.Equal("statsShard LeftHand 0.00 0.10; mpShard LeftHand 0.00 0.18; toolbeltShard LeftHand 0.17 0.82; questShard RightHand 0.78 1.00; "
                    + "lootShard RightHand 0.89 1.00; mainShard ValheimVRPlayer(Clone) 0.18 0.78; panel 0.00 1.00", host.Value.ClassicShards());
                Assert.Equal("statsShard mpShard toolbeltShard questShard lootShard mainShard", host.Value.Shown(menuOpen: false));
                Assert.Equal("statsShard toolbeltShard lootShard VRUIPanel", host.Value.Shown(menuOpen: true));
                // Layer 5 is the laser's UI panel layer, 2 Ignore Raycast: only clickable shards come back to it.
                Assert.Equal("5 2 True", host.Value.ShotThenAdjustToolbelt());
            }
        }

        [Fact]
        public void SuperShardLayoutIsSavedLoadedResetAndSkipsBadNumbers()
        {
            using (var host = new Isolated<GuiScenario>())
            {
                host.Value.Game(TestHost.NewGameFolder(), superShards: true, uiMode: "Mixed");
                string defaults = host.Value.SuperShards();
                Assert.Equal("Main Window_CLICKABLE ValheimVRPlayer(Clone) True 0.00 2.00 5.00 0.00 0.00 0.00 2.00 2.00; "
                    + "HUDLeftStatBars LeftHand True -0.30 -0.10 -0.05 54.05 176.38 242.01 0.15 0.15; "
                    + "windowToolbelt_CLICKABLE LeftHand True -0.16 -0.05 -0.08 55.09 192.51 244.51 0.15 0.15; "
                    + "windowQuestTracker RightHand False 0.21 -0.15 0.08 53.15 159.36 99.65 0.15 0.15", defaults);
                Assert.Equal("HUDLeftStatBars_SuperShard windowToolbelt_SuperShard_CLICKABLE Main Window_SuperShard_CLICKABLE", host.Value.DrawCallParents());
                // The toolbelt window spans x 560..1360, y 10..110 on the screen.
                Assert.Equal("1160.00 85.00", host.Value.LaserOnToolbeltShard());
                host.Value.MoveToolbeltShardAndSave();
                string moved = host.Value.SuperShards();
                host.Value.SwitchUIModeAndBack();
                Assert.Equal(moved, host.Value.SuperShards());
                host.Value.SpoilSavedLayout("-0.100000,0.050000", "-0.100000,five");
                host.Value.SwitchUIModeAndBack();
                // The spoilt position falls back to the hand's default; the rest of the row and file loads.
                Assert.Equal(moved.Replace("-0.10 0.05 0.02 10", "-0.30 -0.10 -0.05 10"), host.Value.SuperShards());
                host.Value.Press("btnResetShards");
                host.Value.RunFrames(2);
                Assert.Equal(defaults, host.Value.SuperShards());
                // Numbers written with a decimal comma are kept whole in the file.
                host.Value.UseCulture("de-DE");
                host.Value.MoveToolbeltShardAndSave();
                host.Value.SwitchUIModeAndBack();
                Assert.Equal(moved, host.Value.SuperShards());
                // The main window mirrored too: the left-hand shards still change hands (the quest tracker is not shown).
                host.Value.SpoilSavedLayout("Main Window,Front,True,Never,False", "Main Window,Front,True,Never,True");
                Assert.Equal("ValheimVRPlayer(Clone) RightHand RightHand RightHand", host.Value.LeftHandedParents());
            }
        }

        [Fact]
        public void DamageTexturesGoToTheVROverlayNotTheFlatScreen()
        {
            using (var host = new Isolated<GuiScenario>())
            {
                host.Value.Game(TestHost.NewGameFolder(), superShards: false, uiMode: "Mixed");
                Assert.Equal("damage_top 0 VRCamera; flat dirt; 1 0", host.Value.DrawDamage());
            }
        }

        [Fact]
        public void DraggingTheMapWithTheLaserMovesTheMapShader()
        {
            using (var host = new Isolated<GuiScenario>())
            {
                host.Value.Game(TestHost.NewGameFolder(), superShards: false, uiMode: "Mixed");
                // Dragged 192 x 54 pixels over a 712-pixel map: the map's middle moves 0.27 x 0.08 the other way.
                Assert.Equal("1152.00 594.00 -0.27 -0.08 1.00 1.00", host.Value.DragMap());
            }
        }
    }
}
