/*
 * Places the game's held and prop items relative to the VR hands, using per-item calibration
 * entries kept in _7DVRHeldItemConfig. tryUpdateHeldItemRotation loads rightCustomConfig,
 * leftCustomConfig and holdTypeCustomConfig, and MoveObjectsHome applies them each call to the
 * helper chains built by InstantiateFakeHandThings; each hand is skipped until its helpers exist.
 * When the right-hand entry has no item pose, MoveObjectsHome copies the game's pose and
 * SetNewItemRotaterDataWhenStable saves it once it holds still. attachHeldItemsToVRHands and
 * attachHeldItemsToOriginalParents move the item objects between their own parents and the
 * mirrorer helpers. CheckHeldItemTransformChanged rate-limits network updates of the item poses,
 * and handleKeyboard shows or hides the virtual keyboard.
 */
using Audio;
using HarmonyLib;
using InControl;
using Platform;
using RootMotion.FinalIK;
using System.Linq;
using Unity.XR.OpenVR;
using UnityEngine;
using UnityEngine.SpatialTracking;
using UnityEngine.XR;
using UnityEngine.XR.Management;
using VRKeys;
using _fenneTo.Utilities;
using _fenneTo.VRCore.Network;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {


        // ====================================================================================
        //         TRANSFORM AND ATTACHMENT RELATED METHODS
        // ====================================================================================


        private void tryUpdateHeldItemRotation(bool rightHand)
        {
            // itemName becomes the key for every config lookup below; the three controller locals
            // are assigned but only the key and configs are used afterwards.
            string itemName;
            GameObject handController;
            GameObject itemController;
            GameObject laserController;
            if (rightHand)
            {
                if (characterHeldItemGO != null)
                {
                    // The right hand always gets a key, even with nothing held, so an empty hand
                    // has its own calibration entry under a fixed name.
                    itemName = GetCalibrationLookupName(true);
                }
                else
                {
                    itemName = "emptyHandCharacterHeldItemGO";
                }
                handController = playerRightHandRotater;
                itemController = duplicateHeldItemRotater;
                // The left hand is configured only while a prop item exists; otherwise the branch
                // below resets its home pose and returns before any config is read.
                laserController = _rightPointer.steamLaserPointer.holder;
            }
            else if (characterPropItemGO != null)
            {
                itemName = GetCalibrationLookupName(false);
                handController = playerLeftHandRotater;
                itemController = duplicatePropItemRotater;
                laserController = _leftPointer.steamLaserPointer.holder;
            }
            else
            {
                if (rightHand)
                {
                    _playerRightHandRotaterHomePosition = defaultRightHandPositionOffset;
                    _playerRightHandRotaterHomeRotation = Quaternion.Euler(defaultRightHandRotationOffset);
                    _rightPointerHomePosition = Vector3.zero;
                    _rightPointerHomeRotation = Quaternion.Euler(Vector3.zero);
                }
                else
                {
                    // With no prop item held, the left hand home pose falls back to the default
                    // offsets and the left pointer home to the hand's origin; leftCustomConfig
                    // keeps whatever it held before.
                    _playerLeftHandRotaterHomePosition = defaultLeftHandPositionOffset;
                    _playerLeftHandRotaterHomeRotation = Quaternion.Euler(defaultLeftHandRotationOffset);
                    _leftPointerHomePosition = Vector3.zero;
                    _leftPointerHomeRotation = Quaternion.Euler(Vector3.zero);
                }
                return;
            }

            // The first time a key is seen, an entry is created, seeded with "Item" when the
            // inventory's holding item has a ranged action, else "MotionController"; the ranged
            // check reads the holding item even for the left-hand prop key.
            if (!_7DVRHeldItemConfig.CheckCustomRotation(itemName))
            {
                _7DVRHeldItemConfig.InitCustomRotation(itemName, IsHeldItemRanged() ? "Item" : "MotionController");
            }
            LogUtils.LogDebug("custom rotation for " + itemName);
            // After the init above, the lookup is expected to find an entry for the key, so the
            // config field is replaced on every call.
            if (rightHand) rightCustomConfig = _7DVRHeldItemConfig.GetCustomRotation(itemName);
            else leftCustomConfig = _7DVRHeldItemConfig.GetCustomRotation(itemName);
       
            if (rightHand)
            {
                // Hold-type offsets are loaded only on the right-hand pass, keyed by the holding
                // item's HoldType value, but MoveObjectsHome reads both their right and left hand
                // fields, so the left hand's hold-type pose also comes from this pass.
                int holdType = _playerCharacter.inventory.holdingItem.HoldType.Value;
                if (!_7DVRHeldItemConfig.CheckCustomHoldType(holdType))
                {
                    _7DVRHeldItemConfig.InitCustomHoldType(holdType, itemName);
                }
                if (rightHand) holdTypeCustomConfig = _7DVRHeldItemConfig.GetCustomHoldType(holdType);
            }
        }



        /// <summary>
        /// Returns true as soon as any non-null action is ItemActionRanged or a subclass of it; an
        /// item whose actions are all null gives false.
        /// </summary>
        public static bool IsHeldItemRanged()
        {
            ItemClass heldItem = _playerCharacter.inventory.holdingItem;
            var isRanged = false;
            foreach (var action in heldItem.Actions)
            {
                if (action != null && typeof(ItemActionRanged).IsAssignableFrom(action.GetType()))
                {
                    isRanged = true;
                    break;
                }
            }
            return isRanged;
        }

        /// <summary>
        /// Builds the calibration key, checking in order: the first mod flag with one of four
        /// object names, then the second mod flag with izyWeaponTransform set, then the fishing-rod
        /// item names, else the plain object name. Callers check that the requested hand's object
        /// is non-null, since its name is read first. Example: an object named "rod" with holding
        /// item "fishingRodBaited" gives "rod___fishingRodBaited".
        /// </summary>
        public static string GetCalibrationLookupName(bool rightHand)
        {
            string itemGOName = rightHand ? characterHeldItemGO.name : characterPropItemGO.name;
            // Only the four listed object names take the first prefixed key, which is built from
            // the holding item's name alone; other names fall through to the later checks.
            if (modTarkovGunsLoaded)
            {
                switch (itemGOName)
                {
                    case "weapon":
                    case "bizon@reloadempty":
                    case "bruen@reload":
                    case "Thompsonroot":
                        return "TarkovWeapon___" + _playerCharacter.inventory.holdingItem.Name;
                }
            }
            if (modIZYWeaponsLoaded)
            {
                if (izyWeaponTransform != null)
                {
                    // This key joins the object name and the holding item name, so the same object
                    // under different items gets separate entries.
                    return "IZYWeapon___" + itemGOName + "___" + _playerCharacter.inventory.holdingItem.Name;
                }
            }
            switch (_playerCharacter.inventory.holdingItem.Name)
            {
                case "fishingRod":
                case "fishingRodBaited":
                    // The two rod item names get keys that also carry the item name, so each has
                    // its own entry even when both use the same object.
                    return itemGOName + "___" + _playerCharacter.inventory.holdingItem.Name;
            }
            return itemGOName;
        }

        private void MoveObjectsHome()
        {
            // Each hand block runs only when all of its helper objects and its VRIK target exist,
            // so calling this before the helpers are built leaves that hand untouched.
            if (playerRightHandRotater != null && duplicateHeldItemRotater != null && _rightPointer != null && _rightPointer.steamLaserPointer != null && _rightPointer.steamLaserPointer.holder != null && vrikRightHandTarget != null)
            {
                // ATTACH PLAYER HANDS TO OBJECTS
                playerRightHandHoldTypeRotater.transform.localPosition = holdTypeCustomConfig.rightHandPosition;
                // The hold-type offset sits above the per-item hand offset, so the two poses
                // stack: the hold type moves the whole hand and the item entry adjusts within it.
                playerRightHandHoldTypeRotater.transform.localEulerAngles = holdTypeCustomConfig.rightHandRotation;

                playerRightHandRotater.transform.localPosition = rightCustomConfig.handPosition;
                playerRightHandRotater.transform.localEulerAngles = rightCustomConfig.handRotation;

                // Zero position together with zero rotation marks an entry with no saved item
                // pose, which switches to copying the game's pose and auto-calibrating.
                if (rightCustomConfig.itemPosition == Vector3.zero && rightCustomConfig.itemRotation == Vector3.zero)
                {
                    if (characterHeldItemGO != null)
                    {
                        // Puts the duplicate rotater where the game's item would sit if its local
                        // pose were applied under fullBodyGunJointGO: the joint's position plus
                        // its rotation applied to the item's local offset, and the joint's
                        // rotation times the item's local rotation.
                        duplicateHeldItemRotater.transform.position = fullBodyGunJointGO.transform.position + fullBodyGunJointGO.transform.rotation * characterHeldItemGO.transform.localPosition;
                        duplicateHeldItemRotater.transform.rotation = fullBodyGunJointGO.transform.rotation * characterHeldItemGO.transform.localRotation;
                        // Called on every frame the entry still has no item pose; once it saves
                        // one, the else branch is taken next time and clears
                        // autoItemCalibrationInProgress.
                        SetNewItemRotaterDataWhenStable();
                    }
                }
                else
                {
                    duplicateHeldItemRotater.transform.localPosition = rightCustomConfig.itemPosition;
                    duplicateHeldItemRotater.transform.localEulerAngles = rightCustomConfig.itemRotation;
                    // A saved pose means calibration is done, which also lets the left prop below
                    // use its saved pose instead of copying the game's.
                    autoItemCalibrationInProgress = false;
                }

                if (heldItemIsBowNotCrossbow())
                {
                    // For bows that are not crossbows, the flag latches true on the first frame
                    // with no calibration running and a stable hand animation; IsOkayToUseHeldItem
                    // blocks use until then. This method never sets it back to false.
                    if (!moveObjectsHome_rangedObjectStabilized)
                    {
                        if (!autoItemCalibrationInProgress && IsHandAnimationStableThisFrame())
                        {
                            moveObjectsHome_rangedObjectStabilized = true;
                        }
                    }
                }

                // The right laser rotater is reparented to the right hand on every call, then
                // given the entry's laser offsets, before the pointer resets its default laser
                // transform.
                playerRightLaserRotater.transform.parent = _rightHand.transform;
                playerRightLaserRotater.transform.localPosition = rightCustomConfig.laserPosition;
                playerRightLaserRotater.transform.localEulerAngles = rightCustomConfig.laserRotation;
                rightPointer.SetDefaultLaserTransform();
            }

            if (playerLeftHandRotater != null && duplicatePropItemRotater != null && _leftPointer != null && _leftPointer.steamLaserPointer != null && _leftPointer.steamLaserPointer.holder != null && vrikLeftHandTarget != null)
            {
                // ATTACH PLAYER HANDS TO OBJECTS
                playerLeftHandHoldTypeRotater.transform.localPosition = holdTypeCustomConfig.leftHandPosition;
                playerLeftHandHoldTypeRotater.transform.localEulerAngles = holdTypeCustomConfig.leftHandRotation;

                playerLeftHandRotater.transform.localPosition = leftCustomConfig.handPosition;
                playerLeftHandRotater.transform.localEulerAngles = leftCustomConfig.handRotation;

                if (characterPropItemGO != null)
                {
                    // While the right item is auto-calibrating, the left prop copies the game's
                    // pose the same way as the right item, so the values saved alongside the right
                    // item come from the game.
                    if (autoItemCalibrationInProgress)
                    {
                        duplicatePropItemRotater.transform.position = fullBodyPropJointGO.transform.position + fullBodyPropJointGO.transform.rotation * characterPropItemGO.transform.localPosition;
                        duplicatePropItemRotater.transform.rotation = fullBodyPropJointGO.transform.rotation * characterPropItemGO.transform.localRotation;
                    }
                    else
                    {
                        duplicatePropItemRotater.transform.localPosition = leftCustomConfig.itemPosition;
                        duplicatePropItemRotater.transform.localEulerAngles = leftCustomConfig.itemRotation;
                    }
                }

                // The left laser follows the right laser's current parent: under the prop rotater
                // when the right one sits under the held-item rotater, otherwise under the left
                // hand.
                if (playerRightLaserRotater.transform.parent == duplicateHeldItemRotater.transform)
                {
                    playerLeftLaserRotater.transform.parent = duplicatePropItemRotater.transform;
                }
                else
                {
                    playerLeftLaserRotater.transform.parent = _leftHand.transform;
                }
                leftPointer.SetDefaultLaserTransform();
            }
        }

        /// <summary>
        /// Result is cached per frame. Any timeScale other than 1 returns false at once, before the
        /// frame counter is updated, so a pause leaves a gap in the counter. Example: checks on
        /// frames 100 and 101 compare poses normally, while a first check on frame 105 after frame
        /// 100 restarts the delay and returns false until DELAY_BEFORE_START_CHECKING seconds pass.
        /// </summary>
        public static bool IsHandAnimationStableThisFrame()
        {
            if (Time.timeScale != 1) return false;
            // A second call in the same frame returns the stored answer, so snapshots are not
            // overwritten and the next frame still compares against the previous frame's pose.
            if (animationStableLastFrameChecked == Time.frameCount)
            {
                return animationStableThisFrame;
            }

            if (Time.frameCount - animationStableLastFrameChecked > 1)
            {
                //NOT checking stability, start checking following next frame
                timeToStartChecking = Time.time + DELAY_BEFORE_START_CHECKING;
            }

            // Marked before the work below, so only the first call each frame computes the result.
            animationStableLastFrameChecked = Time.frameCount;

            // For an equipped item to become stable, two things must happen:
            // 1) the weapon must not be animating, for some weapons this is always happening and just returns false
            // 2) the weapon must not have just been re-calibrated, after this happens, it takes a moment for the config changes to reflect
            if (Time.time < timeToStartChecking)
            {
                // During the delay the result is false, but the snapshots below are still taken,
                // so the first check after the delay compares against the previous frame and not
                // stale data.
                animationStableThisFrame = false;
            }
            else
            {
                if (
                   fakeRightHand.transform.localPosition.ApproximatelyEquals(fakeHandLocalPosLastFrame, POSITION_CHANGE_TOLERANCE) &&
                   fakeRightHand.transform.localEulerAngles.ApproximatelyEquals(fakeHandLocalEulLastFrame, EULERS_CHANGE_TOLERANCE) &&
                   fakeGunJoint.transform.localPosition.ApproximatelyEquals(fakeGunJointLocalPosLastFrame, POSITION_CHANGE_TOLERANCE) &&
                   fakeGunJoint.transform.localEulerAngles.ApproximatelyEquals(fakeGunJointLocalEulLastFrame, EULERS_CHANGE_TOLERANCE))
                {
                    // Stable means the fake hand and fake gun joint both kept local position
                    // within POSITION_CHANGE_TOLERANCE and local Euler angles within
                    // EULERS_CHANGE_TOLERANCE of the previous checked frame.
                    animationStableThisFrame = true;
                }
                else animationStableThisFrame = false;
            }

            // Snapshots are taken on every computed frame, stable or not, so the check is always
            // against the pose from one frame earlier.
            fakeHandLocalPosLastFrame = fakeRightHand.transform.localPosition;
            fakeHandLocalEulLastFrame = fakeRightHand.transform.localEulerAngles;
            fakeGunJointLocalPosLastFrame = fakeGunJoint.transform.localPosition;
            fakeGunJointLocalEulLastFrame = fakeGunJoint.transform.localEulerAngles;
            return animationStableThisFrame;
        }

        /// <summary>
        /// Auto-calibrates the right item: waits TIME_TO_WAIT_AFTER_NEW_ITEM seconds after a new
        /// item object appears, then needs NUM_STABLE_FRAMES_BEFORE_SET frames in a row in which
        /// the duplicate rotater's local pose barely changes, and then saves hand, item and laser
        /// poses for both hands. Does nothing until the game is fully loaded.
        /// </summary>
        private static void SetNewItemRotaterDataWhenStable()
        {
            if (!MiscUtils.isGameFullyLoaded()) return;
            // A new item is detected by object reference, so re-equipping the same object does not
            // restart calibration; the tooltip appears once per detected object.
            if (characterHeldItemGOLastFrame != characterHeldItemGO)
            {
                timeNewItemEquipped = Time.time;
                duplicateHeldItemRotaterLocalPosLastFrame = Vector3.zero;
                duplicateHeldItemRotaterLocalEulLastFrame = Vector3.zero;
                numStableFrames = 0;
                GameManager.ShowTooltip(_playerCharacter, "New item detected! Attempting VR auto-calibration. Please hold the item still...", "", "ui_mag_read", null, false, false, 0f);
                autoItemCalibrationInProgress = true;
                characterHeldItemGOLastFrame = characterHeldItemGO;
            }
            // Frames inside the wait still record the pose at the end of the method, so the first
            // counted frame is compared with the frame just before it.
            if (Time.time - timeNewItemEquipped > TIME_TO_WAIT_AFTER_NEW_ITEM)
            {
                if (duplicateHeldItemRotater.transform.localPosition.ApproximatelyEquals(duplicateHeldItemRotaterLocalPosLastFrame, POSITION_STABILITY_THRESHHOLD) &&
                 duplicateHeldItemRotater.transform.localEulerAngles.ApproximatelyEquals(duplicateHeldItemRotaterLocalEulLastFrame, ROTATION_STABILITY_THRESHHOLD))
                {
                    // Any unstable frame sets the count back to 0, so the required frames must be
                    // consecutive.
                    numStableFrames++;
                    if (numStableFrames >= NUM_STABLE_FRAMES_BEFORE_SET)
                    {
                        LogUtils.LogDebug("New item " + characterHeldItemGO.name + " is stable!  Setting in config!");
                        _7DVRHeldItemConfig.UpdateCustomRotation(
                            GetCalibrationLookupName(true),
                            playerRightHandRotater.transform.localPosition,
                            playerRightHandRotater.transform.localRotation.eulerAngles,
                            duplicateHeldItemRotater.transform.localPosition,
                            duplicateHeldItemRotater.transform.localRotation.eulerAngles,
                            playerRightLaserRotater.transform.localPosition,
                            playerRightLaserRotater.transform.localRotation.eulerAngles,
                            rightCustomConfig.attachLaserTo);
                        // don't forget to update the local values we're reading from!
                        rightCustomConfig.itemPosition = duplicateHeldItemRotater.transform.localPosition;
                        // Writing the saved pose into rightCustomConfig makes it non-zero, so
                        // MoveObjectsHome switches to the saved pose and stops calling this method
                        // for the item.
                        rightCustomConfig.itemRotation = duplicateHeldItemRotater.transform.localEulerAngles;
                        // The left prop pose is saved in the same pass, without a stability check
                        // of its own, from whatever pose MoveObjectsHome gave it during
                        // calibration.
                        if (characterPropItemGO != null)
                        {
                            _7DVRHeldItemConfig.UpdateCustomRotation(
                                GetCalibrationLookupName(false),
                                playerLeftHandRotater.transform.localPosition,
                                playerLeftHandRotater.transform.localRotation.eulerAngles,
                                duplicatePropItemRotater.transform.localPosition,
                                duplicatePropItemRotater.transform.localRotation.eulerAngles,
                                playerLeftLaserRotater.transform.localPosition,
                                playerLeftLaserRotater.transform.localRotation.eulerAngles,
                                leftCustomConfig.attachLaserTo);
                            leftCustomConfig.itemPosition = duplicatePropItemRotater.transform.localPosition;
                            leftCustomConfig.itemRotation = duplicatePropItemRotater.transform.localEulerAngles;
                        }
                        GameManager.ShowTooltip(_playerCharacter, "VR auto-calibration for " + _playerCharacter.inventory.holdingItem.Name + " complete!", "", "quest_subtask_complete", null, false, false, 0f);
                    }
                }
                else
                {
                    //reset when unstable
                    numStableFrames = 0;
                }
            }
            // Recorded on every call after the new-item check, whether or not the wait has passed.
            duplicateHeldItemRotaterLocalPosLastFrame = duplicateHeldItemRotater.transform.localPosition;
            duplicateHeldItemRotaterLocalEulLastFrame = duplicateHeldItemRotater.transform.localEulerAngles;
        }

        /// <summary>
        /// Returns false only for a bow that is not a crossbow whose stabilized flag in
        /// MoveObjectsHome has not yet latched; every other item is allowed.
        /// </summary>
        public static bool IsOkayToUseHeldItem()
        {
            if (heldItemIsBowNotCrossbow() && !moveObjectsHome_rangedObjectStabilized)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Builds two helper chains: playerRightHandRotater, fakeRightHand, fakeGunJoint,
        /// duplicateHeldItemRotater, duplicateHeldItemSouthpawMirrorer, and the matching left chain
        /// ending at duplicatePropItemSouthpawMirrorer. Each object is created only when null (a
        /// destroyed Unity object also compares equal to null), so repeated calls are harmless.
        /// Both hand rotaters must already exist, and each new object starts at its parent's
        /// origin.
        /// </summary>
        private void InstantiateFakeHandThings()
        {
            if (fakeRightHand == null)
            {
                fakeRightHand = new GameObject("fakeRightHand");
                fakeRightHand.transform.parent = playerRightHandRotater.transform;
                fakeRightHand.transform.localPosition = Vector3.zero;
                fakeRightHand.transform.localEulerAngles = Vector3.zero;
            }
            if (fakeGunJoint == null)
            {
                fakeGunJoint = new GameObject("fakeGunJoint");
                fakeGunJoint.transform.parent = fakeRightHand.transform;
                fakeGunJoint.transform.localPosition = Vector3.zero;
                fakeGunJoint.transform.localEulerAngles = Vector3.zero;
            }
            if (duplicateHeldItemRotater == null)
            {
                duplicateHeldItemRotater = new GameObject("duplicateHeldItemRotater");
                duplicateHeldItemRotater.transform.parent = fakeGunJoint.transform;
                duplicateHeldItemRotater.transform.localPosition = Vector3.zero;
                duplicateHeldItemRotater.transform.localEulerAngles = Vector3.zero;
            }
            if (duplicateHeldItemSouthpawMirrorer == null)
            {
                duplicateHeldItemSouthpawMirrorer = new GameObject("duplicateHeldItemSouthpawMirrorer");
                duplicateHeldItemSouthpawMirrorer.transform.parent = duplicateHeldItemRotater.transform;
                duplicateHeldItemSouthpawMirrorer.transform.localPosition = Vector3.zero;
                duplicateHeldItemSouthpawMirrorer.transform.localEulerAngles = Vector3.zero;
            }
            if (fakeLeftHand == null)
            {
                fakeLeftHand = new GameObject("fakeLeftHand");
                fakeLeftHand.transform.parent = playerLeftHandRotater.transform;
                fakeLeftHand.transform.localPosition = Vector3.zero;
                fakeLeftHand.transform.localEulerAngles = Vector3.zero;
            }
            if (fakePropJoint == null)
            {
                fakePropJoint = new GameObject("fakePropJoint");
                fakePropJoint.transform.parent = fakeLeftHand.transform;
                fakePropJoint.transform.localPosition = Vector3.zero;
                fakePropJoint.transform.localEulerAngles = Vector3.zero;
            }
            if (duplicatePropItemRotater == null)
            {
                duplicatePropItemRotater = new GameObject("duplicatePropItemRotater");
                duplicatePropItemRotater.transform.parent = fakePropJoint.transform;
                duplicatePropItemRotater.transform.localPosition = Vector3.zero;
                duplicatePropItemRotater.transform.localEulerAngles = Vector3.zero;
            }
            if (duplicatePropItemSouthpawMirrorer == null)
            {
                duplicatePropItemSouthpawMirrorer = new GameObject("duplicatePropItemSouthpawMirrorer");
                duplicatePropItemSouthpawMirrorer.transform.parent = duplicatePropItemRotater.transform;
                duplicatePropItemSouthpawMirrorer.transform.localPosition = Vector3.zero;
                duplicatePropItemSouthpawMirrorer.transform.localEulerAngles = Vector3.zero;
            }
        }

        /// <summary>
        /// Clears the cached laser and flashlight references for both the character's and the
        /// duplicate item, plus the laser flags; the laser copy object is hidden rather than
        /// destroyed so it can be reused.
        /// </summary>
        private void ResetWeaponAttachmentData()
        {
            characterHeldItemGunLaserPointTransform = null;
            duplicateHeldItemGunLaserPointTransform = null;
            characterHeldItemGunLaserGO = null;
            duplicateHeldItemGunLaserGO = null;
            characterHeldItemGunFlashlightTransform = null;
            duplicateHeldItemGunFlashlightTransform = null;
            toggleGunLightAttachmentThisFrame = false;
            heldItemGunLaserCurrentlyActive = false;
            if (gunLaserPointCopy != null)
            {
                gunLaserPointCopy.SetActive(false);
            }
        }

        /// <summary>
        /// Tracks each item's pose relative to its VRIK hand target and sends a network update when
        /// it changes, when the item object changes, or while the override timer runs. Returns
        /// early until the game is loaded and VRIK and both hand targets exist.
        /// </summary>
        public static void CheckHeldItemTransformChanged()
        {
            if (!MiscUtils.isGameFullyLoaded()) { return; }
            if (!playerVRIKInitialized || vrikRightHandTarget == null || vrikLeftHandTarget == null) { return; }
            //We're already initialized the minimum data, copying positions can proceed
            if (heldItemPlacementOnVRIKTarget == null)
            {
                heldItemPlacementOnVRIKTarget = new GameObject("heldItemLocalPositionOnVRIKTarget");
                // The held helper goes under the preferred hand's target and the prop helper under
                // the other one; parents are chosen only when the helpers are created.
                heldItemPlacementOnVRIKTarget.transform.parent = preferredHand == RIGHT_HAND ? vrikRightHandTarget.transform : vrikLeftHandTarget.transform;
            }
            if (propItemPlacementOnVRIKTarget == null)
            {
                propItemPlacementOnVRIKTarget = new GameObject("propItemLocalPositionOnVRIKTarget");
                propItemPlacementOnVRIKTarget.transform.parent = preferredHand == RIGHT_HAND ? vrikLeftHandTarget.transform : vrikRightHandTarget.transform;
            }
            if (duplicateHeldItemGO != null)
            {
                // Copying the duplicate item's world pose into a child of the hand target makes
                // the child's local pose the item's offset from that target, which is what gets
                // compared and sent.
                heldItemPlacementOnVRIKTarget.transform.position = duplicateHeldItemGO.transform.position;
                heldItemPlacementOnVRIKTarget.transform.rotation = duplicateHeldItemGO.transform.rotation;
                if (!heldItemPlacementOnVRIKTarget.transform.localPosition.ApproximatelyEquals(heldItemLocalPositionLastFrame, DIFF_TOLERANCE) ||
                    !heldItemPlacementOnVRIKTarget.transform.localRotation.eulerAngles.ApproximatelyEquals(heldItemLocalRotationLastFrame.eulerAngles, DIFF_TOLERANCE))
                {
                    // The last-sent values change only when the difference passes DIFF_TOLERANCE,
                    // so slow drift builds up until it crosses the tolerance and is then sent in
                    // full.
                    heldItemLocalPositionLastFrame = heldItemPlacementOnVRIKTarget.transform.localPosition;
                    heldItemLocalRotationLastFrame = heldItemPlacementOnVRIKTarget.transform.localRotation;
                    shouldSendNetworkUpdate = true;
                }
                if (duplicateHeldItemGO != duplicateHeldItemGOLastFrame)
                {
                    duplicateHeldItemGOLastFrame = duplicateHeldItemGO;
                    shouldSendNetworkUpdate = true;
                }
            }
            if (duplicatePropItemGO != null)
            {
                propItemPlacementOnVRIKTarget.transform.position = duplicatePropItemGO.transform.position;
                propItemPlacementOnVRIKTarget.transform.rotation = duplicatePropItemGO.transform.rotation;
                if (!propItemPlacementOnVRIKTarget.transform.localPosition.ApproximatelyEquals(propItemLocalPositionLastFrame, DIFF_TOLERANCE) ||
                    !propItemPlacementOnVRIKTarget.transform.localRotation.eulerAngles.ApproximatelyEquals(propItemLocalRotationLastFrame.eulerAngles, DIFF_TOLERANCE))
                {
                    propItemLocalPositionLastFrame = propItemPlacementOnVRIKTarget.transform.localPosition;
                    propItemLocalRotationLastFrame = propItemPlacementOnVRIKTarget.transform.localRotation;
                    shouldSendNetworkUpdate = true;
                }
                if (duplicatePropItemGO != duplicatePropItemGOLastFrame)
                {
                    duplicatePropItemGOLastFrame = duplicatePropItemGO;
                    shouldSendNetworkUpdate = true;
                }
            }
            if (sendHeldItemTransformOverrideTimer > 0)
            {
                // While the timer is positive, every frame requests a send; it counts down in
                // scaled time, so a zero timeScale keeps it running.
                sendHeldItemTransformOverrideTimer -= Time.deltaTime;
                shouldSendNetworkUpdate = true;
            }
            if (shouldSendNetworkUpdate)
            {
                // Sends are throttled in unscaled time. Example: with
                // MAX_NETWORK_UPDATES_PER_SECOND at 10, sends need more than 0.1 s between them. A
                // blocked request stays flagged and goes out on a later call.
                if (Time.unscaledTime - lastHeldItemTransformNetworkUpdate > 1.0f / MAX_NETWORK_UPDATES_PER_SECOND)
                {
                    VRNetManager.SendHeldItemTransformUpdate();
                    lastHeldItemTransformNetworkUpdate = Time.unscaledTime;
                    shouldSendNetworkUpdate = false;
                }
            }
        }

        /// <summary>
        /// Creates the keyboard lazily from _vrkeysPrefab the first time, starting hidden. A
        /// missing prefab logs an error and returns on every call until it loads.
        /// </summary>
        private void handleKeyboard()
        {
            if (instance == null) { return; }
            if (_virtualKeyboard == null)
            {
                if (_VRKeysGO == null)
                {
                    if (_vrkeysPrefab == null)
                    {
                        LogUtils.LogError("VRKeys Prefab is not loaded!");
                        return;
                    }
                    _VRKeysGO = Instantiate(_vrkeysPrefab);
                }
                _virtualKeyboard = _VRKeysGO.AddComponent<Keyboard>();
                setKeyboardPositionAndScale();
                _virtualKeyboard.gameObject.SetActive(false);
            }

            // Shows the keyboard while GUI input is active or it is locked open, and hides it
            // otherwise. Both act only on a change of the disabled state, so it is repositioned
            // once per opening, not every frame.
            if (_guiWindowManager.IsInputActive() || virtualKeyboardLockedOpen)
            {
                if (_virtualKeyboard.disabled)
                {
                    setKeyboardPositionAndScale();
                    _virtualKeyboard.gameObject.SetActive(true);
                    _virtualKeyboard.Enable();
                }
            }
            else if (!_virtualKeyboard.disabled)
            {
                _virtualKeyboard.gameObject.SetActive(false);
                _virtualKeyboard.Disable();
            }
        }

        /// <summary>
        /// Places the keyboard using the player object's local space, then detaches it so it stays
        /// put in the world instead of following the player.
        /// </summary>
        public void setKeyboardPositionAndScale()
        {
            _VRKeysGO.transform.parent = instance.transform;
            _VRKeysGO.transform.localScale = VRKEYS_LOCAL_SCALE;
            _VRKeysGO.transform.localPosition = _7DVRConfig.VRKeysLocalPositionOffset();
            // Eye heights from 1.3 up to but not including 1.6 lower the keyboard by the gap to
            // 1.6. Example: an eye height of 1.4 moves it down by 0.2. Heights outside that range
            // get no shift.
            if (_playerEyeTransform != null)
                if (_playerEyeTransform.localPosition.y < 1.6f && _playerEyeTransform.localPosition.y >= 1.3f)
                    _VRKeysGO.transform.localPosition += new Vector3(0, _playerEyeTransform.localPosition.y - 1.6f, 0);
            _VRKeysGO.transform.localEulerAngles = Vector3.zero;
            // With zero local rotation the keyboard shares the player object's rotation; rotating
            // it about that object's position by minus its local yaw removes the yaw while keeping
            // the placement.
            _VRKeysGO.transform.RotateAround(instance.transform.position, Vector3.up, instance.transform.localEulerAngles.y * -1);
            _VRKeysGO.transform.parent = null;
        }

        /// <summary>
        /// When no normal parent was recorded, both item objects are destroyed at once. Otherwise
        /// each item goes back to its normal parent only if it currently sits under the mirrorer
        /// matching the preferred hand (held item under the held chain when right-handed, under the
        /// prop chain otherwise), so repeated calls do nothing.
        /// </summary>
        public static void attachHeldItemsToOriginalParents()
        {
            if (characterHeldItemGO != null && duplicateHeldItemRotater != null && playerGunJoint != null)
            {
                if (characterHeldItemGONormalParent == null)
                {
                    DestroyImmediate(characterHeldItemGO);
                    DestroyImmediate(characterPropItemGO);
                }
                else
                if (preferredHand == RIGHT_HAND)
                {
                    if (characterHeldItemGO.transform.parent == duplicateHeldItemSouthpawMirrorer.transform)
                    {
                        MiscUtils.SetParent(characterHeldItemGO.transform, characterHeldItemGONormalParent, false, true);
                    }
                    if (characterPropItemGO != null && characterPropItemGO.transform.parent == duplicatePropItemSouthpawMirrorer.transform)
                    {
                        MiscUtils.SetParent(characterPropItemGO.transform, characterPropItemGONormalParent, false, true);
                    }
                }
                else
                {
                    if (characterHeldItemGO.transform.parent == duplicatePropItemSouthpawMirrorer.transform)
                    {
                        MiscUtils.SetParent(characterHeldItemGO.transform, characterHeldItemGONormalParent, false, true);
                    }
                    if (characterPropItemGO != null && characterPropItemGO.transform.parent == duplicateHeldItemSouthpawMirrorer.transform)
                    {
                        MiscUtils.SetParent(characterPropItemGO.transform, characterPropItemGONormalParent, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Reverses attachHeldItemsToOriginalParents: each item moves only while it is under its
        /// normal parent. When the preferred hand is not the right hand, the held item goes to the
        /// prop chain, which hangs from playerLeftHandRotater, and the prop goes to the right
        /// chain.
        /// </summary>
        public static void attachHeldItemsToVRHands()
        {
            if (characterHeldItemGO != null && duplicateHeldItemRotater != null && playerGunJoint != null)
            {
                if (preferredHand == RIGHT_HAND)
                {
                    if (characterHeldItemGO.transform.parent == characterHeldItemGONormalParent)
                    {
                        MiscUtils.SetParent(characterHeldItemGO.transform, duplicateHeldItemSouthpawMirrorer.transform, false, true);
                    }
                    if (characterPropItemGO != null && characterPropItemGO.transform.parent == characterPropItemGONormalParent)
                    {
                        MiscUtils.SetParent(characterPropItemGO.transform, duplicatePropItemSouthpawMirrorer.transform, false, true);
                    }
                }
                else
                {
                    if (characterHeldItemGO.transform.parent == characterHeldItemGONormalParent)
                    {
                        MiscUtils.SetParent(characterHeldItemGO.transform, duplicatePropItemSouthpawMirrorer.transform, false, true);
                    }
                    if (characterPropItemGO != null && characterPropItemGO.transform.parent == characterPropItemGONormalParent)
                    {
                        MiscUtils.SetParent(characterPropItemGO.transform, duplicateHeldItemSouthpawMirrorer.transform, false, true);
                    }
                }
            }
        }
    }
}
