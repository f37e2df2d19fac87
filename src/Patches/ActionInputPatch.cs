/*
 * Turns SteamVR controller actions into the keyboard, mouse and game-action input that the
 * player's movement update reads. It does this with a Harmony prefix and postfix wrapped around
 * PlayerMoveController.Update. Each frame the prefix picks the default or left-handed action
 * bindings and first sends any input deferred by one or two frames. It then checks each action's
 * down and up edges in a fixed order and forwards them through simulateInput or the raw simulator
 * sim. Static fields carry state across frames: deferred actions, shift and click flags, keys held
 * for the lockpicking minigame, and whether a trigger press was turned into a melee secondary. The
 * postfix runs after Update and performs inventory actions queued by physical repair in
 * VRHeldItem.
 */
using HarmonyLib;
using UnityEngine;
using Valve.VR;
using _fenneTo.Utilities;
using static InControl.BindingSourceType;
using static _fenneTo.VRCore.VRPlayer;
using _fenneTo.VRCore;
using UnityEngine.SpatialTracking;
using WindowsInput.Native;
using static _fenneTo.Utilities.BoundInputSimulator;
using static _fenneTo.Utilities._7DVRConfig;
using VRPlayer = _fenneTo.VRCore.VRPlayer;

namespace _fenneTo.Patches
{
    /// <summary>
    /// Harmony runs Prefix before and Postfix after each call of PlayerMoveController.Update.
    /// Prefix returns void, so the game's own Update still runs every frame, after the simulated
    /// input for that frame has been sent.
    /// </summary>
    [HarmonyPatch(typeof(PlayerMoveController))]
    [HarmonyPatch("Update")]
    class ActionInputPatch
    {

        static Vector2 lastMoveVector = Vector2.zero;
        /// <summary>
        /// Written on each trigger press that passes the GUI and held-item checks in Prefix.
        /// Time.time is scaled game time, unlike the unscaled real time used to time the
        /// recalibrate hold.
        /// </summary>
        static float timePrimaryActionPressed = 0;
        static Vector3 laserForwardPrimaryActionPressed = Vector3.zero;

        static readonly float MAX_PRIMARY_CLICK_DURATION = 0.15f;
        static readonly float MAX_PRIMARY_CLICK_ROTATION = 0.5f;

        /// <summary>
        /// One-slot queues. A second schedule before the slot is used overwrites the stored name
        /// and type, so only the latest scheduled action survives.
        /// </summary>
        static bool nextFrameActionEnabled = false;
        static bool twoFramesActionEnabled = false;
        /// <summary>
        /// Real time at which the recalibrate button went down; 0 means no hold is in progress.
        /// </summary>
        static float recalibratePressedTime = 0;
        /// <summary>
        /// Deferred shift and click flags. The next Prefix uses each one and clears it. The
        /// "InTwoFrames" flag is first moved to its "NextFrame" partner, which adds one frame.
        /// </summary>
        static bool pressShiftNextFrame = false;
        static bool releaseShiftNextFrame = false;
        static bool releaseShiftInTwoFrames = false;
        static bool leftClickNextFrame = false;
        /// <summary>
        /// Set when a trigger press was sent as SECONDARY for a melee swing, so that the trigger's
        /// release also sends SECONDARY up.
        /// </summary>
        static bool meleeSecondaryActivated = false;
        /// <summary>
        /// Set when the grip sent SECONDARY down while the cursor was visible. If the cursor hides
        /// before the grip is released, Prefix sends the SECONDARY up itself.
        /// </summary>
        static bool secondaryActivatedWhileMenuOpen = false;
        /// <summary>
        /// Record which minigame keys this patch is holding down. A key-up is then sent only for a
        /// key this code pressed, even if the minigame ended in between.
        /// </summary>
        static bool sCoreLockpickingMinigameLockpickLeftPressed = false;
        static bool sCoreLockpickingMinigameLockpickRightPressed = false;
        static bool sCoreLockpickingMinigameUnlockPressed = false;
        static bool sCoreLockpickingMinigameLightPressurePressed = false;

        /// <summary>
        /// Move axis, read again each frame from the default or mirrored move action.
        /// </summary>
        private static Vector2 moveVector;
        private static ACTIONNAME nextFrameActionName;
        private static ACTIONTYPE nextFrameActionType;
        private static ACTIONNAME twoFramesActionName;
        private static ACTIONTYPE twoFramesActionType;

        /// <summary>
        /// Stores an action for the start of the next Prefix, where simulateInput sends it once and
        /// the slot is cleared.
        /// </summary>
        static void scheduleNextFrameAction(ACTIONNAME actionName, ACTIONTYPE actionType)
        {
            nextFrameActionName = actionName;
            nextFrameActionType = actionType;
            nextFrameActionEnabled = true;
        }

        /// <summary>
        /// Adds a two-frame delay. The next Prefix hands the action to scheduleNextFrameAction, and
        /// the Prefix after that sends it. For example, a hotkey scheduled in frame 10 is moved in
        /// frame 11 and sent in frame 12.
        /// </summary>
        static void scheduleActionInTwoFrames(ACTIONNAME actionName, ACTIONTYPE actionType)
        {
            twoFramesActionName = actionName;
            twoFramesActionType = actionType;
            twoFramesActionEnabled = true;
        }

