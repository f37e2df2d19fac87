/*
 * In VR, while forceStopBackgroundMusic is set, replaces BackgroundMusicMono.Update with a Play
 * call and skips the original. In flat mode, or with the flag cleared, Update runs normally.
 */
using _fenneTo.Utilities;
using HarmonyLib;
using UnityEngine;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(BackgroundMusicMono))]
    [HarmonyPatch("Update")]
    class BackgroundMusicMono_Update_Patch
    {
        /// <summary>
        /// Starts true, so in VR the original Update is skipped from its first call until some code
        /// clears this public flag.
        /// </summary>
        public static bool forceStopBackgroundMusic = true;
        static bool Prefix(BackgroundMusicMono __instance)
        {
            if (!_7DVRConfig.VRPlayer())
                return true;

            if (forceStopBackgroundMusic)
            {
                __instance.Play(BackgroundMusicMono.MusicTrack.Title1); //this will simply cause it to end
                return false;
            }

            return true;
        }
    }
}
