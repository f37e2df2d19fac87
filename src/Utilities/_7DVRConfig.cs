/* 

#       #       #       #       #       #       #  
#  Global setup constants and utilties
#       #       #       #       #       #       #  

*/

using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;

using System;
using HarmonyLib.Tools;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine.XR;
using UnityEngine.Rendering;

namespace _fenneTo.Utilities
{
    /// <summary>
    /// Holds the mod's user settings as BepInEx config entries in static fields, exposed through
    /// static getter and setter methods. Float settings declared as BindEntry objects add
    /// themselves to a shared list while the class's static fields are initialized.
    /// InitializeConfiguration binds the other entries directly against the supplied ConfigFile,
    /// then walks that list to bind the registered floats and store each resulting entry in its
    /// static field. It must run before any getter or setter, because until then every ConfigEntry
    /// field is null and reading Value throws. A few flags live only in memory and are never
    /// written to the file: whether VR has started, whether the camera offset needs reapplying, and
    /// the names of recognized overhaul and menu mods.
    /// </summary>
    class _7DVRConfig
    {

        /// <summary>
        /// Holds what InitializeConfiguration needs to bind one setting later. For ConfigFile.Bind
        /// it keeps the section, key, default and description. It also keeps a callback that stores
        /// the bound entry in its static field, and getter and setter delegates that go through the
        /// class's named accessor methods. The constructor has a side effect: it appends the
        /// instance to bindEntries, so declaring a static BindEntry field is enough to have it
        /// bound.
        /// </summary>
        public class BindEntry<T>
        {
            /// <summary>
            /// Null until InitializeConfiguration assigns the entry returned by ConfigFile.Bind for
            /// this section and key.
            /// </summary>
            public ConfigEntry<T> configEntry;
            public string section;
            public string key;
            public T defaultValue;
            public ConfigDescription configDescription;
            /// <summary>
            /// Returns the value boxed as object, so entries of any T can be read through one
            /// delegate type; a caller reading a float entry must unbox to float.
            /// </summary>
            public Func<object> getter;
            public Action<T> setter;
            /// <summary>
            /// Receives the bound entry and writes it into the matching static ConfigEntry field,
            /// so configEntry and the field used by the named getter and setter refer to the same
            /// entry object.
            /// </summary>
            public Action<ConfigEntry<T>> configEntrySetter;
            public XUiController xUiControllerObject;
            public BindEntry(Action<ConfigEntry<T>> inConfigEntrySetter, string inSection, string inKey, T inDefaultValue, ConfigDescription inConfigDescription, Func<object> inGetter, Action<T> inSetter)
            {
                configEntrySetter = inConfigEntrySetter;
                section = inSection;
                key = inKey;
                defaultValue = inDefaultValue;
                configDescription = inConfigDescription;
                getter = inGetter;
                setter = inSetter;
                // Runs during static initialization of _7DVRConfig, when each static BindEntry
                // field below is created; it relies on bindEntries already existing.
                _7DVRConfig.bindEntries.Add(this);
            }
        }

        /// <summary>
        /// C# runs static field initializers in textual order, so this list is created before the
        /// first BindEntry constructor calls Add. A BindEntry field placed above this line would
        /// call Add on a null list and make the type initializer throw. Elements are typed object
        /// because the list can hold BindEntry&lt;T&gt; of different T, which
        /// InitializeConfiguration tells apart with a type test.
        /// </summary>
        public static List<object> bindEntries = new List<object>();

        /// <summary>
        /// Null until InitializeConfiguration binds the BindEntry below, whose callback assigns
        /// this field.
        /// </summary>
        public static ConfigEntry<float> vehicleTurnSpeed;
        /// <summary>
        /// Binds "Controls"/"VehicleTurnSpeed" with default 1.0. BepInEx clamps values written
        /// through Value to the 0.0..1.0 range, so SetVehicleTurnSpeed(1.5f) stores 1.0. The getter
        /// lambda boxes the float returned by VehicleTurnSpeed.
        /// </summary>
        public static BindEntry<float> vehicleTurnSpeedBindEntry = new BindEntry<float>(
            entry => vehicleTurnSpeed = entry,"Controls", "VehicleTurnSpeed", 1.0f,
            new ConfigDescription("Speed modifier for steering vehicles (0.1 is slowest, 1.0 is fastest)",
            new AcceptableValueRange<float>(0.0f, 1.0f)), () => VehicleTurnSpeed(),SetVehicleTurnSpeed);
        /// <summary>
        /// Writes through ConfigEntry.Value, so the range clamp applies and BepInEx raises
        /// SettingChanged only when the stored value actually changes.
        /// </summary>
        public static void SetVehicleTurnSpeed(float newVal)
        {
            vehicleTurnSpeed.Value = newVal;
        }
        public static float VehicleTurnSpeed()
        {
            return vehicleTurnSpeed.Value;
        }


        /// <summary>
        /// The minimum, panic minimum, maximum and override entries are each clamped only against
        /// their own ranges; this class does no cross-check between them.
        /// </summary>
        public static ConfigEntry<float> dynamicObjectQualityMin;
        public static BindEntry<float> dynamicObjectQualityMinBindEntry = new BindEntry<float>(
            entry => dynamicObjectQualityMin = entry, "Debug", "DynamicObjectQualityMin", 1.0f,
            new ConfigDescription("ADVANCED: Changes minimum value for Dynamic Object Quality (affects quality and draw distance).",
            new AcceptableValueRange<float>(0.5f, 15.0f)), () => DynamicObjectQualityMin(), SetDynamicObjectQualityMin);
        public static void SetDynamicObjectQualityMin(float newVal)
        {
            dynamicObjectQualityMin.Value = newVal;
        }
        public static float DynamicObjectQualityMin()
        {
            return dynamicObjectQualityMin.Value;
        }

        /// <summary>
        /// Narrower range than the other quality entries, 0.5..1.5, with the default sitting at the
        /// lower bound.
        /// </summary>
        public static ConfigEntry<float> dynamicObjectQualityPanicMin;
        public static BindEntry<float> dynamicObjectQualityPanicMinBindEntry = new BindEntry<float>(
            entry => dynamicObjectQualityPanicMin = entry,  "Debug", "DynamicObjectQualityPanicMin", 0.5f,
            new ConfigDescription("ADVANCED: Changes panic value for Dynamic Object Quality (value used if FPS is extremely low.  0.5 strongly recommended).",
            new AcceptableValueRange<float>(0.5f, 1.5f)), () => DynamicObjectQualityPanicMin(), SetDynamicObjectQualityPanicMin);
        public static void SetDynamicObjectQualityPanicMin(float newVal)
        {
            dynamicObjectQualityPanicMin.Value = newVal;
        }
        public static float DynamicObjectQualityPanicMin()
        {
            return dynamicObjectQualityPanicMin.Value;
        }

        /// <summary>
        /// Default 10.0 inside the same 0.5..15.0 range as the minimum, so
        /// SetDynamicObjectQualityMax(20f) stores 15.0.
        /// </summary>
        public static ConfigEntry<float> dynamicObjectQualityMax;
        public static BindEntry<float> dynamicObjectQualityMaxBindEntry = new BindEntry<float>(
            entry => dynamicObjectQualityMax = entry, "Debug", "DynamicObjectQualityMax", 10.0f,
            new ConfigDescription("ADVANCED: Changes maximum value for Dynamic Object Quality (affects quality and draw distance).",
            new AcceptableValueRange<float>(0.5f, 15.0f)), () => DynamicObjectQualityMax(), SetDynamicObjectQualityMax);
        public static void SetDynamicObjectQualityMax(float newVal)
        {
            dynamicObjectQualityMax.Value = newVal;
        }
        public static float DynamicObjectQualityMax()
        {
            return dynamicObjectQualityMax.Value;
        }

