using _fenneTo.Utilities;
using HarmonyLib;

namespace _fenneTo.Patches
{
    //we need to disable UIDrawCalls in order to allow them to be accessed from any thread
    //they are private and not thread safe by default
    //the default instatiation are on the main thread in OnEnable
    [HarmonyPatch(typeof(UIDrawCall))]
    [HarmonyPatch("OnEnable")]
    class UIDrawCall_OnEnable_Patch
    {
        static bool Prefix()
        {
            if (!_7DVRConfig.VRPlayer())
                return true;

            // The flag only takes effect in VR. While it is set, the NGUI OnEnable bookkeeping is
            // skipped.
            if (Misc7DUtils.disableUIDrawCallOnEnableOnDisable) //we use the flag here because we need to call OnEnable in another thread
            {
                return false;
            }

            return true;
        }
    }
}
