/*
 * Hooks a prefix into the Afterlife outline effect's material update, so that the effect renders
 * from the VR eye camera. Patch finds the target by reflection at runtime and takes a Harmony
 * instance. It returns without patching when the type or its public instance method is absent.
 * Once the patch is in place, each call to the target first runs Prefix. In VR mode, Prefix points
 * the sourceCamera field of every matching component on the eye camera at that same camera.
 */
using System;
using HarmonyLib;
using UnityEngine;
using _fenneTo.Utilities;
using _fenneTo.VRCore;


namespace _fenneTo.Patches
{
    class OutlineEffect_UpdateMaterialsPublicProperties_OtherModsPatch
    {
        public static void Patch(Harmony harmony)
        {
            // Get type of target
            Type type = Type.GetType("AL.GFX.Outlines.OutlineEffect, Afterlife");
            if (type == null)
            {
                return;
            }

            // Get the target method
            var targetMethod = type.GetMethod("UpdateMaterialsPublicProperties", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (targetMethod == null)
            {
                return;
            }

            // Get the patch methods
            var prefix = typeof(OutlineEffect_UpdateMaterialsPublicProperties_OtherModsPatch).GetMethod("Prefix");

            // Apply the patch
            harmony.Patch(targetMethod,
            prefix: new HarmonyMethod(prefix),
                postfix: null,
                transpiler: null,
                finalizer: null,
                ilmanipulator: null);

            LogUtils.LogInfo("Afterlife Patched!  Patched AL.GFX.Outlines.OutlineEffect.UpdateMaterialsPublicProperties()");
        }

        public static void Prefix()
        {
            // Outside VR mode the original method runs with nothing changed.
            if (!_7DVRConfig.VRPlayer())
                return;

            LogUtils.LogInfo("Assigning camera for Afterlife OutlineEffect.");
            foreach (Component c in VRPlayer._playerEyeCamera.GetComponents<Component>())
            {
                // Matches on the full type name string, because the type is known here only
                // through reflection.
                if (c.GetType().ToString() == "AL.GFX.Outlines.OutlineEffect")
                {
                    Traverse.Create(c).Field("sourceCamera").SetValue(VRPlayer._playerEyeCamera);
                }
            }
        }
    }
}
