/*
 * Shows and hides UI panels by activating or deactivating the GameObjects of their draw calls. The
 * public flag disableUIDrawCallOnEnableOnDisable is raised for the length of each batch of toggles
 * and lowered afterward. SetAllWindowsInvisible and RestoreAllWindowsVisibility work as a pair
 * through drawCallsToReenable. The hide step records only the draw calls that were active at that
 * moment, and the restore step reactivates exactly those. Two debug helpers spawn cubes or clones
 * spaced 2 units apart along x.
 */
using _fenneTo.VRCore;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _fenneTo.Utilities
{
    public static class Misc7DUtils
    {
        public static bool disableUIDrawCallOnEnableOnDisable = false;
        private static List<UIDrawCall> drawCallsToReenable = new List<UIDrawCall>();

        public static void SetVisible(this UIPanel panel, bool visible)
        {
            disableUIDrawCallOnEnableOnDisable = true;
            foreach (UIDrawCall d in panel.drawCalls)
                d.gameObject.SetActive(visible);
            disableUIDrawCallOnEnableOnDisable = false;
        }

        //hide all windows and remember which ones were visible, so they can be restored later
        public static void SetAllWindowsInvisible()
        {
            // The list is cleared on every call. A second hide before a restore therefore finds
            // nothing active and empties the list, so the restore then shows nothing.
            drawCallsToReenable.Clear();
            disableUIDrawCallOnEnableOnDisable = true;
            foreach (XUiV_Window w in VRPlayer.playerXUi.windows)
            {
                foreach (UIDrawCall d in w.Panel.drawCalls)
                {
                    if (d.gameObject.activeSelf)
                    {
                        drawCallsToReenable.Add(d); //if this panel is set active, then set it inactive, and add it to the list
                        d.gameObject.SetActive(false);
                    }
                }
            }
            disableUIDrawCallOnEnableOnDisable = false;
        }

        public static void RestoreAllWindowsVisibility()
        {
            disableUIDrawCallOnEnableOnDisable = true;
            // The list is not cleared after restoring, so calling this again reactivates the same
            // draw calls.
            foreach (UIDrawCall d in drawCallsToReenable)
            {
                d.gameObject.SetActive(true);
            }
            disableUIDrawCallOnEnableOnDisable = false;
        }

        //for debug
        private static int spawnedCubeCount = 0;
        public static void SpawnCube(Material mat)
        {
            GameObject testCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Each cube is placed 2 units further along x than the previous one: 0, 2, 4 and so
            // on.
            testCube.transform.position = new Vector3(spawnedCubeCount*2, 0, 0);
            testCube.GetComponent<Renderer>().material = mat;
            spawnedCubeCount++;
        }
        private static int spawnedGOCloneCount = 0;
        public static void SpawnGOClone(GameObject go, bool setDefaultLayer = false)
        {
            GameObject clone = UnityEngine.Object.Instantiate(go);
            // The offset is added to the source object's own position, not to the origin.
            clone.transform.position = clone.transform.position + new Vector3(spawnedGOCloneCount * 2, 0, 0);
            if (setDefaultLayer)
            {
                clone.layer = 0;
            }
            spawnedGOCloneCount++;
        }
    }
}
