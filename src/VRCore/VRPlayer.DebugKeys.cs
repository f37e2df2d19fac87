/*
 * Reads keyboard and SteamVR controller input to drive the VR player's calibration and debug
 * tools. doDebugStuff checks every binding on each call, builds optional marker objects on the
 * hand, joint and laser transforms, mirrors right-hand transforms onto the left side, and toggles
 * per-axis reversal flags. Most bindings work in pairs: a key press calls StartFineTuneObject on a
 * chosen transform and the key release calls EndFineTuneObject. StartFineTuneObject shares
 * fineTuneModeEnabled, fineTuneObject, fineTuneObjectParent and fineTuneModeRightHand with
 * EndFineTuneObject, so a second start before an end does nothing. RemoveCustomItem clears one
 * hand's saved rotation and hold-type calibration, then applies the item rotation again.
 */
using BepInEx;
using HarmonyLib;
using System.Linq;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using _fenneTo.Utilities;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {
        /// <summary>
        /// Handles all debug input for one call, in a fixed order: one-shot flags, marker creation,
        /// mirroring and reversal toggles (only when VR debug is on and the game is loaded), then
        /// the fine-tune, super-shard and handedness bindings, which are checked even when VR debug
        /// is off. The start/end binding pairs rely on this method being called once per frame,
        /// because GetKeyDown and GetKeyUp are only true in the frame the key changes.
        /// </summary>
        private void doDebugStuff()
        {
            // debugCtrlShiftSPressed is a one-shot flag. It is logged once here and cleared, so it
            // has to be set again before it logs again.
            if (debugCtrlShiftSPressed)
            {
                LogUtils.LogInfo("Ctrl+Shift+S pressed!");
                debugCtrlShiftSPressed = false;
            }

            // GetKeyDown on L fires only in the frame L is pressed while both right modifiers are
            // held, so holding the combination flips left-handed mode once, not every frame.
            if (Input.GetKey(KeyCode.RightControl) &&
                Input.GetKey(KeyCode.RightAlt) &&
                Input.GetKeyDown(KeyCode.L))
            {
                _7DVRConfig.SetLeftHandedMode(!_7DVRConfig.LeftHandedMode());
            }

            // Each marker is created only while its field is null, so it is built once and built
            // again only after it is destroyed. SetParent with worldPositionStays false keeps the
            // marker's local transform, so it sits at the origin of the transform it marks.
            if (DEBUG_CREATE_TEST_POINTERS && MiscUtils.isGameFullyLoaded())
            {
                //init charater hand pointers
                if(testLeftMotionControllerPointer == null)
                {
                    // Marker colours group the transforms: white for motion controllers, blue for
                    // hand rotaters, green for VRIK targets, magenta for fake hands, yellow for
                    // joints, pink for item rotaters and grey for laser rotaters.
                    testLeftMotionControllerPointer = MiscUtils.instantiatePointer(Color.white, -1);
                    testLeftMotionControllerPointer.transform.SetParent(_leftHand.transform, false);
                }

                if (testRightMotionControllerPointer == null)
                {
                    testRightMotionControllerPointer = MiscUtils.instantiatePointer(Color.white, -1);
                    testRightMotionControllerPointer.transform.SetParent(_rightHand.transform, false);
                }

                if (testLeftHandRotaterPointer == null)
                {
                    testLeftHandRotaterPointer = MiscUtils.instantiatePointer(Color.blue, -1);
                    testLeftHandRotaterPointer.transform.SetParent(playerLeftHandRotater.transform, false);
                }

                if (testRightHandRotaterPointer == null)
                {
                    testRightHandRotaterPointer = MiscUtils.instantiatePointer(Color.blue, -1);
                    testRightHandRotaterPointer.transform.SetParent(playerRightHandRotater.transform, false);
                }

                if (testLeftHandVRIKTargetPointer == null)
                {
                    testLeftHandVRIKTargetPointer = MiscUtils.instantiatePointer(Color.green, -1);
                    testLeftHandVRIKTargetPointer.transform.SetParent(vrikLeftHandTarget.transform, false);
                }

                if (testRightHandVRIKTargetPointer == null)
                {
                    testRightHandVRIKTargetPointer = MiscUtils.instantiatePointer(Color.green, -1);
                    testRightHandVRIKTargetPointer.transform.SetParent(vrikRightHandTarget.transform, false);
                }

                if (testLeftFakeHandPointer == null)
                {
                    testLeftFakeHandPointer = MiscUtils.instantiatePointer(new Color(1f, 0.0f, 1f), -1);
                    testLeftFakeHandPointer.transform.SetParent(fakeLeftHand.transform, false);
                }

                if (testRightFakeHandPointer == null)
                {
                    testRightFakeHandPointer = MiscUtils.instantiatePointer(new Color(1f, 0.0f, 1f), -1);
                    testRightFakeHandPointer.transform.SetParent(fakeRightHand.transform, false);
                }

                if (testPropJointPointer == null)
                {
                    testPropJointPointer = MiscUtils.instantiatePointer(new Color(1f, 1f, 0.0f), -1);
                    testPropJointPointer.transform.SetParent(fakePropJoint.transform, false);
                }

                if (testGunJointPointer == null)
                {
                    testGunJointPointer = MiscUtils.instantiatePointer(new Color(1f, 1f, 0.0f), -1);
                    testGunJointPointer.transform.SetParent(fakeGunJoint.transform, false);
                }

                if (testLeftItemRotaterPointer == null)
                {
                    testLeftItemRotaterPointer = MiscUtils.instantiatePointer(new Color(1f, 0.5f, 0.5f), -1);
                    testLeftItemRotaterPointer.transform.SetParent(duplicatePropItemRotater.transform, false);
                }

                if (testRightItemRotaterPointer == null)
                {
                    testRightItemRotaterPointer = MiscUtils.instantiatePointer(new Color(1f, 0.5f, 0.5f), -1);
                    testRightItemRotaterPointer.transform.SetParent(duplicateHeldItemRotater.transform, false);
                }

                if (testPlayerLeftLaserRotaterPointer == null)
                {
                    testPlayerLeftLaserRotaterPointer = MiscUtils.instantiatePointer(new Color(0.7f, 0.7f, 0.7f), -1);
                    testPlayerLeftLaserRotaterPointer.transform.SetParent(playerLeftLaserRotater.transform, false);
                }

                if (testPlayerRightLaserRotaterPointer == null)
                {
                    testPlayerRightLaserRotaterPointer = MiscUtils.instantiatePointer(new Color(0.7f, 0.7f, 0.7f), -1);
                    testPlayerRightLaserRotaterPointer.transform.SetParent(playerRightLaserRotater.transform, false);
                }
            }

            // Everything in this block runs only when the game is fully loaded and the VR debug
            // setting is on.
            if (MiscUtils.isGameFullyLoaded() && _7DVRConfig.VRDebugOn())
            {
                if (DEBUG_CREATE_TEST_POINTERS_OLD)
                {
                    // Runs at most once per J press. The J handler below sets debugCopyTransforms,
                    // and the last line of this block clears it, so the copy happens on the next
                    // call after the press.
                    if (debugCopyTransforms)
                    {
                        vrikLeftHandTarget.transform.localPosition = vrikRightHandTarget.transform.localPosition;
                        vrikLeftHandTarget.transform.localEulerAngles = vrikRightHandTarget.transform.localEulerAngles;

                        Quaternion rightHandRotationDelta;
                        Vector3 rightHandPositionDelta;

                        // Multiplying by the inverse of the default rotation gives the rotater's
                        // rotation relative to its default. For example, a default of (0,0,0)
                        // leaves the current local rotation unchanged as the delta.
                        rightHandRotationDelta = Quaternion.Inverse(Quaternion.Euler(defaultRightHandRotationOffset)) * playerRightHandRotater.transform.localRotation;
                        LogUtils.LogDebug("Original rightHandRotationDelta: " + rightHandRotationDelta.eulerAngles.ToString("F2"));
                        // Reflects the delta across the X axis, so a right-hand twist becomes the
                        // matching left-hand twist.
                        rightHandRotationDelta = MiscUtils.mirrorQuaternion(rightHandRotationDelta, Vector3.right);

                        // Position delta from the right-hand default. Negating its x mirrors it
                        // across the body's centre plane: a delta of (0.02, 0.01, 0) becomes
                        // (-0.02, 0.01, 0).
                        rightHandPositionDelta = playerRightHandRotater.transform.localPosition - defaultRightHandPositionOffset;
                        rightHandPositionDelta = new Vector3((rightHandPositionDelta.x * -1), rightHandPositionDelta.y, rightHandPositionDelta.z);

                        // The left rotater gets its own default plus the mirrored right-hand
                        // delta. A later line replaces this, so only the logs below show this value.
                        playerLeftHandRotater.transform.localPosition = defaultLeftHandPositionOffset + rightHandPositionDelta;
                        LogUtils.LogDebug("rightHandPositionDelta: " + rightHandPositionDelta.ToString("F2"));
                        LogUtils.LogDebug("rightHandRotationDelta: " + rightHandRotationDelta.eulerAngles.ToString("F2"));

                        LogUtils.LogDebug("playerLeftHandRotater.transform.localPosition: " + playerLeftHandRotater.transform.localPosition.ToString("F2"));
                        LogUtils.LogDebug("playerLeftHandRotater.transform.localEulerAngles: " + playerLeftHandRotater.transform.localEulerAngles.ToString("F2"));

                        // Each left-side object copies its right-side partner with the same mirror
                        // rule: the rotation is reflected across X and the x position is negated.
                        // This covers the fake hands, the joints, the item rotaters and the hand
                        // rotaters.
                        fakeLeftHand.transform.localRotation = MiscUtils.mirrorQuaternion(fakeRightHand.transform.localRotation, Vector3.right);
                        fakeLeftHand.transform.localPosition = new Vector3((fakeRightHand.transform.localPosition.x * -1), fakeRightHand.transform.localPosition.y, fakeRightHand.transform.localPosition.z);

                        fakePropJoint.transform.localRotation = MiscUtils.mirrorQuaternion(fakeGunJoint.transform.localRotation, Vector3.right);
                        fakePropJoint.transform.localPosition = new Vector3((fakeGunJoint.transform.localPosition.x * -1), fakeGunJoint.transform.localPosition.y, fakeGunJoint.transform.localPosition.z);
                        duplicatePropItemRotater.transform.localRotation = MiscUtils.mirrorQuaternion(duplicateHeldItemRotater.transform.localRotation, Vector3.right);
                        duplicatePropItemRotater.transform.localPosition = new Vector3((duplicateHeldItemRotater.transform.localPosition.x * -1), duplicateHeldItemRotater.transform.localPosition.y, duplicateHeldItemRotater.transform.localPosition.z);

                        playerLeftHandRotater.transform.localRotation = MiscUtils.mirrorQuaternion(playerRightHandRotater.transform.localRotation, Vector3.right);
                        playerLeftHandRotater.transform.localPosition = new Vector3((playerRightHandRotater.transform.localPosition.x * -1), playerRightHandRotater.transform.localPosition.y, playerRightHandRotater.transform.localPosition.z);

                        // Quaternion.Euler of zero is the identity, so this chain is the mirrored
                        // right VRIK rotation followed by a 180 degree turn about local Z. The
                        // turn is applied last, in the target's own frame.
                        Quaternion mirroredRotation = Quaternion.Euler(Vector3.zero);
                        mirroredRotation *= MiscUtils.mirrorQuaternion(vrikRightHandTarget.transform.localRotation, Vector3.right);
                        mirroredRotation *= Quaternion.Euler(new Vector3(0, 0, 180));
                        vrikLeftHandTarget.transform.localRotation = mirroredRotation;

                        // This overwrites the position copied at the top of the block, so only the
                        // mirrored x value remains.
                        vrikLeftHandTarget.transform.localPosition = new Vector3((vrikRightHandTarget.transform.localPosition.x * -1), vrikRightHandTarget.transform.localPosition.y, vrikRightHandTarget.transform.localPosition.z);

                        debugCopyTransforms = false;
                    }


                    // Right Shift plus J is a different action (further down), so this branch needs
                    // Right Shift up.
                    if (Input.GetKeyDown(KeyCode.J) && !Input.GetKey(KeyCode.RightShift))
                    {
                        // Logs the transform hierarchies before the test objects are destroyed, so
                        // their last state can be read in the log.
                        if (duplicateHeldItemGO != null) MiscUtils.PrintHierarchyTransformData(duplicateHeldItemGO.transform);
                        if (testItem != null) MiscUtils.PrintHierarchyTransformData(testItem.transform);
                        if (duplicatePropItemGO != null) MiscUtils.PrintHierarchyTransformData(duplicatePropItemGO.transform);

                        // Unity makes a destroyed object compare equal to null. Because of this,
                        // the null checks just below rebuild the gun joint, prop joint and holder
                        // cubes in this same call. The test item has no such check here, so it is
                        // not rebuilt.
                        GameObject.DestroyImmediate(testItem);
                        GameObject.DestroyImmediate(testItemHolder);
                        GameObject.DestroyImmediate(testVisibleGunjoint);
                        GameObject.DestroyImmediate(testVisibleFixedPropjoint);

                        // Setting debugCopyTransforms here makes the mirroring block above run on
                        // the next call.
                        resetTestFullbody = true;

                        debugCopyTransforms = true;
                    }

                    // Makes a small red cube that shows where the gun joint is. Its collider is
                    // removed so the cube takes no part in physics or raycasts.
                    if (testVisibleGunjoint == null)
                    {
                        testVisibleGunjoint = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        GameObject.DestroyImmediate(testVisibleGunjoint.GetComponent<Collider>());
                        // 0.02 on every axis scales the unit cube down to a 0.02-unit marker.
                        testVisibleGunjoint.transform.localScale = 0.02f * Vector3.one;
                        testVisibleGunjoint.GetComponent<Renderer>().material.SetColor("_Color", new Color(1f, 0f, 0f));
                        // worldPositionStays false places the cube at the joint's origin, keeping
                        // its local scale of 0.02.
                        testVisibleGunjoint.transform.SetParent(fakeGunJoint.transform, false);
                    }

                    // The same kind of red marker cube for the prop joint.
                    if (testVisibleFixedPropjoint == null)
                    {
                        testVisibleFixedPropjoint = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        GameObject.DestroyImmediate(testVisibleFixedPropjoint.GetComponent<Collider>());
                        testVisibleFixedPropjoint.transform.localScale = 0.02f * Vector3.one;
                        testVisibleFixedPropjoint.GetComponent<Renderer>().material.SetColor("_Color", new Color(1f, 0f, 0f));
                        testVisibleFixedPropjoint.transform.SetParent(fakePropJoint.transform, false);
                    }

                    if (testItemHolder == null)
                    {
                        // Assigning transform.parent keeps the cube's world pose, so its local
                        // position and rotation are zeroed afterwards to place it at the rotater's
                        // origin.
                        testItemHolder = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        GameObject.DestroyImmediate(testItemHolder.GetComponent<Collider>());
                        testItemHolder.transform.localScale = 0.02f * Vector3.one;
                        testItemHolder.transform.parent = duplicatePropItemRotater.transform;
                        testItemHolder.transform.localPosition = Vector3.zero;
                        testItemHolder.transform.localEulerAngles = Vector3.zero;
                        // When the holder is created, the prop item rotater also takes the held
                        // item rotater's local pose, so both sides start from the same place.
                        duplicatePropItemRotater.transform.localPosition = duplicateHeldItemRotater.transform.localPosition;
                        duplicatePropItemRotater.transform.localEulerAngles = duplicateHeldItemRotater.transform.localEulerAngles;
                    }
                }

                // Left Shift picks the set of flags. Without it, F, G and H flip the position
                // reversal for X, Y and Z. With it, the same keys flip the rotation reversal
                // flags.
                if (!Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.F))
                    {
                        reverseXPos = !reverseXPos;
                        LogUtils.LogDebug("Reverse X Pos: " + reverseXPos.ToString());
                    }
                    if (Input.GetKeyDown(KeyCode.G))
                    {
                        reverseYPos = !reverseYPos;
                        LogUtils.LogDebug("Reverse Y Pos: " + reverseYPos.ToString());
                    }
                    if (Input.GetKeyDown(KeyCode.H))
                    {
                        reverseZPos = !reverseZPos;
                        LogUtils.LogDebug("Reverse Z Pos: " + reverseZPos.ToString());
                    }
                }
                else
                {
                    if (Input.GetKeyDown(KeyCode.F))
                    {
                        reverseXRot = !reverseXRot;
                        LogUtils.LogDebug("Reverse X Rot: " + reverseXRot.ToString());
                    }
                    if (Input.GetKeyDown(KeyCode.G))
                    {
                        reverseYRot = !reverseYRot;
                        LogUtils.LogDebug("Reverse Y Rot: " + reverseYRot.ToString());
                    }
                    if (Input.GetKeyDown(KeyCode.H))
                    {
                        reverseZRot = !reverseZRot;
                        LogUtils.LogDebug("Reverse Z Rot: " + reverseZRot.ToString());
                    }
                }
            }

            // Right Shift is checked before Right Control, so holding both picks mpShardGO.
            if (Input.GetKeyDown(KeyCode.Quote)) //fine tune gui shard main
            {
                if (Input.GetKey(KeyCode.RightShift))
                {
                    StartFineTuneObject(UI.VRGUI.mpShardGO);
                }
                else if (Input.GetKey(KeyCode.RightControl))
                {
                    StartFineTuneObject(UI.VRGUI.leftArmUIPanel);
                }
                else
                {
                    StartFineTuneObject(UI.VRGUI.statsShardGO);
                }
            }
            else if (Input.GetKeyUp(KeyCode.Quote))
            {
                EndFineTuneObject();
            }

            // Right Shift picks the left hand and passes rightHand false, which
            // StartFineTuneObject stores in fineTuneModeRightHand for use while fine-tuning.
            if (Input.GetKeyDown(KeyCode.Comma)) //finetune main hand hold type
            {
                if (Input.GetKey(KeyCode.RightShift))
                {
                    StartFineTuneObject(playerLeftHandHoldTypeRotater, false);
                }
                else
                {
                    StartFineTuneObject(playerRightHandHoldTypeRotater);
                }
            }
            else if (Input.GetKeyUp(KeyCode.Comma))
            {
                // Every release here passes heldObj: true, whichever hand was picked on
                // press.
                EndFineTuneObject(heldObj: true);
            }

            // The prop item rotater is the off-hand item, so it is also started with rightHand
            // false.
            if (Input.GetKeyDown(KeyCode.Period)) //finetune held item
            {
                if (Input.GetKey(KeyCode.RightShift))
                {
                    StartFineTuneObject(duplicatePropItemRotater, false);
                }
                else
                {
                    StartFineTuneObject(duplicateHeldItemRotater);
                }
            }
            else if (Input.GetKeyUp(KeyCode.Period))
            {
                EndFineTuneObject(heldObj: true);
            }

            // Both laser rotaters are started with the default rightHand value of true.
            if (Input.GetKeyDown(KeyCode.Slash)) //finetune lasers
            {
                if (Input.GetKey(KeyCode.RightShift))
                {
                    StartFineTuneObject(playerLeftLaserRotater);
                }
                else
                {
                    StartFineTuneObject(playerRightLaserRotater);
                }
            }
            else if (Input.GetKeyUp(KeyCode.Slash))
            {
                EndFineTuneObject(heldObj: true);
            }

            // -1 means no keypad digit changed this frame. If several digits change in the same
            // frame, the one checked last wins.
            int selectSuperShard = -1;
            int endFineTuneSuperShard = -1;

            if (Input.GetKeyDown(KeyCode.Keypad1)) selectSuperShard = 1;
            if (Input.GetKeyDown(KeyCode.Keypad2)) selectSuperShard = 2;
            if (Input.GetKeyDown(KeyCode.Keypad3)) selectSuperShard = 3;
            if (Input.GetKeyDown(KeyCode.Keypad4)) selectSuperShard = 4;
            if (Input.GetKeyDown(KeyCode.Keypad5)) selectSuperShard = 5;
            if (Input.GetKeyDown(KeyCode.Keypad6)) selectSuperShard = 6;
            if (Input.GetKeyDown(KeyCode.Keypad7)) selectSuperShard = 7;
            if (Input.GetKeyDown(KeyCode.Keypad8)) selectSuperShard = 8;
            if (Input.GetKeyDown(KeyCode.Keypad9)) selectSuperShard = 9;
            // Keypad0 maps to 10, not 0, so the ten keys give values 1 to 10.
            if (Input.GetKeyDown(KeyCode.Keypad0)) selectSuperShard = 10;

            if (Input.GetKeyUp(KeyCode.Keypad1)) endFineTuneSuperShard = 1;
            if (Input.GetKeyUp(KeyCode.Keypad2)) endFineTuneSuperShard = 2;
            if (Input.GetKeyUp(KeyCode.Keypad3)) endFineTuneSuperShard = 3;
            if (Input.GetKeyUp(KeyCode.Keypad4)) endFineTuneSuperShard = 4;
            if (Input.GetKeyUp(KeyCode.Keypad5)) endFineTuneSuperShard = 5;
            if (Input.GetKeyUp(KeyCode.Keypad6)) endFineTuneSuperShard = 6;
            if (Input.GetKeyUp(KeyCode.Keypad7)) endFineTuneSuperShard = 7;
            if (Input.GetKeyUp(KeyCode.Keypad8)) endFineTuneSuperShard = 8;
            if (Input.GetKeyUp(KeyCode.Keypad9)) endFineTuneSuperShard = 9;
            if (Input.GetKeyUp(KeyCode.Keypad0)) endFineTuneSuperShard = 10;

            if (selectSuperShard != -1)
            {
                // Turns the key value into a zero-based index. KeypadDivide adds 10 and
                // KeypadMultiply adds 20, so with both held the range is 0 to 39. For example,
                // Keypad3 with Divide held gives 3 - 1 + 10 = 12.
                selectSuperShard -= 1;
                if (Input.GetKey(KeyCode.KeypadDivide)) selectSuperShard += 10;
                if (Input.GetKey(KeyCode.KeypadMultiply)) selectSuperShard += 20;

                // Fine-tuning starts only when SafeGet reports success and the entry is non-null.
                // The index is then stored so the plus and minus keys resize the same shard.
                if (MiscUtils.SafeGet<UI.SuperShard>(UI.SuperShard.superShards, selectSuperShard, out UI.SuperShard superShard))
                {
                    if (superShard != null)
                    {
                        StartFineTuneObject(superShard.gameObject);
                        lastSuperShardFineTuned = selectSuperShard;
                    }
                }
            }

            // Releasing any keypad digit ends fine-tuning, whichever shard was picked.
            if (endFineTuneSuperShard != -1)
            {
                EndFineTuneObject(heldObj: true);
            }

            // Grows the last fine-tuned shard by 0.01 on X and Y and leaves Z as it is. The shard
            // list is written to CSV after every step so the new size is stored.
            if (Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                if (MiscUtils.SafeGet<UI.SuperShard>(UI.SuperShard.superShards, lastSuperShardFineTuned, out UI.SuperShard superShard))
                {
                    if (superShard != null)
                    {
                        superShard.transform.localScale += new Vector3(0.01f, 0.01f, 0.00f);
                        UI.SuperShard.WriteSuperShardsToCSV();
                    }
                }
            }

            // The mirror of the plus key: shrinks X and Y by 0.01 and writes the list again.
            // Nothing here keeps the scale from reaching zero or going below it.
            if (Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                if (MiscUtils.SafeGet<UI.SuperShard>(UI.SuperShard.superShards, lastSuperShardFineTuned, out UI.SuperShard superShard))
                {
                    if (superShard != null)
                    {
                        superShard.transform.localScale -= new Vector3(0.01f, 0.01f, 0.00f);
                        UI.SuperShard.WriteSuperShardsToCSV();
                    }
                }
            }

            // The bracket keys fine-tune the VRIK hand targets, and Backslash the head target.
            // Each one ends on its own key release.
            if (Input.GetKeyDown(KeyCode.LeftBracket)) //finetune left hand vr ik target
            {
                StartFineTuneObject(vrikLeftHandTarget);
            }
            else if (Input.GetKeyUp(KeyCode.LeftBracket))
            {
                EndFineTuneObject();
            }

            if (Input.GetKeyDown(KeyCode.RightBracket)) //finetune right hand vr ik target
            {
                StartFineTuneObject(vrikRightHandTarget);
            }
            else if (Input.GetKeyUp(KeyCode.RightBracket))
            {
                EndFineTuneObject();
            }

            // On a controller, holding the inventory action while pressing interact starts head
            // fine-tuning. Releasing interact ends it, but only while fine-tune mode is on, so an
            // ordinary interact release does nothing here.
            if (Input.GetKeyDown(KeyCode.Backslash) //fine tune head target
                || (SteamVR_Actions.main_inventoryAction.GetState(SteamVR_Input_Sources.Any) && SteamVR_Actions.main_interactAction.GetStateDown(SteamVR_Input_Sources.Any))
                ) 
            {
                StartFineTuneObject(vrikHeadTarget);
            }
            else if (Input.GetKeyUp(KeyCode.Backslash)
                || (fineTuneModeEnabled && SteamVR_Actions.main_interactAction.GetStateUp(SteamVR_Input_Sources.Any))
                )
            {
                EndFineTuneObject();
            }

            // Right Shift with J flips debugLeftHandedAllowed. J without Right Shift is the reset
            // handled in the debug block above.
            if (Input.GetKeyDown(KeyCode.J) && Input.GetKey(KeyCode.RightShift)) //toggle whether left handed mode is allowed
            {
                debugLeftHandedAllowed = !debugLeftHandedAllowed;
                
                LogUtils.LogDebug("Left Handed Mode alllowed: " + debugLeftHandedAllowed.ToString());
            }
            // K without Right Shift negates the test item's x scale, which mirrors it. A second
            // press restores it.
            if (Input.GetKeyDown(KeyCode.K))
            {
                if(!Input.GetKey(KeyCode.RightShift))
                {
                    if(testItem != null)
                    {
                        testItem.transform.localScale = new Vector3((testItem.transform.localScale.x * -1), (testItem.transform.localScale.y * 1), (testItem.transform.localScale.z * 1));
                    }
                }
            }
        }
    
        /// <summary>
        /// Clears the saved custom rotation for one hand's item and the saved hold type, then calls
        /// tryUpdateHeldItemRotation so the item goes back to its default pose.
        /// </summary>
        public void RemoveCustomItem(bool mainHand = true)
        {
            LogUtils.LogDebug("----------------------------------------");
            LogUtils.LogDebug("Trying to remove custom item record!");
            
            string lookupNameInLocalData;

            // An empty main hand still has a record of its own under a fixed lookup name, so its
            // calibration can also be reset.
            if (mainHand)
            {
                if (characterHeldItemGO != null)
                {
                    lookupNameInLocalData = GetCalibrationLookupName(mainHand);
                }
                else
                {
                    lookupNameInLocalData = "emptyHandCharacterHeldItemGO";
                }
                LogUtils.LogDebug($"Main Hand: {lookupNameInLocalData}");
            }
            else
            {
                // An empty off hand has no record, so the method returns before removing anything
                // or updating the rotation.
                if (characterPropItemGO != null)
                {
                    lookupNameInLocalData = GetCalibrationLookupName(mainHand);

                }
                else
                {
                    LogUtils.LogDebug($"Off Hand Empty. Nothing To Reset");
                    return;
                }
                
                LogUtils.LogDebug($"Off Hand: {lookupNameInLocalData}");
            }

            _7DVRHeldItemConfig.RemoveCustomRotation(lookupNameInLocalData);
            // The hold type removed is taken from the inventory's current holding item for either
            // hand, not from the lookup name chosen above.
            _7DVRHeldItemConfig.RemoveCustomHoldType(_playerCharacter.inventory.holdingItem.HoldType.Value);
            
            // Runs after both removals, so the pose it applies no longer sees the deleted custom
            // values.
            tryUpdateHeldItemRotation(mainHand);
        }

        /// <summary>
        /// Detaches targetObject so it can be moved freely, and records what EndFineTuneObject
        /// needs to put it back. The target must have a parent, because the parent's name is logged
        /// and the parent is stored for restoring.
        /// </summary>
        private void StartFineTuneObject(GameObject targetObject, bool rightHand = true)
        {
            // If a fine-tune session is already running, the call is ignored, so the first object
            // and its stored parent are kept until EndFineTuneObject runs.
            if (!fineTuneModeEnabled)
            {
                fineTuneObject = targetObject;
                LogUtils.LogDebug("----------------------------------------");
                LogUtils.LogDebug($"Detaching for fine tune: {fineTuneObject.name}");
                LogUtils.LogDebug($"Parent object: {fineTuneObject.transform.parent.name}");
                LogUtils.LogDebug($"Original Local Position:" + fineTuneObject.transform.localPosition.ToString("F4"));
                LogUtils.LogDebug($"Original Local Rotation:" + fineTuneObject.transform.localRotation.eulerAngles.ToString("F4"));
                LogUtils.LogDebug("----------------------------------------");
                
                // With the laser set to attach to the item, the right laser rotater moves under
                // the held item rotater and keeps its world pose, so it follows the item while the
                // item is adjusted.
                if(rightCustomConfig.attachLaserTo == "Item")
                {
                    playerRightLaserRotater.transform.SetParent(duplicateHeldItemRotater.transform, true);
                }

                // The parent must be saved before it is cleared. Setting parent to null moves the
                // object to the scene root and keeps its world position.
                fineTuneObjectParent = fineTuneObject.transform.parent;
                fineTuneObject.transform.parent = null;
                fineTuneModeEnabled = true;
                // fineTuneModeRightHand tells the later fine-tune code which hand this session
                // belongs to.
                fineTuneModeRightHand = rightHand;
            }
        }
    }
}
