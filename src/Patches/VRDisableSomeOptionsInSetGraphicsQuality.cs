/*
 * After QualityPresetChanged, in VR with the lock on, writes zero or false to five graphics
 * preferences. It then refreshes the widgets through updateGraphicOptions. Unlike the combo-box
 * patch, VR debug mode does not stop this.
 */
using _fenneTo.Utilities;
using HarmonyLib;


namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(XUiC_OptionsVideo))]
    [HarmonyPatch("QualityPresetChanged")]
    class VRDisableSomeOptionsInSetGraphicsQuality
    {
        static void Postfix(XUiC_OptionsVideo __instance)
        {
            if (_7DVRConfig.VRPlayer() && _7DVRConfig.LockVRUnfriendlyOptions())
            {
                //these new values overwrite the values set by SetGraphicsQuality for graphics quality presets!
                GamePrefs.Set(EnumGamePrefs.OptionsGfxVsync, 0);
                GamePrefs.Set(EnumGamePrefs.OptionsGfxReflectionQuality, 0);
                GamePrefs.Set(EnumGamePrefs.OptionsGfxAAMode, 0);
                GamePrefs.Set(EnumGamePrefs.OptionsGfxReflectedShadows, false);
                GamePrefs.Set(EnumGamePrefs.OptionsGfxUpscalingMode, 0);
                // Called after the Set calls so the widgets read the overwritten values. As a
                // patched method, this call also runs the combo-box enable postfix.
                __instance.updateGraphicOptions();
            }
        }
    }
}
