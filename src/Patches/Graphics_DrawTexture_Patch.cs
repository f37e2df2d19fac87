using System;
using _fenneTo.VRCore.UI;
using HarmonyLib;
using _fenneTo.VRCore;
using _fenneTo.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace _fenneTo.Patches
{
    /// <summary> 
    /// Damage overlay textures drawn with Graphics.DrawTexture() are redirected to an overlay panel managed by VRGUI;
    /// all other textures are drawn normally.
    /// </summary>
    [HarmonyPatch(typeof(Graphics))]
    [HarmonyPatch("DrawTexture")]
    [HarmonyPatch(new System.Type[] { typeof(Rect), typeof(Texture), typeof(Material) })]
    class Graphics_DrawTexture_Patch
    {
        static bool Prefix(Rect screenRect, Texture texture, Material mat)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return true;
            }

            // Only textures whose name contains "damage_" are redirected, and the original draw is
            // skipped for them.
            if (!texture.name.Contains("damage_"))
            {
                return true;
            }
            else
            {
                VRGUI.UpdateOrCreateOverlayPanel(screenRect, texture, mat);

                return false;
            }
        }
    }
}
