/*
 * Drives the mod's VR options screen end to end inside an isolated test host. A scenario appends
 * saved settings to the plug-in config, loads the mods and builds the menu UI. It then opens the
 * Options menu, reads and changes combo boxes and presses buttons through helpers that find
 * controls by ID. The first test checks that the screen shows saved values, that Apply writes
 * changes to the config file, and that an unapplied change is dropped after Back. The second test
 * checks the element names and widths produced when 7DVR's button insert is patched in alongside a
 * menu mod.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;
using _fenneTo.VRCore.UI;

namespace fenneTo.Tests
{
    public class OptionsScreenTests
    {
        public class OptionsScenario : TestHost
        {
            LocalPlayerUI ui;

            /// <summary>
            /// Returns the controller of the window group with this ID; every control and button
            /// lookup below goes through it.
            /// </summary>
            XUiController Group(string id) => ui.xui.WindowGroups.Find(g => g.ID == id).Controller;
            /// <summary>
            /// Looks in the VR options group for the child with this ID, then asks that child for a
            /// controller of type T. So the ID names a wrapper element and T is the combo box
            /// inside it.
            /// </summary>
            T Control<T>(string id) where T : XUiController => Group(XUiC_7DVROptions.ID).GetChildById(id).GetChildByType<T>();
            /// <summary>
            /// The cast throws InvalidCastException if the child is not a simple button.
            /// </summary>
            void Press(string group, string id) => ((XUiC_SimpleButton)Group(group).GetChildById(id)).Press(0);

            /// <summary>
            /// The player's saved settings are read, the game loads its mods (the repository's Mods
            /// folder, holding 7DVR) and builds its menu UI from the XUi XML.
            /// </summary>
            public void LoadGame(string root, string savedSettings)
            {
                // Appending puts these lines after whatever the file already holds, and Reload
                // makes the plug-in read them. The tests call Start first, because the
                // BepInEx_Manager object is looked up by name here.
                File.AppendAllText(PluginConfigPath(root), savedSettings);
                GameObject.Find("BepInEx_Manager").GetComponent<_fenneTo.fenneTo>().Config.Reload();
                // Walks up from the test binaries until a folder holding Mods/7DVR is found.
                // TrimEnd makes each GetDirectoryName step go up a level instead of only dropping
                // a trailing slash.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "Mods", "7DVR"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                ModManager.ModsBasePath = Path.Combine(dir, "Mods");
                ModManager.LoadMods();
                // The menu UI hangs under UIRoot as GUI(Menu), with an XUi child. Passing false to
                // SetParent keeps the local transform.
                GameObject gui = new GameObject("GUI(Menu)");
                gui.transform.SetParent(GameObject.Find("UIRoot").transform, false);
                ui = gui.AddComponent<LocalPlayerUI>();
                GameObject xui = new GameObject("XUi");
                xui.transform.SetParent(gui.transform, false);
                xui.AddComponent<XUi>();
                // One frame runs before returning, so the XUi has had a frame before any window
                // group is looked up.
                RunFrames(1);
            }

            /// <summary>Opens the game's Options menu and presses the VR button there.</summary>
            public bool OpenVROptions()
            {
                ui.windowManager.Open(XUiC_OptionsMenu.ID, true, false, true);
                Press(XUiC_OptionsMenu.ID, "btnVROptions");
                // True only when the VR window has replaced the Options menu rather than opened
                // beside it.
                return ui.windowManager.IsWindowOpen(XUiC_7DVROptions.ID) && !ui.windowManager.IsWindowOpen(XUiC_OptionsMenu.ID);
            }

            /// <summary>
            /// Invariant formatting keeps 0.5 written with a dot. The order is seated, turn mode,
            /// target FPS, smooth speed, vehicle speed, so the saved settings read as "True Smooth
            /// 72 90 0.5".
            /// </summary>
            public string Shown() => FormattableString.Invariant($"{Control<XUiC_ComboBoxBool>("SeatedModeEnabled").Value} {Control<XUiC_ComboBoxList<string>>("TurnMode").Value} {Control<XUiC_ComboBoxInt>("DynamicObjectQualityTargetFPS").Value} {Control<XUiC_ComboBoxFloat>("SmoothTurnSpeed").Value} {Control<XUiC_ComboBoxFloat>("VehicleTurnSpeed").Value}");

            /// <summary>
            /// Changes the values on screen only; nothing reaches the config until Apply.
            /// </summary>
            public void ChangeTurnModeAndVehicleTurnSpeed(string mode, double speed)
            {
                Control<XUiC_ComboBoxList<string>>("TurnMode").ChangeValue(mode);
                Control<XUiC_ComboBoxFloat>("VehicleTurnSpeed").ChangeValue(speed);
            }

            /// <summary>
            /// The integer combo box takes its value as a long.
            /// </summary>
            public void ChangeTargetFPS(long fps) => Control<XUiC_ComboBoxInt>("DynamicObjectQualityTargetFPS").ChangeValue(fps);

            public void Apply() => Press(XUiC_7DVROptions.ID, "btnApply");

            public bool BackReopensOptionsMenu()
            {
                Press(XUiC_7DVROptions.ID, "btnBack");
                // True only when Back has closed the VR window and brought the Options menu back.
                return ui.windowManager.IsWindowOpen(XUiC_OptionsMenu.ID) && !ui.windowManager.IsWindowOpen(XUiC_7DVROptions.ID);
            }

            /// <summary>
            /// With a menu mod installed, 7DVR's insert of two buttons before the options menu's
            /// Profiles button (as that menu mod left it) is patched into the game's XML.
            /// </summary>
            public string InsertWithMenuMod(string root, string menuMod)
            {
                // Creates a mod folder whose ModInfo.xml gives its name, so the patcher sees that
                // mod as loaded.
                Directory.CreateDirectory(Path.Combine(root, "Mods", menuMod));
                File.WriteAllText(Path.Combine(root, "Mods", menuMod, "ModInfo.xml"), "<xml><Name value=\"" + menuMod + "\" /></xml>");
                ModManager.ModsBasePath = Path.Combine(root, "Mods");
                ModManager.LoadMods();
                // The base menu holds an smx_menu_button, while the patch's xpath names
                // mainmenubutton. The test expects the insert to land anyway, with both new
                // buttons turned into smx_menu_button elements of width 230.
                XmlFile options = new XmlFile(XDocument.Parse("<windows><window name='optionsMenu'><grid><smx_menu_button name='btnProfiles'/></grid></window></windows>"), "windows.xml");
                XmlFile patch = new XmlFile(XDocument.Parse("<configs><insertBefore xpath=\"/windows/window[@name='optionsMenu']/grid/mainmenubutton[@name='btnProfiles']\">"
                    + "<mainmenubutton name='btnVROptions'/><mainmenubutton name='btnVRHelp'/></insertBefore></configs>"), "windows.xml");
                XmlPatcher.PatchXml(options, patch, new Mod { Name = "7DVR" });
                // Each grid child is written as name:nameAttribute:width. A missing width casts to
                // null and is concatenated as empty, so btnProfiles ends in a colon.
                return string.Join(" ", options.XmlDoc.Descendants("grid").Elements().Select(e => e.Name + ":" + e.Attribute("name").Value + ":" + (string)e.Attribute("width")));
            }
        }

        [Fact]
        public void OptionsButtonOpensVROptionsShowingSavedSettingsAndApplyWritesThem()
        {
            string root = TestHost.NewGameFolder();
            string cfg = TestHost.PluginConfigPath(root);
            using (var host = new Isolated<OptionsScenario>())
            {
                host.Value.Start(root, modEnabled: true, vrPlayer: true);
                // Camera and Controls sections in the config file's format. Note that the saved
                // key DynamicObjectDetailTargetFPS is expected to show in the
                // DynamicObjectQualityTargetFPS box.
                host.Value.LoadGame(root, "[Camera]\nSeatedModeEnabled = true\nDynamicObjectDetailTargetFPS = 72\n[Controls]\nTurnMode = Smooth\nSmoothTurnSpeed = 90\nVehicleTurnSpeed = 0.5\n");
                Assert.True(host.Value.OpenVROptions());
                Assert.Equal("True Smooth 72 90 0.5", host.Value.Shown());

                host.Value.ChangeTurnModeAndVehicleTurnSpeed("Physical", 0.25);
                host.Value.Apply();
                string saved = File.ReadAllText(cfg);
                Assert.Contains("TurnMode = Physical", saved);
                Assert.Contains("VehicleTurnSpeed = 0.25", saved);
                // A setting the screen did not change must still be saved as it was.
                Assert.Contains("DynamicObjectDetailTargetFPS = 72", saved);

                // Changed but never applied, so after Back and reopening, both the screen and the
                // file must still hold 72.
                host.Value.ChangeTargetFPS(45);
                Assert.True(host.Value.BackReopensOptionsMenu());
                Assert.True(host.Value.OpenVROptions());
                Assert.Equal("True Physical 72 90 0.25", host.Value.Shown());
                Assert.Contains("DynamicObjectDetailTargetFPS = 72", File.ReadAllText(cfg));
            }
        }

        [Fact]
        public void RecognisedMenuModGetsEveryInsertedButtonInItsOwnElement()
        {
            string root = TestHost.NewGameFolder();
            using (var host = new Isolated<OptionsScenario>())
            {
                host.Value.Start(root, modEnabled: true, vrPlayer: true);
                // Both inserted buttons precede btnProfiles, each with width 230, while
                // btnProfiles keeps no width.
                Assert.Equal("smx_menu_button:btnVROptions:230 smx_menu_button:btnVRHelp:230 smx_menu_button:btnProfiles:", host.Value.InsertWithMenuMod(root, "zSMXmenu"));
            }
        }
    }
}