        /// <summary>
        /// Shares the 0.5..15.0 range; default 1.0.
        /// </summary>
        public static ConfigEntry<float> objectQualityOverride;
        public static BindEntry<float> objectQualityOverrideBindEntry = new BindEntry<float>(
            entry => objectQualityOverride = entry, "Debug", "ObjectQualityOverride", 1.0f,
            new ConfigDescription("ADVANCED: If DynamicObjectQuality is off, use this value instead",
            new AcceptableValueRange<float>(0.5f, 15.0f)), () => ObjectQualityOverride(), SetObjectQualityOverride);
        public static void SetObjectQualityOverride(float newVal)
        {
            objectQualityOverride.Value = newVal;
        }
        public static float ObjectQualityOverride()
        {
            return objectQualityOverride.Value;
        }

        /// <summary>
        /// Default 0.17 within 0.0..5.0; zero is accepted.
        /// </summary>
        public static ConfigEntry<float> biomeParticlesShapeScaleZ;
        public static BindEntry<float> biomeParticlesShapeScaleZBindEntry = new BindEntry<float>(
            entry => biomeParticlesShapeScaleZ = entry, "Debug", "BiomeParticlesShapeScaleZ", 0.17f,
            new ConfigDescription("ADVANCED: Sets the size of the box in which biome hazard particles can appear in VR",
            new AcceptableValueRange<float>(0.0f, 5.0f)), () => BiomeParticlesShapeScaleZ(), SetBiomeParticlesShapeScaleZ);
        public static void SetBiomeParticlesShapeScaleZ(float newVal)
        {
            biomeParticlesShapeScaleZ.Value = newVal;
        }
        public static float BiomeParticlesShapeScaleZ()
        {
            return biomeParticlesShapeScaleZ.Value;
        }

        /// <summary>
        /// The range -5.0..5.0 allows negative values such as the default -0.35.
        /// </summary>
        public static ConfigEntry<float> biomeParticlesShapePositionZ;
        public static BindEntry<float> biomeParticlesShapePositionZBindEntry = new BindEntry<float>(
            entry => biomeParticlesShapePositionZ = entry, "Debug", "BiomeParticlesShapePositionZ", -0.35f,
            new ConfigDescription("ADVANCED: Sets how far away from your eyes the biome hazard particles can appear in VR",
            new AcceptableValueRange<float>(-5.0f, 5.0f)), () => BiomeParticlesShapePositionZ(), SetBiomeParticlesShapePositionZ);
        public static void SetBiomeParticlesShapePositionZ(float newVal)
        {
            biomeParticlesShapePositionZ.Value = newVal;
        }
        public static float BiomeParticlesShapePositionZ()
        {
            return biomeParticlesShapePositionZ.Value;
        }

        /// <summary>
        /// Lower bound 1.0, so SetBiomeParticlesLifetime(0f) stores 1.0; the upper bound is 480.0
        /// and the default is 11.5.
        /// </summary>
        public static ConfigEntry<float> biomeParticlesLifetime;
        public static BindEntry<float> biomeParticlesLifetimeBindEntry = new BindEntry<float>(
            entry => biomeParticlesLifetime = entry, "Debug", "BiomeParticlesLifetime", 11.5f,
            new ConfigDescription("ADVANCED: Sets how long biome hazard particles last in seconds",
            new AcceptableValueRange<float>(1.0f, 480.0f)), () => BiomeParticlesLifetime(), SetBiomeParticlesLifetime);
        public static void SetBiomeParticlesLifetime(float newVal)
        {
            biomeParticlesLifetime.Value = newVal;
        }
        public static float BiomeParticlesLifetime()
        {
            return biomeParticlesLifetime.Value;
        }

        /// <summary>
        /// The range 0.0..20.0 includes zero; the default is 1.02.
        /// </summary>
        public static ConfigEntry<float> biomeParticlesEmissionRate;
        public static BindEntry<float> biomeParticlesEmissionRateBindEntry = new BindEntry<float>(
            entry => biomeParticlesEmissionRate = entry, "Debug", "BiomeParticlesEmissionRate", 1.02f,
            new ConfigDescription("ADVANCED: Sets how many biome hazard particles are generated per second",
            new AcceptableValueRange<float>(0.0f, 20.0f)), () => BiomeParticlesEmissionRate(), SetBiomeParticlesEmissionRate);
        public static void SetBiomeParticlesEmissionRate(float newVal)
        {
            biomeParticlesEmissionRate.Value = newVal;
        }
        public static float BiomeParticlesEmissionRate()
        {
            return biomeParticlesEmissionRate.Value;
        }

        /// <summary>
        /// Shares its description text with the horizontal entry below; the two are separate keys,
        /// each clamped to -5.0..5.0.
        /// </summary>
        public static ConfigEntry<float> biomeParticlesVerticalPosition;
        public static BindEntry<float> biomeParticlesVerticalPositionBindEntry = new BindEntry<float>(
            entry => biomeParticlesVerticalPosition = entry, "Debug", "BiomeParticlesVerticalPosition", 2.3f,
            new ConfigDescription("ADVANCED: Sets how far away from the center of your view biome particles should appear",
            new AcceptableValueRange<float>(-5.0f, 5.0f)), () => BiomeParticlesVerticalPosition(), SetBiomeParticlesVerticalPosition);
        public static void SetBiomeParticlesVerticalPosition(float newVal)
        {
            biomeParticlesVerticalPosition.Value = newVal;
        }
        public static float BiomeParticlesVerticalPosition()
        {
            return biomeParticlesVerticalPosition.Value;
        }

        /// <summary>
        /// Same -5.0..5.0 range as the vertical entry, with default 1.9.
        /// </summary>
        public static ConfigEntry<float> biomeParticlesHorizontalPosition;
        public static BindEntry<float> biomeParticlesHorizontalPositionBindEntry = new BindEntry<float>(
            entry => biomeParticlesHorizontalPosition = entry, "Debug", "BiomeParticlesHorizontalPosition", 1.9f,
            new ConfigDescription("ADVANCED: Sets how far away from the center of your view biome particles should appear",
            new AcceptableValueRange<float>(-5.0f, 5.0f)), () => BiomeParticlesHorizontalPosition(), SetBiomeParticlesHorizontalPosition);
        public static void SetBiomeParticlesHorizontalPosition(float newVal)
        {
            biomeParticlesHorizontalPosition.Value = newVal;
        }
        public static float BiomeParticlesHorizontalPosition()
        {
            return biomeParticlesHorizontalPosition.Value;
        }

