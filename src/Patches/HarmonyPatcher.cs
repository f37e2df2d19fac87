using System.Reflection;
using HarmonyLib;
using _fenneTo.Utilities;

namespace _fenneTo.Patches
{
    /// <summary>
    /// Applies the plug-in's Harmony patches under one id, which Harmony_UnpatchID_Patch guards.
    /// </summary>
    public static class HarmonyPatcher
    {
        public const string HARMONY_ID = "com.fenneto.patches";

        private static Harmony _harmony;

        public static void DoPatching()
        {
            _harmony = new Harmony(HARMONY_ID);
            _harmony.PatchAll(Assembly.GetExecutingAssembly());
            LogUtils.LogInfo("Harmony patches applied as " + HARMONY_ID);
        }

        /// <summary>
        /// Patches other mods' types; each patch skips itself when its mod is not loaded. Called
        /// once the game has loaded its mods.
        /// </summary>
        public static void DoOtherModPatching()
        {
            OutlineEffect_UpdateMaterialsPublicProperties_OtherModsPatch.Patch(_harmony);
            XUiC_VehicleCompassWindow_GetBindingValue_OtherModsPatch.Patch(_harmony);
        }
    }
}
