/*
 * Postfix on GamePrefs.GetBool. In VR with debug off and the lock on, it reports reflected shadows
 * and screen-space reflections as false. Other preferences, and other modes, return the original
 * result. The stored preference is never changed.
 */
using HarmonyLib;
using _fenneTo.Utilities;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(GamePrefs))]
    [HarmonyPatch("GetBool")]
    class VRIgnoreSomeBoolGraphicsOptions
    {
        static void Postfix(EnumGamePrefs _eProperty, ref bool __result)
        {
            if (_7DVRConfig.VRPlayer() && !_7DVRConfig.VRDebugOn() && _7DVRConfig.LockVRUnfriendlyOptions())
            {
                switch (_eProperty)
                {
                    case EnumGamePrefs.OptionsGfxReflectedShadows:
                        __result = false; //Do not do refleted shadnows
                        break;
                    case EnumGamePrefs.OptionsGfxSsReflections:
                        __result = false; //Do not do SS reflections
                        break;
                    default:
                        break;
                }
            }


        }

    }

}