        /// <summary>
        /// Left-clicks without shift. If the menu's previous-slot hold has shift down, the key is
        /// released first. shiftHeldByMenuPreviousSlotAction stays set, so the later previous-slot
        /// release still sends its own key-up.
        /// </summary>
        private static void doNonShiftLeftClick()
        {
            if (VRPlayer.shiftHeldByMenuPreviousSlotAction)
            {
                sim.Keyboard.KeyUp(VirtualKeyCode.LSHIFT);
            }

            sim.Mouse.LeftButtonClick();
        }

        /// <summary>
        /// Only raises a flag. The shift press happens at the start of the next Prefix, before any
        /// pending left click for that same frame.
        /// </summary>
        private static void scheduleShiftNextFrame()
        {
            pressShiftNextFrame = true;
        }

        /// <summary>
        /// The click is made at the start of the next Prefix. When this is called from the jump
        /// handler while previous slot holds shift in a menu, the click arrives with shift still
        /// down and acts as a shift-click.
        /// </summary>
        private static void scheduleLeftClickNextFrame()
        {
            leftClickNextFrame = true;
        }

        static void Prefix()
        {
            // When VR is off, the prefix does nothing and the game's Update sees only real input.
            if (!_7DVRConfig.VRPlayer()) return;

            // default source inputs
            SteamVR_Action_Vector2 moveAction = SteamVR_Actions.main_moveAction;
            moveVector = moveAction[SteamVR_Input_Sources.Any].axis;

            SteamVR_Action_Boolean primaryAction = SteamVR_Actions.main_primaryAction;
            SteamVR_Action_Boolean secondaryAction = SteamVR_Actions.main_secondaryAction;
            SteamVR_Action_Boolean runAction = SteamVR_Actions.main_runAction;
            SteamVR_Action_Boolean jumpAction = SteamVR_Actions.main_jumpAction;
            SteamVR_Action_Boolean crouchAction = SteamVR_Actions.main_crouchAction;
            SteamVR_Action_Boolean reloadAction = SteamVR_Actions.main_reloadAction;
            SteamVR_Action_Boolean interactAction = SteamVR_Actions.main_interactAction;
            SteamVR_Action_Boolean menuAction = SteamVR_Actions.main_menuAction;
            SteamVR_Action_Boolean inventoryAction = SteamVR_Actions.main_inventoryAction;
            SteamVR_Action_Boolean mapAction = SteamVR_Actions.main_mapAction;
            SteamVR_Action_Boolean previousSlotAction = SteamVR_Actions.main_previousSlotAction;
            SteamVR_Action_Boolean nextSlotAction = SteamVR_Actions.main_nextSlotAction;
            SteamVR_Action_Boolean snapTurnLeftAction = SteamVR_Actions.main_snapTurnLeftAction;
            SteamVR_Action_Boolean snapTurnRightAction = SteamVR_Actions.main_snapTurnRightAction;
            SteamVR_Action_Boolean flashlightAction = SteamVR_Actions.main_flashlightAction;
            SteamVR_Action_Boolean honkHornAction = SteamVR_Actions.main_honkHornAction;
            SteamVR_Action_Boolean recalibrateAction = SteamVR_Actions.main_RecalibrateAction;
            SteamVR_Action_Vector2 smoothTurnAction = SteamVR_Actions.main_SmoothTurnAction;
            SteamVR_Action_Boolean pushToTalkAction = SteamVR_Actions.main_pushToTalkAction;
            SteamVR_Action_Boolean toggleVirtualKeyboardAction = SteamVR_Actions.main_toggleKeyboardAction;

            SteamVR_Action_Boolean hotkey1Action = SteamVR_Actions.main_hotkey1Action_A;
            SteamVR_Action_Boolean hotkey2Action = SteamVR_Actions.main_hotkey2Action_S;
            SteamVR_Action_Boolean hotkey3Action = SteamVR_Actions.main_hotkey3Action_W;
            SteamVR_Action_Boolean hotkey4Action = SteamVR_Actions.main_hotkey4Action_D;

            // For a left-handed player the southpaw action set is activated every frame, at
            // priority 0 and without disabling other sets, so the default actions keep reporting
            // too. Which variables get swapped depends on the configured mode. Any other mode
            // string leaves every default action in place.
            if (preferredHand == LEFT_HAND)
            {
                SteamVR_Actions.SouthpawMain.Activate(SteamVR_Input_Sources.Any, 0, false);

                if (_7DVRConfig.LeftHandedControlMode() == "Mirror All")
                {
                    moveAction = SteamVR_Actions.southpawMain_moveAction;
                    // Read again because moveVector was first taken from the default move action
                    // above.
                    moveVector = moveAction[SteamVR_Input_Sources.Any].axis;

                    runAction = SteamVR_Actions.southpawMain_runAction;
                    crouchAction = SteamVR_Actions.southpawMain_crouchAction;
                    reloadAction = SteamVR_Actions.southpawMain_reloadAction;
                    mapAction = SteamVR_Actions.southpawMain_mapAction;
                    snapTurnLeftAction = SteamVR_Actions.southpawMain_snapTurnLeftAction;
                    snapTurnRightAction = SteamVR_Actions.southpawMain_snapTurnRightAction;
                    flashlightAction = SteamVR_Actions.southpawMain_flashlightAction;
                    honkHornAction = SteamVR_Actions.southpawMain_honkHornAction;

                    //southpawSmoothTurn
                    smoothTurnAction = SteamVR_Actions.southpawMain_SmoothTurnAction;

                    //southpawRecalibrateAction
                    recalibrateAction = SteamVR_Actions.southpawMain_RecalibrateAction;

                    jumpAction = SteamVR_Actions.southpawMain_jumpAction;
                    interactAction = SteamVR_Actions.southpawMain_interactAction;
                    menuAction = SteamVR_Actions.southpawMain_menuAction;
                    inventoryAction = SteamVR_Actions.southpawMain_inventoryAction;

                    pushToTalkAction = SteamVR_Actions.southpawMain_pushToTalkAction;
                    toggleVirtualKeyboardAction = SteamVR_Actions.southpawMain_toggleKeyboardAction;

                    hotkey1Action = SteamVR_Actions.southpawMain_hotkey1Action_A;
                    hotkey2Action = SteamVR_Actions.southpawMain_hotkey2Action_S;
                    hotkey3Action = SteamVR_Actions.southpawMain_hotkey3Action_W;
                    hotkey4Action = SteamVR_Actions.southpawMain_hotkey4Action_D;
                }

                // Covers both mirror modes: triggers, grips, slot buttons and hotkeys. Under
                // "Mirror All" the flashlight, horn and hotkey actions are assigned a second time
                // with the same southpaw values.
                if (_7DVRConfig.LeftHandedControlMode() == "Mirror All" || _7DVRConfig.LeftHandedControlMode() == "Mirror Grips/Triggers Only")
                {
                    primaryAction = SteamVR_Actions.southpawMain_primaryAction;
                    secondaryAction = SteamVR_Actions.southpawMain_secondaryAction;
                    previousSlotAction = SteamVR_Actions.southpawMain_previousSlotAction;
                    nextSlotAction = SteamVR_Actions.southpawMain_nextSlotAction;
                    flashlightAction = SteamVR_Actions.southpawMain_flashlightAction;
                    honkHornAction = SteamVR_Actions.southpawMain_honkHornAction;

                    hotkey1Action = SteamVR_Actions.southpawMain_hotkey1Action_A;
                    hotkey2Action = SteamVR_Actions.southpawMain_hotkey2Action_S;
                    hotkey3Action = SteamVR_Actions.southpawMain_hotkey3Action_W;
                    hotkey4Action = SteamVR_Actions.southpawMain_hotkey4Action_D;
                }
            }

            // Deferred work runs before this frame's buttons are read. The next-frame slot is sent
            // before the two-frame slot is moved into it. This order keeps a two-frame action from
            // firing after only one frame.
            if (nextFrameActionEnabled)
            {
                simulateInput(nextFrameActionName, nextFrameActionType);
                nextFrameActionEnabled = false;
            }

            if (twoFramesActionEnabled)
            {
                scheduleNextFrameAction(twoFramesActionName, twoFramesActionType);
                twoFramesActionEnabled = false;
            }

            // Shift down is sent before the pending click, so a click queued for the same frame as
            // a shift press lands as a shift-click.
            if (pressShiftNextFrame)
            {
                sim.Keyboard.KeyDown(VirtualKeyCode.LSHIFT);
                pressShiftNextFrame = false;
            }

            if (leftClickNextFrame)
            {
                sim.Mouse.LeftButtonClick();
                leftClickNextFrame = false;
            }

            // Checked before the two-frame flag is moved down, so a release requested two frames
            // ahead does not also fire in this Prefix.
            if (releaseShiftNextFrame)
            {
                sim.Keyboard.KeyUp(VirtualKeyCode.LSHIFT);
                releaseShiftNextFrame = false;
            }

            if (releaseShiftInTwoFrames)
            {
                releaseShiftNextFrame = true;
                releaseShiftInTwoFrames = false;
            }

            // Ack, if the game starts hiding the cursor, we should unconditionally remove shift if it 
            // was pressed by the action menu
            if (VRPlayer.shiftHeldByMenuPreviousSlotAction && !Cursor.visible)
            {
                sim.Keyboard.KeyUp(VirtualKeyCode.LSHIFT);
                VRPlayer.shiftHeldByMenuPreviousSlotAction = false;
            }

            // A SECONDARY pressed in a menu is released as soon as the cursor hides, without
            // waiting for the grip's release.
            if (secondaryActivatedWhileMenuOpen && !Cursor.visible)
            {
                simulateInput(ACTIONNAME.SECONDARY, ACTIONTYPE.BUTTONUP);
                secondaryActivatedWhileMenuOpen = false;
            }

            // The hold is timed in unscaled real time. Example: pressed at 100.0 s, the check at
            // 102.1 s sees 2.1 > 2, marks calibration dirty and resets the time to 0, so one hold
            // triggers at most once. Releasing earlier sets the time back to 0, and nothing
            // happens.
            if (recalibratePressedTime != 0)
            {
                if (Time.realtimeSinceStartup - recalibratePressedTime > 2)
                {
                    vrikCalibrationDirty = true;
                    recalibratePressedTime = 0;
                }
            }

            if (primaryAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // In the minigame the trigger also holds space. The unlock flag records this, and
                // both the trigger and jump releases clear it, so whichever is released first lets
                // go of space.
                if (sCoreLockpickingMinigameActive)
                {
                    sim.Keyboard.KeyDown(VirtualKeyCode.SPACE);
                    sCoreLockpickingMinigameUnlockPressed = true;
                }

                if (!_guiWindowManager.IsInputActive() && IsOkayToUseHeldItem())
                {
                    // When the first action of the held item is ItemActionDynamicMelee and melee
                    // power is armed by a held grip, the trigger sends SECONDARY instead of
                    // PRIMARY and remembers that it did. Both branches skip the press while the
                    // weapon-swap attack delay is active.
                    if (_playerCharacter.inventory.holdingItem.Actions[0] as ItemActionDynamicMelee is not null && meleePowerEnabled && !VRHeldItem.IsAttackDelayForWeaponSwapActive())
                    {
                        simulateInput(ACTIONNAME.SECONDARY, ACTIONTYPE.BUTTONDOWN);
                        meleeSecondaryActivated = true;
                    }
                    else
                    {
                        if (!VRHeldItem.IsAttackDelayForWeaponSwapActive())
                            simulateInput(ACTIONNAME.PRIMARY, ACTIONTYPE.BUTTONDOWN);
                    }

                    // Recorded even when the swap delay held back the press, since these lines sit
                    // outside both branches.
                    timePrimaryActionPressed = Time.time;
                    laserForwardPrimaryActionPressed = _rightPointer.steamLaserPointer.pointer.transform.forward;
                }
            }

            // PRIMARY up is sent on every trigger release, whether or not a PRIMARY down went out
            // for this press. A melee SECONDARY and a minigame space are released first.
            if (primaryAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                if (sCoreLockpickingMinigameUnlockPressed)
                {
                    sim.Keyboard.KeyUp(VirtualKeyCode.SPACE);
                    sCoreLockpickingMinigameUnlockPressed = false;
                }

                if (meleeSecondaryActivated)
                {
                    simulateInput(ACTIONNAME.SECONDARY, ACTIONTYPE.BUTTONUP);
                    meleeSecondaryActivated = false;
                }

                simulateInput(ACTIONNAME.PRIMARY, ACTIONTYPE.BUTTONUP);
            }

            if (secondaryAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                if (mapAreaGO != null && mapAreaGO.activeInHierarchy)
                {
                    // Send as mousewheel down for zoom in on map
                    simulateInput(ACTIONNAME.SECONDARY, ACTIONTYPE.BUTTONPRESS);
                }
                else
                {
                    // Set before any other check, so a held grip arms melee power even when no
                    // SECONDARY is sent. The trigger handler reads it on the next trigger press.
                    meleePowerEnabled = true;

                    if (sCoreLockpickingMinigameActive)
                    {
                        sim.Keyboard.KeyDown(VirtualKeyCode.LSHIFT);
                        sCoreLockpickingMinigameLightPressurePressed = true;
                    }

                    // SECONDARY down is sent only for non-melee items, or while a cursor is shown.
                    // With a melee item during play, the grip only arms melee power. The down is
                    // also held back during the holster delay, during the swap delay, or when the
                    // held item may not be used.
                    if (
                        _playerCharacter.inventory.holdingItem.Actions[0] as ItemActionDynamicMelee is null ||
                        Cursor.visible == true // weapon block if using stock RMB probably
                    )
                    {
                        if (
                            !_playerCharacter.inventory.IsHolsterDelayActive() &&
                            !VRHeldItem.IsAttackDelayForWeaponSwapActive() &&
                            IsOkayToUseHeldItem()
                        )
                        {
                            simulateInput(ACTIONNAME.SECONDARY, ACTIONTYPE.BUTTONDOWN);
                        }

                        // The grip's own release sends the key-up, not the trigger's.
                        if (Cursor.visible == true) secondaryActivatedWhileMenuOpen = true;
                    }

                    // The jump handler reads this to choose the backpack move path over a plain
                    // shift-click.
                    inputSecondaryIsPressed = true;
                }
            }

            if (secondaryAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                // A grip release always disarms melee power and sends SECONDARY up, whichever
                // branch handled the press.
                VRPlayer.meleePowerEnabled = false;

                if (sCoreLockpickingMinigameLightPressurePressed)
                {

                    sim.Keyboard.KeyUp(VirtualKeyCode.LSHIFT);
                    sCoreLockpickingMinigameLightPressurePressed = false;
                }

                simulateInput(ACTIONNAME.SECONDARY, ACTIONTYPE.BUTTONUP);

                // Cleared only while the cursor is visible. If the cursor hid first, the check
                // near the start of Prefix has already cleared the flag.
                if (Cursor.visible == true) secondaryActivatedWhileMenuOpen = false;

                inputSecondaryIsPressed = false;
            }

            // jumpAction
            if (jumpAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // if Cursor is visible, i.e. Cursor.visible - player is inside Menu or on any other Window
                if (sCoreLockpickingMinigameActive)
                {
                    // Jump also presses space in the minigame and shares the unlock flag with the
                    // trigger.
                    sim.Keyboard.KeyDown(VirtualKeyCode.SPACE);
                    sCoreLockpickingMinigameUnlockPressed = true;
                }
                else if (Cursor.visible == false)
                {
                    simulateInput(ACTIONNAME.JUMP, ACTIONTYPE.BUTTONDOWN);
                }
                else
                {
                    // In a menu, fine-tune mode uses the jump button to end menu or item
                    // adjustment with true, and no click is sent.
                    if (fineTuneModeEnabled)
                    {
                        if (fineTuneMenuShard)
                        {
                            GetVRPlayerInstance().StopAdjustMenu(true);
                        }
                        else
                        {
                            GetVRPlayerInstance().StopAdjustItem(true);
                        }
                    }
                    else if (inputPreviousSlotIsPressed)
                    {
                        // left click while holding previous slot
                        // if pointing to item inside backpack 
                        // equal to left click with shift for moving items to chest and inventory
                        if (inputSecondaryIsPressed)
                        {
                            // Interop with UI Improvements: Belt Slot Locking
                            // For some reason, XUiC_DraggedItem isn't available to reference: it appears that
                            // it exists as an object outside of _playerUI (tried indexing via object name and
                            // via slot controller, both return no reference)

                            /** 
                            * This only accounts for what appears to be the main easy case of the holdingItemStack slot
                            * (the "Belt" slot in UI improvements, not "Backpack" which is the top row of the backpack inventory).
                            **/
                            LocalPlayerUI playerUi = LocalPlayerUI.GetUIForPrimaryPlayer();
                            if(playerUi != null)
                            {
                                // The backpack window is looked up by name. MoveFillAndSmart and
                                // the scroll sound run only while that window's controller exists
                                // and is open.
                                var controller = playerUi.xui.GetWindow("windowBackpack").Controller;
                                if (controller != null && controller.IsOpen)
                                {
                                    controller.GetChildByType<XUiC_ContainerStandardControls>().MoveFillAndSmart();
                                    playerUi.xui.PlayMenuScrollSound();
                                }
                            }
                        }
                        else
                        {
                            // if we're holding a hotkey action via the button, this click shold work w/ shift normally, not hotkey
                            if (Utilities._7DVRConfig.MenuActionHotkeysMode() == "Disabled" ||
                                (!hotkey1Action.GetStateDown(SteamVR_Input_Sources.Any) &&
                                !hotkey2Action.GetStateDown(SteamVR_Input_Sources.Any) &&
                                !hotkey3Action.GetStateDown(SteamVR_Input_Sources.Any) &&
                                !hotkey4Action.GetStateDown(SteamVR_Input_Sources.Any)))
                            {

                                // The left click is deferred to the next Prefix. When hotkeys are
                                // enabled, a hotkey pressed in this same frame cancels the click,
                                // so that press is handled by the hotkey block further down.
                                scheduleLeftClickNextFrame();
                            }
                        }
                    }
                    else
                    {
                        // left click with right controller 
                        // if pointing to some windows that doesn't expect left and right click simultaneously 
                        // or if works poorly with shift
                        simulateInput(ACTIONNAME.PRIMARY, ACTIONTYPE.BUTTONPRESS);
                    }
                }
            }

            // jumpAction
            if (jumpAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                // JUMP up is sent on every release, even after a menu or minigame press that never
                // sent JUMP down.
                simulateInput(ACTIONNAME.JUMP, ACTIONTYPE.BUTTONUP);

                if (sCoreLockpickingMinigameUnlockPressed)
                {
                    sim.Keyboard.KeyUp(VirtualKeyCode.SPACE);
                    sCoreLockpickingMinigameUnlockPressed = false;
                }
            }

            if (crouchAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // Flying uses the held crouch action, otherwise the toggle. Fly mode is read again
                // on release, so if it changed while the button was held, the up goes to a
                // different action than the down.
                if (_playerCharacter.IsFlyMode.Value)
                {
                    simulateInput(ACTIONNAME.CROUCH, ACTIONTYPE.BUTTONDOWN);
                }
                else
                {
                    simulateInput(ACTIONNAME.TOGGLECROUCH, ACTIONTYPE.BUTTONDOWN);
                }
            }

            if (crouchAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                if (_playerCharacter.IsFlyMode.Value)
                {
                    simulateInput(ACTIONNAME.CROUCH, ACTIONTYPE.BUTTONUP);
                }
                else
                {
                    simulateInput(ACTIONNAME.TOGGLECROUCH, ACTIONTYPE.BUTTONUP);
                }
            }

            if (runAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // The toggle modes flip inputRunToggled on each press and send no run input here.
                // Any other setting holds RUN like a normal key and marks it as simulated.
                if (ToggleRun() == "Run Until Stop" ||
                    ToggleRun() == "Always Run")
                {
                    inputRunToggled = !inputRunToggled;
                }
                else
                {
                    simulateInput(ACTIONNAME.RUN, ACTIONTYPE.BUTTONDOWN);
                    runButtonPressedBySimulation = true;
                }
            }

            // when toggling run until stop, ignore run key released
            if (runAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                // Only the "Off" setting sends RUN up; in the toggle modes the release is ignored.
                if (ToggleRun() == "Off")
                {
                    simulateInput(ACTIONNAME.RUN, ACTIONTYPE.BUTTONUP);
                    runButtonPressedBySimulation = false;
                }
            }

            if (reloadAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // Reload down is sent only when the held item may be used, but the matching up
                // below is sent on every release.
                if (IsOkayToUseHeldItem())
                {
                    simulateInput(ACTIONNAME.RELOAD, ACTIONTYPE.BUTTONDOWN);
                }
            }

            if (reloadAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.RELOAD, ACTIONTYPE.BUTTONUP);
            }

