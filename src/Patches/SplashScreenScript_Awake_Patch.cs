using _fenneTo.Utilities;
using HarmonyLib;
using UnityEngine.SceneManagement;
using static GameEntrypoint;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(SplashScreenScript))]
    [HarmonyPatch("Awake")]
    class SplashScreenScript_Awake_Patch
    {
        static bool Prefix(string ___MainSceneName)
        {
            if (!_7DVRConfig.VRPlayer())
                return true;

            // Loads the main scene directly and skips the rest of Awake. If the entrypoint failed,
            // the original Awake runs.
            if (EntrypointSuccess)
            {
                SceneManager.LoadScene(___MainSceneName);
                return false; //skip and just load the scene... we assume someone set this up somewhere
            }

            return true;
        }
    }
}
