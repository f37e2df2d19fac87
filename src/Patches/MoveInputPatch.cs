/*
 * Feeds SteamVR controller data into the game's movement and aiming for the VR player. Thumbstick
 * input drives walking and vehicle driving, and also runs the run toggle by simulating presses of
 * the bound Run button. Unless the move mode is Headset, walking input is rotated to a chosen
 * controller's heading. Look rays and throw directions come from the preferred hand's laser
 * pointer, unless a one-use melee or repair collision ray has been flagged. Repair and melee
 * patches pass one-shot flags through VRHeldItem that are cleared once consumed, and two patches
 * copy the game's ladder state into VRPlayer.
 */
using HarmonyLib;
using Valve.VR;
using Valve.VR.Extras;
using UnityEngine;
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;

namespace _fenneTo.Patches
{
    [HarmonyPatch(typeof(EntityPlayerLocal))]
    [HarmonyPatch("MoveByInput")]
    class MoveInputPatch
    {
        /// <summary>
        /// Runs before the original MoveByInput and writes forward, strafe and running values into
        /// the local player's movementInput.
        /// </summary>
        static void Prefix(bool ___isLadderAttached)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            SteamVR_Action_Vector2 moveAction = SteamVR_Actions.main_moveAction;

            if (VRPlayer.preferredHand == VRPlayer.LEFT_HAND)
            {
                // In Mirror All mode, a left-handed player's stick is read from the southpaw
                // action set instead of the main one.
                if (_7DVRConfig.LeftHandedControlMode() == "Mirror All")
                {
                    moveAction = SteamVR_Actions.southpawMain_moveAction;
                }
            }

            Vector2 moveInput = moveAction.GetAxis(SteamVR_Input_Sources.Any);


            // One-shot stop: the stick is zeroed for this call only and the flag clears itself, so
            // whoever sets it halts movement once.
            if (VRPlayer.stopCharacterMovement)
            {
                moveInput = Vector2.zero;
                VRPlayer.stopCharacterMovement = false;
            }

            // With the option on, stick input is ignored whenever the cursor is visible.
            if (_7DVRConfig.PreventMenuMovement() && Cursor.visible)
            {
                moveInput = Vector2.zero;
            }