            if (interactAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // With the gyro safety latch on and the player on a flying vehicle, interact needs
                // three presses. Presses one and two raise the count, and each starts the decrease
                // coroutine. The third press reaches 3, sends INTERACT down and resets the count
                // to 0. How fast the count falls back is set by that coroutine.
                if (GyroSafetyLatch() && IsAttachedToFlyingVehicle())
                {
                    VRPlayer.inputGyroExitPressesCount += 1;

                    if (VRPlayer.inputGyroExitPressesCount >= 3)
                    {
                        simulateInput(ACTIONNAME.INTERACT, ACTIONTYPE.BUTTONDOWN);
                        VRPlayer.inputGyroExitPressesCount = 0;
                    }
                    else
                    {
                        GetVRPlayerInstance().StartCoroutine(VRPlayer.ScheduleInputGyroExitPressesCountDecrease());
                    }
                }
                else
                {
                    // In the minigame the interact button taps escape instead of interacting.
                    if (sCoreLockpickingMinigameActive)
                    {
                        sim.Keyboard.KeyPress(VirtualKeyCode.ESCAPE);
                    }
                    else
                    {
                        simulateInput(ACTIONNAME.INTERACT, ACTIONTYPE.BUTTONDOWN);
                    }
                }
            }

            if (interactAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                // INTERACT up is sent on every release, including after counted gyro presses and
                // minigame escapes that sent no down.
                simulateInput(ACTIONNAME.INTERACT, ACTIONTYPE.BUTTONUP);
            }

