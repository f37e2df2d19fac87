/*
 * Applies temporary changes to the player before each frame is rendered and reverses them
 * afterwards. OnBeforeRender makes the changes, and ScheduleEndOfFrame waits for the end of the
 * frame and then runs OnEndOfFrame to undo them. For left-handed players, findMatchingHandParts
 * builds a map from left finger bones to right ones. The swap methods then exchange the bone
 * angles and mirror held items, and they flip a swapped flag on each call so that the second call
 * in a frame reverses the first. The eye-based character offset and the camera switch are undone
 * by coroutines, which read the offset and the original eye pose from shared static fields. The
 * remaining methods are small queries about vehicles and reloading, a press-count timeout and a
 * stamina screen effect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;
using RootMotion.FinalIK;
using Valve.VR;
using _fenneTo.Utilities;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {
        /// <summary>
        /// Fills a map from left-hand bones to their right-hand counterparts. With no argument it
        /// works on the local player's rig and matchingHandParts; otherwise it uses the given
        /// player's rig and map. The rig root is the VRoid VRIK pelvis when a VRoid VRIK is
        /// present, and the ragdoll object otherwise.
        /// </summary>
        private static void findMatchingHandParts(OtherPlayerVRData otherPlayerVRData = null)
        {
            // Until the game is fully loaded the method does nothing and the existing map is left
            // as it was.
            if (MiscUtils.isGameFullyLoaded())
            {
                GameObject leftHand = null;
                GameObject rightHand = null;
                GameObject characterGameObject = null;
                Dictionary<Transform, Transform> dictionaryToFill = null;

                if (otherPlayerVRData == null)
                {
                    characterGameObject = playerVRoidVRIK == null ? playerRagdollGO : playerVRoidVRIK.references.pelvis?.gameObject;
                    dictionaryToFill = matchingHandParts;
                }
                else
                {
                    characterGameObject = otherPlayerVRData.playerVRoidVRIK == null ? otherPlayerVRData.playerRagdollGO : otherPlayerVRData.playerVRoidVRIK.references.pelvis?.gameObject;
                    dictionaryToFill = otherPlayerVRData.matchingHandParts;
                }

                // Three naming schemes are tried in turn: "LeftHand"/"RightHand", then
                // "L_Hand"/"R_Hand", then "hand_l"/"hand_r". Only the left lookup decides whether
                // to fall through, so a rig with a left hand but no right hand stops at the check
                // below. The finger bones are then searched by that scheme's left-side marker.
                string leftFingerName = "LeftHand";
                leftHand = MiscUtils.getChildGameObject(characterGameObject, "LeftHand");
                rightHand = MiscUtils.getChildGameObject(characterGameObject, "RightHand");

                if (leftHand == null)
                {
                    leftFingerName = "_L_";
                    leftHand = MiscUtils.getChildGameObject(characterGameObject, "L_Hand");
                    rightHand = MiscUtils.getChildGameObject(characterGameObject, "R_Hand");
                }

                if (leftHand == null)
                {
                    leftFingerName = "_l_";
                    leftHand = MiscUtils.getChildGameObject(characterGameObject, "hand_l");
                    rightHand = MiscUtils.getChildGameObject(characterGameObject, "hand_r");
                }

                if ((leftHand == null) || (rightHand == null))
                {
                    LogUtils.LogWarning("Could not find hand game objects to swap finger transforms!");
                    return;
                }

                // The map is emptied first because Dictionary.Add throws on a key that is already
                // present, and a rebuild finds the same left bones again.
                dictionaryToFill.Clear();

                foreach (Transform pseudoFinger in leftHand.transform)
                {
                    // Children whose names contain "Weapon" are skipped, so they never enter the
                    // map.
                    if (pseudoFinger.name.Contains("Weapon"))
                    {
                        continue;
                    }
                    // Each finger is taken as a chain of three further descendants found by the
                    // left-side marker. fingerStart and fingerMid are dereferenced without a null
                    // check, so a finger shorter than that chain throws here.
                    Transform fingerStart = MiscUtils.getChildGameObject(pseudoFinger.gameObject, leftFingerName)?.transform;
                    Transform fingerMid = MiscUtils.getChildGameObject(fingerStart.gameObject, leftFingerName)?.transform;
                    Transform fingerEnd = MiscUtils.getChildGameObject(fingerMid.gameObject, leftFingerName)?.transform;
                    Transform rightPseudoFinger = null;
                    Transform rightFingerStart = null;
                    Transform rightFingerMid = null;
                    Transform rightFingerEnd = null;
                    // The first attempt assumes names like "LeftHandIndex1" and looks up
                    // "RightHandIndex1" under the right hand. If a name has no "LeftHand" in it,
                    // Replace returns it unchanged. Only this attempt looks up fingerEnd, so the
                    // later fallbacks keep whatever rightFingerEnd it found.
                    rightPseudoFinger = rightHand.transform.FindInChildren(pseudoFinger.name.Replace("LeftHand", "RightHand"));
                    rightFingerStart = rightHand.transform.FindInChildren(fingerStart.name.Replace("LeftHand", "RightHand"));
                    rightFingerMid = rightHand.transform.FindInChildren(fingerMid.name.Replace("LeftHand", "RightHand"));
                    if (fingerEnd != null) rightFingerEnd = rightHand.transform.FindInChildren(fingerEnd.name.Replace("LeftHand", "RightHand"));
                    // This fallback runs only if the right pseudo-finger is still missing. It then
                    // overwrites the start and mid matches together, for example turning
                    // "Index_L_1" into "Index_R_1".
                    if (rightPseudoFinger == null)
                    {
                        rightPseudoFinger = rightHand.transform.FindInChildren(pseudoFinger.name.Replace("_L_", "_R_"));
                        rightFingerStart = rightHand.transform.FindInChildren(fingerStart.name.Replace("_L_", "_R_"));
                        rightFingerMid = rightHand.transform.FindInChildren(fingerMid.name.Replace("_L_", "_R_"));
                    }
                    if (rightPseudoFinger == null)
                    {
                        rightPseudoFinger = rightHand.transform.FindInChildren(pseudoFinger.name.Replace("_l_", "_r_"));
                        rightFingerStart = rightHand.transform.FindInChildren(fingerStart.name.Replace("_l_", "_r_"));
                        rightFingerMid = rightHand.transform.FindInChildren(fingerMid.name.Replace("_l_", "_r_"));
                    }
                    if (rightPseudoFinger == null)
                    {
                        // The last fallback drops the final three characters before swapping "_l_"
                        // for "_r_". It searches with getChildGameObject instead of
                        // FindInChildren. If the pseudo-finger is still not found, it is tried
                        // once more with only two characters dropped.
                        rightPseudoFinger = MiscUtils.getChildGameObject(rightHand, pseudoFinger.name.Substring(0, pseudoFinger.name.Length - 3).Replace("_l_", "_r_"))?.transform;
                        rightFingerStart = MiscUtils.getChildGameObject(rightHand, fingerStart.name.Substring(0, fingerStart.name.Length - 3).Replace("_l_", "_r_"))?.transform;
                        rightFingerMid = MiscUtils.getChildGameObject(rightHand, fingerMid.name.Substring(0, fingerMid.name.Length - 3).Replace("_l_", "_r_"))?.transform;
                        if (rightPseudoFinger == null)
                        {
                            rightPseudoFinger = MiscUtils.getChildGameObject(rightHand, pseudoFinger.name.Substring(0, pseudoFinger.name.Length - 2).Replace("_l_", "_r_"))?.transform;
                        }
                    }

                    // A pair is added only when both sides were found, so a partly matched finger
                    // adds fewer than four entries and the total can fall short of
                    // correctNumberHandParts.
                    if (pseudoFinger != null && rightPseudoFinger != null) dictionaryToFill.Add(pseudoFinger, rightPseudoFinger);
                    if (fingerStart != null && rightFingerStart != null) dictionaryToFill.Add(fingerStart, rightFingerStart);
                    if (fingerMid != null && rightFingerMid != null) dictionaryToFill.Add(fingerMid, rightFingerMid);
                    if (fingerEnd != null && rightFingerEnd != null) dictionaryToFill.Add(fingerEnd, rightFingerEnd);
                }

                // A short count is only logged, and only once. Callers rebuild the map on any later
                // call while the count still differs from correctNumberHandParts, so a rig that
                // never matches is searched again every frame.
                if (dictionaryToFill.Count != VRPlayer.correctNumberHandParts && !alreadyIssuedFingerCountWarning)
                {
                    LogUtils.LogWarning("Warning: Could not find all matching hand parts!  Found " + dictionaryToFill.Count + " of " + VRPlayer.correctNumberHandParts);
                    alreadyIssuedFingerCountWarning = true;
                }
            }
        }

        /// <summary>
        /// Swaps finger angles between the hands and mirrors the held and prop items, then flips
        /// handsSwapped. OnBeforeRender calls it with true and OnEndOfFrame with false, so a
        /// left-handed player is swapped for rendering and swapped back afterwards. It also runs
        /// whenever handsSwapped is already true, so a rig left swapped is restored even after the
        /// preferred hand changes. It does nothing unless both hands and the gun joint exist.
        /// </summary>
        public static void leftHandedSwapHands(bool setReverse)
        {
            if ((playerRightHand != null) && (playerLeftHand != null) && (playerGunJoint != null))
            {
                if ((handsSwapped) || (VRPlayer.preferredHand == VRPlayer.LEFT_HAND))
                {
                    // The map is rebuilt whenever its size is wrong, which includes the first call
                    // when it is empty.
                    if (!(matchingHandParts.Count == correctNumberHandParts))
                        findMatchingHandParts();
                    
                    // Each factor is ±1, so applying the swap twice restores both bones. For
                    // example, with VRoid a left Y angle of 20 and a right Y angle of 40 become
                    // -40 and -20. Unity reads these back as 320 and 340, and the second pass
                    // negates them to -340 and -320, which are the same angles as 20 and 40.
                    if (playerVRoidVRIK == null)
                    {
                        fingerXChange = 1f;
                        fingerYChange = 1f;
                        fingerZChange = 1f;
                    }
                    else
                    {
                        fingerXChange = 1f;
                        fingerYChange = -1f;
                        fingerZChange = -1f;
                    }

                    foreach (KeyValuePair<Transform,Transform> kvp in matchingHandParts)
                    {
                        // A destroyed left bone compares equal to null and ends the whole method
                        // here. The item mirroring and the handsSwapped toggle are then skipped
                        // for this call.
                        if (kvp.Key == null)
                            return;

                        // The left angles are saved first because the next line overwrites them
                        // before the right bone reads them.
                        tempVector3 = kvp.Key.localEulerAngles;
                        kvp.Key.localEulerAngles = new Vector3(kvp.Value.localEulerAngles.x * fingerXChange,
                                                               kvp.Value.localEulerAngles.y * fingerYChange,
                                                               kvp.Value.localEulerAngles.z * fingerZChange);
                        kvp.Value.localEulerAngles = new Vector3(tempVector3.x * fingerXChange,
                                                                 tempVector3.y * fingerYChange,
                                                                 tempVector3.z * fingerZChange);
                    }

                    bool characterItemMirrorThisFrame = false;

                    if (characterHeldItemGO != null)
                    {
                        // An item whose X-scale sign matches its NormallyPositive flag is in its
                        // normal orientation and is mirrored only by the call with setReverse
                        // true. One that is not is mirrored only by the call with false. For
                        // example, a normally positive item at +1 is mirrored before rendering,
                        // and at end of frame it fails the check, so !false mirrors it back.
                        if ((characterHeldItemGO.transform.localScale.x >= 0 && characterHeldItemGOXScaleNormallyPositive) ||
                           (characterHeldItemGO.transform.localScale.x < 0 && !characterHeldItemGOXScaleNormallyPositive))
                        {
                            characterItemMirrorThisFrame = setReverse;
                        }
                        else
                        {
                            characterItemMirrorThisFrame = !setReverse;
                        }

                        // With southpawMirrorItemRotater set, the rotater copy is mirrored on
                        // every call and the orientation check above is not used.
                        if (southpawMirrorItemRotater)
                        {
                            MiscUtils.MirrorXScale(duplicatePropItemRotater.transform);
                        }
                        else if ((characterItemMirrorThisFrame) && !debugNoFlipForLeftHanded)
                        {
                            // When a special transform is set, the item itself is not mirrored.
                            // Instead the special transform's Y scale is negated, and only when
                            // the special axis is Vector3.up; any other axis leaves everything
                            // unchanged.
                            if (specialGameObjectTransformForSouthpawMirror == null)
                            {
                                MiscUtils.MirrorXScale(characterHeldItemGO.transform);
                            }
                            else
                            {
                                if (specialAxisForSouthpawMirror == Vector3.up)
                                {
                                    specialGameObjectTransformForSouthpawMirror.transform.localScale = new Vector3(specialGameObjectTransformForSouthpawMirror.transform.localScale.x, 
                                                                                                                   specialGameObjectTransformForSouthpawMirror.transform.localScale.y * -1f, 
                                                                                                                   specialGameObjectTransformForSouthpawMirror.transform.localScale.z);
                                }
                            }
                        }
                    }

                    if (characterPropItemGO != null)
                    {
                        // The prop item reuses characterItemMirrorThisFrame, so its decision
                        // overwrites the one made for the held item. debugNoFlipForLeftHanded does
                        // not apply here.
                        if ((characterPropItemGO.transform.localScale.x >= 0 && characterPropItemGOXScaleNormallyPositive) ||
                           (characterPropItemGO.transform.localScale.x < 0 && !characterPropItemGOXScaleNormallyPositive))
                        {
                            characterItemMirrorThisFrame = setReverse;
                        }
                        else
                        {
                            characterItemMirrorThisFrame = !setReverse;
                        }

                        if (southpawMirrorItemRotater)
                        {
                            MiscUtils.MirrorXScale(duplicateHeldItemRotater.transform);
                        }
                        else if (characterItemMirrorThisFrame)
                        {
                            MiscUtils.MirrorXScale(characterPropItemGO.transform);
                        }
                    }

                    // The flag is flipped on every call that gets this far, whether or not any
                    // item was present.
                    handsSwapped = !handsSwapped;
                }

            }
        }

        /// <summary>
        /// Does the same finger swap for networked VR players but mirrors their items without an
        /// orientation check. Each call negates the X scale, so the calls from OnBeforeRender and
        /// OnEndOfFrame cancel out within a frame. A player is handled only if it resolves to an
        /// entity, has stored VR data with a VRIK, and is left-handed or currently swapped. A
        /// destroyed bone returns from the whole method, which also skips the remaining players.
        /// </summary>
        private static void OtherPlayerLeftHandedSwapHands()
        {
            foreach(int playerID in Network.VRNetManager.otherVRPlayersList)
            {
                EntityPlayer player = GetOtherPlayer(playerID);

                if (player != null && otherVRPlayers.TryGetValue(playerID, out OtherPlayerVRData otherPlayerVRData))
                {
                    if (otherPlayerVRData.vrik != null)
                    {
                        if (otherPlayerVRData.handsSwapped || otherPlayerVRData.leftHanded)
                        {
                            // Other players' maps are created lazily here, so the lookup below
                            // never sees a null map.
                            if (otherPlayerVRData.matchingHandParts == null)
                            {
                                otherPlayerVRData.matchingHandParts = new Dictionary<Transform, Transform>();
                            }

                            if (!(otherPlayerVRData.matchingHandParts.Count == correctNumberHandParts))
                                findMatchingHandParts(otherPlayerVRData);

                            // These are the same shared static factors the local swap uses. They
                            // are set again for each player because one player may use VRoid while
                            // another does not.
                            if (otherPlayerVRData.playerVRoidVRIK == null)
                            {
                                fingerXChange = 1f;
                                fingerYChange = 1f;
                                fingerZChange = 1f;
                            }
                            else
                            {
                                fingerXChange = 1f;
                                fingerYChange = -1f;
                                fingerZChange = -1f;
                            }

                            foreach (KeyValuePair<Transform, Transform> kvp in otherPlayerVRData.matchingHandParts)
                            {
                                if (kvp.Key == null)
                                    return;

                                tempVector3 = kvp.Key.localEulerAngles;
                                kvp.Key.localEulerAngles = new Vector3(kvp.Value.localEulerAngles.x * fingerXChange,
                                                                       kvp.Value.localEulerAngles.y * fingerYChange,
                                                                       kvp.Value.localEulerAngles.z * fingerZChange);
                                kvp.Value.localEulerAngles = new Vector3(tempVector3.x * fingerXChange,
                                                                         tempVector3.y * fingerYChange,
                                                                         tempVector3.z * fingerZChange);
                            }

                            if (otherPlayerVRData.heldItemGO != null)
                            {
                                otherPlayerVRData.heldItemGO.transform.localScale = new Vector3(otherPlayerVRData.heldItemGO.transform.localScale.x * -1, otherPlayerVRData.heldItemGO.transform.localScale.y, otherPlayerVRData.heldItemGO.transform.localScale.z);
                            }

                            if (otherPlayerVRData.propItemGO != null)
                            {
                                otherPlayerVRData.propItemGO.transform.localScale = new Vector3(otherPlayerVRData.propItemGO.transform.localScale.x * -1, otherPlayerVRData.propItemGO.transform.localScale.y, otherPlayerVRData.propItemGO.transform.localScale.z);
                            }

                            otherPlayerVRData.handsSwapped = !otherPlayerVRData.handsSwapped;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps seven left/right object pairs into their mirrored poses, then resets both VRIK
        /// hand targets to their default offsets. Multiplying by Euler(0,0,0) is the identity, so
        /// each target ends up exactly at its default offset. Both laser pointers and their
        /// steamLaserPointer are dereferenced without a check, so they must exist before this is
        /// called.
        /// </summary>
        public static void leftHandedSwapHeldItemRotations()
        {
            if (vrikLeftHandTarget == null || vrikRightHandTarget == null)
                return;

            MirrorLeftRightPosAndRot(fakeLeftHand, fakeRightHand, true);
            MirrorLeftRightPosAndRot(fakePropJoint, fakeGunJoint, true);
            MirrorLeftRightPosAndRot(duplicatePropItemRotater, duplicateHeldItemRotater, true);
            MirrorLeftRightPosAndRot(playerLeftHandHoldTypeRotater, playerRightHandHoldTypeRotater, true);
            MirrorLeftRightPosAndRot(playerLeftHandRotater, playerRightHandRotater, true);
            MirrorLeftRightPosAndRot(playerLeftLaserRotater, playerRightLaserRotater, true);
            MirrorLeftRightPosAndRot(leftPointer.steamLaserPointer.holder, rightPointer.steamLaserPointer.holder, true);

            // Reset base rotations
            vrikLeftHandTarget.transform.localRotation = Quaternion.Euler(vrikLeftHandTarget_defaultRotationOffset) * Quaternion.Euler(new Vector3(0f, 0f, 0f));
            vrikRightHandTarget.transform.localRotation = Quaternion.Euler(vrikRightHandTarget_defaultRotationOffset) * Quaternion.Euler(new Vector3(0f, 0f, 0f));
        }

        /// <summary>
        /// Reflects the rotation with MiscUtils.mirrorQuaternion about Vector3.right, then
        /// right-multiplies a 180° turn about X, which is applied in the rotation's own local
        /// frame. The result comes back as Unity Euler angles in the 0–360 range.
        /// </summary>
        public static Vector3 MirrorVRIKTargetEulers(Vector3 input)
        {
            Quaternion output = MiscUtils.mirrorQuaternion(Quaternion.Euler(input), Vector3.right);

            output *= Quaternion.Euler(new Vector3(180f, 0f, 0f));

            return output.eulerAngles;
        }

        /// <summary>
        /// Only local X is negated; for example, (0.2, 1.1, 0.3) becomes (-0.2, 1.1, 0.3).
        /// </summary>
        public static Vector3 MirrorVRIKTargetPosition(Vector3 input)
        {
            return new Vector3(input.x * -1, input.y, input.z);
        }

        /// <summary>
        /// Gives the left object the mirror image of the right one's local pose and, by default,
        /// the right object the mirror image of the left one's old pose. The left values are saved
        /// first because they are overwritten before the right side reads them. With updateRight
        /// false only the left object changes. Positions are mirrored by negating local X.
        /// </summary>
        public static void MirrorLeftRightPosAndRot(GameObject leftGO, GameObject rightGO, bool updateRight = true)
        {
            Quaternion tempQuaternion = leftGO.transform.localRotation;
            Vector3 tempPosition = leftGO.transform.localPosition;
            leftGO.transform.localRotation = MiscUtils.mirrorQuaternion(rightGO.transform.localRotation, Vector3.right);
            leftGO.transform.localPosition = new Vector3(rightGO.transform.localPosition.x * -1, rightGO.transform.localPosition.y, rightGO.transform.localPosition.z);
            
            if (updateRight)
            {
                rightGO.transform.localRotation = MiscUtils.mirrorQuaternion(tempQuaternion, Vector3.right);
                rightGO.transform.localPosition = new Vector3(tempPosition.x * -1, tempPosition.y, tempPosition.z);
            }
        }

        /// <summary>
        /// Moves the character by an offset taken from the eye's local position, and stores the
        /// offset for ReturnPlayerCharacterWhenFrameComplete to subtract. For an eye below 1.6,
        /// yIncrease is (1.6 − y)/0.3 and zIncrease is a tenth of that; at y = 1.3 these are 1.0
        /// and 0.1. yChange is always zero, so the height only pulls Z back.
        /// </summary>
        public static void MovePlayerCharacterPerEyeSprings()
        {
            
            if (MiscUtils.isGameFullyLoaded())
            {
                float yIncrease = 0f;
                float zIncrease = 0f;
                if (_playerEyeTransform.localPosition.y < 1.6f)
                {
                    yIncrease = ((1.6f - _playerEyeTransform.localPosition.y) / 0.3f);
                    zIncrease = yIncrease * 0.1f;
                }

                float xChange = 0f;
                float yChange = 0f;
                float zChange = 0f;
                // Values outside the limits are dropped rather than clamped. An eye X beyond
                // _MAX_X_CHANGE gives an X change of 0, not the maximum.
                if (Mathf.Abs(_playerEyeTransform.localPosition.x) <= _MAX_X_CHANGE)
                {
                    xChange = _playerEyeTransform.localPosition.x;
                }
                if (Mathf.Abs(_playerEyeTransform.localPosition.z - zIncrease) <= _MAX_Z_CHANGE)
                {
                    zChange = _playerEyeTransform.localPosition.z - zIncrease;
                }

                _amountToAdjustPlayerCharacter = new Vector3(xChange,
                                                             yChange,
                                                             zChange);

                // The offset is turned by the character's world rotation, so the eye offset
                // follows the direction the character faces.
                _amountToAdjustPlayerCharacter = Quaternion.Euler(_playerCharacter.transform.eulerAngles) * _amountToAdjustPlayerCharacter;

                _playerCharacter.transform.localPosition += _amountToAdjustPlayerCharacter;

                // These three fields only record the largest eye coordinates seen and play no part
                // in the movement.
                if (_playerEyeTransform.localPosition.x > _xMaxChangeForLog)
                    _xMaxChangeForLog = _playerEyeTransform.localPosition.x;

                if (_playerEyeTransform.localPosition.y > _yMaxChangeForLog)
                    _yMaxChangeForLog = _playerEyeTransform.localPosition.y;

                if (_playerEyeTransform.localPosition.z > _zMaxChangeForLog)
                    _zMaxChangeForLog = _playerEyeTransform.localPosition.z;
            }
        }

        public void ScheduleReturnPlayerCharacterWhenFrameComplete()
        {
            if (MiscUtils.isGameFullyLoaded())
            {
                StartCoroutine(ReturnPlayerCharacterWhenFrameComplete());
            }
        }

        /// <summary>
        /// Waits for WaitForEndOfFrame and then subtracts the same stored offset, putting the
        /// character back before the next frame's move. If the game is no longer loaded by then,
        /// the offset is not removed.
        /// </summary>
        public IEnumerator ReturnPlayerCharacterWhenFrameComplete()
        {
            yield return new WaitForEndOfFrame();

            if (MiscUtils.isGameFullyLoaded())
            {
                _playerCharacter.transform.localPosition -= _amountToAdjustPlayerCharacter;
            }

            yield break;
        }

        /// <summary>
        /// Saves the eye's world pose, attaches the eye to the VR camera with the same pose and the
        /// VR field of view, and moves stereo output from the VR camera to the eye camera.
        /// Occlusion culling is also turned off. SwitchBackToVRCamera restores the saved pose.
        /// </summary>
        public static void SwitchToFancyCamera()
        {
            if (MiscUtils.isGameFullyLoaded())
            {
                _originalPlayerEyeCamPosition = _playerEyeTransform.position;
                _originalPlayerEyeCamRotation = _playerEyeTransform.rotation;
                _playerEyeTransform.parent = _vrCam.transform;
                _playerEyeTransform.position = _vrCam.transform.position;
                _playerEyeTransform.rotation = _vrCam.transform.rotation;
                _playerEyeCamera.fieldOfView = vrCamFOV;
                _playerEyeCamera.enabled = true;
                _playerEyeCamera.stereoTargetEye = StereoTargetEyeMask.Both;
                _vrCam.enabled = false;
                _vrCam.stereoTargetEye = StereoTargetEyeMask.None;
                OcclusionManager.Instance.EnableCulling(false);
            }
        }

        public void ScheduleReturnToVRCameraWhenFrameComplete()
        {
            if (MiscUtils.isGameFullyLoaded())
            {
                StartCoroutine(SwitchBackToVRCameraWhenFrameComplete());
            }
        }

        public IEnumerator SwitchBackToVRCameraWhenFrameComplete()
        {
            yield return new WaitForEndOfFrame();

            SwitchBackToVRCamera();

            yield break;
        }

        /// <summary>
        /// The end-of-frame undo step only happens when this coroutine is running for the frame.
        /// </summary>
        public IEnumerator ScheduleEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            OnEndOfFrame();
        }

        /// <summary>
        /// Reattaches the eye to _originalPlayerEyeParent before restoring the world pose that
        /// SwitchToFancyCamera saved. Stereo output then returns to the VR camera, which leaves
        /// just one camera rendering to the eyes.
        /// </summary>
        public static void SwitchBackToVRCamera()
        {
            if (MiscUtils.isGameFullyLoaded())
            {
                _playerEyeTransform.parent = _originalPlayerEyeParent;
                _playerEyeTransform.position = _originalPlayerEyeCamPosition;
                _playerEyeTransform.rotation = _originalPlayerEyeCamRotation;
                _playerEyeCamera.enabled = false;
                _playerEyeCamera.stereoTargetEye = StereoTargetEyeMask.None;
                _vrCam.enabled = true;
                _vrCam.stereoTargetEye = StereoTargetEyeMask.Both;
            }
        }

        /// <summary>
        /// Steps for other players run before the VR-player config check, so they happen even when
        /// the local VR player is disabled. For the local player, held items are attached to the VR
        /// hands before the hand swap. OnEndOfFrame undoes these in reverse order: it swaps back
        /// first and then returns the items to their original parents.
        /// </summary>
        public void OnBeforeRender()
        {
            if (VR_DEBUG_LOG_MAIN_UPDATES)
                LogUtils.LogDebug("OnBeforeRender() begin");

            UpdateOtherPlayerHeldItems();

            OtherPlayerLeftHandedSwapHands();

            if (modVRoidLoaded)
                UpdateOtherPlayerVRoidThings();

            if (_7DVRConfig.VRPlayer() == false)
            {
                return;
            }

            if (modVRoidLoaded)
                UpdateVRoidThings();

            // The eye-spring offset is skipped while riding a vehicle or attached to a ladder, and
            // no return coroutine is started in that case.
            if (!isAttachedToVehicle() && !isLadderAttached)
            {
                MovePlayerCharacterPerEyeSprings();
                GetVRPlayerInstance().ScheduleReturnPlayerCharacterWhenFrameComplete();
            }

            if (_7DVRConfig.EnableFancyCamera())
            {
                SwitchToFancyCamera();
                GetVRPlayerInstance().ScheduleReturnToVRCameraWhenFrameComplete();
            }

            SetGunLaserPointCopyPosition();

            if (specialGameObjectTransformForSouthpawMirror != null)
            {
                specialGameObjectTransformForSouthpawMirror.transform.localPosition = Vector3.zero;
            }

            if (izyWeaponTransform != null)
                FixIZYRenderers();

            attachHeldItemsToVRHands();

            leftHandedSwapHands(true);

            EnableOtherPlayerAvatars();

            if (VR_DEBUG_LOG_MAIN_UPDATES)
                LogUtils.LogDebug("OnBeforeRender() end");
        }

        /// <summary>
        /// Calls the other-player swap again, so each player's items and fingers get the second,
        /// restoring call of the frame.
        /// </summary>
        public static void OnEndOfFrame()
        {
            OtherPlayerLeftHandedSwapHands();

            if (_7DVRConfig.VRPlayer() == false)
            {
                return;
            }

            leftHandedSwapHands(false);
            attachHeldItemsToOriginalParents();
        }

        /// <summary>
        /// The override forces true. Otherwise the check accepts EntityVehicle and any subclass of
        /// it.
        /// </summary>
        public static bool isAttachedToVehicle()
        {
            if (attachedToVehicleOverride)
                return true;

            if (_playerCharacter == null || _playerCharacter.AttachedToEntity == null)
            {
                return false;
            }

            return typeof(EntityVehicle).IsAssignableFrom(_playerCharacter.AttachedToEntity.GetType());
        }

        public static bool isOtherPlayerAttachedToVehicle(EntityPlayer otherPlayer)
        {
            if (otherPlayer == null || otherPlayer.AttachedToEntity == null)
            {
                return false;
            }

            return typeof(EntityVehicle).IsAssignableFrom(otherPlayer.AttachedToEntity.GetType());
        }

        /// <summary>
        /// The override can make the first check pass; the type test then rests on the real
        /// attached entity and is false when none is attached.
        /// </summary>
        public static bool IsAttachedToFlyingVehicle()
        {
            if (isAttachedToVehicle())
            {
                return _playerCharacter.AttachedToEntity is EntityVGyroCopter;
            }

            return false;
        }

        /// <summary>
        /// Returns true if any action on the held item is ranged action data that is currently
        /// reloading. Null entries and other action types are skipped, and false is returned until
        /// the game is fully loaded.
        /// </summary>
        public static bool IsReloading()
        {
            if (MiscUtils.isGameFullyLoaded())
            {
                foreach (ItemActionData actionData in _playerCharacter.inventory.holdingItemData.actionData)
                {
                    if ((actionData != null) &&
                        (typeof(ItemActionRanged.ItemActionDataRanged).IsAssignableFrom(actionData.GetType())) &&
                        (actionData as ItemActionRanged.ItemActionDataRanged).isReloading)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// After the timeout, each run of this coroutine removes at most one counted press and
        /// never drops the count below zero.
        /// </summary>
        public static IEnumerator ScheduleInputGyroExitPressesCountDecrease()
        {
            yield return new WaitForSeconds(VR_INPUT_GYRO_EXIT_PRESS_TIMEOUT);
            if (inputGyroExitPressesCount > 0)
                inputGyroExitPressesCount--;

            yield break;
        }

        /// <summary>
        /// The tiring flag makes each screen-effect change happen once, on crossing the threshold,
        /// rather than every frame. With a maximum stamina of 100 and a threshold of 0.2, greyscale
        /// turns on at 20 or below and off above 20. The off branch does not check
        /// TiredStatusEffect, so a running effect is still cleared after the setting is turned off.
        /// </summary>
        public void TryAddStatusEffects()
        {
            if (_playerCharacter != null && _vrCam != null)
            {
                if (tiring == false && _7DVRConfig.TiredStatusEffect() && _playerCharacter.Stamina <= (_playerCharacter.Stats.Stamina.Max * _7DVRConfig.TiredStatusThreshold()))
                {
                    _playerCharacter.ScreenEffectManager.SetScreenEffect("Greyscale", 1.0f, 2.0f);
                    tiring = true;
                }
                else if (tiring == true && _playerCharacter.Stamina > (_playerCharacter.Stats.Stamina.Max * _7DVRConfig.TiredStatusThreshold()))
                {
                    tiring = false;
                    _playerCharacter.ScreenEffectManager.SetScreenEffect("Greyscale", 0.0f, 1.0f);
                }
            }
        }

        /// <summary>
        /// Keeps the post-processing manager on the rig and hands the game's eye camera to its
        /// debug key (RightControl+H), which it checks every frame.
        /// </summary>
        private static void HandleVRPostProcessing()
        {
            // NGUITools.AddMissingComponent adds the manager only when none is present, so
            // repeated calls keep a single manager.
            NGUITools.AddMissingComponent<VRPostProcessingManager>(instance);
            VRPostProcessingManager.AssignGlobalVolumeLayerFromCam(_playerEyeCamera);
        }
    }
}
