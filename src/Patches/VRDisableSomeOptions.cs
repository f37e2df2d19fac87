/*
 * After XUiC_OptionsVideo.updateGraphicOptions in VR, sets whether several video option combo
 * boxes are enabled. With VR debug on or the lock setting off, seven combos are enabled; otherwise
 * the same seven are disabled. The object quality combo is disabled in every VR case. Flat mode
 * leaves all of them as the original set them.
 */
using _fenneTo.Utilities;
using HarmonyLib;


namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(XUiC_OptionsVideo))]
    [HarmonyPatch("updateGraphicOptions")]
    class VRDisableSomeOptions
    {
        /// <summary>
        /// Harmony fills each triple-underscore parameter from the private field of the same name,
        /// so each name must match a field on XUiC_OptionsVideo.
        /// </summary>
        static void Postfix(ref XUiC_ComboBoxList<string> ___comboVSync, ref XUiC_ComboBoxList<string> ___comboAntiAliasing, ref XUiC_ComboBoxList<string> ___comboReflectionQuality, ref XUiC_ComboBoxBool ___comboReflectedShadows, ref XUiC_ComboBoxList<string> ___comboMotionBlur, ref XUiC_ComboBoxList<string> ___comboSSReflections, ref XUiC_ComboBoxList<string> ___comboObjectQuality, ref XUiC_ComboBoxList<string> ___comboUpscalerMode)
        {
            if (_7DVRConfig.VRPlayer())
            {
                // Debug overrides the lock: with debug on and the lock on, all seven are still
                // enabled.
                if (_7DVRConfig.VRDebugOn() || !_7DVRConfig.LockVRUnfriendlyOptions())
                {
                    ___comboVSync.enabled = true;
                    ___comboAntiAliasing.enabled = true;
                    ___comboReflectionQuality.enabled = true;
                    ___comboReflectedShadows.enabled = true;
                    ___comboMotionBlur.enabled = true;
                    ___comboSSReflections.enabled = true;
                    ___comboUpscalerMode.enabled = true;
                }
                else
                {
                    //disable some options that crash the game
                    ___comboVSync.enabled = false;
                    ___comboAntiAliasing.enabled = false;
                    ___comboReflectionQuality.enabled = false;
                    ___comboReflectedShadows.enabled = false;
                    ___comboMotionBlur.enabled = false;
                    ___comboSSReflections.enabled = false;
                    ___comboUpscalerMode.enabled = false;
                }

                // Outside both branches, so it applies whether or not the lock is in effect.
                ___comboObjectQuality.enabled = false;
                
            }
        }
    }
}
