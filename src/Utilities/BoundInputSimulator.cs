/*
 * Turns an abstract VR action into a synthetic OS-level keyboard or mouse event that matches
 * whatever the game currently has bound to that action. simulateInput reads the local player's
 * action set and looks up the binding for the requested action. In a vehicle it swaps the crouch
 * toggle for Hop, and when nothing is found it falls back to the Reload binding. It then
 * dispatches on the binding's device name and key name to the shared InputSimulator. Keyboard
 * names go through keyCodeMap, while mouse buttons, the wheel and two extra mouse buttons are
 * matched by name. VRPlayer.CheckAndSetGameFocus is called before any event is sent.
 */
using InControl;
using System;
using System.Collections.Generic;
using UnityEngine;
using WindowsInput;
using WindowsInput.Native;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;
using _fenneTo.Utilities;

namespace _fenneTo.Utilities
{
    internal class BoundInputSimulator
    {

        /// <summary>
        /// Keys are binding names exactly as BindingSource.Name returns them, and the lookup uses
        /// the default case-sensitive string comparer. A bound name that is not listed here (for
        /// example "F1" or "Left Alt") produces only a debug log and no key event, so supporting a
        /// new key means adding its exact name here.
        /// </summary>
        public static Dictionary<String, VirtualKeyCode> keyCodeMap = new Dictionary<String, VirtualKeyCode> {
            {
                "Space", VirtualKeyCode.SPACE
            },{
                "0", VirtualKeyCode.VK_0
            },{
                "1", VirtualKeyCode.VK_1
            },{
                "2", VirtualKeyCode.VK_2
            },{
                "3", VirtualKeyCode.VK_3
            },{
                "4", VirtualKeyCode.VK_4
            },{
                "5", VirtualKeyCode.VK_5
            },{
                "6", VirtualKeyCode.VK_6
            },{
                "7", VirtualKeyCode.VK_7
            },{
                "8", VirtualKeyCode.VK_8
            },{
                "9", VirtualKeyCode.VK_9
            },{
                "A", VirtualKeyCode.VK_A
            },{
                "B", VirtualKeyCode.VK_B
            },{
                "C", VirtualKeyCode.VK_C
            },{
                "D", VirtualKeyCode.VK_D
            },{
                "E", VirtualKeyCode.VK_E
            },{
                "F", VirtualKeyCode.VK_F
            },{
                "G", VirtualKeyCode.VK_G
            },{
                "H", VirtualKeyCode.VK_H
            },{
                "I", VirtualKeyCode.VK_I
            },{
                "J", VirtualKeyCode.VK_J
            },{
                "K", VirtualKeyCode.VK_K
            },{
                "L", VirtualKeyCode.VK_L
            },{
                "M", VirtualKeyCode.VK_M
            },{
                "N", VirtualKeyCode.VK_N
            },{
                "O", VirtualKeyCode.VK_O
            },{
                "P", VirtualKeyCode.VK_P
            },{
                "Q", VirtualKeyCode.VK_Q
            },{
                "R", VirtualKeyCode.VK_R
            },{
                "S", VirtualKeyCode.VK_S
            },{
                "T", VirtualKeyCode.VK_T
            },{
                "U", VirtualKeyCode.VK_U
            },{
                "V", VirtualKeyCode.VK_V
            },{
                "W", VirtualKeyCode.VK_W
            },{
                "X", VirtualKeyCode.VK_X
            },{
                "Y", VirtualKeyCode.VK_Y
            },{
                "Z", VirtualKeyCode.VK_Z
            },{
                "Left Shift", VirtualKeyCode.LSHIFT
            },{
                "Right Shift", VirtualKeyCode.RSHIFT
            },{
                "Left Control", VirtualKeyCode.LCONTROL
            },{
                "Right Control", VirtualKeyCode.RCONTROL
            },{
                "Left", VirtualKeyCode.LEFT
            },{
                "Right", VirtualKeyCode.RIGHT
            },{
                "Up", VirtualKeyCode.UP
            },{
                "Down", VirtualKeyCode.DOWN
            },{
                "Return", VirtualKeyCode.RETURN
            },{
                "Tab", VirtualKeyCode.TAB
            },{
                "Escape", VirtualKeyCode.ESCAPE
            },
        };