        /// <summary>
        /// The four DebugFloat entries are generic Debug-section values with different ranges. This
        /// one alone allows negatives, from -1.0 to 1.0, with default 0.07.
        /// </summary>
        public static ConfigEntry<float> debugFloat1;
        public static BindEntry<float> debugFloat1BindEntry = new BindEntry<float>(
            entry => debugFloat1 = entry, "Debug", "DebugFloat1", 0.07f,
            new ConfigDescription("DEBUG: DebugFloat1",
            new AcceptableValueRange<float>(-1.0f, 1.0f)), () => DebugFloat1(), SetDebugFloat1);
        public static void SetDebugFloat1(float newVal)
        {
            debugFloat1.Value = newVal;
        }
        public static float DebugFloat1()
        {
            return debugFloat1.Value;
        }

        /// <summary>
        /// Range 0.5..10.0 with default 1.0, so SetDebugFloat2(0f) stores 0.5.
        /// </summary>
        public static ConfigEntry<float> debugFloat2;
        public static BindEntry<float> debugFloat2BindEntry = new BindEntry<float>(
            entry => debugFloat2 = entry, "Debug", "DebugFloat2", 1.0f,
            new ConfigDescription("DEBUG: DebugFloat2",
            new AcceptableValueRange<float>(0.5f, 10.0f)), () => DebugFloat2(), SetDebugFloat2);
        public static void SetDebugFloat2(float newVal)
        {
            debugFloat2.Value = newVal;
        }
        public static float DebugFloat2()
        {
            return debugFloat2.Value;
        }

        /// <summary>
        /// Same range and default as DebugFloat2.
        /// </summary>
        public static ConfigEntry<float> debugFloat3;
        public static BindEntry<float> debugFloat3BindEntry = new BindEntry<float>(
            entry => debugFloat3 = entry, "Debug", "DebugFloat3", 1.0f,
            new ConfigDescription("DEBUG: DebugFloat3",
            new AcceptableValueRange<float>(0.5f, 10.0f)), () => DebugFloat3(), SetDebugFloat3);
        public static void SetDebugFloat3(float newVal)
        {
            debugFloat3.Value = newVal;
        }
        public static float DebugFloat3()
        {
            return debugFloat3.Value;
        }

        /// <summary>
        /// Range 0..20.0 with default 10.0.
        /// </summary>
        public static ConfigEntry<float> debugFloat4;
        public static BindEntry<float> debugFloat4BindEntry = new BindEntry<float>(
            entry => debugFloat4 = entry, "Debug", "DebugFloat4", 10.0f,
            new ConfigDescription("DEBUG: DebugFloat4",
            new AcceptableValueRange<float>(0, 20.0f)), () => DebugFloat4(), SetDebugFloat4);
        public static void SetDebugFloat4(float newVal)
        {
            debugFloat4.Value = newVal;
        }
        public static float DebugFloat4()
        {
            return debugFloat4.Value;
        }

        /// <summary>
        /// The fields from here down are bound directly in InitializeConfiguration rather than
        /// through BindEntry, and each stays null until that method runs.
        /// </summary>
        private static ConfigEntry<bool> vrModEnabled;
        private static ConfigEntry<bool> vRPlayer;
        /// <summary>
        /// Snapshot of the VRPlayer entry, taken once in InitializeConfiguration. SetVRPlayer
        /// changes the entry but not this copy, so VRPlayer() keeps the startup value while
        /// VRPlayerFromConfig() shows the new one.
        /// </summary>
        private static bool savedVRPlayerValue = true;
        private static ConfigEntry<bool> showSexyMainMenuScene;
        private static ConfigEntry<bool> improvedHorns;
        private static ConfigEntry<bool> physicalMeleeEnabled;
        /// <summary>
        /// Holds one of the listed strings; SnapTurnEnabled and SmoothTurnEnabled compare against
        /// it exactly.
        /// </summary>
        private static ConfigEntry<string> turnMode;
        private static ConfigEntry<string> uIMode;
        private static ConfigEntry<bool> useSuperShards;
        private static ConfigEntry<bool> seatedModeEnabled;
        private static ConfigEntry<bool> workoutModeEnabled;
        private static ConfigEntry<bool> leftHandedMode;
        private static ConfigEntry<string> leftHandedControlMode;
        private static ConfigEntry<string> menuActionHotkeysMode;
        private static ConfigEntry<float> snapTurnAngle;
        private static ConfigEntry<float> smoothTurnSpeed;
        private static ConfigEntry<string> moveByMode;
        private static ConfigEntry<string> toggleRun;
        private static ConfigEntry<bool> gyroSafetyLatch;
        private static ConfigEntry<bool> removeVehicleSeatTilt;
        private static ConfigEntry<bool> vehicleComfortCameraLock;
        private static ConfigEntry<string> comfortEnableVignette;
        private static ConfigEntry<float> comfortVignetteApertureSize;
        private static ConfigEntry<float> comfortVignetteFeatheringEffect;
        private static ConfigEntry<bool> allowWeaponsInVehicles;
        private static ConfigEntry<bool> brokenItemTransparency;
        private static ConfigEntry<bool> debugHeadRaysEnabled;
        private static ConfigEntry<float> cameraXOffset;
        private static ConfigEntry<float> cameraYOffset;
        private static ConfigEntry<float> cameraZOffset;
        private static ConfigEntry<float> keyboardXOffset;
        private static ConfigEntry<float> keyboardYOffset;
        private static ConfigEntry<float> keyboardZOffset;
        private static ConfigEntry<float> defaultPointerR;
        private static ConfigEntry<float> defaultPointerG;
        private static ConfigEntry<float> defaultPointerB;
        private static ConfigEntry<float> defaultPointerA;
        private static ConfigEntry<float> menuPointerR;
        private static ConfigEntry<float> menuPointerG;
        private static ConfigEntry<float> menuPointerB;
        private static ConfigEntry<float> menuPointerA;
        private static ConfigEntry<bool> tiredStatusEffect;
        private static ConfigEntry<float> tiredStatusThreshold;
        private static ConfigEntry<bool> enableVRAmbientOcclusion;
        private static ConfigEntry<bool> enableFancyCamera;
        private static ConfigEntry<float> bloodSpatterOverlayLeftOffset;
        private static ConfigEntry<float> bloodSpatterOverlayRightOffset;
        private static ConfigEntry<float> bloodSpatterOverlayTopOffset;
        private static ConfigEntry<float> bloodSpatterOverlayBottomOffset;

        /// <summary>
        /// The only int setting; read and written with DynamicObjectQualityTargetFPS and
        /// SetDynamicObjectQualityTargetFPS.
        /// </summary>
        private static ConfigEntry<int> dynamicObjectQualityTargetFPS;


        private static ConfigEntry<bool> physicalSneak;
        private static ConfigEntry<float> physicalSneakThreshold;


        private static ConfigEntry<bool> preventMovementInMenus;
        private static ConfigEntry<bool> bodyVisible;
        private static ConfigEntry<bool> headVisible;
        private static ConfigEntry<bool> weaponPointer;
        private static ConfigEntry<float> cursorScale;
        private static ConfigEntry<bool> vrDebugOn;
        private static ConfigEntry<bool> debugSteamHands;
        private static ConfigEntry<bool> companionCube;
        private static ConfigEntry<bool> lockVRUnfriendlyOptions;
        private static ConfigEntry<bool> disableDynamicObjectQuality;

        /// <summary>
        /// Starts true, so the first poll of CameraDirty reports that a refresh is needed.
        /// SetCameraOffset sets it to true again and CameraRefreshed clears it.
        /// </summary>
        private static bool cameraDirty = true;
        /// <summary>
        /// Kept in memory only, never persisted. It is false until SetVRStarted(true), and
        /// VRPlayer() returns false until then regardless of the config file.
        /// </summary>
        private static bool VRStarted = false;