            if (VRPlayer._playerCharacter != null)
            {

                string moveMode = _7DVRConfig.MoveByMode();

                // In Headset mode the stick is used unrotated. Otherwise it is turned by the angle
                // between the character's facing and the selected controller.
                if (moveMode != "Headset")
                {
                    Vector3 playerLookForwardNoPitch = VRPlayer._playerCharacter.gameObject.transform.forward;
                    // Any mode other than LeftHand, RightHand included, uses the right controller.
                    Vector3 controllerForwardNoPitch = moveMode == "LeftHand" ? VRPlayer._leftHand.transform.forward : VRPlayer._rightHand.transform.forward;

                    float angleRotationValue = 0f;
                    if (!___isLadderAttached)
                    {
                        angleRotationValue = MiscUtils.getSignedAngleBetweenVectorsOnPlane(playerLookForwardNoPitch, controllerForwardNoPitch, Vector3.up);
                    }
                    else
                    {
                        // On a ladder the angle is measured around world forward instead. The
                        // reference is straight up when the controller's forward has y >= 0, and
                        // straight down otherwise.
                        if (controllerForwardNoPitch.y >= 0f)
                        {
                            angleRotationValue = MiscUtils.getSignedAngleBetweenVectorsOnPlane(Vector3.up, controllerForwardNoPitch, Vector3.forward);
                        }
                        else
                        {
                            angleRotationValue = MiscUtils.getSignedAngleBetweenVectorsOnPlane(Vector3.down, controllerForwardNoPitch, Vector3.forward);
                        }
                    }

                    // The measured angle is applied with its sign flipped. A zero angle, with the
                    // controller aligned to the reference, leaves the stick unchanged.
                    moveInput = MiscUtils.RotateVector2(moveInput, angleRotationValue * -1f);
                }

                if (VRPlayer.VR_DEBUG_DRIFTTEST) Debug.Log("moveInput.x: " + moveInput.x.ToString() + "     moveInput.y" + moveInput.y.ToString());

                // The stick's y goes to forward and its x to strafe. For example, a push of (0.3,
                // -1) gives moveForward -1 and moveStrafe 0.3.
                VRPlayer._playerCharacter.movementInput.moveForward = moveInput.y;
                VRPlayer._playerCharacter.movementInput.moveStrafe = moveInput.x;

                // Any non-zero stick value, however small, counts as moving.
                VRPlayer.playerIsMovingByInput = moveInput != Vector2.zero;

                // Running is managed here only in the two toggle modes. In other modes the running
                // value is left as the game set it.
                if (_7DVRConfig.ToggleRun() == "Always Run" || _7DVRConfig.ToggleRun() == "Run Until Stop")
                {
                    /// New run logic
                    /// Vanilla 7dtd has logic for player run state (held or toggled) This will control the game's internal run animations.
                    if (VRPlayer.inputRunToggled && moveInput != Vector2.zero)
                    {
                        // Running is set on every call while the toggle is on and the stick is
                        // off-centre. The simulated Run press is sent once and remembered, so it
                        // is released exactly once later.
                        VRPlayer._playerCharacter.movementInput.running = true;
                        //Simulate run input if not already simulating (in case player was holding one of the buttons bound to Run)
                        if (!Cursor.visible)
                        {
                            if (!VRPlayer.runButtonPressedBySimulation)
                            {
                                BoundInputSimulator.simulateInput(BoundInputSimulator.ACTIONNAME.RUN, BoundInputSimulator.ACTIONTYPE.BUTTONDOWN);
                                VRPlayer.runButtonPressedBySimulation = true;
                            }
                        }
                    }
                    else
                    {
                        // Stick centred or toggle off: running is cleared and any simulated Run
                        // press is released, so the bound key is not left held down.
                        VRPlayer._playerCharacter.movementInput.running = false;
                        //Stop simulating run input (this only happens if input was toggled off, or if the player was moving and let go of the stick)
                        if (VRPlayer.runButtonPressedBySimulation)
                        {
                            BoundInputSimulator.simulateInput(BoundInputSimulator.ACTIONNAME.RUN, BoundInputSimulator.ACTIONTYPE.BUTTONUP);
                            VRPlayer.runButtonPressedBySimulation = false;
                        }
                    }
                }

                // In Run Until Stop mode, releasing the stick also clears the toggle, so the
                // player must toggle again to run. The release check repeats the earlier branch,
                // so the key is never released twice.
                if (_7DVRConfig.ToggleRun() == "Run Until Stop" && VRPlayer.inputRunToggled && moveInput == Vector2.zero)
                {
                    VRPlayer.inputRunToggled = false;
                    VRPlayer._playerCharacter.movementInput.running = false;
                    if (VRPlayer.runButtonPressedBySimulation)
                    {
                        BoundInputSimulator.simulateInput(BoundInputSimulator.ACTIONNAME.RUN, BoundInputSimulator.ACTIONTYPE.BUTTONUP);
                        VRPlayer.runButtonPressedBySimulation = false;
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(EntityVehicle))]
    [HarmonyPatch("MoveByAttachedEntity")]
    class VehicleInputPatch
    {
        /// <summary>
        /// Runs after the game's vehicle movement and overwrites its movementInput with the VR
        /// stick.
        /// </summary>
        static void Postfix(ref MovementInput ___movementInput, ref bool ___isTurnTowardsLook)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            SteamVR_Action_Vector2 moveAction = SteamVR_Actions.main_moveAction;

            if (VRPlayer.preferredHand == VRPlayer.LEFT_HAND)
            {
                if (_7DVRConfig.LeftHandedControlMode() == "Mirror All")
                {
                    moveAction = SteamVR_Actions.southpawMain_moveAction;
                }
            }

            Vector2 moveInput = moveAction.GetAxis(SteamVR_Input_Sources.Any);

            // Same one-shot stop as for walking, using its own flag.
            if (VRPlayer.stopVehicleMovement)
            {
                moveInput = Vector2.zero;
                VRPlayer.stopVehicleMovement = false;
            }

            if (_7DVRConfig.PreventMenuMovement() && Cursor.visible)
            {
                moveInput = Vector2.zero;
            }

            // Only the horizontal axis is scaled. For example, a full push of x = 1 with a turn
            // speed of 0.5 becomes 0.5, while y stays as read.
            moveInput.x *= _7DVRConfig.VehicleTurnSpeed();


            if (VRPlayer._playerCharacter != null)
            {
                // Stick values are written only while the local player is attached to a vehicle.
                // Running is forced on when toggled, but is never cleared here.
                if (VRPlayer.isAttachedToVehicle())
                {
                    ___movementInput.moveForward = moveInput.y;
                    ___movementInput.moveStrafe = moveInput.x;
                    if (VRPlayer.inputRunToggled)
                    {
                        ___movementInput.running = true;
                    }
                }

                //Don't use head aiming, Allows left thumbstick to aim vehicle
                ___isTurnTowardsLook = false;

                // Set on every call once a player character exists, attached or not.
                ___movementInput.lastInputController = true;
            }
        }
    }

