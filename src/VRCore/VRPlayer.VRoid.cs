/*
 * Swaps the local player's and other players' FinalIK VRIK rigs onto a VRoid avatar model once a
 * child named "VRoidModel" appears under the full-body animator, and swaps them back through the
 * two undo methods. The local swap stores the old rig in playerNormalVRIK before replacing
 * playerVRIK, so the undo path depends on that order. It also uses reflection to stop the VRoid
 * avatar manager from disabling the model, hides separate arm and leg objects, scales other
 * players' ragdolls, and forces nearby living ones visible. Other players' held items are posted
 * onto their IK targets, and snap and smooth yaw turning are applied to the local character.
 */
using _fenneTo.Utilities;
using _fenneTo.VRCore.Network;
using BepInEx.Logging;
using HarmonyLib;
using InControl;
using RootMotion.FinalIK;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SpatialTracking;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {
        /// <summary>
        /// Meant to be called repeatedly; mounts the VRoid VRIK once, then on each call guards the
        /// avatar against being disabled and retries finding the arm and leg objects until both
        /// exist.
        /// </summary>
        public static void UpdateVRoidThings()
        {
            // Returning here skips every later step, including the arm and leg hiding, until the
            // mod is loaded and the game is ready.
            if ((!modVRoidLoaded) || (!MiscUtils.isGameFullyLoaded()))
            {
                return;
            }
            //If this is the first time the VRoid avatar has shown up in the hierarchy,
            //mount a VRIK on it.
            if ((playerVRoidVRIK == null) && (playerVRIK != null) && (playerVRIKInitialized))
            {
                // Throttles the child scan to at most once every half second while no VRoid rig is
                // mounted; e.g. last check at 10.0 and Time.time 10.3 skips, 10.6 scans.
                if (((Time.time - timeLastCheckedForVRoidGOs) > .5f))
                {
                    timeLastCheckedForVRoidGOs = Time.time;

                    foreach (Transform part in fullBodyAnimator.transform)
                    {
                        if (part.name.Contains("VRoidModel"))
                        {
                            LogUtils.LogDebug("VRoid avatar model detected!  Switching VRIK.");

                            // Set together with clearing matchingHandParts, the same pair of steps
                            // UndoVRoidThings performs when switching back.
                            sendHeldItemTransformOverrideTimer = 1f;
                            matchingHandParts.Clear();

                            vroidAvatarGO = part.gameObject;
                            vroidAvatarGO.SetActive(true); //Sometimes it automatically disables itself (bugged).

                            vroidAvatarAnimator = vroidAvatarGO.GetComponent<Animator>();
                            // AlwaysAnimate keeps the animator updating even when its renderers
                            // are off screen, so the IK body keeps moving.
                            vroidAvatarAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

                            playerVRoidVRIK = vroidAvatarGO.AddMissingComponent<VRIK>();
                            // FinalIK fills the bone references from the avatar's humanoid
                            // Animator; the pelvis reference read below comes from this step.
                            playerVRoidVRIK.AutoDetectReferences();
                            // Animated locomotion takes its speed and step length from the curves
                            // set on the component added just below.
                            playerVRoidVRIK.solver.locomotion.mode = IKSolverVR.Locomotion.Mode.Animated;
                            // Head and hand targets are the same objects that drove the normal
                            // rig, so tracked VR poses carry straight over to the VRoid body.
                            playerVRoidVRIK.solver.spine.headTarget = vrikHeadTarget.transform;
                            playerVRoidVRIK.solver.leftArm.target = vrikLeftHandTarget.transform;
                            playerVRoidVRIK.solver.rightArm.target = vrikRightHandTarget.transform;

                            // Added only while the static reference is still null, so later
                            // detections reuse whatever component it already points to.
                            if (vroidAvatarAnimatorControls == null)
                            {
                                // The curve keys are fixed constants, repeated unchanged in the
                                // other-player setup below.
                                vroidAvatarAnimatorControls = vroidAvatarGO.AddComponent<VRIKAnimatedLocomotion>();
                                vroidAvatarAnimatorControls.rootOffset = new Vector3(0f, 0f, 0f);
                                vroidAvatarAnimatorControls.animatorSpeedByDistance = AnimationCurve.EaseInOut(0, 0.3933586f, 2.501066f, 1.821941f);
                                vroidAvatarAnimatorControls.stepLengthByDistance = AnimationCurve.EaseInOut(0, 0.5144425f, 0.9960071f, 1.300699f);
                            }

                            // Captures the pelvis local pose right after setup, before the VRoid
                            // rig has solved a frame.
                            vroidDefaultPelvisLocalPos = playerVRoidVRIK.references.pelvis.transform.localPosition;
                            vroidDefaultPelvisLocalRot = playerVRoidVRIK.references.pelvis.transform.localRotation;

                            playerVRoidVRIK.enabled = true;

                            // Order matters: the old rig is saved before playerVRIK is
                            // overwritten, and playerVRoidVRIK being non-null stops this detection
                            // block from running again.
                            playerNormalVRIK = playerVRIK;
                            playerNormalVRIK.enabled = false;
                            playerVRIK = playerVRoidVRIK;

                            //Copy over the layers of the meshes, too.
                            vroidMeshRenderers.Clear();
                            // Collects renderers only down to three levels below the avatar root;
                            // the root's own renderer and anything deeper are not included.
                            Renderer foundRenderer;
                            foreach (Transform child in vroidAvatarGO.transform)
                            {
                                foundRenderer = child.gameObject.GetComponent<Renderer>();
                                if (foundRenderer != null) vroidMeshRenderers.Add(foundRenderer);
                                foreach (Transform grandchild in child)
                                {
                                    foundRenderer = grandchild.gameObject.GetComponent<Renderer>();
                                    if (foundRenderer != null) vroidMeshRenderers.Add(foundRenderer);
                                    foreach (Transform greatGrandchild in grandchild)
                                    {
                                        foundRenderer = greatGrandchild.gameObject.GetComponent<Renderer>();
                                        if (foundRenderer != null) vroidMeshRenderers.Add(foundRenderer);
                                    }
                                }
                            }
                            foreach (Renderer rend in vroidMeshRenderers)
                            {
                                rend.gameObject.layer = playerMeshRendererLayer;
                            }

                            // Targets move to VRoid-specific offsets; UndoVRoidThings puts back
                            // the normal defaults.
                            vrikHeadTarget.transform.localPosition = vroidVrikHeadTarget_defaultPositionOffset;
                            vrikHeadTarget.transform.localEulerAngles = vroidVrikHeadTarget_defaultRotationOffset;
                            vrikLeftHandTarget.transform.localPosition = vroidVrikLeftHandTarget_defaultPositionOffset;
                            vrikLeftHandTarget.transform.localEulerAngles = vroidVrikLeftHandTarget_defaultRotationOffset;
                            vrikRightHandTarget.transform.localPosition = vroidVrikRightHandTarget_defaultPositionOffset;
                            vrikRightHandTarget.transform.localEulerAngles = vroidVrikRightHandTarget_defaultRotationOffset;

                            //Find the head object of the VRoid avatar.
                            foreach (Transform childTransform in vroidAvatarGO.GetComponentsInChildren<Transform>())
                            {
                                // Takes the first name match in GetComponentsInChildren order,
                                // which starts with the avatar root itself and proceeds
                                // depth-first.
                                if ((childTransform.name.Contains("Head")) || (childTransform.name.Contains("head")))
                                {
                                    vroidHeadGO = childTransform.gameObject;
                                    vroidHeadGO_OriginalScale = vroidHeadGO.transform.localScale;
                                    break;
                                }
                            }
                            // vroidHeadGO is static, so a head found on an earlier model keeps
                            // this warning quiet.
                            if (vroidHeadGO == null)
                            {
                                LogUtils.LogWarning("Warning: Could not find 'head' object in VRoid avatar model!");
                            }
                        }
                    }
                }
            }
            //Keep the VRoid avatar from disabling itself.
            if (vroidAvatarGO != null)
            {
                //Get the VRoid avatar manager.
                if (vroidAvatarManager == null)
                {
                    // A failed lookup returns early, which also skips the arm and leg search for
                    // this call; it is retried on the next call.
                    VRPlayer.LocateVRoidAvatarManager();

                    if (vroidAvatarManager == null)
                    {
                        LogUtils.LogWarning("Can't find VRoid Avatar Manager!");
                        return;
                    }
                }
                // NET_ModelName is only resolved when the manager is found, and GetField without
                // flags sees public fields only.
                if (vroidAvatarManager_NET_ModelName == null)
                {
                    LogUtils.LogWarning("Can't find VRoid Avatar Manager field NET_ModelName!");
                    return;
                }

                //Check for changes in the avatar.  (Re-enable model changes if that happens.)
                if (((string)vroidAvatarManager_NET_ModelName.GetValue(vroidAvatarManager)) != vroidAvatarNameLastChecked)
                {
                    // A changed name turns the manager's model updates back on so the new model
                    // can load; on the next call the name matches again, and if the manager has
                    // hidden the avatar meanwhile, the else branch turns updates off and
                    // reactivates it.
                    vroidAvatarNameLastChecked = ((string)vroidAvatarManager_NET_ModelName.GetValue(vroidAvatarManager));
                    VRPlayer.SetVRoidUpdateTimerActive(true);
                }
                    else if (!vroidAvatarGO.activeInHierarchy)
                {
                    //Stop VRoid from changing the model, and enable it again.
                    LogUtils.LogDebug("VRoid Avatar NOT active in hierarchy.  Fixing this and stopping VRoid from disabling the model.");
                    // Updates are stopped before reactivating, so the manager does not immediately
                    // hide the model again.
                    VRPlayer.SetVRoidUpdateTimerActive(false);
                    vroidAvatarGO.SetActive(true);
                }
            }

            //Find GOs for arms and legs.  Disable VRoid's arms and legs.
            if ((vroidArmsGO == null) || (vroidLegsGO == null))
            {
                // Only direct children of the eye camera are searched; the search repeats each
                // call until both objects are found.
                foreach (Transform child in _playerEyeCamera.transform)
                {
                    if (child.name.Contains("VRoidArms"))
                    {
                        vroidArmsGO = child.gameObject;
                    }
                    if (child.name.Contains("VRoidLegs"))
                    {
                        vroidLegsGO = child.gameObject;
                    }
                }
                // Each found object is deactivated separately, so one missing object does not keep
                // the other visible.
                if (vroidArmsGO != null) vroidArmsGO.SetActive(false);
                if (vroidLegsGO != null) vroidLegsGO.SetActive(false);
            }
        }
        /// <summary>
        /// Runs the search only while no manager is cached; the result feeds UpdateVRoidThings and
        /// SetVRoidUpdateTimerActive.
        /// </summary>
        public static void LocateVRoidAvatarManager()
        {
            if (vroidAvatarManager == null)
            {
                foreach (Component component in _playerCharacter.GetComponents<Component>())
                {
                    // Type.ToString gives the full type name, so this matches only a type with
                    // that exact name and no namespace; with no break, the last matching component
                    // wins.
                    if (component.GetType().ToString() == "VRoid_AvatarManager")
                    {
                        vroidAvatarManager = component;
                    }
                }

                if (vroidAvatarManager != null)
                {
                    vroidAvatarManager_NET_ModelName = vroidAvatarManager.GetType().GetField("NET_ModelName");
                }
            }
        }
        /// <summary>
        /// Does nothing until LocateVRoidAvatarManager has found the manager; fields are written
        /// through Harmony's Traverse so private fields are reachable.
        /// </summary>
        public static void SetVRoidUpdateTimerActive(bool setActive)
        {
            if (vroidAvatarManager != null)
            {
                if (!setActive)
                {
                    LogUtils.LogDebug("Found VRoid_AvatarManager - Disabling model changes.");
                    // Disabling writes values far outside the 0.5 and 1 written by the re-enable
                    // branch below.
                    Traverse.Create(vroidAvatarManager).Field("updateModelsRate").SetValue(1e+07f);
                    Traverse.Create(vroidAvatarManager).Field("LocalUpdateTicks").SetValue(-1e+07f);
                }
                else
                {
                    LogUtils.LogDebug("Found VRoid_AvatarManager - Re-enabling model changes.");
                    Traverse.Create(vroidAvatarManager).Field("updateModelsRate").SetValue(0.5f);
                    Traverse.Create(vroidAvatarManager).Field("LocalUpdateTicks").SetValue(1);
                }
            }
        }

        /// <summary>
        /// Runs per other VR player; each switch waits OTHERPLAYER_VRIK_DELAY after the model is
        /// first seen before the rig is swapped.
        /// </summary>
        public static void UpdateOtherPlayerVRoidThings()
        {
            if ((modVRoidLoaded) && (MiscUtils.isGameFullyLoaded()))
            {
                //If this is the first time the VRoid avatar has shown up in the hierarchy,
                //mount a VRIK on it.
                foreach (int playerID in VRNetManager.otherVRPlayersList)
                {
                    // Uses the indexer, so every ID in otherVRPlayersList must already have an
                    // entry in otherVRPlayers.
                    OtherPlayerVRData otherPlayerVRData = otherVRPlayers[playerID];

                    // Requires the player's current rig to be enabled; once swapped,
                    // playerVRoidVRIK is non-null and the block is skipped for that player.
                    if ((otherPlayerVRData.playerVRoidVRIK == null) && (otherPlayerVRData.vrik != null) && (otherPlayerVRData.vrik.enabled))
                    {
                        foreach (Transform part in otherPlayerVRData.fullBodyAnimator.transform)
                        {
                            if (part.name.Contains("VRoidModel"))
                            {
                                // Zero means no pending switch; e.g. model seen at t=100 stores
                                // 100, and the swap happens on the first call with Time.time at or
                                // past 100 plus the delay.
                                if (otherPlayerVRData.enableVRIKDelayStartTime == 0)
                                {
                                    LogUtils.LogDebug("VRoid avatar model detected in player #" + playerID.ToString() + "!  Switching VRIK.");

                                    otherPlayerVRData.enableVRIKDelayStartTime = Time.time;
                                }
                                else if ((Time.time >= (otherPlayerVRData.enableVRIKDelayStartTime + OTHERPLAYER_VRIK_DELAY)))
                                {
                                    // Cleared back to zero so a later detection starts a fresh
                                    // delay.
                                    otherPlayerVRData.enableVRIKDelayStartTime = 0f;

                                    if (otherPlayerVRData.matchingHandParts != null)
                                    {
                                        otherPlayerVRData.matchingHandParts.Clear();
                                    }

                                    //The other players use a slightly different version of the VRoid model:
                                    otherPlayerVRData.vroidAvatarGO = part.gameObject;
                                    // The Root child is optional; the null-conditional leaves
                                    // vroidRootGO null when it is absent.
                                    otherPlayerVRData.vroidRootGO = otherPlayerVRData.vroidAvatarGO.transform.Find("Root")?.gameObject;

                                    otherPlayerVRData.vroidAvatarAnimator = otherPlayerVRData.vroidAvatarGO.GetComponent<Animator>();

                                    otherPlayerVRData.playerVRoidVRIK = otherPlayerVRData.vroidAvatarGO.AddMissingComponent<VRIK>();
                                    otherPlayerVRData.playerVRoidVRIK.AutoDetectReferences();
                                    otherPlayerVRData.playerVRoidVRIK.solver.locomotion.mode = IKSolverVR.Locomotion.Mode.Animated;
                                    // Targets are copied from the player's existing rig, so the
                                    // VRoid body follows the same targets that rig was following.
                                    otherPlayerVRData.playerVRoidVRIK.solver.spine.headTarget = otherPlayerVRData.vrik.solver.spine.headTarget;
                                    otherPlayerVRData.playerVRoidVRIK.solver.leftArm.target = otherPlayerVRData.vrik.solver.leftArm.target;
                                    otherPlayerVRData.playerVRoidVRIK.solver.rightArm.target = otherPlayerVRData.vrik.solver.rightArm.target;

                                    if (otherPlayerVRData.vroidAvatarAnimatorControls == null)
                                    {
                                        otherPlayerVRData.vroidAvatarAnimatorControls = otherPlayerVRData.vroidAvatarGO.AddComponent<VRIKAnimatedLocomotion>();
                                        otherPlayerVRData.vroidAvatarAnimatorControls.rootOffset = new Vector3(0f, 0f, 0f);
                                        otherPlayerVRData.vroidAvatarAnimatorControls.animatorSpeedByDistance = AnimationCurve.EaseInOut(0, 0.3933586f, 2.501066f, 1.821941f);
                                        otherPlayerVRData.vroidAvatarAnimatorControls.stepLengthByDistance = AnimationCurve.EaseInOut(0, 0.5144425f, 0.9960071f, 1.300699f);
                                    }

                                    // Hand transforms come from the Reference child of the avatar;
                                    // a missing Reference or missing hand leaves the fields null
                                    // and only logs a warning.
                                    Transform referenceGO = otherPlayerVRData.vroidAvatarGO.transform.Find("Reference");
                                    if (referenceGO != null)
                                    {
                                        otherPlayerVRData.vroidReferenceAvatarRightHandTransform = referenceGO.FindInChildren("RightHand");
                                        otherPlayerVRData.vroidReferenceAvatarLeftHandTransform = referenceGO.FindInChildren("LeftHand");
                                    }
                                    if ((otherPlayerVRData.vroidReferenceAvatarLeftHandTransform == null) || (otherPlayerVRData.vroidReferenceAvatarRightHandTransform == null))
                                    {
                                        LogUtils.LogWarning("Warning: Could not find other player Reference Left/Right hand!");
                                    }

                                    foreach (Component component in otherPlayerVRData.fullBodyAnimator.GetComponents<Component>())
                                    {
                                        // Same exact type-name comparison as the manager lookup;
                                        // the first match is kept.
                                        if (component.GetType().ToString() == "VRoid_IKAdjust")
                                        {
                                            otherPlayerVRData.vroidIKAdjust = component;
                                            break;
                                        }
                                    }

                                    otherPlayerVRData.vroidDefaultPelvisLocalPos = otherPlayerVRData.playerVRoidVRIK.references.pelvis.transform.localPosition;
                                    otherPlayerVRData.vroidDefaultPelvisLocalRot = otherPlayerVRData.playerVRoidVRIK.references.pelvis.transform.localRotation;

                                    otherPlayerVRData.playerVRoidVRIK.enabled = true;

                                    // Recorded only once, so it keeps pointing at the first rig
                                    // seen rather than being overwritten by a VRoid rig on a later
                                    // swap.
                                    if (otherPlayerVRData.playerNormalVRIK == null)
                                    {
                                        otherPlayerVRData.playerNormalVRIK = otherPlayerVRData.vrik;
                                    }

                                    otherPlayerVRData.playerNormalVRIK.enabled = false;
                                    // After this, vrik refers to the VRoid rig, and the rest of
                                    // the code that reads vrik uses it.
                                    otherPlayerVRData.vrik = otherPlayerVRData.playerVRoidVRIK;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Restores the local player's original rig and the non-VRoid target offsets; the VRoid rig
        /// reference itself is left as it is.
        /// </summary>
        public static void UndoVRoidThings()
        {
            playerVRIK = playerNormalVRIK;
            playerVRIK.enabled = true;

            //Reset the hand IK targets to defaults.
            vrikHeadTarget.transform.localPosition = vrikHeadTarget_defaultPositionOffset;
            vrikHeadTarget.transform.localEulerAngles = vrikHeadTarget_defaultRotationOffset;
            vrikLeftHandTarget.transform.localPosition = vrikLeftHandTarget_defaultPositionOffset;
            vrikLeftHandTarget.transform.localEulerAngles = vrikLeftHandTarget_defaultRotationOffset;
            vrikRightHandTarget.transform.localPosition = vrikRightHandTarget_defaultPositionOffset;
            vrikRightHandTarget.transform.localEulerAngles = vrikRightHandTarget_defaultRotationOffset;

            // Clears the preferred hand to an empty string alongside the rig switch.
            VRPlayer.preferredHand = "";

            sendHeldItemTransformOverrideTimer = 1f;
            matchingHandParts.Clear();
        }

        public static void UndoOtherPlayerVRoidThings(int playerID)
        {
            // Indexer access means the ID must already be present; only a null entry is tolerated.
            OtherPlayerVRData otherPlayerVRData = VRPlayer.otherVRPlayers[playerID];

            if (otherPlayerVRData != null)
            {
                otherPlayerVRData.vrik = otherPlayerVRData.playerNormalVRIK;
                otherPlayerVRData.vrik.enabled = true;

                if (otherPlayerVRData.matchingHandParts != null)
                {
                    otherPlayerVRData.matchingHandParts.Clear();
                }
            }
        }

        /// <summary>
        /// Ensures each present player has IK target objects before applying the height scale.
        /// </summary>
        public static void UpdateOtherPlayerVRIKs()
        {
            foreach (int playerID in VRNetManager.otherVRPlayersList)
            {
                EntityPlayer otherPlayer = GetOtherPlayer(playerID);

                if (otherPlayer != null)
                {
                    VRPlayer.CheckAndCreateOtherPlayerVRIKTargetGOs(playerID);
                    OtherPlayerVRData otherPlayerVRData = VRPlayer.otherVRPlayers[playerID];

                    if (otherPlayerVRData != null)
                    {
                        if (otherPlayerVRData.vrik != null)
                        {
                            // Values below 0.2 are treated as unset and replaced with 1, and that
                            // replacement is stored; e.g. 0.1 becomes 1, while 0.95 scales the
                            // ragdoll to 0.95 on all axes.
                            if (otherPlayerVRData.playerHeightScale < 0.2f)
                                otherPlayerVRData.playerHeightScale = 1f;
                            otherPlayerVRData.playerRagdollGO.transform.localScale = new Vector3(otherPlayerVRData.playerHeightScale, otherPlayerVRData.playerHeightScale, otherPlayerVRData.playerHeightScale);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only players within OTHER_PLAYER_ALWAYS_VISIBLE_DISTANCE of the local character are
        /// checked, measured from their physics object.
        /// </summary>
        public static void EnableOtherPlayerAvatars()
        {
            foreach (int playerID in VRNetManager.otherVRPlayersList)
            {
                EntityPlayer otherPlayer = GetOtherPlayer(playerID);

                if (otherPlayer != null)
                {
                    OtherPlayerVRData otherPlayerVRData = VRPlayer.otherVRPlayers[playerID];

                    if ((otherPlayerVRData != null) && otherPlayerVRData.playerRagdollGO != null)
                    {
                        if ((otherPlayerVRData.playerPhysicsGO.transform.position - VRPlayer._playerCharacter.transform.position).magnitude <= OTHER_PLAYER_ALWAYS_VISIBLE_DISTANCE)
                        {
                            // Uses activeSelf, so a ragdoll hidden by an inactive parent is not
                            // detected here; dead players are left hidden.
                            if (!(otherPlayerVRData.playerRagdollGO.activeSelf) && (!otherPlayer.IsDead()))
                            {
                                LogUtils.LogWarning("Player " + playerID.ToString() + " (" + otherPlayer.entityName + ") is close, alive, and not visible!  Fixing that...");
                                otherPlayerVRData.playerRagdollGO.SetActive(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caches each player's held and prop objects per inventory slot and, once transform data
        /// has arrived, pins them to the locations on their IK targets.
        /// </summary>
        public static void UpdateOtherPlayerHeldItems()
        {
            foreach (int playerID in VRNetManager.otherVRPlayersList)
            {
                EntityPlayer otherPlayer = GetOtherPlayer(playerID);
                OtherPlayerVRData otherPlayerVRData;

                // TryGetValue skips players without VR data instead of failing.
                if ((otherPlayer != null) && (VRPlayer.otherVRPlayers.TryGetValue(playerID, out otherPlayerVRData)))
                {
                    if (otherPlayerVRData.vrik != null)
                    {
                        // A slot change drops both cached objects, so they are looked up again
                        // below.
                        if (otherPlayer.inventory.holdingItemIdx != otherPlayerVRData.holdingItemIdxLastChecked)
                        {
                            otherPlayerVRData.holdingItemIdxLastChecked = otherPlayer.inventory.holdingItemIdx;
                            otherPlayerVRData.heldItemGO = null;
                            otherPlayerVRData.propItemGO = null;
                        }
                        if (otherPlayerVRData.heldItemGO == null)
                        {
                            // The lookup repeats on every call while the held object is still
                            // null, for example while the item is still loading.
                            otherPlayerVRData.heldItemGO = otherPlayer.inventory.GetHoldingItemTransform()?.gameObject;
                            // The prop is searched under the ragdoll by this fixed name pattern.
                            otherPlayerVRData.propItemGO = MiscUtils.getChildGameObject(otherPlayerVRData.playerRagdollGO, "part!", false, false);

                            HandleSuperSpecialOtherPlayerItems(otherPlayerVRData);
                        }

                        if (otherPlayerVRData.heldItemGO == null)
                        {
                            continue;
                        }

                        // Without both target locations there is nowhere to pin the items, so the
                        // player is skipped.
                        if ((otherPlayerVRData.heldItemLocationOnVRIKTarget == null) || (otherPlayerVRData.propItemLocationOnVRIKTarget == null))
                        {
                            continue;
                        }

                        if (otherPlayerVRData.heldItemTransformDataReceived)
                        {
                            otherPlayerVRData.heldItemGO.transform.position = otherPlayerVRData.heldItemLocationOnVRIKTarget.transform.position;
                            otherPlayerVRData.heldItemGO.transform.rotation = otherPlayerVRData.heldItemLocationOnVRIKTarget.transform.rotation;
                            // The prop is optional; only the held item is required to be present.
                            if (otherPlayerVRData.propItemGO != null)
                            {
                                otherPlayerVRData.propItemGO.transform.position = otherPlayerVRData.propItemLocationOnVRIKTarget.transform.position;
                                otherPlayerVRData.propItemGO.transform.rotation = otherPlayerVRData.propItemLocationOnVRIKTarget.transform.rotation;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after each fresh lookup; with the condition met it exchanges the two references so
        /// later positioning swaps which target each object follows.
        /// </summary>
        private static void HandleSuperSpecialOtherPlayerItems(OtherPlayerVRData otherPlayerVRData)
        {
            //Fix for the boxing glove prop being over the held item.
            if ((otherPlayerVRData.heldItemGO != null) && (otherPlayerVRData.propItemGO != null))
            {
                // Applies only to this exact clone name and only when the config's VRPlayer check
                // is false.
                if ((otherPlayerVRData.heldItemGO.name == "BoxingGloveRight(Clone)") && !_7DVRConfig.VRPlayer())
                {
                    GameObject temp = otherPlayerVRData.heldItemGO;
                    otherPlayerVRData.heldItemGO = otherPlayerVRData.propItemGO;
                    otherPlayerVRData.propItemGO = temp;
                }
            }
        }

        /// <summary>
        /// Acts only when the turn mode is exactly "Snap"; yaw is changed in one step and pitch and
        /// roll are set to zero.
        /// </summary>
        public static void SnapTurn(bool left)
        {
            if(_7DVRConfig.TurnMode() != "Snap")
            {
                return;
            }

            float snapAngle = _7DVRConfig.SnapTurnAngle();

            if (left)
            {
                // Left turns negate the angle; e.g. yaw 90 with a 45-degree snap gives 45 for left
                // and 135 for right.
                snapAngle *= -1f;
            }
            if (_playerCharacter != null)
            {
                _playerCharacter.SetRotation(new Vector3(0f, _playerCharacter.transform.eulerAngles.y + snapAngle, 0f));
            }
        }

        /// <summary>
        /// The sign of xInput sets the direction; only the "Smooth" turn mode is accepted.
        /// </summary>
        public static void SmoothTurn(float xInput)
        {
            if (_7DVRConfig.TurnMode() != "Smooth")
            {
                return;
            }

            // Unscaled delta time keeps the turn rate independent of Time.timeScale; e.g. 90
            // degrees per second, input 0.5 and 0.02 s gives 0.9 degrees this frame.
            float smoothAngle = _7DVRConfig.SmoothTurnDegreesPerSecond() * xInput * Time.unscaledDeltaTime;

            if (_playerCharacter != null)
            {
                _playerCharacter.SetRotation(new Vector3(0f, _playerCharacter.transform.eulerAngles.y + smoothAngle, 0f));
            }
        }
    }
}