        /// <summary>
        /// In-memory names with "none" as the starting value; only the SetRecognized methods change
        /// them, and they are never saved.
        /// </summary>
        private static string RecognizedOverhaul = "none";
        private static string RecognizedMenuMod = "none";


        /// <summary>
        /// For each section and key, ConfigFile.Bind returns an entry holding the value stored in
        /// the file when present and the default otherwise. It also attaches the description and
        /// acceptable values, so the stored value is clamped on load. The direct binds come first,
        /// then the registered BindEntry list. Calling this again with the same file returns the
        /// entries already bound there.
        /// </summary>
        public static void InitializeConfiguration(ConfigFile config)
        {
            vrModEnabled = config.Bind("_Global", "ModEnabled", true, "Used to toggle the mod on and off.");
            vRPlayer = config.Bind("_Global", "VRPlayer", true, "Used to toggle if this is a VR player or a flat screen VR ally.");
            // Taken right after binding, so it reflects the file's value at startup; later writes
            // through SetVRPlayer do not update it.
            savedVRPlayerValue = vRPlayer.Value;

            headVisible = config.Bind("Camera", "HeadVisible", false, "See your head, headwear, and head shadow in game... can have interesting ramifications");
            bodyVisible = config.Bind("Camera", "BodyVisible", true, "See your body or just a pair of floating hands");
            removeVehicleSeatTilt = config.Bind("Camera", "RemoveVehicleSeatTilt", true, new ConfigDescription("Some vehicles have tilted seats that cause you to look up/down.  Removes this tilt."));
            vehicleComfortCameraLock = config.Bind("Camera", "VehicleComfortCameraLock", false, new ConfigDescription("Make vehicles less barfy!  Lock the camera pitch and roll (X- & Z-axis rotations caused by vehicles."));
            // Bound under the Controls section although its two tuning entries below sit under
            // Camera. Section and key together identify the saved value, so changing either leaves
            // the old value behind in the file. With AcceptableValueList, a string not in the list
            // is replaced by the first item, "Enabled For Vehicles", not by the default
            // "Disabled".
            comfortEnableVignette = config.Bind("Controls", "ComfortEnableVignette", "Disabled", new ConfigDescription("New and improved with even less barfy!  Enable a vignette to help reduce motion sickness.",
                new AcceptableValueList<string>("Enabled For Vehicles", "Enabled For All Movement", "Disabled")));
            // Range 0.0..1.0 with default 0.6; SetComfortVignetteApertureSize(1.2f) stores 1.0.
            comfortVignetteApertureSize = config.Bind("Camera", "ComfortVignetteApertureSize", 0.6f, new ConfigDescription("When vignette is enabled, how large should the hole inside the vignette be?",
                new AcceptableValueRange<float>(0.0f, 1.0f)));
            // The key starts with a lowercase letter, unlike the neighbouring keys; values saved
            // in the file are found by this exact spelling.
            comfortVignetteFeatheringEffect = config.Bind("Camera", "comfortVignetteFeatheringEffect", 0.325f, new ConfigDescription("When vignette is enabled, how much of a gradient should be used?",
                new AcceptableValueRange<float>(0.0f, 1.0f)));
            allowWeaponsInVehicles = config.Bind("Controls", "AllowWeaponsInVehicles", true, new ConfigDescription("MAKE BOOM WHILE YOU DRIVE!!!"));
            brokenItemTransparency = config.Bind("Camera", "BrokenItemTransparency", true, new ConfigDescription("If enabled, items turn transparent when they are in need of repair."));

            seatedModeEnabled = config.Bind("Camera", "SeatedModeEnabled", false, "Make you full height even when sitting down");
            // UIMode() hands back the raw string, so consumers must match these exact spellings,
            // including the parenthesised variants. A value outside the list becomes "Float", the
            // first item, even though the default is "Mixed".
            uIMode = config.Bind("Camera", "UIMode", "Mixed", new ConfigDescription("UI Style. Float is try in front of you in world. Wrist is linked to arm. Both has both previous options. Mixed ties certain UI pieces to your arms. There are several modes designed for specific overhaul mods (e.g., Darkness Falls). None is NO UI except when opening menus",
                new AcceptableValueList<string>("Float","Wrist","Both","Mixed","Mixed (District Zero)","Mixed (Darkness Falls)","Mixed (War3zuk)","Mixed (Asia Mod)","Mixed (Afterlife)","None")));
            // Boolean entry read and written by UseSuperShards and SetUseSuperShards.
            useSuperShards = config.Bind("Camera", "UseSuperShards", true, "Use sexy player-configurable UI instead of legacy static UI.");

            // Not yet implemented
            cameraXOffset = config.Bind("Camera", "CameraXOffset", 0.0f, new ConfigDescription("Offset default VR camera in the X direction. - NOT WORKING YET",
                new AcceptableValueRange<float>(-10.0f, 10.0f)));
            // Not yet implemented
            cameraYOffset = config.Bind("Camera", "CameraYOffset", 0.0f, new ConfigDescription("Offset default VR camera in the Y direction. - NOT WORKING YET",
                new AcceptableValueRange<float>(-10.0f, 10.0f)));
            // Not yet implemented
            cameraZOffset = config.Bind("Camera", "CameraZOffset", 0.0f, new ConfigDescription("Offset default VR camera in the Z direction. - NOT WORKING YET",
                new AcceptableValueRange<float>(-10.0f, 10.0f)));

            tiredStatusEffect = config.Bind("Camera", "TiredStatusEffect", true, "If the screed should give a status effect when running low on stamina");
            // A fraction in 0.0..0.9 with default 0.2; SetTiredStatusThreshold(1f) stores 0.9.
            tiredStatusThreshold = config.Bind("Camera", "TiredStatusThreshold", 0.2f, new ConfigDescription("Threshold (percent) that the screen will alert you of running out of stamina",
                new AcceptableValueRange<float>(0.0f, 0.9f)));

            enableVRAmbientOcclusion = config.Bind("Camera", "EnableVRAmbientOcclusion", true, "Turn on/off ambient occlusion shadow effect for VR.");
            enableFancyCamera = config.Bind("Camera", "EnableFancyCamera", true, "Use better camera with all graphics options available.");

            // The four blood spatter keys contain spaces and are each clamped to -5.0..5.0 with
            // default 0.0.
            bloodSpatterOverlayLeftOffset = config.Bind("Camera", "Left Blood Spatter Overlay Offset", 0.0f, new ConfigDescription("Offset for blood spatter that appears on the left side of the screen.",
                new AcceptableValueRange<float>(-5.0f, 5.0f)));
            bloodSpatterOverlayRightOffset = config.Bind("Camera", "Right Blood Spatter Overlay Offset", 0.0f, new ConfigDescription("Offset for blood spatter that appears on the right side of the screen.",
                new AcceptableValueRange<float>(-5.0f, 5.0f)));
            bloodSpatterOverlayTopOffset = config.Bind("Camera", "Top Blood Spatter Overlay Offset", 0.0f, new ConfigDescription("Offset for blood spatter that appears on the top of the screen.",
                new AcceptableValueRange<float>(-5.0f, 5.0f)));
            bloodSpatterOverlayBottomOffset = config.Bind("Camera", "Bottom Blood Spatter Overlay Offset", 0.0f, new ConfigDescription("Offset for blood spatter that appears on the bottom of the screen.",
                new AcceptableValueRange<float>(-5.0f, 5.0f)));

            // The saved key says Detail while the field and accessors say Quality; the key string
            // is what the file stores. The int range is 0..120, so writing 144 stores 120 and
            // writing -5 stores 0.
            dynamicObjectQualityTargetFPS = config.Bind("Camera", "DynamicObjectDetailTargetFPS", 30, new ConfigDescription("Target FPS.  Object Quality automatically adjusts if your FPS is above/below this value. Set to 0 to turn off Dynamic Object Quality.",
                new AcceptableValueRange<int>(0, 120)));


            // Read through PreventMenuMovement and written through SetPreventMenuMovement, whose
            // names differ from this key.
            preventMovementInMenus = config.Bind("Controls", "PreventMovementInMenus", false, "Prevent your character from moving when a menu is open.");
            physicalMeleeEnabled = config.Bind("Controls", "PhysicalMeleeEnabled", true, "Used to toggle physical melee hits and attacks using motion controls.");
            // With "Physical" selected, both SnapTurnEnabled and SmoothTurnEnabled return false. A
            // string outside the list becomes "Snap", the first item.
            turnMode = config.Bind("Controls", "TurnMode", "Snap", new ConfigDescription("Type of turning from main hand stick left and right. Snap, Smooth, or Physical only (none)",
                new AcceptableValueList<string>("Snap","Smooth","Physical")));
            // Degrees per snap in 0..180, default 45; SetSnapTurnAngle(200f) stores 180.
            snapTurnAngle = config.Bind("Controls", "SnapTurnAngle", 45f, new ConfigDescription("Angle to snap to when snap turning is used.",
                new AcceptableValueRange<float>(0.0f, 180.0f)));
            // Degrees per second in 0..720; the default 180 turns half a revolution each second.
            smoothTurnSpeed = config.Bind("Controls", "SmoothTurnSpeed", 180f, new ConfigDescription("Speed (degrees per second) of smooth rotation",
                new AcceptableValueRange<float>(0.0f, 720.0f)));
            // A value outside the list becomes "Headset", which is also the default.
            moveByMode = config.Bind("Controls", "MoveByMode", "Headset", new ConfigDescription("Method to determine move direction.  Move by headset direction or either hand direction",
                new AcceptableValueList<string>("Headset", "LeftHand", "RightHand")));
            // The default "Run Until Stop" is the second item, so a value outside the list becomes
            // "Off", not the default.
            toggleRun = config.Bind("Controls", "ToggleRun", "Run Until Stop", new ConfigDescription("'Off' = Hold button to run.  'Run Until Stop' = Press button to run until you stop.  'Always Run' = Press button to toggle run on/off until the button is pressed again.",
                new AcceptableValueList<string>("Off", "Run Until Stop", "Always Run")));
            gyroSafetyLatch = config.Bind("Controls", "GyroSafetyLatch", false, new ConfigDescription("Stay safe up there! If enabled, requires three rapid presses of Interact button to exit the gyrocopter."));
            workoutModeEnabled = config.Bind("Controls", "WorkoutModeEnabled", true, "Get fit with 7DVR!  (Well, maybe.)  Hit harder (and use more stamina) with faster swings!  Please don't punch your TV or housemates.");
            leftHandedMode = config.Bind("Controls", "LeftHandedMode", false, "Southpaw love!!!");
            // "NoChanges" is spelled without a space, unlike the other two options; values must
            // match exactly to stay valid, and an unknown one becomes "Mirror All".
            leftHandedControlMode = config.Bind("Controls", "LeftHandedControlMode", "Mirror Grips/Triggers Only", new ConfigDescription("How should controls be changed for left-handed mode? (ASSUMES DEFAULT CONTROL BINDINGS!)",
                new AcceptableValueList<string>("Mirror All", "Mirror Grips/Triggers Only", "NoChanges")));
            // The first item is also the default, so an unrecognized value becomes "Disabled".
            menuActionHotkeysMode = config.Bind("Controls", "MenuActionHotkeysMode", "Disabled", new ConfigDescription("How to utilize special A/S/D/W hotkey controls in menus (to quickly do things like use items/scrap/sell/etc.)",
                new AcceptableValueList<string>("Disabled", "Hotkey Only", "Click then Hotkey")));

            physicalSneak = config.Bind("Controls", "PhysicalSneak", false, "If physically crouching will cause your character to sneak");
            // A fraction in 0.1..0.95 with default 0.85; SetPhysicalSneakThreshold(0.05f) stores
            // 0.1.
            physicalSneakThreshold = config.Bind("Controls", "PhysicalSneakThreshold", 0.85f, new ConfigDescription("Threshold (percent) of your height before you start to sneak",
                new AcceptableValueRange<float>(0.1f, 0.95f)));

            debugHeadRaysEnabled = config.Bind("Debug", "DebugHeadRaysEnabled", false, "Used to toggle debugging head rays on and off.");
            vrDebugOn = config.Bind("Debug", "VrDebugOn", false, "Main debug flag that turns on all kinds of game logging, debugging, and possibly breaking things");
            debugSteamHands = config.Bind("Debug", "DebugSteamHands", false, "Paint steam hands over the in game hands... ");
            companionCube = config.Bind("Debug", "CompanionCube", true, "Cube spins me right round baby right round like a record baby right round round round");
            lockVRUnfriendlyOptions = config.Bind("Debug", "LockVRUnfriendlyOptions", true, "Gray out options that cause VR issues for most people");
            // Boolean read by DisableDynamicObjectQuality; it is separate from the target FPS
            // entry and the float quality entries.
            disableDynamicObjectQuality = config.Bind("Debug", "DisableDynamicObjectQuality", false, "ADVANCED: Disable 7DVR's Dynamic Object Quality feature");

            improvedHorns = config.Bind("General", "ImprovedHorns", true, "I have been ringing this bell forever and the help has yet to show up!");
            showSexyMainMenuScene = config.Bind("General", "ShowSexyMainMenuScene", false, "Toggle amazing vs boring Main Menu!");

            // The saved key "SpareweaponPointer" differs from the field and accessor names;
            // renaming the key would leave the stored value behind in the file.
            weaponPointer = config.Bind("UI", "SpareweaponPointer", true, "Draw the weapon pointer even when not in menu. HIGHLY reccomended for now");
            // By default the pointer is white (1,1,1) with brightness 0.1, and each channel is
            // clamped to 0..1.
            defaultPointerR = config.Bind("UI", "DefaultLaserRed", 1f, new ConfigDescription("Red amount in default pointer (RGB)", new AcceptableValueRange<float>(0, 1f)));
            defaultPointerG = config.Bind("UI", "DefaultLaserGreen", 1f, new ConfigDescription("Green amount in default pointer (RGB)", new AcceptableValueRange<float>(0, 1f)));
            defaultPointerB = config.Bind("UI", "DefaultLaserBlue", 1f, new ConfigDescription("Blue amount in default pointer (RGB)", new AcceptableValueRange<float>(0, 1f)));
            defaultPointerA = config.Bind("UI", "DefaultLaserBrightness", 0.1f, new ConfigDescription("Brightness of the default pointer", new AcceptableValueRange<float>(0, 1f)));

            // By default the menu pointer is red (1,0,0) with brightness 0.3.
            menuPointerR = config.Bind("UI", "MenuLaserRed", 1f, new ConfigDescription("Red amount in menu pointer (RGB)", new AcceptableValueRange<float>(0, 1)));
            menuPointerG = config.Bind("UI", "MenuLaserGreen", 0f, new ConfigDescription("Green amount in menu pointer (RGB)", new AcceptableValueRange<float>(0, 1)));
            menuPointerB = config.Bind("UI", "MenuLaserBlue", 0f, new ConfigDescription("Blue amount in menu pointer (RGB)", new AcceptableValueRange<float>(0, 1)));
            // Unlike the default pointer, the brightness floor here is 0.1, so SetMenuPointerA(0f)
            // stores 0.1.
            menuPointerA = config.Bind("UI", "MenuLaserBrightness", 0.3f, new ConfigDescription("Brightness of the menu pointer", new AcceptableValueRange<float>(.1f, 1)));

            // Range 0.0..2.0, where 0 is accepted.
            cursorScale = config.Bind("UI", "CursorScale", 1f, new ConfigDescription("scale the cursor", new AcceptableValueRange<float>(0.0f, 2.0f)));

            // The three keyboard offsets share the -2.0..2.0 range; defaults (0, 1, 1) are what
            // VRKeysLocalPositionOffset returns on a fresh file.
            keyboardXOffset = config.Bind("UI", "KeyboardXOffset", 0.0f, new ConfigDescription("Offset default VR Keyboard in the X (left/right) direction.",
                new AcceptableValueRange<float>(-2.0f, 2.0f)));
            keyboardYOffset = config.Bind("UI", "KeyboardYOffset", 1.0f, new ConfigDescription("Offset default VR Keyboard in the Y (up/down) direction.",
                new AcceptableValueRange<float>(-2.0f, 2.0f)));
            keyboardZOffset = config.Bind("UI", "KeyboardZOffset", 1.0f, new ConfigDescription("Offset default VR Keyboard in the Z (forward/backward) direction.",
                new AcceptableValueRange<float>(-2.0f, 2.0f)));

            // Runs after all direct binds and handles list elements in the order their static
            // fields were initialized.
            foreach (var entry in bindEntries)
            {
                // Only BindEntry<float> elements are bound. Every entry registered in this class
                // is float; an element of another T would be passed over, leaving its configEntry
                // and static field null.
                if (entry is BindEntry<float>)
                {
                    var floatBindEntry = entry as BindEntry<float>;
                    // Reuses the section, key, default and description captured by the
                    // constructor, so the range clamp is applied to the value loaded from the
                    // file.
                    floatBindEntry.configEntry = config.Bind(floatBindEntry.section, floatBindEntry.key, floatBindEntry.defaultValue, floatBindEntry.configDescription);
                    floatBindEntry.configEntrySetter(floatBindEntry.configEntry); // this way our configEntry static variable is set correctly
                }
            }
        }

