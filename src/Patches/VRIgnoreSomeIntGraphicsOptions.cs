/*
 * Postfix on GamePrefs.GetInt. In VR with debug off and the lock on, it returns 0 for six graphics
 * preferences: vsync, anti-aliasing mode, reflection quality, graphics motion blur, player motion
 * blur and upscaling mode. Only the returned value changes, so turning the lock off or debug on
 * exposes the stored values again. Every other preference returns the original result.
 */
using HarmonyLib;
using _fenneTo.Utilities;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(GamePrefs))]
    [HarmonyPatch("GetInt")]
    class VRIgnoreSomeIntGraphicsOptions
    {
        static void Postfix(EnumGamePrefs _eProperty, ref int __result)
        {
            // Same three-part condition as the GetBool patch, evaluated on every GetInt call.
            if (_7DVRConfig.VRPlayer() && !_7DVRConfig.VRDebugOn() && _7DVRConfig.LockVRUnfriendlyOptions())
            {
                switch (_eProperty)
                {
                    case EnumGamePrefs.OptionsGfxVsync:
                        __result = 0;
                        break;
                    case EnumGamePrefs.OptionsGfxAAMode:
                        __result = 0;
                        break;
                    case EnumGamePrefs.OptionsGfxReflectionQuality:
                        __result = 0;
                        break;
                    case EnumGamePrefs.OptionsGfxMotionBlur:
                        __result = 0;
                        break;
                    case EnumGamePrefs.OptionsPlayerMotionBlur:
                        __result = 0;
                        break;
                    case EnumGamePrefs.OptionsGfxUpscalingMode:
                        __result = 0;
                        break;
                    default:
                        break;
                }
            }


        }

    }

}