        /// <summary>
        /// One simulator instance shared by simulateInput and simulateAltTab.
        /// </summary>
        public static InputSimulator sim = new InputSimulator();

        /// <summary>
        /// Every value has its own branch in simulateInput's lookup chain. HOTKEY1 to HOTKEY4 map
        /// to the D-pad in the order Left, Right, Up, Down, not in compass order.
        /// </summary>
        public enum ACTIONNAME
        {
            MOVEUP,
            MOVEDOWN,
            MOVELEFT,
            MOVERIGHT,
            RUN,
            PRIMARY,
            SECONDARY,
            JUMP,
            TOGGLECROUCH,
            CROUCH,
            RELOAD,
            INTERACT,
            MENU,
            INVENTORY,
            MAP,
            PREVIOUSSLOT,
            NEXTSLOT,
            TOGGLEFLASHLIGHT,
            HONKHORN,
            PUSHTOTALK,
            HOTKEY1,
            HOTKEY2,
            HOTKEY3,
            HOTKEY4
        }

        /// <summary>
        /// BUTTONDOWN and BUTTONUP send the press and the release separately, so a caller can hold
        /// a key or button across frames. BUTTONPRESS sends both at once. For scroll-wheel bindings
        /// BUTTONUP sends nothing.
        /// </summary>
        public enum ACTIONTYPE
        {
            BUTTONDOWN,
            BUTTONUP,
            BUTTONPRESS
        }