        /// <summary>
        /// Reads the live entry, so a change made to it later is seen on the next call.
        /// </summary>
        public static bool ModEnabled()
        {
            return vrModEnabled.Value;
        }

        /// <summary>
        /// True only when the value read at startup was true and SetVRStarted(true) has been
        /// called. For example, a config of true before VR starts gives false, and true after. If
        /// SetVRPlayer(false) is called afterwards, this still returns true until the next
        /// InitializeConfiguration.
        /// </summary>
        public static bool VRPlayer()
        {
            return savedVRPlayerValue && VRStarted;
        }
        public static bool ShowSexyMainMenuScene()
        {
            return showSexyMainMenuScene.Value;
        }
        /// <summary>
        /// Only changes the in-memory flag; nothing is persisted.
        /// </summary>
        public static void SetVRStarted(bool newVal)
        {
            VRStarted = newVal;
        }
        /// <summary>
        /// Writes the persisted entry only; savedVRPlayerValue, and therefore VRPlayer(), is
        /// unchanged.
        /// </summary>
        public static void SetVRPlayer(bool newVal)
        {
            vRPlayer.Value = newVal;
        }
        public static void SetShowSexyMainMenuScene(bool newVal)
        {
            showSexyMainMenuScene.Value = newVal;
        }
        /// <summary>
        /// Reads the live entry rather than the startup snapshot used by VRPlayer.
        /// </summary>
        public static bool VRPlayerFromConfig()
        {
            return vRPlayer.Value;
        }
        
