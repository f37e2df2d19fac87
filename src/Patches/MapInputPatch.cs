/*
 * Adapts the map window to the VR player. When the fancy camera is off, the positionMap postfix
 * publishes the map's position, background position and scale as global shader vectors. When
 * modQuartzLoaded is set, the scale is first stretched by the map texture's size relative to 712.
 * Opening the map subscribes the map area's OnPreRender to the eye camera's LocalPlayerCamera
 * PreRender event, and closing it unsubscribes, so the open and close patches must stay paired.
 */
using System;
using HarmonyLib;
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;
using UnityEngine;

namespace _fenneTo.Patches
{
    //Pass the map position and scale to the map shader when the fancy camera is disabled
    [HarmonyPatch(typeof(XUiC_MapArea))]
    [HarmonyPatch("positionMap")]
    class mapAreaPatch
    {
        static void Postfix(Vector2 ___mapPos, float ___mapScale, Vector2 ___mapBGPos, XUiV_Texture ___xuiTexture, XUiC_MapArea __instance)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            if (!_7DVRConfig.EnableFancyCamera())
            {
                if (VRPlayer.modQuartzLoaded)
                {
                    // Per-axis factor relative to a 712-unit texture. For example, a texture 1068
                    // wide gives 1.5, so the x scale sent to the shader is mapScale * 1.5.
                    float modifierX = ___xuiTexture.Size.x / 712f;
                    float modifierY = ___xuiTexture.Size.y / 712f;

                    Shader.SetGlobalVector("_MainMapPosAndScale", new Vector4(___mapPos.x, ___mapPos.y, ___mapScale * modifierX, ___mapScale * modifierY));
                    Shader.SetGlobalVector("_MainMapBGPosAndScale", new Vector4(___mapBGPos.x, ___mapBGPos.y, ___mapScale * modifierX, ___mapScale * modifierY));
                }
                else
                {
                    Shader.SetGlobalVector("_MainMapPosAndScale", new Vector4(___mapPos.x, ___mapPos.y, ___mapScale, ___mapScale));
                    Shader.SetGlobalVector("_MainMapBGPosAndScale", new Vector4(___mapBGPos.x, ___mapBGPos.y, ___mapScale, ___mapScale));
                }
            }
        }
    }


    [HarmonyPatch(typeof(XUiC_MapArea))]
    [HarmonyPatch("OnOpen")]
    class XUiC_MapArea_OnOpen_Patch
    {
        static void Postfix(XUiC_MapArea __instance)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            LocalPlayerCamera localPlayerCamera = VRPlayer._playerEyeCamera.gameObject.GetComponent<LocalPlayerCamera>();

            if (localPlayerCamera)
            {
                // If the eye camera has no LocalPlayerCamera, nothing is subscribed, and the
                // matching close patch then finds nothing to remove.
                localPlayerCamera.PreRender += new Action<LocalPlayerCamera>(__instance.OnPreRender);
            }
        }
    }

    [HarmonyPatch(typeof(XUiC_MapArea))]
    [HarmonyPatch("OnClose")]
    class XUiC_MapArea_OnClose_Patch
    {
        static void Postfix(XUiC_MapArea __instance)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            LocalPlayerCamera localPlayerCamera = VRPlayer._playerEyeCamera.gameObject.GetComponent<LocalPlayerCamera>();

            if (localPlayerCamera)
            {
                // Removal works because a delegate built from the same instance and method
                // compares equal to the one added in OnOpen.
                localPlayerCamera.PreRender -= new Action<LocalPlayerCamera>(__instance.OnPreRender);
            }
        }
    }
}
