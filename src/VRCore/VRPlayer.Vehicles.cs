/*
 * Keeps the local VR rig and its IK-driven body lined up with a vehicle seat, and does the same
 * for other VR players' avatars. UpdateVehicle compares the current attachment with the previous
 * call's flag. On a change it either builds a seat anchor and offsetter chain under the vehicle
 * and reconfigures the IK solver, or reparents the rig back to the character and restores
 * defaults. While attached, each call re-pins the seat transforms and can apply a comfort
 * counter-rotation. UpdateOtherPlayerVehicle follows the same edge-then-per-call pattern per
 * remote player, while the other methods handle astral projection, fake hand mirroring and
 * one-time IK setup.
 */
using _fenneTo.Utilities;
using _fenneTo.VRCore.Network;
using _fenneTo.VRCore.UI;
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using UnityEngine;
using Valve.VR;
using File = System.IO.File;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {
        /// <summary>
        /// Detaches the rig from the character onto a standalone anchor. It turns off the IK and
        /// full-body animator controls first, so the body stops following the headset while the
        /// view moves freely.
        /// </summary>
        public static void StartAstralProjection()
        {
            // The flag makes repeat calls do nothing; without it a second call would move the
            // anchor again to the camera parent's current pose.
            if (playerAstralProjecting)
                return;

            if (playerVRIK != null)
                playerVRIK.enabled = false;

            if (fullBodyAnimatorControls != null)
                fullBodyAnimatorControls.enabled = false;

            // The anchor is created once and reused by later projections; nothing here destroys
            // it.
            if (astralProjectionCameraSpot == null)
                astralProjectionCameraSpot = new GameObject("astralProjectionCameraSpot");

            // The anchor copies the camera parent's world pose before reparenting, and assigning
            // transform.parent keeps the rig's world pose, so the view does not jump at the moment
            // of detaching.
            astralProjectionCameraSpot.transform.position = _vrCam.transform.parent.position;
            astralProjectionCameraSpot.transform.eulerAngles = _vrCam.transform.parent.eulerAngles;
            instance.transform.parent = astralProjectionCameraSpot.transform;

            if (!_7DVRConfig.UseSuperShards())
            {
            }

            // The flag is set only after the rig is reparented, so EndAstralProjection's guard
            // matches the actual hierarchy.
            playerAstralProjecting = true;
        }
        /// <summary>
        /// Reverses StartAstralProjection when the flag is set: IK back on, rig back under the
        /// character, then ResetVRPositionAndRotation. The reset runs after reparenting, so
        /// whatever it sets applies in the character's space.
        /// </summary>
        public static void EndAstralProjection()
        {
            if (!playerAstralProjecting)
                return;

            if (playerVRIK != null)
                playerVRIK.enabled = true;

            instance.transform.parent = _playerCharacter.transform;

            if (!_7DVRConfig.UseSuperShards())
            {
            }

            ResetVRPositionAndRotation();

            playerAstralProjecting = false;
        }
        /// <summary>
        /// Runs only with a character and a fully loaded game; otherwise attachedToVehicleLastFrame
        /// is left as is, so an attachment that happens during loading is still handled as an edge
        /// on the first loaded call.
        /// </summary>
        private void UpdateVehicle()
        {
            if (_playerCharacter != null && MiscUtils.isGameFullyLoaded())
            {
                // Edge detection: with last-frame false and attached now true the setup branch
                // runs once; on the next call both are true, so only the per-call block below
                // runs.
                if (attachedToVehicleLastFrame != isAttachedToVehicle())
                {
                    // Runs on both edges, attaching and detaching, before any rig transforms
                    // change.
                    ReEquipCurrentHeldItem();

                    if (isAttachedToVehicle())
                    {
                        // Get VehicleLocation
                        #region Setup

                        if (vrikPelvisTarget == null)
                        {
                            // These helpers are created lazily and reused across rides; later
                            // rides only reparent and re-zero them.
                            vrikPelvisTarget = new GameObject("vrikPelvisTarget");
                        }
                        if (vehicleVRPlayerLocation == null)
                        {
                            vehicleVRPlayerLocation = new GameObject("vehicleVRPlayerLocation");
                        }
                        if (vehicleVRPlayerComfortRotationOffsetter == null)
                        {
                            vehicleVRPlayerComfortRotationOffsetter = new GameObject("vehicleVRPlayerComfortRotationOffsetter");
                        }
                        if (vehicleVRPlayerComfortPositionOffsetter == null)
                        {
                            vehicleVRPlayerComfortPositionOffsetter = new GameObject("vehicleVRPlayerComfortPositionOffsetter");
                        }

                        // The vehicle is taken as the character's direct parent while attached;
                        // the helpers and seat anchor are parented under it below.
                        vehicleActualGameObject = _playerCharacter.transform.parent.gameObject;
                        // Fills the static vehicleSeatPosition and vehicleSeatEulerAngles, which
                        // every following step reads, so this call must stay before them.
                        GetVehicleSeatTransform();

                        /*
                         * Position of the VRIK animation should always be zero. 
                         * To imitate the seated position instead we use the 'player graphics' go which contains the humanoidanimator and vrik.
                         */
                        playerGraphicsGO.transform.localPosition = vehicleSeatPosition;
                        // The graphics object carries the seat pose so the IK root itself can stay
                        // at zero, as the comment above requires.
                        playerGraphicsGO.transform.localEulerAngles = vehicleSeatEulerAngles;

                        // Stores the rig's local pose in its old parent before the reparenting and
                        // zeroing below overwrite it.
                        preVehicleVRPlayerLocalPosition = instance.transform.localPosition;
                        preVehicleVRPlayerLocalRotation = instance.transform.localRotation;

                        // Vehicle details
                        vehicleVRPlayerLocation.transform.parent = vehicleActualGameObject.transform;
                        // The seat anchor sits at the seat offset in the vehicle's local space, so
                        // it moves and tilts with the vehicle.
                        vehicleVRPlayerLocation.transform.localPosition = vehicleSeatPosition;
                        vehicleVRPlayerLocation.transform.localEulerAngles = vehicleSeatEulerAngles;

                        // Assigning the parent keeps the world pose; zeroing the local values
                        // afterwards snaps the rig onto the anchor.
                        instance.transform.parent = vehicleVRPlayerLocation.transform;
                        instance.transform.localPosition = Vector3.zero;
                        instance.transform.localEulerAngles = Vector3.zero;
                        // Negating the camera's local x and z cancels the headset's horizontal
                        // offset inside the tracking space while leaving height alone. Example:
                        // camera local (0.3, 1.6, -0.2) gives (-0.3, 0, 0.2).
                        _vrPlayerSteamVRObjects.transform.localPosition = new Vector3(_vrCam.transform.localPosition.x * -1, 0, _vrCam.transform.localPosition.z * -1);
                        _vrPlayerSteamVRObjects.transform.localEulerAngles = Vector3.zero;

                        #endregion
                        #region VRIKStuff
                        
                        // reset parents
                        vehicleVRPlayerComfortRotationOffsetter.transform.parent = vehicleVRPlayerLocation.transform;
                        // The chain is seat anchor, then rotation offsetter, then position
                        // offsetter, then rig. The offsetters start at zero so they coincide with
                        // the anchor, and the comfort code later moves only them.
                        vehicleVRPlayerComfortRotationOffsetter.transform.localPosition = Vector3.zero;
                        vehicleVRPlayerComfortRotationOffsetter.transform.localEulerAngles = Vector3.zero;
                        vehicleVRPlayerComfortPositionOffsetter.transform.parent = vehicleVRPlayerComfortRotationOffsetter.transform;
                        vehicleVRPlayerComfortPositionOffsetter.transform.localPosition = Vector3.zero;
                        vehicleVRPlayerComfortPositionOffsetter.transform.localEulerAngles = Vector3.zero;

                        // SetParent with true keeps the rig's world pose, so inserting the zeroed
                        // offsetters does not move the view.
                        instance.transform.SetParent(vehicleVRPlayerComfortPositionOffsetter.transform, true);

                        // Both forward vectors are flattened onto the horizontal plane so head
                        // pitch and vehicle pitch don't skew the yaw angle.
                        var hmdForward = _hmdTransform.forward;
                        var vehicleForward = vehicleVRPlayerLocation.transform.forward;

                        var horizontalHMDForward = Vector3.ProjectOnPlane(hmdForward, Vector3.up);
                        var horizontalPlayerForward = Vector3.ProjectOnPlane(vehicleForward, Vector3.up);

                        // SignedAngle measures from the headset to the vehicle about up. Example:
                        // headset yawed 30° right of the vehicle gives -30, and adding that to the
                        // rig's local yaw turns the view back to vehicle-forward.
                        var angleBetweenHMDAndCharacterForward = Vector3.SignedAngle(horizontalHMDForward, horizontalPlayerForward, Vector3.up);
                        instance.transform.localEulerAngles += new Vector3(0, angleBetweenHMDAndCharacterForward, 0);

                        // Remove movement from the player character
                        _playerCharacter.transform.localPosition = Vector3.zero;
                        _playerCharacter.transform.localEulerAngles = Vector3.zero;

                        // reset the root bone of the humanoid mesh to zero position/rotation
                        // if we don't do this, then the player's knees bend in weird ways when in the vehicle
                        playerVRIK.references.root.transform.localPosition = Vector3.zero;
                        playerVRIK.references.root.transform.localEulerAngles = Vector3.zero;

                        // run VRIK setup to remove Y offset
                        playerVRIK.solver.Reset();
                        playerVRIK.solver.FixTransforms();

                        // Passes the character's own current world angles, so it keeps its present
                        // facing.
                        _playerCharacter.SetRotation(_playerCharacter.transform.eulerAngles);
                        // The parent is set before the world pose, so the target starts exactly on
                        // the pelvis and then moves with the vehicle.
                        vrikPelvisTarget.transform.parent = vehicleActualGameObject.transform;
                        vrikPelvisTarget.transform.rotation = playerVRIK.references.pelvis.transform.rotation;
                        vrikPelvisTarget.transform.position = playerVRIK.references.pelvis.transform.position;

                        // Full pelvis hold and zero leg weights keep the hips planted in the seat,
                        // and the legs no longer follow IK targets.
                        playerVRIK.solver.spine.maintainPelvisPosition = 1.0f;

                        playerVRIK.solver.leftLeg.positionWeight = 0.0f;
                        playerVRIK.solver.leftLeg.rotationWeight = 0.0f;

                        playerVRIK.solver.rightLeg.positionWeight = 0.0f;
                        playerVRIK.solver.rightLeg.rotationWeight = 0.0f;
                        #endregion

                        // moved this here so that it wouldn't interfere with VRIK
                        if (_7DVRConfig.RemoveVehicleSeatTilt())
                        {
                            // Tilt removal runs only when the seat has a rotation. The camera's
                            // world position is recorded, the anchor's local pose is zeroed to
                            // drop offset and tilt, and the anchor is then shifted by the world
                            // difference. Example: camera at (5, 2, 3) before and (5, 1.8, 2.6)
                            // after zeroing shifts the anchor by (0, 0.2, 0.4). The per-call block
                            // below never touches this anchor, so the change lasts for the ride.
                            if (vehicleSeatEulerAngles != Vector3.zero)
                            {
                                // Move the player so that the camera is at the same position, and subtrack by rotating by the tilt angle        
                                var vrCamWorldPosition = _vrCam.transform.position;

                                vehicleVRPlayerLocation.transform.localEulerAngles = Vector3.zero;
                                vehicleVRPlayerLocation.transform.localPosition = Vector3.zero;
                                Vector3 vecDiff = vrCamWorldPosition - _vrCam.transform.position;
                                vehicleVRPlayerLocation.transform.position += vecDiff;
                            }
                        }


                        // Runs last, after the rig's final position is known.
                        VRGUI.fixUIToPlayerCharacter();
                    }
                    else
                    {
                        // On detaching, the rig goes back under the character before the reset so
                        // the reset works in character space.
                        instance.transform.parent = _playerCharacter.transform;
                        ResetVRPositionAndRotation();

                        // Only the pelvis hold is restored here from its default.
                        playerVRIK.solver.spine.maintainPelvisPosition = defaultVRIKMaintainPelvisPosition;

                        // Keeps only the yaw and drops pitch and roll picked up from the vehicle.
                        // Example: local (5, 120, -3) becomes (0, 120, 0).
                        Vector3 newRotation = _playerCharacter.transform.localEulerAngles;
                        newRotation.x = 0;
                        newRotation.z = 0;

                        _playerCharacter.SetRotation(newRotation);

                        VRGUI.setNormalUIRotation();
                    }
                }

                // While seated these values are written again on every call, so changes made
                // elsewhere between calls don't last.
                if (isAttachedToVehicle())
                {
                    /*
                     * Position of the VRIK animation should always be zero. 
                     * To imitate the seated position instead we use the 'player graphics' go which contains the humanoidanimator and vrik.
                     */
                    playerGraphicsGO.transform.localPosition = vehicleSeatPosition;
                    // Here the character is also lowered by AMOUNT_TO_LOWER_BUTT_IN_VEHICLE, which
                    // overrides the plain zero used at setup.
                    playerGraphicsGO.transform.localEulerAngles = vehicleSeatEulerAngles;

                    // reset the local position and euler angles on the player graphics to nullify the move forwards if on the motorbike mod. Can't hurt.
                    _playerCharacter.transform.localPosition = new Vector3(0, AMOUNT_TO_LOWER_BUTT_IN_VEHICLE, 0);
                    _playerCharacter.transform.localEulerAngles = Vector3.zero;
                    playerVRIK.references.root.transform.localPosition = Vector3.zero;
                    playerVRIK.references.root.transform.localEulerAngles = Vector3.zero;
                    // drat, this is important or things look weird.
                    if (playerVRoidVRIK != null && playerVRoidVRIK.enabled)
                    {
                        playerVRIK.references.root.transform.parent.localPosition = Vector3.zero;
                        playerVRIK.references.root.transform.parent.localEulerAngles = Vector3.zero;
                    }
                    // prevent the model from rotating around during updates
                    _playerCharacter.SetRotation(_playerCharacter.transform.eulerAngles);

                    // The pelvis bone goes back to the stored default local pose of whichever rig
                    // is active, VRoid or normal.
                    if (playerVRoidVRIK != null && playerVRoidVRIK.enabled)
                    {
                        playerVRoidVRIK.references.pelvis.transform.localPosition = vroidDefaultPelvisLocalPos;
                        playerVRoidVRIK.references.pelvis.transform.localRotation = vroidDefaultPelvisLocalRot;
                    }
                    else
                    {
                        playerVRIK.references.pelvis.transform.localPosition = defaultPelvisLocalPos;
                        playerVRIK.references.pelvis.transform.localRotation = defaultPelvisLocalRot;
                    }

                    // Vehicle comfort settings
                    vehicleVRPlayerComfortRotationOffsetter.transform.localPosition = Vector3.zero;
                    vehicleVRPlayerComfortRotationOffsetter.transform.localEulerAngles = Vector3.zero;
                    vehicleVRPlayerComfortPositionOffsetter.transform.localPosition = Vector3.zero;
                    vehicleVRPlayerComfortPositionOffsetter.transform.localEulerAngles = Vector3.zero;

                    if (_7DVRConfig.VehicleComfortCameraLock())
                    {
                        // Vehicle comfort setting: rotation
                        if (vehicleComfortHeadTracker == null)
                        {
                            // The tracker is created once; each call moves it to the camera and
                            // keeps it under the vehicle.
                            vehicleComfortHeadTracker = new GameObject("vehicleComfortHeadTracker");
                        }

                        // The position is set first, and SetParent with true keeps it, so the
                        // tracker holds the camera's uncorrected world position.
                        vehicleComfortHeadTracker.transform.position = _vrCam.transform.position;
                        vehicleComfortHeadTracker.transform.SetParent(vehicleActualGameObject.transform, true);

                        // This counter-rotates the vehicle's local pitch and roll to level the
                        // view. Euler values come back in 0–360, so a pitch of 350 becomes -350,
                        // which is the same rotation as +10.
                        vehicleVRPlayerComfortRotationOffsetter.transform.localEulerAngles = new Vector3(vehicleActualGameObject.transform.localEulerAngles.x * -1, 0, vehicleActualGameObject.transform.localEulerAngles.z * -1);
                        // The counter-rotation swings the camera around the offsetter's origin.
                        // Adding the gap between the tracker and the camera puts the head back
                        // where it was, so the horizon levels without the head moving.
                        var dif = vehicleComfortHeadTracker.transform.position - _vrCam.transform.position;
                        // Vehicle comfort setting: position
                        vehicleVRPlayerComfortPositionOffsetter.transform.position += dif;
                    }

                    VRGUI.fixUIToPlayerCharacter();
                }

                // Stored only when the guard at the top passes, and it drives the edge check on
                // the next call.
                attachedToVehicleLastFrame = isAttachedToVehicle();
            }
        }

        /// <summary>
        /// Per-player version of UpdateVehicle that works on the state held in each
        /// OtherPlayerVRData. It positions only the avatar: no camera, UI or comfort handling.
        /// </summary>
        private void UpdateOtherPlayerVehicle()
        {
            foreach (int playerID in VRNetManager.otherVRPlayersList)
            {
                // Looks up each ID from the network list in otherVRPlayers and resolves the
                // entity. Players without an entity or an enabled IK are skipped.
                OtherPlayerVRData otherPlayerVRData = otherVRPlayers[playerID];
                EntityPlayer otherPlayer = GetOtherPlayer(playerID);

                // A skipped player's last-frame flag is left unchanged, so enabling IK while
                // seated is still handled as an attach edge.
                if (otherPlayer != null && otherPlayerVRData.vrik != null && otherPlayerVRData.vrik.enabled)
                {
                    if (otherPlayerVRData.attachedToVehicleLastFrame != isOtherPlayerAttachedToVehicle(otherPlayer))
                    {
                        if (isOtherPlayerAttachedToVehicle(otherPlayer))
                        {
                            if (otherPlayerVRData.vrikPelvisTarget == null)
                            {
                                otherPlayerVRData.vrikPelvisTarget = new GameObject("otherPlayerVrikPelvisTarget");
                            }
                            if (otherPlayerVRData.vehicleVRPlayerLocation == null)
                            {
                                otherPlayerVRData.vehicleVRPlayerLocation = new GameObject("otherPlayerVehicleVRPlayerLocation");
                            }

                            // The vehicle is taken as the player's grandparent, one level higher
                            // than for the local player, because
                            // OtherPlayerSetDefaultInVehicleTransforms uses the parent as a
                            // lowering level.
                            GameObject otherPlayerVehicle = otherPlayer.transform.parent.parent.gameObject;
                            int attachSlot = otherPlayer.AttachedToEntity.FindAttachSlot(otherPlayer);
                            // Use the seats 'dynamicProperties' XAML thing to define positon and rotation. Feels a lil better than the classname stuff. My current defaults are generally fine. if a seat is wrong feel free to open an issue on github!
                            {
                                // The seat key joins the attach slot to "seat", for example slot 1
                                // gives "seat1", and ParseVec writes into the player's own seat
                                // fields through ref.
                                string seatName = "seat" + attachSlot;
                                var vehicle = (otherPlayer.AttachedToEntity as EntityVehicle).GetVehicle();
                                DynamicProperties propertiesForClass = vehicle.GetPropertiesForClass(seatName);
                                propertiesForClass.ParseVec("position", ref otherPlayerVRData.vehicleSeatPosition);
                                propertiesForClass.ParseVec("rotation", ref otherPlayerVRData.vehicleSeatEulerAngles);
                            }

                            // Seat transforms are applied before the solver reset, and the pelvis
                            // target below copies the pelvis pose after it.
                            OtherPlayerSetDefaultInVehicleTransforms(otherPlayerVRData);

                            otherPlayerVRData.vrik.solver.Reset();
                            otherPlayerVRData.vrik.solver.FixTransforms();

                            otherPlayerVRData.vrikPelvisTarget.transform.parent = otherPlayerVehicle.transform;
                            otherPlayerVRData.vrikPelvisTarget.transform.rotation = otherPlayerVRData.vrik.references.pelvis.transform.rotation;
                            otherPlayerVRData.vrikPelvisTarget.transform.position = otherPlayerVRData.vrik.references.pelvis.transform.position;

                            // Same seated IK setup as for the local player: hips held and leg
                            // weights at zero.
                            otherPlayerVRData.vrik.solver.spine.maintainPelvisPosition = 1.0f;

                            otherPlayerVRData.vrik.solver.leftLeg.positionWeight = 0.0f;
                            otherPlayerVRData.vrik.solver.leftLeg.rotationWeight = 0.0f;

                            otherPlayerVRData.vrik.solver.rightLeg.positionWeight = 0.0f;
                            otherPlayerVRData.vrik.solver.rightLeg.rotationWeight = 0.0f;
                        }
                        else
                        {
                            // On detaching, each level goes back to its standing default. The
                            // ragdoll and VRoid avatar return to their default local positions
                            // rather than zero.
                            otherPlayerVRData.vrik.solver.spine.maintainPelvisPosition = defaultVRIKMaintainPelvisPosition;

                            otherPlayerVRData.playerGraphicsGO.transform.localPosition = Vector3.zero;
                            otherPlayerVRData.playerGraphicsGO.transform.localEulerAngles = Vector3.zero;
                            otherPlayer.transform.localPosition = Vector3.zero;
                            otherPlayer.transform.localEulerAngles = Vector3.zero;
                            otherPlayerVRData.playerRagdollGO.transform.localPosition = PLAYER_AVATAR_DEFAULT_LOCALPOSITION;
                            if (otherPlayerVRData.vroidAvatarGO != null)
                                otherPlayerVRData.vroidAvatarGO.transform.localPosition = VROID_AVATAR_DEFAULT_LOCALPOSITION;
                            otherPlayerVRData.playerGraphicsGO.transform.localEulerAngles = Vector3.zero;
                            otherPlayerVRData.vrik.references.root.transform.localPosition = Vector3.zero;
                            otherPlayerVRData.vrik.references.root.transform.localEulerAngles = Vector3.zero;

                            // cool function we can use to reset IK whenever we like! NICE!!!
                            otherPlayerVRData.vrik.solver.Reset();
                            otherPlayerVRData.vrik.solver.FixTransforms();
                        }
                    }

                    if (isOtherPlayerAttachedToVehicle(otherPlayer))
                    {
                        // Re-pins the seat pose on every call while attached, as UpdateVehicle
                        // does for the local player.
                        OtherPlayerSetDefaultInVehicleTransforms(otherPlayerVRData);

                        if (otherPlayerVRData.playerVRoidVRIK != null && otherPlayerVRData.playerVRoidVRIK.enabled)
                        {
                            if (otherPlayerVRData.vroidAvatarGO != null)
                            {
                                otherPlayerVRData.vroidAvatarGO.transform.localPosition = Vector3.zero;
                                otherPlayerVRData.vroidAvatarGO.transform.localEulerAngles = Vector3.zero;
                            }

                            if (otherPlayerVRData.vroidRootGO != null)
                            {
                                otherPlayerVRData.vroidRootGO.transform.localPosition = Vector3.zero;
                                otherPlayerVRData.vroidRootGO.transform.localEulerAngles = Vector3.zero;
                            }
                        }

                        // As with the local player, the pelvis bone of the active rig returns to
                        // its stored default local pose.
                        if (otherPlayerVRData.playerVRoidVRIK != null && otherPlayerVRData.playerVRoidVRIK.enabled)
                        {
                            otherPlayerVRData.playerVRoidVRIK.references.pelvis.transform.localPosition = otherPlayerVRData.vroidDefaultPelvisLocalPos;
                            otherPlayerVRData.playerVRoidVRIK.references.pelvis.transform.localRotation = otherPlayerVRData.vroidDefaultPelvisLocalRot;
                        }
                        else
                        {
                            otherPlayerVRData.vrik.references.pelvis.transform.localPosition = otherPlayerVRData.defaultPelvisLocalPos;
                            otherPlayerVRData.vrik.references.pelvis.transform.localRotation = otherPlayerVRData.defaultPelvisLocalRot;
                        }

                        // The debug cube is made only once, as a flat 0.5 × 0.1 × 0.5 block at the
                        // origin of the first vehicle seen with debug on, and on the "HoldingItem"
                        // layer. Nothing here moves or removes it later.
                        if (_7DVRConfig.VRDebugOn())
                        {
                            if (debugVisibleVehicleBlock == null)
                            {
                                debugVisibleVehicleBlock = GameObject.CreatePrimitive(PrimitiveType.Cube);
                                debugVisibleVehicleBlock.layer = LayerMask.NameToLayer("HoldingItem");
                                debugVisibleVehicleBlock.transform.localScale = new Vector3(0.5f, 0.1f, 0.5f);
                                debugVisibleVehicleBlock.transform.parent = otherPlayer.AttachedToEntity.transform;
                                debugVisibleVehicleBlock.transform.localPosition = Vector3.zero;
                                debugVisibleVehicleBlock.transform.localEulerAngles = Vector3.zero;
                            }
                        }
                    }

                    // Stored per player, so each remote player has its own edge detection.
                    otherPlayerVRData.attachedToVehicleLastFrame = isOtherPlayerAttachedToVehicle(otherPlayer);
                }
            }
        }

        /// <summary>
        /// Reads the local player's seat offset and rotation from the vehicle properties keyed by
        /// attach slot, for example slot 0 gives "seat0", into static fields. HandleBadModVehicles
        /// runs after parsing so that its override wins.
        /// </summary>
        public static void GetVehicleSeatTransform()
        {
            int attachSlot = _playerCharacter.AttachedToEntity.FindAttachSlot(_playerCharacter);
            // Use the seats 'dynamicProperties' XAML thing to define positon and rotation. Feels a lil better than the classname stuff. My current defaults are generally fine. if a seat is wrong feel free to open an issue on github!
            {
                string seatName = "seat" + attachSlot;
                Vehicle vehicle = (_playerCharacter.AttachedToEntity as EntityVehicle).GetVehicle();
                DynamicProperties propertiesForClass = vehicle.GetPropertiesForClass(seatName);
                propertiesForClass.ParseVec("position", ref vehicleSeatPosition);
                propertiesForClass.ParseVec("rotation", ref vehicleSeatEulerAngles);

                HandleBadModVehicles(vehicle);
            }
        }

        /// <summary>
        /// Lowers the player object's parent by AMOUNT_TO_LOWER_OTHER_BUTT_IN_VEHICLE and puts the
        /// seat pose on the player object itself. The graphics, model, ragdoll and optional VRoid
        /// objects are zeroed so the seat offset is the only offset below the lowering level.
        /// </summary>
        public static void OtherPlayerSetDefaultInVehicleTransforms(OtherPlayerVRData otherPlayerVRData)
        {
            otherPlayerVRData.playerGameObject.transform.parent.localPosition = new Vector3(0, AMOUNT_TO_LOWER_OTHER_BUTT_IN_VEHICLE, 0);
            otherPlayerVRData.playerGameObject.transform.parent.localEulerAngles = Vector3.zero;

            // Seat position is set here
            otherPlayerVRData.playerGameObject.transform.localPosition = otherPlayerVRData.vehicleSeatPosition;
            otherPlayerVRData.playerGameObject.transform.localEulerAngles = otherPlayerVRData.vehicleSeatEulerAngles;

            otherPlayerVRData.playerGraphicsGO.transform.localPosition = Vector3.zero;
            otherPlayerVRData.playerGraphicsGO.transform.localEulerAngles = Vector3.zero;

            otherPlayerVRData.playerModelGO.transform.localPosition = Vector3.zero;
            otherPlayerVRData.playerModelGO.transform.localEulerAngles = Vector3.zero;
            otherPlayerVRData.playerRagdollGO.transform.localPosition = Vector3.zero;
            otherPlayerVRData.playerRagdollGO.transform.localEulerAngles = Vector3.zero;

            // The VRoid objects may be null for players without that avatar, so each is checked
            // before use.
            if (otherPlayerVRData.vroidAvatarGO != null)
            {
                otherPlayerVRData.vroidAvatarGO.transform.localPosition = Vector3.zero;
                otherPlayerVRData.vroidAvatarGO.transform.localEulerAngles = Vector3.zero;
            }

            if (otherPlayerVRData.vroidRootGO != null)
            {
                otherPlayerVRData.vroidRootGO.transform.localPosition = Vector3.zero;
                otherPlayerVRData.vroidRootGO.transform.localEulerAngles = Vector3.zero;
            }
        }

        /// <summary>
        /// Overrides the parsed seat data by vehicle name. For "vehiclehovercar02" the seat
        /// rotation is zeroed, and every other name keeps its parsed values. It must run after
        /// ParseVec, or the parse would overwrite it.
        /// </summary>
        public static void HandleBadModVehicles(Vehicle vehicle)
        {
            switch (vehicle.GetName())
            {
                case "vehiclehovercar02":
                    vehicleSeatEulerAngles = Vector3.zero;
                    return;
            }
        }

        /// <summary>
        /// True only for a held item whose display type is "rangedBow" and whose name does not
        /// contain "crossbow" in any case, since ToUpper makes the check case-insensitive. No held
        /// item gives false.
        /// </summary>
        public static bool heldItemIsBowNotCrossbow()
        {
            if (_heldItem != null)
            {
                return (_heldItem.DisplayType == "rangedBow" && !_heldItem.Name.ToUpper().Contains("CROSSBOW"));
            }

            return false;
        }

        /// <summary>
        /// Copies the real hands' and joints' local poses onto the fake objects, and only once all
        /// objects are located and a duplicate held item exists. The right hand and gun joint
        /// freeze at the saved non-aiming pose for a stabilized bow or for aiming any non-bow
        /// weapon. Otherwise they follow live and refresh that saved pose, so the frozen pose is
        /// always the last one before aiming began.
        /// </summary>
        private void UpdateFakeObjects()
        {
            if (allObjectsLocated)
            {
                if (duplicateHeldItemGO != null)
                {
                    // In the stabilized bow case only the right hand and gun joint are set; the
                    // left hand and prop joint keep their last values.
                    if (heldItemIsBowNotCrossbow() && moveObjectsHome_rangedObjectStabilized)
                    {
                        fakeRightHand.transform.localPosition = nonAimingPlayerHandLocalPosition;
                        fakeRightHand.transform.localRotation = nonAimingPlayerHandLocalRotation;
                        fakeGunJoint.transform.localPosition = nonAimingGunjointLocalPosition;
                        fakeGunJoint.transform.localRotation = nonAimingGunjointLocalRotation;
                    }
                    else
                    {
                        if (_playerCharacter.AimingGun == true && !heldItemIsBowNotCrossbow())
                        {
                            fakeRightHand.transform.localPosition = nonAimingPlayerHandLocalPosition;
                            fakeRightHand.transform.localRotation = nonAimingPlayerHandLocalRotation;
                            fakeGunJoint.transform.localPosition = nonAimingGunjointLocalPosition;
                            fakeGunJoint.transform.localRotation = nonAimingGunjointLocalRotation;
                        }
                        else
                        {
                            // If not aiming a gun then we track the local hand positions as usual
                            fakeRightHand.transform.localPosition = playerRightHand.transform.localPosition;
                            fakeRightHand.transform.localRotation = playerRightHand.transform.localRotation;
                            fakeGunJoint.transform.localPosition = playerGunJoint.transform.localPosition;
                            fakeGunJoint.transform.localRotation = playerGunJoint.transform.localRotation;

                            // Set the nonAiming arm positions to be the current ones so they will be ready for when we start aiming
                            nonAimingPlayerHandLocalPosition = playerRightHand.transform.localPosition;
                            nonAimingPlayerHandLocalRotation = playerRightHand.transform.localRotation;
                            nonAimingGunjointLocalPosition = playerGunJoint.transform.localPosition;
                            nonAimingGunjointLocalRotation = playerGunJoint.transform.localRotation;
                        }
                        fakeLeftHand.transform.localPosition = playerLeftHand.transform.localPosition;
                        fakeLeftHand.transform.localRotation = playerLeftHand.transform.localRotation;

                        // The prop joint gets fixed offsets. Position is added directly, and
                        // rotation adds the Euler angles before conversion back to a quaternion.
                        fakePropJoint.transform.localPosition = playerPropJoint.transform.localPosition + defaultFakePropJointPositionOffset;
                        fakePropJoint.transform.localRotation = Quaternion.Euler(playerPropJoint.transform.localEulerAngles + defaultFakePropJointRotationOffset);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the full-body IK component at most once. An existing playerVRIK returns early. If
        /// playerNormalVRIK exists, UndoVRoidThings runs and nothing is added. Otherwise the
        /// component is added and needs the character and located objects.
        /// </summary>
        private void maybeAddVRIK()
        {
            if (playerVRIK != null)
            {
                return;
            }
            else if (playerNormalVRIK != null)
            {
                UndoVRoidThings();
            }
            else if (_playerCharacter != null && allObjectsLocated)
            {
                // Without these the body mesh stops rendering when it goes offscreen, and without it dynamically updating the hands always seem to look in the players direction
                fullBodyRenderer_body.updateWhenOffscreen = true;
                fullBodyRenderer_hands.updateWhenOffscreen = true;
                // Always-animate culling keeps the animator updating even when the body is off
                // screen.
                fullBodyAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

                playerVRIK = fullBodyAnimator.gameObject.AddComponent<RootMotion.FinalIK.VRIK>();
                // We do this manually because for some reason PlayerModel_gguipeex71bjcky1jgbg1e has bad names for its bones. Cant just call VRIK.AutoDetectReferences() 
                ManuallySetDamnVRIKReferences(playerVRIK, fullBodyAnimator);

                // The head's original scale is stored right after the component is added, before
                // anything in this method changes it.
                fullBodyHeadGO_OriginalScale = fullBodyHeadGO.transform.localScale;

                if (playerVRIK == null)
                {
                    LogUtils.LogWarning("Could not add local player VRIK!");
                }
                else
                {
                    // Change all that VR positional movement on the Z axis to be a rotation on the Y axis
                    if (VR_DEBUG_VRIK_HEAD_CALIBRATION_MODE)
                        defaultCharacterCenterToHeadHeight = _playerEyeCamera.transform.position.y - _playerCharacter.transform.position.y;
                    else
                        defaultCharacterCenterToHeadHeight = fullBodyHeadGO.transform.position.y - _playerCharacter.transform.position.y;

                    playerVRIK.solver.locomotion.mode = RootMotion.FinalIK.IKSolverVR.Locomotion.Mode.ExternalRotation;
                    // The component is left disabled here after configuration.
                    playerVRIK.enabled = false;
                }
            }
        }

        /// <summary>
        /// Fills the IK bone references by searching the animator's hierarchy for fixed bone names,
        /// creating the references object if it is missing. The root is the animator's own
        /// transform, and the chest maps to "Spine3". Each lookup is independent and uses ?. so
        /// that a missing bone leaves only that reference null.
        /// </summary>
        public static void ManuallySetDamnVRIKReferences(RootMotion.FinalIK.VRIK vrik, Animator animator)
        {
            if (vrik.references == null)
                vrik.references = new RootMotion.FinalIK.VRIK.References();

            vrik.references.root = animator.transform;
            vrik.references.pelvis = animator.gameObject.getChildGameObject("Hips", true, false)?.transform;
            vrik.references.spine = animator.gameObject.getChildGameObject("Spine", true, false)?.transform;
            vrik.references.chest = animator.gameObject.getChildGameObject("Spine3", true, false)?.transform;
            vrik.references.neck = animator.gameObject.getChildGameObject("Neck", true, false)?.transform;
            vrik.references.head = animator.gameObject.getChildGameObject("Head", true, false)?.transform;
            vrik.references.leftShoulder = animator.gameObject.getChildGameObject("LeftShoulder", true, false)?.transform;
            vrik.references.leftUpperArm = animator.gameObject.getChildGameObject("LeftArm", true, false)?.transform;
            vrik.references.leftForearm = animator.gameObject.getChildGameObject("LeftForeArm", true, false)?.transform;
            vrik.references.leftHand = animator.gameObject.getChildGameObject("LeftHand", true, false)?.transform;
            vrik.references.rightShoulder = animator.gameObject.getChildGameObject("RightShoulder", true, false)?.transform;
            vrik.references.rightUpperArm = animator.gameObject.getChildGameObject("RightArm", true, false)?.transform;
            vrik.references.rightForearm = animator.gameObject.getChildGameObject("RightForeArm", true, false)?.transform;
            vrik.references.rightHand = animator.gameObject.getChildGameObject("RightHand", true, false)?.transform;
            vrik.references.leftThigh = animator.gameObject.getChildGameObject("LeftUpLeg", true, false)?.transform;
            vrik.references.leftCalf = animator.gameObject.getChildGameObject("LeftLeg", true, false)?.transform;
            vrik.references.leftFoot = animator.gameObject.getChildGameObject("LeftFoot", true, false)?.transform;
            vrik.references.leftToes = animator.gameObject.getChildGameObject("LeftToeBase", true, false)?.transform;
            vrik.references.rightThigh = animator.gameObject.getChildGameObject("RightUpLeg", true, false)?.transform;
            vrik.references.rightCalf = animator.gameObject.getChildGameObject("RightLeg", true, false)?.transform;
            vrik.references.rightFoot = animator.gameObject.getChildGameObject("RightFoot", true, false)?.transform;
            vrik.references.rightToes = animator.gameObject.getChildGameObject("RightToeBase", true, false)?.transform;
        }
    }
}