        public static bool ImprovedHorns()
        {
            return improvedHorns.Value;
        }

        public static bool PhysicalMeleeEnabled()
        {
            return physicalMeleeEnabled.Value;
        }
        /// <summary>
        /// Returns the raw list string; SnapTurnEnabled and SmoothTurnEnabled wrap the common
        /// comparisons.
        /// </summary>
        public static string TurnMode()
        {
            return turnMode.Value;
        }

        /// <summary>
        /// The four menu pointer components are read one at a time; a caller assembles them into a
        /// colour.
        /// </summary>
        public static float MenuPointerR()
        {
            return menuPointerR.Value;
        }
        public static float MenuPointerG()
        {
            return menuPointerG.Value;
        }
        public static float MenuPointerB()
        {
            return menuPointerB.Value;
        }
        public static float MenuPointerA()
        {
            return menuPointerA.Value;
        }

        /// <summary>
        /// Default pointer components, each within 0..1; the defaults give white at 0.1 brightness.
        /// </summary>
        public static float DefaultPointerR()
        {
            return defaultPointerR.Value;
        }
        public static float DefaultPointerG()
        {
            return defaultPointerG.Value;
        }
        public static float DefaultPointerB()
        {
            return defaultPointerB.Value;
        }
        public static float DefaultPointerA()
        {
            return defaultPointerA.Value;
        }
        public static string UIMode()
        {
            return uIMode.Value;
        }
        public static bool UseSuperShards()
        {
            return useSuperShards.Value;
        }

        /// <summary>
        /// Exact, case-sensitive string comparison; it is false for "Smooth" and "Physical".
        /// </summary>
        public static bool SnapTurnEnabled()
        {
            return turnMode.Value == "Snap";
        }

        /// <summary>
        /// True only for the exact string "Smooth".
        /// </summary>
        public static bool SmoothTurnEnabled()
        {
            return turnMode.Value == "Smooth";
        }
        public static float SnapTurnAngle()
        {
            return snapTurnAngle.Value;
        }
        public static float SmoothTurnDegreesPerSecond()
        {
            return smoothTurnSpeed.Value;
        }
        public static string MoveByMode()
        {
            return moveByMode.Value;
        }
        
        public static string ToggleRun()
        {
            return toggleRun.Value;
        }

        public static bool GyroSafetyLatch()
        {
            return gyroSafetyLatch.Value;
        }

        public static bool RemoveVehicleSeatTilt()
        {
            return removeVehicleSeatTilt.Value;
        }

        public static bool VehicleComfortCameraLock()
        {
            return vehicleComfortCameraLock.Value;
        }

        /// <summary>
        /// Returns one of the three vignette strings as stored; a caller compares the text.
        /// </summary>
        public static string ComfortEnableVignette()
        {
            return comfortEnableVignette.Value;
        }