        /// <summary>
        /// Returns silently when there is no player character. Example: JUMP bound to keyboard
        /// "Space" with BUTTONPRESS gives deviceName "Keyboard" and bindName "Space". keyCodeMap
        /// then yields SPACE, and one KeyPress is sent.
        /// </summary>
        public static void simulateInput(ACTIONNAME actionName, ACTIONTYPE actionType)
        {
            if (VRPlayer._playerCharacter == null)
            {
                return;
            }
            // The action set comes from the PlayerMoveController on the player character, so every
            // lookup below reflects the player's live key bindings.
            PlayerMoveController playerMoveController = VRPlayer._playerCharacter.GetComponent<PlayerMoveController>();
            PlayerActionsLocal playerInput = playerMoveController.playerInput;

            BindingSource bindingSource = null;
            String deviceName = "";
            String bindName = "";

            // Placeholder only; TryGetValue always overwrites it before it can be sent.
            VirtualKeyCode targetKey = VirtualKeyCode.RETURN;

            // The first matching branch wins. Some actions live in the PermanentActions,
            // VehicleActions or GUIActions subsets rather than on the top-level action set, so a
            // new action must be fetched from the same subset the game uses.
            if (actionName == ACTIONNAME.MOVEUP)
                bindingSource = playerInput.MoveForward.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.MOVEDOWN)
                bindingSource = playerInput.MoveBack.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.MOVELEFT)
                bindingSource = playerInput.MoveLeft.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.MOVERIGHT)
                bindingSource = playerInput.MoveRight.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.JUMP)
                bindingSource = playerInput.Jump.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.TOGGLECROUCH)
                bindingSource = playerInput.ToggleCrouch.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.CROUCH)
                bindingSource = playerInput.Crouch.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.PRIMARY)
                bindingSource = playerInput.Primary.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.SECONDARY)
                bindingSource = playerInput.Secondary.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.RUN)
                bindingSource = playerInput.Run.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.RELOAD)
                bindingSource = playerInput.PermanentActions.Reload.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.INTERACT)
                bindingSource = playerInput.PermanentActions.Activate.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.MENU)
                bindingSource = playerInput.Menu.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.INVENTORY)
                bindingSource = playerInput.PermanentActions.Inventory.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.MAP)
                bindingSource = playerInput.PermanentActions.Map.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.PREVIOUSSLOT)
                bindingSource = playerInput.ScrollUp.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.NEXTSLOT)
                bindingSource = playerInput.ScrollDown.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.TOGGLEFLASHLIGHT)
                bindingSource = playerInput.PermanentActions.ToggleFlashlight.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.HONKHORN)
                bindingSource = playerInput.VehicleActions.HonkHorn.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.PUSHTOTALK)
                bindingSource = playerInput.PermanentActions.PushToTalk.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.HOTKEY1)
                bindingSource = playerInput.GUIActions.DPad_Left.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.HOTKEY2)
                bindingSource = playerInput.GUIActions.DPad_Right.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.HOTKEY3)
                bindingSource = playerInput.GUIActions.DPad_Up.GetBindingOfType(false);
            else if (actionName == ACTIONNAME.HOTKEY4)
                bindingSource = playerInput.GUIActions.DPad_Down.GetBindingOfType(false);


            // This runs after the lookup chain so that, inside a vehicle, the Hop binding
            // overrides the TOGGLECROUCH result. Every other action keeps its normal binding.
            if (VRPlayer._playerCharacter.AttachedToEntity != null && typeof(EntityVehicle).IsAssignableFrom(VRPlayer._playerCharacter.AttachedToEntity.GetType()))
            {//If the player is in a vehicle, toggleCrouch is replaced with Hop
                if (actionName == ACTIONNAME.TOGGLECROUCH)
                    bindingSource = playerInput.VehicleActions.Hop.GetBindingOfType(false);
            }

            // This applies to any action whose lookup returned null. For example, if HONKHORN has
            // no binding, whatever Reload is bound to gets simulated instead.
            if (bindingSource == null)
            {
                //fall back to the controller binding of reload
                bindingSource = playerInput.Reload.GetBindingOfType(true);
            }

            //bindingSource should be set now if not we have an issue
            if (bindingSource != null)
            {
                // If bindingSource is still null, both names stay empty and the call ends in the
                // "Input device not recognized" branch without sending anything.
                deviceName = bindingSource.DeviceName;
                bindName = bindingSource.Name;
            }
            else
            {
                LogUtils.LogDebug("Binding not found for action: " + actionName);
            }

            if (_7DVRConfig.VRDebugOn())
                LogUtils.LogDebug("Attempting to simulate input for binding: " + deviceName + ":" + bindName + ":" + actionType);

            // Focus is set before sending, because synthetic input goes to whichever window is in
            // the foreground.
            VRPlayer.CheckAndSetGameFocus();
            // Device names are compared exactly against "Keyboard", "Mouse" and "Controller"; any
            // other device only logs.
            if (deviceName == "Keyboard")
            {
                if (keyCodeMap.TryGetValue(bindName, out targetKey))
                {
                    if (actionType == ACTIONTYPE.BUTTONDOWN)
                    {
                        sim.Keyboard.KeyDown(targetKey);
                    }
                    else if (actionType == ACTIONTYPE.BUTTONUP)
                    {
                        sim.Keyboard.KeyUp(targetKey);
                    }
                    else if (actionType == ACTIONTYPE.BUTTONPRESS)
                    {
                        sim.Keyboard.KeyPress(targetKey);
                    }
                }
                else
                {
                    LogUtils.LogDebug("No keyCodeMap Dictionary value found for key: " + bindName);
                }
            }
            else if (deviceName == "Mouse")
            {
                // Mouse bindings are matched by the exact names LeftButton, RightButton,
                // NegativeScrollWheel and PositiveScrollWheel.
                if (bindName == "LeftButton")
                {
                    if (actionType == ACTIONTYPE.BUTTONDOWN)
                    {
                        sim.Mouse.LeftButtonDown();
                    }
                    else if (actionType == ACTIONTYPE.BUTTONUP)
                    {
                        sim.Mouse.LeftButtonUp();
                    }
                    else if (actionType == ACTIONTYPE.BUTTONPRESS)
                    {
                        sim.Mouse.LeftButtonClick();
                    }
                }
                else if (bindName == "RightButton")
                {
                    if (actionType == ACTIONTYPE.BUTTONDOWN)
                    {
                        sim.Mouse.RightButtonDown();
                    }
                    else if (actionType == ACTIONTYPE.BUTTONUP)
                    {
                        sim.Mouse.RightButtonUp();
                    }
                    else if (actionType == ACTIONTYPE.BUTTONPRESS)
                    {
                        sim.Mouse.RightButtonClick();
                    }
                }
                else if (bindName == "NegativeScrollWheel")
                {
                    // A wheel has no held state, so BUTTONDOWN and BUTTONPRESS each scroll one
                    // notch, -1 here and +1 for the positive wheel. A DOWN/UP pair therefore
                    // scrolls exactly once.
                    if (actionType == ACTIONTYPE.BUTTONDOWN)
                    {
                        sim.Mouse.VerticalScroll(-1);
                    }
                    else if (actionType == ACTIONTYPE.BUTTONPRESS)
                    {
                        sim.Mouse.VerticalScroll(-1);
                    }
                }
                else if (bindName == "PositiveScrollWheel")
                {
                    if (actionType == ACTIONTYPE.BUTTONDOWN)
                    {
                        sim.Mouse.VerticalScroll(1);
                    }
                    else if (actionType == ACTIONTYPE.BUTTONPRESS)
                    {
                        sim.Mouse.VerticalScroll(1);
                    }
                }
                else
                {
                    LogUtils.LogDebug("Mouse input not recognized for inputName: " + bindName);
                }

            }
            else if (deviceName == "Controller")
            {//this is for the extra buttons on some mouses, sometimes it's Action 2 here and Mouse Button 4 in the mouse or Vice Versa
                // Action2 becomes extra mouse button 1 and Action3 becomes extra mouse button 2.
                if(bindName == "Action2")
                {
                    if (actionType == ACTIONTYPE.BUTTONDOWN)
                    {
                        sim.Mouse.XButtonDown(1);
                    }
                    else if (actionType == ACTIONTYPE.BUTTONUP)
                    {
                        sim.Mouse.XButtonUp(1);
                    }
                    else if (actionType == ACTIONTYPE.BUTTONPRESS)
                    {
                        sim.Mouse.XButtonClick(1);
                    }
                }
                else if(bindName == "Action3")
                {
                    if (actionType == ACTIONTYPE.BUTTONDOWN)
                    {
                        sim.Mouse.XButtonDown(2);
                    }
                    else if (actionType == ACTIONTYPE.BUTTONUP)
                    {
                        sim.Mouse.XButtonUp(2);
                    }
                    else if (actionType == ACTIONTYPE.BUTTONPRESS)
                    {
                        sim.Mouse.XButtonClick(2);
                    }
                }
                else
                {
                    LogUtils.LogDebug("Special Mouse Button (Controller) input not recognized for inputName: " + bindName);
                }
            }
            else
            {
                LogUtils.LogDebug("Input device not recognized: " + deviceName);
            }

        }

        /// <summary>
        /// Holds Alt, taps Tab, then releases Alt; the order matters because releasing Alt before
        /// the Tab would send a plain Tab. Unlike simulateInput, this does not check game focus or
        /// the player first.
        /// </summary>
        public static void simulateAltTab()
        {
            sim.Keyboard.KeyDown(VirtualKeyCode.MENU); // MENU is alt key
            sim.Keyboard.KeyPress(VirtualKeyCode.TAB);
            sim.Keyboard.KeyUp(VirtualKeyCode.MENU);
        }
    }
}