            if (menuAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // In fine-tune mode the menu button ends item adjustment with false, where the
                // jump handler passes true. No MENU input is sent in that case.
                if (fineTuneModeEnabled)
                {
                    GetVRPlayerInstance().StopAdjustItem(false);
                }
                else
                {
                    // Garbage collection is requested only when the menu is opened from play,
                    // while the cursor is hidden.
                    if (Cursor.visible == false)
                    {
                        RequestImmediateGarbageCollection(false);
                    }

                    simulateInput(ACTIONNAME.MENU, ACTIONTYPE.BUTTONDOWN);
                }
            }

            if (menuAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.MENU, ACTIONTYPE.BUTTONUP);
            }

            if (inventoryAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // Held back while a left-handed "Mirror Grips/Triggers Only" player holds previous
                // slot with the cursor visible. The map below uses the same test.
                if (!PreparingForSouthpawMirrorGripsHotkeyAction(previousSlotAction))
                    simulateInput(ACTIONNAME.INVENTORY, ACTIONTYPE.BUTTONDOWN);
            }

            if (inventoryAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.INVENTORY, ACTIONTYPE.BUTTONUP);
            }

            if (mapAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                if (!PreparingForSouthpawMirrorGripsHotkeyAction(previousSlotAction))
                    simulateInput(ACTIONNAME.MAP, ACTIONTYPE.BUTTONDOWN);
            }

            if (mapAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.MAP, ACTIONTYPE.BUTTONUP);
            }

            if (previousSlotAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                if (Cursor.visible == false)
                {
                    // During play the slot change is skipped while melee power is armed. A slot
                    // change that goes through starts the weapon-swap attack delay, which the
                    // trigger and grip handlers check.
                    if (!meleePowerEnabled)
                    {
                        simulateInput(ACTIONNAME.PREVIOUSSLOT, ACTIONTYPE.BUTTONDOWN);
                        VRHeldItem.ActivateAttackDelayForWeaponSwap();
                    }
                }
                else
                {
                    // In menus, previous slot also holds shift and records that it did. The
                    // deferred jump click then acts as a shift-click, and the hotkey clicks
                    // release shift first.
                    simulateInput(ACTIONNAME.PREVIOUSSLOT, ACTIONTYPE.BUTTONDOWN);
                    sim.Keyboard.KeyDown(VirtualKeyCode.LSHIFT);
                    VRPlayer.shiftHeldByMenuPreviousSlotAction = true;
                }

                // Set in both cases, including when melee power skipped the slot change. The jump
                // handler reads it.
                VRPlayer.inputPreviousSlotIsPressed = true;
            }

            if (previousSlotAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.PREVIOUSSLOT, ACTIONTYPE.BUTTONUP);

                // Shift is released here only while the cursor is visible. If the cursor hid
                // first, the earlier check in Prefix already released it and cleared the flag.
                if (Cursor.visible == true)
                {
                    sim.Keyboard.KeyUp(VirtualKeyCode.LSHIFT);
                    VRPlayer.shiftHeldByMenuPreviousSlotAction = false;
                }

                VRPlayer.inputPreviousSlotIsPressed = false;
            }

            /**
             * If we're in the action menu, stop character and vehicle movement while holding down a trigger button, because
             * otherwise we'll get the buttons near the player's feet to highlight via the simulated mouse position reported
             * by Input.mousePosition. 
             **/
            if (previousSlotAction.GetState(SteamVR_Input_Sources.Any))
            {
                // Both stop flags are only ever set to true here; nothing in this patch sets them
                // back.
                if (Cursor.visible)
                {
                    if (_7DVRConfig.MenuActionHotkeysMode() != "Disabled")
                    {
                        stopCharacterMovement = true;
                        stopVehicleMovement = true;
                    }
                }
            }

            if (nextSlotAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // Same gating as previous slot during play. In menus only NEXTSLOT is sent, with
                // no shift.
                if (Cursor.visible == false)
                {
                    if (!meleePowerEnabled)
                    {
                        simulateInput(ACTIONNAME.NEXTSLOT, ACTIONTYPE.BUTTONDOWN);
                        VRHeldItem.ActivateAttackDelayForWeaponSwap();
                    }
                }
                else
                {
                    simulateInput(ACTIONNAME.NEXTSLOT, ACTIONTYPE.BUTTONDOWN);
                }
            }

            if (nextSlotAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.NEXTSLOT, ACTIONTYPE.BUTTONUP);
            }

            if (flashlightAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.TOGGLEFLASHLIGHT, ACTIONTYPE.BUTTONDOWN);
                // Besides the flashlight input, this marks a gun light attachment toggle for this
                // frame.
                toggleGunLightAttachmentThisFrame = true;
            }

            if (flashlightAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.TOGGLEFLASHLIGHT, ACTIONTYPE.BUTTONUP);
            }

            if (recalibrateAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                recalibratePressedTime = Time.realtimeSinceStartup;
            }

            if (recalibrateAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                recalibratePressedTime = 0;
            }

            if (honkHornAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.HONKHORN, ACTIONTYPE.BUTTONDOWN);

                // The enrage game event fires only while attached to a vehicle with ImprovedHorns
                // enabled. HONKHORN is sent either way.
                if (isAttachedToVehicle() && ImprovedHorns())
                {
                    GameEventManager.Current.HandleAction("action_enrage", _playerCharacter, _playerCharacter, false, "", "", false, true, "", null);
                }
            }

            if (honkHornAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.HONKHORN, ACTIONTYPE.BUTTONUP);
            }

            // HANDLE: CoreLockpickingMinigame Pick Steamvrinput
            if (snapTurnLeftAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // "A" - Left
                if (TurnMode() == "Snap" || sCoreLockpickingMinigameActive)
                {
                    // In the minigame the left snap-turn button holds A, and the right one holds D
                    // below. Otherwise snap mode turns the player, unless the southpaw hotkey test
                    // holds.
                    if (sCoreLockpickingMinigameActive)
                    {
                        sim.Keyboard.KeyDown(WindowsInput.Native.VirtualKeyCode.VK_A);
                        sCoreLockpickingMinigameLockpickLeftPressed = true;
                    }
                    else
                    {
                        if (!PreparingForSouthpawMirrorGripsHotkeyAction(previousSlotAction))
                            SnapTurn(true);
                    }
                }
            }

            if (snapTurnLeftAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                // Key-up is checked under the same condition as key-down, or while A is held, so
                // the key is released even if the minigame ended meanwhile.
                if (TurnMode() == "Snap" || sCoreLockpickingMinigameActive || sCoreLockpickingMinigameLockpickLeftPressed)
                {
                    if (sCoreLockpickingMinigameLockpickLeftPressed)
                    {
                        sim.Keyboard.KeyUp(WindowsInput.Native.VirtualKeyCode.VK_A);
                        sCoreLockpickingMinigameLockpickLeftPressed = false;
                    }
                }
            }

            if (snapTurnRightAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // "D" - Right
                if (TurnMode() == "Snap" || sCoreLockpickingMinigameActive)
                {
                    if (sCoreLockpickingMinigameActive)
                    {
                        sim.Keyboard.KeyDown(WindowsInput.Native.VirtualKeyCode.VK_D);
                        sCoreLockpickingMinigameLockpickRightPressed = true;
                    }
                    else
                    {
                        if (!PreparingForSouthpawMirrorGripsHotkeyAction(previousSlotAction))
                            SnapTurn(false);
                    }
                }
            }

            if (snapTurnRightAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                // Same release rule as the left button, applied to D.
                if (TurnMode() == "Snap" || sCoreLockpickingMinigameActive || sCoreLockpickingMinigameLockpickRightPressed)
                {
                    if (sCoreLockpickingMinigameLockpickRightPressed)
                    {
                        sim.Keyboard.KeyUp(WindowsInput.Native.VirtualKeyCode.VK_D);
                        sCoreLockpickingMinigameLockpickRightPressed = false;
                    }
                }
            }

            if (TurnMode() == "Smooth")
            {
                // Applied every frame in which the stick's x is not exactly zero, so the turn
                // continues while the stick is held. The y value is ignored, and the turn is
                // skipped in the minigame.
                Vector2 smoothTurnValue = smoothTurnAction.GetAxis(SteamVR_Input_Sources.Any);

                if (smoothTurnValue.x != 0 && !sCoreLockpickingMinigameActive)
                {
                    if (!PreparingForSouthpawMirrorGripsHotkeyAction(previousSlotAction))
                        SmoothTurn(smoothTurnValue.x);
                }
            }

            if (pushToTalkAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.PUSHTOTALK, ACTIONTYPE.BUTTONDOWN);
            }

            if (pushToTalkAction.GetStateUp(SteamVR_Input_Sources.Any))
            {
                simulateInput(ACTIONNAME.PUSHTOTALK, ACTIONTYPE.BUTTONUP);
            }

            if (toggleVirtualKeyboardAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                // Each press flips the lock, and the release does nothing.
                virtualKeyboardLockedOpen = !virtualKeyboardLockedOpen;
            }

            // Hotkeys act only with a visible cursor and the mode not "Disabled". "Click then
            // Hotkey" left-clicks now without shift and sends the hotkey two Prefix calls later.
            // Any other enabled mode sends the hotkey at once. If several hotkeys are pressed in
            // one frame in click mode, each one clicks, but the shared two-frame slot keeps only
            // the last hotkey.
            if (_7DVRConfig.MenuActionHotkeysMode() != "Disabled" && Cursor.visible)
            {
                if (hotkey1Action.GetStateDown(SteamVR_Input_Sources.Any))
                {
                    if (_7DVRConfig.MenuActionHotkeysMode() == "Click then Hotkey")
                    {
                        doNonShiftLeftClick();
                        scheduleActionInTwoFrames(ACTIONNAME.HOTKEY1, ACTIONTYPE.BUTTONPRESS);
                    }
                    else
                    {
                        simulateInput(ACTIONNAME.HOTKEY1, ACTIONTYPE.BUTTONPRESS);
                    }
                }

                if (hotkey2Action.GetStateDown(SteamVR_Input_Sources.Any))
                {
                    if (_7DVRConfig.MenuActionHotkeysMode() == "Click then Hotkey")
                    {
                        doNonShiftLeftClick();
                        scheduleActionInTwoFrames(ACTIONNAME.HOTKEY2, ACTIONTYPE.BUTTONPRESS);
                    }
                    else
                    {
                        simulateInput(ACTIONNAME.HOTKEY2, ACTIONTYPE.BUTTONPRESS);
                    }
                }

                if (hotkey3Action.GetStateDown(SteamVR_Input_Sources.Any))
                {
                    if (_7DVRConfig.MenuActionHotkeysMode() == "Click then Hotkey")
                    {
                        doNonShiftLeftClick();
                        scheduleActionInTwoFrames(ACTIONNAME.HOTKEY3, ACTIONTYPE.BUTTONPRESS);
                    }
                    else
                    {
                        simulateInput(ACTIONNAME.HOTKEY3, ACTIONTYPE.BUTTONPRESS);
                    }
                }

                if (hotkey4Action.GetStateDown(SteamVR_Input_Sources.Any))
                {
                    if (_7DVRConfig.MenuActionHotkeysMode() == "Click then Hotkey")
                    {
                        doNonShiftLeftClick();
                        scheduleActionInTwoFrames(ACTIONNAME.HOTKEY4, ACTIONTYPE.BUTTONPRESS);
                    }
                    else
                    {
                        simulateInput(ACTIONNAME.HOTKEY4, ACTIONTYPE.BUTTONPRESS);
                    }
                }
            }

            // Turns the stored ray flag into the per-frame flag that VRHeldItem reads.
            if (VRHeldItem.repairCollisionRaySet)
            {
                VRHeldItem.useRepairCollisionRayThisFrame = true;
            }

            // Runs at the end of every VR Prefix, after all simulated input has been sent, and
            // marks the primary player's last look input as a mouse source.
            Platform.PlatformManager.NativePlatform.Input.PrimaryPlayer.Look.LastInputType = InControl.BindingSourceType.MouseBindingSource;
        }

        /// <summary>
        /// Runs after the game's Update. A queued physical repair runs the inventory action at
        /// index 0 for a primary or index 1 for a secondary. Primary is checked first, so if both
        /// flags are set, only index 0 runs. The repair is stopped unless a block upgrade is in
        /// progress.
        /// </summary>
        static void Postfix()
        {
            if (!_7DVRConfig.VRPlayer()) return;

            if (VRHeldItem.executedPhysicalRepair)
            {
                if (VRHeldItem.executedPhysicalPrimary)
                {
                    _playerCharacter.inventory.Execute(0, isHeldItemAction: false, playerAction: null);

                    if (!VRHeldItem.repairBlockUpgradeInProgress)
                    {
                        VRHeldItem.StopRepair(true);
                    }
                }
                else if (VRHeldItem.executedPhysicalSecondary)
                {
                    _playerCharacter.inventory.Execute(1, isHeldItemAction: false, playerAction: null);

                    if (!VRHeldItem.repairBlockUpgradeInProgress)
                    {
                        VRHeldItem.StopRepair(false);
                    }
                }

                // Cleared whichever branch ran, so a queued repair with neither flag set is
                // dropped.
                VRHeldItem.executedPhysicalRepair = false;
            }
        }

        /// <summary>
        /// Returns true only when all four conditions hold: left hand preferred, mode "Mirror
        /// Grips/Triggers Only", the given previous-slot action held, and the cursor visible.
        /// Callers use it to skip inventory, map, snap turn and smooth turn in that state. The
        /// hotkey block, which reads southpaw hotkey actions in this mode, still runs.
        /// </summary>
        static bool PreparingForSouthpawMirrorGripsHotkeyAction(SteamVR_Action_Boolean previousSlotAction) { 

            if (VRPlayer.preferredHand == VRPlayer.LEFT_HAND && 
                _7DVRConfig.LeftHandedControlMode() == "Mirror Grips/Triggers Only" && 
                previousSlotAction.GetState(SteamVR_Input_Sources.Any) && Cursor.visible)
            {
                return true;
            }
            return false;
        }

    }
}
