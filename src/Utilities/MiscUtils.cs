/*
 * Provides static helpers and extension methods for Unity transforms, GameObjects and vectors,
 * plus debug logging. They cover reparenting that keeps world scale, finding children by name,
 * logging hierarchies and cameras, swapping rotations between paired rigs, vector math, viewport
 * tests and building a pointer object. Some methods keep state in static fields
 * (originalLossyScale, tempZ, myLastTime, partGO) instead of locals, so these values persist
 * between calls. isGameFullyLoaded and moveToGlobalCoordinates depend on VRPlayer state.
 */
using _fenneTo.VRCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace _fenneTo.Utilities
{
    public static class MiscUtils
    {
        private static Vector3 originalLossyScale = Vector3.zero;
        private static Quaternion tempQuaternion;
        private static Vector3 tempVector3;
        private static float tempZ;

        public static void SetParent(this Transform transform, Transform parent, bool worldPositionStays, bool retainScale)
        {
            // The world scale is captured before reparenting, because SetParent can change
            // lossyScale when worldPositionStays is false.
            if (retainScale)
            {
                originalLossyScale = transform.lossyScale;
            }
            transform.SetParent(parent, worldPositionStays);

            if (retainScale)
            {
                // Example: the original lossy x is 2, and under the new parent it becomes 8. The
                // ratio is then 0.25, so a local x of 2 becomes 0.5, which brings the lossy x back
                // to 2. Differences below 0.001 are left alone.
                if (!ApproximatelyEquals(transform.lossyScale, originalLossyScale, 0.001f))
                {
                    Vector3 scaleRatio = new Vector3(
                        originalLossyScale.x / transform.lossyScale.x,
                        originalLossyScale.y / transform.lossyScale.y,
                        originalLossyScale.z / transform.lossyScale.z);

                    transform.localScale = new Vector3(
                        transform.localScale.x * scaleRatio.x,
                        transform.localScale.y * scaleRatio.y,
                        transform.localScale.z * scaleRatio.z);
                }
            }
        }

        public static void ExportTextureToPNG(this Texture2D texture, string filePath)
        {
            File.WriteAllBytes(filePath, texture.EncodeToPNG());
            Debug.Log("Texture exported to " + filePath);
        }

        public static GameObject getChildGameObject(this GameObject fromGameObject, string withName, bool exactName = false, bool includeInactive = false)
        {
            Transform[] ts;
            if (includeInactive)
            {
                // GetComponentsInChildren also returns fromGameObject's own transform, which is
                // why the loops below exclude it. The first match in Unity's returned order wins.
                ts = fromGameObject.transform.GetComponentsInChildren<Transform>(true);
            }
            else
            {
                ts = fromGameObject.transform.GetComponentsInChildren<Transform>();
            }
            if (exactName)
            {
                foreach (Transform t in ts)
                    if (t.gameObject.name == withName && t.gameObject != fromGameObject) return t.gameObject;
            }
            else
            {
                // This is a substring match, so "Hand" also matches "LeftHand".
                foreach (Transform t in ts)
                    if (t.gameObject.name.Contains(withName) && t.gameObject != fromGameObject) return t.gameObject;
            }
            return null;
        }

        public static GameObject[] GetAllGameObjectsWithNameLike(string namePart)
        {
            // FindObjectsOfTypeAll also returns inactive objects and loaded assets, not only
            // active scene objects.
            return Resources.FindObjectsOfTypeAll<GameObject>().Where(obj => obj.name.Contains(namePart)).ToArray();
        }

        public static void ListAllComponentsOfType<T>(bool enabledOnly) where T : Component
        {
            LogUtils.LogDebug("-----------------------------------------------------");
            var components = Resources.FindObjectsOfTypeAll<T>();
            foreach (T component in components)
            {
                bool listIt = true;

                if (enabledOnly)
                {
                    if (!component.gameObject.activeInHierarchy)
                        listIt = false;
                    else
                    {
                        // The enabled test applies only when T derives from Behaviour. Other
                        // components, such as Transform, need only an active GameObject.
                        if (typeof(Behaviour).IsAssignableFrom(typeof(T)))
                        {
                            if (!(component as Behaviour).enabled)
                                listIt = false;
                        }
                    }
                }

                if (listIt)
                {
                    LogUtils.LogDebug(GetGameObjectPath(component.transform));
                }
            }
            LogUtils.LogDebug("-----------------------------------------------------");
        }

        public static bool ApproximatelyEquals(this Vector3 thisV3, Vector3 otherV3, float tolerance)
        {
            // Each axis is compared on its own, with a strict less-than. A difference exactly
            // equal to the tolerance therefore counts as not equal.
            if (Math.Abs(thisV3.x - otherV3.x) < tolerance
            && Math.Abs(thisV3.y - otherV3.y) < tolerance
            && Math.Abs(thisV3.z - otherV3.z) < tolerance)
            {
                return true;
            }
            return false;
        }

        public static void MirrorXScale(this Transform thisTransform)
        {
            thisTransform.localScale = new Vector3(-thisTransform.localScale.x, thisTransform.localScale.y, thisTransform.localScale.z);
        }

        public static void AddToLocalPosition(this Transform thisTransform, float x, float y, float z)
        {
            thisTransform.localPosition = new Vector3(thisTransform.localPosition.x + x,
                                                      thisTransform.localPosition.y + y,
                                                      thisTransform.localPosition.z + z);
        }

        public static bool SafeGet<T>(this List<T> list, int index, out T returnValue)
        {
            // An out-of-range index returns false with default(T) instead of throwing.
            if (index < 0 || index >= list.Count)
            {
                returnValue = default(T);
                return false;
            }
            returnValue = list[index];
            return true;
        }

        private static float myLastTime = 0;

        public static void optimizerLogTime(string message, float minToShow = 0.0f)
        {
            // The first call only prints "Starting", since myLastTime is still 0. Each later call
            // logs the seconds since the previous call if that time exceeds minToShow, then
            // restarts the timer. Example: calls at 10.0 s and 10.25 s log 0.250000 seconds.
            if (myLastTime == 0)
                UnityEngine.Debug.Log("OptimizerLog: Starting");
            else
            {
                float secondsToExecuteLastBlock = UnityEngine.Time.realtimeSinceStartup - myLastTime;
                if (secondsToExecuteLastBlock > minToShow)
                {
                    UnityEngine.Debug.Log("OptimizerLog:  " + secondsToExecuteLastBlock.ToString("F6") + " seconds -- " + message);
                }
            }
            myLastTime = UnityEngine.Time.realtimeSinceStartup;
        }

        public static int optimizerGOCount(bool activeOnly)
        {
            int count = 0;
            // Passing true includes inactive objects, so the count covers every loaded object
            // unless activeOnly filters by activeInHierarchy.
            GameObject[] allGameObjects = UnityEngine.Object.FindObjectsOfType<GameObject>(true);
            if (!activeOnly)
            {
                count = allGameObjects.Length;
            }
            else
            {
                foreach (GameObject go in allGameObjects)
                {
                    if (go.activeInHierarchy)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public static void showAllCameras(bool activeOnly)
        {
            Camera[] allCameras = UnityEngine.Object.FindObjectsOfType<Camera>(true);
            LogUtils.LogDebug("------------------------------------------------------------------------------------");
            LogUtils.LogDebug("Showing list of " + (activeOnly ? "active" : "all") + " cameras");
            LogUtils.LogDebug("                                                                                    ");
            foreach (Camera c in allCameras)
            {
                // && binds tighter than ||, so with activeOnly a camera is listed only if it is
                // enabled and its GameObject is active in the hierarchy.
                if (!activeOnly || c.enabled && c.gameObject.activeInHierarchy)
                {
                    LogUtils.LogDebug("Camera:" + c.name + "  Path:" + GetGameObjectPath(c.transform));
                }
            }
            LogUtils.LogDebug("------------------------------------------------------------------------------------");
        }

        //from https://discussions.unity.com/t/get-full-path-of-an-object-in-hierarchy/577081
        public static string GetGameObjectPath(Transform transform)
        {
            // The path is built by prepending each parent's name up to the root, giving for
            // example "Root/Arm/Hand". Siblings with the same name produce identical paths.
            string path = transform.name;
            while (transform.parent != null)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Swaps only the local Z Euler angle between paired transforms, then walks their children
        /// pairwise by index up to the smaller child count. Descent stops at endTransformSideA,
        /// which is matched on side A only. With swapEnd false, that transform is not swapped
        /// either; with swapStart false, the starting pair is not swapped, their children are.
        /// </summary>
        public static void recursiveSwapTransformRotations(Transform startTransformSideA, Transform startTransformSideB, Transform endTransformSideA = null, bool swapStart = true, bool swapEnd = true)
        {
            if (startTransformSideA != null && startTransformSideB)
            {
                // The end transform is swapped only when swapEnd is true. Any other transform is
                // swapped whenever swapStart is true.
                if (swapStart && (startTransformSideA != endTransformSideA || swapEnd)) //so if we are at the end we won't swap if we don't want to
                {
                    // tempZ holds A's z angle before it is overwritten, so B can receive it
                    // afterward.
                    tempZ = startTransformSideA.localEulerAngles.z;
                    startTransformSideA.localEulerAngles = new Vector3(startTransformSideA.localEulerAngles.x, startTransformSideA.localEulerAngles.y, startTransformSideB.localEulerAngles.z);
                    startTransformSideB.localEulerAngles = new Vector3(startTransformSideB.localEulerAngles.x, startTransformSideB.localEulerAngles.y, tempZ);
                }
                if (startTransformSideA != endTransformSideA)
                {
                    for (int i = 0; i < startTransformSideA.childCount && i < startTransformSideB.childCount; i++)
                    {
                        if (startTransformSideA.GetChild(i) != null && startTransformSideB.GetChild(i) != null)
                        {
                            recursiveSwapTransformRotations(startTransformSideA.GetChild(i), startTransformSideB.GetChild(i), endTransformSideA, true, swapEnd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The method recurses to the root first, so lines print from the root down to the
        /// transform passed in. originalT remembers that starting transform, so the closing rule is
        /// printed once, after its line.
        /// </summary>
        public static void PrintHierarchyTransformData(Transform currentT, bool showWorldData = false, string numFormat = "F2", Transform originalT = null)
        {
            if (originalT == null)
            {
                originalT = currentT;
            }
            if (currentT.parent)
            {
                MiscUtils.PrintHierarchyTransformData(currentT.parent, showWorldData, numFormat, originalT);
            }
            else
            {
                // Only the root-level call prints the header, so it appears once at the top.
                LogUtils.LogDebug("---------------------------------------------");
                LogUtils.LogDebug("Printing hierarchy transform data:");
            }

            string disabledString = (currentT.gameObject.activeSelf) ? "" : "  (DISABLED)";

            if (showWorldData)
            {
                // ToLength pads or cuts each field to a fixed width so the columns line up from
                // one line to the next.
                LogUtils.LogDebug("GameObject: " + currentT.gameObject.ToString().ToLength(20) +
                                  "  Local Position: " + currentT.localPosition.ToString(numFormat).ToLength(25) +
                                  "  Local Eulers: " + currentT.localEulerAngles.ToString(numFormat).ToLength(25) +
                                  "  Position: " + currentT.position.ToString(numFormat).ToLength(25) +
                                  "  Eulers: " + currentT.eulerAngles.ToString(numFormat).ToLength(25) +
                                  "  Forward: " + currentT.forward.ToString(numFormat).ToLength(25) +
                                        disabledString);
            }
            else
            {
                LogUtils.LogDebug("GameObject: " + currentT.gameObject.ToString().ToLength(20) +
                                  "  Local Position: " + currentT.localPosition.ToString(numFormat).ToLength(27) +
                                  "  Local Rotation: " + currentT.localRotation.ToString(numFormat).ToLength(27) +
                                  "  Local Eulers: " + currentT.localEulerAngles.ToString(numFormat).ToLength(27) +
                                        disabledString);
            }
            if (currentT == originalT)
            {
                LogUtils.LogDebug("---------------------------------------------");
            }
        }

        public static GameObject partGO = null;
        public static void PrintHierarchyTransformDataForSelectBodyPart(EntityPlayer player, string bodyPartName = "")
        {
            // partGO is static. When the lookup is skipped because the name or player is null, the
            // part found by an earlier call is printed again.
            if (bodyPartName != null && player != null)
            {
                partGO = MiscUtils.getChildGameObject(player.gameObject, bodyPartName, exactName: true);
            }
            if (partGO != null)
            {
                MiscUtils.PrintHierarchyTransformData(partGO.transform, showWorldData: true);
            }
        }

        public static Vector3 moveToGlobalCoordinates(Vector3 inPosition)
        {
            return inPosition + (VRPlayer._playerCharacter.position - VRPlayer._playerCharacter.transform.position);
        }

        public static bool isGameFullyLoaded()
        {
            // For 5 seconds after the last disconnect, this reports not loaded whatever the other
            // checks would say.
            float timeSinceLastDisconnect = UnityEngine.Time.time - VRPlayer.lastDisconnectTime;
            if (timeSinceLastDisconnect < 5f)
            {
                return false;
            }

            if (!VRPlayer.IsPlayerFullyLoaded() || GameManager.Instance?.World == null)
            {
                return false;
            }

            // A difference between the two positions counts as loaded even if the game-state
            // manager does not report the game as started.
            if (VRPlayer._playerCharacter.position != VRPlayer._playerCharacter.transform.position)
            {
                return true;
            }
            if (VRPlayer._gameManager.gameStateManager.IsGameStarted())
            {
                return true;
            }
            return false;
        }

        public static void InitializeVector3Array(Vector3[] vectors)
        {
            for (int i = 0; i < vectors.Length; i++)
            {
                vectors[i] = Vector3.zero;
            }
        }

        public static Vector3 GetAverageVector3(Vector3[] vectors)
        {
            Vector3 average = Vector3.zero;
            for (int i = 0; i < vectors.Length; i++)
            {
                average += vectors[i];
            }

            // For an empty array this divides zero by zero, so every component becomes NaN.
            average /= vectors.Length;
            return average;
        }

        public static Vector3 StringToVector3(string sVector)
        {
            if (sVector == null) { return Vector3.zero; }

            // Remove the parentheses
            if (sVector.StartsWith("(") && sVector.EndsWith(")"))
            {
                // This strips the outer parentheses from the format that Vector3.ToString
                // produces. Example: "(1.0, 2.5, 3)" splits into "1.0", " 2.5" and " 3", giving
                // (1, 2.5, 3).
                sVector = sVector.Substring(1, sVector.Length - 2);
            }

            // split the items
            string[] sArray = sVector.Split(',');

            // With fewer than three parts the result is zero, and any parts after the third are
            // ignored. A part that does not parse makes float.Parse throw.
            if (sArray.Length < 3)
            {
                return Vector3.zero;
            }
            // store as a Vector3
            return new Vector3(
                float.Parse(sArray[0]),
                float.Parse(sArray[1]),
                float.Parse(sArray[2]));
        }

        public static float getSignedAngleBetweenVectorsOnPlane(Vector3 fromVector, Vector3 toVector, Vector3 planeNormal)
        {
            // Both vectors are projected onto the plane first, so their components along the
            // normal do not affect the angle. Example: forward to right about the up axis gives
            // 90.
            Vector3 fromVectorOnPlane = Vector3.ProjectOnPlane(fromVector, planeNormal);
            Vector3 toVectorOnPlane = Vector3.ProjectOnPlane(toVector, planeNormal);
            return Vector3.SignedAngle(fromVectorOnPlane, toVectorOnPlane, planeNormal);
        }

        public static Vector2 RotateVector2(Vector2 v, float angle)
        {
            float rad = angle * Mathf.Deg2Rad;
            float cosAngle = Mathf.Cos(rad);
            float sinAngle = Mathf.Sin(rad);

            // This is the standard 2D rotation, counterclockwise for a positive angle. Example:
            // (1, 0) rotated by 90 gives about (0, 1).
            float x = v.x * cosAngle - v.y * sinAngle;
            float y = v.x * sinAngle + v.y * cosAngle;

            return new Vector2(x, y);
        }

        public static Vector3 Rotate(this Vector3 inVector3, Vector3 rotationEulers)
        {
            // Quaternion.Euler applies the rotation about z first, then x, then y.
            Quaternion rotation = Quaternion.Euler(rotationEulers);
            return rotation * inVector3;
        }

        public static void RecursiveChangeLayer(this GameObject go, int newLayer)
        {
            // Change the layer of the current GameObject
            go.layer = newLayer;

            // Iterate over all child objects and change their layer
            foreach (Transform child in go.transform)
            {
                // Recursively call the function for each child object
                RecursiveChangeLayer(child.gameObject, newLayer);
            }
        }

        public static void ClearRenderTexture(RenderTexture renderTexture, Color clearToColor)
        {
            RenderTexture activeRenderTexture = RenderTexture.active;

            RenderTexture.active = renderTexture;
            GL.Clear(true, true, clearToColor);
            // The previously active render target is restored, so the caller's render state is
            // unchanged.
            RenderTexture.active = activeRenderTexture;
        }

        public static bool IsPointInCameraViewFrustrum(Camera cam, Vector3 point, StereoTargetEyeMask targetEye = StereoTargetEyeMask.Both)
        {
            bool inCamFrustrum = true;
            StereoTargetEyeMask revertEye = cam.stereoTargetEye;
            // stereoTargetEye is changed only for this test and is set back before returning.
            cam.stereoTargetEye = targetEye;

            Camera.MonoOrStereoscopicEye monoOrStereoEye = Camera.MonoOrStereoscopicEye.Mono;
            if (targetEye == StereoTargetEyeMask.Left)
                monoOrStereoEye = Camera.MonoOrStereoscopicEye.Left;
            if (targetEye == StereoTargetEyeMask.Right)
                monoOrStereoEye = Camera.MonoOrStereoscopicEye.Right;

            Vector3 screenPoint = cam.WorldToViewportPoint(point, monoOrStereoEye);
            // Viewport x and y must lie between 0 and 1. A z of zero or less means the point is
            // behind the camera. The near and far planes are not tested.
            if ((screenPoint.x < 0) || (screenPoint.x > 1) || (screenPoint.y < 0) || (screenPoint.y > 1) || (screenPoint.z <= 0))
            {
                inCamFrustrum = false;
            }

            cam.stereoTargetEye = revertEye;
            return inCamFrustrum;
        }

        public static readonly float pointerLength = 0.3f;
        public static GameObject instantiatePointer(Color mainColor, int layer = -1)
        {
            GameObject pointer = new GameObject("pointer");

            //Create the 3 components used for the pointer
            GameObject pointerMain = GameObject.CreatePrimitive(PrimitiveType.Cube);
            pointerMain.name = "pointerMainCube";
            // DestroyImmediate removes each collider at once, so none of the pieces has a collider
            // when the pointer is returned.
            UnityEngine.Object.DestroyImmediate(pointerMain.GetComponent<Collider>());
            pointerMain.setColor(mainColor);
            pointerMain.transform.localScale = new Vector3(0.02f, 0.02f, pointerLength);
            // Positions are set while the root is still at the origin, and assigning
            // transform.parent keeps world position, so these values become the local offsets. The
            // cube, centred at half the length, spans 0 to pointerLength along z.
            pointerMain.transform.position = new Vector3(0f, 0f, pointerLength / 2f);
            pointerMain.transform.parent = pointer.transform;
            if (layer != -1) pointerMain.layer = layer;

            GameObject pointerPointy = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            pointerPointy.name = "pointerPointySphere";
            UnityEngine.Object.DestroyImmediate(pointerPointy.GetComponent<Collider>());
            pointerPointy.setColor(Color.red);
            pointerPointy.transform.localScale = new Vector3(0.02f, 0.02f, 0.02f);
            // The red sphere sits at the far tip of the cube, at z equal to pointerLength.
            pointerPointy.transform.position = new Vector3(0f, 0f, pointerLength);
            pointerPointy.transform.parent = pointer.transform;
            if (layer != -1) pointerPointy.layer = layer;

            GameObject pointerTop = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            pointerTop.name = "pointerYellowTop";
            UnityEngine.Object.DestroyImmediate(pointerTop.GetComponent<Collider>());
            pointerTop.setColor(Color.yellow);
            pointerTop.transform.localScale = new Vector3(0.02f, 0.02f, 0.02f);
            // The yellow sphere sits 0.01 above the tip and 0.01 back from it.
            pointerTop.transform.position = new Vector3(0f, 0.01f, pointerLength-0.01f);
            pointerTop.transform.parent = pointer.transform;
            if (layer != -1) pointerTop.layer = layer;

            return (pointer);
        }

        public static Quaternion mirrorQuaternion(Quaternion originalQuat, Vector3 planeNormal)
        {
            // The normal is treated as a pure quaternion with w set to 0. The product n*q*n is the
            // rotation reflected across the plane with that normal, up to a sign that leaves the
            // rotation unchanged. planeNormal must be unit length, or the result is scaled by its
            // squared length.
            Quaternion planeQuat = new Quaternion(planeNormal.x, planeNormal.y, planeNormal.z, 0f);
            return (planeQuat * originalQuat * planeQuat);
        }

        public static bool OpenSystemBrowser(string url)
        {
            // OpenURL reports no result, so this returns true in every case.
            Application.OpenURL(url);
            return (true);
        }
    }
}
