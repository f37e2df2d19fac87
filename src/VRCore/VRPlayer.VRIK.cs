/*
 * Builds, updates and removes FinalIK VRIK full-body rigs for the local VR player and for other
 * networked VR players. For another player, maybeAddOtherPlayerVRIK needs at least two calls: the
 * first starts a delay timer, and a later one adds the VRIK component, creates head and hand
 * targets through CheckAndCreateOtherPlayerVRIKTargetGOs and sets up animated locomotion.
 * DestroyPlayerVRIKStuff removes those objects again. For the local player, MaybeInitializeVRIK
 * must set playerVRIKInitialized before updateVRIK does anything. updateVRIK then recalibrates
 * height on demand, drives physical crouching, animator and renderer state, and sends rate-limited
 * IK updates, while DismantleVRIK resets the local rig so initialization can run again.
 */
using System.Linq;
using System;
using UnityEngine;
using HarmonyLib;
using RootMotion.FinalIK;
using static _fenneTo.Utilities.MiscUtils;
using static _fenneTo.Utilities._7DVRConfig;
using static _fenneTo.VRCore.Network.VRNetManager;
using _fenneTo.Utilities;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {
        /// <summary>
        /// Builds VRIK for another player only when that player has a non-null entry with all
        /// objects located and is alive and not ragdolled; any failed check returns with nothing
        /// changed. The build is two-phase: a call with no timer running stamps Time.time, and the
        /// first call at least OTHERPLAYER_VRIK_DELAY seconds later builds. For example, if the
        /// stamp is 10 s and the delay were 2 s, a call at 11 s does nothing and a call at 12 s
        /// builds. Once vrik is set, later calls do nothing.
        /// </summary>
        public static void maybeAddOtherPlayerVRIK(int playerID)
        {
            var otherPlayer = GetOtherPlayer(playerID);

            if (otherVRPlayers.ContainsKey(playerID))
            {
                OtherPlayerVRData otherVRPlayer = otherVRPlayers[playerID];

                if (otherVRPlayer == null)
                    return;
                if (!otherVRPlayer.allObjectsLocated)
                    return;
                if (otherPlayer.IsDead() || otherPlayer.emodel.IsRagdollActive) // no VRIK if dead or ragdoll
                    return;

                if (otherVRPlayer.vrik == null)
                {
                    // Zero means no timer is running. The build path resets the timer to zero, so
                    // any later rebuild waits the full delay again.
                    if (otherVRPlayer.enableVRIKDelayStartTime == 0)
                    {
                        LogUtils.LogDebug("Adding normal avatar VRIK for player #" + playerID + "!");
                        otherVRPlayer.enableVRIKDelayStartTime = Time.time;
                    }
                    else
                    {
                        if (Time.time >= otherVRPlayer.enableVRIKDelayStartTime + OTHERPLAYER_VRIK_DELAY)
                        {
                            otherVRPlayer.enableVRIKDelayStartTime = 0;

                            // The timer is already reset at this point. So after this early
                            // return, if vrik is still null, the next call starts a fresh delay
                            // before building the normal-avatar rig.
                            if (otherVRPlayer.playerNormalVRIK != null) // we have to undo the vroid stuff to get the normal avatar version back
                            {
                                UndoOtherPlayerVRoidThings(playerID);
                                return;
                            }

                            // begin real vrik bs
                            otherVRPlayer.playerRagdollGO.transform.localScale = Vector3.one;

                            // AddMissingComponent reuses a VRIK already on the animator's object
                            // or adds one, so a leftover component is not duplicated.
                            otherVRPlayer.vrik = NGUITools.AddMissingComponent<VRIK>(otherVRPlayer.fullBodyAnimator.gameObject);
                            otherVRPlayer.vrik.solver.locomotion.mode = IKSolverVR.Locomotion.Mode.Animated;
                            // Runs after vrik is assigned because the target builder does nothing
                            // while vrik is null. It also builds only if one of the received
                            // objects is missing.
                            CheckAndCreateOtherPlayerVRIKTargetGOs(playerID);

                            // this is the fucked up stuff they do in original vrik reference setter. avatar is temporarily set to garbage to make biped references work correctly. what a mess haha.
                            // borrowed from finalIK
                            Avatar humanoidTposeAvatar = null;
                            // When the VRoid mod is loaded, its manager component is found by type
                            // name, and its avatarDefault field is read by reflection. That avatar
                            // is swapped onto the animator only while references are set, and then
                            // the original is put back. If no manager or no avatar is found,
                            // references are set with the animator's current avatar.
                            Avatar originalAvatar = null;

                            if (modVRoidLoaded)
                            {
                                // Only the first component whose type name matches is used.
                                foreach (var comp in otherPlayer.gameObject.GetComponents<Component>())
                                {
                                    if (comp.GetType().ToString() == "VRoid_AvatarManager")
                                    {
                                        humanoidTposeAvatar = (Avatar)Traverse.Create(comp).Field("avatarDefault").GetValue();
                                        break;
                                    }
                                }

                                if (humanoidTposeAvatar != null)
                                {
                                    originalAvatar = otherVRPlayer.fullBodyAnimator.avatar;
                                    otherVRPlayer.fullBodyAnimator.avatar = humanoidTposeAvatar;
                                }
                            }

                            ManuallySetDamnVRIKReferences(otherVRPlayer.vrik, otherVRPlayer.fullBodyAnimator);

                            // Restores only when a swap happened, so originalAvatar, which is null
                            // otherwise, is never written to the animator.
                            if (humanoidTposeAvatar != null)
                            {
                                otherVRPlayer.fullBodyAnimator.avatar = originalAvatar;
                            }

                            // The locomotion helper is created once per player and kept across
                            // rebuilds. Its curves map distance to animator speed (about 0.39 at 0
                            // rising to about 1.82 at 2.5) and to step length (about 0.51 at 0
                            // rising to about 1.30 near 1.0), the same values as the local
                            // player's helper.
                            if (otherVRPlayer.animatorControls == null)
                            {
                                otherVRPlayer.animatorControls = otherVRPlayer.fullBodyAnimator.gameObject.AddComponent<VRIKAnimatedLocomotion>();
                                otherVRPlayer.animatorControls.rootOffset = new Vector3(0f, 0f, 0f);
                                otherVRPlayer.animatorControls.animatorSpeedByDistance = AnimationCurve.EaseInOut(0f, 0.3933586f, 2.501066f, 1.821941f);
                                otherVRPlayer.animatorControls.stepLengthByDistance = AnimationCurve.EaseInOut(0f, 0.5144425f, 0.9960071f, 1.300699f);
                            }

                            // Records the pelvis local position and rotation as this player's
                            // default pose right after the references are assigned.
                            otherVRPlayer.defaultPelvisLocalPos = otherVRPlayer.vrik.references.pelvis.transform.localPosition;
                            otherVRPlayer.defaultPelvisLocalRot = otherVRPlayer.vrik.references.pelvis.transform.localRotation;

                            otherVRPlayer.vrik.enabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the three IK targets for another player only when at least one received object
        /// is missing and the rig exists. All three received objects are destroyed and recreated
        /// together, so old and new objects are never mixed. Each solver target is a child of its
        /// received object at zero local position and rotation, so it copies that object's pose
        /// exactly.
        /// </summary>
        public static void CheckAndCreateOtherPlayerVRIKTargetGOs(int playerID)
        {
            OtherPlayerVRData otherVRPlayer = otherVRPlayers[playerID];

            if (otherVRPlayer.receivedHeadGO == null || otherVRPlayer.receivedLeftArmGO == null || otherVRPlayer.receivedRightArmGO == null)
            {
                if (otherVRPlayer.vrik != null)
                {
                    UnityEngine.Object.DestroyImmediate(otherVRPlayer.receivedHeadGO);
                    UnityEngine.Object.DestroyImmediate(otherVRPlayer.receivedLeftArmGO);
                    UnityEngine.Object.DestroyImmediate(otherVRPlayer.receivedRightArmGO);

                    otherVRPlayer.vrik.solver.spine.headTarget = new GameObject("Player" + playerID + "VRIKHeadTarget").transform;
                    otherVRPlayer.vrik.solver.leftArm.target = new GameObject("Player" + playerID + "VRIKLeftArmTarget").transform;
                    otherVRPlayer.vrik.solver.rightArm.target = new GameObject("Player" + playerID + "VRIKRightArmTarget").transform;

                    otherVRPlayer.receivedHeadGO = new GameObject("Player" + playerID + "receivedHeadGO");
                    otherVRPlayer.receivedLeftArmGO = new GameObject("Player" + playerID + "receivedLeftArmGO");
                    otherVRPlayer.receivedRightArmGO = new GameObject("Player" + playerID + "receivedRightArmGO");

                    otherVRPlayer.vrik.solver.spine.headTarget.parent = otherVRPlayer.receivedHeadGO.transform;
                    otherVRPlayer.vrik.solver.leftArm.target.parent = otherVRPlayer.receivedLeftArmGO.transform;
                    otherVRPlayer.vrik.solver.rightArm.target.parent = otherVRPlayer.receivedRightArmGO.transform;

                    otherVRPlayer.vrik.solver.spine.headTarget.localPosition = Vector3.zero;
                    otherVRPlayer.vrik.solver.spine.headTarget.localEulerAngles = Vector3.zero;
                    otherVRPlayer.vrik.solver.leftArm.target.localPosition = Vector3.zero;
                    otherVRPlayer.vrik.solver.leftArm.target.localEulerAngles = Vector3.zero;
                    otherVRPlayer.vrik.solver.rightArm.target.localPosition = Vector3.zero;
                    otherVRPlayer.vrik.solver.rightArm.target.localEulerAngles = Vector3.zero;

                    // Debug markers are thin boxes of 0.02 by 0.02 by 0.2, longest along local z,
                    // so each one shows its target's forward direction. All three are put on the
                    // HoldingItem layer.
                    if (_7DVRConfig.VRDebugOn())
                    {
                        GameObject headCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        GameObject leftCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        GameObject rightCube = GameObject.CreatePrimitive(PrimitiveType.Cube);

                        headCube.transform.parent = otherVRPlayer.vrik.solver.spine.headTarget;
                        leftCube.transform.parent = otherVRPlayer.vrik.solver.leftArm.target;
                        rightCube.transform.parent = otherVRPlayer.vrik.solver.rightArm.target;

                        headCube.transform.localPosition = Vector3.zero;
                        headCube.transform.localEulerAngles = Vector3.zero;
                        leftCube.transform.localPosition = Vector3.zero;
                        leftCube.transform.localEulerAngles = Vector3.zero;
                        rightCube.transform.localPosition = Vector3.zero;
                        rightCube.transform.localEulerAngles = Vector3.zero;
                        headCube.transform.localScale = new Vector3(0.02f, 0.02f, 0.2f);
                        leftCube.transform.localScale = new Vector3(0.02f, 0.02f, 0.2f);
                        rightCube.transform.localScale = new Vector3(0.02f, 0.02f, 0.2f);

                        headCube.layer = LayerMask.NameToLayer("HoldingItem");
                        leftCube.layer = LayerMask.NameToLayer("HoldingItem");
                        rightCube.layer = LayerMask.NameToLayer("HoldingItem");
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every per-player IK object, including the VRoid rig parts and the held and prop
        /// item anchors. The fields keep their references, but Unity reports destroyed objects as
        /// equal to null. The null checks in maybeAddOtherPlayerVRIK and
        /// CheckAndCreateOtherPlayerVRIKTargetGOs therefore treat them as missing and build them
        /// again.
        /// </summary>
        public static void DestroyPlayerVRIKStuff(int playerID)
        {
            OtherPlayerVRData otherVRPlayer = otherVRPlayers[playerID];

            if (otherVRPlayer != null)
            {
                UnityEngine.Object.DestroyImmediate(otherVRPlayer.receivedHeadGO);
                UnityEngine.Object.DestroyImmediate(otherVRPlayer.receivedLeftArmGO);
                UnityEngine.Object.DestroyImmediate(otherVRPlayer.receivedRightArmGO);

                UnityEngine.Object.DestroyImmediate(otherVRPlayer.heldItemLocationOnVRIKTarget);
                UnityEngine.Object.DestroyImmediate(otherVRPlayer.propItemLocationOnVRIKTarget);

                UnityEngine.Object.DestroyImmediate(otherVRPlayer.vrik);
                UnityEngine.Object.DestroyImmediate(otherVRPlayer.animatorControls);

                UnityEngine.Object.DestroyImmediate(otherVRPlayer.playerVRoidVRIK);
                UnityEngine.Object.DestroyImmediate(otherVRPlayer.vroidAvatarAnimatorControls);
            }
        }

        /// <summary>
        /// Initializes the local player's rig in steps that may span several calls. Each target is
        /// created only once its source (headset or hand) exists, and the solver is enabled only
        /// once the game is fully loaded. The method stops acting once playerVRIKInitialized is
        /// set, which requires all three targets and an enabled solver.
        /// </summary>
        void MaybeInitializeVRIK()
        {
            if (playerVRIK != null && !playerVRIKInitialized)
            {
                // Targets are children of the tracked objects with configurable offsets, so they
                // move with them without any per-frame copying.
                if (vrikHeadTarget == null && _hmdTransform != null)
                {
                    vrikHeadTarget = new GameObject("vrikHeadTarget");
                    vrikHeadTarget.transform.parent = _hmdTransform; // play space position comes with hmd since it is also affected by play interia which complicateds the process of determining the play space position
                    vrikHeadTarget.transform.localPosition = vrikHeadTarget_defaultPositionOffset;
                    vrikHeadTarget.transform.localEulerAngles = vrikHeadTarget_defaultRotationOffset;
                    playerVRIK.solver.spine.headTarget = vrikHeadTarget.transform;
                }
                if (vrikLeftHandTarget == null && playerLeftHand != null)
                {
                    vrikLeftHandTarget = new GameObject("vrikLeftHandTarget");
                    // The target is parented to the rotater rather than the hand, so the rotater
                    // is expected to exist whenever playerLeftHand is set; the right hand below
                    // follows the same pattern.
                    vrikLeftHandTarget.transform.parent = playerLeftHandRotater.transform;
                    vrikLeftHandTarget.transform.localPosition = vrikLeftHandTarget_defaultPositionOffset;
                    vrikLeftHandTarget.transform.localEulerAngles = vrikLeftHandTarget_defaultRotationOffset;
                    playerVRIK.solver.leftArm.target = vrikLeftHandTarget.transform;
                }
                if (vrikRightHandTarget == null && playerRightHand != null)
                {
                    vrikRightHandTarget = new GameObject("vrikRightHandTarget");
                    vrikRightHandTarget.transform.parent = playerRightHandRotater.transform;
                    vrikRightHandTarget.transform.localPosition = vrikRightHandTarget_defaultPositionOffset;
                    vrikRightHandTarget.transform.localEulerAngles = vrikRightHandTarget_defaultRotationOffset;
                    playerVRIK.solver.rightArm.target = vrikRightHandTarget.transform;
                }
                

                // Debug boxes sit on each target's parent at zero offset, so they mark the tracked
                // source rather than the offset target position.
                if (VR_DEBUG_VISIBLE_VRIK_TARGETS) // DEBUG
                {
                    var vrpBoxLH = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    vrpBoxLH.name = "visibleVRIKTargetLeftHand";
                    vrpBoxLH.transform.parent = vrikLeftHandTarget.transform.parent;
                    vrpBoxLH.transform.localPosition = Vector3.zero;
                    vrpBoxLH.transform.localEulerAngles = Vector3.zero;
                    vrpBoxLH.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);

                    var vrpBoxRH = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    vrpBoxRH.name = "visibleVRIKTargetRightHand";
                    vrpBoxRH.transform.parent = vrikRightHandTarget.transform.parent;
                    vrpBoxRH.transform.localPosition = Vector3.zero;
                    vrpBoxRH.transform.localEulerAngles = Vector3.zero;
                    vrpBoxRH.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);

                    var vrpBoxH = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    vrpBoxH.name = "visibleVRIKTargetHead";
                    vrpBoxH.transform.parent = vrikHeadTarget.transform.parent;
                    vrpBoxH.transform.localPosition = Vector3.zero;
                    vrpBoxH.transform.localEulerAngles = Vector3.zero;
                    vrpBoxH.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                }

                if (MiscUtils.isGameFullyLoaded())
                {
                    if (!playerVRIK.enabled)
                    {
                        // Baselines are taken only while the solver is still disabled, so they
                        // describe the unsolved pose. They record the root's offset from the
                        // character, the pelvis offset from the root, the pelvis local pose and
                        // the maintainPelvisPosition setting. Calibration in updateVRIK later
                        // moves the root back to the stored root offset.
                        defaultPosDiff_VRIKRoot_playerCharacter = playerVRIK.references.root.transform.position - _playerCharacter.transform.position;
                        defaultRotDiff_VRIKRoot_playerCharacter = playerVRIK.references.root.transform.eulerAngles - _playerCharacter.transform.eulerAngles;

                        defaultPosDiff_VRIKPelvis_VRIKRoot = playerVRIK.references.pelvis.transform.position - playerVRIK.references.root.transform.position;
                        defaultRotDiff_VRIKPelvis_VRIKRoot = playerVRIK.references.pelvis.transform.eulerAngles - playerVRIK.references.root.transform.eulerAngles;

                        defaultPelvisLocalPos = playerVRIK.references.pelvis.transform.localPosition;
                        defaultPelvisLocalRot = playerVRIK.references.pelvis.transform.localRotation;

                        defaultVRIKMaintainPelvisPosition = playerVRIK.solver.spine.maintainPelvisPosition;

                        playerVRIK.enabled = true;
                    }
                }

                // All three targets plus an enabled solver mark the rig as ready. A recalibration
                // is also scheduled for one second later, which updateVRIK picks up.
                if (vrikHeadTarget != null && vrikLeftHandTarget != null && vrikRightHandTarget != null && playerVRIK.enabled)
                {
                    playerVRIKInitialized = true;
                    scheduledRecalibrationTime = Time.time + 1f;
                }
            }
        }

        /// <summary>
        /// Destroys the local rig and its targets and clears the flag so MaybeInitializeVRIK builds
        /// them again. The target fields are not cleared, but destroyed objects compare equal to
        /// null, so its null checks recreate the targets.
        /// </summary>
        public static void DismantleVRIK()
        {
            UnityEngine.Object.DestroyImmediate(playerVRIK);
            playerVRIK = null;
            playerVRIKInitialized = false;

            UnityEngine.Object.DestroyImmediate(vrikHeadTarget);
            UnityEngine.Object.DestroyImmediate(vrikLeftHandTarget);
            UnityEngine.Object.DestroyImmediate(vrikRightHandTarget);
        }

        /// <summary>
        /// Runs only on an initialized local rig with a head reference. On each call it handles, in
        /// this order, recalibration, physical crouching, animator and renderer state, head hiding
        /// and outgoing network updates.
        /// </summary>
        void updateVRIK()
        {
            // got to remember that we dont want to deal with openVR SDK rotation weirdness here. We just inherit from the game camera and the standing and origin offset changes to compensate.

            if (allObjectsLocated && playerVRIKInitialized && playerVRIK != null && playerVRIK.references.head != null)
            {
                // Created once, on the first call after initialization, with the same curves used
                // for other players' helpers.
                if (fullBodyAnimatorControls == null)
                {
                    fullBodyAnimatorControls = fullBodyAnimator.gameObject.AddComponent<VRIKAnimatedLocomotion>();
                    fullBodyAnimatorControls.rootOffset = new Vector3(0f, 0f, 0f);
                    fullBodyAnimatorControls.animatorSpeedByDistance = AnimationCurve.EaseInOut(0f, 0.3933586f, 2.501066f, 1.821941f);
                    fullBodyAnimatorControls.stepLengthByDistance = AnimationCurve.EaseInOut(0f, 0.5144425f, 0.9960071f, 1.300699f);
                }

                // Toggling seated mode forces a recalibration, because seated and standing
                // calibration compute height differently.
                if (seatedModeLastFrame != SeatedModeEnabled())
                {
                    seatedModeLastFrame = SeatedModeEnabled();
                    vrikCalibrationDirty = true;
                }

                // Zero means nothing is scheduled. Firing clears the value, so the scheduled
                // recalibration happens only once.
                if (scheduledRecalibrationTime != 0 && Time.time >= scheduledRecalibrationTime)
                {
                    vrikCalibrationDirty = true; // this isnt the most perf friendly way to recalibrate but this is only done when loading into a game world or when switching snap turn/smooth turn/etc.
                    scheduledRecalibrationTime = 0;
                }

                // While the game or the character is not loaded, calibration waits and the dirty
                // flag stays set, so it is retried on a later call.
                if (vrikCalibrationDirty)
                {
                    if (MiscUtils.isGameFullyLoaded() && _playerCharacterLoaded)
                    {
                        ResetVRPositionAndRotation();
                        fixHierarchyTransformsTimer = -1f; // on first frame, IK solver don't produce valid results, so we wait a few frames. (Must not use waitForEndOfFrame function since it's not compatible). Also we have to set this for rotation stuff to work for some reason.

                        // Moves the root back so its offset from the character matches the
                        // baseline from MaybeInitializeVRIK. For example, a baseline offset of (0,
                        // 0, 0.1) and a current offset of (0.3, 0, 0.1) give a deltaPos of (0.3,
                        // 0, 0), and the root shifts by -0.3 on x.
                        var curPosDiff_VRIKRoot_playerCharacter = playerVRIK.references.root.transform.position - _playerCharacter.transform.position;
                        var curRotDiff_VRIKRoot_playerCharacter = playerVRIK.references.root.transform.localEulerAngles - _playerCharacter.transform.localEulerAngles;
                        var deltaPos = curPosDiff_VRIKRoot_playerCharacter - defaultPosDiff_VRIKRoot_playerCharacter;
                        var deltaRot = curRotDiff_VRIKRoot_playerCharacter - defaultRotDiff_VRIKRoot_playerCharacter;

                        playerVRIK.references.root.transform.position -= deltaPos;
                        playerVRIK.references.root.transform.localEulerAngles -= deltaRot;

                        // Clears any earlier seated offset first. Standing calibration then leaves
                        // the adjuster at zero, and seated calibration sets it fresh.
                        _playerHeightAdjuster.transform.localPosition = Vector3.zero;

                        // When standing, the scale is the head height above the character divided
                        // by the default head height; for example, 1.8 / 1.6 gives 1.125. The
                        // debug calibration mode measures the headset itself instead of the offset
                        // head target.
                        if (!_7DVRConfig.SeatedModeEnabled())
                        {
                            if (VR_DEBUG_VRIK_HEAD_CALIBRATION_MODE)
                                playerHeightScale = (_hmdTransform.position.y - _playerCharacter.transform.position.y) / defaultCharacterCenterToHeadHeight;
                            else
                                playerHeightScale = (playerVRIK.solver.spine.headTarget.position.y - _playerCharacter.transform.position.y) / defaultCharacterCenterToHeadHeight;
                        }
                        else
                        {
                            // When seated, the body keeps a scale of 1 and the adjuster is moved
                            // up by the gap between the default and seated head heights. For
                            // example, 1.6 - 1.1 = 0.5, and the value goes negative if the seated
                            // head is higher.
                            if (VR_DEBUG_VRIK_HEAD_CALIBRATION_MODE)
                                seatedCharacterCenterToHeadHeight = _hmdTransform.position.y - _playerCharacter.transform.position.y;
                            else
                                seatedCharacterCenterToHeadHeight = playerVRIK.solver.spine.headTarget.position.y - _playerCharacter.transform.position.y;

                            var newLocalPos = _playerHeightAdjuster.transform.localPosition;
                            newLocalPos.y = defaultCharacterCenterToHeadHeight - seatedCharacterCenterToHeadHeight;
                            _playerHeightAdjuster.transform.localPosition = newLocalPos;
                            playerHeightScale = 1f;
                        }

                        // The scale is applied uniformly to the ragdoll object and sent to other
                        // players as a stat update.
                        playerRagdollGO.transform.localScale = new Vector3(playerHeightScale, playerHeightScale, playerHeightScale);
                        SendStatUpdate<float>(VRStatToChange.VRPlayerHeightScale, playerHeightScale);

                        // Calibration treats the player as standing and records the headset's
                        // local height as the reference for physical crouching below.
                        isPhysicalSneaking = false;

                        playerStandingAfterPhysicalSneak = true;

                        standingHMDHeight = _hmdTransform.localPosition.y;

                        vrikCalibrationDirty = false;
                    }
                }

                // Physical crouching applies only when the character is loaded, not attached to an
                // entity, the cursor is hidden and the option is on. For example, a standing
                // height of 1.7 with a threshold of 0.8 gives a cut-off of 1.36. Below it, a
                // crouch press is simulated if not already crouching; at or above it, a release is
                // simulated while crouching or flying.
                if (_playerCharacterLoaded && !_playerCharacter.AttachedToEntity && !Cursor.visible && PhysicalSneak())
                {
                    if (_hmdTransform.localPosition.y < standingHMDHeight * PhysicalSneakThreshold() && !_playerCharacter.Crouching)
                    {
                        isPhysicalSneaking = true;
                        BoundInputSimulator.simulateInput(BoundInputSimulator.ACTIONNAME.CROUCH,
                            BoundInputSimulator.ACTIONTYPE.BUTTONDOWN);
                    }
                    else if ((_playerCharacter.IsFlyMode.Value || _playerCharacter.Crouching) && _hmdTransform.localPosition.y >= standingHMDHeight * PhysicalSneakThreshold())
                    {
                        isPhysicalSneaking = false;
                        BoundInputSimulator.simulateInput(BoundInputSimulator.ACTIONNAME.CROUCH,
                            BoundInputSimulator.ACTIONTYPE.BUTTONUP);
                    }
                }

                // We have to disable animator when flying to get VRIK decent. Animator will move the fullbody outward along the axis created by VRIK IKTarget Transforms. (Animator applies some kind of transform offset to VRIK target transforms after VRIK runs.)
                // Animator also needs be disabled when the enemies (horde mode) land on our head, or else it will do horrific thrashing and flipping.
                if (!_playerCharacter.onGround)
                {
                    // The animator is disabled only on the ground-to-air transition. While on the
                    // ground it is re-enabled on each call unless the character is ragdolled or
                    // dead.
                    if (onGroundLastFrame)
                    {
                        fullBodyAnimator.enabled = false;
                    }

                    onGroundLastFrame = false;
                }
                else
                {
                    if (!_playerCharacter.emodel.IsRagdollActive && !_playerCharacter.IsDead()) // We have to keep the animator disabled when ragdolled, or else it will move the ragdolled player around the map.  
                    {
                        fullBodyAnimator.enabled = true;
                    }

                    onGroundLastFrame = true;
                }

                // The locomotion helper is off while the game is paused (timeScale 0) or the
                // character is airborne.
                if (Time.timeScale == 0f || !_playerCharacter.onGround) // no moving while paused or airborne
                {
                    fullBodyAnimatorControls.enabled = false;
                }
                else
                {
                    fullBodyAnimatorControls.enabled = true;
                }

                if (BodyVisibleEnabled())
                {
                    // Sets forceRebuildBody when the body option was just turned on or either main
                    // renderer is off.
                    if (!bodyVisibleEnabledLastFrame || (!fullBodyRenderer_body.enabled || !fullBodyRenderer_hands.enabled)) // something didnt get set right, rebuild the body (happens when going back from a menu for some reason)
                    {
                        forceRebuildBody = true;
                    }

                    bodyVisibleEnabledLastFrame = true;
                }
                else
                {
                    // With the body option off, only renderers whose name contains "hand" or
                    // "Hand" stay visible. The match is case-sensitive, so a spelling such as
                    // "HAND" is hidden.
                    foreach (var bodyRenderer in fullBodyRenderers)
                    {
                        if (bodyRenderer.name.Contains("hand") || bodyRenderer.name.Contains("Hand"))
                            bodyRenderer.enabled = true;
                        else
                            bodyRenderer.enabled = false;
                    }

                    bodyVisibleEnabledLastFrame = false;
                }

                // First-person renderers are switched off on every call while this rig runs, and
                // null entries are skipped.
                foreach (var firstPersonRenderer in firstPersonRenderers)
                {
                    if (firstPersonRenderer != null)
                        firstPersonRenderer.enabled = false;
                }

                HandleNaughtyBodyParts();

                // Hiding the head shrinks it to a scale of 0.00001 instead of disabling renderers,
                // and this is skipped while astral projecting. The VRoid head, when present, gets
                // the same treatment and is restored to its own stored scale.
                if (!_7DVRConfig.HeadVisibleEnabled() && !playerAstralProjecting)
                {
                    fullBodyHeadGO.transform.localScale = new Vector3(0.00001f, 0.00001f, 0.00001f);

                    if (vroidHeadGO != null)
                        vroidHeadGO.transform.localScale = new Vector3(0.00001f, 0.00001f, 0.00001f);
                }
                else
                {
                    fullBodyHeadGO.transform.localScale = fullBodyHeadGO_OriginalScale;

                    if (vroidHeadGO != null)
                        vroidHeadGO.transform.localScale = vroidHeadGO_OriginalScale;
                }

                // Network updates go out only for a VR player with other VR players present, at
                // most once per 1 / MAX_NETWORK_UPDATES_PER_SECOND of unscaled time, so pausing
                // does not stop them. The origin position is sent only when it has changed since
                // the last send.
                if (_7DVRConfig.VRPlayer())
                {
                    if ((otherVRPlayers.Count > 0))
                    {
                        if (Time.unscaledTime - lastVRIKUpdate > 1 / MAX_NETWORK_UPDATES_PER_SECOND)
                        {
                            if (Origin.position != lastOriginPosition)
                            {
                                SendStatUpdate(VRStatToChange.VRPlayerOriginPosition, Origin.position);
                                lastOriginPosition = Origin.position;
                            }

                            SendVRIKUpdate();
                            lastVRIKUpdate = Time.unscaledTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the _FirstPerson material float to 1 once each time a matching material appears.
        /// The handled flag resets when the material no longer matches, so equipping the item again
        /// applies the change again. Reading .material gives the renderer its own material
        /// instance, so the change affects only this renderer.
        /// </summary>
        public static void HandleNaughtyBodyParts()
        {
            // Nerdy Cage for ladies wearing Nerd armor
            // The issue here is that cage will be not visible since new fixed belt mesh has `_FirstPerson` param set 0 and body mesh has `cull3rd` param set so they will made invisible.

            // The issue can be fixed right here by simply overriding `_FirstPerson` param's value.

            if (fullBodyRenderer_bodyClothes != null && fullBodyRenderer_bodyClothes.material.name.Contains("Nerd"))
            {
                if (!nerdCageHandled)
                {
                    fullBodyRenderer_bodyClothes.material.SetFloat("_FirstPerson", 1);
                    nerdCageHandled = true;
                }
            }
            else
            {
                nerdCageHandled = false;
            }

            if (fullBodyRenderer_body != null && fullBodyRenderer_body.material.name.Contains("Raider"))
            {
                if (!raiderShoulderHandled)
                {
                    fullBodyRenderer_body.material.SetFloat("_FirstPerson", 1);
                    raiderShoulderHandled = true;
                }
            }
            else
            {
                raiderShoulderHandled = false;
            }
        }
    }
}
