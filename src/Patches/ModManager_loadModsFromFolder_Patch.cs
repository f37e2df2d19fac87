/*
 * Runs after ModManager.loadModsFromFolder, from its second call onward. It re-adds 7DVR and drops
 * TFP_Harmony from the loaded-mod collection, and copies a VR or flat logo image to a fixed logo
 * path. It then scans every loaded mod by name and author to record a recognized overhaul, a
 * recognized menu mod and several compatibility flags on VRPlayer. Last, it calls
 * HarmonyPatcher.DoOtherModPatching, after all those flags are set. The counter is never reset, so
 * each later call repeats the whole pass.
 */
using System.Collections.Generic;
using System.IO;
using _fenneTo.Utilities;
using BepInEx;
using HarmonyLib;
using _fenneTo.VRCore;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(ModManager))]
    [HarmonyPatch("loadModsFromFolder")]
    class ModManager_loadModsFromFolder_Patch
    {
        /// <summary>
        /// Counts calls to loadModsFromFolder. The body is skipped on the first call and runs on
        /// the second and on every later call.
        /// </summary>
        static int counter = 0;
        static void Postfix(DictionaryList<string, Mod> ___loadedMods)
        {
            counter++;
            if (counter >= 2)
            {
                //Hack. TFP_Harmony loads sometimes before or after fenneto and we want fenneto to load harmony. This only needs to be done once.
                Mod _7dvr = null;
                // Matches on the Mod's Name rather than its key. If more than one entry has the
                // name 7DVR, the last one seen wins.
                foreach (KeyValuePair<string, Mod> keyValuePair in ___loadedMods.dict)
                {
                    Mod mod = keyValuePair.Value;
                    if (mod.Name == "7DVR")
                    {
                        _7dvr = mod;
                    }
                }

                // Remove then Add re-inserts the same Mod object under the 7DVR key. TFP_Harmony
                // is removed only when 7DVR was found.
                if (_7dvr != null)
                {
                    //remove old
                    ___loadedMods.Remove("7DVR");
                    ___loadedMods.Add("7DVR", _7dvr);
                    LogUtils.LogDebug("7DVR WARNING: Ignoring 0_TFP_Harmony. We will lie about it later so it's ok.");
                    ___loadedMods.Remove("TFP_Harmony");
                }

                // Both candidate images and the destination are in the Mods/7DVR/Config/Images
                // folder under the game root.
                string imageSourcePath = "";

                if (_7DVRConfig.VRPlayer())
                {
                    LogUtils.LogDebug("VR MODE... YAY! Installing VR Logo");
                    imageSourcePath = Path.Combine(new string[]
                       {
                    Paths.GameRootPath,
                    "Mods",
                    "7DVR",
                    "Config",
                    "Images",
                    "7DVR_VR.png"
                       });
                }
                else
                {
                    LogUtils.LogDebug("Flat Mode... using Ally Logo");
                    imageSourcePath = Path.Combine(new string[]
                     {
                    Paths.GameRootPath,
                    "Mods",
                    "7DVR",
                    "Config",
                    "Images",
                    "7DVR_Flat.png"
                     });
                }
                string destinationPath = Path.Combine(new string[]
                {
                    Paths.GameRootPath,
                    "Mods",
                    "7DVR",
                    "Config",
                    "Images",
                    "7DVRLogo.png"
                });

                // Overwrites 7DVRLogo.png only when the chosen source exists. Otherwise any
                // earlier logo file is left in place.
                if (File.Exists(imageSourcePath))
                {
                    File.Copy(imageSourcePath, destinationPath, true);
                }

                LogUtils.LogInfo("---------------------------------------------------");
                LogUtils.LogInfo("Full List of installed Mods:");
                // Defaults to Vanilla, and each recognized overhaul name overwrites it. With
                // several overhauls the last in list order wins: DarknessFallsCore followed by
                // Rebirth gives Rebirth.
                string overhaul = "Vanilla";
                foreach (var mod in ___loadedMods.list)
                {
                    LogUtils.LogInfo("  " + mod.Name);
                    switch (mod.Name)
                    {
                        case "District_Zero":
                            overhaul = "DistrictZero";
                            break;
                        case "DarknessFallsCore":
                            overhaul = "DarknessFalls";
                            break;
                        case "War3zuk_AIO_Overhaul":
                            overhaul = "War3zuk";
                            break;
                        case "Asia_Mod":
                            overhaul = "AsiaMod";
                            break;
                        case "Afterlife":
                            overhaul = "Afterlife";
                            break;
                        case "Rebirth":
                            overhaul = "Rebirth";
                            break;
                        // Each of these menu mod names present is passed to SetRecognizedMenuMod
                        // in list order.
                        case "zSMXmenu":
                        case "CCXUi_MainMenu":
                        case "ZMX_menu_WAIOCP":
                            _7DVRConfig.SetRecognizedMenuMod(mod.Name);
                            break;
                    }
                    // A separate switch, because a name can match in both. Afterlife sets the
                    // overhaul above and modAfterlifeLoaded here.
                    switch (mod.Name) //mods that need special callbacks here based on their names
                    {
                        case "VRoidMod":
                            VRPlayer.modVRoidLoaded = true;
                            break;
                        case "0-SCore_sphereii":
                            VRPlayer.modSCoreLoaded = true;
                            break;
                        case "Afterlife":
                            VRPlayer.modAfterlifeLoaded = true;
                            break;
                        case "Quartz":
                            VRPlayer.modQuartzLoaded = true;
                            break;
                    }

                    //check if izy weapons are loaded
                    if (mod.Name.Length >= 4)
                    {
                        // The enclosing length check means Substring(0, 4) never sees a name
                        // shorter than four characters. The author must match exactly here.
                        if (mod.Name.Substring(0, 4) == "IZY_" && mod.Author == "WeaponPackAuthor")
                        {
                            VRPlayer.modIZYWeaponsLoaded = true;
                        }

                    }
                    //check if tarkov guns loaded
                    if (mod.Name.Contains("EFT") && mod.Author.Contains("GunPackAuthor"))
                    {
                        // Both name and author are substring matches here, unlike the IZY check,
                        // which needs an exact author.
                        VRPlayer.modTarkovGunsLoaded = true;
                    }
                }

                LogUtils.LogInfo("---------------------------------------------------");
                // Called after the loop, so it receives the final overhaul value.
                _7DVRConfig.SetRecognizedOverhaul(overhaul);

                // Runs last, once every VRPlayer mod flag, the overhaul and the menu mod have been
                // recorded for this pass.
                HarmonyPatcher.DoOtherModPatching();
            }
        }
    }
}