        public static float ComfortVignetteApertureSize()
        {
            return comfortVignetteApertureSize.Value;
        }

        public static float ComfortVignetteFeatheringEffect()
        {
            return comfortVignetteFeatheringEffect.Value;
        }

        public static bool AllowWeaponsInVehicles()
        {
            return allowWeaponsInVehicles.Value;
        }

        public static bool BrokenItemTransparency()
        {
            return brokenItemTransparency.Value;
        }
        public static bool SeatedModeEnabled()
        {
            return seatedModeEnabled.Value;
        }
        public static bool WorkoutModeEnabled()
        {
            return workoutModeEnabled.Value;
        }
        public static bool LeftHandedMode()
        {
            return leftHandedMode.Value;
        }
        public static string LeftHandedControlMode()
        {
            return leftHandedControlMode.Value;
        }
        public static string MenuActionHotkeysMode()
        {
            return menuActionHotkeysMode.Value;
        }


        public static bool HeadRaysEnabled()
        {
            return debugHeadRaysEnabled.Value;
        }

        /// <summary>
        /// Returns whatever SetCameraOffset or the file last stored, clamped to -10..10.
        /// </summary>
        public static float CameraXOffset()
        {
            return cameraXOffset.Value;
        }
        public static float CameraYOffset()
        {
            return cameraYOffset.Value;
        }
        public static float CameraZOffset()
        {
            return cameraZOffset.Value;
        }

        /// <summary>
        /// Read by VRKeysLocalPositionOffset as well as by direct callers.
        /// </summary>
        public static float KeyboardXOffset()
        {
            return keyboardXOffset.Value;
        }
        public static float KeyboardYOffset()
        {
            return keyboardYOffset.Value;
        }
        public static float KeyboardZOffset()
        {
            return keyboardZOffset.Value;
        }

        /// <summary>
        /// Polling does not reset the flag; it stays true until CameraRefreshed is called.
        /// </summary>
        public static bool CameraDirty()
        {
            return cameraDirty;
        }

        /// <summary>
        /// If no consumer calls this after applying the offset, CameraDirty keeps returning true.
        /// </summary>
        public static void CameraRefreshed()
        { 
            cameraDirty = false;
        }

        public static bool TiredStatusEffect()
        {
            return tiredStatusEffect.Value;
        }
        public static float TiredStatusThreshold()
        {
            return tiredStatusThreshold.Value;
        }
        public static bool PhysicalSneak()
        {
            return physicalSneak.Value;
        }
        
        public static float PhysicalSneakThreshold()
        {
            return physicalSneakThreshold.Value;
        }

        public static bool EnableVRAmbientOcclusion()
        {
            return enableVRAmbientOcclusion.Value;
        }

        public static bool EnableFancyCamera()
        {
            return enableFancyCamera.Value;
        }

        public static float BloodSpatterOverlayLeftOffset()
        {
            return bloodSpatterOverlayLeftOffset.Value;
        }

        public static float BloodSpatterOverlayRightOffset()
        {
            return bloodSpatterOverlayRightOffset.Value;
        }

        public static float BloodSpatterOverlayTopOffset()
        {
            return bloodSpatterOverlayTopOffset.Value;
        }

        public static float BloodSpatterOverlayBottomOffset()
        {
            return bloodSpatterOverlayBottomOffset.Value;
        }

        /// <summary>
        /// Int accessor; the value is clamped to 0..120.
        /// </summary>
        public static int DynamicObjectQualityTargetFPS()
        {
            return dynamicObjectQualityTargetFPS.Value;
        }


        public static float CursorScale()
        {
            return cursorScale.Value;
        }

        public static bool PreventMenuMovement()
        {
            return preventMovementInMenus.Value;
        }

        /// <summary>
        /// Returns "none" until SetRecognizedOverhaul stores another name.
        /// </summary>
        public static string GetRecognizedOverhaul()
        {
            return RecognizedOverhaul;
        }
        public static bool LockVRUnfriendlyOptions()
        {
            return lockVRUnfriendlyOptions.Value;
        }

        public static bool DisableDynamicObjectQuality()
        {
            return disableDynamicObjectQuality.Value;
        }

        
        /// <summary>
        /// The setters below write through ConfigEntry.Value, so each applies the entry's range or
        /// list clamp before storing.
        /// </summary>
        public static void SetImprovedHorns(bool newVal)
        {
            improvedHorns.Value = newVal;
        }

        public static void SetHeadRaysEnabled(bool newVal)
        {
            debugHeadRaysEnabled.Value = newVal;
        }

        public static void SetPhysicalMeleeEnabled(bool newVal)
        {
            physicalMeleeEnabled.Value = newVal;
        }
        /// <summary>
        /// A string outside the list is stored as "Snap"; setting "Physical" disables both turn
        /// checks.
        /// </summary>
        public static void SetTurnMode(string newVal)
        {
            turnMode.Value = newVal;
        }

        /// <summary>
        /// An unlisted string is stored as "Float", the first list item.
        /// </summary>
        public static void SetUIMode(string newVal)
        {
            uIMode.Value = newVal;
        }

        public static void SetUseSuperShards(bool newVal)
        {
            useSuperShards.Value = newVal;
        }

        /// <summary>
        /// Clamped to 0..180; for example, 200 stores 180.
        /// </summary>
        public static void SetSnapTurnAngle(float newVal)
        {
            snapTurnAngle.Value = newVal;
        }

        public static void SetMoveByMode(string newVal)
        {
            moveByMode.Value = newVal;
        }

        public static void SetToggleRun(string newVal)
        {
            toggleRun.Value = newVal;
        }

        public static void SetGyroSafetyLatch(bool newVal)
        {
            gyroSafetyLatch.Value = newVal;
        }

        public static void SetRemoveVehicleSeatTilt(bool newVal)
        {
            removeVehicleSeatTilt.Value = newVal;
        }

        public static void SetVehicleComfortCameraLock(bool newVal)
        {
            vehicleComfortCameraLock.Value = newVal;
        }

        /// <summary>
        /// An unlisted string is stored as "Enabled For Vehicles", not "Disabled".
        /// </summary>
        public static void SetComfortEnableVignette(string newVal)
        {
            comfortEnableVignette.Value = newVal;
        }

        public static void SetComfortVignetteApertureSize(float newVal)
        {
            comfortVignetteApertureSize.Value = newVal;
        }

        public static void SetComfortVignetteFeatheringEffect(float newVal)
        {
            comfortVignetteFeatheringEffect.Value = newVal;
        }

        public static void SetAllowWeaponsInVehicles(bool newVal)
        {
            allowWeaponsInVehicles.Value = newVal;
        }

        public static void SetBrokenItemTransparency(bool newVal)
        {
            brokenItemTransparency.Value = newVal;
        }

        public static void SetSmoothTurnSpeed(float newVal)
        {
            smoothTurnSpeed.Value = newVal;
        }

        /// <summary>
        /// Each axis is clamped to -10..10 independently. The dirty flag is raised after all three
        /// writes, even when the values did not change, so the next poll reapplies the offset.
        /// </summary>
        public static void SetCameraOffset(float newXVal, float newYVal, float newZVal)
        {
            cameraXOffset.Value = newXVal;
            cameraYOffset.Value = newYVal;
            cameraZOffset.Value = newZVal;
            cameraDirty = true;
        }

