/*
 * Checks that plugin settings and held-item placements survive being written to BepInEx config
 * files and read back. Each test instance gets its own temporary folder, and Paths.ConfigPath is
 * pointed at it, so the static config classes read and write only there. A test initializes the
 * static configuration from a ConfigFile, changes values, then reinitializes from a fresh
 * ConfigFile or file text to see what the disk kept. Test parallelization is turned off for the
 * assembly because Paths.ConfigPath and the config classes are static and shared by every test.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using _fenneTo.Utilities;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fenneTo.Tests
{
    public class ConfigStoreTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens. xUnit builds a new class instance
        /// for each test, so every test gets a separate folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fenneTo-tests-" + Guid.NewGuid().ToString("N"));

        public ConfigStoreTests()
        {
            Directory.CreateDirectory(_dir);
            // This must be set before any initialization.
            // _7DVRHeldItemConfig.InitializeConfiguration takes no path, and the tests below put
            // its files in this folder.
            Paths.ConfigPath = _dir;
        }

        /// <summary>
        /// The recursive delete also removes the SuperShards or other subfolders and cfg files
        /// written during the test.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        private string PluginCfg => Path.Combine(_dir, "org.bepinex.plugins.fenneTo.cfg");

        [Fact]
        public void SettingsAreWrittenToTheCfgAndReadBackByANewConfigFile()
        {
            // The second argument saves the file on creation. The values 45 and 1 are checked
            // before any setter runs, so they are the defaults.
            _7DVRConfig.InitializeConfiguration(new ConfigFile(PluginCfg, true));
            Assert.Equal(45f, _7DVRConfig.SnapTurnAngle());
            Assert.Equal(1f, _7DVRConfig.VehicleTurnSpeed());

            _7DVRConfig.SetSnapTurnAngle(30f);
            _7DVRConfig.SetVehicleTurnSpeed(0.25f);
            _7DVRConfig.SetTurnMode("Smooth");
            _7DVRConfig.SetLeftHandedMode(true);
            // The file is read straight from disk with no explicit Save, so the setters must
            // already have written the [Controls] section.
            Assert.Contains("[Controls]", File.ReadAllText(PluginCfg));

            // A new ConfigFile reads from disk, so the values checked next come from the file
            // rather than from entries still held in memory.
            _7DVRConfig.InitializeConfiguration(new ConfigFile(PluginCfg, true));
            Assert.Equal(30f, _7DVRConfig.SnapTurnAngle());
            Assert.Equal(0.25f, _7DVRConfig.VehicleTurnSpeed());
            Assert.Equal("Smooth", _7DVRConfig.TurnMode());
            Assert.True(_7DVRConfig.LeftHandedMode());
        }

        [Fact]
        public void ValuesOutsideARangeAreClampedAndOutsideAListFallBackToTheDefault()
        {
            _7DVRConfig.InitializeConfiguration(new ConfigFile(PluginCfg, true));
            // Values far out of range: 500 comes back as 180, the top of the angle range, and -3
            // comes back as 0, the floor of the turn speed.
            _7DVRConfig.SetSnapTurnAngle(500f);
            _7DVRConfig.SetVehicleTurnSpeed(-3f);
            Assert.Equal(180f, _7DVRConfig.SnapTurnAngle());
            Assert.Equal(0f, _7DVRConfig.VehicleTurnSpeed());

            // Edits the saved text directly. The "TurnMode = Snap" line exists because the default
            // was saved, and "Sideways" is not an allowed value, so reloading gives back "Snap".
            File.WriteAllText(PluginCfg, File.ReadAllText(PluginCfg).Replace("TurnMode = Snap", "TurnMode = Sideways"));
            _7DVRConfig.InitializeConfiguration(new ConfigFile(PluginCfg, true));
            Assert.Equal("Snap", _7DVRConfig.TurnMode());
        }

        /// <summary>
        /// Writes all seven keys for one item in the held-item section. Only the hand position
        /// varies; the hand rotation is fixed at 10, 20, 30 and the laser attaches to
        /// "MotionController".
        /// </summary>
        private static void BindItem(ConfigFile file, string name, Vector3 handPosition)
        {
            const string section = "HeldItemCustomization";
            file.Bind(section, name + "_HandPosition", handPosition);
            file.Bind(section, name + "_HandRotation", new Vector3(10f, 20f, 30f));
            file.Bind(section, name + "_ItemPosition", Vector3.zero);
            file.Bind(section, name + "_ItemRotation", Vector3.zero);
            file.Bind(section, name + "_LaserPosition", Vector3.zero);
            file.Bind(section, name + "_LaserRotation", Vector3.zero);
            file.Bind(section, name + "_AttachLaserTo", "MotionController");
        }

        [Fact]
        public void CustomPlacementIsReadBeforeTheDefaultAndRemovingItFallsBack()
        {
            // Knife appears only in the defaults file. It is bound through a ConfigFile that saves
            // on creation, so the file already exists when InitializeConfiguration runs.
            BindItem(new ConfigFile(Path.Combine(_dir, "7DVR_3.0_HeldItemDefaults.cfg"), true), "Knife", new Vector3(1f, 2f, 3f));
            _7DVRHeldItemConfig.InitializeConfiguration();
            Assert.True(_7DVRHeldItemConfig.CheckCustomRotation("Knife"));
            Assert.Equal(new Vector3(1f, 2f, 3f), _7DVRHeldItemConfig.GetCustomRotation("Knife").handPosition);

            // After this update and a reload, the custom values (hand position 4, 5, 6 and laser
            // on "Item") win over the default 1, 2, 3.
            _7DVRHeldItemConfig.UpdateCustomRotation("Knife", new Vector3(4f, 5f, 6f), Vector3.one, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, "Item");
            _7DVRHeldItemConfig.InitializeConfiguration();
            Assert.True(_7DVRHeldItemConfig.CheckCustomRotation("Knife"));
            _7DVRHeldItemConfig.ItemData custom = _7DVRHeldItemConfig.GetCustomRotation("Knife");
            Assert.Equal(new Vector3(4f, 5f, 6f), custom.handPosition);
            Assert.Equal("Item", custom.attachLaserTo);

            // Once the custom entry is removed, the reload shows the default position from the
            // defaults file again.
            _7DVRHeldItemConfig.RemoveCustomRotation("Knife");
            _7DVRHeldItemConfig.InitializeConfiguration();
            Assert.True(_7DVRHeldItemConfig.CheckCustomRotation("Knife"));
            Assert.Equal(new Vector3(1f, 2f, 3f), _7DVRHeldItemConfig.GetCustomRotation("Knife").handPosition);
        }

        [Fact]
        public void CleanFilesDropsTheProbeValuesLeftForMissingKeys()
        {
            // The custom file holds only one of the seven keys for Axe.
            string customPath = Path.Combine(_dir, "7DVR_3.0_HeldItemCustom.cfg");
            new ConfigFile(customPath, true).Bind("HeldItemCustomization", "Axe_HandPosition", new Vector3(1f, 1f, 1f));
            _7DVRHeldItemConfig.InitializeConfiguration();
            Assert.True(_7DVRHeldItemConfig.CheckCustomRotation("Axe"));
            // Reading Axe added the six missing keys to the file. CleanFiles must drop those
            // entries but keep the hand position that was really set.
            Assert.Contains("Axe_HandRotation", File.ReadAllText(customPath));

            _7DVRHeldItemConfig.CleanFiles();

            string cleaned = File.ReadAllText(customPath);
            Assert.DoesNotContain("Axe_HandRotation", cleaned);
            Assert.Contains("Axe_HandPosition", cleaned);
        }
    }
}