    /// <summary>
    /// Patches logic for determining player look direction. This controls block targeting, spawned projectile direction (rockets/grenades), gun raycasts, tree/rock hit targeting.
    /// Updates the out Ray based on active modes (physical melee attack, physical repair, or the preferred hand's laser pointer).
    /// </summary>
    [HarmonyPatch(typeof(EntityPlayerLocal))]
    [HarmonyPatch("GetLookRay")]
    class GetLookRayPatch
    {
        /// <summary>
        /// Each collision-ray branch clears both its use and set flags even when no ray was stored,
        /// so a flag lasts one call and later calls fall back to the pointer.
        /// </summary>
        static void Postfix(ref Ray __result)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            if (_7DVRConfig.PhysicalMeleeEnabled() && VRHeldItem.useMeleeCollisionRayThisFrame)
            {
                // If the ray was flagged but never stored, the game's own ray is kept for this
                // call.
                if (VRHeldItem.meleeCollisionRaySet)
                {
                    __result = VRHeldItem.meleeCollisionLookRay;
                }
                VRHeldItem.useMeleeCollisionRayThisFrame = false;
                VRHeldItem.meleeCollisionRaySet = false;
            }
            else if (_7DVRConfig.PhysicalMeleeEnabled() && VRHeldItem.useRepairCollisionRayThisFrame)
            {
                if (VRHeldItem.repairCollisionRaySet)
                {
                    __result = VRHeldItem.repairCollisionLookRay;
                }
                VRHeldItem.useRepairCollisionRayThisFrame = false;
                VRHeldItem.repairCollisionRaySet = false;
            }
            else
            {
                // If the player or either pointer is missing, the original ray is returned
                // unchanged.
                if (VRPlayer._playerCharacter != null && VRPlayer.rightPointer != null && VRPlayer.leftPointer != null)
                {
                    //default will be:
                    SteamVR_LaserPointer pointer =
                        VRPlayer.preferredHand == VRPlayer.RIGHT_HAND ?
                        VRPlayer.rightPointer.steamLaserPointer :
                        VRPlayer.leftPointer.steamLaserPointer;
                    // The origin is passed through moveToGlobalCoordinates, while the direction is
                    // the pointer's forward as is.
                    __result = new Ray(MiscUtils.moveToGlobalCoordinates(pointer.holder.transform.position), pointer.holder.transform.forward);
                }
            }
        }
    }

    [HarmonyPatch(typeof(ItemActionDynamicMelee))]
    [HarmonyPatch("Raycast")]
    class ItemActionDynamicMelee_RayCast_Patch
    {
        /// <summary>
        /// Records that the prefix changed layers, so the postfix restores them only in that case
        /// and does nothing otherwise.
        /// </summary>
        static bool layersChanged = false;

        static void Prefix()
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            // Held-item and UI shard layers are switched for the raycast and restored in Postfix.
            // The two must stay paired, or the objects remain on the altered layers.
            VRHeldItem.SetLayersForPhysicalMeleeHit();
            VRGUI.SetIgnoreRaycastLayerAllShards();
            layersChanged = true;