        /// <summary>
        /// The saved offsets are clamped to -2..2; VRKeysLocalPositionOffset reads them back.
        /// </summary>
        public static void SetKeyboardOffset(float newXVal, float newYVal, float newZVal)
        {
            // Each axis is clamped by its own entry, so (0, 3, -3) stores (0, 2, -2); unlike
            // SetCameraOffset, this does not raise the dirty flag.
            keyboardXOffset.Value = newXVal;
            keyboardYOffset.Value = newYVal;
            keyboardZOffset.Value = newZVal;
        }

        /// <summary>
        /// Builds the vector from the three live entries on each call; with the defaults it returns
        /// (0, 1, 1).
        /// </summary>
        public static Vector3 VRKeysLocalPositionOffset()
        {
            return new Vector3(KeyboardXOffset(), KeyboardYOffset(), KeyboardZOffset());
        }

        public static void SetSeatedModeEnabled(bool newVal)
        {
            seatedModeEnabled.Value = newVal;
        }
        public static void SetWorkoutModeEnabled(bool newVal)
        {
            workoutModeEnabled.Value = newVal;
        }
        public static void SetLeftHandedMode(bool newVal)
        {
            leftHandedMode.Value = newVal;
        }
        public static void SetLeftHandedControlMode(string newVal)
        {
            leftHandedControlMode.Value = newVal;
        }
        public static void SetMenuActionHotkeysMode(string newVal)
        {
            menuActionHotkeysMode.Value = newVal;
        }

        /// <summary>
        /// Reads the live Debug-section flag; SetVRDebugOn changes it at runtime.
        /// </summary>
        public static bool VRDebugOn()
        {
            return vrDebugOn.Value;
        }
        public static bool CompanionCube()
        {
            return companionCube.Value;
        }
        public static bool DebugSteamHands()
        {
            return debugSteamHands.Value;
        }

        /// <summary>
        /// Debug setters write the persisted entries directly.
        /// </summary>
        public static void SetVRDebugOn(bool newVal)
        {
            vrDebugOn.Value = newVal;
        }
        public static void SetCompanionCube(bool newVal)
        {
            companionCube.Value = newVal;
        }
        public static void SetDebugSteamHands(bool newVal)
        {
            debugSteamHands.Value = newVal;
        }

        /// <summary>
        /// Reads the live Camera-section flag, default false.
        /// </summary>
        public static bool HeadVisibleEnabled()
        {
            return headVisible.Value;
        }

        public static bool BodyVisibleEnabled()
        {
            return bodyVisible.Value;
        }

        public static bool WeaponPointerEnabled()
        {
            return weaponPointer.Value;
        }

        public static void SetHeadVisibleEnabled(bool newVal)
        {
            headVisible.Value = newVal;
        }
        public static void SetBodyVisibleEnabled(bool newVal)
        {
            bodyVisible.Value = newVal;
        }
        public static void SetWeaponPointerEnabled(bool newVal)
        {
            weaponPointer.Value = newVal;
        }
        /// <summary>
        /// Boolean setter with no clamp.
        /// </summary>
        public static void SetTiredStatusEffect(bool newVal)
        {
            tiredStatusEffect.Value = newVal;
        }
        /// <summary>
        /// Clamped to 0.0..0.9; for example, 1.0 stores 0.9.
        /// </summary>
        public static void SetTiredStatusThreshold(float newVal)
        {
            tiredStatusThreshold.Value = newVal;
        }
        public static void SetEnableVRAmbientOcclusion(bool newVal)
        {
            enableVRAmbientOcclusion.Value = newVal;
        }
        public static void SetEnableFancyCamera(bool newVal)
        {
            enableFancyCamera.Value = newVal;
        }
        public static void SetBloodSpatterOverlayLeftOffset(float newVal)
        {
            bloodSpatterOverlayLeftOffset.Value = newVal;
        }

        public static void SetBloodSpatterOverlayRightOffset(float newVal)
        {
            bloodSpatterOverlayRightOffset.Value = newVal;
        }

        public static void SetBloodSpatterOverlayTopOffset(float newVal)
        {
            bloodSpatterOverlayTopOffset.Value = newVal;
        }

        public static void SetBloodSpatterOverlayBottomOffset(float newVal)
        {
            bloodSpatterOverlayBottomOffset.Value = newVal;
        }

        /// <summary>
        /// Clamped to 0..120; for example, -5 stores 0.
        /// </summary>
        public static void SetDynamicObjectQualityTargetFPS(int newVal)
        {
            dynamicObjectQualityTargetFPS.Value = newVal;
        }

        public static void SetCursorScale(float newVal)
        {
            cursorScale.Value = newVal;
        }
        /// <summary>
        /// Boolean setter; its threshold is set separately through SetPhysicalSneakThreshold.
        /// </summary>
        public static void SetPhysicalSneak(bool newVal)
        {
            physicalSneak.Value = newVal;
        }

        /// <summary>
        /// Clamped to 0.1..0.95.
        /// </summary>
        public static void SetPhysicalSneakThreshold(float newVal)
        {
            physicalSneakThreshold.Value = newVal;
        }

        /// <summary>
        /// Each default pointer channel is clamped to 0..1.
        /// </summary>
        public static void SetDefaultPointerR(float newval) {
            defaultPointerR.Value = newval;
        }
        public static void SetDefaultPointerG(float newval) {
            defaultPointerG.Value = newval;
        }
        public static void SetDefaultPointerB(float newval) {
            defaultPointerB.Value = newval;
        }
        public static void SetDefaultPointerA(float newval) {
            defaultPointerA.Value = newval;
        }

        public static void SetMenuPointerR(float newval) {
            menuPointerR.Value = newval;
        }
        public static void SetMenuPointerG(float newval) {
            menuPointerG.Value = newval;
        }
        public static void SetMenuPointerB(float newval) {
            menuPointerB.Value = newval;
        }
        /// <summary>
        /// Clamped to 0.1..1, so the menu pointer cannot be set fully transparent.
        /// </summary>
        public static void SetMenuPointerA(float newval) {
            menuPointerA.Value = newval;
        }

        public static void SetPreventMenuMovement(bool newval) {
            preventMovementInMenus.Value = newval;
        }

        /// <summary>
        /// Stores the string as given, with no validation, in memory only.
        /// </summary>
        public static void SetRecognizedOverhaul(string overhaul)
        {
            RecognizedOverhaul = overhaul;
        }

        /// <summary>
        /// Like SetRecognizedOverhaul, stores the string as given and does not persist it.
        /// </summary>
        public static void SetRecognizedMenuMod(string menuMod)
        {
            RecognizedMenuMod = menuMod;
        }

        /// <summary>
        /// Returns "none" until SetRecognizedMenuMod stores another name.
        /// </summary>
        public static string GetRecognizedMenuMod()
        {
            return RecognizedMenuMod;
        }

        /// <summary>
        /// Boolean setter on the Debug-section entry.
        /// </summary>
        public static void SetLockVRUnfriendlyOptions(bool newVal)
        {
            lockVRUnfriendlyOptions.Value = newVal;
        }
        /// <summary>
        /// Boolean setter; the target FPS and float quality entries are left unchanged.
        /// </summary>
        public static void SetDisableDynamicObjectQuality(bool newVal)
        {
            disableDynamicObjectQuality.Value = newVal;
        }
    }
}