            // Flags the stored melee collision ray for GetLookRayPatch, which uses it once and
            // clears both flags.
            if (_7DVRConfig.PhysicalMeleeEnabled())
            {
                if (VRHeldItem.meleeCollisionRaySet)
                {
                    VRHeldItem.useMeleeCollisionRayThisFrame = true;
                }
            }
        }

        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            if (layersChanged)
            {
                VRHeldItem.SetNormalLayersAfterPhysicalMeleeHit();
                VRGUI.SetNormalLayerAllShards();
                layersChanged = false;
            }
        }
    }

    [HarmonyPatch(typeof(ItemActionDynamicMelee))]
    [HarmonyPatch("SetAttackFinished")]
    class ItemActionDynamicMelee_SetAttackFinished_Patch
    {
        static void Postfix(ItemActionData _actionData)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            // Item data is reset only when a physical swing is in progress and its animation
            // actually entered the melee state, as flagged by the OnStateEnter patch.
            if (_7DVRConfig.PhysicalMeleeEnabled() && VRHeldItem.physicalAttackInProgress && VRHeldItem.physicalAttackAnimationStarted)
            {
                VRHeldItem.ResetItemData(_actionData.invData.item);

            }
        }
    }


    [HarmonyPatch(typeof(ItemActionRepair))]
    [HarmonyPatch("ExecuteAction")]
    class ItemActionRepair_ExecuteAction_Patch
    {
        static void Postfix(bool ___bUpgradeCountChanged)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            // When the game reports an upgrade count change, the repair is marked in progress and
            // queued to stop after the next holding update.
            if (___bUpgradeCountChanged)
            {
                VRHeldItem.repairBlockUpgradeInProgress = true;
                VRHeldItem.stopRepairUseAfterNextHoldingUpdate = true;
            }
        }
    }


    [HarmonyPatch(typeof(ItemActionRepair))]
    [HarmonyPatch("OnHoldingUpdate")]
    class ItemActionRepair_OnHoldingUpdate_Patch
    {
        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            // Consumes the flag set in ExecuteAction. StopRepair(true) runs if the physical
            // primary was used and StopRepair(false) if the secondary was, both if both. Then both
            // flags are cleared.
            if (VRHeldItem.stopRepairUseAfterNextHoldingUpdate)
            {
                if (VRHeldItem.executedPhysicalPrimary)
                {
                    VRHeldItem.StopRepair(true);
                }
                if (VRHeldItem.executedPhysicalSecondary)
                {
                    VRHeldItem.StopRepair(false);
                }
                VRHeldItem.stopRepairUseAfterNextHoldingUpdate = false;
                VRHeldItem.repairBlockUpgradeInProgress = false;
            }
        }
    }

    [HarmonyPatch(typeof(EntityPlayerLocal))]
    [HarmonyPatch("GetLookVector")]
    [HarmonyPatch(new System.Type[] { })]
    class GetPlayerLookVectorPatch
    {
        // Only the parameterless overload is patched. Off a ladder, the game's vector is left
        // unchanged.
        static void Postfix(ref Vector3 __result, bool ___isLadderAttached, bool ___isSwimming)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            //Fix look vector while climbing
            if (___isLadderAttached)
            {
                string moveMode = _7DVRConfig.MoveByMode();
                Vector3 controllerForward = Vector3.zero;

                // The device is picked by move mode. An unrecognised mode leaves the vector zero,
                // and y = 0 then counts as up.
                if (moveMode == "Headset") controllerForward = VRPlayer._vrCam.transform.forward;
                if (moveMode == "LeftHand") controllerForward = VRPlayer._leftHand.transform.forward;
                if (moveMode == "RightHand") controllerForward = VRPlayer._rightHand.transform.forward;

                // On a ladder the look vector snaps to straight up or straight down, depending on
                // the sign of the chosen device's forward y.
                if (controllerForward.y >= 0f)
                {
                    __result = Vector3.up;
                }
                else
                {
                    __result = Vector3.down;
                }
            }
        }
    }

    [HarmonyPatch(typeof(ThrownWeaponMoveScript))]
    [HarmonyPatch("Fire")]
    class ThrownWeaponMoveScript_Fire_Patch
    {
        /// <summary>
        /// Rewrites the throw direction before the original Fire runs. Without a player or both
        /// pointers, the game's direction stands.
        /// </summary>
        static void Prefix(ref Vector3 _flyDirection)
        {
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            if (VRPlayer._playerCharacter != null && VRPlayer.rightPointer != null && VRPlayer.leftPointer != null)
            {
                //default will be:
                SteamVR_LaserPointer pointer =
                    VRPlayer.preferredHand == VRPlayer.RIGHT_HAND ?
                    VRPlayer.rightPointer.steamLaserPointer :
                    VRPlayer.leftPointer.steamLaserPointer;

                _flyDirection = pointer.holder.transform.forward;
            }
        }
    }

    [HarmonyPatch(typeof(EntityPlayerLocal))]
    [HarmonyPatch("MoveEntityHeaded")]
    class EntityPlayerLocal_MoveEntityHeaded_Patch
    {
        /// <summary>
        /// Copies the game's private ladder flag into VRPlayer after each headed move. Unlike the
        /// other patches, this one has no VRPlayer check, so it also runs outside VR.
        /// </summary>
        static void Postfix(bool ___isLadderAttached)
        {
            VRPlayer.isLadderAttached = ___isLadderAttached;
        }
    }

    [HarmonyPatch(typeof(EntityPlayerLocal))]
    [HarmonyPatch("MakeAttached")]
    class EntityPlayerLocal_MakeAttached_Patch
    {
        static void Postfix(bool ___isLadderAttached)
        {
            // Same copy after attaching, so VRPlayer's flag updates without waiting for the next
            // move.
            VRPlayer.isLadderAttached = ___isLadderAttached;
        }
    }
}
